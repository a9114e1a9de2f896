/*
 * Reads or sets a UI Image's alpha, clamped to 0–1; with inAutoActivation, the GameObject stays
 * active only when value is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ImageExtensions
{
	public static float GetAlpha(this Image _image)
	{
		return _image.color.a;
	}

	public static void SetAlpha(this Image _image, float value, bool inAutoActivation = false)
	{
		Color tempColor = _image.color;
		tempColor.a = Mathf.Clamp01(value);
		_image.color = tempColor;

		if (inAutoActivation)
		{
			_image.gameObject.SetActive(value > 0.0f);
		}
	}
}
