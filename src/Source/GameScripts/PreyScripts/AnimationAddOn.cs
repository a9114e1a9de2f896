using UnityEngine;

// Marks the objects whose prefabs carry their animation; required beside prey, flowers and the yield egg.
public class AnimationAddOn : MonoBehaviour
{
}
