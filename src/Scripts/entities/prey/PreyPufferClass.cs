/*
 * Runs a pufferfish as a chain of animations. Each time a clip finishes, AnimationCompleteCallback
 * picks the next clip from the status. Status 2 inflates the fish and makes it inedible, it keeps
 * swimming big while the status is 1 or 2, and it deflates otherwise, becoming edible again once
 * the deflate finishes. The vision-cone angle is static and is read from the data of the first
 * instance that is initialised. Every later instance reuses it each time RunTimeReset calls
 * InitialBehavior.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class PreyPufferClass : PreyBaseClass
{
    private static bool _isStaticClassMembersInitialised = false;
    private static float _angleInRadiansOfVisionCone;

    public PreyPufferClass()
    {
    }

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);
        _ableToChangeDirectionInDanger = true;

        if (!PreyPufferClass._isStaticClassMembersInitialised)
        {
            PreyPufferClass._isStaticClassMembersInitialised = true;
            _angleInRadiansOfVisionCone = inData["angle_in_radians_of_vision_cone"].AsFloat;
        }
    }

    protected override void RunTimeReset()
    {
        base.RunTimeReset();
        InitialBehavior(_angleInRadiansOfVisionCone);
    }

    public void AnimationCompleteCallback(String inAnimationName)
    {
        // Status 1 does not start inflation, so a small puffer only grows at status 2.
        if (inAnimationName == "Small_Swim")
        {
            if(this._status == 2)
            {
                this._animation.Play("Pufferfish_Small_To_Big");
                this.MakeMeEdible(false);
            }
            else
            {
                this._animation.Play("Pufferfish_Small_Swim");
            }
        }
        else if (inAnimationName == "Big_Swim")
        {
            if(this._status == 2 || this._status == 1)
            {
                this._animation.Play("Pufferfish_Big_Swim");
            }
            else
            {
                this._animation.Play("Pufferfish_Big_To_Small");
            }
        }
        else if (inAnimationName == "Small_To_Big")
        {
            this._animation.Play("Pufferfish_Big_Swim");
        }
        else if (inAnimationName == "Big_To_Small")
        {
            this._animation.Play("Pufferfish_Small_Swim");
            this.MakeMeEdible (true);
        }   
    }
}
