/*
 * While the debug panel is shown, writes each frame's time in milliseconds to the overlay and,
 * when a frame beats the peak so far, records it and flashes the overlay background for 0.1 s.
 */
using UnityEngine;
using System.Collections;

public class DebugToolMs : DebugToolBaseClass
{
	private float			_mSec;
	private float			_highestMs = 60;
	private string			_highestMsString = "Highest Frame Time(ms):";
	private string			_currentMsString = "Frame Time(ms):";

	public DebugToolMs()
	{ }

	public override void Initialise ()
	{}

	public override void FrameUpdate()
	{
		if(DebugToolOverlay.IsPanelActive)
		{
			// Equals deltaTime × 1000, so a 0.025 s frame gives 25 ms.
			_mSec = 1000.0f / (1.0f / Time.deltaTime);

			DebugToolOverlay.AddValueToExistingKey(_currentMsString, _mSec.ToString("F2"));

			// The peak starts at 60, so only frames longer than 60 ms record a new peak and flash.
			if (_mSec > _highestMs)
			{
				_highestMs = _mSec;
				DebugToolOverlay.AddValueToExistingKey(_highestMsString, _highestMs.ToString("F2"));
				StartCoroutine(ScreenAlert());
			}

		}
	}

	private IEnumerator ScreenAlert()
	{
		DebugToolOverlay.TintedBackground.SetPixel(0, 0, new Color(0.0f, 1.0f, 0.0f, 0.5f));
		DebugToolOverlay.TintedBackground.Apply();

		yield return new WaitForSeconds(0.1f);

		DebugToolOverlay.TintedBackground.SetPixel(0, 0, new Color(0.5f, 0.5f, 0.5f, 0.5f));
		DebugToolOverlay.TintedBackground.Apply();

	}
}
