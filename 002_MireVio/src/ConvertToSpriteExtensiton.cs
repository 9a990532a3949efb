/*
 * Adds a Texture2D extension that wraps the whole texture in a Sprite pivoted at its bottom-left
 * corner.
 */
using UnityEngine;

public static class ConvertToSpriteExtensiton
{
    public static Sprite ConvertToSprite(this Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f));
    }
}
