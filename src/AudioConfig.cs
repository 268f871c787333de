/*
 * Holds the settings for one sound id; AudioField overwrites bankSize from its bank tables before
 * the config is played.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioConfig {

    public string id;
    public AudioClip clip;
    public AudioMixerGroup mixerGroup;
    public int bankSize = 1;
    public bool loop;
    public float minDist;
    public float maxDist;
    public int priority;
    public string bankName;
    public float spatialBlend;
    public float volume;
}
