using System;
using System.Collections.Generic;
using SimpleJSON;

// A koi's way to its next portal: the crafting rows of its portal level (from the gems data) and what it has
// gathered for each. A row takes prey (eaten) or gems (crafted by earlier rows) and, once full, crafts its
// result: a gem for a later row, or the portal. Kept in the fish string as
// "level-opened^first-second-crafted-firstIdIndex-secondIdIndex^..." (one part per row).
public class GemProgressDataClass
{
	public event EventHandler PREY_EATEN;

	private const int FIRST = 0;
	private const int SECOND = 1;
	private const int CRAFTED = 2;
	private const int FIRST_ID_INDEX = 3;

	private int _portalLevel = 1;
	private bool _portalOpened;
	private List<int[]> _progress = new List<int[]>();
	private GemLevelDataClass _level;

	public GemProgressDataClass(string inData)
	{
		if (!string.IsNullOrEmpty(inData))
		{
			InitialiseFromData(inData);
		}
	}

	public void InitialiseFromLevel(int inLevel)
	{
		_portalLevel = inLevel;
		_portalOpened = false;
		_progress.Clear();
		_level = null;
	}

	public void InitialiseFromData(string inData)
	{
		string[] parts = inData.Split('^');
		string[] head = parts[0].Split('-');
		_portalLevel = int.Parse(head[0]);
		_portalOpened = head.Length > 1 && head[1] != "0";
		_progress.Clear();
		for (int i = 1; i < parts.Length; i++)
		{
			string[] values = parts[i].Split('-');
			int[] row = new int[5];
			for (int j = 0; j < values.Length && j < row.Length; j++)
			{
				row[j] = int.Parse(values[j]);
			}
			_progress.Add(row);
		}
		_level = null;
	}

	public override string ToString()
	{
		string result = _portalLevel + "-" + (_portalOpened ? "1" : "0");
		foreach (int[] row in _progress)
		{
			result += "^" + string.Join("-", row);
		}
		return result;
	}

	// Reads the rows of the portal level from the gems data; a row seen for the first time picks which of its
	// possible prey (or gems) this koi must gather.
	public void LoadData()
	{
		_level = new GemLevelDataClass(_portalLevel);
		JSONNode data = GameClass.Obj == null ? null : GameClass.Obj.GemsData;
		string key = _portalLevel.ToString();
		if (data == null || !data.ContainsKey(key))
		{
			return;
		}
		JSONArray rows = data[key].AsArray;
		for (int i = 0; i < rows.Count; i++)
		{
			JSONNode node = rows[i];
			bool isNew = _progress.Count <= i;
			if (isNew)
			{
				_progress.Add(new int[5]);
			}
			GemLevelRowDataClass row = new GemLevelRowDataClass();
			row.rowIndex = i;
			row.first = MakeItem(node, "first", i, FIRST, isNew);
			row.second = MakeItem(node, "second", i, SECOND, isNew);
			row.result = new GemLevelRowResultDataClass();
			row.result.type = MakeItemType(node["result"]["type"].Value);
			row.result.id = node["result"]["id"].AsInt;
			_level.rows.Add(row);
		}
	}

	private GemLevelRowItemDataClass MakeItem(JSONNode inRow, string inKey, int inRowIndex, int inSlot, bool inIsNew)
	{
		if (!inRow.ContainsKey(inKey))
		{
			return null;
		}
		JSONNode node = inRow[inKey];
		GemLevelRowItemDataClass item = new GemLevelRowItemDataClass();
		item.SetGemType(node["type"].Value);
		item.count = node["count"].AsInt;
		JSONArray ids = node["id"].AsArray;
		item.ids = new int[ids != null && ids.Count > 0 ? ids.Count : 1];
		for (int i = 0; i < item.ids.Length; i++)
		{
			item.ids[i] = ids != null && ids.Count > 0 ? ids[i].AsInt : node["id"].AsInt;
		}
		int[] progress = _progress[inRowIndex];
		if (inIsNew)
		{
			progress[FIRST_ID_INDEX + inSlot] = UnityEngine.Random.Range(0, item.ids.Length);
		}
		item.progressIdIndex = Math.Min(progress[FIRST_ID_INDEX + inSlot], item.ids.Length - 1);
		item.id = item.ids[item.progressIdIndex];
		return item;
	}

