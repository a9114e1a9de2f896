using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Touches on the zen pond: a drag pans the camera (and flicks it on release), a pinch zooms, a tap on a decoration
/// of the player's own pond selects it for editing. While editing, the decoration is dragged to move it, its knob
/// turns and scales it, its up/down buttons change its stacking order.
/// </summary>
public class ZenPondTouchHandlerClass : MonoBehaviour
{
	public delegate void EditEventHandler();
	public static event EditEventHandler OnStartEditEvent;
	public static event EditEventHandler OnCancelEditEvent;
	public static event EditEventHandler OnDecorationSelectedEvent;

	/// <summary>
	/// The smallest orthographic size of the zen pond camera (zoomed in the most).
	/// </summary>
	public const float CameraMinimumScaleValue = 384f;

	private enum DragMode { None, Camera, Move, RotateAndScale }

	private const float TAP_MAX_DISTANCE = 12f; // screen pixels
	private const float HANDLE_RADIUS = 40f; // world units at the minimum zoom
	private const float MIN_DECORATION_SCALE = 0.4f;
	private const float MAX_DECORATION_SCALE = 1f;

	[SerializeField] private DecorationEditingToolClass _editingTool;
	[SerializeField] private float _cameraMaximumScaleValue = 640f;

	private static ZenPondTouchHandlerClass _obj;
	private static bool _hasUnsavedEdits;

	private ZenPondClass _pond;
	private bool _active;
	private ZenPondDecorationClass _currentDecoration;
	private ZenPondDecorationDataClass _dataBeforeEdit;
	private int _zBeforeEdit;
	private Vector3 _pondCentre;

	private DragMode _dragMode = DragMode.None;
	private Vector2 _pressScreenPosition;
	private Vector2 _lastScreenPosition;
	private Vector2 _moveOffset;
	private Vector2 _cameraVelocity;
	private bool _movedBeyondTap;
	private float _lastPinchDistance;

	public void Initialise()
	{
		_obj = this;
		_pond = GetComponent<ZenPondClass>();
		_pondCentre = transform.position;
		if (_editingTool != null)
		{
			_editingTool.gameObject.SetActive(false);
		}
		ZenPondClass.OnFrameUpdateEvent += FrameUpdate;
	}

	public void Activate()
	{
		_active = true;
	}

	public void Deactivate()
	{
		_active = false;
		_dragMode = DragMode.None;
		_lastPinchDistance = 0;
		if (_pond != null)
		{
			_pond.StopVelocity();
		}
	}

	public void SelectDecorationAndActivateEditMode(ZenPondDecorationClass inDecoration, Vector3 inPondCentre)
	{
		if (inDecoration == null)
		{
			return;
		}
		bool wasEditing = _currentDecoration != null;
		if (wasEditing && _currentDecoration != inDecoration)
		{
			StopEditing();
			wasEditing = false;
		}

		_pondCentre = inPondCentre;
		_currentDecoration = inDecoration;
		_dataBeforeEdit = new ZenPondDecorationDataClass(inDecoration.Data);
		_zBeforeEdit = inDecoration.Data.z;
		inDecoration.TriggerPickUpEffect();
		RefreshEditingTool();

		if (!wasEditing && OnStartEditEvent != null)
		{
			OnStartEditEvent();
		}
		if (OnDecorationSelectedEvent != null)
		{
			OnDecorationSelectedEvent();
		}
	}

	public void StopEditAndDiscardChanges()
	{
		if (_currentDecoration != null)
		{
			_currentDecoration.x = _dataBeforeEdit.x;
			_currentDecoration.y = _dataBeforeEdit.y;
			_currentDecoration.scaleXY = _dataBeforeEdit.scale;
			_currentDecoration.rotationDegrees = _dataBeforeEdit.rotationInDegrees;
			if (_currentDecoration.Data.z != _zBeforeEdit)
			{
				_hasUnsavedEdits = true; // the stacking order is kept
			}
		}
		EndEdit();
	}

	public void StopEditing()
	{
		if (_currentDecoration != null)
		{
			_hasUnsavedEdits = true;
		}
		EndEdit();
	}

