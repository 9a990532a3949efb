using UnityEngine;

/// <summary>
/// Crops a texture to the bounding box of its pixels with alpha above zero. The source must be
/// CPU-readable.
/// </summary>
public class TextureTrimmer
{
    public static Texture2D TrimTexture(Texture2D originalTexture)
    {
        // Get the non-transparent rect of the texture
        Rect nonTransparentRect = GetNonTransparentRect(originalTexture);

        // Check if the non-transparent rect has valid dimensions
        if (nonTransparentRect.width == 0 || nonTransparentRect.height == 0)
        {
            Debug.LogWarning("Texture is fully transparent.");
            // Callers receive null for a fully transparent texture.
            return null;
        }

        // Create a new texture with the trimmed dimensions
        Texture2D trimmedTexture = new Texture2D((int)nonTransparentRect.width, (int)nonTransparentRect.height);

        // Copy the non-transparent pixels from the original texture to the trimmed texture
        for (int y = 0; y < nonTransparentRect.height; y++)
        {
            for (int x = 0; x < nonTransparentRect.width; x++)
            {
                // Offset by the rect origin so (0,0) in the trimmed texture is the box's
                // bottom-left corner.
                Color pixelColor = originalTexture.GetPixel((int)nonTransparentRect.x + x, (int)nonTransparentRect.y + y);
                trimmedTexture.SetPixel(x, y, pixelColor);
            }
        }

        // Apply the changes and return the trimmed texture
        trimmedTexture.Apply();
        return trimmedTexture;
    }

    private static Rect GetNonTransparentRect(Texture2D texture)
    {
        // Get the pixel data of the texture
        Color[] pixels = texture.GetPixels();
        int width = texture.width;
        int height = texture.height;

        // Find the bounds of the non-transparent pixels
        int minX = width, maxX = 0, minY = height, maxY = 0;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // GetPixels is row-major from the bottom row, so (x, y) is at y*width + x.
                if (pixels[y * width + x].a > 0)
                {
                    if (x < minX) minX = x;
                    if (x > maxX) maxX = x;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                }
            }
        }

        // Check if the non-transparent rect has valid dimensions
        if (maxX < minX || maxY < minY)
        {
            return new Rect(0, 0, 0, 0);
        }

        // Return the bounds as a Rect
        return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
    }
}
