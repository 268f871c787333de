/*
 * Routes animation events and animator state sounds to AudioField. Awake gives itself to each
 * AnimatorSound behaviour on the Animator, one-shot ids play at this transform, and background
 * music keeps its instance so it can be paused.
 */
using UnityEngine;

public class AnimationSound : MonoBehaviour {

	private AudioProbe.AudioInstance bgMusic;

	private void Awake() {
		var sounds = GetComponent<Animator>().GetBehaviours<AnimatorSound>();
		foreach (var s in sounds) {
			s.sound = this;
		}
	}

    public void Event_PlaySound(AnimationEvent event_) {
        var id = event_.stringParameter;
		PlaySound(id);
	}

	public void PlaySound(string id) {
		AudioField.PlayAtPivot(id, transform);
	}

	public void Event_PlayBackgroundMusic(string id) {
		bgMusic = AudioField.Play(id);
	}

	public void Event_PauseBackgroundMusic() {
		if (bgMusic != null) {
			bgMusic.Pause();
		}
	}

	public void Event_ResumeBackgroundMusic() {
		if (bgMusic != null) {
			bgMusic.Resume();
		}
	}
}
