/*
 * Exposes a UI Image's fill amount as Value and its alpha as alpha, fetching the Image on first
 * use; setting alpha clamps it to 0–1 and deactivates the GameObject at zero or below.
 */
using UnityEngine;

public class Gauge : MonoBehaviour
{
	private UnityEngine.UI.Image _image = null;

	public float alpha
	{
		get { return getImage.color.a; }
		set
		{
			Color tempColor = getImage.color;
			tempColor.a = Mathf.Clamp01(value);
			getImage.color = tempColor;

			gameObject.SetActive(value > 0.0f);
		}
	}

	public float Value
	{
		get { return getImage.fillAmount; }
		set { getImage.fillAmount = value; }
	}

	private UnityEngine.UI.Image getImage
	{
		get
		{
			if (_image == null)
			{
				_image = gameObject.GetComponent<UnityEngine.UI.Image>();
			}
			return _image;
		}

	}
}
