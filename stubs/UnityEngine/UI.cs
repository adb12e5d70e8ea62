// Stands in for the Unity engine, written for this game: the UnityEngine.UI graphics used to show the
// game's render textures. Layout and drawing are left out; the values set are kept.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        /// <summary>The object's RectTransform (a UI object's transform is one).</summary>
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Image : Graphic { }

    public class CanvasScaler : MonoBehaviour { }

    public class GraphicRaycaster : MonoBehaviour { }
}
