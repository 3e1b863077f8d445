/*
 * Gives a melee weapon a ranged attack and a quiver. Shoot spawns an arrow at arrowPoint, passes
 * it the hit filters, sender and a flat damage value, and launches it with a velocity change. Init
 * parents a new quiver under the holder's SpineObject and, for AI holders, calls GameManager to
 * change behaviour with the last flag true. Remove destroys that quiver and repeats the call with
 * that flag false, so it expects Init to have run first.
 */
using System.Collections.Generic;
using UnityEngine;
using Invector;

public class vBowWeapon : vMeleeWeapon
{
    public float arrowSpeed = 100f;
    public int damageAmount = 100;

    public GameObject arrowPrefab;
    public GameObject quiverPrefab;
    public Transform arrowPoint;
    public LayerMask hitLayer;

    public List<string> ignoreTags;

    GameObject quiver;

    void Start()
    {

    }

    public void Shoot(Vector3 direction, Transform sender)
    {
        // A null parent leaves the arrow in world space, so it does not follow the weapon after
        // release.
        var arrow = Instantiate(arrowPrefab, arrowPoint.position, arrowPoint.rotation, null);
        arrow.transform.forward = direction;
        var arrowControl = arrow.GetComponent<vProjectileControl>();
        arrowControl.root = null;
        arrowControl.ignoreTags = ignoreTags;
        arrowControl.hitLayer = hitLayer;
        arrowControl.damage.sender = sender;
        arrowControl.startPosition = arrowPoint.position;
        // Min and max damage are both damageAmount, so the projectile receives the same value
        // whichever bound it uses.
        arrowControl.maxDamage = damageAmount;
        arrowControl.minDamage = damageAmount;
        arrowControl.DropOffStart = 0f;
        arrowControl.DropOffEnd = 0f;
        var rb = arrow.GetComponent<Rigidbody>();
        // VelocityChange ignores mass, so a unit direction gives a speed of 100; a direction of
        // length 2 would give 200.
        rb.AddForce(direction * arrowSpeed, ForceMode.VelocityChange);
    }

    public void Init(GameObject player)
    {
        quiver = Instantiate(quiverPrefab);
        quiver.transform.SetParent(player.GetComponentInChildren<SpineObject>().transform);
        quiver.transform.localPosition = new Vector3(0.04f, -0.25f, 0f);
        quiver.transform.localRotation = Quaternion.Euler(90, 0, 90);

        // Companions are checked first because the first flag marks them apart from other AI;
        // holders without either component get no behaviour change.
        if (player.GetComponent<v_AICompanion>())
        {
            GameManager.Instance.ChangeAIBehaviour(player.GetComponent<v_AIController>(), true, true);
        }
        else if (player.GetComponent<v_AIController>())
        {
            GameManager.Instance.ChangeAIBehaviour(player.GetComponent<v_AIController>(), false, true);       
        }
    }

    public void Remove(GameObject player)
    {
        Destroy(quiver);

        if (player.GetComponent<v_AICompanion>())
        {
            GameManager.Instance.ChangeAIBehaviour(player.GetComponent<v_AIController>(), true, false);
        }
        else if (player.GetComponent<v_AIController>())
        {
            GameManager.Instance.ChangeAIBehaviour(player.GetComponent<v_AIController>(), false, false);  
        }
    }

}
