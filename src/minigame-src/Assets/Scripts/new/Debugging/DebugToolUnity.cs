/*
 * After Initialise runs, polls memory use and the active scene name into the overlay every 0.5 s
 * while its panel is shown, and forwards Unity log messages to the overlay's log list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Profiling;

public class DebugToolUnity : DebugToolBaseClass
{
	private string _totalMemoryString = "Total Memory Used / Reserved: ";
	private string _curentScene = "Current Scene: ";
	private bool   _sendToConsole = true;

	public DebugToolUnity()
	{ }

	public override void Initialise()
	{
		StartCoroutine(CurrentMemoryTimer());
		Application.logMessageReceivedThreaded += CaptureLogThread;
	}

	private void CaptureLogThread(string inLogString, string inStackTrace, LogType inType)
	{
		// Forwarding stops after the first assert, exception or error, which is still forwarded
		// itself; every message after it is dropped.
		if (_sendToConsole)
		{
			DebugToolOverlay.AddValueToLoggingKey(inType.ToString() + ": ", inType.ToString(), inLogString + "\nStacktrace:" + StackTraceUtility.ExtractStackTrace() + "\n" + inStackTrace);
		}

		if (inType == LogType.Assert || inType == LogType.Exception || inType == LogType.Error)
		{
			_sendToConsole = false;
		}

	}

	private IEnumerator CurrentMemoryTimer()
	{
		while (true) 
		{
			if(DebugToolOverlay.IsPanelActive)
			{
				// Converts bytes to whole MiB by integer division, so 157,286,400 bytes gives 150.
				long usedMemory = Profiler.GetTotalAllocatedMemoryLong() / 1048576;
				long totalMemory = Profiler.GetTotalReservedMemoryLong() / 1048576;
				DebugToolOverlay.AddValueToExistingKey(_totalMemoryString, usedMemory.ToString() + " / " + totalMemory.ToString() + "MB");
				DebugToolOverlay.AddValueToExistingKey(_curentScene, SceneManager.GetActiveScene().name);
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
}
