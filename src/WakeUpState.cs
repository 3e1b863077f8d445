using UnityEngine;
using Invector;

/// <summary>
/// Hands control back to the character when the wake-up animation state ends.
/// </summary>
public class WakeUpState : StateMachineBehaviour
{
    void Start()
    {

    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Calls WakeUp on vCharacter on exit, so this requires that component on the animator's
        // object.
        animator.GetComponent<vCharacter>().WakeUp(1.0f);
        Debug.Log("OK");
    }
}