	private static GemItemType MakeItemType(string inType)
	{
		GemLevelRowItemDataClass item = new GemLevelRowItemDataClass();
		item.SetGemType(inType);
		return item.type;
	}

	private List<GemLevelRowDataClass> Rows
	{
		get
		{
			if (_level == null || _level.Level != _portalLevel || _level.rows.Count == 0)
			{
				LoadData();
			}
			return _level.rows;
		}
	}

	private GemLevelRowItemDataClass Item(int inRow, bool inFirst)
	{
		return inFirst ? Rows[inRow].first : Rows[inRow].second;
	}

	public int length
	{
		get { return Rows.Count; }
	}

	public int PortalLevel
	{
		get { return _portalLevel; }
	}

	public bool PortalOpened
	{
		get { return _portalOpened; }
	}

	public bool PortalCrafted
	{
		get
		{
			for (int i = 0; i < length; i++)
			{
				if (Rows[i].result.type == GemItemType.portal && IsRowCompleted(i))
				{
					return true;
				}
			}
			return false;
		}
	}

	// The prey this koi is after at its portal level.
	public List<int> PreyIdList
	{
		get
		{
			List<int> result = new List<int>();
			for (int i = 0; i < length; i++)
			{
				foreach (GemLevelRowItemDataClass item in new GemLevelRowItemDataClass[] { Rows[i].first, Rows[i].second })
				{
					if (item != null && item.type == GemItemType.prey && !result.Contains(item.id))
					{
						result.Add(item.id);
					}
				}
			}
			return result;
		}
	}

	public bool RowHasSecond(int inRow)
	{
		return Rows[inRow].second != null;
	}

	public GemItemType ItemTypeForRow(int inRow, bool inFirst)
	{
		GemLevelRowItemDataClass item = Item(inRow, inFirst);
		return item == null ? GemItemType.prey : item.type;
	}

	public int ItemIDForRow(int inRow, bool inFirst)
	{
		GemLevelRowItemDataClass item = Item(inRow, inFirst);
		return item == null ? 0 : item.id;
	}

	public int ItemCountForRow(int inRow, bool inFirst)
	{
		GemLevelRowItemDataClass item = Item(inRow, inFirst);
		return item == null ? 0 : item.count;
	}

	public int ItemCollectedForRow(int inRow, bool inFirst)
	{
		return Rows.Count > inRow ? _progress[inRow][inFirst ? FIRST : SECOND] : 0;
	}

	public GemLevelRowResultDataClass ResultDataForRow(int inRow)
	{
		return Rows[inRow].result;
	}

	public bool IsRowCompleted(int inRow)
	{
		return Rows.Count > inRow && _progress[inRow][CRAFTED] != 0;
	}

	public bool CanCraftRow(int inRow)
	{
		if (inRow < 0 || inRow >= length || IsRowCompleted(inRow))
		{
			return false;
		}
		return ItemCollectedForRow(inRow, true) >= ItemCountForRow(inRow, true) && (!RowHasSecond(inRow) || ItemCollectedForRow(inRow, false) >= ItemCountForRow(inRow, false));
	}

	// Crafts the row's result: a gem goes to the row that takes it; the portal row makes the portal crafted.
	public void CraftGem(int inRow)
	{
		if (!CanCraftRow(inRow))
		{
			return;
		}
		_progress[inRow][CRAFTED] = 1;
		int slot;
		int target;
		FindCraftedGemTargetPoint(inRow, out slot, out target);
		if (target >= 0)
		{
			_progress[target][slot]++;
		}
	}

