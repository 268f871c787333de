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

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return behaviours.OfType<T>().ToArray();
        }

        // No transition runs here, so nothing uses the trigger.
        public void SetTrigger(string name)
        {
        }
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; }
    }
}
