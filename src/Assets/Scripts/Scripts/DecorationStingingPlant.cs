/*
 * Stinging plant that adds nothing to the three-layer swaying plant.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class DecorationStingingPlantClass : DecorationThreeLayerPlantClass
{

}
