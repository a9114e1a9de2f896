/*
 * Records one pond play session on the client and serialises it to a hand-built JSON object for
 * the server. Construction snapshots the fish's full genetics string and XP, and stamps the start
 * in milliseconds since game start. During play, Eat tallies food by type and the action methods
 * append strings to an action list. Stop stamps the end, clamped so it never precedes the start,
 * and stores it in a static shared by all sessions. It then logs a summary. The static toJSON
 * joins the object of each session into one JSON array.
 */
using lib.utils;
using UnityEngine;
using System.Collections.Generic;

public class PondSessionClass :ModelClass<PondSessionClass>
{
    private int _clientStartTime;
    private int _start;
    private int _end;
    /// <summary>
    /// Genetics string captured once at construction, so later changes to the fish during the
    /// session are not reflected in what toJSON sends; it is empty when there are no genetics.
    /// </summary>
    private string _fishDataAtStartOfSession;
    private GeneticsClass _genetics;
    private int _startingXp;
    private List<string> _actions;
    private List<FoodClass> _food;
    /// <summary>
    /// Fixed at construction. It is true only if genetics existed and the portal was not yet opened
    /// at that moment, and Eat uses it to decide whether to forward prey to the gem tracker.
    /// </summary>
    private bool _countTowardsPortal;
    private ServerInterfaceClass.DeliveryType _deliveryType;
    /// <summary>
    /// Index in _actions of the session's OPEN_TREASURE entry; -1 means none has been added yet,
    /// which OpenTreasure checks to reject a second one.
    /// </summary>
    private int _openActionIndex = -1;
    /// <summary>
    /// Static, so it holds the end of whichever session called Stop most recently, across all
    /// instances; LastSessionEnd reads it.
    /// </summary>
    static private int _lastSessionEnd = 0;

    /// <summary>
    /// One food type and how many of it were eaten; Eat keeps at most one entry per type.
    /// </summary>
    public class FoodClass		   
    {	
        public int Type;						   
        public int Count;
        
        public FoodClass(int inType, int inCount)	
        {
            Type = inType; 
            Count = inCount;
        }

        /// <summary>
        /// Concatenates a JSON array with Count written before Type in each object; an empty list
        /// yields "[]".
        /// </summary>
        static public string toJSON(List<FoodClass> data)
        {
            string s = "[";
            bool first = true;
            foreach (FoodClass d in data)
            {
                if(!first) s+= ",";
                s += "{\"Count\":" + d.Count + ",\"Type\":" + d.Type + "}";
                first = false;
            }
            s += "]";
            return s;
        }
    }

    /// <summary>
    /// Null genetics gives an empty fish string, zero starting XP and no portal counting; the food
    /// and action lists always start empty.
    /// </summary>
    public PondSessionClass(GeneticsClass inGenetics)
    {
        _genetics = inGenetics;
            
        if (_genetics == null)
        {
            _fishDataAtStartOfSession = string.Empty;
            _startingXp = 0;
            _countTowardsPortal = false;
        }
        else
        {
            _fishDataAtStartOfSession = _genetics.ToFullString();
            _startingXp = _genetics.Xp;
            _countTowardsPortal = !_genetics.Gems.PortalOpened;            
        }
            
        // clientStart is the server time at game start, while _start is an offset from it in
        // milliseconds; for example, 2.3456 s elapsed rounds to 2346. SessionId combines the two.
        _clientStartTime = GameClass.Obj.ServerTimeAtGameStart;
        _start = Mathf.RoundToInt(GameClass.Obj.ElapsedTimeInSecondsSinceGameStart * 1000f);
        
        _actions = new List<string>();
        _food = new List<FoodClass>();
    }

    /// <summary>
    /// Unlike StartTimeInMilliseconds, this also allows the start to be overwritten, which changes
    /// SessionId and the "start" field written by toJSON.
    /// </summary>
    public int SVR_start {
        get { return _start; }
        set { _start = value; }
    }

    public int clientStart {
        get { return _clientStartTime; }
    }

