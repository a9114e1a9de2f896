// Stand-in for the Firebase Unity SDK (Firebase): nothing is missing here, so dependencies report Available.
using System.Threading.Tasks;

namespace Firebase
{
	public sealed class FirebaseApp
	{
		public static DependencyStatus CheckDependencies()
		{
			return DependencyStatus.Available;
		}

		public static Task<DependencyStatus> FixDependenciesAsync()
		{
			return Task.FromResult(CheckDependencies());
		}
	}
}
