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

	private float Apply(float inRaw, float inRawAdd, float inEffect, float inEffectAdd)
	{
		return inRaw * inEffect + inRawAdd + inEffectAdd;
	}

	public float distance_detect
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.distance_detect + RawAttributes.distance_detect_add : Apply(RawAttributes.distance_detect, RawAttributes.distance_detect_add, c.distance_detect, c.distance_detect_add); }
	}

	public float distance_fatal
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.distance_fatal + RawAttributes.distance_fatal_add : Apply(RawAttributes.distance_fatal, RawAttributes.distance_fatal_add, c.distance_fatal, c.distance_fatal_add); }
	}

	public float speed_normal
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.speed_normal + RawAttributes.speed_normal_add : Apply(RawAttributes.speed_normal, RawAttributes.speed_normal_add, c.speed_normal, c.speed_normal_add); }
	}

	public float speed_fast
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.speed_fast + RawAttributes.speed_fast_add : Apply(RawAttributes.speed_fast, RawAttributes.speed_fast_add, c.speed_fast, c.speed_fast_add); }
	}

	public float speed_fastest
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.speed_fastest + RawAttributes.speed_fastest_add : Apply(RawAttributes.speed_fastest, RawAttributes.speed_fastest_add, c.speed_fastest, c.speed_fastest_add); }
	}

	public float acceleration
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.acceleration + RawAttributes.acceleration_add : Apply(RawAttributes.acceleration, RawAttributes.acceleration_add, c.acceleration, c.acceleration_add); }
	}

	public float turn_cooldown
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.turn_cooldown + RawAttributes.turn_cooldown_add : Apply(RawAttributes.turn_cooldown, RawAttributes.turn_cooldown_add, c.turn_cooldown, c.turn_cooldown_add); }
	}

	public float turn_rate
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.turn_rate + RawAttributes.turn_rate_add : Apply(RawAttributes.turn_rate, RawAttributes.turn_rate_add, c.turn_rate, c.turn_rate_add); }
	}

	public float edible
	{
		get { PreyRawAttributesClass c = Combined; return c == null ? RawAttributes.edible + RawAttributes.edible_add : Apply(RawAttributes.edible, RawAttributes.edible_add, c.edible, c.edible_add); }
	}
}
