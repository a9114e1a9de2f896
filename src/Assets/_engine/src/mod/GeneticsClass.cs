/*
 * Holds one koi's genetic and progress data: skin pattern, base and spot colour indices, three
 * Attribute stats, XP with a cached level, gift count, boost timers, gem progress and the ascended
 * flag. An instance is filled from server JSON, from a '~'-separated string of 12 or 14 fields
 * through InitialiseFromString, or from a skin with generated stats. ToFullString writes the
 * 14-field form and ToSubString the 12-field form, so each can be read back by
 * InitialiseFromString. Colours come from static default tables, which LoadGeneticColorData can
 * override per pattern id. XP and level are linked by a power curve, and GainXp raises events when
 * the level changes, when XP crosses a level's half-way point, or on other gains.
 */
using UnityEngine ;
using System ;
using System.Collections.Generic ;
using Random = lib.utils.RandomClass ;
using SimpleJSON ;
using lib.locale;

/*
 * Genetics
 * Handles Koi Stats and Colours etc...
 */
public class GeneticsClass
{
    /// <summary>
    /// Static and shared by every instance, keyed by pattern id. An id is added only the first time
    /// it is seen, so a later load cannot replace an existing entry.
    /// </summary>
    private static Dictionary<int, Color[]> _overrideBaseColorsDictionary = new Dictionary<int, Color[]>();
    private static Dictionary<int, Color[]> _overrideSpotColorsDictionary = new Dictionary<int, Color[]>();

    /// <summary>
    /// Default base colours indexed by _colourBaseIndex. They are also the fallback for an override
    /// entry that is empty or cannot be parsed.
    /// </summary>
    private static Color[] BASE_COLOURS =
    {
        new Color( 1f,      1f,   1f     ), // white
        new Color( 0.956f,  0.796f, 0.043f), // yellow
        new Color( 0.760f,  0,      0.0007f ), // red
        new Color( 0   ,    0,      0     ), // black
    };
    
    /// <summary>
    /// Default spot colours. Indices below NUMBER_COMMON_SPOT_COLOURS are common and the rest count
    /// as rare.
    /// </summary>
    private static Color[] SPOT_COLOURS =
    {
        new Color( 0.925f,  0.925f,  0.925f), // white
        new Color( 0.945f,  0.694f,  0.156f), // yellow
        new Color( 0.862f,  0.152f,  0.145f), // red
        new Color( 0.176f,  0.176f,  0.176f), // black
        new Color( 1.000f,  0.259f,  0.616f) ,// pink
        new Color( 0.557f,  0.337f,  0.816f),// purple
        new Color( 0.207f,  0.721f,  0.658f),// teal
        new Color( 0.259f,  0.624f,  0.816f),// blue
    };

    public static readonly int NUMBER_BASE_COLOR = BASE_COLOURS.Length;
    public static readonly int NUMBER_SPOT_COLOR = SPOT_COLOURS.Length;

    /// <summary>
    /// IsRareColour treats any spot index at or above this value as rare, which here means pink,
    /// purple, teal and blue.
    /// </summary>
    public const int    NUMBER_COMMON_SPOT_COLOURS  = 4;

