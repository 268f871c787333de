/*
 * PlayMaker action that sets the target Image's color from an FSM color, once when the state is
 * entered or on every update while everyFrame is set. A missing object or Image finishes the
 * action without writing anything.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory(ActionCategory.GUI)]
    public class SetImageColor : FsmStateAction {
        [RequiredField]
        [CheckForComponent(typeof(Image))]
        [Tooltip("The target. An Animator component is required")]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        public FsmColor color;

        public bool everyFrame;
        private Image _image;

        public override void Reset() {
            gameObject = null;
            color = null;
        }

        public override void OnEnter() {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            if (go == null) {
                Finish();
                return;
            }

            _image = go.GetComponent<Image>();
            if (_image == null) {
                Finish();
                return;
            }

            if (!everyFrame) {
                SetColor();
                Finish();
            }
        }

        private void SetColor() {
            if (_image != null) {
                // color is written without a null or None check; the field is marked as required
                // for the editor.
                _image.color = color.Value;
            }
        }

        public override void OnUpdate() {
            if (everyFrame) {
                SetColor();
            }
        }
    }
}
