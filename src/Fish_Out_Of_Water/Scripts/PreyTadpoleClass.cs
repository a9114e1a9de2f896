/*
 * Tadpole prey that shrinks to 0.9 scale on setup and calls InitialBehavior on every reset. Its
 * clip plays at normal speed at status 0, at fast over normal at status 1, and at fastest over
 * normal otherwise. The clip name is a virtual property, so a subclass can swap it.
 */
using SimpleJSON;

public class PreyTadpoleClass : PreyBaseClass
{
    virtual protected string defaultAnimationName { get { return _defaultAnimationName; } }
    private static string _defaultAnimationName = "TadpoleAnimation";

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);

        scaleX = scaleY = 0.9f;
    }

    override protected void RunTimeReset()
    {
        base.RunTimeReset();

        InitialBehavior(5.24646f);
    }

    override public void FrameRender()
    {
        if (_animation != null)
        {
            if (_status == 0)
            {
                _animation[defaultAnimationName].speed = 1.0f;
            }
            else if (_status == 1)
            {
                _animation[defaultAnimationName].speed = _attributes.speed_fast / _attributes.speed_normal;
            }
            else
            {
                _animation[defaultAnimationName].speed = _attributes.speed_fastest / _attributes.speed_normal;
            }
        }

        base.FrameRender();
    }
}