    /// <summary>
    /// Expects a "color_override" object whose keys are pattern ids written as decimal strings,
    /// each with "base_color" and "spot_color" arrays of HTML colour strings. Each entry goes
    /// through ConvertHexToColor, and a null result falls back to the default colour at the same
    /// position.
    /// </summary>
    public static void LoadGeneticColorData(JSONNode inJson)
    {
        var colorOverrideDataArray = inJson["color_override"].AsObject;

        foreach (string key in colorOverrideDataArray.keys)
        {
            int keyAsInt;
            var isInt = Int32.TryParse(key, out keyAsInt);
            if (isInt)
            {
                // The arrays take the length of the JSON arrays, so an override may hold fewer or
                // more colours than the defaults. GetBaseColor and GetSpotColor check that length
                // before they use an override.
                Color[] overrideBaseArray = new Color[colorOverrideDataArray[key]["base_color"].Count];
                Color[] overrideSpotArray = new Color[colorOverrideDataArray[key]["spot_color"].Count];
                JSONArray baseColorArray = colorOverrideDataArray[key]["base_color"].AsArray;
                JSONArray spotColorArray = colorOverrideDataArray[key]["spot_color"].AsArray;

                for (int i = 0; i < baseColorArray.Count; i++)
                {
                    var hexColor = ConvertHexToColor(baseColorArray[i].Value);
                    if (hexColor != null)
                    {
                        overrideBaseArray[i] = (Color)hexColor;
                    }
                    else
                    {
                        overrideBaseArray[i] = BASE_COLOURS[i];
                    }
                }

                for (int i = 0; i < spotColorArray.Count; i++)
                {
                    var hexColor = ConvertHexToColor(spotColorArray[i].Value);
                    if (hexColor != null)
                    {
                        overrideSpotArray[i] = (Color)hexColor;
                    }
                    else
                    {
                        overrideSpotArray[i] = SPOT_COLOURS[i];
                    }
                }

                // Keep override value when the id pre-exists in the dictionary.
                if (!_overrideBaseColorsDictionary.ContainsKey(keyAsInt))
                {
                    _overrideBaseColorsDictionary.Add(keyAsInt, overrideBaseArray);
                }
                if (!_overrideSpotColorsDictionary.ContainsKey(keyAsInt))
                {
                    _overrideSpotColorsDictionary.Add(keyAsInt, overrideSpotArray);
                }
            }
            else
            {
                // A key that is not an integer is reported, that entry is skipped and the loop
                // goes on with the next key.
                GameClass.HandleError("GeneticsClass::LoadGeneticColorData, Failed to convert patternID: " + key, true);
            }
        }
    }

    //
    // Data
    //
    private int _fid ;
    private int _skinPatternIndex ; // Skin pattern 0=HQ, 1=KOHAKU
    private int _colourBaseIndex  ; // Colour of the "base" part of the fish  0=WHITE, 1=YELLOW, 2=RED, 3=BLACK
    private int _colourSpotIndex  ; // Colour of the spot on the fish 0=WHITE, 1=YELLOW, 2=RED, 3=BLACK, 4=PINK, 5=PURPLE, 6=TEAL, 7=BLUE
        
    /// <summary>
    /// The three stats are replaced on every initialisation path, by InitialiseFromString or by
    /// InitialiseFromRandom.
    /// </summary>
    private Attribute   _maxVelocity        = new Attribute( 0, 10, 0 ) ;
    private Attribute   _agilityBonus       = new Attribute( 0, 10, 0 ) ;
    private Attribute   _intelligence       = new Attribute( 0, 10, 0 ) ;

    private string      _alt_name           = string.Empty ;

    private int         _xp;
    /// <summary>
    /// Must be recomputed with LevelFromXp each time _xp changes. Every path that writes _xp does
    /// this, and GainXp compares against this value to detect a level change.
    /// </summary>
    private int         _cachedLevel ;
	
	private uint		_giftCount;
    private uint        _lastUpdate; // Last time the server updated this fish (seconds since epoch)
    /// <summary>
    /// Starts equal to _lastUpdate when loaded from a string. StartNewSession and StopSession then
    /// move it to session times in seconds.
    /// </summary>
    private uint        _lastClientUpdate;
	
	private bool        _ascended;
    private PondSessionClass _session;
    
    private GemProgressDataClass _gems;
    
    /// <summary>
    /// Taken from the first and third parts of the '^' boost triple. The middle (colour) part is
    /// not stored and is always written back as "0".
    /// </summary>
    private uint _boostAgilitySeconds ;
    private uint _boostSpeedSeconds ;

    /// <summary>
    /// Leaves every field but _gems at its default until an Initialise call. MakeFromString and the
    /// other factories build on this constructor.
    /// </summary>
    public GeneticsClass()
    {
        _gems = new GemProgressDataClass( null );
    }

    /// <summary>
    /// Reads named JSON fields instead of the '~' string. It leaves _lastClientUpdate at 0.
    /// </summary>
    public GeneticsClass( JSONClass data )
    {               
        _fid              = data["fid"].AsInt;
        _colourBaseIndex  = data["colour"].AsInt;
        _colourSpotIndex  = data["spot"].AsInt;
        _skinPatternIndex  = data["skin"].AsInt;
             
        _maxVelocity.InitialiseFromString( data["maxVelocity"].Value );
        _agilityBonus.InitialiseFromString( data["agilityBonus"].Value );
        
        string boostString = data["boosts"].Value;
        // The boosts value has the form agility^colour^speed. uint.Parse throws if the first or
        // third part is missing or not a number.
        string[] boostElements = boostString.Split( '^' );
        _boostAgilitySeconds = uint.Parse( boostElements[0] );
        // skip the colour boost ^ 1
        _boostSpeedSeconds = uint.Parse( boostElements[2] );

        
        _intelligence.InitialiseFromString( data["intelligence"].Value );

        _xp = data["xp"].AsInt;
        _cachedLevel = LevelFromXp( _xp );
        // The name is Base64-decoded only when present. An empty value stays empty, so DisplayName
        // falls back to the generated name.
        _alt_name = data["alt_name"].Value != string.Empty ? Base64.decode( data[ "alt_name" ].Value, true ) : string.Empty ;
		// Any non-zero value counts as ascended.
		_ascended = data["ascended"].AsInt == 0 ? false : true ;
		_giftCount = (uint)data["giftCount"].AsInt;
        _lastUpdate = (uint)data["lastUpdate"].AsInt;
        _gems = new GemProgressDataClass( data[ "gems" ].Value );
    }

