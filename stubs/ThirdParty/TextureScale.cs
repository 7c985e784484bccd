// Small working replacement of the vendored helper TextureScale (bilinear resampling of a Texture2D in place).
using UnityEngine;

public static class TextureScale
{
    /// <summary>
    /// Resamples the texture in place to newWidth x newHeight: each new pixel is the bilinear blend
    /// of the four source pixels around the point it maps to.
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] texColors = tex.GetPixels();
        int width = tex.width;
        int height = tex.height;
        Color[] newColors = new Color[newWidth * newHeight];
        float ratioX = newWidth > 1 ? (float)(width - 1) / (newWidth - 1) : 0f;
        float ratioY = newHeight > 1 ? (float)(height - 1) / (newHeight - 1) : 0f;

        for (int y = 0; y < newHeight; y++)
        {
            float sourceY = y * ratioY;
            int y0 = (int)sourceY;
            int y1 = y0 + 1 < height ? y0 + 1 : y0;
            float fy = sourceY - y0;
            for (int x = 0; x < newWidth; x++)
            {
                float sourceX = x * ratioX;
                int x0 = (int)sourceX;
                int x1 = x0 + 1 < width ? x0 + 1 : x0;
                float fx = sourceX - x0;

                Color bottom = Lerp(texColors[y0 * width + x0], texColors[y0 * width + x1], fx);
                Color top = Lerp(texColors[y1 * width + x0], texColors[y1 * width + x1], fx);
                newColors[y * newWidth + x] = Lerp(bottom, top, fy);
            }
        }

        tex.Resize(newWidth, newHeight);
        tex.SetPixels(newColors);
        tex.Apply();
    }

    private static Color Lerp(Color c1, Color c2, float value)
    {
        return new Color(c1.r + (c2.r - c1.r) * value,
                         c1.g + (c2.g - c1.g) * value,
                         c1.b + (c2.b - c1.b) * value,
                         c1.a + (c2.a - c1.a) * value);
    }
}
