// The koi's boosts, by the numbers GeneticsClass keeps their seconds under.
public class FishBoostClass
{
	public static class BoostType
	{
		/// <summary>
		/// These are GeneticsClass's own constants, so the two always agree.
		/// </summary>
		public const int agility = GeneticsClass.eAgility;
		public const int speed = GeneticsClass.eSpeed;
	}
}
