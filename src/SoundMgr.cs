/*
 * Loads sound events from a JSON asset into a table keyed by id and serves them to callers. It
 * resolves each event's clip, picking at random for random types, and its mixer group. Master
 * volumes for the Music and SFX mixers map a 0..1 level onto exposed mixer parameters in decibels
 * and persist in PlayerPrefs. Initialize must run before any lookup, since ReadSDD creates the
 * table, and a matching downloaded bundle file reloads it.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;
using common;

/// <summary>
/// Settings for one sound id; type decides both looping and random clip choice. ReadSDD assigns
/// every field from JSON, so these defaults only hold for events built in code.
/// </summary>
public class SoundEvent
{
    public enum Type
    {
        ONCE = 0,
        LOOP = 1,
        RANDOM = 2,
        RANDOM_LOOP = 3,
        _UNKNOWN
    }

    public string id;
    public Type type = Type._UNKNOWN;
    public string[] files;
    public float volume = 1.0f;
    public float minDist = 1f;
    public float maxDist = 500f;
    public float spatial_blend;
    public int priority = 128;
    public float minPitch = 1f;
    public float maxPitch = 1f;
    public string mixer;
    public bool random
    {
        get
        {
            return type == Type.RANDOM || type == Type.RANDOM_LOOP;
        }
    }
    public bool loop
    {
        get
        {
            return type == Type.LOOP || type == Type.RANDOM_LOOP;
        }
    }

    public string bankName;
}

public class SoundMgr : InstanceTemplate<SoundMgr>
{
    /// <summary>
    /// Enum names build the exposed mixer parameter names (VolMusic, VolSFX), and _COUNT bounds the
    /// restore loop in Initialize.
    /// </summary>
    public enum Mixer
    {
        Music = 0, SFX,
        _COUNT
    }
    Dictionary<string, SoundEvent> ids;
    const float kMinVolume = -60.0f;
    const string SDD_PATH = "sound/sdd";

    bool inited;

    static AudioMixer mixer;
    


    /// <summary>
    /// Maps level to decibels as -60 * (1 - level): 1 gives 0 dB, 0.5 gives -30 dB and 0 gives -60
    /// dB. The level is saved under Vol plus the enum number, e.g. Vol0 for Music.
    /// </summary>
    public void SetVolume(Mixer mixer, float volume)
    {
        string group = "Vol" + mixer.ToString();
        GetMixer().SetFloat(group, kMinVolume * (1f - volume));
        PlayerPrefs.SetFloat("Vol" + (int)mixer, volume);
        PlayerPrefs.Save();
    }

    public void SetVolumeWithoutSave(Mixer mixer, float volume)
    {
        string group = "Vol" + mixer.ToString();
        GetMixer().SetFloat(group, kMinVolume * (1f - volume));
    }
    public float GetVolume(Mixer mixer)
    {
        string group = "Vol" + mixer.ToString();
        float volume;
        GetMixer().GetFloat(group, out volume);
        // Inverts the SetVolume mapping, so -30 dB reads back as 0.5; values below -60 dB clamp to
        // 0.
        return (1f - Mathf.Clamp01(volume / kMinVolume));
    }

    /// <summary>
    /// Fades down at two volume units per second, runs doSomething as a nested coroutine, then
    /// fades back to the starting level. Every step goes through SetVolume, so intermediate levels
    /// are also written to PlayerPrefs.
    /// </summary>
    public IEnumerator MuteAWhile(Mixer mixer, IEnumerator doSomething)
    {
        float maxVolume = GetVolume(mixer);
        float currentVolume = maxVolume;
        while (currentVolume > 0)
        {
            currentVolume -= Time.deltaTime / 0.5f;
            currentVolume = currentVolume < 0f ? 0f : currentVolume;
            SetVolume(mixer, currentVolume);
            yield return null;
        }
        yield return doSomething;
        while (currentVolume < maxVolume)
        {
            currentVolume += Time.deltaTime / 0.5f;
            currentVolume = currentVolume > maxVolume ? maxVolume : currentVolume;
            SetVolume(mixer, currentVolume);
            yield return null;
        }
    }

    public void Initialize()
    {
        if (!inited)
        {
            ReadSDD();
            inited = true;
            for (Mixer i = Mixer.Music; i < Mixer._COUNT; ++i)
            {
                // Restores each mixer's saved level, defaulting to full volume when none was
                // stored.
                SetVolume(i, PlayerPrefs.GetFloat("Vol" + (int)i, 1f));
            }
        }
    }

    /// <summary>
    /// Rebuilds the table from scratch, so a reload drops ids no longer present. If the asset
    /// doesn't load, the table stays empty and every lookup returns null; a repeated id makes Add
    /// throw.
    /// </summary>
    void ReadSDD()
    {
        ids = new Dictionary<string, SoundEvent>();
        TextAsset ta = ResCacheMgr.instance.Load<TextAsset>(SDD_PATH, true, false);
        if (ta == null)
        {
            return;
        }
        JSONClass jc = JSON.ParseFromBytes(ta.bytes) as JSONClass;

        JSONArray arr = jc["events"].AsArray;

        foreach (JSONNode jn in arr)
        {
            SoundEvent e = new SoundEvent();
            e.id = (string)jn["id"];
            e.type = (SoundEvent.Type)jn["type"].AsInt;
            // An empty file field yields null files; otherwise names are split on commas exactly
            // as written.
            e.files = jn["file"].Value.Equals(string.Empty) ? null : jn["file"].Value.Split(new char[] { ',' });
            e.volume = jn["volume"].AsFloat;
			e.spatial_blend = jn["spatial_blend"].AsFloat;
            e.minDist = jn["minDist"].AsFloat;
            e.maxDist = jn["maxDist"].AsFloat;
            e.minPitch = jn["minPitch"].AsFloat;
            e.maxPitch = jn["maxPitch"].AsFloat;
            e.priority = jn["priority"].AsInt;
            e.mixer = (string)jn["mixer"];
            e.bankName = (string)jn["bankName"];
            ids.Add(e.id, e);
        }
    }


    public void DlcFileUpdated(string bundleName, string[] files)
    {
        if (bundleName != "Sound_Mandatory.pack")
        {
            return;
        }

        for (int i = 0; i < files.Length; ++i)
        {
            if (files[i] == SDD_PATH)
            {
                ReadSDD();
                break;
            }
        }
    }



    public SoundEvent GetSoundEvent(string id)
    {
        SoundEvent e = null;
        if (!ids.TryGetValue(id, out e))
        {
        }

        return e;
    }

    public AudioClip GetAudioClip(string id)
    {
        SoundEvent evt = SoundMgr.instance.GetSoundEvent(id);
        // An event with an empty file field has no clip.
        if (evt == null || evt.files == null)
        {
            return null;
        }


        int index = 0;
        if (evt.random)
        {
            // Integer Range excludes its upper bound, so every file index can be picked and none
            // past the end.
            index = UnityEngine.Random.Range(0, evt.files.Length);
        }
        string file = evt.files[index];
        return ResCacheMgr.instance.Load<AudioClip>(file, true, false);
    }

    public static AudioMixer GetMixer()
    {
        if (mixer == null)
        {
            mixer = ResCacheMgr.instance.Load<AudioMixer>("Sound/AudioMixer", true, false);
        }
        return mixer;
    }

    static Dictionary<string, AudioMixerGroup> cachedMixerGroups = new Dictionary<string, AudioMixerGroup>();

    /// <summary>
    /// Caches only successful lookups and takes the first match. With no match, null is returned
    /// and the search repeats on the next call.
    /// </summary>
    public static AudioMixerGroup GetAudioMixerGroup(string id)
    {
        AudioMixerGroup group;
        if (!cachedMixerGroups.TryGetValue(id, out group))
        {
            AudioMixer mixer = SoundMgr.GetMixer();
            AudioMixerGroup[] mixerGroups = mixer.FindMatchingGroups(id);
            if (mixerGroups != null) {
                if (mixerGroups.Length > 0) {
                    group = mixerGroups[0];
                    cachedMixerGroups.Add(id, group);
                }
            }
        }
        return group;
    }
}
