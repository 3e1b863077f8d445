// Stand-in for the Unity engine (UnityEngine.dll): animation, canvas, physics, UI, navigation, events and scenes.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Plays the states of its controller: a state is entered when its parameter takes its value
    // (a trigger is used up), updated with normalizedTime = elapsed / length and left at 1.
    public class Animator : Behaviour
    {
        [System.Serializable]
        internal class State
        {
            public string parameter;
            public int value;
            public StateMachineBehaviour behaviour;
            public float length;
        }

        internal List<State> states = new List<State>();
        [System.NonSerialized] Dictionary<string, int> values = new Dictionary<string, int>();
        [System.NonSerialized] HashSet<string> triggers = new HashSet<string>();
        [System.NonSerialized] State current;
        [System.NonSerialized] internal State last;
        [System.NonSerialized] float elapsed;

        public void SetInteger(string name, int value) => values[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);

        internal void Tick()
        {
            if (current == null)
            {
                current = states.Find(s => triggers.Remove(s.parameter) || values.TryGetValue(s.parameter, out var v) && v == s.value);
                elapsed = 0;
                if (current != null)
                {
                    last = current;
                    current.behaviour?.OnStateEnter(this, default, 0);
                }
                return;
            }
            elapsed += Time.deltaTime;
            var info = new AnimatorStateInfo { normalizedTime = elapsed / current.length };
            var state = current;
            state.behaviour?.OnStateUpdate(this, info, 0);
            if (info.normalizedTime >= 1)
            {
                current = null;
                state.behaviour?.OnStateExit(this, info, 0);
            }
        }
    }

    public enum WrapMode
    {
        Default,
        Loop
    }

    public class Animation : Behaviour
    {
        public WrapMode wrapMode;
        [System.NonSerialized] internal string playing;

        public void Play(string animation) => playing = animation;
        /// <summary>
        /// In this stub a name stays playing until the next Play, whatever wrapMode says; in Unity
        /// a clip that does not loop stops at its end and IsPlaying turns false.
        /// </summary>
        public bool IsPlaying(string animation) => playing == animation;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public enum ForceMode
    {
        Force,
        VelocityChange
    }

    // No simulation: forces only change the velocity (mass 1, one 0.02 s physics step for a force).
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;

        /// <summary>
        /// Here velocity changes even when isKinematic is set; Unity applies no force to a
        /// kinematic body.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity = velocity + (mode == ForceMode.VelocityChange ? force : force * 0.02f);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        internal virtual Vector3 extents => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 extents => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 extents => new Vector3(radius, radius, radius);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.AI
{
    /// <summary>
    /// This agent has no members and moves nothing, unlike Unity's NavMeshAgent, which steers its
    /// object across a baked NavMesh.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => new List<UnityAction>(listeners).ForEach(l => l());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => new List<UnityAction<T0>>(listeners).ForEach(l => l(arg0));
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Host.scene };
        public static void LoadScene(int sceneBuildIndex) => Host.LoadScene(sceneBuildIndex);
    }
}