	private void EndEdit()
	{
		_dragMode = DragMode.None;
		if (_currentDecoration == null)
		{
			return;
		}
		if (_currentDecoration.gameObject.activeInHierarchy)
		{
			_currentDecoration.TriggerDropEffect();
		}
		_currentDecoration = null;
		_dataBeforeEdit = null;
		if (_editingTool != null)
		{
			_editingTool.gameObject.SetActive(false);
		}
		if (OnCancelEditEvent != null)
		{
			OnCancelEditEvent();
		}
	}

	/// <summary>
	/// Sends the player's decoration placements to the server if they changed since the last save.
	/// </summary>
	public static void TrySaveDecorationEditsToServer()
	{
		if (!_hasUnsavedEdits || GameClass.Obj == null || GameClass.Obj.ServerPhp == null)
		{
			return;
		}
		_hasUnsavedEdits = false;
		GameClass.Obj.ServerPhp.SaveZenPond(1, ZenPondDecorationDataClass.MakeServerDataFromZenPondDecorations(GameClass.Obj.GameData.ZenPondDecorationPlacements));
	}

	private void FrameUpdate(float inElapsedSeconds)
	{
		if (!_active)
		{
			return;
		}
		Camera camera = Camera.main;

		if (Input.touchCount >= 2)
		{
			Pinch(camera);
			return;
		}
		_lastPinchDistance = 0;

		Vector2 screenPosition = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
		{
			if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
			{
				Press(camera, screenPosition);
			}
		}
		else if (Input.GetMouseButton(0))
		{
			if (_dragMode != DragMode.None)
			{
				Drag(camera, screenPosition, inElapsedSeconds);
			}
		}
		else if (_dragMode != DragMode.None)
		{
			Release(camera, screenPosition);
		}
	}

	private void Press(Camera inCamera, Vector2 inScreenPosition)
	{
		_pressScreenPosition = inScreenPosition;
		_lastScreenPosition = inScreenPosition;
		_movedBeyondTap = false;
		_cameraVelocity = Vector2.zero;
		_pond.StopVelocity();

		Vector2 world = inCamera.ScreenToWorldPoint(inScreenPosition);
		_dragMode = DragMode.Camera;
		if (_currentDecoration != null)
		{
			float handleRadius = HANDLE_RADIUS * _editingTool.UiZoomScale;
			if (Vector2.Distance(world, _editingTool.RotationKnobPosition) < handleRadius)
			{
				_dragMode = DragMode.RotateAndScale;
			}
			else if (_editingTool.UpButtonActive && Vector2.Distance(world, _editingTool.UpButtonPosition) < handleRadius)
			{
				ZenPondDecorationManagerClass.MoveDecorationUp(_currentDecoration);
				_editingTool.UpdateZButtons(_currentDecoration);
				_dragMode = DragMode.None;
			}
			else if (_editingTool.DownButtonActive && Vector2.Distance(world, _editingTool.DownButtonPosition) < handleRadius)
			{
				ZenPondDecorationManagerClass.MoveDecorationDown(_currentDecoration);
				_editingTool.UpdateZButtons(_currentDecoration);
				_dragMode = DragMode.None;
			}
			else if (Vector2.Distance(world, _currentDecoration.transform.position) < Mathf.Max(_currentDecoration.Radius, handleRadius))
			{
				_dragMode = DragMode.Move;
				_moveOffset = (Vector2)_currentDecoration.transform.position - world;
			}
		}
	}

