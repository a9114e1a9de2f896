/*
 * Holds an immutable reward: a type string, skin pattern, base and spot colour indices, and an
 * optional cutscene. The values come either from a genetics object or from explicit indices.
 */
using static lib.utils.Common;

public class DataRewardClass
{
    public readonly string Type;
    public readonly int PatternIndex;
    public readonly int BaseColorIndex;
    public readonly int SpotColorIndex;
    public readonly bool IsRare;
    public readonly CutsceneAscensionClass Cutscene;

    /// <summary>
    /// Copies the index values out of the genetics object, so later changes to that object leave
    /// this reward unchanged.
    /// </summary>
    public DataRewardClass(string inType, GeneticsClass inGenetics, CutsceneAscensionClass inCutscene = null )
    {
        Type = inType;
        PatternIndex = inGenetics.SkinPatternIndex;
        BaseColorIndex = inGenetics.ColourBaseIndex;
        SpotColorIndex = inGenetics.ColourSpotIndex;
        // Rarity depends only on the spot colour index; the base colour is never consulted.
        IsRare = GeneticsClass.IsRareColour(SpotColorIndex);
        Cutscene = inCutscene;
    }

    public DataRewardClass( string inType, int inPatternIndex, int inBaseColor, int inSpotColor, CutsceneAscensionClass inCutscene = null )
    {
        Type = inType;
        PatternIndex = inPatternIndex;
        BaseColorIndex = inBaseColor;
        SpotColorIndex = inSpotColor;
        IsRare = GeneticsClass.IsRareColour(SpotColorIndex);
        Cutscene = inCutscene;
    }
}
