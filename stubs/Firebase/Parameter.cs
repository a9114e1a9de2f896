// Stand-in for the Firebase Unity SDK (Firebase.Analytics): one named event parameter.
namespace Firebase.Analytics
{
	public class Parameter
	{
		public Parameter(string inName, string inValue)
		{
			Name = inName;
			Value = inValue;
		}

		public Parameter(string inName, long inValue)
		{
			Name = inName;
			Value = inValue;
		}

		public Parameter(string inName, double inValue)
		{
			Name = inName;
			Value = inValue;
		}

		public string Name { get; }

		public object Value { get; }
	}
}
