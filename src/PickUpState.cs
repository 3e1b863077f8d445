using UnityEngine;
using Invector;
using Invector.CharacterController;

/// <summary>
/// Runs a pickup partway through the animation, either triggering the weapon action or putting the
/// potion in the right hand.
/// </summary>
public class PickUpState : StateMachineBehaviour {

    public enum ObjectType {
        Weapon,
        Potion
    }

    public ObjectType objectType;

	private bool picked;

	public float pickTime = 0.35f;

	void Start () {

	}

	// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        picked = false;
        // Resets the trigger so the pickup state is not entered again.
        animator.SetInteger ("pick_up", 0);
	}

	// OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Flag makes this run once per entry even after normalizedTime passes 1.
        if (!picked && stateInfo.normalizedTime >= pickTime) {
			picked = true;
            vThirdPersonController controller = animator.GetComponent<vThirdPersonController>();

            switch (objectType) {
                case ObjectType.Weapon:
                    controller.TriggerAction(controller.triggerAction);
                    break;
                case ObjectType.Potion:
                    vCollectMeleeControl collectMeleeControl = animator.GetComponent<vCollectMeleeControl>();
                    // Uses the current trigger action's object, so it must still be set when
                    // pickTime is reached.
                    Transform potionT = controller.triggerAction.transform;
                    potionT.SetParent(collectMeleeControl.rightHandler.defaultHandler);
                    potionT.localPosition = Vector3.zero;          
		            // World rotation is zeroed, not local, so the potion ends upright whatever the
		            // hand's orientation.
		            potionT.rotation      = Quaternion.identity;
                    break;
            }
		}
	}

	// OnStateExit is called before OnStateExit is called on any state inside this state machine
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

	}
}
