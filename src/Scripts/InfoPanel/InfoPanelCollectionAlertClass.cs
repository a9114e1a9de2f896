/*
 * Shows an alert when a koi starts a pattern's collection and, when tapped, opens that pattern's
 * collection colours screen. Initialise stores the event type, the pattern and the rare flag
 * before running the base set-up. The overridden properties give the base panel its icon, title
 * and description. TriggerInfoPanel reads the game's collection masks to build the screen's
 * context.
 */
using UnityEngine;

// Tells that a koi has started a pattern's collection (common or rare); tapped, it opens that collection.
public class InfoPanelCollectionAlertClass : InfoPanelClass
{
	private int _collectionEventType;

	public int PatternIndex { get; private set; }
	public bool Rare { get; private set; }

	public void Initialise( int inCollectionEventType, int inPatternIndex, int inColourSpot, int inColourBase )
	{
		_collectionEventType = inCollectionEventType;
		PatternIndex = inPatternIndex;
		// Spot colour indices 4 and above count as rare: for example, 3 is common and 5 is rare.
		Rare = inColourSpot >= 4;
		base.Initialise();
	}

	public override bool IsFishSpecific { get { return false; } }

	protected override Sprite PanelIconTexture { get { return AssetBundles.AssetBundleManager.LoadSprite( "zkassets", "panelIconCollectionAlert" ); } }

	protected override string PanelTitleText
	{
		get
		{
			// Only the first-hatch event gets "Koi collected!"; every other event type gets "New
			// collection!".
			return _collectionEventType == GameDataClass.COLLECTION_FIRST_HATCH_INTO_COLLECTION
				? lib.locale.Loc.T( "Koi collected!", "IDS_INFO_PANEL_KOI_COLLECTED" )
				: lib.locale.Loc.T( "New collection!", "IDS_INFO_PANEL_NEW_COLLECTION" );
		}
	}

	protected override string PanelDescriptionText { get { return FishNamesClass.PatternName( PatternIndex ); } }

	protected override void TriggerInfoPanel()
	{
		base.TriggerInfoPanel();

		uint[] collection = GameClass.Obj.GameData.FishCollection;
		// A pattern index beyond the collection array gives an empty mask of 0 instead of an
		// out-of-range read.
		uint patternMask = PatternIndex < collection.Length ? collection[PatternIndex] : 0u;
		ScreenCollectionColoursClass screen = GameController.Obj.GetScreen<ScreenCollectionColoursClass>();
		screen.SetContext( new ListItemDataPatternClass( PatternIndex, patternMask, Rare, false ) );
		GameController.Obj.screenNavigator.PushScreen( screen );
	}
}
