// The device's back button: a press goes back a screen, or on the main menu asks to quit (ScreenNavigator); the game
// turns it off while input is disabled.
using UnityEngine;

public class AndroidBackButtonHandler : MonoBehaviour
{
	public static bool IsInputEnabled = true;

	private void Update()
	{
		if( IsInputEnabled && Input.GetKeyDown( KeyCode.Escape ) )
			GameController.Obj.screenNavigator.ProcessAndroidBackButtonPress();
	}
}