    public int Fid {
        get { return _fid; }
        set { _fid = value ; }
    }

    public bool Ascended {
        get { return _ascended ; }
    }

    public string AltName {
        get { return _alt_name ; }
        set { _alt_name = value ; }
    }

    public int Level {
        get { return _cachedLevel ; }
    }
	
	public uint GiftCount {
        get { return _giftCount ; }
    }

    // Returns the mouth size. [Mouth size = 25]
                                                                                                public float MouthSize
                                                                                                {
                                                                                                    get
                                                                                                    {
                                                                                                        return
                                                                                                            25f;
                                                                                                    }
                                                                                                }

    // Velocity range	80 to 155	
    public float SpeedStat {
        get { return _maxVelocity.GetGameValue( MIN_VELOCITY, MAX_VELOCITY ) ; }
    }

    // Gets the fish's base colour for the GUI.
    public Color ColourBase {
        // Resolved against the current skin pattern, so an override loaded for that pattern takes
        // precedence over the default table.
        get { return GetBaseColor(_colourBaseIndex,SkinPatternIndex); }
    }

    // Gets the fish's spot colour for the GUI.
    public Color ColourSpot {
        get { return GetSpotColor( _colourSpotIndex,SkinPatternIndex); }
    }
    
    // The skin pattern index. [0=HQ, 1=KOHAKU]
    public int SkinPatternIndex {
        get { return _skinPatternIndex; }
    }

    // The base colour. [0=White, 1=Yellow, 2=Red, 3=Black]
    public int ColourBaseIndex {
        get { return _colourBaseIndex; }
    }

    // The spot colour. [0=White, 1=Yellow, 2=Red, 3=Black, 4=Pink, 5=Purple, 6=Teal, 7=Blue]
    public int ColourSpotIndex
    {
        get { return _colourSpotIndex; }
    }

    // Gets or sets the Koi's XP value, and updates the Koi's _cachedLevel value accordingly. This should only be used by the server. [Type: String]
    public string SVR_xp {
        get { return _xp.ToString() ; }
        // SanitisePositiveInt reports a negative value and stores 0 instead. A value that is not a
        // number makes int.Parse throw before the level is updated.
        set { _xp = SanitisePositiveInt( value ) ;
              _cachedLevel = LevelFromXp( _xp ) ; }
    }

    // Gets or sets the Koi's alt_name value. This value is Base64 encoded. This should only be used by the server. [Type: String]
    public string SVR_alt_name {
        // Encoding and decoding use the same flag, so a value read from this getter can be passed
        // back to the setter unchanged.
        get { return Base64.encode( _alt_name, true ) ; }
        set { _alt_name = Base64.decode( value, true ) ; }
    }
    // Gets the Koi's gems value. This should only be used by the server. [Type: String]
    public string SVR_gems {
        get { return _gems.ToString(); }
        set { _gems.InitialiseFromData( value ) ; }
    }

    /// <summary>
    /// Uses the override only when the pattern has one and the index falls inside it. Otherwise the
    /// index must fall inside BASE_COLOURS (0-3).
    /// </summary>
    public static Color GetBaseColor(int inIndex, int inPatternID)
    {
        if (_overrideBaseColorsDictionary.ContainsKey(inPatternID) && inIndex < _overrideBaseColorsDictionary[inPatternID].Length)
        {
            return _overrideBaseColorsDictionary[inPatternID][inIndex];
        }
   
        return BASE_COLOURS[inIndex];
    }

