/*
 * Positions the floor: FrameUpdate copies the main camera's local x and y, while
 * DragonPondFrameUpdate uses a given target position.
 */
using UnityEngine;

public class FloorTexturedClass : EasyMonoBehaviour {
    private EasyMonoBehaviour _environment;

    public void FrameUpdate(float inElapsedSeconds, int inTicks)
    {
        x = Camera.main.transform.localPosition.x;
        y = Camera.main.transform.localPosition.y;
    }

    public void DragonPondFrameUpdate(float inElaspedSeconds, int inTicks, float inTargetX, float inTargetY)
    {
        x = inTargetX;
        y = inTargetY;
    }
}
