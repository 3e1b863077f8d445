/*
 * Works like the hide state in reverse. Once normalized time reaches showTime, the melee manager's
 * weapons are moved under the hand handlers of vCollectMeleeControl and set to zero offset with no
 * rotation. weaponType picks which hands move. The show flag, cleared on entry, limits this to
 * once per entry.
 */
using UnityEngine;
using Invector;

public class ShowWeaponState : StateMachineBehaviour
{
    public enum WeaponType
    {
        OneSword,
        TwoWeapons,
        Bow,
        Spear,
        OneShield,
    }

    /// <summary>
    /// OneSword and Spear move only the right weapon, Bow and TwoWeapons move both, and OneShield
    /// moves only the left.
    /// </summary>
    public WeaponType weaponType;

    private bool show;

    /// <summary>
    /// With 0.35, the weapons reach the hands once 35% of the first play has passed.
    /// </summary>
    public float showTime = 0.35f;

    
    void Start()
    {

    }

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("show_weapon", 0);
        show = false;      
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The flag stops later frames past showTime from reparenting the weapons again.
        if (!show && stateInfo.normalizedTime >= showTime)
        {
            show = true;
            vCollectMeleeControl control = animator.GetComponent<vCollectMeleeControl>();
            vMeleeManager manager = animator.GetComponent<vMeleeManager>();

            switch (weaponType) {
                case WeaponType.OneSword:
                case WeaponType.Spear:
                    manager.rightWeapon.transform.SetParent(control.rightHandler.defaultHandler);
                    // Zero local position and identity rotation leave the grip placement to the
                    // handler transform's own pose.
                    manager.rightWeapon.transform.localPosition = Vector3.zero;
                    manager.rightWeapon.transform.localRotation = Quaternion.identity;
                    break;
                // Bow uses both handlers, matching CustomWeapon, which puts the bow object in both
                // the left and right slots.
                case WeaponType.Bow:
                case WeaponType.TwoWeapons:
                    manager.rightWeapon.transform.SetParent(control.rightHandler.defaultHandler);
                    manager.rightWeapon.transform.localPosition = Vector3.zero;
                    manager.rightWeapon.transform.localRotation = Quaternion.identity;
                    manager.leftWeapon.transform.SetParent(control.leftHandler.defaultHandler);
                    manager.leftWeapon.transform.localPosition = Vector3.zero;
                    manager.leftWeapon.transform.localRotation = Quaternion.identity;
                    break;
                // Only the left weapon is placed, so any right weapon stays where it is.
                case WeaponType.OneShield:
                    manager.leftWeapon.transform.SetParent(control.leftHandler.defaultHandler);
                    manager.leftWeapon.transform.localPosition = Vector3.zero;
                    manager.leftWeapon.transform.localRotation = Quaternion.identity;
                    break;
            }                
        }
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