    /// <summary>
    /// Same lookup as GetBaseColor, but over spot colours, where the default table covers indices
    /// 0-7.
    /// </summary>
    public static Color GetSpotColor(int inIndex, int inPatternID)
    {
        if (_overrideSpotColorsDictionary.ContainsKey(inPatternID) && inIndex < _overrideSpotColorsDictionary[inPatternID].Length)
        {
            return _overrideSpotColorsDictionary[inPatternID][inIndex];
        }

        return SPOT_COLOURS[inIndex];
    }
    
    /// <summary>
    /// The three Display methods return the raw attribute values, not the game value that SpeedStat
    /// maps into the velocity range.
    /// </summary>
    public int DisplayAgilityStat()
    {
        
        return _agilityBonus.Value ;
    }

    public int DisplaySpeedStat()
    {
        return _maxVelocity.Value ;
            
    }
    
    public int DisplayIntelligenceStat()
    {
        return _intelligence.Value ;
    }

    public Attribute AgilityAttribute
    {
        get
        {
            return _agilityBonus;
        }    
    }
    public Attribute SpeedAttribute
    {
        get
        {
            return _maxVelocity;
        }
    }
    public Attribute IntelligenceAttribute
    {
        get
        {
            return _intelligence;
        }
    }

    
    
    
    //
    // Methods
    //

    public uint LastUpdate{
        get { return _lastUpdate; }
    }
    
    
    public uint LastClientUpdate{
        get { return _lastClientUpdate; }
        set { _lastClientUpdate = value; }
    }

    public GemProgressDataClass Gems{
        get { return _gems;}
    }
    
    /// <summary>
    /// Read from the gem progress data.
    /// </summary>
    public int PortalLevel{
        get { return _gems.PortalLevel;}
    }
    
    public static GeneticsClass MakeFromString( string inData )
    {
        GeneticsClass tmp = new GeneticsClass();
        tmp.InitialiseFromString( inData ) ;
        return tmp ;
    }
    
    /// <summary>
    /// The stats are random, the pattern and colours are 0, and XP is 5000. That XP gives level 8:
    /// (5000 + 4.2) / 4 = 1251.05, and 1251.05 ^ (1/3.4) ≈ 8.15, which floors to 8.
    /// </summary>
    public static GeneticsClass MakeFake()
    {
        GeneticsClass tmp = new GeneticsClass();
        tmp.InitialiseFromSkin(0,0,0,5000);
        return tmp ;
    }

    /// <summary>
    /// Uses the same index for the base and spot colours. Gems are set back to level 1, as
    /// InitialiseFromSkin has already done.
    /// </summary>
    public static GeneticsClass MakeFirstParent(int inFid , int inColorIndex)
    {
        GeneticsClass tmp = new GeneticsClass();
        tmp.InitialiseFromSkin(0,0,0,5000);
        tmp.Fid = inFid;
        
        tmp._colourBaseIndex = inColorIndex;
        tmp._colourSpotIndex = inColorIndex;
        
        tmp.Gems.InitialiseFromLevel(1);
        
        return tmp ;
    }

