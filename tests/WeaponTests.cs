/*
 * Tests for weapon handling, built on ArenaTest: potion placement, CustomWeapon loadouts,
 * holstering and drawing, pick-up, throwing, trap animations and the bow. Equip saves the hero's
 * weapon and shield indices, where -1 means none, then reloads and runs half a second so the
 * loadout is in hand before any check. Potion builds a bare pickup at height 0.5 with a sphere
 * collider and a generic action trigger, so the hero can touch it.
 */
using System.Linq;
using UnityEngine;
using Invector;
using Invector.CharacterController;
using Xunit;

public class WeaponTests : ArenaTest
{
    static GameObject Potion()
    {
        var potion = new GameObject("Potion");
        potion.transform.position = new Vector3(0, 0.5f, 0);
        potion.AddComponent<SphereCollider>();
        potion.AddComponent<vTriggerGenericAction>();
        return potion;
    }

    static void Equip(int weapon, int shield = -1)
    {
        PlayerPrefs.SetInt("player_weapon0", weapon);
        PlayerPrefs.SetInt("player_shield0", shield);
        Load();
        Run(0.5f);
    }

    [Fact]
    public void PotionIsPlacedInsideTheBounds()
    {
        Load();
        var potion = Potion().transform;
        // Placement is random, so twenty tries check that x and z stay within -10..10 and that the
        // height stays at 0.5.
        for (int i = 0; i < 20; i++)
        {
            Game.SetPotionPosition(potion);
            Assert.InRange(potion.position.x, -10, 10);
            Assert.InRange(potion.position.z, -10, 10);
            Assert.Equal(0.5f, potion.position.y);
        }
    }

    [Fact]
    public void CustomWeaponEquipsSwordAndShieldOrMakesAnArcher()
    {
        Load();
        var prefab = Game.enemyPrefabs[0].GetComponent<v_AIController>();
        // Fighter gives each copy its own inactive instances of every weapon and shield prefab, so
        // SetWeapon must activate the ones it picks.
        CustomWeapon Fighter()
        {
            var custom = Object.Instantiate(Game.enemyPrefabs[0]).AddComponent<CustomWeapon>();
            custom.weapons = Game.weaponPrefabs.Select(w => Object.Instantiate(w)).ToArray();
            custom.shields = Game.shieldPrefabs.Select(w => Object.Instantiate(w)).ToArray();
            custom.weapons.Concat(custom.shields).ToList().ForEach(w => w.SetActive(false));
            return custom;
        }
        var knight = Fighter();
        // Sword 0 with shield 1 fills the right and left hands and leaves the AI's
        // chaseStopDistance at the prefab value.
        knight.SetWeapon(0, 1);
        Assert.True(knight.weapons[0].activeSelf);
        Assert.Equal(knight.weapons[0], Hands(knight.gameObject).rightWeapon.gameObject);
        Assert.Equal(knight.shields[1], Hands(knight.gameObject).leftWeapon.gameObject);
        Assert.Equal(prefab.chaseStopDistance, knight.GetComponent<v_AIController>().chaseStopDistance);

        var archer = Fighter();
        // The bow, index 7, takes both hands and leaves shield 0 inactive. It scales
        // strafeDistance by 100 and sets one attack that isn't random.
        archer.SetWeapon((int)CustomWeapon.WeaponType.Bow, 0);
        Assert.Equal(archer.weapons[7], Hands(archer.gameObject).rightWeapon.gameObject);
        Assert.Equal(archer.weapons[7], Hands(archer.gameObject).leftWeapon.gameObject);
        Assert.False(archer.shields[0].activeSelf);
        var ai = archer.GetComponent<v_AIController>();
        Assert.Equal(prefab.strafeDistance * 100, ai.strafeDistance, 3);
        Assert.Equal(1, ai.maxAttackCount);
        Assert.False(ai.randomAttackCount);
    }

    [Fact]
    public void HolsterAndDrawMoveTheWeaponsAndAPendingPotionFollows()
    {
        Equip(0, 0);
        var hands = Hands(Player);
        // After holstering for 1.1 seconds both items hang on the spine, with the shield at local
        // (-0.4, -0.2, 0). Vectors are compared through ToString so tiny float differences vanish
        // in the formatting.
        hands.SetWeaponsEnabled(false);
        Run(1.1f);
        Assert.Equal(Spine(Player), hands.rightWeapon.transform.parent);
        Assert.Equal(Spine(Player), hands.leftWeapon.transform.parent);
        Assert.Equal(new Vector3(-0.4f, -0.2f, 0).ToString(), hands.leftWeapon.transform.localPosition.ToString());
        // Drawing again puts each item back on its default handler in vCollectMeleeControl.
        hands.SetWeaponsEnabled(true);
        Run(1.1f);
        var control = Player.GetComponent<vCollectMeleeControl>();
        Assert.Equal(control.rightHandler.defaultHandler, hands.rightWeapon.transform.parent);
        Assert.Equal(control.leftHandler.defaultHandler, hands.leftWeapon.transform.parent);

        var potion = Potion();
        potion.transform.rotation = Quaternion.Euler(0, 90, 0);
        Assert.True(Host.Touch(Player, potion));
        // With a touched potion flagged as pending, holstering moves it to the right hand, clears
        // the flag and resets its 90 degree yaw to the identity rotation (0, 0, 0, 1).
        Preferences.SetBool("potion", true);
        hands.SetWeaponsEnabled(false);
        Run(1.5f);
        Assert.False(Preferences.GetBool("potion"));
        Assert.Equal(control.rightHandler.defaultHandler, potion.transform.parent);
        var rotation = potion.transform.rotation;
        Assert.Equal((0f, 0f, 0f, 1f), (rotation.x, rotation.y, rotation.z, rotation.w));
    }

