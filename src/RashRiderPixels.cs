using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Palette swap for one rider's sprite sheets. It sits on the rider art object next to
/// RashRiderAnimation, which draws its frames from the recoloured sheets this returns.
/// </summary>
public sealed class RashRiderPixels : MonoBehaviour
{
    RashRiderAppearance appearance = RashRiderAppearance.Source;
    readonly Dictionary<Texture2D, Texture2D> recoloured = new Dictionary<Texture2D, Texture2D>();
    /// <summary>
    /// The palette shown now; the art's own colours when nothing was set. Setting it back later
    /// reproduces this look exactly.
    /// </summary>
    public RashRiderAppearance Appearance => appearance;
    public void ClearAppearance() => SetAppearance(RashRiderAppearance.Source);
    public void SetAppearance(RashRiderAppearance value)
    {
        appearance = value;
        Forget();
        RashRiderAnimation animation = GetComponent<RashRiderAnimation>();
        if (animation) animation.Refresh();
    }
    /// <summary>
    /// The sheet in this rider's colours. With the art's own palette the sheet itself is used.
    /// </summary>
    public Texture2D Recolor(Texture2D sheet)
    {
        if (!sheet || appearance.IsSource) return sheet;
        if (recoloured.TryGetValue(sheet, out Texture2D done) && done) return done;
        Color32[] pixels = Read(sheet), keys = RashRiderAppearance.Keys, target = appearance.Colors;
        for (int p = 0; p < pixels.Length; p++)
        {
            if (pixels[p].a == 0) continue;
            for (int i = 0; i < keys.Length; i++)
                if (pixels[p].Equals(keys[i])) { pixels[p] = target[i]; break; }
        }
        Texture2D copy = new Texture2D(sheet.width, sheet.height, TextureFormat.RGBA32, false) { name = sheet.name + " recoloured", filterMode = FilterMode.Point };
        copy.SetPixels32(pixels); copy.Apply(false);
        recoloured[sheet] = copy;
        return copy;
    }
    /// <summary>
    /// Reads a texture's pixels, copying through a temporary render target when the texture is not
    /// CPU-readable.
    /// </summary>
    public static Color32[] Read(Texture2D source)
    {
        if (source.isReadable) return source.GetPixels32();
        RenderTexture temporary = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32), previous = RenderTexture.active;
        Graphics.Blit(source, temporary); RenderTexture.active = temporary;
        Texture2D copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
        copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0); copy.Apply();
        Color32[] value = copy.GetPixels32();
        RenderTexture.active = previous; RenderTexture.ReleaseTemporary(temporary); Destroy(copy);
        return value;
    }
    void Forget()
    {
        foreach (Texture2D texture in recoloured.Values) if (texture) Destroy(texture);
        recoloured.Clear();
    }
    void OnDestroy() => Forget();
}
