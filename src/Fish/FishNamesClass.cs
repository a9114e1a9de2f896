/*
 * Builds fish display names from pond JSON. Initialize must run first: it loads the pattern names,
 * base colour names, spot colour suffixes and per-pattern colour overrides. Name puts the base
 * colour and spot suffix together, then a space, then the pattern name.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class FishNamesClass {
    private static SimpleJSON.JSONArray _patternNames = null;
    private static SimpleJSON.JSONArray _baseColourNames;
    private static JSONArray _spotColourSuffix;

    private static SimpleJSON.JSONClass _colorOverride;

    public static void Initialize(JSONNode inPondData)
    {
        _patternNames = inPondData["patternNames"].AsArray;
        _baseColourNames = inPondData["baseColourNames"].AsArray;
        _spotColourSuffix = inPondData["spotColourNames"].AsArray;
        _colorOverride = inPondData["color_override"].AsObject;
    }

    /// <summary>
    /// Takes the "pattern~base~spot" form, for example "3~1~2" giving Name(3, 1, 2). Input without
    /// "~", or with other than three parts, reports an error and returns "???".
    /// </summary>
    public static string Name(string inPatternString)
    {
        if(inPatternString.Contains("~"))
        {
            int[] array = Array.ConvertAll(inPatternString.Split(new char[] {'~'}), int.Parse);

            if(array.Length == 3)
            {
                return Name(array[0], array[1], array[2]);
            }
        }
                
        GameClass.HandleError("Invalid inPatternString(= " + inPatternString + ") supplied to PatternName()", true);
        return "???";
    }

    public static string Name(int inPatternIndex, int inBaseColourIndex, int inSpotColourIndex)
    {
        string patternIndex = inPatternIndex.ToString();
        string baseString = (string)_baseColourNames[inBaseColourIndex];
        string spotString = (string)_spotColourSuffix[inSpotColourIndex];

        // Override entries are keyed by the pattern index as a string. When one exists, both
        // colour names come from its own lists instead.
        if (_colorOverride.ContainsKey(patternIndex))
        {
            JSONNode node = _colorOverride[patternIndex];

            baseString = (string)(node["base_names"].AsArray[inBaseColourIndex]);
            spotString = (string)(node["spot_names"].AsArray[inSpotColourIndex]);
        }

        return baseString + spotString + " " + PatternName(inPatternIndex);
    }

    public static string PatternName(int inPatternIndex)
	{
       // An out-of-range pattern index reports an error and yields "???" as the pattern part of
       // the name.
       if(inPatternIndex < 0 || inPatternIndex >= _patternNames.Count)
        {
            GameClass.HandleError("Invalid inPatternIndex(= " + inPatternIndex + ") supplied to PatternName()", true);
            return "???";
        }       

        return _patternNames[inPatternIndex].Value;
    }
}
