using UnityEngine;

// Sets a sprite's opacity, as ImageExtensions does for UI images.
public static class SpriteRendererExtensions
{
	public static void SetAlpha(this SpriteRenderer inRenderer, float inValue)
	{
		Color color = inRenderer.color;
		color.a = Mathf.Clamp01(inValue);
		inRenderer.color = color;
	}
}
