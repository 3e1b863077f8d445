/*
 * Turns on the weapon and shield objects picked by index and hands them to the vMeleeManager on
 * the same object. A bow also scales the AI controller's detection and chase distances, goes into
 * both hands and skips the shield.
 */
using UnityEngine;

// controla qual arma aparece no char
public class CustomWeapon : MonoBehaviour
{

    public GameObject[] weapons;
    public GameObject[] shields;

    public enum WeaponType
    {
        Sword,
        Sword2,
        Broadsword,
        Broadsword2,
        Longsword,
        Hammer,
        Spear,
        Bow,
        None
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// With the default shieldID of 4, no shield is equipped unless the shields array has at least
    /// five entries.
    /// </summary>
    public void SetWeapon(int weaponID, int shieldID = 4)
    {
        print("SetWeapon--0");
        vMeleeManager meleeManager = GetComponent<vMeleeManager>();
        // The cast follows the enum order, so weaponID 7 is Bow and 8 is None.
        WeaponType weaponType = (WeaponType)weaponID;
        bool isBow = weaponType == WeaponType.Bow;

        // An ID at or past the array length leaves the weapon slot unchanged.
        if (weaponID < weapons.Length)
        {
            weapons[weaponID].SetActiveRecursively(true);
            if (isBow)
            {
                Invector.v_AIController controller = GetComponent<Invector.v_AIController>();

                // Each range grows a hundredfold; for example, a detect distance of 10 becomes
                // 1000.
                controller.maxDetectDistance *= 100f;
                controller.minDetectDistance *= 100f;
                controller.distanceToLostTarget *= 100f;
                controller.chaseStopDistance *= 100f;
                controller.strafeDistance *= 100f;
                controller.minTimeToAttack = 2f;
                controller.maxTimeToAttack = 5f;
                controller.chanceToBlockInStrafe = 0f;
                controller.chanceToBlockAttack = 0.1f;
                controller.randomAttackCount = false;
                controller.maxAttackCount = 1;

                // The same bow object fills both the left and the right weapon slots.
                meleeManager.SetLeftWeapon(weapons[weaponID]);
                meleeManager.SetRightWeapon(weapons[weaponID]);
            }
            else if (weaponType != WeaponType.None)
                meleeManager.SetRightWeapon(weapons[weaponID]);
        }

        // A bow always leaves the shield alone, whatever shieldID is.
        if (shieldID < shields.Length && !isBow)
        {
            shields[shieldID].SetActiveRecursively(true);
            meleeManager.SetLeftWeapon(shields[shieldID]);
        }
    }
}
