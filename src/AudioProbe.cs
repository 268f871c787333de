/*
 * Plays AudioConfigs on pooled AudioSources, grouped into banks by bankName; each bank is a set of
 * child objects sized by the config's bankSize. Play takes a free source, or for one-shots steals
 * the oldest playing one, and returns an AudioInstance handle. Each frame, Update returns finished
 * sources to the free queue and detaches them from their handles. A recycled or stolen source
 * leaves its old handle inert, so a handle is only meaningful while its sound is still playing.
 */
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;

public class AudioProbe : MonoBehaviour
{
    /// <summary>
    /// Once source is null, Pause, Resume and Stop do nothing and isPlaying reads false.
    /// </summary>
    public class AudioInstance
    {
        public AudioConfig config;
        public AudioProbe probe;
        public AudioSource source;
        /// <summary>
        /// Update keeps paused instances in the playing list, since a paused AudioSource reports
        /// isPlaying false and would otherwise be recycled.
        /// </summary>
        public bool paused;

        public AudioInstance(AudioSource source, AudioProbe probe, AudioConfig config)
        {
            this.probe = probe;
            this.source = source;
            this.config = config;
        }

        /// <summary>
        /// Copies the source, probe and config but not the paused flag.
        /// </summary>
        public AudioInstance(AudioInstance other)
        {
            this.probe = other.probe;
            this.source = other.source;
            this.config = other.config;
        }

        public bool isPlaying
        {
            get
            {
                if (source != null)
                {
                    return source.isPlaying;
                }
                return false;
            }
        }

        public void Pause()
        {
            if (source != null)
            {
                source.Pause();
                paused = true;
            }
        }

        public void Resume()
        {
            if (source != null)
            {
                source.UnPause();
                paused = false;
            }
        }

        public void Stop(float stopTime = 0)
        {
            if (source != null)
            {
                // Clearing paused lets Update recycle the source on its next pass.
                paused = false;
                if (stopTime == 0)
                {
                    source.Stop();
                }
                else
                {
                    source.Stop();
                }
            }
        }
    }

    /// <summary>
    /// playingSources keeps play order, oldest first, which decides what gets stolen; maxBankSize
    /// records the last bankSize applied.
    /// </summary>
    class Bank
    {
        public List<AudioInstance> playingSources;
        public Queue<AudioSource> standbySources;
        public int maxBankSize;

    }
    /// <summary>
    /// A handle with no source, whose methods all do nothing.
    /// </summary>
    public static readonly AudioInstance emptyAudioInst = new AudioInstance(null, null, null);

    Dictionary<string, Bank> audioBank = new Dictionary<string, Bank>();

    /// <summary>
    /// Scratch list swapped with each bank's playing list in Update, so no list is allocated per
    /// frame.
    /// </summary>
    List<AudioInstance> temp = new List<AudioInstance>();

    /// <summary>
    /// Creates the bank on first use of its name. Later calls shrink it when a config asks for
    /// fewer sources, while a larger bankSize only updates maxBankSize without adding sources.
    /// </summary>
    Bank UpdateAudioClipBank(AudioConfig audio)
    {
        Bank bank;
        if (!audioBank.TryGetValue(audio.bankName, out bank))
        {
            bank = new Bank();
            bank.maxBankSize = audio.bankSize;
            bank.playingSources = new List<AudioInstance>();
            bank.standbySources = new Queue<AudioSource>();
            for (int i = 0; i < audio.bankSize; i++)
            {
                GameObject go = new GameObject("_bank " + audio.bankName + " " + i);
                go.transform.SetParent(this.transform, false);
                AudioSource asource = go.AddComponent<AudioSource>();
                bank.standbySources.Enqueue(asource);
            }
            audioBank.Add(audio.bankName, bank);
        }
        else
        {
            if (bank.maxBankSize > audio.bankSize)
            {
                // Example: size 4 shrinking to 2 with 3 playing and 1 free gives 1, so every free
                // source and the oldest playing one are destroyed, leaving 2 playing.
                int removeBankSourceCount = bank.playingSources.Count - audio.bankSize;
                if (removeBankSourceCount > 0)
                {
                    foreach (AudioSource s in bank.standbySources)
                    {
                        Destroy(s.gameObject);
                    }

                    bank.standbySources.Clear();

                    for (int i = 0; i < removeBankSourceCount; i++)
                    {
                        AudioInstance inst = bank.playingSources[0];
                        bank.playingSources.RemoveAt(0);
                        AudioSource asource = inst.source;
                        inst.source = null;
                        Destroy(asource.gameObject);
                    }
                }
                else
                {
                    // Example: 1 playing and 3 free shrinking to 2 gives 2, so two free sources
                    // are destroyed.
                    removeBankSourceCount = bank.playingSources.Count + bank.standbySources.Count - audio.bankSize;
                    for (int i = 0; i < removeBankSourceCount; i++)
                    {
                        AudioSource asource = bank.standbySources.Dequeue();
                        Destroy(asource.gameObject);
                    }
                }
            }
            bank.maxBankSize = audio.bankSize;
        }

        return bank;
    }

