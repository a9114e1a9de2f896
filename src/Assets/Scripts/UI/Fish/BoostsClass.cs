// The boosts a koi can have, numbered as GeneticsClass keeps their seconds.
public class BoostsClass
{
	public enum BOOSTYPE
	{
		AGILITY = GeneticsClass.eAgility,
		SPEED = GeneticsClass.eSpeed
	}
}
