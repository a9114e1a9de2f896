// Where one pond decoration goes: its picture (asset: plants first, then rocks), position and turn.
public class DecoratorPlacementClass
{
	public int asset;
	public float x;
	public float y;
	public float rotationDegrees;

	public DecoratorPlacementClass(int inAsset, float inX, float inY, float inRotationDegrees)
	{
		asset = inAsset;
		x = inX;
		y = inY;
		rotationDegrees = inRotationDegrees;
	}
}
