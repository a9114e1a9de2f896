// The names the leaf prey give the prey states (PreyBaseClass NORMAL, PREDATOR_DETECTED): safe, or the koi seen.
public static class fishDetectAND_FatalStatus
{
	public const int SAFE = PreyBaseClass.NORMAL;
	public const int DANGER_DETECTED_DONT_HIDE = PreyBaseClass.PREDATOR_DETECTED;
}
