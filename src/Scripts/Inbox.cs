/*
 * Holds gift items of three kinds (fish, pearls and essence) and converts them to and from one
 * string. In that string, items are separated by '|' and each item has five fields separated by
 * '_'. FromString merges rather than replaces: an incoming record whose text matches an existing
 * item keeps the existing object, so its PendingResponse flag survives. Unmatched old items are
 * dropped. New fish whose skin pattern is not in the asset bundle are discarded, and so are
 * records of unknown type, because they serialise to an empty string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//<summary>
//Inbox
//
//Inbox data class
//
//<summary>

public class InboxClass
{
	//--Private Members-----------------------
	private List<InboxItemClass> _inboxItems;
    
	//--Accessors-----------------------------
    public int length {
        get { return _inboxItems.Count; }
    }

    /// <summary>
    /// The list is rescanned on every read; no count is cached.
    /// </summary>
    public int PendingCount
    {
        get
        {
            int count = 0;
            for (int i = (_inboxItems.Count - 1); i >= 0; --i)
            {
                if (_inboxItems[i].PendingResponse)
                {
                    count++;
                }
            }
            return count;
        }
    }

    //--Methods-------------------------------
	public InboxClass() { _inboxItems = new List<InboxItemClass>(); }
	
    public InboxItemClass ItemAt(int inIndex)
    {
        // An index at or past the end returns null instead of throwing.
        if (inIndex < length)
        {
            return _inboxItems[inIndex];
        }

        return null;
    }

    public void RemoveItemAt(int inIndex)
    {
        // An index at or past the end is ignored.
        if (inIndex < length)
        {
            _inboxItems.RemoveAt(inIndex);
        }
    }

    public void RemoveItem(InboxItemClass inItem)
    {
        _inboxItems.Remove(inItem);
    }

    public void RemoveAllItems()
    {
        _inboxItems.Clear();
    }

    public GeneticsClass GeneticsAt(int inIndex)
    {
        InboxItemClass inboxItem = ItemAt(inIndex);
        if(inboxItem != null)
        {
            return inboxItem.Genetics;
        }
        return null;
    }

	public void FromString(string inValue)
	{
		// A null or empty input empties the inbox. This matches ToString, which returns an empty
		// string for an empty list.
		if((inValue == null) || (inValue == System.String.Empty))
		{
            RemoveAllItems();
			return;
		}

		string[] elements = inValue.Split('|');
		List<InboxItemClass> newItems = new List<InboxItemClass>();

		// The loop walks from the end, and the Reverse below restores the input order in the new
		// list.
		for(int index = elements.Length - 1; index >= 0; --index)
		{
			InboxItemClass newItem = new InboxItemClass();
			newItem.FromString(elements[index]);
			bool needsNewItem = true;
			// Records are matched by their serialised text. A matched old item is removed, so it
			// can be claimed only once: two identical incoming records reuse one old object and
			// create a new one for the second.
			for(int oldIndex = _inboxItems.Count - 1; oldIndex >= 0; --oldIndex)
			{
				if(newItem.ToString() == _inboxItems[oldIndex].ToString())
				{
					//Existing Item!
					needsNewItem = false;
					newItems.Add(_inboxItems[oldIndex]);
					_inboxItems.RemoveAt(oldIndex);
					break;
				}
			}
			if(needsNewItem)
			{
				//new Item.
				bool discardSkin = (newItem.ToString() == string.Empty);

				if (newItem.Type == InboxItemClass.ItemType.fish)
				{
					// For fish, the result depends only on the pattern check, which replaces the
					// empty-string test.
					discardSkin = !FishAnimationClass.DoesAssetBundleContainPattern(newItem.Genetics.SkinPatternIndex);
				}

				if (!discardSkin)
				{
					newItems.Add(newItem);
				}
			}
		}

		//Reverse list to return to oldest first order.
		newItems.Reverse();

		// Old items that matched no incoming record are not carried over.
		_inboxItems = newItems;
	}

	public override string ToString()
	{
		string returnValue = string.Empty;

		for(int index = 0; index < _inboxItems.Count; ++index)
		{
			if (index > 0)
			{
				// Because '|' separates items, no item's text may contain it, or FromString would
				// split the item apart.
				returnValue += "|";
				//Seperate all items with a | to allow easy splitting in fromString method.
			}
			returnValue +=	_inboxItems[index].ToString();
		}
        
		return returnValue;
	}
}

//<summary>
//Inbox Item
//
//Inbox Item data class
//
//<summary>

public class InboxItemClass
{
    //--Static Members------------------------

    public enum ItemType
    {
        /// <summary>
        /// Fish is 0 and the others follow in order, so pearls is 1 and essence is 2.
        /// </summary>
        fish = 0,
        pearls,
        essence,
    }

	//--Private Members-----------------------
	private string _senderUid;
	private string _senderFbid;
	private InboxItemClass.ItemType _type;
	private int _value;
    private GeneticsClass _genetics;
    private int _sentTime;
    private bool _pendingResponse;

    //--Accessors-----------------------------

    public string SenderUid
    {
        get { return _senderUid; }
    }

    public string SenderFbid 
    {
        get { return _senderFbid; }
    }

    public ItemType Type 
    {
        get { return _type; }
    }

    public int Value
    {
        get { return _value; }
    }

    public GeneticsClass Genetics
    {
        get { return _genetics; }
    }

    public int SentTime
    {
        get { return _sentTime; }
    }

    public string SVR_senderUid
    {
        set { _senderUid = value; }
        get { return _senderUid; }
    }

    public string SVR_senderFbid
    {
        set { _senderFbid = value; }
        get { return _senderFbid; }
    }

    /// <summary>
    /// Reuses any existing GeneticsClass, creating one only when none exists.
    /// </summary>
    public string SVR_genetics
    {
        set { 
			if(_genetics == null)
			{
				_genetics = new GeneticsClass();
			}
			_genetics.InitialiseFromString(value); 
		}
        get { return _genetics.ToSubString(); }
    }

    public string SVR_sentTime
    {
        // int.Parse throws on text that is not a whole number.
        set { _sentTime = int.Parse(value); }
        get { return _sentTime.ToString(); }
    }

    public bool PendingResponse
    {
        set { _pendingResponse = value; }
        get { return _pendingResponse; }
    }


    //--Methods-------------------------------
    public InboxItemClass() { }
    
    public void FromString(string inValue)
	{
		// The five fields are sender uid, sender fbid, type, payload and sent time. For example,
		// "u1_f1_pearls_50_1000" gives pearls with value 50 sent at 1000. Any '_' inside a field
		// changes the count and makes the record rejected.
		string[] elements = inValue.Split('_');
		if(elements.Length != 5)
		{
			//There must be exactly 5 sub sections.
			throw new System.Exception("Malformed InboxItem parsed in 'fromString': " + inValue);
		}

		_senderUid = elements[0];
		_senderFbid = elements[1];
		// Value and genetics are reset so a reused object keeps no payload from a previous parse.
		_value = 0;
		_genetics = null;
		string typeStr = elements[2];

		if(typeStr == "fish")
		{
			_type = ItemType.fish;
			if(_genetics == null)
			{
				_genetics = new GeneticsClass();
			}
			_genetics.InitialiseFromString(elements[3]);
		}
		else if(typeStr == "pearls")
		{
			_type = ItemType.pearls;
			_value = int.Parse(elements[3]);
		}
		else if (typeStr == "essence") {
			_type = ItemType.essence;
			_value = int.Parse(elements[3]);
		}
		else 
		{
			// Unrecognised Type!
			_type = (ItemType)(-1);
			// Parsing continues after the error is reported. Because ToString returns empty for
			// this type, InboxClass.FromString drops the item.
			GameClass.HandleError("Unrecognised Inbox Item Type = " + typeStr, false);
		}

        _sentTime = int.Parse(elements[4]);
    }
	
    /// <summary>
    /// Produces the same layout that FromString reads, so text equality can identify the same item
    /// across loads.
    /// </summary>
    public override string ToString()
	{
		if(_type == ItemType.fish)
		{
			return _senderUid + "_" + _senderFbid + "_fish_" + _genetics.ToSubString() + "_" + _sentTime.ToString();
		}
		else if(_type == ItemType.pearls)
		{
			return _senderUid + "_" + _senderFbid + "_pearls_" + _value.ToString() + "_" + _sentTime.ToString();
		}
		else if(_type == ItemType.essence)
		{
			return _senderUid + "_" + _senderFbid + "_essence_" + _value.ToString() + "_" + _sentTime.ToString();
		}
		return string.Empty;
	}
}
