/*
 * Wraps the yield egg prefab's Animation, exposing play, pause-aware playing state, speed and time
 * for its default clip. Make is the factory: it instantiates the prefab, caches the Animation and
 * an added EasyMonoBehaviour, and subscribes the two handlers. It leaves the animation stopped,
 * detached from any parent, at z 111. RadialStartComplete and RadialMidComplete forward to
 * subscribers of radialMidPoint and radialEndPoint.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(AnimationAddOn))]
public class YieldEggAnimationClass : MonoBehaviour
{
    #region Public events
    public event EventHandler radialMidPoint;
    public event EventHandler radialEndPoint;
    #endregion
    #region Initialisation
    public static YieldEggAnimationClass Make(EventHandler mid, EventHandler end)
    {
        YieldEggAnimationClass YieldEggAnimationClass = PrefabInstantiator.Obj.MakeYieldEgg().GetComponent<YieldEggAnimationClass>();
        YieldEggAnimationClass._animation = YieldEggAnimationClass.GetComponent<Animation>();
        YieldEggAnimationClass._easy = YieldEggAnimationClass.gameObject.AddComponent<EasyMonoBehaviour>();
        // Either handler may be null; it is then simply not subscribed.
        if (mid != null)
        {
            YieldEggAnimationClass.radialMidPoint += mid;
        }
        if (end != null)
        {
            YieldEggAnimationClass.radialEndPoint += end;
        }
        // Returned stopped, so the caller decides when to start it with Play.
        YieldEggAnimationClass._animation.Stop();
        YieldEggAnimationClass.transform.SetParent(null);
        Vector3 pos = YieldEggAnimationClass.transform.position;
        pos.z = 111;
        YieldEggAnimationClass.transform.position = pos;
        return YieldEggAnimationClass;
    }
    #endregion
    #region Overrides
    /// <summary>
    /// Raises radialMidPoint, so a handler passed to Make as mid runs when this start-complete step
    /// fires.
    /// </summary>
    void RadialStartComplete()
    {
        if (radialMidPoint != null)
        {
            radialMidPoint(this, new System.EventArgs());
        }
    }

    /// <summary>
    /// Raises radialEndPoint, one step later than its name suggests, after the mid segment
    /// completes.
    /// </summary>
    void RadialMidComplete()
    {
        if (radialEndPoint != null)
        {
            radialEndPoint(this, new System.EventArgs());
        }
    }
    #endregion
    #region Utility
    private Animation _animation;
    private EasyMonoBehaviour _easy;

    public bool Play()
    {
        return _animation.Play();
    }

    public bool IsPlaying
    {
        get
        {
            // Treats a speed of 0 as paused, so an animation frozen by setting Speed to 0 reports
            // false here.
            return (_animation.isPlaying && Speed != 0);
        }
    }

    public EasyMonoBehaviour Easy
    {
        get { return _easy; }
    }

    public float Speed
    {
        // Speed and Time both act on the AnimationState named after the default clip, not on other
        // clips in the Animation.
        get { return _animation[_animation.clip.name].speed; }
        set { _animation[_animation.clip.name].speed = value; }
    }

    public float Time
    {
        get { return _animation[_animation.clip.name].time; }
        set { _animation[_animation.clip.name].time = value; }
    }
    #endregion
}
