/*
 * Holds prey movement and detection modifiers as pairs: a multiplier that defaults to 1 and an
 * additive offset that defaults to 0. Reset restores these identity values, so combining with a
 * reset instance changes nothing. CombineWith stacks another set by multiplying the multipliers
 * and summing the offsets. For example, speed_normal 1.2 combined with 0.5 gives 0.6, and
 * speed_normal_add 3 combined with 2 gives 5. Reset leaves expiry, unique_id and the remove
 * callback fields untouched.
 */
using System;

public class PreyRawAttributesClass
{
    public uint expiry = 0;
    public uint unique_id = 0;
    public RemoveCallbackDelegate removeCallback = null;
    /// <summary>
    /// With using System, Object here is System.Object. It holds the data passed to removeCallback.
    /// </summary>
    public Object removeCallbackData = null;
    public float distance_detect;
    public float distance_fatal;
    public float speed_normal;
    public float speed_fast;
    public float speed_fastest;
    public float acceleration;
    public float turn_cooldown;
    public float turn_rate;
    public float edible;
    public float distance_detect_add = 0;
    public float distance_fatal_add = 0;
    public float speed_normal_add = 0;
    public float speed_fast_add = 0;
    public float speed_fastest_add = 0;
    public float acceleration_add = 0;
    public float turn_cooldown_add = 0;
    public float turn_rate_add = 0;
    public float edible_add = 0;

    public PreyRawAttributesClass()
    {
        Reset();
    }

    public void Reset()
    {
        distance_detect = 1.0f; 
        distance_fatal = 1.0f;
        speed_normal = 1.0f;
        speed_fast = 1.0f;
        speed_fastest = 1.0f;
        acceleration = 1.0f;
        turn_cooldown = 1.0f;
        turn_rate = 1.0f;
        edible = 1.0f;
        distance_detect_add = 0.0f;
        distance_fatal_add = 0.0f;
        speed_normal_add = 0.0f;
        speed_fast_add = 0.0f;
        speed_fastest_add = 0.0f;
        acceleration_add = 0.0f;
        turn_cooldown_add = 0.0f;
        turn_rate_add = 0.0f;
        edible_add = 0.0f;
    }

    public void CombineWith(PreyRawAttributesClass inValue)
    {
        distance_detect *= inValue.distance_detect;
        distance_fatal *= inValue.distance_fatal;
        speed_normal *= inValue.speed_normal;
        speed_fast *= inValue.speed_fast;
        speed_fastest *= inValue.speed_fastest;
        acceleration *= inValue.acceleration;
        turn_cooldown *= inValue.turn_cooldown;
        turn_rate *= inValue.turn_rate;
        edible *= inValue.edible;
        distance_detect_add += inValue.distance_detect_add;
        distance_fatal_add += inValue.distance_fatal_add;
        speed_normal_add += inValue.speed_normal_add;
        speed_fast_add += inValue.speed_fast_add;
        speed_fastest_add += inValue.speed_fastest_add;
        acceleration_add += inValue.acceleration_add;
        turn_cooldown_add += inValue.turn_cooldown_add;
        turn_rate_add += inValue.turn_rate_add;
        edible_add += inValue.edible_add;
    }

    public delegate void RemoveCallbackDelegate(System.Object data);
}
