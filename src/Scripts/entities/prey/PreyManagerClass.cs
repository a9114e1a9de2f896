/*
 * Keeps the pond stocked with prey taken from per-id object pools. InitialisePreyPools is static
 * and runs once: it caches each prey's JSON by id, gathers every prey id named in the gem data of
 * each world, and pre-builds MAX_PREYS_PER_POOL inactive instances for each id. A manager instance
 * then tracks the prey in play. UpdateAvailablePrey chooses which ids may spawn, UpdatePreyTick
 * adds waiting prey, kills prey that are too far away and spawns at most one new prey, and
 * FrameUpdate either hands prey to the fish's eaten list or updates them. When a prey raises
 * PreyDiedEvent, PreyDiedHandler takes it out of play and releases it back to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using lib.utils;

public class PreyManagerClass
{
	private static Dictionary<int, Pool<PreyBaseClass>> _preyPools;  // prey pools are hashed by prey ID
	/// <summary>
	/// The array is indexed directly by id and sized to the largest id plus one. Slots for ids
	/// missing from the data stay null.
	/// </summary>
	private static JSONNode[] _preyData = null; // constant data for all new instances: hashed by ID
	public static PreyManagerClass Obj = null;

	private List<PreyBaseClass> _inUsePreys = null; //Current list of prey
	private List<PreyBaseClass> _pendingPreys = null; //Preys wait to escape the Prison
	private PondClass _pond = null;

	/// <summary>
	/// Set by ScreenResized to 2.6 times the pond size. UpdatePreyTick kills a prey whose offset
	/// from the fish is larger than this on either axis.
	/// </summary>
	private float _maxWidth = 0;
	private float _maxHeight = 0;
	/// <summary>
	/// Scratch vector, overwritten for each prey in the loops.
	/// </summary>
	private Vec2 _vFromFishToPrey;

    // Maximum prey count for default levels has been updated.
    public static List<uint> MAX_PREYS_SIZE = new List<uint>() { 25, 50, 50, 50, 50, 50, 50, 50 };  // Normal pond sizes

	/// <summary>
	/// The number of instances built per prey id. CreatePreys also uses it as the divisor when
	/// spreading z within an id's band.
	/// </summary>
	private const int MAX_PREYS_PER_POOL = 15;

	/// <summary>
	/// PondClass.Obj must exist before construction, because the pond's size is read here.
	/// </summary>
	public PreyManagerClass()
	{
		PreyManagerClass.Obj = this;
		this._pond = PondClass.Obj;
		this._inUsePreys = new List<PreyBaseClass>();
		this._pendingPreys = new List<PreyBaseClass> ();
		ScreenResized (_pond.Width, _pond.Height);

		// _finishLoad is static and nothing shown resets it, so it stays true for every later
		// manager.
		_finishLoad = true;
	} 

	public static void InitialisePreyPools(PondClass inPond)
	{
		//if player dies we still have the pools, so they don't need to get made again
		if (_preyPools != null)
		{
			return;
		}

		var data = GameClass.Obj.PondData;
		JSONArray preysIdsArray = data["prey"].AsArray;

		// look for largest prey ID
		int maxPreyID = 0;
		for (int i = 0; i < preysIdsArray.Count; i++)
		{
			JSONNode preyData = preysIdsArray[i];
			int id = preyData["id"].AsInt;
			if (maxPreyID < id)
				maxPreyID = id;
		}

		// For example, ids 3 and 10 give an array of length 11.
		_preyData = new JSONNode[maxPreyID + 1]; // cache constant prey data for each level of prey. hashed by prey id
		
		for (int i = 0; i < preysIdsArray.Count; i++)
		{
			JSONNode preyData = preysIdsArray[i];
			int id = preyData["id"].AsInt;
			_preyData[id] = preyData;
		}

		//Get the number of worlds with levels
		int numWorlds = PondClass.WORLD_RADII.Length;

		//Setup an array to store the prey ids
		var preyIds = new List<int>();

		//Go through each of the worlds and collect all the prey ids
		for (int worldIndex = 0; worldIndex < numWorlds; worldIndex++)
		{
			// Converts the zero-based world index to the one-based level that GetGemDataPreys
			// checks.
			GetGemDataPreys (worldIndex + 1, ref preyIds);
		}
		// Each id must appear only once, because _preyPools.Add throws on a key that is already
		// present.
		lib.utils.Common.RemoveDuplicates (ref preyIds);

		//Now that we have a list of unique prey ids create the prey pool and all prey inside of it
		_preyPools = new Dictionary<int, Pool<PreyBaseClass>>();
		Pool<PreyBaseClass> pool;

		for (int i = preyIds.Count - 1; i >= 0; i--)
		{
			int preyId = preyIds[i];
			// instantiate prreys
			string name = _preyData [preyId]["name"];
			pool = new Pool<PreyBaseClass>();

			for (int j = 0; j < MAX_PREYS_PER_POOL; j++)
			{

				PreyBaseClass prey;
                // A name with no case leaves prey null. That id's pool is still registered below,
                // but it holds no instances.
                switch (name)
                {
                    case "Dart":
                        prey = PrefabInstantiator.Obj.MakePreyDart().GetComponent<PreyDartClass>();
                        break;
                    case "Dart2":
                        prey = PrefabInstantiator.Obj.MakePreyDart2().GetComponent<PreyDart2Class>();
                        break;
                    case "Dart3":
                        prey = PrefabInstantiator.Obj.MakePreyDart3().GetComponent<PreyDart3Class>();
                        break;
                    case "Jelly":
                        prey = PrefabInstantiator.Obj.MakePreyJelly().GetComponent<PreyJellyClass>();
                        break;
					case "Jelly2":
						prey = PrefabInstantiator.Obj.MakePreyJelly2().GetComponent<PreyJelly2Class>();
                        break;
                    case "Worm":
                        prey = PrefabInstantiator.Obj.MakePreyWorm().GetComponent<PreyWormClass>();
                        break;
					case "Worm2":
						prey = PrefabInstantiator.Obj.MakePreyWorm2().GetComponent<PreyWorm2Class>();
                        break;
					case "Worm3":
						prey = PrefabInstantiator.Obj.MakePreyWorm3().GetComponent<PreyWorm3Class>();
						break;
                    case "UpDownFish":
                        prey = PrefabInstantiator.Obj.MakePreyUpDownFish().GetComponent<PreyUpDownFishClass>();
                        break;
                    case "RedPuffer":
                        prey = PrefabInstantiator.Obj.MakePreyRedPuffer().GetComponent<PreyRedPufferClass>();
                        break;
                    case "Puffer":
                        prey = PrefabInstantiator.Obj.MakePreyPuffer().GetComponent<PreyPufferClass>();
                        break;
                    case "Tadpole":
                        prey = PrefabInstantiator.Obj.MakePreyTadpole().GetComponent<PreyTadpoleClass>();
                        break;
                    case "Sticky":
                        prey = PrefabInstantiator.Obj.MakePreySticky().GetComponent<PreyStickyClass>();
                        break;
                    case "Boatman":
                        prey = PrefabInstantiator.Obj.MakePreyBoatman().GetComponent<PreyBoatmanClass>();
                        break;
                    case "Teleport":
                        prey = PrefabInstantiator.Obj.MakePreyTeleport().GetComponent<PreyTeleportClass>();
                        break;
                    case "Shield":
                        prey = PrefabInstantiator.Obj.MakePreyShield().GetComponent<PreyShieldClass>();
                        break;
                    case "Leaf":
                        prey = PrefabInstantiator.Obj.MakePreyLeaf().GetComponent<PreyLeafClass>();
                        break;
                    case "Goldie":
                        prey = PrefabInstantiator.Obj.MakePreyGoldie().GetComponent<PreyGoldieClass>();
                        break;
                    case "Angel":
                        prey = PrefabInstantiator.Obj.MakePreyAngel().GetComponent<PreyAngelClass>();
                        break;
                    case "Froggy":
                        prey = PrefabInstantiator.Obj.MakePreyFroggy().GetComponent<PreyFroggyClass>();
                        break;
                    case "Snowflake":
                        prey = PrefabInstantiator.Obj.MakePreySnowflake().GetComponent<PreySnowflakeClass>();
                        break;
                    case "Halo":
                        prey = PrefabInstantiator.Obj.MakePreyHalo().GetComponent<PreyHaloClass>();
                        break;
					case "Scarab":
						prey = PrefabInstantiator.Obj.MakePreyScarab().GetComponent<PreyScarabClass>();
						break;
                   default:
                        prey = null;
                        break;
                }

				if (prey != null)
				{
					prey.Initialise (inPond, preyId, _preyData[preyId]);
					prey.gameObject.SetActive(false);
					pool.Add(prey, false);
				}
			}

			_preyPools.Add (preyId, pool);
		}
	}

	public void ScreenResized(float inWidth, float inHeight)
	{
		this._maxWidth = 2.6f * inWidth;
		this._maxHeight = 2.6f * inHeight;
	}

	//Get the prey from the gem data
	private static bool GetGemDataPreys (int inPortalLevel, ref List<int> inPreyTypes)
	{
		// After the error is reported, the lookup still goes ahead. A level with no key in the gem
		// data returns false and adds nothing.
		if (inPortalLevel <= 0 || inPortalLevel > PondClass.WORLD_RADII.Length)
		{
			GameClass.HandleError ("Out of bounds. (PortalLevel is 1-based.) PortalLevel=" + inPortalLevel);
		}

		var gemData = GameClass.Obj.GemsData;
		bool bIsKey = gemData.ContainsKey (inPortalLevel.ToString ());

		// create prey for this world
		if (bIsKey)
		{
			var thisLevelConfigs = gemData [inPortalLevel.ToString ()].AsArray;
			for (int i = 0; i < thisLevelConfigs.Count; i++)
			{
				var thisNode = thisLevelConfigs [i].AsObject;
				// Each config can carry a "first" and a "second" entry, and only entries typed
				// "prey" add their ids. Ids are appended as they are and can repeat, so callers
				// remove the duplicates.
				if (thisNode ["first"] != null && thisNode ["first"] ["type"].Value == "prey")
				{
					var thisArray = thisNode ["first"] ["id"].AsArray;
					for (int idIndex = 0; idIndex < thisArray.Count; idIndex++)
					{
						var thisID = thisArray [idIndex].AsInt;
						inPreyTypes.Add (thisID);
					}
				}
				if (thisNode ["second"] != null && thisNode ["second"] ["type"].Value == "prey")
				{
					var thisArray = thisNode ["second"] ["id"].AsArray;
					for (int idIndex = 0; idIndex < thisArray.Count; idIndex++)
					{
						var thisID = thisArray [idIndex].AsInt;
						inPreyTypes.Add (thisID);
					}
				}
			}
		}
		return bIsKey;
	}

	/// <summary>
	/// Refills the spawnable ids from the level's gem data. If the fish's genetics supply a gem
	/// progress object, its PreyIdList replaces the list completely.
	/// </summary>
	public void UpdateAvailablePrey(int inPortalLevel)
	{
		// clear last world's Gem prey selection
		_availablePreyIDs.Clear();

		if (GetGemDataPreys (inPortalLevel, ref _availablePreyIDs))
		{
			lib.utils.Common.RemoveDuplicates (ref _availablePreyIDs);
		}

		if (PondClass.Obj != null && PondClass.Obj.Fish != null && PondClass.Obj.Fish.Genetics != null)
		{
			var progress = PondClass.Obj.Fish.Genetics.Gems;

			if (progress != null)
			{
				_availablePreyIDs = progress.PreyIdList;
			}
		}
	}

	/// <summary>
	/// Spawns at most one prey per call, and only while the in-use count is below the cap for the
	/// current pond size. The id is picked uniformly from _availablePreyIDs.
	/// </summary>
	private void CreatePreys()
	{
		if (_inUsePreys.Count < MAX_PREYS_SIZE [PondClass.Obj.PondSizeIndex])
        {
            // fetch new prey
            int index = UnityEngine.Random.Range (0, this._availablePreyIDs.Count);
			int id = this._availablePreyIDs [index];

			if (PondClass.TEST_ENVIRONMENT)
				id = 10;  // Minnows

			PreyBaseClass prey;
			var pool = _preyPools [id];
			int threeDIndex;
			prey = pool.Get(out threeDIndex);
			// The pool can return null, for example once all its instances are in use, and then
			// nothing is spawned.
			if (prey != null)
			{
				// initialise
				prey.gameObject.SetActive (true);
				prey.AddToPond ();
				_inUsePreys.Add(prey);
				// Subscribing here lets a death return the prey to its pool through
				// PreyDiedHandler.
				prey.PreyDiedEvent += this.PreyDiedHandler;
				// Gives each id a z band nine units wide. For example, id 10 at pool index 5 gets
				// 10 * 9 + 9 * 5 / 15 = 93. Indices below MAX_PREYS_PER_POOL stay inside the id's
				// band.
				prey.z = id * 9 + (9 * threeDIndex / (float)MAX_PREYS_PER_POOL);
			} 
        }
	}

	public void NotifyFishGainLevel (int inNextLevel)
	{
	}

	public void UpdatePreyTick ()
	{
		// Does nothing until a manager has been constructed.
		if (!_finishLoad)
			return;

		// try to add preys waiting to be added into the pond
		for (int i = 0; i < _pendingPreys.Count; i++)
		{
			PreyBaseClass cPreyOrtho = _pendingPreys [i];
			if (cPreyOrtho.CanAddToPond)
			{
				cPreyOrtho.AddToPond ();
				_inUsePreys.Add (cPreyOrtho);
				_pendingPreys.RemoveAt (i);
				// Steps back after RemoveAt so the element that shifted into slot i is not
				// skipped.
				i--;
			}
		}

		// kill preys outside the pond
		bool bIsDead;
		// Walks backwards so the indices stay valid if a death removes the prey from the list
		// through PreyDiedHandler.
		for (int i = InUsePreys.Count - 1; i >= 0; i--)
		{
			PreyBaseClass prey = InUsePreys [i];
			bIsDead = prey.IsDead;
			if (!bIsDead)
			{
				this._vFromFishToPrey = prey.VectorFromFishToPrey (false);
				if (Mathf.Abs (_vFromFishToPrey.x) > _maxWidth || Mathf.Abs (_vFromFishToPrey.y) > _maxHeight)
					bIsDead = true;
			}
			if (bIsDead && prey != null)
				prey.Die ();
		}

		this.CreatePreys ();
	}

	public void FrameUpdate(float inElapsedSeconds, int inCurrentTick, PlayerFishClass inFish, List<PreyBaseClass> inEaten)
	{
		if (_inUsePreys == null)
			return;

		// inEaten has six slots, 0 to 5, and n counts the ones already filled. New eaten prey are
		// written at slot n, so filled slots are expected to sit at the front.
		int n = 0;
		for (int i = 5; i >= 0; --i)
		{
			if (inEaten [i] != null)
				n++;
		}

		PreyStickyClass.HasTriedFindingTargetThisFrame = false;     // This frame, no stickies have found available targets yet

		for (int i = _inUsePreys.Count - 1; i >= 0; i--)
		{
			PreyBaseClass prey = _inUsePreys [i];
			if (prey.IsDead)
				continue;
			this._vFromFishToPrey = prey.VectorFromFishToPrey (true);
			// A prey the fish can eat goes into the next free slot, at most six in total, and is
			// not updated this frame. If all slots are full, even edible prey fall through to the
			// normal update.
			if (inFish != null && inFish.CanEat (prey, this._vFromFishToPrey) && n < 6)
			{
				if (inEaten.IndexOf (prey) == -1)
					inEaten [n++] = prey;
			}
			else
			{
				//Test to see if the prey are near to where the fish is trying to swim, as then we want the fish to eat the fish 
				if (inFish != null && this._vFromFishToPrey.length <= inFish.Genetics.MouthSize)
				{
					PondClass.Obj.ResetFishDestinationIfOnPrey (prey);
				}
				
				prey.FrameUpdate (inElapsedSeconds, inCurrentTick);
			}
		}
	}

	/// <summary>
	/// Returns the live prey nearest to the tap among those inside a 30-unit box around it, or null
	/// if there are none. With a tap at (0,0), a prey at (20,20) with squared distance 800 beats
	/// one at (25,25) with 1250. A prey at (31,0) is rejected by the box test.
	/// </summary>
	public PreyBaseClass IsTapOnPrey(Point inTapLocation)
	{
		if (_inUsePreys == null)
			return null;

		PreyBaseClass foundPrey = null;
		float shortestDistanceSq = float.MaxValue;

		for (int i = 0, length = _inUsePreys.Count; i < length; i++)
		{
			PreyBaseClass prey = _inUsePreys [i];
			if (prey == null || prey.IsDead)
				continue;
			float squareSize = 30;
			float distanceX = prey.x - inTapLocation.x;
			float distanceY = prey.y - inTapLocation.y;
			if (distanceX > -squareSize && distanceX < squareSize && distanceY > -squareSize && distanceY < squareSize)
			{
				float distanceSq = distanceX * distanceX + distanceY * distanceY;
				if (distanceSq < shortestDistanceSq)
				{
					shortestDistanceSq = distanceSq;
					foundPrey = prey;
				}
			}
		}
		return foundPrey;
	}

	public List<PreyBaseClass> InUsePreys
	{
		get
		{ 
			return _inUsePreys;
		}
	}

	public int PreyXpFromType (int inPreyType)
	{
		// inPreyType indexes the cached array directly, so an id larger than the largest cached id
		// throws.
		JSONNode pd = _preyData[inPreyType];
		int xpValue = pd["xp"].AsInt;
		return xpValue;
	}

	public int PreyEnergyFromType (int inPreyType)
	{
		JSONNode pd = _preyData[inPreyType];
		int energyValue = pd["energy"].AsInt;
		return energyValue;
	}

	/// <summary>
	/// Kills every prey in play, in reverse order, and then drops the list. FrameUpdate and
	/// IsTapOnPrey return early once the list is null.
	/// </summary>
	public void dispose()
	{
		// set references to null
		this._pond = null;
		for(int i =_inUsePreys.Count - 1; i >= 0; i--)
		{
			this.InUsePreys[i].Die();
		}
		this._inUsePreys = null;
	}

	/// <summary>
	/// Undoes the subscription made in CreatePreys, takes the prey out of play and returns it to
	/// the pool looked up by prey.Type.
	/// </summary>
	private void PreyDiedHandler (object sender, System.EventArgs e)
	{
		// unsubscribe
		var prey = (sender as PreyBaseClass);
		if (prey != null)
		{
			prey.PreyDiedEvent -= this.PreyDiedHandler;
			_inUsePreys.Remove(prey);
			_preyPools [prey.Type].Release (prey);
		}
	}

	/// <summary>
	/// Searches the raw pond data on every call and returns an empty string when no entry has the
	/// id.
	/// </summary>
	public static string PreyNameFromPreyID (int inPreyID)
	{
		var preyIds = GameClass.Obj.PondData ["prey"];
		for (int i = 0; i < preyIds.Count; i++)
		{
			var prey = preyIds [i];
			if (prey ["id"].AsInt == inPreyID)
			{
				return prey["name"];
			}
		}
		return string.Empty;
	}

	private static bool _finishLoad = false;
	private List<int> _availablePreyIDs = new List<int>();
}
