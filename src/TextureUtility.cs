using UnityEngine;

/// <summary>
/// Crops and rescales photos before they are uploaded.
/// </summary>
public static class TextureUtility
{
    /// <summary>
    /// The largest centred part with the given width/height aspect.
    /// </summary>
    public static Texture2D CropTexture(Texture2D texture, float aspect)
    {
        int width = Mathf.Min(texture.width, (int)(texture.height * aspect + 0.5f));
        int height = Mathf.Min(texture.height, (int)(texture.width / aspect + 0.5f));
        var result = new Texture2D(width, height);
        result.SetPixels(texture.GetPixels((texture.width - width) / 2, (texture.height - height) / 2, width, height));
        result.Apply();
        return result;
    }

    /// <summary>
    /// Scales down, nearest pixel, until the longer side is at most maxResolution; a smaller texture is returned as it is.
    /// </summary>
    public static Texture2D RescaleAndKeepAspect(Texture2D texture, int maxResolution)
    {
        float scale = (float)maxResolution / Mathf.Max(texture.width, texture.height);
        if (scale >= 1f)
        {
            return texture;
        }
        int width = Mathf.Max(1, (int)(texture.width * scale + 0.5f));
        int height = Mathf.Max(1, (int)(texture.height * scale + 0.5f));
        var source = texture.GetPixels();
        var pixels = new Color[width * height];
        for (int y = 0; y < height; ++y)
        {
            for (int x = 0; x < width; ++x)
            {
                pixels[y * width + x] = source[(y * texture.height / height) * texture.width + x * texture.width / width];
            }
        }
        var result = new Texture2D(width, height);
        result.SetPixels(pixels);
        result.Apply();
        return result;
    }
}
