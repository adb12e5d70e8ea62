/*
 * Renders an extra strip of the world into a low-resolution texture shown behind the rest of the
 * road view's UI. Initialize builds the image, the texture and a second camera. Refresh then
 * re-copies the source camera into that camera on every LateUpdate, so the strip follows the
 * camera after it moves. SetVisible switches both the image and the camera.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class RashCockpitUnderlay : MonoBehaviour
{
    Camera source, extension;
    RenderTexture texture;
    RawImage image;
    bool visible;
    public void Initialize(Camera camera, RawImage roadView)
    {
        source = camera;
        // Making it the parent's first sibling draws it beneath every other child, including the
        // road view.
        GameObject underlay = new GameObject("World behind cockpit", typeof(RectTransform), typeof(RawImage));
        underlay.transform.SetParent(roadView.transform.parent, false);
        underlay.transform.SetAsFirstSibling();
        image = underlay.GetComponent<RawImage>();
        image.raycastTarget = false;
        image.rectTransform.anchorMin = Vector2.zero;
        // Stretches across the full width and covers only the given lower fraction of the parent's
        // height.
        image.rectTransform.anchorMax = new Vector2(1f, 0.32142857f);
        image.rectTransform.offsetMin = image.rectTransform.offsetMax = Vector2.zero;
        texture = new RenderTexture(796, 144, 16, RenderTextureFormat.ARGB32)
                { filterMode = FilterMode.Point, antiAliasing = 1 };
        texture.Create();
        image.texture = texture;
        // Refresh sets this camera's enabled flag from the visible field, which starts false, so
        // it does not draw until SetVisible(true) is called.
        extension = new GameObject("Cockpit cutout camera").AddComponent<Camera>();
        Refresh();
    }
    public void SetVisible(bool value)
    {
        // Stored so that Refresh, which runs every frame, keeps applying this choice after
        // CopyFrom.
        visible = value;
        if (image) image.enabled = value;
        if (extension) extension.enabled = value;
    }
    public void Refresh()
    {
        // Returns early until Initialize has run, because LateUpdate can fire before that.
        if (!source || !extension) return;
        extension.CopyFrom(source);
        extension.targetTexture = texture;
        // A lower depth makes this camera render before the source camera.
        extension.depth = source.depth - .1f;
        extension.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
        Matrix4x4 band = Matrix4x4.identity;
        // Premultiplying maps clip-space y to 2.111y + 3.111w. Source NDC y = -1 lands at +1, the
        // top of the texture, and y ≈ -1.947 lands at -1. The texture therefore shows the band
        // just below the source camera's bottom edge.
        band.m11 = 2.1111112f;
        band.m13 = 3.1111112f;
        extension.projectionMatrix = band * source.projectionMatrix;
        extension.enabled = visible;
    }
    void LateUpdate() => Refresh();
    void OnDestroy()
    {
        if (extension) Destroy(extension.gameObject);
        if (image) Destroy(image.gameObject);
        // The texture is released before it is destroyed so its GPU memory is freed.
        if (texture) { texture.Release(); Destroy(texture); }
    }
}
