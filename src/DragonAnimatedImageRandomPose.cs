/*
 * Every `delay` seconds of accumulated frame time, sets the Animator's Pose integer to a random
 * pose from 0 to 4.
 */
using UnityEngine;

public class DragonAnimatedImageRandomPose : MonoBehaviour {
    public float delay = 1.0f;
    Animator anim;
    float timer = 0.0f;

    void Start () {
        anim = GetComponent<Animator>();
    }

    void Update () {
        if(timer>=delay)
        {
            // Random.Range with int arguments excludes the upper bound, so 5 is never chosen.
            anim.SetInteger("Pose", Random.Range(0, 5));
            timer = 0.0f;
			}
        else
        {
            timer += Time.deltaTime;
        }
    }
}