    public ServerInterfaceClass.DeliveryType deliveryType {
        get { return _deliveryType; }
        set { _deliveryType = value; }
    }

    static public string toJSON(List<PondSessionClass> data)
    {
        string s = "[";
        bool first = true;
        foreach (PondSessionClass d in data)
        {
            if(!first) s+= ",";
            s += d.toJSON();
            first = false;
        }
        s += "]";
        return s;
    }    
    
    /// <summary>
    /// Deserialises through Unity's JsonUtility into a new instance rather than through a
    /// hand-written parser matching toJSON's layout.
    /// </summary>
    public override PondSessionClass fromJSON(string s)
    {
        PondSessionClass f = JsonUtility.FromJson<PondSessionClass>(s);
        return f;
    }    

    /// <summary>
    /// Emits one object wrapped under the key "class PondSessionClass". The actions become an array
    /// of quoted strings, the food comes from FoodClass.toJSON, and the boolean is spelled out as
    /// true or false.
    /// </summary>
    public override string toJSON()
    {
        string act = "[";
        bool first = true;
        foreach (string d in _actions)
        {
            if(!first) act += ",";
            act += "\"" + d + "\"";
            first = false;
        }
        act += "]";

        // Boost seconds come from genetics indexes 0 and 1, written as aBoost and sBoost; without
        // genetics both stay "0".
        string aBoostSeconds = "0";
        string sBoostSeconds = "0";
        if (_genetics != null)
        {
            aBoostSeconds = _genetics.GetBoostSeconds(0).ToString();
            sBoostSeconds = _genetics.GetBoostSeconds(1).ToString();
        }

        string s = "{\"class PondSessionClass\":{" +
                   "\"clientStart\":" + _clientStartTime +
                   ",\"start\":" + _start +
                   ",\"end\":" + _end +
                   ",\"food\":" + FoodClass.toJSON(_food) +
                   ",\"actions\":" + act +
                   ",\"fish\":\"" + _fishDataAtStartOfSession +
                   "\",\"countTowardsPortal\":" + (_countTowardsPortal ? "true" : "false") + "," +
                   "\"aBoost\":" + aBoostSeconds + "," +
                   "\"sBoost\":" + sBoostSeconds +
                   "}}";
        return s;
    }

    /// <summary>
    /// Linear search for an existing entry of this type; eating type 3 twice and then type 5 gives
    /// [{3,2},{5,1}].
    /// </summary>
    public void Eat(int inType)
    {
        int index = -1;
        for (int i = 0; i < _food.Count; i++)
        {
            if (_food[i].Type == inType)
            {
                index = i;
                break;
            }
        }

        if (index < 0)
        {
            _food.Add(new FoodClass(inType, 1));
        }
        else
        {
            _food[index].Count += 1;
        }

        // _genetics cannot be null here, because _countTowardsPortal is only set true when
        // genetics existed at construction.
        if (_countTowardsPortal)
        {
            int ingNo;
            int ingCount;
            bool portalOpened;
            _genetics.Gems.OnPreyEaten(inType, out portalOpened, out ingCount, out ingNo);
            // The prey hint in the header is updated only when the gem tracker returns a
            // non-negative ingredient number.
            if (ingNo >= 0)
            {
                PondClass.Obj.Header.UpdatePreyHint(inType, ingNo, ingCount, portalOpened, true);
            }
        }
    }

    /// <summary>
    /// Records "OPEN_TREASURE|fid^seed^type^serverTimeNow". Only one is allowed per session: a
    /// second call reports through GameClass.HandleError and adds nothing.
    /// </summary>
    public void OpenTreasure(int inFid, int inSeed, int inTreasureType)
    {
        int ServerTimeNow = GameClass.Obj.ServerTimeNow;
        if (_openActionIndex == -1)
        {
            _actions.Add("OPEN_TREASURE" + "|" + inFid.ToString() + "^" + inSeed.ToString() + "^" + inTreasureType.ToString() + "^" + ServerTimeNow.ToString());
            _openActionIndex = _actions.Count - 1;
        }
        else
        {
            GameClass.HandleError("Shouldn't have more than one OPEN_TREASURE action in the same session **ever**");
        }
    }

