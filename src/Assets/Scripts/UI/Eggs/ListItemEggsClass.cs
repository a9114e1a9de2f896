/*
 * Shows one incubator slot: either empty text, or an egg with a live countdown and progress gauge
 * that switches once to a ready state when hatch time passes. Initialise sets fixed texts,
 * including the slot number from Data. RunTimeReset binds the egg, Update ticks it every frame,
 * and tapping an occupied slot opens the egg details screen.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;
using lib.utils;


public class ListItemEggsClass : ListItemBaseClass
{
	/***************************/
	[SerializeField] protected RectTransform _slotEmpty = null;
	[SerializeField] protected RectTransform _slotData = null;
	[SerializeField] protected GameObject _slotDataReady = null;
	[SerializeField] protected GameObject _slotDataProgress = null;
	[SerializeField] protected GameObject _slotDataCountdown = null;
	[SerializeField] protected Text _emptyText = null;
	[SerializeField] protected Text _leftBracketText = null;
	[SerializeField] protected Text _slotDataReadyText = null;
	[SerializeField] protected Text _slotDataCountdownText = null;
	[SerializeField] protected EggClass _uiEgg = null;
	[SerializeField] protected Gauge _slotDataProgressBarGauge = null;

	protected EggDataClass _eggData = null;
	protected string _hatchInText = null;
	private bool _isEggReady;

	/***************************/
	public override void Initialise()
	{
		base.Initialise();

		_slotDataReadyText.text = Loc.T("Ready!", "IDS_EGG_LIST_EGG_READY");
		_emptyText.text = Loc.T("Empty", "IDS_EGG_LIST_EMPTY");
		// Initialise casts Data, so Data must already hold a ListItemDataEggClass by then.
		_leftBracketText.text = "[" + ((ListItemDataEggClass)Data).EggCount + ".";
		_hatchInText = Loc.T("Hatch in", "IDS_EGG_LIST_HATCH_IN");

		ButtonEvent.AddListener(ButtonTriggeredHandler);
	}

	/***************************/
	public override void RunTimeReset()
	{
		// Cleared first, so an empty slot stops Update and the tap handler from using a previous
		// egg.
		_eggData = null;
		if (Data != null)
		{
			ListItemDataEggClass lData = (ListItemDataEggClass)Data;
			bool lIsEmpty = lData.Egg == null;
			if (lIsEmpty == false)
			{
				_eggData = lData.Egg;
				// Only a negative remaining time counts as ready; zero is still incubating.
				_isEggReady = _eggData.ClientSecondsRemainingUntilHatch < 0;
				// The serialized egg reference is replaced by the first EggClass under _slotData,
				// inactive ones included.
				_uiEgg = _slotData.GetComponentInChildren<EggClass>(true);
				_uiEgg.Initialise(_eggData, EggClass.EggMode.INCUBATING);
				_uiEgg.alpha = 1.0f;
			}

			_slotData.gameObject.SetActive(lIsEmpty == false);
			_slotEmpty.gameObject.SetActive(lIsEmpty);

			// For an empty slot, _isEggReady keeps its old value, but inNotEmpty false hides all
			// three state panels anyway.
			UpdateUIVisibilityFromEggState(_isEggReady, lIsEmpty == false);
		}
	}

	/***************************/
	private void Update()
	{
		if (_uiEgg != null && _uiEgg.isActiveAndEnabled)
		{
			_uiEgg.FrameUpdate();

			if (_eggData != null)
			{
				// _isEggReady latches. Once it is set, visibility switches only once, and the
				// countdown and gauge stop updating.
				if (_isEggReady || _eggData.ClientSecondsRemainingUntilHatch < 0)
				{
					if (_isEggReady == false)
					{
						UpdateUIVisibilityFromEggState(true, true);
						_isEggReady = true;
					}
				}
				else
				{
					_slotDataCountdownText.text = _hatchInText + " " + Common.DelayToFullString(_eggData.ClientSecondsRemainingUntilHatch + 1) + " ";
					_slotDataProgressBarGauge.Value = _eggData.PercentageOfIncubationComplete;
				}
			}
		}
	}

	/***************************/
	private void UpdateUIVisibilityFromEggState(bool inEggReady, bool inNotEmpty)
	{
		// Countdown and progress show together while incubating, the ready panel shows alone when
		// ready, and nothing shows for an empty slot.
		_slotDataCountdown.SetActive(inEggReady == false && inNotEmpty);
		_slotDataProgress.SetActive(inEggReady == false && inNotEmpty);
		_slotDataReady.SetActive(inEggReady && inNotEmpty);
	}

	/***************************/
	private void ButtonTriggeredHandler()
	{
		// Taps on an empty slot do nothing.
		if (_eggData != null)
		{
			ScreenEggDetailsClass lScreen = GameController.Obj.GetScreen<ScreenEggDetailsClass>();
			lScreen.SetContext(_eggData);
			GameController.Obj.screenNavigator.PushScreen(lScreen);
		}
	}
}
