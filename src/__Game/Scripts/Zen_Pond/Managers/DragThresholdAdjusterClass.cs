/*
 * Scales the EventSystem drag threshold by the device scale factor at Start, so 10 at factor 2
 * becomes 20. Override sets a temporary value and Restore brings back the scaled one; both do
 * nothing until Start has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragThresholdAdjusterClass : MonoBehaviour
{
    public static DragThresholdAdjusterClass _obj;
    private EventSystem _eventSystem;

    private int _scaledDragThreshold;

    void Start()
    {
        _obj = this;
        _eventSystem = GetComponent<EventSystem>();
        _scaledDragThreshold = (int)(_eventSystem.pixelDragThreshold * DeviceDetailsClass.Obj.ScaleFactor);

        _eventSystem.pixelDragThreshold = _scaledDragThreshold;
    }

    public static void Override(int value)
    {
        if (_obj)
        {
            _obj._eventSystem.pixelDragThreshold = value;
        }
    }

    public static void Restore()
    {
        if (_obj)
        {
            _obj._eventSystem.pixelDragThreshold = _obj._scaledDragThreshold;
        }
    }
}
