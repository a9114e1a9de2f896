/*
 * Runs the pond scene: fish, decorations, bubbles, water layers and a camera that can be dragged
 * and flung within a radius set by the pond size. Initialise must run first; it registers the
 * static instance that CurrentWorldRadius reads, sets the starting size and resets the camera.
 * FrameUpdate, driven from outside, raises OnFrameUpdateEvent, updates every fish, applies camera
 * inertia and feeds the camera's movement to the bubbles. SetActive saves and restores the camera
 * zoom and position across visits. Fish and decorations are built over several frames by
 * coroutines, and decoration placing and editing is passed to the touch handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public class ZenPondClass : MonoBehaviour
{
    public delegate void OnFrameUpdateEventHandler(float inDeltaTime);

    /// <summary>
    /// Static, so subscribers hear from whichever instance is running FrameUpdate.
    /// </summary>
    public static OnFrameUpdateEventHandler OnFrameUpdateEvent;

    public delegate void ZenPondDecorationPopulationCompleteEvent();

    public static ZenPondDecorationPopulationCompleteEvent DecorationPopulationCompleteHandler;

    [SerializeField] // Parent for the fish
    private GameObject _fishHolder;

    [SerializeField] private ParticleSystem _bubbleParticles;

    [SerializeField] private PondBoundaryClass _pondBoundary;
    [SerializeField] private WaterCausticClass _causticSprite;
    [SerializeField] private WaterCausticClass _colourGradient;

    /// <summary>
    /// Units per second squared taken off the camera speed while it is at 50 or above.
    /// </summary>
    private const float FRICTION = 1400f;

	private List<ZenPondFishClass> _fishList = new List<ZenPondFishClass>();

    private bool _hasInit = false;

    private static ZenPondClass _obj;

    private ZenPondDecorationManagerClass _zenPondDecorationManager;
    private ZenPondTouchHandlerClass _touchHandler;
    private BubblesManagerClass _bubblesManager;

    /// <summary>
    /// Starts at -1 so the first set to 0 in Initialise differs from it and runs the setter's size
    /// work.
    /// </summary>
    private int _pondSizeIndex = -1;

    private Vector2 _velocity;
    private Vector2 _deceleration;

    private Tween _pondExpandingTween;

    // Used for "non-persistant expansion" to remember what the expanded
    // zoom was last time it expanded (non persistently).
    private float _currentOrthographicSize;
    private float _defaultOrthographicSize;

    private float _cameraScaleMinPercentage = 0.8f;
    private float _cameraScaleValue = ZenPondTouchHandlerClass.CameraMinimumScaleValue;
    private Vector3 _previousCameraPosition = Vector3.zero;

    public static int[] WORLD_RADII = new int[] { 640, 1240, 1840, 2440, 3040, 3640, 4240, 4840 };
    /// <summary>
    /// Reads _obj, so it only works once Initialise has set the instance.
    /// </summary>
    public static int CurrentWorldRadius { get { return WORLD_RADII[_obj.PondSizeIndex]; } }

    /// <summary>
    /// Starts as 640 squared, the radius for size index 0; the PondSizeIndex setter keeps it in
    /// step.
    /// </summary>
    public static int CurrentWorldRadiusSquared = 409600;

    public void Initialise()
    {
        // Guarded so repeated calls don't rebuild the managers or reset the camera and zoom again.
        if (!_hasInit)
        {
            _obj = this;

            _hasInit = true;

            _zenPondDecorationManager = GetComponent<ZenPondDecorationManagerClass>();

            _bubblesManager = new BubblesManagerClass();
            _bubblesManager.Initialise(_bubbleParticles, false);

            _pondBoundary.Initialise();

            PondSizeIndex = 0;

            // Reset the ZenPond Camera Position at first load.
            Vector3 cameraPos = Camera.main.transform.position;
            cameraPos.x = 0;
            cameraPos.y = 0;
            Camera.main.transform.position = cameraPos;
            _previousCameraPosition = cameraPos;

            // Remember the orthographic sizes of the camera for when returning to
            // zenpond, remembering the last zoom per-session.
            _defaultOrthographicSize = Camera.main.orthographicSize;
            _currentOrthographicSize = _defaultOrthographicSize;

            _touchHandler = GetComponent<ZenPondTouchHandlerClass>();
            _touchHandler.Initialise();
        }
    }

    public void ResetPond()
    {
        // Only the remembered position is cleared; the next SetActive with Mode.Add then puts the
        // camera at the origin but keeps the saved zoom.
        _previousCameraPosition.x = 0;
        _previousCameraPosition.y = 0;
    }

    public void RefreshPondFishes(List<GeneticsClass> inFishData)
    {
        StartCoroutine(PopulateFishesWithDelay(inFishData));
    }

    private IEnumerator PopulateFishesWithDelay(List<GeneticsClass> inFishData)
    {
        int currentFishListCount = inFishData.Count;

        for (int i = 0; i < currentFishListCount; i++)
        {
            ZenPondFishClass fish = null;
            // Reuses fish objects by index and makes a new one only when the list is exactly one
            // short, so the list grows in step with i.
            if (_fishList.Count == i)
            {
                fish = PrefabInstantiator.Obj.MakeKoi().AddComponent<ZenPondFishClass>();
                fish.transform.SetParent(_fishHolder.transform);
                _fishList.Add(fish);
            }
            else
            {
                fish = _fishList[i];
            }

            fish.Initialise(inFishData[i], 0, 0, 0);

            fish.z = i * 0.3f;

            // Sets up one fish per frame to spread the cost.
            yield return null;
        }

        if (_fishList.Count > currentFishListCount)
        {
            // Removes surplus fish from the end; 5 existing fish and 3 data entries reuse 0 to 2,
            // then destroy 4 and 3.
            for (int i = _fishList.Count - 1; i >= currentFishListCount; i--)
            {
                _fishList[i].DestroySelf();
                _fishList.RemoveAt(i);
            }
        }
    }

    public void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
    {
        gameObject.SetActive(inActive);

		if (inActive)
        {
			Input.multiTouchEnabled = true;

            // Zoom and position are only restored when entering in Add mode; other modes keep the
            // camera as it is.
            if (inMode == ScreenPanelBaseClass.Mode.Add)
            {
                // Restore the last zoomed-in settings when entering.
                Camera.main.orthographicSize = _currentOrthographicSize;
                Camera.main.transform.position = _previousCameraPosition;
            }
        }
        else
        {
            if (inMode == ScreenPanelBaseClass.Mode.Remove)
            {
                // Remember the last zoomed-in settings when exiting,
                // then go back to the default zoom for the rest of Zk
                // to render as expected.
                _currentOrthographicSize = Camera.main.orthographicSize;
                // The pond zoom is saved for the next visit, while the rest of the game gets the
                // default size back.
                Camera.main.orthographicSize = _defaultOrthographicSize;
            }

            Input.multiTouchEnabled = false;

            ZenPondDecorationClass.ClearAllParticles();

            for (int i = _fishList.Count - 1; i >= 0; i--)
                _fishList[i].SetInvisible();
        }
    }

    public void SetTouchHandlerActiveTo(bool inActive)
    {
        // Before Initialise there is no handler, so the call does nothing.
        if (_touchHandler != null)
        {
            if (inActive)
            {
                _touchHandler.Activate();
            }
            else
            {
                _touchHandler.Deactivate();
            }
        }
    }

    public void FrameUpdate(float inElapsedSeconds, int inTicks)
    {
        if (isActiveAndEnabled)
        {
            if (OnFrameUpdateEvent != null)
            {
                OnFrameUpdateEvent(inElapsedSeconds);
            }

            int fishCount = _fishList.Count;

            // Walks backwards, which stays correct if a fish leaves the list during its update.
            for (int i = fishCount - 1; i >= 0; i--)
                _fishList[i].RemoteFrameUpdate(inElapsedSeconds, inTicks, null, false);

            // Camera velocity stuff
            if (_velocity != Vector2.zero)
            {
                Vector3 newvelocity = Vector3.zero;
                newvelocity.x += _velocity.x * inElapsedSeconds;
                newvelocity.y += _velocity.y * inElapsedSeconds;
                // Velocity is scaled by frame time into a displacement; MoveCamera moves opposite
                // to it and keeps it inside the world limit.
                MoveCamera(newvelocity);

                // At 50 or more speed falls linearly by FRICTION per second along its direction;
                // below 50 it shrinks by 10% a frame and stops under 10, so a fling of 800 at 60
                // fps loses about 23 a frame until it dips below 50.
                if (_velocity.magnitude < 50)
                {
                    _velocity *= 0.9f;

                    if (_velocity.magnitude < 10f)
                        StopVelocity();
                }
                else
                    _velocity -= _deceleration * inElapsedSeconds;
            }

            Vector3 _camPos = Camera.main.transform.position;
            // The difference must be taken before _previousCameraPosition is overwritten, since
            // the bubbles use this frame's camera movement.
            float _camPosDiffX = _camPos.x - _previousCameraPosition.x;
            float _camPosDiffY = _camPos.y - _previousCameraPosition.y;

            // Bubbles
            _bubblesManager.FrameUpdate(_camPos.x, _camPos.y, _camPosDiffX, _camPosDiffY, 0, 0);
            _previousCameraPosition = _camPos;

            _causticSprite.FrameUpdate(inElapsedSeconds, inTicks);

            _colourGradient.FrameUpdate(inElapsedSeconds, inTicks);
        }
    }

    public void MoveCamera(Vector3 inPosition)
    {
        Camera camera = Camera.main;

        inPosition.z = camera.transform.position.z;

        // Move position of the camera
        camera.transform.Translate(-inPosition.x, -inPosition.y, 0);

        // Move camera back if it's too far away
        Vector3 center = transform.position; // The center should be where the pond is
        // Giving the centre the camera's z keeps the clamp below to the x-y plane.
        center.z = camera.transform.position.z;

        // Factor the camera's world limit by scale (zoom difference).
        float cameraScalePercentage = _cameraScaleValue / camera.orthographicSize;
        cameraScalePercentage = Mathf.Clamp(cameraScalePercentage, _cameraScaleMinPercentage, 1f);

        float worldMoveLimit = CurrentWorldRadius * cameraScalePercentage;

        // Check camera distance from center.
        Vector3 cameraToCenter = camera.transform.position - center;
        // Pulls the camera back onto a circle of radius worldMoveLimit around the pond when it
        // goes past it.
        camera.transform.position = center + Vector3.ClampMagnitude(cameraToCenter, worldMoveLimit);
    }

    public void SetVelocity(Vector2 inVelocity)
    {
        _velocity = inVelocity;
        // Speed is capped at 800, and deceleration points along the velocity so subtracting it
        // slows the camera without turning it.
        _velocity = Vector2.ClampMagnitude(_velocity, 800f);
        _deceleration = _velocity.normalized * FRICTION;
    }

    public void StopVelocity()
    {
        _velocity = Vector2.zero;
        _deceleration = Vector2.zero;
    }

    public void AddFishToPond(FishAnimationClass inFish)
    {
        inFish.SetNewParent(_fishHolder.transform);
    }

    public void PopulateDecorations(List<ZenPondDecorationDataClass> inDataList)
    {
        _zenPondDecorationManager.ClearAllDecorations();

        // Clearing first and building later means old decorations are gone before the new ones
        // appear.
        StartCoroutine(PopulateDecorationsWithDelay(inDataList));
    }

    private IEnumerator PopulateDecorationsWithDelay(List<ZenPondDecorationDataClass> inDataList)
    {
        int currentCount = 0;

        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        foreach (ZenPondDecorationDataClass data in inDataList)
        {
            _zenPondDecorationManager.MakeDecoration(data, false);

            currentCount++;

            // Builds 10 decorations per frame; 25 take three frames, with waits after the 10th and
            // 20th.
            if (currentCount == 10)
            {
                currentCount = 0;
                yield return wait;
            }
        }

        // Fired once after every decoration is built, even when the list is empty.
        if (DecorationPopulationCompleteHandler != null)
            DecorationPopulationCompleteHandler();
    }

    public void PlaceNewDecoration(int inTid)
    {
        // Build data
        ZenPondDecorationDataClass data = new ZenPondDecorationDataClass(inTid);
        Vector3 cameraPosition = Camera.main.transform.position;
        data.x = cameraPosition.x;
        data.y = cameraPosition.y;
        // New decorations appear at the view centre at scale 1 and no rotation.
        data.scale = 1;
        data.rotationInDegrees = 0;

        PlaceNewDecoration(data);
    }

    public void PlaceAnotherCurrentDecoration()
    {
        // Copies the selected decoration's data, so a decoration must be selected or the call
        // throws.
        PlaceNewDecoration(new ZenPondDecorationDataClass(_touchHandler.CurrentDecoration.Data));
    }

    private void PlaceNewDecoration(ZenPondDecorationDataClass inData)
    {
        // Build the decoration
        ZenPondDecorationClass decoration = _zenPondDecorationManager.MakeDecoration(inData, true);

        // Select the decoration to edit it
        _touchHandler.SelectDecorationAndActivateEditMode(decoration, transform.position);
    }

    public void StopEditingAndDiscardChanges()
    {
        _touchHandler.StopEditAndDiscardChanges();
    }

    public void StopEditing()
    {
        _touchHandler.StopEditing();
    }

    public void RemoveDecorationFromPond()
    {
        _zenPondDecorationManager.RemoveDecoration(_touchHandler.CurrentDecoration);
        // Editing stops after removal so the handler doesn't stay on the removed decoration.
        _touchHandler.StopEditing();
    }

    public ZenPondDecorationDataClass SelectedDecorationData
    {
        get
        {
            if (_touchHandler == null || _touchHandler.CurrentDecoration == null)
                return null;

            return _touchHandler.CurrentDecoration.Data;
        }
    }

    public int PondSizeIndex
    {
        // Reads as 0 while the backing field is still -1.
        get { return Mathf.Max(_pondSizeIndex, 0); }
        set
        {
            if (_pondSizeIndex != value)
            {
                // An out-of-range value is reported and then clamped, so 9 becomes 7 and the
                // radius 4840.
                if (value < 0 || value >= WORLD_RADII.Length)
                    GameClass.HandleError("Out of bounds. Setting PondSizeIndex to out of range value: " + value);

                _pondSizeIndex = Mathf.Clamp(value, 0, WORLD_RADII.Length - 1);

                CurrentWorldRadiusSquared = CurrentWorldRadius * CurrentWorldRadius;

                // The boundary gets the move limit plus 10; WorldMoveLimit is read after the index
                // changes, so it reflects the new radius.
                _pondBoundary.RunTimeReset(PondSizeIndex, new int[2] { WorldMoveLimit + 10, 1068 });
            }
        }
    }

    public int WorldMoveLimit
    {
        get
        {
            // While an expansion tween exists the limit follows the boundary's x scale, rounded
            // down; otherwise it is the plain radius.
            return IsExpanding() ? Mathf.FloorToInt(CurrentWorldRadius * _pondBoundary.scaleX) : CurrentWorldRadius;
        }
    }

    public bool IsExpanding()
    {
        return (_pondExpandingTween != null);
    }

    public static ZenPondClass Obj
    {
        get
        {
            return _obj;
        }
    }
}
