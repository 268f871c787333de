using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using M = SoundMgr.Mixer;

namespace Game.Tests
{
    public class SoundTests
    {
        static AudioProbe[] probes;

        static AudioField Field(int ui = 2)
        {
            Scene.Clear();
            var go = new GameObject("field");
            go.SetActive(false);
            var f = go.AddComponent<AudioField>();
            f.bankNames = new[] { "ui" };
            f.bankSize = new[] { ui };
            go.AddComponent<AudioFieldJunction>();
            probes = new[] { 10, -20 }.Select(x => Child(go, new Vector3(x, 0, 0)).AddComponent<AudioProbe>()).ToArray();
            go.SetActive(true);
            EngineHost.Step();
            return f;
        }

        static GameObject Child(GameObject p, Vector3 pos)
        {
            var go = new GameObject("c");
            go.transform.SetParent(p.transform, false);
            go.transform.position = pos;
            return go;
        }

        static int Bank(Component c, string n) => c.GetComponentsInChildren<AudioSource>().Count(s => s.name.StartsWith("_bank " + n));

        static int Playing(Component c) => c.GetComponentsInChildren<AudioSource>().Count(s => s.isPlaying);

        [Fact]
        public void SoundMgrInitializesVolumesTableAndMutes()
        {
            Scene.Clear();
            InstanceTemplate<SoundMgr>.DestoryInstance();
            PlayerPrefs.SetFloat("Vol1", 0.5f);
            var m = SoundMgr.instance;
            m.Initialize();
            float db;
            SoundMgr.GetMixer().GetFloat("VolSFX", out db);
            Assert.Equal(-30f, db);
            Assert.Equal(1f, m.GetVolume(M.Music));
            m.SetVolume(M.Music, 0.25f);
            m.SetVolumeWithoutSave(M.Music, 0.5f);
            m.Initialize();
            Assert.Equal(0.5f, m.GetVolume(M.Music));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("Vol0"));

            Assert.Null(m.GetSoundEvent("none"));
            Assert.Equal("s_screen_shift", m.GetAudioClip("s_screen_shift").name);
            var names = Enumerable.Range(0, 20).Select(i => m.GetAudioClip("s_random").name).Distinct().OrderBy(n => n);
            Assert.Equal(new[] { "s_random_a", "s_random_b" }, names);
            Assert.Equal("Music", SoundMgr.GetAudioMixerGroup("Music").name);
            Assert.Equal("Master", SoundMgr.GetAudioMixerGroup("Master").name);
            Assert.Null(SoundMgr.GetAudioMixerGroup("none"));

            var e = m.GetSoundEvent("s_loop");
            m.DlcFileUpdated("Other.pack", new[] { "sound/sdd" });
            m.DlcFileUpdated("Sound_Mandatory.pack", new[] { "sound/other" });
            Assert.Same(e, m.GetSoundEvent("s_loop"));
            m.DlcFileUpdated("Sound_Mandatory.pack", new[] { "sound/other", "sound/sdd" });
            Assert.NotSame(e, m.GetSoundEvent("s_loop"));

