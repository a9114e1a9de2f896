/*
 * Base prey whose only addition is calling InitialBehavior once in Initialise.
 */
using UnityEngine;
using SimpleJSON;

public class PreyTauntClass : PreyBaseClass
{
    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        base.Initialise(inPond, inType, inData);

        InitialBehavior(5.24646f);
    }
}
