// Stand-in for the Unity engine (UnityEngine.Profiling): memory figures, taken from the .NET garbage collector.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory( false ); }
		public static long GetTotalReservedMemoryLong() { return System.GC.GetGCMemoryInfo().TotalCommittedBytes; }
	}
}
