using UnityEngine;
using System.Collections;
using lib.locale;


/// <summary>
/// Panel that reveals the items of its child list collection one at a time, once the panel has
/// faded in.
/// </summary>
public class ScreenPanelListClass : ScreenPanelBaseClass
{
	public const float CONSTANTDELAY = 0.1f;	// Time delay between showing one list item and the next.

    protected ListCollectionBaseClass _listCollection;
	
	// Private variables
	protected int _nextAddListItemIndex;
	
	protected const float _initialDelay = 0.05f;	// Delay until we start revealing list items

	// Coroutine reference for pin reveal
	protected IEnumerator _coroutine;
	
	// Override SetActive to kill any pin reveal coroutine
	public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
	{
		base.SetActive(inActive, inMode);
		
		// base.SetActive runs first so isActiveAndEnabled reflects the new state; the reveal is
		// only stopped when the panel ends up inactive.
		if (isActiveAndEnabled)
			return;

		// Stop the pin coroutine
		StopListCoroutine();
	}
	
	// Implementing base function
	public override void StartTransition(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode inMode, ref ScreenNavigator.OnTransitionUpdate _updateCallback, ref ScreenNavigator.OnTransitionComplete _completeCallback)
	{
		// Set base members
		_updateCallback = null;
		// Both callbacks are cleared so an OUT transition gets none; only an IN transition gets
		// FadeInComplete.
		_completeCallback = null;

		// AddListener to get complete call back
		if (direction == ScreenNavigator.Direction.IN)
			_completeCallback = FadeInComplete;
	}

	// Override the panel fade in finished callback so we can start our coroutines for pin reveals
	protected virtual void FadeInComplete(ScreenNavigator.Direction direction, ScreenPanelBaseClass.Mode inMode)
	{
		// Start the coroutine for the pin showing
		if (direction == ScreenNavigator.Direction.IN)
			StartListCoroutine();
	}

	////////////////////////////////////
	//  Public API	
	////////////////////////////////////
	public ListCollectionBaseClass ListCollection
	{
		get
		{
			// The lookup includes inactive children and is cached only once found, so it is
			// repeated on every access while no collection exists.
			if (_listCollection == null)
				_listCollection = GetComponentInChildren<ListCollectionBaseClass>(true);
			
			return _listCollection;
		}
	}

	protected override void Initialise()
	{
		base.Initialise();

		if(ListCollection != null)
			ListCollection.Initialise();
	}
	
	// Refresh the list one item at a time with a delay between each call.
	protected virtual IEnumerator RefreshListItems(float inDelayTime)
	{
		// The count is taken before the wait, so items added during the delay are not revealed by
		// this pass.
		int elements = ListCollection.Count;
		
		// Wait the desired delay to start the pop.
		yield return new WaitForSeconds(inDelayTime - CONSTANTDELAY);
		
		// Loop through the items						
		if(elements > 0) 
		{
			// Item i appears at inDelayTime + i * CONSTANTDELAY, so with 0.3 item 3 appears at
			// 0.6.
			for(int i = 0; i < elements; i++)
			{
				// Delay between pins showing.
				yield return new WaitForSeconds(CONSTANTDELAY);
				
				// Reveal the pin which corresponds to this meta slot, maintaining the desired depths
				ListCollection.ShowItem(i);
			}
		}
	}
	
	//this is overridden for the friend invitation areas
	protected virtual void StartListCoroutine()
	{
		// Stops any earlier reveal first so two reveals never run over the same list.
		StopListCoroutine();
		
		float delay = _initialDelay;

		// The enumerator is kept so StopCoroutine can stop this exact instance.
		StartCoroutine(_coroutine = RefreshListItems(delay));
	}
	
	protected virtual void StopListCoroutine()
	{
		if(_coroutine != null)
		{
			StopCoroutine(_coroutine);
			// Cleared so a second stop is a no-op and a restart starts fresh.
			_coroutine = null;
		}
	}

	
	public override void BackButtonTriggeredHandler()
	{
		// Stops the reveal before the base class handles the navigation.
		StopListCoroutine();
		
		base.BackButtonTriggeredHandler();
	}
}