    void SetupAudioSource(AudioSource s, AudioConfig audio)
    {
        s.clip = audio.clip;
        s.loop = audio.loop;
        s.minDistance = audio.minDist;
        s.maxDistance = audio.maxDist;
        s.priority = audio.priority;
        s.spatialBlend = audio.spatialBlend;
        s.volume = audio.volume;
        s.outputAudioMixerGroup = audio.mixerGroup;
        // Zero Doppler keeps the pitch from shifting when the source or listener moves.
        s.dopplerLevel = 0;
    }

    public AudioInstance Play(AudioConfig audio)
    {
        Bank bank = UpdateAudioClipBank(audio);
        // Order of preference: a free source, then nothing for looping sounds, then stealing the
        // oldest playing source.
        if (bank.standbySources.Count > 0)
        {
            AudioSource asource = bank.standbySources.Dequeue();
            AudioInstance ret = new AudioInstance(asource, this, audio);
            bank.playingSources.Add(ret);

            SetupAudioSource(asource, audio);
            asource.Play();
            return ret;
        }
        else if (audio.loop)
        {
            // The returned handle has no source and is not tracked, so nothing plays.
            return new AudioInstance(null, this, audio);
        }
        else
        {

            AudioInstance inst = bank.playingSources[0];
            bank.playingSources.RemoveAt(0);

            inst.Stop();

            // The new caller gets its own handle; the old owner's handle now does nothing.
            AudioInstance ret = new AudioInstance(inst);
            inst.source = null;
            SetupAudioSource(ret.source, audio);
            ret.source.Play();

            bank.playingSources.Add(ret);

            return ret;
        }
    }

    void ResetAudioSource(AudioSource s)
    {
        s.clip = null;
        s.loop = false;
        s.minDistance = 1;
        s.maxDistance = 500;
        s.priority = 128;
        s.spatialBlend = 0;
        s.volume = 1;
        s.outputAudioMixerGroup = null;
    }

    // Update is called once per frame
    void Update()
    {
        // An instance whose source stopped without being paused gives the source back to the free
        // queue, reset to defaults, and loses it from its handle.
        foreach (KeyValuePair<string, Bank> pairs in audioBank)
        {
            Bank bank = pairs.Value;

            foreach (AudioInstance inst in bank.playingSources)
            {
                if (inst.source.isPlaying || inst.paused)
                {
                    temp.Add(inst);
                }
                else
                {
                    bank.standbySources.Enqueue(inst.source);
                    ResetAudioSource(inst.source);
                    inst.source = null;
                }
            }
            bank.playingSources.Clear();

            // The kept instances become the bank's list, and the cleared list becomes temp for the
            // next bank.
            var _t = bank.playingSources;
            bank.playingSources = temp;
            temp = _t;
        }
    }

    /// <summary>
    /// Draws one red sphere of radius 20 at the probe when any bank has a playing instance,
    /// stopping at the first such bank.
    /// </summary>
    void OnDrawGizmos()
    {
        foreach (KeyValuePair<string, Bank> pairs in audioBank)
        {
            Bank bank = pairs.Value;

            if (bank.playingSources.Count > 0)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, 20);
                return;
            }
        }
    }
}