    [Fact]
    public void PickingUpTakesTheTouchedWeaponIntoTheHand()
    {
        Equip(-1);
        var sword = Object.Instantiate(Game.weaponPrefabs[0], new Vector3(1, 0, 1), Quaternion.identity);
        var pickup = sword.GetComponentInChildren<vCollectableStandalone>();
        Assert.True(Host.Touch(Player, pickup.gameObject));
        // pick_up 1 on the Animator takes the touched sword into the right hand. Its pickup
        // collider is then off and its rigidbody kinematic.
        Player.GetComponent<Animator>().SetInteger("pick_up", 1);
        Run(1);
        Assert.Equal(sword, Hands(Player).rightWeapon.gameObject);
        Assert.Equal(Player.GetComponent<vCollectMeleeControl>().rightHandler.defaultHandler, sword.transform.parent);
        Assert.False(pickup.GetComponent<SphereCollider>().enabled);
        Assert.True(sword.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void ThrowingDropsTheWeaponAndTheShieldForward()
    {
        Equip(0, 0);
        var hands = Hands(Player);
        var sword = hands.rightWeapon;
        var shield = hands.leftWeapon;
        // pick_up 3 throws only the right-hand weapon: it is unparented, its velocity is (0, 0,
        // 4), its physics is back on and its pickup collider is enabled. pick_up 4 then drops the
        // shield.
        Player.GetComponent<Animator>().SetInteger("pick_up", 3);
        Run(1);
        Assert.Null(hands.rightWeapon);
        Assert.Null(sword.transform.parent);
        Assert.Equal(new Vector3(0, 0, 4).ToString(), sword.GetComponent<Rigidbody>().velocity.ToString());
        Assert.False(sword.GetComponent<Rigidbody>().isKinematic);
        Assert.True(sword.GetComponentInChildren<SphereCollider>().enabled);
        Assert.Equal(shield, hands.leftWeapon);
        Player.GetComponent<Animator>().SetInteger("pick_up", 4);
        Run(1);
        Assert.Null(hands.leftWeapon);
        Assert.Null(shield.transform.parent);
    }

    [Fact]
    public void TrapsPlayTheirAnimations()
    {
        Load();
        Host.Frame();
        // The saw loops from the first frame, while the spikes play only once the hero touches the
        // trap.
        var saw = Get<Animation>("Saw");
        Assert.True(saw.IsPlaying("saw"));
        Assert.Equal(WrapMode.Loop, saw.wrapMode);
        var spikes = Get<Animation>("Spikes");
        Assert.False(spikes.IsPlaying("spikes"));
        Assert.True(Host.Touch(Player, Get<TrapTrigger>("Trap").gameObject));
        Assert.True(spikes.IsPlaying("spikes"));
    }

    [Fact]
    public void BowShootsArrowsAndCarriesItsQuiver()
    {
        Equip(7, 0);
        // A bow fills both hand slots and puts a quiver on the spine.
        var bow = (vBowWeapon)Hands(Player).rightWeapon;
        Assert.Equal(bow, Hands(Player).leftWeapon);
        var quiver = Spine(Player).GetComponentsInChildren<Transform>().First(t => t.name == "Quiver(Clone)");
        // Shooting forward spawns exactly one arrow with 100 max damage, the hero as sender and a
        // velocity of 100 along z. Hitting a fresh enemy leaves it at 0 health.
        bow.Shoot(Vector3.forward, Player.transform);
        var arrow = Object.FindObjectsOfType<vProjectileControl>().Single();
        Assert.Equal(100, arrow.maxDamage);
        Assert.Equal(Player.transform, arrow.damage.sender);
        Assert.Equal(new Vector3(0, 0, 100).ToString(), arrow.GetComponent<Rigidbody>().velocity.ToString());
        var target = Object.Instantiate(Game.enemyPrefabs[0]);
        Assert.True(Host.Touch(arrow.gameObject, target));
        Assert.Equal(0, Health(target));

        // Dropping the bow removes the quiver. Unity's bool conversion is false for a destroyed
        // object, so Assert.False checks it is gone after one frame.
        bow.GetComponentInChildren<vCollectableStandalone>().DropWeapon(Player);
        Host.Frame();
        Assert.False(quiver);

        // An enemy with the bow becomes an archer until it drops it.
        var prefab = Game.enemyPrefabs[0].GetComponent<v_AIController>();
        var ai = Object.Instantiate(Game.enemyPrefabs[0]).GetComponent<v_AIController>();
        // Collecting the bow scales the enemy's maxDetectDistance by 100, and dropping it restores
        // the prefab value.
        bow.GetComponentInChildren<vCollectableStandalone>().CollectWeapon(ai.gameObject);
        Assert.Equal(prefab.maxDetectDistance * 100, ai.maxDetectDistance, 3);
        bow.GetComponentInChildren<vCollectableStandalone>().DropWeapon(ai.gameObject);
        Assert.Equal(prefab.maxDetectDistance, ai.maxDetectDistance);
    }
}
