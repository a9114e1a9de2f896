/*
 * Hiding plant that adds nothing to the three-layer swaying plant.
 */
using UnityEngine;
using static lib.utils.Common;
using UnityEngine.Assertions;

public class DecorationHidingPlantClass : DecorationThreeLayerPlantClass
{
}
