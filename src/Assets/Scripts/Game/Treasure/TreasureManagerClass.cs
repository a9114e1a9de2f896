/*
 * Manages one treasure at a time as it moves from a server string, to a flower, to a visual in the
 * pond, and finally to being opened when the player's fish swims close enough. A treasure string
 * has the form "fid|seed|treasureId[|tag]". The UnclaimedTreasure setter or SetStartingTreasure
 * accepts a string and stores it as pending. MaybeGiveItemToFlower attaches it to a visible
 * flower, and DisplayTreasure spawns its visual and moves the string into _treasureData.
 * FrameUpdate then calls OpenTreasure on contact, which applies the effect locally and reports it
 * to the current session.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureManagerClass
{
	#region Variables
	//Treasure IDs
	public const int TREASURE_EGG				= 1;
	public const int TREASURE_SPEED				= 2;
	public const int TREASURE_AGILITY			= 3;
	public const int TREASURE_PEARL				= 4;
	public const int TREASURE_GEM_MIN			= 100;
	public const int TREASURE_GEM_MAX			= 299;
	/// <summary>
	/// Compared squared against the squared fish-to-visual distance, so the threshold is 2500 in
	/// distance units squared.
	/// </summary>
	public const int TREASURE_MAX_OPEN_DISTANCE = 50;
	
	/// <summary>
	/// Set by the constructor, so it refers to the most recently constructed instance.
	/// </summary>
	static public TreasureManagerClass Obj;
	
	/// <summary>
	/// Pending treasure string, accepted but not yet displayed; a non-null value blocks any new
	/// string from being accepted.
	/// </summary>
	private string _unclaimedTreasure		= null;
	/// <summary>
	/// Flower currently holding the pending or displayed treasure; its position places the visuals
	/// and the pearl effect.
	/// </summary>
	private FlowerTreasureClass _treasureBearingFlower;
	/// <summary>
	/// Visual currently in the pond: either _dragonBonesArmature or an OrbClass. While non-null,
	/// FrameUpdate tests it for proximity each frame.
	/// </summary>
	private UnityEngine.Object _treasure	= null;
	/// <summary>
	/// Treasure string moved here from _unclaimedTreasure by DisplayTreasure and consumed by
	/// OpenTreasure; while non-null, no new treasure is accepted.
	/// </summary>
	private string _treasureData;
	/// <summary>
	/// Animated boost or pearl object; each Display method destroys the previous one before
	/// creating a new one.
	/// </summary>
	private EasyMonoBehaviour _dragonBonesArmature			= null;
	/// <summary>
	/// Seed of the last accepted treasure, or -1 when reset, so that a repeated string with the
	/// same seed is ignored.
	/// </summary>
	private int _lastTreasureSeed							= -1;
	#endregion

	#region Startup
	public TreasureManagerClass()
	{
		Obj	= this;
		if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure: created along with the TreasureManager", 524288u);
	}
	#endregion

	#region FrameUpdate
	public void FrameUpdate(float inElapsedSeconds, int inCurrentTick)
	{
		// Only runs once DisplayTreasure has created a visual; eggs and undisplayed boosts never
		// reach here.
		if(_treasure != null)
		{
			PlayerFishClass playerFish = PondClass.Obj.Fish;
			float distX;
			float distY;
			
			// Reference comparison tells the animated boost or pearl apart from a gem orb, which
			// is cast to OrbClass instead.
			if(_treasure == _dragonBonesArmature)
			{
				distX = playerFish.x - _dragonBonesArmature.x;
				distY = playerFish.y - _dragonBonesArmature.y;
			}
			else
			{
				distX = playerFish.x - ((OrbClass)_treasure).x;
				distY = playerFish.y - ((OrbClass)_treasure).y;
			}
			float dist				= (TreasureManagerClass.TREASURE_MAX_OPEN_DISTANCE * TreasureManagerClass.TREASURE_MAX_OPEN_DISTANCE);
			// The test is strict: dx 30 and dy 40 give 2500, which does not open the treasure,
			// while dx 30 and dy 39 give 2421, which does.
			if(distX * distX + distY * distY < dist)
			{
				// Called before the flower is cleared because the pearl branch reads
				// _treasureBearingFlower's position and the gem branch still reads _treasure.
				OpenTreasure();
				
				_treasureBearingFlower.Item = string.Empty;
				_treasureBearingFlower		= null;
				_treasure					= null;
			}
		}
	}
	#endregion

	#region Display
	public void DisplayTreasure()
	{
		// Needs both a flower from MaybeGiveItemToFlower and a pending string; otherwise it does
		// nothing.
		if(_treasureBearingFlower != null && _unclaimedTreasure != null)
		{
			string[] treasure		= _unclaimedTreasure.Split('|');
			// int.Parse throws if the third field is missing or not a number.
			int treasureId			= int.Parse(treasure[2]);
			if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n Game.as::DisplayTreasure(): called", 16777216u);
			PlayerFishClass playerFish = PondClass.Obj.Fish;
			if(treasureId == TREASURE_SPEED || treasureId == TREASURE_AGILITY)
			{
				// A boost visual is only made when the pond screen and fish exist; otherwise
				// _treasure stays null and the block at the end discards the treasure.
				if(ScreenPondClass.Obj != null && playerFish != null)
				{
					if(treasureId == TREASURE_SPEED)
					{
						DisplayBoost(1);	//speed
					}
					else if(treasureId == TREASURE_AGILITY)
					{
						DisplayBoost(0);	//agility
					}
				}
			}			
			else if (treasureId == TREASURE_PEARL)
			{
				DisplayPearl();
			}
			else if(treasureId >= TREASURE_GEM_MIN && treasureId <= TREASURE_GEM_MAX && playerFish != null && playerFish.Genetics != null && playerFish.Genetics.Gems != null)
			{
				int gemId		= GemIdFromTreasureId(treasureId);
				DisplayBonusGem(gemId);
			}
			
			// _treasureData must be set before the egg branch below, because OpenTreasure parses
			// _treasureData and not _unclaimedTreasure.
			_treasureData	= _unclaimedTreasure;
			_unclaimedTreasure = null;
			// No visual was made, either because the treasure is an egg, the id is unknown, or the
			// boost conditions failed. Only an egg is opened at once; every other case is cleared
			// without opening.
			if(_treasure == null)
			{
				if(treasureId == TREASURE_EGG)
				{
					OpenTreasure();
				}
				_treasureData				= null;
				_treasureBearingFlower.Item = string.Empty;
				_treasureBearingFlower		= null;
			}
			if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure(): set to " + (_unclaimedTreasure == null ? "null" : _unclaimedTreasure), 16777216u);
		}
	}
	#endregion

	#region OpenTreasure
	private void OpenTreasure()
	{
		// The tag "startingTreasure" comes from SetStartingTreasure and triggers a single
		// analytics event measured from user creation time.
		if(_treasureData.IndexOf("startingTreasure") >= 0)
		{
			GameClass.Obj.AnalyticsTrackFTUE("fid0_get_first_boost",(GameClass.Obj.ServerTimeNow - GameClass.Obj.GameData.UserCreatedTime));
		}
		string[] treasure		= _treasureData.Split('|');
		int fid					= int.Parse(treasure[0]);
		int seed				= int.Parse(treasure[1]);
		
		
		int treasureId			= int.Parse(treasure[2]);
		
		// Cleared right after parsing so the setter can accept the next treasure; fid, seed and id
		// survive in locals for the session report.
		_treasureData			= null;
		PlayerFishClass playerFish = PondClass.Obj.Fish;
		if(treasureId == TREASURE_EGG)
		{
			//Eggs need no client-side handling
		}
		else if(treasureId == TREASURE_SPEED || treasureId == TREASURE_AGILITY)
		{
			SimpleJSON.JSONNode cfg					= GameClass.Obj.ItemData;

			if(ScreenPondClass.Obj != null && playerFish != null)
			{
				if(treasureId == TREASURE_SPEED)
				{
					// The configured duration is capped at 30; for example, a config value of 45
					// gives 30, and a missing key gives the parser's default.
					int speed				= Mathf.Min(30, cfg["freeBSP_duration"].AsInt);
					// The first argument follows the same convention as DisplayBoost: 1 is speed
					// and 0 is agility.
					PondClass.Obj.Fish.Boost(1, speed);
				}
				else if(treasureId == TREASURE_AGILITY)
				{
					int agility				= Mathf.Min(30, cfg["freeBAG_duration"].AsInt);
					PondClass.Obj.Fish.Boost(0, agility);
				}
			}
			GameObject.Destroy(_dragonBonesArmature.gameObject);
			_dragonBonesArmature	= null;
			_treasure				= null;
		}
		else if(treasureId == TREASURE_PEARL)
		{
			// The sparkle is destroyed first; the flying orb created below is a separate object
			// that carries the effect.
			GameObject.Destroy(_dragonBonesArmature.gameObject);
			_dragonBonesArmature	= null;
			_treasure				= null;
			if(playerFish != null && playerFish.Genetics != null)
			{
				AudioClass.Play(GameClass.CraftingSounds[0]);
				OrbClass effectOrb = new GameObject().AddComponent<OrbClass>();
				effectOrb.transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.Treasure).transform);
				effectOrb.Initialise("pearl", 0, _treasureBearingFlower.gameObject);
				effectOrb.SetXY(_treasureBearingFlower.x, _treasureBearingFlower.y);
				
				// The orb flies to the centre of the currency box's "Image" child, given in that
				// RectTransform's local rect coordinates.
				HeaderCurrencyBaseClass balanceBox	= GameController.Obj.GetScreen<ScreenPondClass>().CurrencyBox;
				float toX							= balanceBox.transform.Find("Image").gameObject.GetComponent<RectTransform>().rect.center.x;
				float toY							= balanceBox.transform.Find("Image").gameObject.GetComponent<RectTransform>().rect.center.y;
				// The orb is reparented to the main camera and its z is flattened to 0 so it
				// travels in screen space toward the UI target.
				effectOrb.transform.SetParent(Camera.main.transform);
				Vector3 orbPos = effectOrb.transform.localPosition;
				orbPos.z = 0f;
				effectOrb.transform.position = orbPos;
				// ClientsideCreditPearl is the arrival callback, so the local currency count rises
				// only when the orb reaches the box.
				effectOrb.AccelerateToDestinationFromFlower(balanceBox.transform.Find("Image").gameObject, toX, toY, 0, ClientsideCreditPearl);
				ChangeLayerWithinChildren(effectOrb.transform, 5);
			}
		}
		else if(treasureId >= TREASURE_GEM_MIN && treasureId <= TREASURE_GEM_MAX && playerFish != null && playerFish.Genetics != null && playerFish.Genetics.Gems != null)
		{
			int gemId		= GemIdFromTreasureId(treasureId);

			int colourIndex	= GemDataClass.GemColourIndexFromID(gemId);
			// Maps colour index to a crafting sound slot: index 3 plays CraftingSounds[2], while
			// index 0 or 1 both play slot 0.
			int sound		= colourIndex > 0 ? colourIndex - 1 : 0;
			AudioClass.Play(GameClass.CraftingSounds[sound]);
			playerFish.Genetics.Gems.AwardBonusGem(gemId);
			PondClass.Obj.Header.ChoosePreyHint();
			
			// Relies on _treasure still holding the orb created by DisplayBonusGem; FrameUpdate
			// clears it only after this method returns.
			OrbClass gemOrb			= _treasure as OrbClass;
			Button orbTarget		= PondClass.Obj.GemCraftingButtonController.GemCraftingButton;
			gemOrb.transform.SetParent(Camera.main.transform);
			Vector3 orbPos			= gemOrb.transform.localPosition;
			orbPos.z				= 0f;
			gemOrb.transform.position = orbPos;
			gemOrb.AccelerateToDestinationFromFlower(orbTarget.transform.parent.gameObject, orbTarget.transform.position.x, orbTarget.transform.position.y, 0, null);
			ChangeLayerWithinChildren(gemOrb.transform, 5);
		}
		// Reported for every treasure id, including eggs and ids that matched no branch.
		GameClass.Obj.GameData.CurrentSession.OpenTreasure(fid, seed, treasureId);
		if(treasureId == TREASURE_PEARL)
		{
			GameClass.Obj.CommunicationsTickHandler();
		}
	}
	
	/// <summary>
	/// Iterating a Transform visits only direct children, so grandchildren keep their layer and
	/// sorting order.
	/// </summary>
	private void ChangeLayerWithinChildren(Transform trans, int layer)
	{
		trans.gameObject.layer				= layer;
		foreach(Transform child in trans)
		{
			child.gameObject.layer			= layer;
			if(child.GetComponent<SpriteRenderer>() != null)
			{
				// Child sprites named with "Orb" get order 2, and other sprites get order 1, so
				// the orb draws above its siblings.
				if(!child.name.Contains("Orb"))
				{
					child.GetComponent<SpriteRenderer>().sortingOrder = 1;
				}
				else
				{
					child.GetComponent<SpriteRenderer>().sortingOrder = 2;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs as the pearl orb's arrival callback from OpenTreasure, adding one unit to the local
	/// premium currency.
	/// </summary>
	private void ClientsideCreditPearl()
	{
		GameClass.Obj.GameData.PremiumCurrency++;
	}
	#endregion

	#region Properties
	public string UnclaimedTreasure
	{
		get
		{
			return _unclaimedTreasure;
		}
		set
		{
			if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure(): called", 16777216u);
			// Malformed input throws from int.Parse. The fid check also assumes
			// playerFish.Genetics is non-null once the fish exists.
			string[] treasure		= value.Split('|');
			int fid					= int.Parse(treasure[0]);
			int seed				= int.Parse(treasure[1]);
			PlayerFishClass playerFish	= (PondClass.Obj == null) ? null : PondClass.Obj.Fish;
			// A value is accepted only when nothing is pending or displayed, the seed differs from
			// the last one accepted, and it belongs to the player's fish. Otherwise it is silently
			// ignored.
			if(_treasureData == null && _unclaimedTreasure == null && seed != _lastTreasureSeed &&	playerFish != null && fid == playerFish.Genetics.Fid)
			{
				_unclaimedTreasure = value;
				if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure(): set to " + (_unclaimedTreasure == null ? "null" : _unclaimedTreasure), 16777216u);
				_lastTreasureSeed = seed;
			}
		}
	}
	#endregion

	#region Starting
	public void SetStartingTreasure()
	{
		// Fixed string: fid 1, seed 1, id 2 (TREASURE_SPEED), tagged "startingTreasure" for the
		// delay in MaybeGiveItemToFlower and the analytics check in OpenTreasure.
		string value			= "1|1|2|startingTreasure";
		if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure(): called", 16777216u);
		string[] treasure		= value.Split('|');
		int seed				= int.Parse(treasure[1]);
		
		// Unlike the setter, this skips the fish and fid check, so it works before a fish exists.
		// A later real treasure with seed 1 would be rejected as a repeat.
		if(_treasureData == null && _unclaimedTreasure == null && seed != _lastTreasureSeed)
		{
			_unclaimedTreasure = value;
			if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure(): set to " + (_unclaimedTreasure == null ? "null" : _unclaimedTreasure), 16777216u);
			_lastTreasureSeed = seed;
		}
	}
	#endregion

	#region Give/Remove
	public void MaybeGiveItemToFlower(FlowerTreasureClass inFlower)
	{
		if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::MaybeGiveItemToFlower(): called. _unclaimedTreasure = " + (_unclaimedTreasure == null ? "null" : _unclaimedTreasure)
			+ ",_treasureBearingFlower == null: " + (_treasureBearingFlower == null)
			+ ",inFlower.isActiveAndEnabled = " + inFlower.isActiveAndEnabled
			+ ",inFlower.alpha = " + inFlower.alpha
			+ ".", 16777216u);
		// The flower must be active and fully opaque, and only one flower may hold the treasure at
		// a time.
		if(_unclaimedTreasure != null && _treasureBearingFlower == null && inFlower.gameObject.activeSelf && inFlower.alpha >= 1)
		{
			bool hasStartingTreasure	= (_unclaimedTreasure.IndexOf("startingTreasure") >= 0);
			bool isTooEarly				= (PondClass.Obj.GetCurrentTime() < 30000);
			// For example, with the starting treasure and a pond time of 12000, both flags are
			// true and the flower is skipped until a later call finds the time at or above 30000.
			if(!hasStartingTreasure || !isTooEarly)	//Starting treasure only appears once the pond has been running for a while
			{
				inFlower.Item				= _unclaimedTreasure;
				if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n Game.as::MaybeGiveItemToFlower(): set.", 16777216u);
				_treasureBearingFlower		= inFlower;
			}
		}
	}
	
	public void RemoveItemFromFlower(FlowerTreasureClass inFlower)
	{
		// The flower's item is always cleared, even when it is not the tracked flower.
		inFlower.Item				= null;
		if(inFlower == _treasureBearingFlower)
		{
			_treasureBearingFlower		= null;
			
			// Manager state is only reset when a visual exists. Resetting the seed to -1 lets the
			// same treasure be accepted again later.
			if(_treasure != null)
			{
				if(_treasure is OrbClass)
				{
					OrbClass orb			= (OrbClass) _treasure;
					orb.dispose();
				}
				else if(_treasure == _dragonBonesArmature)
				{
					GameObject.Destroy(_dragonBonesArmature.gameObject);
					_dragonBonesArmature		= null;
				}				
				_treasure				= null;
				_treasureData			= null;
				_lastTreasureSeed		= -1;
				if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n Game.as::RemoveItemFromFlower(): complete", 16777216u);
			}
		}
	}
	#endregion

	#region Helpers
	public static int GemIdFromTreasureId(int inTreasureId)
	{
		// Gem treasure ids 100 through 299 map to gem ids 0 through 199; for example, 150 gives
		// 50.
		return inTreasureId - TREASURE_GEM_MIN;
	}
	#endregion

	#region Image Creation
	/// <summary>
	/// An inType of 1 makes the speed effect and any other value makes the agility effect.
	/// Assigning _treasure at the end starts the proximity checks in FrameUpdate.
	/// </summary>
	private void DisplayBoost(int inType)
	{
		if(_dragonBonesArmature != null)
		{
			GameObject.Destroy(_dragonBonesArmature.gameObject);
		}
		
		if(inType == 1)
		{
			_dragonBonesArmature	= PrefabInstantiator.Obj.MakeSpeedEnergy().AddComponent<EasyMonoBehaviour>();
			_dragonBonesArmature.gameObject.name = "SpeedEnergy";
			_dragonBonesArmature.GetComponent<Animation>().Play();
		}
		else
		{
			_dragonBonesArmature	= PrefabInstantiator.Obj.MakeAgilityEnergy().AddComponent<EasyMonoBehaviour>();
			_dragonBonesArmature.gameObject.name = "AgilityEnergy";
			_dragonBonesArmature.GetComponent<Animation>().Play();
		}
		
		_dragonBonesArmature.transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.Treasure).transform);		
		_dragonBonesArmature.SetXY( _treasureBearingFlower.x, _treasureBearingFlower.y );
		_dragonBonesArmature.z			= 0;
		_treasure						= _dragonBonesArmature;
	}
	
	/// <summary>
	/// Same as the boost path, but with the pearl sparkle prefab, drawn at 0.75 scale.
	/// </summary>
	private void DisplayPearl()
	{
		if(_dragonBonesArmature != null)
		{
			GameObject.Destroy(_dragonBonesArmature.gameObject);
		}
		_dragonBonesArmature	= PrefabInstantiator.Obj.MakePearlSparkle().AddComponent<EasyMonoBehaviour>();
		_dragonBonesArmature.gameObject.name = "PearlPond";
		_dragonBonesArmature.GetComponent<Animation>().Play();
		
		_dragonBonesArmature.transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.Treasure).transform);		
		_dragonBonesArmature.SetXY( _treasureBearingFlower.x, _treasureBearingFlower.y );
		_dragonBonesArmature.scaleXY	= 0.75f;
		_dragonBonesArmature.z			= 0;
		_treasure						= _dragonBonesArmature;
	}
	
	private void DisplayBonusGem(int inGemId)
	{
		// The orb is created on a fresh GameObject under the treasure holder; OpenTreasure later
		// reparents it to the camera and flies it to the gem crafting button.
		OrbClass orb = new GameObject().AddComponent<OrbClass>();
		orb.transform.SetParent(PondClass.Obj.GetHolder(PondClass.eHolder.Treasure).transform);
		orb.Initialise("gem", inGemId, _treasureBearingFlower.gameObject);
		orb.SetXY( _treasureBearingFlower.x, _treasureBearingFlower.y );
		
		_treasure					= orb;
	}
	#endregion

	#region Resizing
	public void ScreenResized(float inWidth, float inHeight)
	{
	}
	#endregion
	
	#region Manager Handlers
	/// <summary>
	/// Drops any pending treasure and removes a displayed one, leaving the manager ready to accept
	/// a new string with any seed.
	/// </summary>
	public void GemPortalCraftedHandler()
	{
		if(_unclaimedTreasure != null)
		{
			_unclaimedTreasure	= null;
			if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure(): set to " + (_unclaimedTreasure == null ? "null" : _unclaimedTreasure), 16777216u);
			_lastTreasureSeed	= -1;
		}
		
		if(_treasureBearingFlower != null)
		{
			RemoveItemFromFlower(_treasureBearingFlower);
		}
	}
	#endregion
	
	#region Cleanup
	public void dispose()
	{
		if (!GameClass.Obj.UsingLiveServer) lib.utils.Common.OutputAppendText("\n TreasureManagerClass.as::UnclaimedTreasure: destroyed along with the TreasureManager", 524288u);
	}
	#endregion
}
