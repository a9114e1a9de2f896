/*
 * Worm variant that inherits PreyWormClass unchanged.
 */
using UnityEngine;

public class PreyWorm3Class : PreyWormClass{}