    public bool IsActionAlreadyAdded(string inAction)
    {
        return _actions.Contains(inAction);
    }

    /// <summary>
    /// Merges repeated CRAFT| actions into the last entry with a ^count suffix. Adding "CRAFT|7"
    /// appends it, a second "CRAFT|7" turns the last entry into "CRAFT|7^2", and a third gives
    /// "CRAFT|7^3". Non-CRAFT actions, and CRAFT actions that follow a different action, are
    /// appended as they are.
    /// </summary>
    public void AddAction(string inAction)
    {
        string lastAction = null;
        if (_actions.Count > 0) lastAction = _actions[_actions.Count - 1];
        if (lastAction != null && inAction.IndexOf("CRAFT|") == 0 && (lastAction == inAction || lastAction.IndexOf(inAction + "^") == 0))
        {
            // Splits at the first '^' only, into the action and its existing count, if it has one.
            string[] parts = lastAction.Split(new char[] {'^'}, 2);
            if (parts.Length == 1)
            {
                _actions[_actions.Count - 1] = parts[0] + "^2";
                inAction = null;
            }
            else
            {
                int val = int.Parse(parts[1]) + 1;
                _actions[_actions.Count - 1] = parts[0] + "^" + val;
                inAction = null;
            }
        }

        if (inAction != null) _actions.Add(inAction);
    }

    /// <summary>
    /// Must be called to finish a session; until it runs, _end stays 0 and IsCompleted is false.
    /// </summary>
    public void Stop()
    {
        _end = Mathf.RoundToInt(GameClass.Obj.ElapsedTimeInSecondsSinceGameStart * 1000f);
        // Guards against an elapsed-time reading lower than the start, which would otherwise give
        // a negative duration.
        if (_end < _start) _end = _start;

        // The shared end is updated even for empty sessions, because this happens before the
        // IsEmpty early return.
        _lastSessionEnd = _end;

        if (_genetics == null)
        {
            Common.OutputAppendText("\n Closing Session: with no Genetics, and " + _actions.Count.ToString() + " actions.", Common.TextOutputLevel.Eggs);
        }
        else
        {
            Common.OutputAppendText("\n Closing Session: starting Xp = " + _startingXp + ", ending Xp = " + _genetics.Xp, Common.TextOutputLevel.Eggs);
        }
        
        // Only food decides emptiness here, so a session with actions but no food skips the
        // detailed log.
        if (IsEmpty) return;

        string line1 = _clientStartTime.ToString() + "|" + _start.ToString() + "|" + _end.ToString() + "|" + _food.Count.ToString();
        Common.OutputAppendText("\n " + line1, Common.TextOutputLevel.Eggs);

        for (int i = 0; i < _food.Count; i++)
        {
            Common.OutputAppendText("\n " + _food[i].Type + " x" + _food[i].Count, Common.TextOutputLevel.Eggs);
        }

        Common.OutputAppendText("\n " + _fishDataAtStartOfSession, Common.TextOutputLevel.Eggs);
    }

    /// <summary>
    /// Completion is inferred from a nonzero end, so it becomes true only after Stop has stored
    /// one.
    /// </summary>
    public bool IsCompleted
    {
        get { return (_end != 0); }
    }

    public bool IsEmpty
    {
        get { return (_food.Count == 0); }
    }

    public bool IsActionless
    {
        get { return (_actions.Count == 0); }
    }

    /// <summary>
    /// For example, clientStart 1000 and start 2346 give "1000^2346".
    /// </summary>
    public string SessionId
    {
        get { return (_clientStartTime.ToString() + "^" + _start.ToString()); }
    }

    public int StartTimeInMilliseconds
    {
        get { return _start; }
    }

    public int EndTimeInMilliseconds
    {
        get { return _end; }
    }

    public int LastSessionEnd
    {
        get { return _lastSessionEnd; }
    }
}
