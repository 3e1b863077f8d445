using UnityEngine;
using Invector;

/// <summary>
/// Drops the right weapon or left shield to the ground and pushes it forward, once per state entry.
/// </summary>
public class ThrowWeaponState : StateMachineBehaviour
{
    public enum ObjectType
    {
        Weapon,
        Shield
    }

    public ObjectType objectType;

    private bool completed;

    public float throwTime = 0.35f;


    void Start()
    {

    }

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        completed = false;
        // Shares the pick_up parameter with the pickup states and resets it on entry.
        animator.SetInteger("pick_up", 0);
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Debug.Log(stateInfo.normalizedTime); 
        if (!completed && stateInfo.normalizedTime >= throwTime)
        {
            completed = true;
            vMeleeManager manager = animator.GetComponent<vMeleeManager>();
  
            switch (objectType) {
                case ObjectType.Weapon:
                    vMeleeWeapon weapon = manager.rightWeapon;
                    // Drop must happen before the force so the Rigidbody acts on the detached
                    // weapon.
                    weapon.GetComponentInChildren<vCollectableStandalone>().DropWeapon(animator.gameObject);
                    // dropar bem na frente do player
                    weapon.GetComponent<Rigidbody>().AddForce(animator.transform.forward * 200f);
                    break;
                case ObjectType.Shield:
                    vMeleeWeapon shield = manager.leftWeapon;
                    shield.GetComponentInChildren<vCollectableStandalone>().DropWeapon(animator.gameObject);
                    shield.GetComponent<Rigidbody>().AddForce(animator.transform.forward * 200f);
                    break;
            }       
        }
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
