/*
 * PlayMaker action that copies FSM variables onto the target's CanvasGroup, once when the state is
 * entered or on every update while everyFrame is set. OnEnter caches the component and finishes
 * early when the object or the CanvasGroup is missing. Each property is written only when its
 * variable is assigned and not None, so fields left unset keep the CanvasGroup's current values.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory(ActionCategory.GUI)]
    public class SetCanvasGroup : FsmStateAction {
        [RequiredField]
        [CheckForComponent(typeof(CanvasGroup))]
        [Tooltip("The target. An Animator component is required")]
        public FsmOwnerDefault gameObject;
        public FsmFloat alpha;
        public FsmBool interactable;
        public FsmBool blocksRaycasts;
        public FsmBool ignoreParentGroups;

        public bool everyFrame;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Clears the variables but leaves everyFrame unchanged.
        /// </summary>
        public override void Reset() {
            gameObject = null;
            alpha = null;
            interactable = null;
            blocksRaycasts = null;
            ignoreParentGroups = null;
        }

        public override void OnEnter() {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null) {
                Finish();
                return;
            }

            _canvasGroup = go.GetComponent<CanvasGroup>();
            if (_canvasGroup == null) {
                Finish();
                return;
            }

            // With everyFrame the action stays running and OnUpdate applies the values; otherwise
            // it writes once and finishes.
            if (!everyFrame) {
                Set();
                Finish();
            }
        }

        private void Set() {
            if (_canvasGroup != null) {
                if (alpha != null && !alpha.IsNone) {
                    _canvasGroup.alpha = alpha.Value;
                }
                if (interactable != null && !interactable.IsNone) {
                    _canvasGroup.interactable = interactable.Value;
                }
                if (blocksRaycasts != null && !blocksRaycasts.IsNone) {
                    _canvasGroup.blocksRaycasts = blocksRaycasts.Value;
                }
                if (ignoreParentGroups != null && !ignoreParentGroups.IsNone) {
                    _canvasGroup.ignoreParentGroups = ignoreParentGroups.Value;
                }
            }
        }

        public override void OnUpdate() {
            if (everyFrame) {
                Set();
            }
        }
    }
}
