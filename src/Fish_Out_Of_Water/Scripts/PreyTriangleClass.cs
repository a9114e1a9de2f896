/*
 * Prey with no behaviour beyond the base class; Start is empty.
 */
using SimpleJSON;

public class PreyTriangleClass : PreyBaseClass
{
    void Start()
    {
    }

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);
    }
}
