// Stand-in for the game's PHP server: the one player's state it keeps, and how the scripts read and change it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class GameServerPlayer
	{
		private const string NEW_ATTRIBUTE = "1^10^1";
		private const string NEW_GEMS = "1-0^0-0^0-0^0-0";
		private const int DAY_SECONDS = 86400;
		private const int ADULT_LEVEL = 4;	// the game's: a koi of level 4 is an adult and may breed
		private const int MAX_EGGS = 8;
		private const string EGG_SLOTS_FULL = "EggSlotsFull";

		private readonly JsonNode _pondData;
		private readonly JsonNode _itemData;
		private readonly JsonNode _gemsData;
		private readonly JsonNode _servicesData;
		private readonly Random _random = new Random();
		private HashSet<string> _sessionsDone;
		private Dictionary<int, string> _partners;	// by the koi's fid: the partner offered to it
		private int _nextFid;
		private int _nextEgid;
		private int _rewardedAdDay;	// the UTC day of the videos counted
		private int _loginDays;
		private int _lastLoginDay;

		public bool IsNew;
		public int Created, Flags, DragonPoints, Pearls, Essence, Awakens, Ascends, RewardedAdViews, FishSlots, CurrentFishId, BoostAgility, BoostSpeed, ZenPondVersion;
		public string Uid, FacebookUid, Achievements, ZenPondData, SupportEmail;
		public string GooglePlayUid;
		public int LastLogin;	// when the game last started with the player's data
		public SortedDictionary<int, string> Fish;
		public SortedDictionary<int, JsonObject> Eggs;
		public SortedDictionary<int, uint> Collection, Dragons;	// by pattern: a bit for each base and spot colour (4 x 8) of the koi had, and ascended
		public Dictionary<int, string> FishNames;
		public List<string> Inbox;
		public SortedDictionary<int, int> DecorationsOwned;
		public Dictionary<string, string> Friends;
		public JsonArray SupportMessages;

		public GameServerPlayer(JsonNode inPondData, JsonNode inItemData, JsonNode inGemsData, JsonNode inServicesData)
		{
			_pondData = inPondData;
			_itemData = inItemData;
			_gemsData = inGemsData;
			_servicesData = inServicesData;
			Reset();
		}

		public static int Now
		{
			get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		}

		public void Reset()
		{
			IsNew = true;
			Created = Now;
			Uid = "1";
			Flags = 3;
			DragonPoints = Essence = Awakens = Ascends = RewardedAdViews = BoostAgility = BoostSpeed = ZenPondVersion = 0;
			Pearls = 20;
			FishSlots = 3;
			FacebookUid = Achievements = ZenPondData = SupportEmail = string.Empty;
			GooglePlayUid = string.Empty;
			Fish = new SortedDictionary<int, string>();
			Eggs = new SortedDictionary<int, JsonObject>();
			_partners = new Dictionary<int, string>();
			Collection = new SortedDictionary<int, uint>();
			Dragons = new SortedDictionary<int, uint>();
			_nextEgid = 1;
			FishNames = new Dictionary<int, string>();
			Inbox = new List<string> { "__pearls_10_" + Created };	// from the game: no sender
			DecorationsOwned = new SortedDictionary<int, int>();
			Friends = new Dictionary<string, string>();
			SupportMessages = new JsonArray();
			_sessionsDone = new HashSet<string>();
			_nextFid = 1;
			_loginDays = 0;
			_lastLoginDay = -1;
			CurrentFishId = NewFish(0, 0, 0);
		}

		public void AddStartData(List<KeyValuePair<string, string>> inReply, bool inMayBeNew)
		{
			inReply[0] = GameServerStandIn.Pair("result", IsNew && inMayBeNew ? "ok_newUser" : "ok");
			IsNew = false;
			LastLogin = Now;
			string login = Login();
			Add(inReply, "t", Now, "flags", Flags, "dp", DragonPoints, "pc", Pearls, "ec", Essence, "aw", Awakens, "asc", Ascends,
				"travc", TodaysRewardedAdViews, "fishSlots", FishSlots, "currentFishID", CurrentFishId, "created", Created,
				"boostA", BoostAgility, "boostS", BoostSpeed, "lastAskPlayerRateUsTime", 0, "zenPondVersion", ZenPondVersion);
			inReply.Add(GameServerStandIn.Pair("fishList", new JsonArray(Fish.Values.Select(FishJson).ToArray()).ToJsonString()));
			inReply.Add(GameServerStandIn.Pair("eggs", "[" + string.Join(",", Eggs.Values.Select(e => e.ToJsonString())) + "]"));
			inReply.Add(GameServerStandIn.Pair("collection", CollectionJson(Collection)));
			inReply.Add(GameServerStandIn.Pair("dragons", CollectionJson(Dragons)));
			inReply.Add(GameServerStandIn.Pair("inboxData", string.Join("|", Inbox)));
			inReply.Add(GameServerStandIn.Pair("FacebookUid", FacebookUid));
			inReply.Add(GameServerStandIn.Pair("GooglePlayUid", GooglePlayUid));
			inReply.Add(GameServerStandIn.Pair("friendsProfiles", new JsonArray(Friends.Select(p => (JsonNode)new JsonObject { ["PlatformId"] = p.Key, ["Uid"] = p.Value }).ToArray()).ToJsonString()));
			inReply.Add(GameServerStandIn.Pair("achievements", Achievements));
			inReply.Add(GameServerStandIn.Pair("login", login));
			inReply.Add(GameServerStandIn.Pair("decoOwned", string.Join("|", DecorationsOwned.Select(p => p.Key + "*" + p.Value))));
			inReply.Add(GameServerStandIn.Pair("zenPondData", ZenPondData));
		}

		// The day's login reward is given once, on the first start of each day (UTC).
		private string Login()
		{
			JsonArray rewards = _pondData["dailyLogin"].AsArray();
			int today = Now / DAY_SECONDS;
			bool isNewDay = today != _lastLoginDay;
			if (isNewDay)
			{
				_lastLoginDay = today;
				++_loginDays;
			}
			int index = (_loginDays - 1) % rewards.Count;
			if (isNewDay)
			{
				string prize = (string)rewards[index]["prize"];
				int count = (int)rewards[index]["count"];
				Pearls += prize == "pearls" ? count : 0;
				BoostSpeed += prize == "boost_speed" || prize == "boost_speed_and_agility" ? count : 0;
				BoostAgility += prize == "boost_agility" || prize == "boost_speed_and_agility" ? count : 0;
			}
			int week = rewards.Count > 1 ? 1 : 0;
			return (isNewDay ? "1" : "0") + "^1^" + _loginDays + "^" + index + "^" + (index + 1) % rewards.Count + "^" + week + "^"
				+ (_loginDays % 7) + "^7^" + (rewards.Count - 1) + "^" + (_loginDays % 30) + "^30";
		}

		public void ApplySessions(string inSessions, List<KeyValuePair<string, string>> inReply)
		{
			List<string> ids = new List<string>();
			string[] koi = null;
			bool mayMate = true;
			foreach (JsonNode item in JsonNode.Parse(inSessions).AsArray())
			{
				JsonNode session = item["class PondSessionClass"];
				string id = session["clientStart"] + "^" + session["start"];
				ids.Add(id);
				if (_sessionsDone.Add(item.ToJsonString()))	// a session sent again counts once; another that started in the same millisecond is its own
				{
					int xp = session["food"].AsArray().Sum(f => (int)f["Count"] * PreyXp((int)f["Type"]));
					string fish = (string)session["fish"];
					KeepFish(fish, xp);
					foreach (JsonNode action in session["actions"].AsArray())
					{
						ApplyAction((string)action, fish, inReply);
					}
					if (fish.Split('~').Length == 14)
					{
						koi = fish.Split('~');
						int startXp = int.Parse(koi[8]);
						koi[8] = (startXp + xp).ToString();
						mayMate = session["actions"].AsArray().Count == 0 && !PassesMidLevel(startXp, startXp + xp);
					}
				}
			}
			if (koi != null)	// the koi of the latest session
			{
				Breed(koi, mayMate, inReply);
				Achieve(int.Parse(koi[8]), inReply);
			}
			Add(inReply, "t", Now, "flags", Flags);
			inReply.Add(GameServerStandIn.Pair("sessions", string.Join("~", ids)));
			inReply.Add(GameServerStandIn.Pair("inboxData", string.Join("|", Inbox)));
		}

		private int PreyXp(int inType)
		{
			JsonNode prey = _pondData["prey"].AsArray().FirstOrDefault(p => (int)p["id"] == inType);
			return prey == null ? 0 : (int)prey["xp"];
		}

		// The fish as it was at the session's start, with the experience of what it ate in the session.
		private void KeepFish(string inFish, int inXp)
		{
			string[] parts = (inFish ?? string.Empty).Split('~');
			int fid;
			if (parts.Length == 14 && int.TryParse(parts[0], out fid) && Fish.ContainsKey(fid))
			{
				parts[8] = (int.Parse(parts[8]) + inXp).ToString();
				parts[11] = Now.ToString();
				Fish[fid] = string.Join("~", parts);
				CurrentFishId = fid;
			}
		}

		private void ApplyAction(string inAction, string inFish, List<KeyValuePair<string, string>> inReply)
		{
			string[] parts = inAction.Split('|');
			string rest = inAction.Substring(parts[0].Length).TrimStart('|');
			switch (parts[0])
			{
			case "SET_USER_FLAGS": Flags = int.Parse(parts[1]); break;
			case "SET_FACEBOOK_ID": FacebookUid = parts[1]; break;
			case "SET_GPG_ID": GooglePlayUid = parts[1]; break;
			case "CHANGE_NAME": FishNames[int.Parse(parts[1])] = parts[2]; break;
			case "CLAIM_ESSENCE": Essence += int.Parse(parts[1]); Awakens -= Awakens > 0 ? 1 : 0; break;	// the dragon's awakening that gathered them took an orb
			case "CLAIM_FIRST_DECORATION": Own((int)_itemData["FirstFreeDecorationId"]); break;
			case "CLAIM_INCENTIVISED_REWARD": ClaimIncentive(parts[1]); break;
			case "NUKE_INBOX_ITEM": Inbox.Remove(rest); break;
			case "NUKE_FISH": Fish.Remove(int.Parse(parts[1])); break;
			case "CLAIM_INBOX_ITEM": ClaimInboxItem(rest, inReply); break;
			case "BUY": Buy(parts, inReply); break;
			case "SPURN": _partners.Remove(int.Parse(parts[1])); break;
			case "HATCH": Hatch(int.Parse(parts[1]), inReply); break;
			case "NUKE_EGG": Eggs.Remove(int.Parse(parts[1])); break;
			case "USE_BOOST": BoostSpeed -= parts[1] == "SPEED" ? 1 : 0; BoostAgility -= parts[1] == "AGILITY" ? 1 : 0; break;
			case "OPEN_PORTAL": OpenPortal(inFish.Split('~'), inReply); break;
			}
		}

		private void ClaimInboxItem(string inItem, List<KeyValuePair<string, string>> inReply)
		{
			string[] parts = inItem.Split('_');
			string claimed = "failed";
			if (parts.Length == 5 && Inbox.Remove(inItem))
			{
				if (parts[2] == "fish")
				{
					int fid = _nextFid++;
					Fish[fid] = fid + "~" + parts[3] + "~0";
					Collect(Collection, "pattern", Fish[fid]);
					claimed = "fish|SLOTS|" + Fish[fid];
				}
				else
				{
					Pearls += parts[2] == "pearls" ? int.Parse(parts[3]) : 0;
					Essence += parts[2] == "essence" ? int.Parse(parts[3]) : 0;
					claimed = parts[2] + "|" + parts[3];
				}
			}
			inReply.Add(GameServerStandIn.Pair("CLAIM_INBOX_ITEM", claimed));
		}

		// BUY|id[|data]: the price is taken as the client took it; a koi bought is made here and sent back.
		private void Buy(string[] inParts, List<KeyValuePair<string, string>> inReply)
		{
			string id = inParts[1];
			JsonNode item = _itemData["items"].AsArray().FirstOrDefault(i => (string)i["id"] == id);
			int fid = -1;
			switch (id)
			{
			case "SLT":
				string[] prices = ((string)item["price"]).Split(',');
				Pearls -= int.Parse(prices[Math.Min(FishSlots, prices.Length - 1)]);
				++FishSlots;
				break;
			case "HCH":
				Pearls -= int.Parse(inParts[3]);
				Hatch(int.Parse(inParts[2]), inReply);
				break;
			case "DCO":
				Essence -= int.Parse(inParts[3]);
				Own(int.Parse(inParts[2]));
				break;
			case "CLC":
			case "CLR":
				Pearls -= (int)item["price"];
				fid = NewFish(int.Parse(inParts[2]), int.Parse(inParts[3]), int.Parse(inParts[4]));
				break;
			case "NKO":
			case "NRK":
			case "CKO":
			case "CRK":
				Pearls -= (int)item["price"];
				bool rare = id == "NRK" || id == "CRK";
				fid = NewFish(int.Parse(inParts[2]), _random.Next(4), rare ? 4 + _random.Next(4) : _random.Next(4));
				break;
			default:
				if (item != null)
				{
					Pearls -= (int)item["price"];
					BoostAgility += (string)item["category"] == "a_boost" ? 1 : 0;
					BoostSpeed += (string)item["category"] == "s_boost" ? 1 : 0;
				}
				break;
			}
			if (fid >= 0)
			{
				inReply.Add(GameServerStandIn.Pair("BOUGHT_FISH", "SLOTS|" + Fish[fid]));
			}
		}

		private int NewFish(int inPattern, int inBase, int inSpot)
		{
			int fid = _nextFid++;
			Fish[fid] = FishString(fid, inPattern, inBase, inSpot, 0);
			Collect(Collection, "pattern", Fish[fid]);
			return fid;
		}

		private static string FishString(int inFid, int inPattern, int inBase, int inSpot, int inXp)
		{
			return inFid + "~" + inPattern + "~" + inBase + "~" + inSpot + "~" + NEW_ATTRIBUTE + "~" + NEW_ATTRIBUTE + "~0^0^0~" + NEW_ATTRIBUTE
				+ "~" + inXp + "~100~0~" + Now + "~" + NEW_GEMS + "~0";
		}

		// The game's level rule (GeneticsClass.LevelFromXp).
		private static int LevelFromXp(int inXp)
		{
			return (int)Math.Floor(Math.Pow((inXp + 4.2) / 4.0, 1.0 / 3.4));
		}

		private static int MinXpFromLevel(int inLevel)
		{
			return (int)(4.0 * Math.Pow(inLevel, 3.4) - 4.2);
		}

		// An adult koi passing halfway to its next level sends a tick of its own (PondClass.MidLevelGainedEventHandler).
		private static bool PassesMidLevel(int inFromXp, int inToXp)
		{
			int level = LevelFromXp(inToXp);
			double halfway = (MinXpFromLevel(level) + MinXpFromLevel(level + 1)) * 0.5;
			return level >= ADULT_LEVEL && inFromXp < halfway && inToXp >= halfway;
		}

		// An adult koi with no partner offered is offered one (patterned and coloured from the pond data), or told the eggs
		// are full. The partner woos the koi until they mate (the game then sends a tick of its own) or it is spurned (the
		// game sends SPURN): the next tick of the koi that is neither for an action nor the koi's mid-level tick lays
		// their egg.
		private void Breed(string[] inKoi, bool inMayMate, List<KeyValuePair<string, string>> inReply)
		{
			int fid = int.Parse(inKoi[0]);
			int xp = int.Parse(inKoi[8]);
			string partner;
			if (_partners.TryGetValue(fid, out partner))
			{
				if (partner != EGG_SLOTS_FULL && inMayMate)
				{
					Mate(fid, string.Join("~", inKoi), partner, inReply);
				}
			}
			else if (LevelFromXp(xp) >= ADULT_LEVEL)
			{
				_partners[fid] = Eggs.Count >= MAX_EGGS ? EGG_SLOTS_FULL : FishString(0, _random.Next((int)_pondData["numberOfSkinPatterns"]),
					_random.Next(_pondData["baseColourNames"].AsArray().Count), _random.Next(_pondData["spotColourNames"].AsArray().Count), xp);
				inReply.Add(GameServerStandIn.Pair("partner", _partners[fid] + "|" + fid));
			}
		}

		private void Mate(int inFid, string inKoi, string inPartner, List<KeyValuePair<string, string>> inReply)
		{
			int egid = _nextEgid++;
			Eggs[egid] = new JsonObject { ["egid"] = egid, ["triggerFishData"] = inKoi, ["partnerData"] = inPartner, ["created"] = Now };
			_partners.Remove(inFid);
			inReply.Add(GameServerStandIn.Pair("MATE", "1|" + inFid + "|" + egid + "|" + inKoi + "|" + inPartner));
		}

		// The hatchling takes its pattern, base and spot colour each from one parent or the other; it is kept as a new koi.
		private void Hatch(int inEgid, List<KeyValuePair<string, string>> inReply)
		{
			JsonObject egg;
			if (Eggs.Remove(inEgid, out egg))
			{
				string[][] parents = { ((string)egg["triggerFishData"]).Split('~'), ((string)egg["partnerData"]).Split('~') };
				int fid = NewFish(int.Parse(parents[_random.Next(2)][1]), int.Parse(parents[_random.Next(2)][2]), int.Parse(parents[_random.Next(2)][3]));
				inReply.Add(GameServerStandIn.Pair("EGG", inEgid + "|" + Fish[fid]));
			}
		}

		// The koi goes on to its next portal level; past its last portal (the first koi's second, the others' one of each
		// level of the gems data) it ascends.
		private void OpenPortal(string[] inKoi, List<KeyValuePair<string, string>> inReply)
		{
			int fid = int.Parse(inKoi[0]);
			int level = int.Parse(inKoi[12].Split('-')[0]);
			if (level >= (fid == 1 ? 2 : _gemsData.AsObject().Count))
			{
				Fish.Remove(fid);
				CurrentFishId = CurrentFishId == fid ? Fish.Keys.FirstOrDefault() : CurrentFishId;
				++Ascends;
				GiveRewards("ascension");
				Collect(Dragons, "dragon", string.Join("~", inKoi));
				return;
			}
			string gems = (level + 1) + "-0";
			if (Fish.ContainsKey(fid))
			{
				string[] kept = Fish[fid].Split('~');
				kept[12] = gems;
				Fish[fid] = string.Join("~", kept);
			}
			inReply.Add(GameServerStandIn.Pair("GEMS", fid + "|" + gems));
		}

		private void GiveRewards(string inName)
		{
			JsonNode reward = _pondData["rewards"][inName];
			Pearls += (int?)reward["pearls"] ?? 0;
			DragonPoints += (int?)reward["d_points"] ?? 0;
			Awakens += (int?)reward["awakens"] ?? 0;
		}

		// Each achievement the koi now meets (the experience its entry names) is unlocked, with its reward; the answer
		// names those newly unlocked.
		private void Achieve(int inXp, List<KeyValuePair<string, string>> inReply)
		{
			JsonArray entries = _servicesData["achievements"].AsArray();
			char[] unlocked = Achievements.PadRight(entries.Count, '0').ToCharArray();
			char[] newly = new string('0', entries.Count).ToCharArray();
			for (int i = 0; i < entries.Count; i++)
			{
				if (unlocked[i] != '1' && inXp >= (int)entries[i]["xp"])
				{
					unlocked[i] = newly[i] = '1';
					GiveRewards((string)entries[i]["rewards"]);
				}
			}
			if (newly.Contains('1'))
			{
				Achievements = new string(unlocked);
				inReply.Add(GameServerStandIn.Pair("achievements", new string(newly)));
			}
		}

		private void Own(int inDecoration)
		{
			int count;
			DecorationsOwned.TryGetValue(inDecoration, out count);
			DecorationsOwned[inDecoration] = count + 1;
		}

		// The koi's pattern and colours join the collection; the koi completing its pattern's common (spots 0-3) or rare
		// (spots 4-7) colours gives that collection's reward, by the pattern's entry or the kind's default, as the game does.
		private void Collect(SortedDictionary<int, uint> inCollection, string inKind, string inKoi)
		{
			string[] p = inKoi.Split('~');
			int pattern = int.Parse(p[1]), spot = int.Parse(p[3]);
			uint mask, complete = spot >= 4 ? 0xf0f0f0f0 : 0x0f0f0f0f;
			inCollection.TryGetValue(pattern, out mask);
			inCollection[pattern] = mask | 1u << (int.Parse(p[2]) * 8 + spot);
			if ((mask & complete) != complete && (inCollection[pattern] & complete) == complete)
			{
				string name = inKind + (spot >= 4 ? "Rare" : "Common");
				GiveRewards(_pondData["rewards"][name + pattern.ToString("00")] != null ? name + pattern.ToString("00") : name + "Default");
			}
		}

		// Each pattern's colours found: "pattern~hex mask".
		private static string CollectionJson(SortedDictionary<int, uint> inCollection)
		{
			return new JsonArray(inCollection.Select(m => (JsonNode)(m.Key + "~" + m.Value.ToString("x"))).ToArray()).ToJsonString();
		}

		// The videos watched today (a UTC day): the game allows a number a day.
		private int TodaysRewardedAdViews
		{
			get { return Now / DAY_SECONDS == _rewardedAdDay ? RewardedAdViews : 0; }
		}

		// A watched video's reward: the pearls of the pearls list's entry of that incentive.
		private void ClaimIncentive(string inIncentiveId)
		{
			JsonNode entry = _itemData["pearls"].AsArray().SelectMany(p => p.AsArray()).FirstOrDefault(e => (string)e["incentiveId"] == inIncentiveId);
			Pearls += entry == null ? 0 : (int)entry["quantity"];
			RewardedAdViews = TodaysRewardedAdViews + 1;
			_rewardedAdDay = Now / DAY_SECONDS;
		}

		private JsonNode FishJson(string inFish)
		{
			string[] p = inFish.Split('~');
			string name;
			FishNames.TryGetValue(int.Parse(p[0]), out name);
			return new JsonObject
			{
				["fid"] = int.Parse(p[0]), ["skin"] = int.Parse(p[1]), ["colour"] = int.Parse(p[2]), ["spot"] = int.Parse(p[3]),
				["maxVelocity"] = p[4], ["agilityBonus"] = p[5], ["boosts"] = p[6], ["intelligence"] = p[7], ["xp"] = int.Parse(p[8]),
				["giftCount"] = int.Parse(p[10]), ["lastUpdate"] = int.Parse(p[11]), ["gems"] = p[12], ["ascended"] = int.Parse(p[13]),
				["alt_name"] = name ?? string.Empty
			};
		}

		public bool GiveFishToFriend(string inFriendFbid, string inFid)
		{
			int fid = int.Parse(inFid);
			if (!Friends.ContainsKey(inFriendFbid) || !Fish.Remove(fid))
			{
				return false;
			}
			CurrentFishId = CurrentFishId == fid ? Fish.Keys.FirstOrDefault() : CurrentFishId;
			return true;
		}

		// Friends are the social ids the player added; each is given a server uid of its own.
		public void UpdateFriends(string inAction, string inUid, string inFbid, List<KeyValuePair<string, string>> inReply)
		{
			if (inAction == "add")
			{
				Friends[inFbid] = "f" + inFbid;
				inReply.Add(GameServerStandIn.Pair("friends_uid", Friends[inFbid]));
				inReply.Add(GameServerStandIn.Pair("friends_fbid", inFbid));
			}
			else
			{
				foreach (string fbid in Friends.Where(p => p.Value == inUid).Select(p => p.Key).ToList())
				{
					Friends.Remove(fbid);
				}
			}
		}

		// The games linked to the social ids kept for the player (its own, once it sent one): "uid^dragon points^pearls^seconds
		// since the game last started with it", joined by "~".
		public string GamesMatchingSocialIds()
		{
			return FacebookUid == string.Empty && GooglePlayUid == string.Empty ? string.Empty : Uid + "^" + DragonPoints + "^" + Pearls + "^" + (Now - LastLogin);
		}

		public string FriendsJson()
		{
			return new JsonArray(Friends.Select(p => (JsonNode)new JsonObject { ["uid"] = p.Value, ["fbid"] = p.Key, ["score"] = 0 }).ToArray()).ToJsonString();
		}

		// A friend's pond holds no decorations or koi yet; the player's own uid gives the player's pond.
		public void AddFriendsPond(string inUid, List<KeyValuePair<string, string>> inReply)
		{
			bool isOwn = inUid == Uid;
			if (!isOwn && !Friends.ContainsValue(inUid))
			{
				inReply[0] = GameServerStandIn.Pair("result", "ok_fail_friendNotFound");
				return;
			}
			inReply.Add(GameServerStandIn.Pair("friendUid", inUid));
			inReply.Add(GameServerStandIn.Pair("zenPondVersion", (isOwn ? ZenPondVersion : 0).ToString()));
			inReply.Add(GameServerStandIn.Pair("zenPondData", isOwn ? ZenPondData : string.Empty));
			inReply.Add(GameServerStandIn.Pair("fishData", string.Join("|", new[] { "1" }.Concat(isOwn ? Fish.Values : Enumerable.Empty<string>()))));
		}

		public void AddSupportMessage(string inEmail, string inText)
		{
			SupportEmail = inEmail;
			SupportMessages.Add(new JsonObject { ["admin"] = 0, ["text"] = inText, ["created"] = Now });
		}

		private static void Add(List<KeyValuePair<string, string>> inReply, params object[] inPairs)
		{
			for (int i = 0; i < inPairs.Length; i += 2)
			{
				inReply.Add(GameServerStandIn.Pair((string)inPairs[i], inPairs[i + 1].ToString()));
			}
		}
	}
}
