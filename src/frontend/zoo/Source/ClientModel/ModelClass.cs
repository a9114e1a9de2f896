// A piece of the game's data that goes to and comes back from the server as JSON.
public abstract class ModelClass<T> where T : ModelClass<T>
{
	/// <summary>
	/// T is the model's own type, so fromJSON returns it without a cast.
	/// </summary>
	public abstract T fromJSON(string inJson);

	public abstract string toJSON();
}
