/*
 * Parses one account summary from a caret-separated string of uid, dragon points, pearls and
 * seconds since last played.
 */
using System;

public class ListItemDataAccountClass : ListItemDataBaseClass
{
    private string _uid = string.Empty;
    private string _dragonPoints;
    private string _premiumCurrency;
    private int _lastPlayedFromNowInSeconds;

    public ListItemDataAccountClass(string inData)
    {
        string[] dataParts = inData.Split('^');

        // Any other number of parts leaves the uid empty and both counts null. Example: "u^10^5^x"
        // keeps the first three values and sets last played to 1, because x does not parse.
        if (dataParts.Length == 4)
        {
            _uid = dataParts[0];
            _dragonPoints = dataParts[1];
            _premiumCurrency = dataParts[2];
            
            if (Int32.TryParse(dataParts[3], out _lastPlayedFromNowInSeconds) == false)
            {
                _lastPlayedFromNowInSeconds = 1;
            }
        }
    }

    public string DragonPoints
    {
        get{ return _dragonPoints; }
    }

    public string PremiumCurrency
    {
        get{ return _premiumCurrency; }
    }

    public int LastPlayedFromNowInSeconds
    {
        get{ return _lastPlayedFromNowInSeconds; }
    }

    public string Uid
    {
        get{ return _uid; }
    }
}
