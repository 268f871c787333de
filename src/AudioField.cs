/*
 * Resolves sound ids to AudioConfig through the assignable getAudioConfig delegate and plays them
 * on the AudioProbe children closest to a position. The static Play methods act on the instance
 * that last ran Awake, and they return the empty instance when there is none or when the id is
 * unknown. Looping sounds on a pivot get a helper that moves playback to the nearest probe as the
 * pivot moves. The probe list is captured once in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

public class AudioField : MonoBehaviour {

    /// <summary>
    /// Parallel arrays: bankSize[i] is the size for the bank named bankNames[i].
    /// </summary>
    [HideInInspector]
    public string[] bankNames;
    [HideInInspector]
    public int[] bankSize;

    public int defaultBankSize = 1;
    public AudioProbe[] allProbes { get; private set; }
    public DelegateGetAudioConfig getAudioConfig;

    private AudioProbe defaultProbe;
    private static AudioField cur;

    private void Awake() {
        allProbes = GetAllProbes();
        defaultProbe = gameObject.AddComponent<AudioProbe>();
        cur = this;
    }

    private void OnDestroy() {
        cur = null;
    }

    private AudioConfig GetAudioConfig(string id) {
        // Until getAudioConfig is assigned nothing plays; the config it returns is modified in
        // place.
        var cfg = getAudioConfig != null ? getAudioConfig(id) : null;
        if (cfg != null) {
            // A name missing from bankNames falls back to defaultBankSize; with bankNames {"ui"}
            // and bankSize {4}, "ui" gets 4 and any other name gets defaultBankSize.
            int index = Array.FindIndex(bankNames, a => a == cfg.bankName);
            if (index >= 0) {
                cfg.bankSize = bankSize[index];
            } else {
                cfg.bankSize = defaultBankSize;
            }
            return cfg;
        }
        return null;
    }

    public AudioProbe[] GetAllProbes() {
        return GetComponentsInChildren<AudioProbe>();
    }

    /// <summary>
    /// Strict comparison keeps the earlier probe on ties, and an empty allProbes returns
    /// defaultProbe.
    /// </summary>
    private AudioProbe GetClosestProbe(Vector3 pos) {
        var dist = Mathf.Infinity;
        var probe = defaultProbe;
        for (int i = 0; i < allProbes.Length; i++) {
            var p = allProbes[i];
            var d = Vector3.Distance(p.transform.position, pos);
            if (d < dist) {
                dist = d;
                probe = p;
            }
        }
        return probe;
    }

    private AudioProbe.AudioInstance PlayAudioAtPosInternal(AudioConfig audio, Vector3 pos) {
        var probe = GetClosestProbe(pos);
        if (probe == null) {
            return AudioProbe.emptyAudioInst;
        }
        return probe.Play(audio);
    }

    private AudioProbe.AudioInstance PlayAtPosInternal(string id, Vector3 pos) {
        var audio = GetAudioConfig(id);
        if (audio == null) {
            return AudioProbe.emptyAudioInst;
        }
        return PlayAudioAtPosInternal(audio, pos);
    }

    /// <summary>
    /// For a loop, the first probe is the one passed in or the one closest to this AudioField's own
    /// transform, and the helper added to the pivot corrects it each frame. One-shots play once at
    /// the pivot's current position.
    /// </summary>
    private AudioProbe.AudioInstance PlayAudioAtPivotInternal(AudioConfig audio, Transform pivot, AudioProbe probe = null) {
        if (audio.loop) {
            if (probe == null) {
                probe = GetClosestProbe(transform.position);
            }
            if (probe == null) {
                return AudioProbe.emptyAudioInst;
            }
            var updatePos = pivot.gameObject.AddComponent<UpdatePosInAudioField>();
            updatePos.audioField = this;
            var inst = probe.Play(audio);
            updatePos.audioInst = inst;
            updatePos.audioConfig = audio;
            return inst;
        } else {
            return PlayAudioAtPosInternal(audio, pivot.position);
        }
    }

    private AudioProbe.AudioInstance PlayAtPivotInternal(string id, Transform pivot) {
        var audio = GetAudioConfig(id);
        if (audio == null) {
            return AudioProbe.emptyAudioInst;
        }
        return PlayAudioAtPivotInternal(audio, pivot);
    }

    public static AudioProbe.AudioInstance PlayAtPos(string id, Vector3 pos) {
        if (cur != null) {
            return cur.PlayAtPosInternal(id, pos);
        }
        return AudioProbe.emptyAudioInst;
    }

    public static AudioProbe.AudioInstance PlayAtPivot(string id, Transform pivot) {
        if (cur != null) {
            return cur.PlayAtPivotInternal(id, pivot);
        }
        return AudioProbe.emptyAudioInst;
    }

    /// <summary>
    /// Ignores position and plays on defaultProbe, the probe added in Awake.
    /// </summary>
    public static AudioProbe.AudioInstance Play(string id) {
        if (cur != null) {
            var conf = cur.GetAudioConfig(id);
            if (conf != null) {
                return cur.defaultProbe.Play(conf);
            }
        }
        return AudioProbe.emptyAudioInst;
    }

    private class UpdatePosInAudioField : MonoBehaviour {
        public AudioConfig audioConfig;
        public AudioField audioField;
        public AudioProbe.AudioInstance audioInst;

        /// <summary>
        /// When the nearest probe changes, the sound stops and restarts from the beginning on the
        /// new probe under a fresh helper, and this helper destroys itself. Finished playback also
        /// removes the helper.
        /// </summary>
        private void LateUpdate() {
            if (audioInst.isPlaying) {
                var probe = audioField.GetClosestProbe(transform.position);
                if (probe != audioInst.probe) {
                    audioInst.Stop(0);
                    audioField.PlayAudioAtPivotInternal(audioConfig, transform, probe);
                    Destroy(this);
                }
            } else {
                Destroy(this);
            }
        }

        private void OnDestroy() {
            audioInst.Stop(0);
        }
    }

    /// <summary>
    /// Returns the config for an id or null; a null result makes the play calls return the empty
    /// instance.
    /// </summary>
    public delegate AudioConfig DelegateGetAudioConfig(string id);
}
