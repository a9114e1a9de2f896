/*
 * Runs the dragon-awakening cutscene's steps: opening the dragon pond screen, hiding this object,
 * returning input while pond essences disperse, and playing a sound.
 */
using UnityEngine;
public class CutsceneDragonAwakenClass : MonoBehaviour
{
	private void GoToDragonPond()
	{
		ScreenNavigator screenNavigator = GameController.Obj.screenNavigator;

		screenNavigator.PushImmediate(typeof(ScreenDragonPondClass));

		PopupRewardsClass popup = screenNavigator.GetScreen<PopupRewardsClass>();
		// If the rewards popup is still stacked, the stack is rewritten to a fixed route ending at
		// the pond, which drops the popup.
		if (screenNavigator.IsInStack(popup))
		{
			screenNavigator.RewriteStack(new System.Type[] { typeof(ScreenMainMenuClass), typeof(ScreenDragonsPatternsClass), typeof(ScreenDragonsColoursClass), typeof(ScreenDragonPondClass) });
		}
	}

	private void DisableAwakenGameObject()
	{
		gameObject.SetActive(false);
	}

    private void DisperseEssence()
    {
		GameController.Obj.EnableInput();
		DragonPondClass.Obj.DisperseEssences();
	}

	private void PlayAwakeningSound()
	{
		AudioClass.Play("Zen_SFX_Dragon_Awaken");
	}
}
