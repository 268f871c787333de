/*
 * Bridges SoundMgr's sound-event table to the AudioField on the same object. Start initializes
 * SoundMgr, then installs GetAudioConfig as the field's getAudioConfig callback, which turns an
 * event id into an AudioConfig.
 */
using UnityEngine;

[RequireComponent(typeof(AudioField))]
public class AudioFieldJunction : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        SoundMgr.instance.Initialize();
        AudioField af = GetComponent<AudioField>();
        af.getAudioConfig = GetAudioConfig;
    }

    /// <summary>
    /// Returns null when the id has no event or no clip resolves. Random events pick a clip anew on
    /// each call.
    /// </summary>
    AudioConfig GetAudioConfig(string id)
    {
        SoundEvent evt = SoundMgr.instance.GetSoundEvent(id);
        if (evt == null)
        {
            return null;
        }
        AudioClip clip = SoundMgr.instance.GetAudioClip(id);
        if (clip == null)
        {
            return null;
        }

        AudioConfig ret = new AudioConfig();
        ret.id = id;
        ret.clip = clip;
        ret.mixerGroup = SoundMgr.GetAudioMixerGroup(evt.mixer);
        ret.loop = evt.loop;
        ret.minDist = evt.minDist;
        ret.maxDist = evt.maxDist;
        ret.priority = evt.priority;
        ret.bankName = evt.bankName;
        ret.spatialBlend = evt.spatial_blend;
        ret.volume = evt.volume;
        return ret;
    }
}
