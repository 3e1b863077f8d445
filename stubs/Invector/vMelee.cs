// Replaces the Invector melee/shooter asset: weapons, the hands that hold them, collecting and dropping
// weapons, and the projectile. vMeleeManager is in the global namespace, the rest in Invector.
using System.Collections.Generic;
using UnityEngine;
using Invector;

public class vMeleeManager : MonoBehaviour
{
    public vMeleeWeapon leftWeapon;
    public vMeleeWeapon rightWeapon;

    public void SetLeftWeapon(GameObject weapon) => leftWeapon = weapon ? weapon.GetComponent<vMeleeWeapon>() : null;
    public void SetLeftWeapon(vMeleeWeapon weapon) => leftWeapon = weapon;
    public void SetRightWeapon(GameObject weapon) => rightWeapon = weapon ? weapon.GetComponent<vMeleeWeapon>() : null;
    public void SetRightWeapon(vMeleeWeapon weapon) => rightWeapon = weapon;

    // Draws (show_weapon) or holsters (hide_weapon) what is held: 1 one sword, 2 two weapons, 3 bow,
    // 4 spear (two-handed), 5 shield only, as in HideWeaponState.WeaponType.
    public void SetWeaponsEnabled(bool enabled)
    {
        int kind = rightWeapon && rightWeapon.isBow ? 3 : rightWeapon && leftWeapon ? 2
            : rightWeapon ? (rightWeapon.meleeType == vMeleeWeapon.MeleeType.TwoHanded ? 4 : 1) : leftWeapon ? 5 : 0;
        if (kind > 0)
            GetComponent<Animator>().SetInteger(enabled ? "show_weapon" : "hide_weapon", kind);
    }
}

namespace Invector
{
    public class vMeleeWeapon : MonoBehaviour
    {
        public enum MeleeType
        {
            OneHanded,
            TwoHanded,
            Shield
        }

        public MeleeType meleeType;
        public int uniqueID;
        public bool isBow;
    }

    [System.Serializable]
    public class vHandler
    {
        public Transform defaultHandler;
    }

    public class vCollectMeleeControl : MonoBehaviour
    {
        public vHandler rightHandler = new vHandler();
        public vHandler leftHandler = new vHandler();
    }

    public class vTriggerGenericAction : MonoBehaviour
    {
    }

    // On a weapon's child, with the pickup SphereCollider.
    public class vCollectableStandalone : vTriggerGenericAction
    {
        // A shield goes to the left hand, a bow to both, any other weapon to the right; what the
        // hands it takes held is dropped first.
        public void CollectWeapon(GameObject player)
        {
            var weapon = GetComponentInParent<vMeleeWeapon>();
            var manager = player.GetComponent<vMeleeManager>();
            if (manager.rightWeapon == weapon || manager.leftWeapon == weapon)
                return;
            bool left = weapon.isBow || weapon.meleeType == vMeleeWeapon.MeleeType.Shield;
            bool right = weapon.isBow || weapon.meleeType != vMeleeWeapon.MeleeType.Shield;
            if (left && manager.leftWeapon)
                manager.leftWeapon.GetComponentInChildren<vCollectableStandalone>().DropWeapon(player);
            if (right && manager.rightWeapon)
                manager.rightWeapon.GetComponentInChildren<vCollectableStandalone>().DropWeapon(player);
            if (left)
                manager.SetLeftWeapon(weapon);
            if (right)
                manager.SetRightWeapon(weapon);
            var hands = player.GetComponent<vCollectMeleeControl>();
            weapon.transform.SetParent((left ? hands.leftHandler : hands.rightHandler).defaultHandler);
            weapon.transform.localPosition = Vector3.zero;
            weapon.transform.localRotation = Quaternion.identity;
            SetOnGround(weapon, false);
            if (weapon is vBowWeapon bow)
                bow.Init(player);
        }

        public void DropWeapon(GameObject player)
        {
            var weapon = GetComponentInParent<vMeleeWeapon>();
            var manager = player.GetComponent<vMeleeManager>();
            if (manager.rightWeapon == weapon)
                manager.rightWeapon = null;
            if (manager.leftWeapon == weapon)
                manager.leftWeapon = null;
            if (weapon is vBowWeapon bow)
                bow.Remove(player);
            weapon.transform.SetParent(null);
            SetOnGround(weapon, true);
        }

        // On the ground a weapon can be picked up and has physics; in a hand neither.
        void SetOnGround(vMeleeWeapon weapon, bool onGround)
        {
            GetComponent<SphereCollider>().enabled = onGround;
            weapon.GetComponent<Rigidbody>().isKinematic = !onGround;
            weapon.GetComponent<BoxCollider>().enabled = onGround;
        }
    }

    [System.Serializable]
    public class vDamage
    {
        public Transform sender;
    }

    // An arrow: what it touches loses maxDamage health, unless its tag is ignored; then it is gone.
    public class vProjectileControl : MonoBehaviour
    {
        public Transform root;
        public List<string> ignoreTags = new List<string>();
        public LayerMask hitLayer;
        public vDamage damage = new vDamage();
        public Vector3 startPosition;
        public float maxDamage, minDamage, DropOffStart, DropOffEnd;

        void OnTriggerEnter(Collider other)
        {
            if (ignoreTags.Contains(other.tag))
                return;
            var character = other.GetComponentInParent<vCharacter>();
            if (character)
                character.TakeDamage(maxDamage);
            Destroy(gameObject);
        }
    }
}
