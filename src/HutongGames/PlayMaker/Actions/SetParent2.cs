using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory(ActionCategory.GameObject)]
    [Tooltip("Sets the Parent of a Game Object.")]
    public class SetParent2 : FsmStateAction {
        [Tooltip("The Game Object to parent.")]
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [Tooltip("The new parent for the Game Object.")]
        public FsmGameObject parent;

        public FsmBool worldPositionStays;

        public override void Reset() {
            gameObject = null;
            parent = null;
            worldPositionStays = null;
        }

        public override void OnEnter() {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go != null) {
                // With worldPositionStays true the world pose is kept; with false the local values
                // carry over under the new parent. An empty parent unparents the object.
                go.transform.SetParent(parent.Value != null ? parent.Value.transform : null, worldPositionStays.Value);
            }

            Finish();
        }
    }
}