    /// <summary>
    /// A wrong field count or an index out of range is reported through HandleError, but parsing
    /// continues and keeps the value read. If there are too few fields, the indexing throws.
    /// </summary>
    public void InitialiseFromString( string inData )
    {
        string[] elements = inData.Split( '~' );
        
        // The 12-field form has no leading fid and no trailing ascended flag, so every other field
        // sits one position earlier, and fid becomes 0.
        bool isBaseKoiSize  = elements.Length == 12;
        bool isNewKoiSize   = elements.Length == 14;
        
        if( ! isBaseKoiSize && ! isNewKoiSize ){
            GameClass.HandleError( "Error GeneticsClass::InitialiseFromString incorrect number of elements", false ) ;
        }
        
        _fid                                     = isNewKoiSize ? int.Parse( elements[0]) : 0 ;
        _skinPatternIndex                         = int.Parse( elements[isNewKoiSize ? 1 : 0] ) ;
        // Needs GameClass.Obj.PondData to be loaded already, because the number of skin patterns
        // comes from there.
        if (_skinPatternIndex >= GameClass.Obj.PondData["numberOfSkinPatterns"].AsInt)
        {
            GameClass.HandleError("Error GeneticsClass::InitialiseFromString invalid skin pattern index. " + _skinPatternIndex, false);
        }
        _colourBaseIndex                         = int.Parse( elements[isNewKoiSize ? 2 : 1] ) ;
        if (_colourBaseIndex >= NUMBER_BASE_COLOR)
        {
            GameClass.HandleError("Error GeneticsClass::InitialiseFromString invalid colour base index. " + _colourBaseIndex, false) ;
        }
        _colourSpotIndex                         = int.Parse( elements[isNewKoiSize ? 3 : 2] ) ;
        if (_colourSpotIndex >= NUMBER_SPOT_COLOR)
        {
            GameClass.HandleError("Error GeneticsClass::InitialiseFromString invalid colour spot index" + _colourSpotIndex, false ) ;
        }
        
        _maxVelocity.InitialiseFromString(elements[isNewKoiSize ? 4 : 3]);
        _agilityBonus.InitialiseFromString(elements[isNewKoiSize ? 5 : 4]);
        
        string boostString = elements[isNewKoiSize ? 6 : 5] ;
        string[] boostElements = boostString.Split( '^' );
        _boostAgilitySeconds = uint.Parse( boostElements[0] );
        // skip the colour boost ^ 1
        _boostSpeedSeconds = uint.Parse( boostElements[2] );

        _intelligence.InitialiseFromString(elements[isNewKoiSize ? 7 : 6]);

        // The field between XP and gift count holds the "100" that the serialisers write. It is
        // not read.
        _xp                = SanitisePositiveInt( elements[isNewKoiSize ? 8 : 7] );
        _giftCount        = (uint)SanitisePositiveInt( elements[isNewKoiSize ? 10 : 9] );

        _lastUpdate        = uint.Parse( elements[isNewKoiSize ? 11 : 10] );
        // The client time starts equal to the server time until a session moves it.
        _lastClientUpdate  = _lastUpdate;
        
        _gems.InitialiseFromData(elements[isNewKoiSize ? 12 : 11]);
        
        // In the 14-field form any value other than "0" means ascended. The 12-field form is never
        // ascended.
        _ascended        = isNewKoiSize ? elements[13] != "0" : false ;
        
        // Comes last, because it depends on _xp as parsed above.
        _cachedLevel = LevelFromXp( _xp ) ;
    }
    
    /// <summary>
    /// Stats are generated without a shared sequence, unlike the dragon version. Timers, gifts and
    /// fid are reset, and gems start at level 1.
    /// </summary>
    public void InitialiseFromSkin( int inPatternIndex, int inBaseColour, int inSpotColour , int inXp=0 )
    {
        _fid = 0;
		_skinPatternIndex     = inPatternIndex;
        _colourBaseIndex     = inBaseColour;
        _colourSpotIndex     = inSpotColour;
        _maxVelocity.InitialiseFromRandom     ( null );
        _agilityBonus.InitialiseFromRandom   ( null ) ;
        _boostAgilitySeconds = 0 ;
        _boostSpeedSeconds = 0 ;
        _intelligence.InitialiseFromRandom   ( null );
        _xp                 = inXp;
        _giftCount             = 0;
        _lastUpdate         = 0;
        _lastClientUpdate     = _lastUpdate;
        _cachedLevel         = LevelFromXp( _xp ) ;
        _gems.InitialiseFromLevel(1) ;
        _ascended            = false;
    }
    
    /// <summary>
    /// Pattern 1, base 2 and spot 3 give seed 123. With base below 10 and spot below 10 each
    /// combination gets its own seed, so the same dragon always gets the same stats.
    /// </summary>
    public void InitialiseFromSkinForDragon( int inPatternIndex, int inBaseColour, int inSpotColour  )
    {
        _fid = 0;
        _skinPatternIndex     = inPatternIndex;
        _colourBaseIndex     = inBaseColour;
        _colourSpotIndex     = inSpotColour;
        
        // So that a Dragon's potential stats remain the same, stats are determined by the Dragon's genetics instead of a random number generator.
        uint index = (uint)( _skinPatternIndex*100 + _colourBaseIndex*10 + _colourSpotIndex );
        
        // The order of the draws matters. Moving or adding a call on r changes the stats of every
        // dragon. Each stat's Value is then replaced by a draw between a floor and the attribute's
        // Cap.
        Random r = new Random();
        r.SetSeed( index );
        //throw away first number
        r.GetInteger();
        //You must pass the same random sequence ( r ) into both of these to keep them related
        _maxVelocity.InitialiseFromRandom     ( r );
        _maxVelocity.Value= r.GetIntegerRange( DRAGON_MAX_VELOCITY_RANDOM_FLOOR, _maxVelocity.Cap );
        
        _agilityBonus.InitialiseFromRandom   ( r ) ;
        _agilityBonus.Value = r.GetIntegerRange( DRAGON_AGILITY_RANDOM_FLOOR, _agilityBonus.Cap ) ;
        
        _boostAgilitySeconds = 0 ;
        _boostSpeedSeconds = 0 ;
        _intelligence.InitialiseFromRandom   ( r );
        _intelligence.Value = r.GetIntegerRange( _intelligence.Base, _intelligence.Cap );
        
        _xp                 = 0;
        _giftCount             = 0;
        _lastUpdate         = 0;
        _lastClientUpdate     = _lastUpdate;
        _cachedLevel         = LevelFromXp( _xp ) ;
        _gems.InitialiseFromLevel(1) ;
        _ascended            = false;
    }

