/*
 * Random koi shop screen covering the patterns below the first collector's index. It lists only
 * patterns the player has any bits for and hides the dragon points box on activation.
 */
using System;
using lib.locale;

//==============================================================================
public class ScreenShopChooseNormalPatternClass : ScreenShopChoosePatternBaseClass
{
    //==============================================================================
    public ScreenShopChooseNormalPatternClass() : base() { }

    //==============================================================================
    protected override void Initialise()
    {
        _headerTitle = Loc.T("Random Koi", "IDS_SHOP_RANDOM_KOI_HEADER");
        base.Initialise();
    }

    //==============================================================================
    public override void SetActive(bool inActive, ScreenPanelBaseClass.Mode inMode)
    {
        base.SetActive(inActive, inMode);
        
        // Hides the box only if it is visible, undoing the collector's screen, which turns it on.
        if (inActive && _dragonPointsBox.gameObject.activeSelf)
        {
            _dragonPointsBox.gameObject.SetActive(false);
        }
    }

    //==============================================================================
    protected override bool IsCollectorsPattern()
    {
        return false;
    }

    //==============================================================================
    protected override bool ShouldIncludeInShop(int patternIndex, uint patternMask)
    {
        // A pattern is listed only when at least one bit of its mask is set; for example, a mask
        // of 0 is left out.
        return (patternMask != 0);
    }
}
