/*
 * Keeps an ordered linked list of on-screen notification panels under one holder transform and
 * drives them all from a single toggle button. Panels register themselves through a static
 * initialise event. The controller then reacts to static panel events to track whether the group
 * is minimised, extending, extended or minimising, to pulse the button and to switch panel
 * interactivity on or off. A shared static IsProcessing flag on the panel class serialises
 * transitions: the controller sets it before starting any panel process, and the button stays
 * disabled until a processing-changed event reports it cleared. Initialise must run before any
 * panel is created, because it builds the list and subscribes the handlers.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

	public class InfoPanelControllerClass : EasyMonoBehaviour
	{
		/// <summary>
		/// Group state of all panels, changed by the button and by the last-minimise, last-extend
		/// and last-fade-out events; the -ing values mark a group transition that is under way.
		/// </summary>
		public enum PanelControllerState { Minimised, Minimising, Extended, Extending };

		private const float INFO_PANELS_SEPARATION = -7f;
		private const float INFO_BUTTON_WIDTH = 66;

		/// <summary>
		/// Parent transform that every registered panel is moved under; UiVisible also shows or
		/// hides it.
		/// </summary>
		[SerializeField]
		private Transform _infoPanelHolder;

		private 	PanelControllerState	_buttonState;
		private 	Button					_infoButton;
		/// <summary>
		/// Scale tween reused for button pulses; it is created on the first pulse and reset in
		/// place after that.
		/// </summary>
		private		Tween					_infoButtonScaleTween;

		/// <summary>
		/// Panels in registration order; each panel is given its own node through ListNode, and the
		/// group extends from First and minimises from Last.
		/// </summary>
		private		LinkedList<InfoPanelClass>	_infoPanelList;
		/// <summary>
		/// Set when a panel arrives while the group is minimised or minimising, so later minimise
		/// completions keep the button auto-repeating; cleared when the user minimises the group
		/// and on reset.
		/// </summary>
		private		bool						_hasNewInfoPanels;


		//--------------------------------------------------------------------------


		public void Initialise()
		{
			// Starts minimised with the button disabled; the button only becomes clickable when a
			// processing-changed event reports no transition running and at least one panel
			// listed.
			_buttonState = PanelControllerState.Minimised;

			_infoButton = GetComponent<Button>();
			// Clearing listeners first keeps a repeated Initialise from attaching
			// InfoButtonTriggered twice.
			_infoButton.onClick.RemoveAllListeners ();
			_infoButton.onClick.AddListener( InfoButtonTriggered );
			_infoButton.interactable = false;

			GameClass.Obj.GameData.EVENT_EGG_READY += EggReadyHandler;


			// Created before the static subscriptions below, because InitialisePanelHandler
			// appends to it as soon as a panel raises its initialise event.
			_infoPanelList = new LinkedList<InfoPanelClass>();
			// These events are static on the panel class, so one subscription covers every panel
			// instance.
			InfoPanelClass.OnInitialiseEvent            += InitialisePanelHandler;
			InfoPanelClass.CollapsingAfterFadeOutEvent  += CollapseAfterFadeOutHandler;
			InfoPanelClass.OnStartExtendHandler         += PulseButtonOnPanelExtend;
			InfoPanelClass.OnCompleteMinimiseEvent      += PulseButtonOnPanelMinimised;
			InfoPanelClass.OnCompleteCollapseEvent      += EnableAllExtendedInfoPanelsInteractivity;
			InfoPanelClass.OnCompleteLastMinimiseEvent	+= OnLastMinimiseHandler;
			InfoPanelClass.OnCompleteLastExtendEvent	+= OnLastExtendHandler;
			InfoPanelClass.OnCompleteLastFadeOutEvent   += OnLastFadeOutHandler;
			InfoPanelClass.IsProcessingChangedEvent		+= UpdateInfoPanelButtonHandler;
		}


		private void InitialisePanelHandler( System.Object sender, System.EventArgs e )
		{
			// Parents the panel under the holder, restores scale 1 after reparenting, appends it
			// to the list and places it at x -324, y 0 before any transition runs.
			InfoPanelClass infoPanel = sender as InfoPanelClass;

			infoPanel.transform.SetParent( _infoPanelHolder );
			infoPanel.transform.localScale = Vector3.one;

			_infoPanelList.AddLast( infoPanel );
			infoPanel.ListNode = _infoPanelList.Last;

			infoPanel.CurrentPanelState = InfoPanelClass.PanelState.Normal;

			infoPanel.x = -324f;
			infoPanel.y = 0f;

			// In a minimised group the new panel queues to fade in and flags the button for
			// repeated pulsing; it starts at once only if nothing is processing and it is either
			// the only panel or the panel before it has already minimised, otherwise it is left
			// waiting to fade in.
			if( _buttonState == PanelControllerState.Minimised  ||  _buttonState == PanelControllerState.Minimising )
			{
				infoPanel.CurrentTransitionState = InfoPanelClass.TransitionState.WaitingToFadeIn;
				_hasNewInfoPanels = true;

				if( InfoPanelClass.IsProcessing == false )
				{
					if(_infoPanelList.Count == 1  ||  _infoPanelList.Last.Previous.Value.CurrentTransitionState == InfoPanelClass.TransitionState.Minimised)
					{
						InfoPanelClass.IsProcessing = true;
						infoPanel.TryStartProcess( true );
					}
				}
			}
			else if(_buttonState == PanelControllerState.Extended  ||  _buttonState == PanelControllerState.Extending)
			{
				// In an extended or extending group the new panel is marked minimised, and its
				// process starts only if no other transition is running.
				infoPanel.CurrentTransitionState = InfoPanelClass.TransitionState.Minimised;

				if( InfoPanelClass.IsProcessing == false )
				{
					InfoPanelClass.IsProcessing = true;
					infoPanel.TryStartProcess( true );
				}
			}
		}


		private void DisableAllPanelsInteractivity()
		{
			// Turns off interaction on every panel, front to back; the do-while reads First before
			// any null check, so the list must hold at least one panel.
			LinkedListNode<InfoPanelClass> node = _infoPanelList.First;
			do
			{
				node.Value.TryUpdateInfoPanelInteractable( false );
				node = node.Next;
			}
			while(node != null);
		}


		private void EnableAllExtendedInfoPanelsInteractivity( System.Object sender, System.EventArgs e )
		{
			// Runs when a collapse completes; only a fully extended group re-enables panels, and
			// only those whose own state is Extended.
			if(_buttonState == PanelControllerState.Extended)
			{
				LinkedListNode<InfoPanelClass> node = _infoPanelList.First;
				do
				{
					if(node.Value.CurrentTransitionState == InfoPanelClass.TransitionState.Extended)
						node.Value.TryUpdateInfoPanelInteractable( true );

					node = node.Next;
				}
				while(node != null);
			}
		}


		private void CollapseAfterFadeOutHandler( System.Object sender, System.EventArgs e )
		{
			// Every panel is made non-interactive; EnableAllExtendedInfoPanelsInteractivity turns
			// extended ones back on when the collapse completes.
			DisableAllPanelsInteractivity();
		}


		private void OnLastMinimiseHandler( System.Object sender, System.EventArgs e )
		{
			// The last panel finishing its minimise ends a group minimise.
			_buttonState = PanelControllerState.Minimised;
		}


		private void OnLastExtendHandler( System.Object sender, System.EventArgs e )
		{
			_buttonState = PanelControllerState.Extended;
		}


		private void PulseButtonOnPanelMinimised( System.Object sender, System.EventArgs e )
		{
			// After a panel minimises, the button pulses; it auto-repeats only when new panels
			// arrived while the group was minimised.
			PulsateInfoButtonAutoRepeat( _hasNewInfoPanels );
		}


		private void PulseButtonOnPanelExtend( System.Object sender, System.EventArgs e )
		{
			// Extending panels get a single pulse with no auto-repeat.
			PulsateInfoButtonAutoRepeat( false );
		}


		private void InfoButtonTriggered()
		{
			// Ignored while a transition is running or the list is empty; the flag is claimed
			// before the chain starts, so further clicks are ignored until it clears.
			if( _infoPanelList.Count > 0  &&  InfoPanelClass.IsProcessing == false )
			{
				InfoPanelClass.IsProcessing = true;

				if(_buttonState == PanelControllerState.Minimised)
				{
					lib.utils.Common.OutputAppendText("ExtendAllInfoPanels"); 

					// Extending starts from the first panel; the group becomes Extended when the
					// last-extend event arrives.
					_buttonState = PanelControllerState.Extending;

					AudioClass.Play( "Zen_UI_WhatsUp" );

					// Stops pending pulses so the button does not keep bouncing while the panels
					// are open.
					ResetButtonPulsing();

					_infoPanelList.First.Value.TryStartProcess( true );
				}
				else if(_buttonState == PanelControllerState.Extended)
				{
					lib.utils.Common.OutputAppendText("MinimiseAllInfoPanels"); 

					// Minimising starts from the last panel with every panel non-interactive, and
					// clears the new-panel flag so later minimise pulses do not auto-repeat.
					_buttonState = PanelControllerState.Minimising;

					DisableAllPanelsInteractivity();

					_infoPanelList.Last.Value.TryStartProcess( true );

					_hasNewInfoPanels = false;
				}
			}
		}


		private void PulsateInfoButtonAutoRepeat( bool inAutoRepeatIfMinimised )
		{
			// Defaults to a single run; it is set to 0 only in the auto-repeat case below.
			int repeatCount = 1;

			// One tween is kept and reset rather than re-created, so a new pulse restarts the same
			// animation.
			if( _infoButtonScaleTween == null )
				_infoButtonScaleTween = new Tween( this, 0.5f, lib.utils.Common.Transitions.EASE_OUT_BOUNCE, true );
			else
				_infoButtonScaleTween.RunTimeReset( this, 0.5f, lib.utils.Common.Transitions.EASE_OUT_BOUNCE );

			// Jumps the button to 1.25 scale and bounces it back to 1 over 0.5 seconds, with 2
			// seconds between repeats.
			scaleX = 1.25f;
			scaleY = 1.25f;

			_infoButtonScaleTween.scaleTo( 1f );
			_infoButtonScaleTween.repeatDelay = 2f;
			if( inAutoRepeatIfMinimised )
			{
				// Auto-repeat applies only while minimised or minimising; for example, a call with
				// true during Extended still uses repeatCount 1.
				if( _buttonState == PanelControllerState.Minimised ||  _buttonState == PanelControllerState.Minimising )
					repeatCount = 0;
			}
			_infoButtonScaleTween.repeatCount = repeatCount;
			_infoButtonScaleTween.Activate();
		}


		private void ResetButtonPulsing()
		{
			// Acts only on an unfinished tween: one already in motion keeps running with
			// repeatCount 1, while one not yet started is deactivated and the scale is snapped
			// back to 1.
			if( _infoButtonScaleTween != null  &&  !_infoButtonScaleTween.isComplete )
			{
				if(_infoButtonScaleTween.currentTime > 0f)
				{
					_infoButtonScaleTween.repeatCount = 1;
				}
				else
				{
					_infoButtonScaleTween.Deactivate();

					scaleX = 1f;
					scaleY = 1f;
				}
			}
		}


		private void OnLastFadeOutHandler( System.Object sender, System.EventArgs e )
		{
			// A final fade-out leaves the group treated as minimised.
			_buttonState = PanelControllerState.Minimised;
		}


		private void UpdateInfoPanelButtonHandler( System.Object sender, System.EventArgs e )
		{
			// Runs whenever the shared processing flag changes: when idle with panels present, the
			// button is enabled and deferred removals are applied; otherwise it is disabled and
			// pulsing stops.
			if(	InfoPanelClass.IsProcessing == false  &&  _infoPanelList.Count > 0)
			{
				_infoButton.interactable = true;

				CheckPendingRemovePanels();
			}
			else
			{
				_infoButton.interactable = false;

				ResetButtonPulsing();
			}
		}


		/// <summary>
		/// Returns the listed panel of exactly this type, refreshed, or builds a new one on the
		/// panel prefab.
		/// </summary>
		public InfoPanelClass InitialiseUniqueInfoPanel( System.Type inClass, float inDelay = 3f )
		{
			lib.utils.Common.OutputAppendText("InitialiseUniqueInfoPanel: " + inClass.Name); 

			InfoPanelClass infoPanel = GetFirstInfoPanelOfType( inClass );

			if(infoPanel == null)
			{
				GameObject obj = PrefabInstantiator.Obj.MakeInfoPanel();

				// Only the listed types can be added; any other type throws after the prefab
				// object has already been made.
				if( inClass == typeof(InfoPanelCollectionAlertClass) )
					infoPanel = obj.AddComponent<InfoPanelCollectionAlertClass>();
				else if( inClass == typeof(InfoPanelEggReadyClass) )
					infoPanel = obj.AddComponent<InfoPanelEggReadyClass>();
				else if( inClass == typeof(InfoPanelEggsListFullClass) )
					infoPanel = obj.AddComponent<InfoPanelEggsListFullClass>();
				else if( inClass == typeof(InfoPanelExpandPondClass) )
					infoPanel = obj.AddComponent<InfoPanelExpandPondClass>();
				else if( inClass == typeof(InfoPanelIncentivisedAdsClass) )
					infoPanel = obj.AddComponent<InfoPanelIncentivisedAdsClass>();
				else if( inClass == typeof(InfoPanelLevelUpClass) )
					infoPanel = obj.AddComponent<InfoPanelLevelUpClass>();
				else if( inClass == typeof(InfoPanelNewAchievementClass) )
					infoPanel = obj.AddComponent<InfoPanelNewAchievementClass>();
				else if( inClass == typeof(InfoPanelNewGiftClass) )
					infoPanel = obj.AddComponent<InfoPanelNewGiftClass>();
				else if( inClass == typeof(InfoPanelPlayerFeedbackClass) )
					infoPanel = obj.AddComponent<InfoPanelPlayerFeedbackClass>();
				else if( inClass == typeof(InfoPanelAccountLoginClass) )
					infoPanel = obj.AddComponent<InfoPanelAccountLoginClass>();
				else if( inClass == typeof(InfoPanelBoostAgilityAgainClass) )
					infoPanel = obj.AddComponent<InfoPanelBoostAgilityAgainClass>();
				else if( inClass == typeof(InfoPanelBoostSpeedAgainClass) )
					infoPanel = obj.AddComponent<InfoPanelBoostSpeedAgainClass>();
				else if( inClass == typeof(InfoPanelBuyAgilityBoostClass) )
					infoPanel = obj.AddComponent<InfoPanelBuyAgilityBoostClass>();
				else if( inClass == typeof(InfoPanelBuySpeedBoostClass) )
					infoPanel = obj.AddComponent<InfoPanelBuySpeedBoostClass>();
				else if( inClass == typeof( InfoPanelPromotionPackClass) )
					infoPanel = obj.AddComponent<InfoPanelPromotionPackClass>();
                else
                {
                    throw new System.Exception("InfoPanel type not found!");
                }

				infoPanel.Initialise();
				// The delay, 3 seconds by default, is stored on new panels only; an existing panel
				// keeps its delay and is refreshed instead.
				infoPanel.SecondsToStartMinimiseAfterFadeIn = inDelay;
			}
			else
			{
				infoPanel.TryRefresh();
			}

			return infoPanel;
        }


        private void CheckPendingRemovePanels()
        {
            // Walks back to front, caching Previous before a removal can unlink the node; it stops
            // after a removal that leaves a transition running, so the remaining pending panels
            // wait for the next idle event.
            LinkedListNode<InfoPanelClass> node = _infoPanelList.Last;
            LinkedListNode<InfoPanelClass> previousNode;

            while (node != null)
            {
                previousNode = node.Previous;

                if (node.Value.CurrentPanelState == InfoPanelClass.PanelState.PendingRemoval)
                {
                    RemoveInfoPanel(node.Value);

                    if (InfoPanelClass.IsProcessing)
                        break;
                }

                node = previousNode;
            }
        }


        public void RemoveUniqueInfoPanel( System.Type inClass )
		{
			// Removes only the first listed panel whose runtime type equals inClass exactly;
			// subclasses do not match.
			InfoPanelClass infoPanel = GetFirstInfoPanelOfType( inClass );

			if(infoPanel != null)
			{
				RemoveInfoPanel( infoPanel );
			}
		}


		public void RemoveAllInfoPanelOfType( System.Type inClass )
		{
			List<InfoPanelClass> infoPanels = GetAllInfoPanelsOfType( inClass );

			if(infoPanels.Count > 0)
			{
				// Goes back to front; the type check repeats the filter that
				// GetAllInfoPanelsOfType already applied.
				for(int i = infoPanels.Count - 1; i >= 0; i--)
				{
					if(infoPanels[i].GetType() == inClass)
					{
						RemoveInfoPanel( infoPanels[i] );
					}
				}
			}
		}


		public void RemoveInfoPanel( InfoPanelClass inInfoPanel )
		{
			// only remove info panel if it's not been mini (ie, if it's active)
			if(	inInfoPanel.gameObject.activeInHierarchy  &&
				inInfoPanel.CurrentTransitionState != InfoPanelClass.TransitionState.Minimised  &&  inInfoPanel.CurrentTransitionState != InfoPanelClass.TransitionState.WaitingToFadeIn)
			{
				// Extended panels fade out at once; other active panels not already fading out are
				// only marked pending removal while a transition runs, and
				// CheckPendingRemovePanels removes them later.
				if(inInfoPanel.CurrentTransitionState == InfoPanelClass.TransitionState.Extended)
				{
					inInfoPanel.StartFadingOut( 0f );
				}
				else if(InfoPanelClass.IsProcessing == true  &&  inInfoPanel.CurrentTransitionState != InfoPanelClass.TransitionState.FadingOut)
				{
					inInfoPanel.CurrentPanelState = InfoPanelClass.PanelState.PendingRemoval;
				}
			}
			else
			{
				// Inactive, minimised or still-waiting panels are destroyed immediately.
				DestroyInfoPanel( inInfoPanel );
			}
		}


		private void DestroyInfoPanel( InfoPanelClass inInfoPanel )
		{
			// Detaches, unlinks and destroys the panel; when the last one goes, the button is
			// disabled, pulsing stops and the group returns to Minimised.
			inInfoPanel.transform.SetParent( null );
			_infoPanelList.Remove( inInfoPanel );
			Destroy( inInfoPanel.gameObject );

			if(_infoPanelList.Count == 0)
			{
				_infoButton.interactable = false;
				ResetButtonPulsing();

				_buttonState = PanelControllerState.Minimised;
			}
		}


		public InfoPanelClass GetFirstInfoPanelOfType( System.Type inClass )
		{
			// Compares exact runtime type; returns null on no match or an empty list.
			for( LinkedListNode<InfoPanelClass> node = _infoPanelList.First;  node != null;  node = node.Next )
			{
				if(node.Value.GetType() == inClass)
					return node.Value;
			}

			return null;
		}


		public List<InfoPanelClass> GetAllInfoPanelsOfType( System.Type inClass )
		{
			// Always returns a new list, empty when nothing matches, in front-to-back order.
			LinkedListNode<InfoPanelClass> node = _infoPanelList.First;
			List<InfoPanelClass> returnList = new List<InfoPanelClass>();

			while(node != null)
			{
				if(node.Value.GetType() == inClass)
					returnList.Add( node.Value );

				node = node.Next;
			}

			return returnList;
		}


		public void ResetAndClearFishSpecificPanels( bool inClearFishSpecific = true )
		{
			// Clears the collapse and new-panel flags and the group state, then walks back to
			// front, destroying fish-specific panels when asked and resetting the rest.
			InfoPanelClass.IsCollapsing = false;
			_hasNewInfoPanels = false;

			_buttonState = PanelControllerState.Minimised;
			ResetButtonPulsing();

			LinkedListNode<InfoPanelClass> node = _infoPanelList.Last;
			LinkedListNode<InfoPanelClass> previousNode;
			InfoPanelClass firstWaitingPanel = null;

			while(node != null)
			{
				previousNode = node.Previous;

				if(inClearFishSpecific  &&  node.Value.IsFishSpecific)
				{
					DestroyInfoPanel( node.Value );
				}
				else
				{
					node.Value.ResetPanel();

					// Because the walk runs backwards, the last assignment is the frontmost
					// waiting panel; for example, with waiting panels at positions 2 and 4,
					// position 2 is the one started.
					if(node.Value.CurrentTransitionState == InfoPanelClass.TransitionState.WaitingToFadeIn)
						firstWaitingPanel = node.Value;
				}

				node = previousNode;
			}

			// Starts that panel with the processing flag set, or clears the flag when no panel is
			// waiting.
			if(firstWaitingPanel != null)
			{
				InfoPanelClass.IsProcessing = true;
				firstWaitingPanel.TryStartProcess( true );
			}
			else
			{
				InfoPanelClass.IsProcessing = false;
			}
		}


		public bool UiVisible
		{
			set
			{
				// Shows or hides the button and the holder together; either one is skipped if not
				// yet assigned.
				if(_infoButton != null)
					_infoButton.gameObject.SetActive( value );

				if(_infoPanelHolder != null)
					_infoPanelHolder.gameObject.SetActive( value );
			}
		}


		public Transform InfoPanelHolder
		{
			get	{ return _infoPanelHolder; }
		}


        // listeners
        private void EggReadyHandler( System.Object sender, System.EventArgs e )
		{
			GameDataClass gameData = GameClass.Obj.GameData;
			ScreenEggDetailsClass screenEggDetails = GameController.Obj.GetScreen<ScreenEggDetailsClass>();

			// No panel is raised when the egg details screen is already showing the egg that just
			// became ready.
			if(GameController.Obj.screenNavigator.activeScreen == screenEggDetails  &&  screenEggDetails.EggData != null  &&  screenEggDetails.EggData.Egid == gameData.NextEggIdToBeReady)
			{
				return;
			}

			AudioClass.Play( "Zen_UI_NewEgg" );

			// Reuses or creates the unique egg-ready panel and points it at the ready egg.
			InfoPanelEggReadyClass infoPanel = InitialiseUniqueInfoPanel( typeof(InfoPanelEggReadyClass) ) as InfoPanelEggReadyClass;
			infoPanel.ReadyEggId = gameData.NextEggIdToBeReady;
		}
	
	}