	// Where the gem crafted by inRow goes: slot 0 (first) or 1 (second) of row target; -1 when it goes nowhere.
	public void FindCraftedGemTargetPoint(int inRow, out int outSlot, out int outTargetRow)
	{
		outSlot = -1;
		outTargetRow = -1;
		GemLevelRowResultDataClass result = Rows[inRow].result;
		if (result.type != GemItemType.gem)
		{
			return;
		}
		// a row that still wants the gem first, else (after crafting has filled it) the row that took it
		for (int pass = 0; pass < 2; pass++)
		{
			for (int i = 0; i < length; i++)
			{
				for (int slot = FIRST; slot <= SECOND; slot++)
				{
					GemLevelRowItemDataClass item = Item(i, slot == FIRST);
					if (i != inRow && !IsRowCompleted(i) && item != null && item.type == GemItemType.gem && item.id == result.id && (pass == 1 || _progress[i][slot] < item.count))
					{
						outSlot = slot;
						outTargetRow = i;
						return;
					}
				}
			}
		}
	}

	// A gem found as treasure counts for the first row that still takes a gem of its symbol.
	public void AwardBonusGem(int inGemId)
	{
		for (int i = 0; i < length; i++)
		{
			for (int slot = FIRST; slot <= SECOND; slot++)
			{
				GemLevelRowItemDataClass item = Item(i, slot == FIRST);
				if (!IsRowCompleted(i) && item != null && item.type == GemItemType.gem && GemDataClass.GemSymbolFromID(item.id) == GemDataClass.GemSymbolFromID(inGemId) && _progress[i][slot] < item.count)
				{
					_progress[i][slot]++;
					return;
				}
			}
		}
	}

	// A gem with no colour of its own takes the colour of the first prey of the row that crafts it.
	public int AssignGemIDFromPreyEquation(int inGemId)
	{
		for (int i = 0; i < length; i++)
		{
			GemLevelRowDataClass row = Rows[i];
			if (row.result.type == GemItemType.gem && row.result.id == inGemId && row.first != null && row.first.type == GemItemType.prey)
			{
				return GemDataClass.GemIDFromSymbolAndColour(GemDataClass.GemSymbolFromID(inGemId), GemDataClass.GemColourFromPreyID(row.first.id));
			}
		}
		return inGemId;
	}

	public int CountPreysRemaining(int inPreyId)
	{
		int remaining = 0;
		for (int i = 0; i < length; i++)
		{
			for (int slot = FIRST; slot <= SECOND; slot++)
			{
				GemLevelRowItemDataClass item = Item(i, slot == FIRST);
				if (!IsRowCompleted(i) && item != null && item.type == GemItemType.prey && item.id == inPreyId)
				{
					remaining += Math.Max(0, item.count - _progress[i][slot]);
				}
			}
		}
		return remaining;
	}

	// An eaten prey counts for the first row still wanting it: outAccumulated is its new count there
	// (-1 when no row wants it).
	public void OnPreyEaten(int inPreyId, out bool outFirst, out int outRow, out int outAccumulated)
	{
		outFirst = false;
		outRow = -1;
		outAccumulated = -1;
		for (int i = 0; i < length; i++)
		{
			for (int slot = FIRST; slot <= SECOND; slot++)
			{
				GemLevelRowItemDataClass item = Item(i, slot == FIRST);
				if (!IsRowCompleted(i) && item != null && item.type == GemItemType.prey && item.id == inPreyId && _progress[i][slot] < item.count)
				{
					outAccumulated = ++_progress[i][slot];
					outFirst = slot == FIRST;
					outRow = i;
					if (PREY_EATEN != null)
					{
						PREY_EATEN(this, EventArgs.Empty);
					}
					return;
				}
			}
		}
	}

	// The portal has been opened: the koi waits at this level, its gatherings cleared, for the server's next level.
	public void SetPortalOpened()
	{
		_portalOpened = true;
		foreach (int[] row in _progress)
		{
			row[FIRST] = 0;
			row[SECOND] = 0;
			row[CRAFTED] = 0;
		}
	}
}
