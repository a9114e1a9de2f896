/// <summary>
/// Dragon collection rewards popup that adds nothing to PopupRewardsClass.
/// </summary>
public class PopupDragonCollectionRewardsClass : PopupRewardsClass {
}
