/*
 * Each position, scale and rotation setter reads the whole local Vector3, changes one part and
 * writes it back, because Transform hands out copies of its vectors. The alpha getter and setter
 * pick the same first component, in the same order, on every call. When the object has none of the
 * three components, the alpha getter returns the value last set. _initialPositionY captures y
 * lazily the first time it is read.
 */
using UnityEngine;
using UnityEngine.UI;

// A MonoBehaviour with short handles on its local position, scale, rotation and opacity.
// Opacity goes to the object's CanvasGroup, else its UI Graphic, else its SpriteRenderer.
public class EasyMonoBehaviour : MonoBehaviour
{
	/// <summary>
	/// Last alpha written; read back only when the object has no CanvasGroup, Graphic or
	/// SpriteRenderer.
	/// </summary>
	private float _alpha = 1f;
	private bool _hasInitialPositionY;
	private float _initialPositionYValue;

	public float z
	{
		get { return transform.localPosition.z; }
		set { Vector3 p = transform.localPosition; p.z = value; transform.localPosition = p; }
	}

	public virtual float x
	{
		get { return transform.localPosition.x; }
		set { Vector3 p = transform.localPosition; p.x = value; transform.localPosition = p; }
	}

	public virtual float y
	{
		get { return transform.localPosition.y; }
		set { Vector3 p = transform.localPosition; p.y = value; transform.localPosition = p; }
	}

	public virtual void SetXY(float inX, float inY)
	{
		x = inX;
		y = inY;
	}

	public virtual float scaleX
	{
		get { return transform.localScale.x; }
		set { Vector3 s = transform.localScale; s.x = value; transform.localScale = s; }
	}

	public virtual float scaleY
	{
		get { return transform.localScale.y; }
		set { Vector3 s = transform.localScale; s.y = value; transform.localScale = s; }
	}

	public virtual float scaleXY
	{
		get { return transform.localScale.x; }
		// The getter reports only x, so it is meaningful only while x and y scale match.
		set { Vector3 s = transform.localScale; s.x = value; s.y = value; transform.localScale = s; }
	}

	public virtual float rotationDegrees
	{
		// Unity returns Euler angles in 0..360, so a value set as -90 reads back as 270.
		get { return transform.localEulerAngles.z; }
		set { Vector3 r = transform.localEulerAngles; r.z = value; transform.localEulerAngles = r; }
	}

	public virtual float rotationRadians
	{
		// Comes from the 0..360 Euler angle, so it reads back in 0..2π.
		get { return transform.localEulerAngles.z * Mathf.Deg2Rad; }
		set { Vector3 r = transform.localEulerAngles; r.z = value * Mathf.Rad2Deg; transform.localEulerAngles = r; }
	}

	public virtual float alpha
	{
		get
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			if (group != null)
			{
				return group.alpha;
			}
			Graphic graphic = GetComponent<Graphic>();
			if (graphic != null)
			{
				return graphic.color.a;
			}
			SpriteRenderer sprite = GetComponent<SpriteRenderer>();
			return sprite != null ? sprite.color.a : _alpha;
		}
		set
		{
			// Stored even when a component takes the value, so the fallback stays current if the
			// component is later removed.
			_alpha = value;
			CanvasGroup group = GetComponent<CanvasGroup>();
			Graphic graphic = GetComponent<Graphic>();
			SpriteRenderer sprite = GetComponent<SpriteRenderer>();
			if (group != null)
			{
				group.alpha = value;
			}
			else if (graphic != null)
			{
				Color c = graphic.color;
				c.a = value;
				graphic.color = c;
			}
			else if (sprite != null)
			{
				Color c = sprite.color;
				c.a = value;
				sprite.color = c;
			}
		}
	}

	// The sprite shown by the object's SpriteRenderer, else its UI Image.
	public Sprite SourceSprite
	{
		set
		{
			SpriteRenderer sprite = GetComponent<SpriteRenderer>();
			Image image = GetComponent<Image>();
			// A SpriteRenderer wins when both exist; with neither, the value is ignored.
			if (sprite != null)
			{
				sprite.sprite = value;
			}
			else if (image != null)
			{
				image.sprite = value;
			}
		}
	}

	// The y the object had when first asked for it, unless set since.
	protected float _initialPositionY
	{
		get
		{
			// The first read goes through the setter with the current y, which sets the flag, so
			// later moves no longer change it.
			if (!_hasInitialPositionY)
			{
				_initialPositionY = y;
			}
			return _initialPositionYValue;
		}
		set
		{
			_initialPositionYValue = value;
			_hasInitialPositionY = true;
		}
	}

	public void PulseButtonGlow(float inMaxValue)
	{
		ButtonGlowPulser.PulseButtonGlow(this, inMaxValue);
	}
}