	private void Drag(Camera inCamera, Vector2 inScreenPosition, float inElapsedSeconds)
	{
		if ((inScreenPosition - _pressScreenPosition).magnitude > TAP_MAX_DISTANCE)
		{
			_movedBeyondTap = true;
		}
		Vector2 world = inCamera.ScreenToWorldPoint(inScreenPosition);

		switch (_dragMode)
		{
		case DragMode.Camera:
			Vector2 lastWorld = inCamera.ScreenToWorldPoint(_lastScreenPosition);
			Vector2 delta = world - lastWorld;
			_pond.MoveCamera(delta);
			if (inElapsedSeconds > 0)
			{
				_cameraVelocity = delta / inElapsedSeconds;
			}
			break;
		case DragMode.Move:
			Vector2 target = world + _moveOffset;
			Vector2 fromCentre = Vector2.ClampMagnitude(target - (Vector2)_pondCentre, ZenPondClass.CurrentWorldRadius);
			_currentDecoration.x = _pondCentre.x + fromCentre.x;
			_currentDecoration.y = _pondCentre.y + fromCentre.y;
			_editingTool.SetPositionToDecoration(_currentDecoration);
			_editingTool.DimRotationArrows();
			break;
		case DragMode.RotateAndScale:
			Vector2 fromDecoration = world - (Vector2)_currentDecoration.transform.position;
			float angle = Mathf.Atan2(fromDecoration.y, fromDecoration.x) * Mathf.Rad2Deg;
			float uiScale = fromDecoration.magnitude / (_editingTool.DecoToolWidth * _editingTool.UiZoomScale);
			float scale = Mathf.Clamp(uiScale / Mathf.Max(_currentDecoration.SpriteRadiusRatio, 0.0001f), MIN_DECORATION_SCALE, MAX_DECORATION_SCALE);
			_currentDecoration.rotationDegrees = angle;
			_currentDecoration.scaleXY = scale;
			_editingTool.AngleInDegrees = angle;
			_editingTool.ScaleUI(_currentDecoration.SpriteRadiusRatio * scale);
			_editingTool.DimTranslationArrows();
			break;
		}
		_lastScreenPosition = inScreenPosition;
	}

	private void Release(Camera inCamera, Vector2 inScreenPosition)
	{
		DragMode mode = _dragMode;
		_dragMode = DragMode.None;

		if (mode == DragMode.Camera)
		{
			if (_movedBeyondTap)
			{
				_pond.SetVelocity(_cameraVelocity);
			}
			else if (ScreenZenPondClass.IsInUserPond && _currentDecoration == null)
			{
				Transform tapped = ZenPondDecorationManagerClass.GetNearestDecorationFromPosition(inCamera.ScreenToWorldPoint(inScreenPosition));
				if (tapped != null)
				{
					SelectDecorationAndActivateEditMode(tapped.GetComponent<ZenPondDecorationClass>(), _pondCentre);
				}
			}
		}
		else if (_currentDecoration != null)
		{
			_editingTool.UnDimAllArrows();
			_editingTool.UpdateZButtons(_currentDecoration);
		}
	}

	private void Pinch(Camera inCamera)
	{
		_dragMode = DragMode.None;
		float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
		if (_lastPinchDistance > 0 && distance > 0)
		{
			inCamera.orthographicSize = Mathf.Clamp(inCamera.orthographicSize * _lastPinchDistance / distance, CameraMinimumScaleValue, _cameraMaximumScaleValue);
			_pond.MoveCamera(Vector3.zero); // keeps the view inside the pond at the new zoom
			if (_currentDecoration != null)
			{
				_editingTool.UiZoomScale = inCamera.orthographicSize / CameraMinimumScaleValue;
			}
		}
		_lastPinchDistance = distance;
	}

	private void RefreshEditingTool()
	{
		_editingTool.gameObject.SetActive(true);
		_editingTool.UiZoomScale = Camera.main.orthographicSize / CameraMinimumScaleValue;
		_editingTool.SetPositionToDecoration(_currentDecoration);
		_editingTool.AngleInDegrees = _currentDecoration.Data.rotationInDegrees;
		_editingTool.ScaleUI(_currentDecoration.SpriteRadiusRatio * _currentDecoration.Data.scale);
		_editingTool.UpdateZButtons(_currentDecoration);
		_editingTool.UnDimAllArrows();
	}

	public ZenPondDecorationClass CurrentDecoration
	{
		get { return _currentDecoration; }
	}

	public static bool IsEditing
	{
		get { return _obj != null && _obj._currentDecoration != null; }
	}
}