            float seen = -1, at = 0;
            IEnumerator Inner() { seen = m.GetVolume(M.SFX); at = Time.time; yield return null; }
            var f = Field();
            f.StartCoroutine(m.MuteAWhile(M.SFX, Inner()));
            EngineHost.Step(40);
            Assert.Equal(0f, seen);
            Assert.InRange(at, 0.25f, 0.3f);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("Vol1"));
            Assert.Equal(0.5f, m.GetVolume(M.SFX));
        }

        [Fact]
        public void FieldPlaysThroughProbes()
        {
            var f = Field();
            var a = AudioField.Play("s_screen_shift");
            Assert.Same(f.GetComponent<AudioProbe>(), a.probe);
            Assert.True(a.isPlaying);
            Assert.Same(SoundMgr.GetAudioMixerGroup("SFX"), a.source.outputAudioMixerGroup);
            Assert.Same(probes[0], AudioField.PlayAtPos("s_screen_shift", new Vector3(9, 0, 0)).probe);
            var pivot = new GameObject("p");
            pivot.transform.position = new Vector3(-19, 0, 0);
            Assert.Same(probes[1], AudioField.PlayAtPivot("s_random", pivot.transform).probe);
            Assert.Same(AudioProbe.emptyAudioInst, AudioField.Play("none"));
            Assert.Same(AudioProbe.emptyAudioInst, AudioField.Play("s_no_clip"));
            EngineHost.Step(20);
            var loop = AudioField.PlayAtPivot("s_loop", pivot.transform);
            Assert.Same(probes[0], loop.probe);
            EngineHost.Step();
            Assert.False(loop.isPlaying);
            Assert.Equal(1, Playing(probes[1]));
            pivot.transform.position = new Vector3(9, 0, 0);
            EngineHost.Step(30);
            Assert.Equal(1, Playing(probes[0]));
            Assert.Equal(0, Playing(probes[1]));
            Object.Destroy(pivot);
            EngineHost.Step();
            Assert.Equal(0, Playing(f));
            Object.Destroy(f.gameObject);
            EngineHost.Step();
            Assert.Same(AudioProbe.emptyAudioInst, AudioField.Play("s_screen_shift"));
        }

        [Fact]
        public void ProbeBanksReuseStealAndShrink()
        {
            var f = Field(4);
            var c = AudioField.Play("s_random");
            var a = AudioField.Play("s_screen_shift");
            AudioField.Play("s_screen_shift");
            AudioField.Play("s_screen_shift");
            Assert.Equal(4, Bank(f, "ui"));
            var l = AudioField.Play("s_loop");
            Assert.False(AudioField.Play("s_loop").isPlaying);
            Assert.Equal(1, Bank(f, "loop"));
            var cs = c.source;
            Assert.Same(cs, AudioField.Play("s_screen_shift").source);
            Assert.True(l.isPlaying);
            EngineHost.Step(20);
            Assert.Null(a.source);
            var e = AudioField.Play("s_screen_shift");
            Assert.Equal(4, Bank(f, "ui"));
            e.Pause();
            Assert.False(e.isPlaying);
            e.Resume();
            Assert.True(e.isPlaying);
            e.Stop();
            Assert.False(e.isPlaying);
            EngineHost.Step();

            var g = AudioField.Play("s_screen_shift");
            AudioField.Play("s_screen_shift");
            AudioField.Play("s_screen_shift");
            f.bankSize[0] = 2;
            AudioField.Play("s_screen_shift");
            Assert.Null(g.source);
            EngineHost.Step();
            Assert.Equal(2, Bank(f, "ui"));
            Assert.Equal(3, Playing(f));
        }

        [Fact]
        public void ComponentsPlayTheirSounds()
        {
            var f = Field(8);
            var go = new GameObject("s");
            go.SetActive(false);
            go.AddComponent<AudioFieldSource>().id = "s_screen_shift";
            go.AddComponent<ButtonSound>().id = "s_screen_shift";
            var anim = go.AddComponent<Animator>();
            var st = ScriptableObject.CreateInstance<AnimatorSound>();
            st.playOnEnter = true;
            st.idEnter = st.idExit = "s_screen_shift";
            anim.behaviours.Add(st);
            var snd = go.AddComponent<AnimationSound>();
            go.SetActive(true);
            Assert.Equal(1, Playing(f));
            var q = new GameObject("q");
            q.SetActive(false);
            q.AddComponent<AudioFieldSource>().playOnAwake = false;
            q.SetActive(true);
            Assert.Equal(1, Playing(f));
            go.GetComponent<Button>().onClick.Invoke();
            go.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(3, Playing(f));
            st.OnStateEnter(anim, default, 0);
            st.OnStateExit(anim, default, 0);
            Assert.Equal(4, Playing(f));

            snd.Event_PlayBackgroundMusic("s_loop");
            snd.Event_PauseBackgroundMusic();
            EngineHost.Step(20);
            Assert.Equal(0, Playing(f));
            snd.Event_ResumeBackgroundMusic();
            Assert.Equal(1, Playing(f));
        }
    }
}
