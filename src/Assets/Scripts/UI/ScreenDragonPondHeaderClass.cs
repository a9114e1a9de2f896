/*
 * Slides the dragon pond header in when essences are reset and spawned, and out when the pond
 * starts zooming out, turning its buttons off while hidden.
 */
using UnityEngine;
using lib.utils;

public class ScreenDragonPondHeaderClass : ScreenHeaderBaseClass
{
	// ================= //
	// Unity Messages     //
	// ================= //
	private void Awake()
	{
		_extendedPosition = _initialPositionY;

		Essence.OnResetAndSpawn += delegate(int numEssences)
		{
			Show(false);
		};

		DragonPondClass.OnZoomOutStart += delegate
		{
			Hide(false);
		};
	}
	
	private void OnEnable()
	{
		// Offsets the start position 122 units from the extended position captured in Awake. Show
		// repeats this before each slide-in.
		_initialPositionY = _extendedPosition + 122.0f;
	}
	
	public override void Hide(bool inInstant = false)
	{
		SetHeaderButtonsInteractable(false);
		
		// Doing this stops the transition suddenly jumping to the correct position.
		Move(gameObject.activeInHierarchy ? inInstant : true, false, Common.Transitions.EASE_IN);
	}
	
	public override void Show(bool inInstant = false)
	{
		_initialPositionY = _extendedPosition + 122.0f;
		gameObject.SetActive(true);
		SetHeaderButtonsInteractable(true);
		Move(inInstant, true, Common.Transitions.EASE_OUT);
	}
}
