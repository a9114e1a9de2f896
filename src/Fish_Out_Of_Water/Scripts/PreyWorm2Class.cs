/*
 * Worm variant that inherits PreyWormClass unchanged.
 */
using UnityEngine;

public class PreyWorm2Class : PreyWormClass{}
