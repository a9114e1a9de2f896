// The koi as the shop's list items name it (FishClass.Fish): a koi swimming in a pond.
public static class FishClass
{
	/// <summary>
	/// Empty and abstract; it adds only the nested name over FishControlClass.
	/// </summary>
	public abstract class Fish : FishControlClass
	{
	}
}