    /// <summary>
    /// Writes the 14-field form: fid, pattern, base, spot, speed, agility, boosts, intelligence,
    /// xp, "100", gifts, lastUpdate, gems and ascended. A null _gems is written as a default
    /// level-1 string.
    /// </summary>
    public string ToFullString()
    {
        string serialisedData = 
        _fid.ToString()                        + '~' +
        _skinPatternIndex.ToString()        + '~' +
        _colourBaseIndex.ToString()            + '~' +
        _colourSpotIndex.ToString()            + '~' +
        _maxVelocity.toData()     + '~' +
        _agilityBonus.toData() + '~' +
        _boostAgilitySeconds.ToString() + '^' + "0" + '^' + _boostSpeedSeconds.ToString()            + '~' +
        _intelligence.toData()    + '~' +
        _xp.ToString()                        + '~' +
        "100"                                + '~' +
        _giftCount.ToString()                + '~' +
        _lastUpdate.ToString()                + '~' + 
        (_gems != null ? _gems.ToString() : "1-0^0-0^0-0^0-0" ) + '~' + 
        (_ascended ? "1" : "0")                 ;
        
        return serialisedData ;
    }

    /// <summary>
    /// Writes the 12-field form that InitialiseFromString reads when it finds no fid.
    /// </summary>
    public string ToSubString()
    {
        // As above, but without the fid and ascended elements
        string serialisedData = 
        _skinPatternIndex.ToString()        + '~' +
        _colourBaseIndex.ToString()            + '~' +
        _colourSpotIndex.ToString()            + '~' +
        _maxVelocity.toData()     + '~' +
        _agilityBonus.toData() + '~' +
        _boostAgilitySeconds.ToString() + '^' + "0" + '^' + _boostSpeedSeconds.ToString()            + '~' +
        _intelligence.toData()    + '~' +
        _xp.ToString()                        + '~' +
        "100"                                + '~' +
        _giftCount.ToString()                + '~' +
        _lastUpdate.ToString()                + '~' + 
        _gems.ToString()                     ;
        
        return serialisedData ;
    }

    /// <summary>
    /// Adds a signed amount and clamps at zero: 30 seconds plus -50 gives 0. Any type other than
    /// eAgility or eSpeed is ignored.
    /// </summary>
    public void ModifyBoostSeconds( int inBoostType , int inAmount )
    {
        if( inBoostType == eAgility ){

            int newValue =(int)_boostAgilitySeconds + inAmount;
            if( newValue < 0 ) newValue = 0 ;

            _boostAgilitySeconds = (uint)newValue;
        }
        else
        if( inBoostType == eSpeed ){

            int newValue =(int)_boostSpeedSeconds  + inAmount;
            if( newValue < 0 ) newValue = 0 ;
            
            _boostSpeedSeconds = (uint)newValue;
        }

    }
    
    //tryparsehtmlstring doesnt handle "nothing" colour data, so we return null if we cant convert
    private static Color? ConvertHexToColor (string inColor)
    {
        // Returns null for a null or empty string without reporting it, and returns null after
        // reporting an unparseable string. In both cases the caller falls back to the default
        // colour.
        Color? convertedColor = null;

        if (!string.IsNullOrEmpty(inColor))
        {
            Color color;
            var convertSuccess = ColorUtility.TryParseHtmlString(inColor, out color);
            if (convertSuccess)
            {
                convertedColor = color;
            }
            else
            {
                GameClass.HandleError("GeneticsClass::ConvertHexToColor, Unable to convert color: " + inColor, true);
            }
        }

        return convertedColor;
    }

    /// <summary>
    /// Returns 0 for any type with no timer, including eIntelligence.
    /// </summary>
    public uint GetBoostSeconds( int inBoostType )
    {
        if( inBoostType == eAgility ){
            return _boostAgilitySeconds;
        }
        else
        if( inBoostType == eSpeed ){
            return _boostSpeedSeconds;
        }

        return 0;
    }

