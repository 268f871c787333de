// Stand-in for Unity's engine (not Unity): Animator, StateMachineBehaviour, AnimatorStateInfo and
// AnimationEvent; no animation is played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// The state machine behaviours of the controller; Unity builds them from the controller
        /// asset, here a scene or test fills the list.
        /// </summary>
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return behaviours.OfType<T>().ToArray();
        }

        /// <summary>
        /// A trigger stays set until a transition uses it; none runs here.
        /// </summary>
        public void SetTrigger(string name)
        {
            bools[name] = true;
        }

        /// <summary>
        /// Reads a bool or trigger parameter.
        /// </summary>
        public bool GetBool(string name)
        {
            bool value;
            bools.TryGetValue(name, out value);
            return value;
        }
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string functionName { get; set; }
    }
}
