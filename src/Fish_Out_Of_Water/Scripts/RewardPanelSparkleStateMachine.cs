using UnityEngine;

/// <summary>
/// Chooses a sparkle variant from the object's name and delays Appear: the dragon plays at once,
/// the pearl after 0.5 s, and the others after 1 s.
/// </summary>
public class RewardPanelSparkleStateMachine : StateMachineBehaviour {

    float timer = 0f;
    
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        timer = 0f;
        
        switch(animator.gameObject.name)
        {
            case "ImageRewardDragon":
                animator.SetInteger("SparkleVariant", 0);
                break;
            case "ImageRewardPearl":
                animator.SetInteger("SparkleVariant", 1);
                break;
            default:
                animator.SetInteger("SparkleVariant", 2);
                break;
        }
    }

    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // The timer stops counting once it reaches 1 second, which is the longest delay used.
        if(timer < 1f)
        {
            timer += Time.deltaTime;
        }
        switch(animator.gameObject.name)
        {
            case "ImageRewardDragon":
                // Play is called on every update from then on, not just once.
                animator.Play("Appear");
                break;
            case "ImageRewardPearl":
                if (timer > 0.5f)
                {
                    animator.Play("Appear");
                }
                break;
            default:
                if (timer >= 1f)
                {
                    animator.Play("Appear");
                }
                break;
        }
    }
}
