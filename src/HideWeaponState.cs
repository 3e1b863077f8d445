/*
 * Once the state's normalized time reaches hideTime, the melee manager's weapons are moved under
 * the SpineObject's transform at fixed holster offsets. The weaponType set on the state decides
 * which hands are moved. The hide flag is cleared on entry and set when the move runs, so it
 * happens once per entry. On exit, a true "potion" preference sets pick_up to 5 and clears that
 * preference.
 */
using UnityEngine;
using Invector;

public class HideWeaponState : StateMachineBehaviour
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
    /// Set per state in the animator. It picks which of the manager's weapons go to the spine.
    /// </summary>
    public WeaponType weaponType;

    private bool hide;

    /// <summary>
    /// This is a fraction of the state's normalized time, so 0.35 means 35% of the first play.
    /// </summary>
    public float hideTime = 0.35f;   

    void Start()
    {

    }

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        hide    = false;
        animator.SetInteger("hide_weapon", 0);
    }

    // OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Without the flag, every frame past hideTime would reparent the weapons again.
        if (!hide && stateInfo.normalizedTime >= hideTime)
        {
            hide = true;
            vMeleeManager manager = animator.GetComponent<vMeleeManager>();
            Transform spine = animator.GetComponentInChildren<SpineObject>().transform;
            // Both offsets are local to the spine transform, so they follow it as the body moves.
            Vector3 holsterPos = new Vector3(-0.4f, -0.2f, 0f);
            Quaternion holsterRot = Quaternion.Euler(0, 85, 0);

            switch (weaponType) {
                case WeaponType.OneSword:
                case WeaponType.Spear:
                    manager.rightWeapon.transform.SetParent(spine);
                    manager.rightWeapon.transform.localPosition = holsterPos;
                    manager.rightWeapon.transform.localRotation = holsterRot;
                    break;
                case WeaponType.TwoWeapons:
                case WeaponType.Bow:
                    manager.rightWeapon.transform.SetParent(spine);
                    manager.rightWeapon.transform.localPosition = holsterPos;
                    manager.rightWeapon.transform.localRotation = holsterRot;
                    manager.leftWeapon.transform.SetParent(spine);
                    // A one-handed left weapon sits centred at (0, -0.2, 0), the same spot as a
                    // lone shield, instead of the right weapon's offset.
                    if (manager.leftWeapon.meleeType == vMeleeWeapon.MeleeType.OneHanded) {
                        manager.leftWeapon.transform.localPosition = new Vector3(0f, -0.2f, 0f);
                        manager.leftWeapon.transform.localRotation = holsterRot;
                    } else {
                        manager.leftWeapon.transform.localPosition = holsterPos;
                        manager.leftWeapon.transform.localRotation = holsterRot;
                    }
                    break;
                // Only the left weapon moves, so the right hand keeps whatever it holds.
                case WeaponType.OneShield:
                    manager.leftWeapon.transform.SetParent(spine);
                    manager.leftWeapon.transform.localPosition = new Vector3(0f, -0.2f, 0f);
                    manager.leftWeapon.transform.localRotation = holsterRot;
                break;
            }  
        }
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The preference is cleared right after it is used, so a single potion request triggers
        // pick_up 5 only once.
        if (Preferences.GetBool("potion"))
        {
            animator.SetInteger("pick_up", 5);
            Preferences.SetBool("potion", false);
        }    
    }
}
