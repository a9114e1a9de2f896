/*
 * A puffer variant that is always reported as size 200. Initialise and RunTimeReset run the
 * puffer's versions first, so InitialBehavior is called twice. The second call uses this class's
 * own static vision angle, which is read once from the first instance's data.
 */
using UnityEngine;
using SimpleJSON;

public class PreyRedPufferClass : PreyPufferClass
{
    private static bool _isStaticClassMembersInitialised = false;
    private static float _angleInRadiansOfVisionCone;

    public PreyRedPufferClass()
    {
    }
		
    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);
        _ableToChangeDirectionInDanger = true;

        if (!PreyRedPufferClass._isStaticClassMembersInitialised)
        {
            PreyRedPufferClass._isStaticClassMembersInitialised = true;
            _angleInRadiansOfVisionCone = inData["angle_in_radians_of_vision_cone"].AsFloat;
        }
    }

    protected override void RunTimeReset()
    {
        base.RunTimeReset();
        InitialBehavior(_angleInRadiansOfVisionCone);
    }

    public override float size
    {
        get
        {
            return 200f;
        }
    }
}
