/*
 * Plays the idEnter or idExit sound when an animator state is entered or exited, each gated by its
 * flag, through the AnimationSound whose Awake fills sound; until then sound is null.
 */
using UnityEngine;

public class AnimatorSound : StateMachineBehaviour {

	private AnimationSound sound_;

	public bool playOnEnter;
	public string idEnter;

	public bool playOnExit;
	public string idExit;

	public AnimationSound sound {
		get { return sound_; }
		set { sound_ = value; }
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateEnter(animator, stateInfo, layerIndex);
		if (playOnEnter) {
			sound.PlaySound(idEnter);
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		base.OnStateExit(animator, stateInfo, layerIndex);
		if (playOnExit) {
			sound.PlaySound(idExit);
		}
	}

}
