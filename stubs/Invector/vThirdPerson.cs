// Replaces the Invector third-person asset: the player's controller and combat input, camera and HUD.
using UnityEngine;
using UnityEngine.UI;

namespace Invector
{
    public class vThirdPersonCamera : MonoBehaviour
    {
        public Transform target;

        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
        }
    }

    public class vHUDController : MonoBehaviour
    {
        public static vHUDController instance;
        public Button attackButton;
        public Text healthText;

        void Awake()
        {
            instance = this;
        }

        public void SetParamsImmediately(float health)
        {
            healthText.text = "HEALTH: " + health;
        }
    }
}

namespace Invector.CharacterController
{
    public class vThirdPersonController : vCharacter
    {
        // The trigger action the player touched last.
        public vTriggerGenericAction triggerAction;

        void OnTriggerEnter(Collider other)
        {
            var action = other.GetComponent<vTriggerGenericAction>();
            if (action)
                triggerAction = action;
        }

        // Collects a weapon action.
        public void TriggerAction(vTriggerGenericAction action)
        {
            if (action is vCollectableStandalone weapon)
                weapon.CollectWeapon(gameObject);
        }
    }

    public class vMeleeCombatInput : MonoBehaviour
    {
        public bool lockOn;

        public void SetLockOff()
        {
            lockOn = false;
        }
    }
}
