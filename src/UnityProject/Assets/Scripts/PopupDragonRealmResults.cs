/*
 * Shows the results of a dragon realm visit and animates each collected essence flying between two
 * markers as a pooled particle trail. SetupAndConfirmCurrencyChanges runs first. It sets the
 * dragon's look, spends one awaken, logs the claim and stores the final essence balance. Once the
 * fade-in ends, one delayed trail is scheduled per essence, and each trail's arrival adds one to
 * the live balance. Update drives the active trails by hand and mirrors the popup's fade onto the
 * dragon. Closing cancels pending calls, clears trails and restores the stored final balance, then
 * either pushes the pond unlock popup or closes normally.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using System.Collections.Generic;

public class PopupDragonRealmResults : PopupBaseClass
{
	#region VARIABLES

	//essence counting UI
    [SerializeField] Text _essencesCollectedText = null;
    [SerializeField] Text _essenceCounterText = null;
    [SerializeField] protected RipplingButtonClass _continueButton = null;
    [SerializeField] protected DragonUIRepresentation _dragon = null;

    /// <summary>
    /// Each essence waits for the sum of shrinking intervals, since each interval is the previous
    /// one times 0.75. The first four essences go at 0, 1, 1.75 and 2.3125 s, and the total delay
    /// stays under 4 s however many essences there are.
    /// </summary>
    static float _baseTimeIntervalForEssenceCounting = 1f;
    static float _multiplierBetweenEssenceIntervals = 0.75f;
    static float _trailSpeed = 1000f;

    [SerializeField] Transform _startTransformForEssenceCounting;
    [SerializeField] Transform _endTransformForEssenceCounting;
	[SerializeField] GameObject inEssenceTrailPrefab;
    /// <summary>
    /// The pool's predicate counts a trail as in use while its GameObject is active, which is the
    /// same test Update and StopEssenceScoreCounting use.
    /// </summary>
    PrefabPool<AcceleratorV2> _essenceTrailPool;

	int _totalEssencesCollected;
	int _totalEssences;
	/// <summary>
	/// This is the balance before counting plus the collected count. It is written back on close,
	/// so the end balance does not depend on how many trails had arrived.
	/// </summary>
	int _totalEssenceCurrencyRecordedLocally;

	/// <summary>
	/// Holds every scheduled delayed call, including the follow-ups each arriving trail adds, so
	/// StopEssenceScoreCounting can cancel them all.
	/// </summary>
	List<IEnumerator> _essenceCountingCoroutines;

	static int _UILayerHash;
	bool _hasSetup = false;
	GeneticsClass _geneticsContext;
	float lastKnownAlpha;

	#endregion VARIABLES

	#region OVERRIDE
    protected override void Initialise()
    {
		_title.text = lib.locale.Loc.T("Congratulations!", "IDS_REWARDS_POPUP_CONGRATULATIONS");
        _subtitle.text = lib.locale.Loc.T("You can now buy decorations with this essence.", "IDS_DRAGON_REALM_RESULTS_SUBTITLE");
	
		//results
		_essencesCollectedText.text = lib.locale.Loc.T("Essence Collected", "IDS_ESSENCE_COLLECTED");

		_continueButton.GetComponentInChildren<Text>().text = lib.locale.Loc.T("Continue", "IDS_CONTINUE");
        // Continue closes through CloseButtonHandler, which also stops the counting.
        _continueButton.RippleEndEvent = CloseButtonHandler;
    
        _currencyBox.DisableInteractivityAndHidePlusButton();

        _essenceTrailPool = new PrefabPool<AcceleratorV2>(inEssenceTrailPrefab, transform, (AcceleratorV2 trail) => { return trail.gameObject.activeSelf; });
        // This is stored as a layer index, which SendAnEssence assigns to each trail it sends.
        _UILayerHash = LayerMask.NameToLayer("UI");
		
		base.Initialise();
    }

    /// <summary>
    /// Active trails are advanced here once per frame through FrameUpdate.
    /// </summary>
    void Update()
    {
        //custom annoying hack when we cannot use naughty Unity GameObject.SetActive!
        foreach (AcceleratorV2 trail in _essenceTrailPool)
        {
            if (trail.gameObject.activeSelf)
            {
                trail.FrameUpdate();
            }
        }

		// The canvas group alpha is copied to the dragon only when it changes, so the dragon fades
		// together with the popup.
		if(lastKnownAlpha != _canvasGroup.alpha)
		{
			lastKnownAlpha = _canvasGroup.alpha;
			_dragon.alpha = lastKnownAlpha;
		}
	}

    /// <summary>
    /// Sets the totals that the counting in OnFadeInComplete reads. If this is not called
    /// beforehand, the collected count is still zero and no trails are sent.
    /// </summary>
    public void SetupAndConfirmCurrencyChanges(GeneticsClass inGenetics, int inNumCollectedEssences, int inNumTotalEssences)
	{
		_essenceCounterText.text = string.Format("{0}/{1}", inNumCollectedEssences, inNumTotalEssences);
			
		//cache the genetics
		_dragon.SetColorsAndSkin( inGenetics.ColourBase, inGenetics.ColourSpot, inGenetics.SkinPatternIndex );
		_geneticsContext = inGenetics;
		
		// Spends one awaken. A count of zero is reported as an error instead of being decremented.
		if(GameClass.Obj.GameData.Awakens > 0)
		{
			GameClass.Obj.GameData.Awakens--;
		}
		else
		{
			GameClass.HandleError("Somehow ended up on PopupDragonRealmResults with fewer than 1 awaken", true);
		}
		
		_totalEssencesCollected = inNumCollectedEssences;
		_totalEssences = inNumTotalEssences;
		
		// Example: a balance of 10 with 3 collected stores 13. The live balance stays at 10 and
		// rises as the trails land.
		_totalEssenceCurrencyRecordedLocally = GameClass.Obj.GameData.EssenceCurrency + inNumCollectedEssences;
		
		GameClass.Obj.GameData.CurrentSession.AddAction("CLAIM_ESSENCE|" + inNumCollectedEssences);

		_hasSetup = true;
	}
    
	public override void Show()
	{
		base.Show();
		// The flag is cleared after base.Show, so it is true only between a setup call and the
		// next show.
		_hasSetup = false;
	}
	
	protected override void OnFadeInComplete()
	{
		base.OnFadeInComplete();
		
		//remove unneccessary screens from stack
		GameController.Obj.screenNavigator.Remove( GameController.Obj.GetPopup<PopupShareClass>() );
		// Both are taken off the navigator stack so that leaving this popup does not return to
		// them.
		GameController.Obj.screenNavigator.Remove( GameController.Obj.GetScreen<ScreenDragonPondClass>() );
		
		//counting
        _essenceCountingCoroutines = new List<IEnumerator>();
		// A fresh list is made on each fade-in. The delayed closures capture it and add their own
		// follow-up calls to it.
		StartEssenceScoreCounting( _essenceCountingCoroutines );
	}

    #region ESSENCE COUNTER

    void StartEssenceScoreCounting(List<IEnumerator> EssenceScoreCountingCoroutines)
    {
        float currentDelay = 0;
        float currentInterval = _baseTimeIntervalForEssenceCounting;

        for (int i = 0; i < _totalEssencesCollected; ++i)
        {
            // Each delayed call reads both markers when it fires and converts them into this
            // popup's local space before sending a trail.
            EssenceScoreCountingCoroutines.Add(CoroutineUtility.DelayCall(currentDelay, () => 
            {
                Vector3 startPos = _startTransformForEssenceCounting.position;
                Vector3 endPos = _endTransformForEssenceCounting.position;
                
                startPos = transform.InverseTransformPoint(startPos);
                endPos = transform.InverseTransformPoint(endPos);
                
                SendAnEssence(startPos, endPos, EssenceScoreCountingCoroutines, _trailSpeed);
            }));

            // The delay grows by a shrinking step, so essences follow each other faster as
            // counting goes on.
            currentDelay += currentInterval;
            currentInterval *= _multiplierBetweenEssenceIntervals;
        }
    }

    void SendAnEssence(Vector3 inStartPos, Vector3 inEndPos, List<IEnumerator> EssenceScoreCountingCoroutines, float inTrailSpeed)
    {
		// Takes a pooled trail, turns its emission on and writes the final collected/total text on
		// the first send, which later sends repeat. The trail then flies in UI space, and its
		// arrival callback does the follow-up work.
		AcceleratorV2 essenceTrail = _essenceTrailPool.Get();
		ParticleSystem trailParticleSystem = essenceTrail.GetComponent<ParticleSystem>();
		ParticleSystem.EmissionModule trailEmission = trailParticleSystem.emission;
		trailEmission.enabled = true;
			
		//cosmetic--bump up the total score at the top of the screen
		_essenceCounterText.text = string.Format("{0}/{1}", _totalEssencesCollected, _totalEssences);

		//convert world pos to ui space and update this particle system
		essenceTrail.AccelerateInUI(inStartPos, inEndPos, inTrailSpeed, (AcceleratorV2 accelerated) =>
		{
			//cosmetic - after every trail reaches the end; turn off its emission.
		    float delay = trailParticleSystem.main.startLifetime.constantMax;
			// Emission stops after the particle lifetime scaled by CHILD_FADE_OUT_TIME, and the
			// trail is reset after twice the lifetime. Both calls join the shared list so that
			// closing can cancel them.
			EssenceScoreCountingCoroutines.Add(CoroutineUtility.DelayCall(delay * CHILD_FADE_OUT_TIME, () =>
	        {
	            trailEmission.enabled = false;
			}));

	        // and after that... turn it off for good!
			EssenceScoreCountingCoroutines.Add(CoroutineUtility.DelayCall(delay*2, () =>
	        {
	            essenceTrail.RuntimeReset();
			}));

			// The live balance rises by one per arrived trail. StopEssenceScoreCounting later
			// overwrites it with the stored final value.
			GameClass.Obj.GameData.EssenceCurrency++;
		});
		
		// Trails are placed on the UI layer cached in Initialise.
		essenceTrail.gameObject.layer = _UILayerHash;
	}

	/// <summary>
	/// Example: a start balance of 10 with 3 collected and one trail landed (live 11) is set to 13.
	/// The counter text is also reset to 0/total.
	/// </summary>
	void StopEssenceScoreCounting(List<IEnumerator> EssenceScoreCountingCoroutines)
	{
        foreach(IEnumerator coroutine in EssenceScoreCountingCoroutines)
		{
            CoroutineUtility.StopPreviousCoroutine(coroutine);
        }
        // Every pending call has been stopped by this point. The list is emptied, and any trail
        // still visible is reset just below.
        EssenceScoreCountingCoroutines.Clear();

		//immediately remove all visible particle trails
		foreach (AcceleratorV2 essenceTrail in _essenceTrailPool)
		{
			if (essenceTrail.gameObject.activeSelf)
				essenceTrail.RuntimeReset();
		}

        //update indicidual score counters
        _essenceCounterText.text = string.Format("{0}/{1}", 0, _totalEssences);

		//reset client optimistic update
		GameClass.Obj.GameData.EssenceCurrency = _totalEssenceCurrencyRecordedLocally;
	}
    #endregion ESSENCE COUNTER
    
	protected override void CloseButtonHandler()
	{
		// Counting stops first, so that no pending arrival can add to the balance after it has
		// been restored.
		StopEssenceScoreCounting(_essenceCountingCoroutines);
		//additional caveats
		bool eventWasTriggered = false;
		if(GameClass.Obj.IsZenPondReadyToUnlock == true)
		{
			PopupUnlockMyPond popup = GameController.Obj.GetScreen<PopupUnlockMyPond>();
			// If the unlock popup can be set up, it is pushed explicitly, and this popup skips the
			// base close handler.
			bool isSetup = popup.TrySetupForUnlockMyPond();
			if(isSetup == true)
			{
				//push explicitly, and stop this popup from weirdly intercepting the next state's
				GameController.Obj.screenNavigator.Push( typeof(PopupUnlockMyPond) );
				eventWasTriggered = true;
			}
		}
		
		if(eventWasTriggered == false)
		{
			//return to Colours screen with latest opener highlighted
			int dragonPatternIndex = _geneticsContext.SkinPatternIndex;
			ScreenDragonsColoursClass screen = GameController.Obj.GetScreen<ScreenDragonsColoursClass>();
			// The colours screen context is set only when that screen is in the stack. It uses the
			// stored genetics to pick the collection entry.
			if( GameController.Obj.screenNavigator.IsInStack( screen ) == true )
			{
				screen.SetContext(dragonPatternIndex, GameClass.Obj.GameData.DragonCollection[dragonPatternIndex], GeneticsClass.IsRareColour(_geneticsContext.ColourSpotIndex), _geneticsContext.ColourBaseIndex, _geneticsContext.ColourSpotIndex);
			}
			
			base.CloseButtonHandler();
		}
	}
    #endregion OVERRIDE
}
