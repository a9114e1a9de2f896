/*
 * Prey that turns back when it swims toward the player fish. While status is 1, FrameRender takes
 * the dot product of its velocity with the vector to the fish. At 0.6 or more it flags a direction
 * change and sets acceleration and velocity to the reversed heading. The vectors are not
 * normalised, so the threshold applies to their raw product.
 */
using SimpleJSON;
using UnityEngine;

public class PreyUpDownFishClass : PreyBaseClass
{
    private static float minDotProductValueForDirectionReversal = 0.6f;

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);
    }

    override protected void RunTimeReset()
    {
        base.RunTimeReset();

        InitialBehavior(2 * Mathf.PI);
    }

    override public void FrameRender()
    {
        if (_animation != null)
        {
            if (_status == 0)
            {
                _animation["UpDownFishAnimation"].speed = 1.0f;
            }
            else if (_status == 1)
            {
                // Negating the fish-to-prey vector gives the prey-to-fish direction.
                Vector2 distanceToFish = new Vector2(-_vFromFishToPrey.x, -_vFromFishToPrey.y);
                Vector2 travelDirection = new Vector2(_v.x, _v.y);
                if(Vector2.Dot(distanceToFish, travelDirection) >= minDotProductValueForDirectionReversal)
                {
                    _needToChangeDirectionNow = true;
                    SetAcceleration(Speed, new lib.utils.Vec2(-_v.x, -_v.y));
                    SetVelocity(Speed, new lib.utils.Vec2(-_v.x, -_v.y));
                }
                _animation["UpDownFishAnimation"].speed = _attributes.speed_fast / _attributes.speed_normal;
            }
            else
            {
                _animation["UpDownFishAnimation"].speed = _attributes.speed_fastest / _attributes.speed_normal;
            }
        }

        base.FrameRender();
    }
}
