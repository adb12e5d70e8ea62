// Stands in for the Unity engine, written for this game: cameras, lights, renderers, colliders, canvas
// and the render settings. Nothing is drawn; the settings are kept so code can read them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum LightType { Directional = 1, Point = 2 }
    public enum FogMode { Linear = 1, ExponentialSquared = 3 }
    public enum PrimitiveType { Cube = 3 }
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;
        static readonly List<Camera> all = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        Matrix4x4? projectionOverride;

        public Camera() { all.Add(this); }

        /// <summary>Set by code, or else the perspective from fieldOfView, the clip planes and the target's aspect.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projectionOverride.HasValue) return projectionOverride.Value;
                // Unity also narrows the aspect by the camera's viewport rect, which this stub
                // does not have.
                float aspect = targetTexture ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            // Unity keeps a set matrix until ResetProjectionMatrix is called; this stub has no way
            // back to the computed one once a matrix is set.
            set => projectionOverride = value;
        }

        /// <summary>Copies every camera setting, the enabled state and the pose of other, as Unity does.</summary>
        public void CopyFrom(Camera other)
        {
            if (!other) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; targetTexture = other.targetTexture;
            depth = other.depth; cullingMask = other.cullingMask; allowHDR = other.allowHDR; allowMSAA = other.allowMSAA;
            projectionOverride = other.projectionOverride;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
            enabled = other.enabled;
        }

        /// <summary>Enabled cameras on active objects, lowest depth first.</summary>
        public static Camera[] allCameras
        {
            get
            {
                all.RemoveAll(c => !c);
                var live = all.FindAll(c => c.isActiveAndEnabled);
                live.Sort((a, b) => a.depth.CompareTo(b.depth));
                return live.ToArray();
            }
        }
        internal static void ResetAll() { all.Clear(); onPreCull = null; }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
        static RenderSettings() { Reset(); }
        /// <summary>A new scene's values.</summary>
        internal static void Reset()
        {
            fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogMode = FogMode.ExponentialSquared;
            fogStartDistance = 0f; fogEndDistance = 300f; ambientLight = new Color(0.212f, 0.227f, 0.259f, 1f);
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public class Renderer : Component
    {
        Material shared;
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get => shared; set => shared = value; }
        /// <summary>
        /// At most one material is reported here, the sharedMaterial; a Unity renderer can hold
        /// several material slots.
        /// </summary>
        public Material[] sharedMaterials => shared ? new[] { shared } : new Material[0];
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// Colliders here are plain markers with no physics; Unity's take part in collisions and
    /// raycasts.
    /// </summary>
    public class Collider : Component { }
    public class BoxCollider : Collider { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    /// <summary>Engine start: puts the asset-side statics back to how a fresh player starts.</summary>
    internal static class AssetState
    {
        internal static void Reset()
        {
            Resources.Reset();
            RenderTexture.active = null;
            RenderSettings.Reset();
            QualitySettings.vSyncCount = 1;
            Camera.ResetAll();
            GUI.Reset();
            AudioListener.volume = 1f;
            AudioListener.pause = false;
        }
    }
}
