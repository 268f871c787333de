/*
 * Checks SoundMgr volumes, its sound table and mixer groups, and playback through AudioField,
 * AudioProbe banks and the components that play sounds. Field builds an inactive
 * AudioFieldJunction object with a "ui" bank of the given size and two child probes at x=10 and
 * x=−20. It then activates the object and steps once so setup runs. The static AudioField.Play
 * calls pick a probe and a pooled AudioSource from it, and Playing counts the AudioSources under a
 * component, only those playing unless all is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using M = SoundMgr.Mixer;

namespace Game.Tests;

public class SoundTests
{
    const string S = "s_screen_shift";
    /// <summary>
    /// Rebuilt by every Field call; index 0 is the probe at x=10 and index 1 the probe at x=−20.
    /// </summary>
    static AudioProbe[] probes;

    static AudioField Field(int ui = 2, bool boot = true)
    {
        if (boot)
        {
            // The SoundMgr singleton is destroyed before the DLC boot, so volumes and the sound
            // table are loaded again.
            SoundMgr.DestroyInstance();
            Scene.BootDlc();
        }
        var go = new GameObject("field");
        go.SetActive(false);
        var f = go.AddComponent<AudioFieldJunction>().GetComponent<AudioField>();
        f.bankNames = new[] { "ui" };
        f.bankSize = new[] { ui };
        probes = new[] { 10, -20 }.Select(x =>
        {
            var p = new GameObject("c").transform;
            p.position = new Vector3(x, 0, 0);
            p.SetParent(go.transform);
            return p.gameObject.AddComponent<AudioProbe>();
        }).ToArray();
        go.SetActive(true);
        EngineHost.Step();
        return f;
    }

    static AudioProbe.AudioInstance P(string id = S) => AudioField.Play(id);

    static int Playing(Component c, bool all = false) => c.GetComponentsInChildren<AudioSource>().Count(s => all || s.isPlaying);

    [Fact]
    public void SoundMgrVolumesTableAndMute()
    {
        InstanceTemplate<SoundMgr>.DestroyInstance();
        Scene.BootDlc();
        // A value of 0.5 stored under Vol1 before Initialize shows up on the mixer as −30 dB for
        // VolSFX.
        PlayerPrefs.SetFloat("Vol1", 0.5f);
        var m = SoundMgr.instance;
        m.Initialize();
        SoundMgr.GetMixer().GetFloat("VolSFX", out float db);
        Assert.Equal(-30f, db);
        Assert.Equal(1f, m.GetVolume(M.Music));
        // SetVolume saves 0.25, and SetVolumeWithoutSave changes only the live value. After
        // another Initialize the live volume is still 0.5 while the saved one is 0.25.
        m.SetVolume(M.Music, 0.25f);
        m.SetVolumeWithoutSave(M.Music, 0.5f);
        m.Initialize();
        Assert.Equal(0.5f, m.GetVolume(M.Music));
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("Vol0"));

        // An event is added by reflection under "s_no_file" with no clip behind it, so
        // GetAudioClip must return null for it.
        Assert.Null(m.GetSoundEvent("none"));
        ((Dictionary<string, SoundEvent>)typeof(SoundMgr).GetField("ids", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m))["s_no_file"] = new SoundEvent();
        Assert.Null(m.GetAudioClip("s_no_file"));
        Assert.Equal(S, m.GetAudioClip(S).name);
        // Twenty draws of "s_random" must produce both variants.
        var clips = Enumerable.Range(0, 20).Select(i => m.GetAudioClip("s_random").name);
        Assert.Equal(new[] { "s_random_a", "s_random_b" }, clips.Distinct().Order());
        Assert.Equal("Master", SoundMgr.GetAudioMixerGroup("Master").name);
        Assert.Null(SoundMgr.GetAudioMixerGroup("none"));

        var e = m.GetSoundEvent(S);
        // The cached event is replaced only when the pack is Sound_Mandatory.pack and the updated
        // paths include "sound/sdd".
        m.DlcFileUpdated("Other.pack", new[] { "sound/sdd" });
        m.DlcFileUpdated("Sound_Mandatory.pack", new[] { "sound/x" });
        Assert.Same(e, m.GetSoundEvent(S));
        m.DlcFileUpdated("Sound_Mandatory.pack", new[] { "sound/x", "sound/sdd" });
        Assert.NotSame(e, m.GetSoundEvent(S));

        // MuteAWhile runs the inner routine with SFX at 0 after 0.25 to 0.3 seconds, then restores
        // the live volume to 0.5 without changing the saved value.
        float seen = -1, at = 0;
        IEnumerator Inner() { seen = m.GetVolume(M.SFX); at = Time.time; yield return null; }
        var f = Field(2, false);
        float t = Time.time;
        f.StartCoroutine(m.MuteAWhile(M.SFX, Inner()));
        EngineHost.Step(40);
        Assert.Equal(0f, seen);
        Assert.InRange(at - t, 0.25f, 0.3f);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Vol1"));
        Assert.Equal(0.5f, m.GetVolume(M.SFX));
    }

    [Fact]
    public void FieldPlaysThroughProbes()
    {
        var f = Field();
        // A plain Play uses the field's own probe and routes output to the SFX mixer group.
        var a = P();
        Assert.Same(f.GetComponent<AudioProbe>(), a.probe);
        Assert.Same(SoundMgr.GetAudioMixerGroup("SFX"), a.source.outputAudioMixerGroup);
        // The probe nearest to the position or pivot is chosen: x=9 picks the probe at 10, and
        // x=−19 picks the probe at −20.
        Assert.Same(probes[0], AudioField.PlayAtPos(S, new Vector3(9, 0, 0)).probe);
        var pivot = new GameObject("p").transform;
        pivot.position = new Vector3(-19, 0, 0);
        Assert.Same(probes[1], AudioField.PlayAtPivot("s_random", pivot).probe);
        var none = AudioProbe.emptyAudioInst;
        // An unknown id and an id without a clip both return the shared empty instance.
        Assert.Same(none, P("none"));
        Assert.Same(none, P("s_no_clip"));
        EngineHost.Step(20);

        // The looping sound reports the probe at x=10 and is not playing, while one source plays
        // under the probe at −20. After the pivot moves to x=9, the playing source is under the
        // probe at 10.
        var loop = AudioField.PlayAtPivot("s_loop", pivot);
        Assert.Same(probes[0], loop.probe);
        EngineHost.Step();
        Assert.False(loop.isPlaying);
        Assert.Equal(1, Playing(probes[1]));
        pivot.position = new Vector3(9, 0, 0);
        EngineHost.Step(30);
        Assert.Equal(1, Playing(probes[0]));
        // Destroying the pivot stops the sound. Once the field is destroyed, or a new field
        // without probes exists, Play returns the empty instance.
        Object.Destroy(pivot.gameObject);
        EngineHost.Step();
        Assert.Equal(0, Playing(f));
        Object.Destroy(f.gameObject);
        EngineHost.Step();
        Assert.Same(none, P());
        // An AudioField added without probes still leaves Play returning the empty instance.
        new GameObject("f").AddComponent<AudioField>();
        Assert.Same(none, P());
    }

    [Fact]
    public void ProbeBanksReuseStealAndShrink()
    {
        // Four plays fill the bank of four sources.
        var f = Field(4);
        var c = P();
        var a = P();
        P();
        P();
        Assert.Equal(4, Playing(f, true));
        // The loop takes a fifth source, and a second identical loop does not play.
        var l = P("s_loop");
        Assert.False(P("s_loop").isPlaying);
        Assert.Equal(5, Playing(f, true));
        // The next play takes over the oldest one-shot's source and clears c.source, while the
        // loop keeps its own.
        Assert.Same(c.source, P().source);
        Assert.Null(c.source);
        Assert.True(l.isPlaying);
        // After 20 frames, a's finished sound no longer holds a source.
        EngineHost.Step(20);
        Assert.Null(a.source);

        var g = P();
        P();
        P();
        // Shrinking the bank to 2 and playing again takes g's source; one frame later three
        // sources remain, all playing.
        f.bankSize[0] = 2;
        P();
        Assert.Null(g.source);
        EngineHost.Step();
        Assert.Equal(3, Playing(f, true));
        Assert.Equal(3, Playing(f));
    }

    [Fact]
    public void ComponentsPlayTheirSounds()
    {
        // Only the AudioFieldSource with playOnAwake left on starts when the object is activated.
        var f = Field(8);
        var go = new GameObject("s");
        go.SetActive(false);
        go.AddComponent<AudioFieldSource>().id = S;
        // playOnAwake is switched off, so this source stays silent when the object becomes active.
        var quiet = go.AddComponent<AudioFieldSource>();
        quiet.id = S;
        quiet.playOnAwake = false;
        // The Button that ButtonSound uses adds one playing sound per click, so two clicks raise
        // the count from 1 to 3.
        go.AddComponent<ButtonSound>().id = S;
        var anim = go.AddComponent<Animator>();
        var st = ScriptableObject.CreateInstance<AnimatorSound>();
        st.playOnEnter = true;
        st.idEnter = st.idExit = S;
        anim.behaviours.Add(st);
        var snd = go.AddComponent<AnimationSound>();
        go.SetActive(true);
        Assert.Equal(1, Playing(f));
        var click = go.GetComponent<Button>().onClick;
        click.Invoke();
        click.Invoke();
        Assert.Equal(3, Playing(f));
        // Calling the state's enter and exit together adds one more playing sound.
        st.OnStateEnter(anim, default, 0);
        st.OnStateExit(anim, default, 0);
        Assert.Equal(4, Playing(f));

        // Pausing background music leaves nothing playing after 20 frames, and resuming brings
        // back exactly one playing source.
        snd.Event_PlayBackgroundMusic("s_loop");
        snd.Event_PauseBackgroundMusic();
        EngineHost.Step(20);
        Assert.Equal(0, Playing(f));
        snd.Event_ResumeBackgroundMusic();
        Assert.Equal(1, Playing(f));
    }
}
