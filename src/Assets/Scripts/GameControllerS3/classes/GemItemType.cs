// What a gem crafting row takes or gives: prey to eat, a crafted gem, or the portal.
public enum GemItemType
{
	prey,
	gem,
	portal
}