    public event EventHandler EVENT_LEVEL_GAINED;
    public event EventHandler EVENT_MID_LEVEL_GAINED;
    public event EventHandler EVENT_XP_GAINED;
    /// <summary>
    /// EVENT_LEVEL_GAINED fires whenever the new level differs from the cached one, and then
    /// neither of the other events fires. At level 1 (0 to 38 XP) the midpoint is 19, so going from
    /// 15 to 20 XP raises EVENT_MID_LEVEL_GAINED and then EVENT_XP_GAINED.
    /// </summary>
    public void GainXp( int inXp )
    {
        int oldXp = _xp;
        _xp += inXp;

        int newLevel = LevelFromXp( _xp );

        if ( newLevel != _cachedLevel )
        {
            _cachedLevel = newLevel;
            if ( EVENT_LEVEL_GAINED != null )
                EVENT_LEVEL_GAINED(this, EventArgs.Empty);
        }
        else
        {
            int newXp = _xp;
            int minXpForCurrentLevel = MinXpFromLevel( Level );
            int minXpForNextLevel = MinXpFromLevel( Level + 1 );
            float halfWayCheckpoint = ( minXpForCurrentLevel + minXpForNextLevel ) * 0.5f;
            if ( oldXp < halfWayCheckpoint && newXp >= halfWayCheckpoint )
            {
                if ( EVENT_MID_LEVEL_GAINED != null )
                    EVENT_MID_LEVEL_GAINED(this, EventArgs.Empty);
            }

            if ( EVENT_XP_GAINED != null )
                EVENT_XP_GAINED(this, EventArgs.Empty );
        }
    }
     
    public int Xp {
        get { return _xp ; }
    }

    /// <summary>
    /// Inverse of LevelFromXp, truncated to int. Level 2 gives 4 * 2^3.4 - 4.2 ≈ 38.02, which
    /// truncates to 38. LevelFromXp(38) is still 1, and the level becomes 2 at 39 XP.
    /// </summary>
    public static int MinXpFromLevel(int inLevel)
    {
        return (int)( XP_MULT * Mathf.Pow( (float)inLevel, XP_POW) - 4.2f );
    }

    /// <summary>
    /// Clamped to 0..1. For example, 19 XP at level 1 gives (19 - 0) / (38 - 0) = 0.5.
    /// </summary>
    public float xpProgressToNextLevel{
        get{
            float minXpForCurLevel = MinXpFromLevel( Level );
            float minXpForNextLevel = MinXpFromLevel( Level + 1 );
            return Mathf.Clamp01( (float)( Xp - minXpForCurLevel )/( minXpForNextLevel - minXpForCurLevel ) ) ;
        }
    }
    
    /// <summary>
    /// Floors ((xp + 4.2) / XP_MULT) ^ (1/XP_POW). 0 XP gives 1.05^0.294 ≈ 1.01, so level 1, and
    /// 5000 XP gives level 8.
    /// </summary>
    public static int LevelFromXp(int inXp)
    {
        return (int)( Mathf.Floor( Mathf.Pow( ( (float)inXp + 4.2f )/XP_MULT, 1.0f/XP_POW) ) );
    }

    /// <summary>
    /// The input is clamped to 0..1. Complexity 0 gives 300, and complexity 1 gives 300 + 10 *
    /// 39.3³ ≈ 607284.6.
    /// </summary>
    public static float HatchTimeFromComplexity( float inComplexity )    { // 0 -> 1
        // Clamp
        inComplexity = inComplexity < 0f ? 0f : inComplexity > 1 ? 1 : inComplexity ;

        float time = MAX_LUNGE_SPEED + 10 * Mathf.Pow( inComplexity * 39.3f, 3f ) ;
        return time ;
    }
    
    /// <summary>
    /// Counts the points raised above each attribute's Base, summed over speed, agility and
    /// intelligence.
    /// </summary>
    public int AttributePointsSpent {
        get {
            return (_maxVelocity.Value + _agilityBonus.Value + _intelligence.Value) - (_maxVelocity.Base + _agilityBonus.Base + _intelligence.Base) ;
        }
    }

