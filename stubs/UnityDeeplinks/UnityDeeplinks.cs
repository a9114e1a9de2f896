// Stand-in for the UnityDeeplinks plugin: the component the loading scene holds; the app is never opened from a link here.
using UnityEngine;

public class UnityDeeplinks : MonoBehaviour
{
	public static bool HasDeeplink { get; private set; }
}
