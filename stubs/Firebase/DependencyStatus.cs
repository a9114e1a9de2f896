// Stand-in for the Firebase Unity SDK (Firebase): the state of Firebase's dependencies on the device.
namespace Firebase
{
	public enum DependencyStatus
	{
		Available,
		UnavailableOther
	}
}
