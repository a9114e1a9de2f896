// Stand-in for the Firebase Unity SDK (Firebase.Analytics): one logged event or user property, kept in memory.
namespace Firebase.Analytics
{
	public class AnalyticsRecord
	{
		public AnalyticsRecord(string inName, Parameter[] inParameters, bool inIsUserProperty)
		{
			IsUserProperty = inIsUserProperty;
			Name = inName;
			Parameters = inParameters;
		}

		public bool IsUserProperty { get; }

		public string Name { get; }

		public Parameter[] Parameters { get; }
	}
}
