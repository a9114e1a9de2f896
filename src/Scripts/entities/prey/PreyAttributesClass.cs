// A prey's working attributes: its own (randomised) raw values, changed by the effects on it
// (value = raw * effect + raw_add + effect_add, as the koi's stats combine with theirs).
public class PreyAttributesClass
{
	public PreyRawAttributesClass RawAttributes;
	public EffectsClass Effects;

	private PreyRawAttributesClass Combined
	{
		get { return Effects != null ? Effects.CombinedEffect : null; }
	}

	// The raw value and its addition, with the combined effect's factor and addition when there is one.
	private float Apply(System.Func<PreyRawAttributesClass, float> inValue, System.Func<PreyRawAttributesClass, float> inAdd)
	{
		PreyRawAttributesClass c = Combined;
		float value = inValue(RawAttributes);
		float add = inAdd(RawAttributes);
		return c == null ? value + add : value * inValue(c) + add + inAdd(c);
	}

	public float distance_detect
	{
		get { return Apply(a => a.distance_detect, a => a.distance_detect_add); }
	}

	public float distance_fatal
	{
		get { return Apply(a => a.distance_fatal, a => a.distance_fatal_add); }
	}

	public float speed_normal
	{
		get { return Apply(a => a.speed_normal, a => a.speed_normal_add); }
	}

	public float speed_fast
	{
		get { return Apply(a => a.speed_fast, a => a.speed_fast_add); }
	}

	public float speed_fastest
	{
		get { return Apply(a => a.speed_fastest, a => a.speed_fastest_add); }
	}

	public float acceleration
	{
		get { return Apply(a => a.acceleration, a => a.acceleration_add); }
	}

	public float turn_cooldown
	{
		get { return Apply(a => a.turn_cooldown, a => a.turn_cooldown_add); }
	}

	public float turn_rate
	{
		get { return Apply(a => a.turn_rate, a => a.turn_rate_add); }
	}

	public float edible
	{
		get { return Apply(a => a.edible, a => a.edible_add); }
	}
}
