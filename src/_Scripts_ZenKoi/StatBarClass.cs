/*
 * Draws a stat as a cap bar and a value bar whose right offsets encode whole numbers in steps of
 * one tenth of the cap bar's first width.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatBarClass : MonoBehaviour 
{
	private const int MAXVALUE = 10;

	[SerializeField]
	protected RectTransform CapBar;
	[SerializeField] 
	protected RectTransform ValueBar;

	private Image _valueImage;
	private float _capWidthPerInt;
	private float _valueWidthPerInt;
	
	public int Maximum
	{
		get 
		{ 
			return MAXVALUE + (int) Mathf.Round(CapBar.offsetMax.x / _capWidthPerInt);
		}
		set 
		{ 
			if (_capWidthPerInt == 0)
			{
				_capWidthPerInt = CapBar.rect.width / 10f;
			}
			if (_valueWidthPerInt == 0)
			{
				_valueWidthPerInt = _capWidthPerInt;
			}
			// Example: width 200 gives a step of 20, so Maximum 7 sets the offset to -60 and the
			// getter returns 10 + round(-60/20) = 7. Maximum must be set before Value, which uses
			// this step.
			CapBar.offsetMax = ((MAXVALUE - value) * _capWidthPerInt) * Vector2.left;
		}
	}
	
	public float Value
	{
		get
		{
			return Mathf.Round(Maximum + (ValueBar.offsetMax.x / _valueWidthPerInt));
		}
		set 
		{
			ValueBar.offsetMax = ((10 - value) - (MAXVALUE - Maximum)) * _capWidthPerInt * Vector2.left;
			if (_valueImage == null)
			{
				_valueImage = ValueBar.GetComponent<Image>();
			}
			if (value == 0 && _valueImage.color != Color.clear)
			{
				_valueImage.color = Color.clear;
			}
			if (value != 0 && _valueImage.color == Color.clear)
			{
				_valueImage.color = Color.white;
			}
		}
	}
}
