/*
 * Sticky prey that uses the snowflake clip and waits 2 seconds after detaching before chasing
 * again.
 */
using SimpleJSON;

public class PreySnowflakeClass : PreyStickyClass
{
    private static string _defaultAnimationName = "SnowflakeAnimation";
    protected override string defaultAnimationName { get { return _defaultAnimationName; } }
    private static float _minTimeAfterDetachToChaseTarget = 2f;
    protected override float minTimeAfterDetachToChaseTarget { get { return _minTimeAfterDetachToChaseTarget; } }
}