    /// <summary>
    /// Available points are the current level, capped by the total room between the bases and the
    /// caps, minus the points already spent. With bases 0 and caps 10 the cap is 30, so level 8
    /// with 5 spent leaves 3. The result goes negative if more has been spent than the level
    /// allows.
    /// </summary>
    public int UnspentAttributePoints {
        get {
            int maxAvailable = _maxVelocity.Cap+ _agilityBonus.Cap+ _intelligence.Cap - (_maxVelocity.Base + _agilityBonus.Base + _intelligence.Base);
            int unlocked = Level;
            return Mathf.Min(unlocked, maxAvailable) - AttributePointsSpent;
        }
    }

    public string DisplayName
    {
        get
        {
            // Falls back to the name generated from pattern and colours when no alt name is set.
            return AltName != null && AltName != string.Empty ? AltName : DisplayDefaultName;
        }
    }
            
    public string DisplayDefaultName
    {
        get
        {
            return FishNamesClass.Name( _skinPatternIndex, _colourBaseIndex, _colourSpotIndex ) ;
        }
    }
    
    public static bool IsRareColour( int inColourIndex ){
        return inColourIndex >= NUMBER_COMMON_SPOT_COLOURS ;
    }

    public PondSessionClass Session {
        get { return _session ; }
    }

    /// <summary>
    /// Only a running session that has not completed is stopped. Its end is turned into server
    /// seconds to set _lastClientUpdate. The latest session in game data is closed in every case,
    /// and _session keeps its reference.
    /// </summary>
    public void StopSession()
    {
        if( _session != null && ! _session.IsCompleted ){
            _session.Stop();
            int endTime = GameClass.Obj.ServerTimeAtGameStart + (int)Mathf.Floor( (float)( _session.EndTimeInMilliseconds / 1000 ) );
            _lastClientUpdate = (uint)endTime;
        }
        GameClass.Obj.GameData.CloseLatestSession();
    }

    /// <summary>
    /// Stops any current session first. A new one is created and registered only for a non-negative
    /// fid, and its start time is recorded as the client update.
    /// </summary>
    public void StartNewSession()
    {
        StopSession();
        if( Fid >= 0 ){
            _session = new PondSessionClass( this );
            int startTime = GameClass.Obj.ServerTimeAtGameStart + (int)Mathf.Floor( (float)( _session.StartTimeInMilliseconds / 1000 ) );
            _lastClientUpdate = (uint)startTime;
            GameClass.Obj.GameData.AddSession( _session );
        }
    }

    /// <summary>
    /// A negative value is reported and becomes 0. A value that is not a number makes int.Parse
    /// throw.
    /// </summary>
    private int SanitisePositiveInt( string inValue )
    {
        int value = int.Parse( inValue );
        if( value < 0 ){
            GameClass.HandleError( string.Empty, true );
            value = 0;
        }
        return value;
    }
    
    //
    // Constants
    //
    
    public const float   MIN_VELOCITY               = 80.0f ;
    public const float   MAX_VELOCITY               = 155.0f ;

    
    public const float  MIN_LUNGE_ACCELERATION       = 250.0f ;
    public const float  MAX_LUNGE_ACCELERATION      = 800.0f ;
    /// <summary>
    /// Also the base hatch time returned by HatchTimeFromComplexity.
    /// </summary>
    public const float  MAX_LUNGE_SPEED             = 300.0f ;
    public const float  MIN_LUNGE_RANGE             = 50.0f ;
    public const float  MAX_LUNGE_RANGE             = 100.0f ;
    
    //turn speed
    public const float   MIN_TURN_SPEED             = 0.7f ;
    public const float   MAX_TURN_SPEED             = 4.8f ;
    
    //constants used for session based XP 
                                                        public const float XP_MULT = 4.0f;

                                                        /// <summary>
                                                        /// XP_MULT and XP_POW shape the curve used by
                                                        /// LevelFromXp and MinXpFromLevel. Level is derived
                                                        /// from the stored XP, so changing either constant
                                                        /// changes the level of every existing koi.
                                                        /// </summary>
                                                        public const float XP_POW = 3.4f;

	/// <summary>
	/// Lower bounds of the random draws that set dragon speed and agility, which end at each
	/// attribute's Cap.
	/// </summary>
	private const int DRAGON_MAX_VELOCITY_RANDOM_FLOOR		= 2;
	private const int DRAGON_AGILITY_RANDOM_FLOOR			= 2;

	/// <summary>
	/// Boost type ids. Only eAgility and eSpeed have timers.
	/// </summary>
	public const int eAgility										= 0 ;
	public const int eSpeed											= 1 ;
	public const int eIntelligence									= 2 ;
}
