// Replaces the Invector character/AI asset (namespace Invector): health, death and wake-up, the AI's
// settings and the companion's moves. Walking is not simulated: a character arrives at once.
using UnityEngine;
using UnityEngine.Events;

namespace Invector
{
    public class vCharacter : MonoBehaviour
    {
        public float maxHealth = 100;
        public float currentHealth;
        public float currentSpirit;
        public UnityEvent<GameObject> onDead = new UnityEvent<GameObject>();

        protected virtual void Awake()
        {
            currentHealth = maxHealth;
        }

        // Combat damage; health stops at 0, and reaching it calls onDead once.
        public void TakeDamage(float damage)
        {
            if (currentHealth <= 0)
                return;
            currentHealth = Mathf.Max(0, currentHealth - damage);
            if (currentHealth <= 0)
                onDead.Invoke(gameObject);
        }

        public void WakeUp(float health)
        {
            currentHealth = health;
        }
    }

    public class v_AIMotor : vCharacter
    {
        public enum AIStates
        {
            Idle,
            PatrolWaypoints
        }

        public AIStates currentState;
        public vWaypointArea pathArea;
        public bool agressiveAtFirstSight;
        public float maxDetectDistance = 10, minDetectDistance = 4, distanceToLostTarget = 20, chaseStopDistance = 1.5f, strafeDistance = 3;
        public float minTimeToAttack = 0.5f, maxTimeToAttack = 2, chanceToBlockInStrafe = 0.1f, chanceToBlockAttack = 0.2f;
        public bool randomAttackCount = true;
        public int maxAttackCount = 3;
    }

    public class v_AIController : v_AIMotor
    {
    }

    public class v_AIAnimator : MonoBehaviour
    {
    }

    public class vWaypointArea : MonoBehaviour
    {
    }

    public class v_AICompanion : v_AIController
    {
        public bool playable;
        public bool isMainCharacter;
        public int price;
        public Transform followTarget;

        // Goes to the point; the NPCAction trigger under it is on there only when enableAction.
        public void SetMoveToPoint(Transform point, bool enableAction)
        {
            transform.position = point.position;
            transform.rotation = point.rotation;
            SetAction(enableAction);
        }

        // Walks out through the gate and leaves the arena.
        public void SetMoveToGates(Transform gate)
        {
            SetAction(false);
            transform.position = gate.position;
            gameObject.SetActive(false);
        }

        public void SetFollowTarget(Transform target)
        {
            followTarget = target;
        }

        public void OnCompanionDead()
        {
            followTarget = null;
        }

        void SetAction(bool enabled)
        {
            var action = GetComponentInChildren<NPCAction>();
            if (action)
                action.GetComponent<SphereCollider>().enabled = enabled;
        }
    }
}
