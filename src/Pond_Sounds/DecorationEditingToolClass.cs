/*
 * Positions and styles an editing gizmo laid over a pond decoration. The gizmo has a rotatable
 * main group holding a rotation knob, four translation arrows and up/down buttons. ScaleUI records
 * the prefab's knob distance and handle offsets on its first call, then places every handle around
 * the scaled knob radius. Callers move the tool onto a decoration with SetPositionToDecoration,
 * refresh the up/down buttons with UpdateZButtons, and dim or restore arrow alpha.
 */
using UnityEngine;

/// <summary>
/// DecorationEditingToolClass instance.
/// </summary>
public class DecorationEditingToolClass : MonoBehaviour {

	/// <summary>
	/// Alpha for dimmed arrows; UnDimAllArrows restores alpha 1.
	/// </summary>
	private const float ARROW_DIM_VALUE = 0.3f;
	[SerializeField]
	private Transform _mainGroup;
	[SerializeField]
	private SpriteRenderer _rotationKnobSprite;
	[SerializeField]
	Transform _translationKnob;
	[SerializeField]
	Transform _lineGroup;
	[SerializeField]
	private Transform _moveUpButton;
	[SerializeField]
	private Transform _moveDownButton;
	[SerializeField]
	private SpriteRenderer _translationArrowUp;
	[SerializeField]
	private SpriteRenderer _translationArrowDown;
	[SerializeField]
	private SpriteRenderer _translationArrowLeft;
	[SerializeField]
	private SpriteRenderer _translationArrowRight;
	[SerializeField]
	private SpriteRenderer _rotationArrow;

	/// <summary>
	/// Null until the first ScaleUI call, which stores the knob's unscaled local x distance here.
	/// </summary>
	float? _decoToolWidth;
	/// <summary>
	/// Stored as offsets beyond the knob distance, so the gap to the knob stays fixed while the
	/// knob radius scales.
	/// </summary>
	float _zButtonPosOffsetFromRotationKnob;
	float _translationArrowPosOffsetFromRotationKnob;



	public float AngleInDegrees{
		get{ return _mainGroup.localEulerAngles.z; }
		// Writes only the z angle, so any x or y rotation on the main group is reset to zero.
		set{ _mainGroup.localEulerAngles = Vector3.forward * value;}
	}

	public float UiZoomScale {
		get { return transform.localScale.x; }
		// Keeps z at 1 so the tool scales only in its plane.
		set{ Vector3 newScale = Vector3.one * value; newScale.z = 1f; transform.localScale = newScale;}
	}

	/// <summary>
	/// Reading .Value before ScaleUI has run throws, because the nullable is still empty.
	/// </summary>
	public float DecoToolWidth { get { return _decoToolWidth.Value; } }

	public void ScaleUI(float inScale) {
		// Captures the layout once. For example, a knob at x=2 and an up button at y=2.5 give an
		// offset of 0.5; ScaleUI(3) then puts the knob at 6 and the buttons at ±6.5.
		if (!_decoToolWidth.HasValue) {
			_decoToolWidth = _rotationKnobSprite.transform.localPosition.x;
			_zButtonPosOffsetFromRotationKnob = _moveUpButton.transform.localPosition.y - _decoToolWidth.Value;
			_translationArrowPosOffsetFromRotationKnob = _translationArrowUp.transform.localPosition.y - _decoToolWidth.Value;
		}

		// Scale line thickness while decoration scales
		Vector3 newScale = Vector3.one;
		newScale.x = inScale;
		newScale.y = inScale;
		// The lines scale with the decoration; z stays 1.
		_lineGroup.localScale = newScale;

		float posOnXY = _decoToolWidth.Value * inScale;
		_rotationKnobSprite.transform.localPosition = Vector3.right * posOnXY;
		float posOnYorX = posOnXY + _zButtonPosOffsetFromRotationKnob;
		_moveUpButton.transform.localPosition = Vector3.up * posOnYorX;
		_moveDownButton.transform.localPosition = Vector3.down * posOnYorX;

		posOnYorX = posOnXY + _translationArrowPosOffsetFromRotationKnob;
		_translationArrowUp.transform.localPosition = Vector3.up * posOnYorX;
		_translationArrowDown.transform.localPosition = Vector3.down * posOnYorX;
		// The left and right arrows reuse the offset measured from the up arrow.
		_translationArrowLeft.transform.localPosition = Vector3.left * posOnYorX;
		_translationArrowRight.transform.localPosition = Vector3.right * posOnYorX;
	}

	public Vector2 RotationKnobPosition {
		get { return (Vector2)_rotationKnobSprite.transform.position; }
	}

	public void SetPositionToDecoration(ZenPondDecorationClass inDeco) {
		Vector3 pos = inDeco.transform.position;
		// Hack to avoid object's z pos saturated at the near clip plane
		pos.z = transform.position.z;
		transform.position = pos;
	}

	public Vector2 UpButtonPosition { get { return (Vector2)_moveUpButton.transform.position; } }
	public Vector2 DownButtonPosition { get { return (Vector2)_moveDownButton.transform.position; } }
	public bool UpButtonActive { get { return _moveUpButton.gameObject.activeSelf; } }
	public bool DownButtonActive { get { return _moveDownButton.gameObject.activeSelf; } }

	public void DimTranslationArrows() {SetTranslationArrowsAlpha(ARROW_DIM_VALUE);}
	public void DimRotationArrows() {SetRotationArrowAlpha(ARROW_DIM_VALUE);}

	public void UnDimAllArrows () {SetTranslationArrowsAlpha(1f);SetRotationArrowAlpha(1f);}

	private void SetTranslationArrowsAlpha(float inValue) {
		// Skips the write when the alpha already matches. The up arrow's alpha stands for all four
		// arrows, and its RGB is copied to the others.
		if (_translationArrowUp.color.a != inValue) {
			Color newCol = _translationArrowUp.color; newCol.a = inValue;
			_translationArrowUp.color = newCol;
			_translationArrowDown.color = newCol;
			_translationArrowLeft.color = newCol;
			_translationArrowRight.color = newCol;
		}
	}
	private void SetRotationArrowAlpha(float inValue) {
		if (_rotationArrow.color.a != inValue) {
			Color newCol = _rotationArrow.color; newCol.a = inValue;
			_rotationArrow.color = newCol;
		}
	}

	public void UpdateZButtons(ZenPondDecorationClass inDeco) {
		// Shows each button only when the manager reports a next decoration in that direction.
		bool shouldDisplay = ZenPondDecorationManagerClass.IndexOfNextDecorationAbove(inDeco).HasValue;
		if (_moveUpButton.gameObject.activeSelf != shouldDisplay) _moveUpButton.gameObject.SetActive(shouldDisplay);
		shouldDisplay = ZenPondDecorationManagerClass.IndexOfNextDecorationBelow(inDeco).HasValue;
		if (_moveDownButton.gameObject.activeSelf != shouldDisplay) _moveDownButton.gameObject.SetActive(shouldDisplay);
	}

	public void SetRotationHandleColor(Color inColor) {
		_rotationKnobSprite.color = inColor;
	}

	public void PointHandleToCenterOfScreen() {
		Vector2 cameraPos = Camera.main.transform.position;
		// The angle of the vector from the tool to the camera. For example, a camera straight
		// above the tool gives 90°, turning the knob's local +x axis toward it.
		AngleInDegrees = Mathf.Atan2(cameraPos.y - transform.position.y, cameraPos.x - transform.position.x) * Mathf.Rad2Deg;
	}
}
