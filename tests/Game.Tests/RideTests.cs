/*
 * Scene-level checks of the rider Agent and of the track, camera, rendering and block-material
 * components around it. Rider() boots the scene, replaces the Lua AgentMsgReceiver.OnMessage with
 * a delegate that appends each message and argument to ev, lays a Ground floor and builds the
 * Agent. Tests then drive the rider through the static *_Lua calls and compare ev with the
 * expected event sequence. Go tags each object with its own name so it can be found by tag later.
 * Make adds a component while its object is inactive, so fields set in the callback are in place
 * when the component starts.
 */
using System;
using System.Linq;
using lua;
using UnityEngine;
using Xunit;
using static Agent;
using static UnityEngine.EngineHost;
using static Xunit.Assert;

namespace Game.Tests;

public class RideTests
{
    /// <summary>
    /// Instance field, so each test, run on a new instance by xUnit, starts with an empty event
    /// record.
    /// </summary>
    string ev = "";

    static GameObject Go(string name, GameObject parent = null, params Type[] c)
    {
        var go = new GameObject(name, c);
        // Passing false keeps the new object's local coordinates as they are under the parent.
        go.transform.SetParent(parent?.transform, false);
        go.tag = name;
        return go;
    }

    /// <summary>
    /// The callback runs between AddComponent and activation, so the component's start-up code sees
    /// the assigned fields.
    /// </summary>
    static T Make<T>(Action<T> set, params Type[] c) where T : Component
    {
        var go = Go("M", null, c);
        go.SetActive(false);
        var t = go.AddComponent<T>();
        set(t);
        go.SetActive(true);
        return t;
    }

    /// <summary>
    /// Arguments are compared in pairs (0 with 1, 2 with 3, …) with a tolerance of 0.01; an odd
    /// last element is ignored.
    /// </summary>
    static void Near(params Vector3[] v) => True(Enumerable.Range(0, v.Length / 2).All(i => (v[2 * i] - v[2 * i + 1]).magnitude < 0.01f));

    /// <summary>
    /// World position of current, the rider that the static *_Lua calls act on.
    /// </summary>
    static Vector3 Pos => current.transform.position;

    /// <summary>
    /// Places a trigger collider one unit ahead of the rider and delivers OnTriggerEnter by
    /// message, so the reaction takes effect without waiting for physics contact.
    /// </summary>
    static void Hit(string tag, string name = "X", GameObject parent = null)
    {
        var c = Go(name, parent, typeof(BoxCollider));
        (c.tag, c.transform.position, c.GetComponent<Collider>().isTrigger) = (tag, Pos + Vector3.forward, true);
        current.SendMessage("OnTriggerEnter", c.GetComponent<Collider>());
    }

    /// <summary>
    /// The floor object is named and tagged after the layer and assigned to it.
    /// </summary>
    static void Floor(string layer)
    {
        var g = Go(layer, null, typeof(BoxCollider));
        (g.layer, g.transform.localScale) = (LayerMask.NameToLayer(layer), new Vector3(60, 1, 999));
    }

    /// <summary>
    /// Returns three points a, a+d and a+2d; with the default d all three are equal.
    /// </summary>
    static Vector3[] P(Vector3 a, Vector3 d = default) => new[] { a, a + d, a + 2 * d };

    /// <summary>
    /// One Track is added per inv flag, and all share the same data; a group of two therefore has
    /// length 20 and separators 0.5 and 1.
    /// </summary>
    static TrackGroup Group(Vector3 at, params bool[] inv)
    {
        var tg = Go("Track_Loop").AddComponent<TrackGroup>();
        // Points run along z at 0, 5 and 10, giving a straight track of length 10 with 5-unit
        // cells.
        var d = new Track.Data { points = P(default, Vector3.forward * 5), forwards = P(Vector3.forward), normals = P(Vector3.up), rights = P(Vector3.right), length = 10, cell = 5 };
        (tg.transform.position, tg.trackName, tg.length, tg.normalizedSeperators) = (at, "Loop", 10 * inv.Length, inv.Select((v, i) => (i + 1f) / inv.Length).ToArray());
        // Each flag marks whether its track runs in reverse.
        tg.tracks = inv.Select(v => { var t = tg.gameObject.AddComponent<Track>(); (t.inversed, t.data) = (v, d); return t; }).ToList();
        return tg;
    }

    /// <summary>
    /// The rider starts at (−1,1,0) with forward speed 10, jump speed 40, a one-second jump
    /// cooldown and lateral speed 5.
    /// </summary>
    Agent Rider()
    {
        Scene.Boot();
        ((LuaTable)Init.luaVm.Require("Game.AgentMsgReceiver"))["OnMessage"] = (Action<string, string>)((m, a) => ev += " " + m + a);
        Floor("Ground");
        // The camera is placed here, and RiderRides later checks that it has not moved before the
        // ride starts.
        Camera.main.transform.position = new Vector3(0, 5, -10);
        return Make<Agent>(a =>
        {
            var r = a.gameObject;
            (a.transform.position, a.moveBaseSpeed, a.jumpBaseSpeed, a.jumpBaseCoolDown, a.horizonSpeed) = (new Vector3(-1, 1, 0), 10, 40, 1, 5);
            (a.goMoto, a.goLight, a.fxSpeedLine, a.fxLanding) = (Go("Moto", r, typeof(Animator)), Go("Light", r), Go("Lines", r), Go("Landing", r));
            (a.bottomPoint, a.fxEatCoin, a.prefabExplosion) = (Go("Bottom", r).transform, Prefab(Go("Coin")), Prefab(Go("Boom")));
            // The bottom point sits 0.6 below the rider's centre.
            a.bottomPoint.localPosition = Vector3.down * 0.6f;
        }, typeof(Rigidbody), typeof(Animator), typeof(BoxCollider));
    }

    [Fact]
    public void RiderRides()
    {
        var a = Rider();
        // 30 frames before MoveStart leave the camera where Rider() put it.
        Step(30);
        Equal(new Vector3(0, 5, -10), Camera.main.transform.position);
        // Two lateral moves separated by 30 frames take the rider from x=−1 to x=1 while it covers
        // about 10 units forward.
        MoveStart_Lua();
        HorizontalMove_Lua(1);
        Step(30);
        HorizontalMove_Lua(1);
        Near(new Vector3(1, 1, 10), Pos);
        InRange(TotalDistance_Lua(), 9, 10);
        for (int i = 0; i < 2; i++)
        {
            float t = Time.time;
            // 15 frames into each jump the rider is between 2.2 and 2.4 high, and at least one
            // second passes before it stops jumping.
            Jump_Lua(5);
            Step(15);
            InRange(Pos.y, 2.2, 2.4);
            Scene.StepUntil(() => !CheckJumping_Lua());
            True(Time.time - t >= 1);
            Step(30);
            Near(new Vector3(1, 1, Pos.z), Pos);
        }
        // While paused, z does not change over 10 frames.
        Pause_Lua();
        float z = Pos.z;
        Step(10);
        Equal(z, Pos.z);
        // One physics step of a full second after resuming must not count as a death; the step is
        // set back to 0.02 afterwards.
        Time.fixedDeltaTime = 1;
        Resume_Lua();
        Step();
        DoesNotContain("AE_Die", ev);
        Time.fixedDeltaTime = 0.02f;
        Resume_Lua();
        // Once the rider is below the ground, the next frame hides the moto and spawns an object
        // tagged Boom.
        a.transform.position = Vector3.down * 2;
        Step();
        True(!a.goMoto.activeSelf && GameObject.FindGameObjectWithTag("Boom"));
        z = Pos.z;
        // AE_DieOver is absent after 44 frames and present after the 45th.
        Step(44);
        DoesNotContain("AE_DieOver", ev);
        Step();
        ReSpawnReady_Lua();
        // Respawn readiness places the rider at x=1 and y=3, 16 units behind where it died.
        Near(new Vector3(1, 3, z - 16), Pos);
        ReSpawn_Lua();
        Step(60);
        // Only one AE_Die follows AE_DieOver in the expected record, so the obstacle hit 60 frames
        // after respawn is ignored. The rider keeps its lane, and only the hit 181 frames after
        // respawn produces an event.
        Hit("Obstacle");
        Step(121);
        Near(new Vector3(1, 1, Pos.z), Pos);
        Hit("Obstacle");
        Equal(" AE_HorizontalMove AE_HorizontalMove AE_Jump AE_JumpOver AE_Jump AE_JumpOver AE_Die AE_DieOver AE_Die", ev);
    }

    [Fact]
    public void RiderTriggers()
    {
        var a = Rider();
        var rb = a.GetComponent<Rigidbody>();
        MoveStart_Lua();
        // The Disk hit must remove the disk and spawn the Coin effect, and SpeedUp must raise
        // forward velocity to 40.
        Hit("Disk");
        Hit("SpeedUp");
        Step();
        True(!GameObject.FindGameObjectWithTag("Disk") && GameObject.FindGameObjectWithTag("Coin") && rb.velocity.z == 40);
        // A TrackStart inside a one-track group at y=1 puts the rider on the track, and its light
        // turns off.
        Hit("TrackStart", "S", Group(Vector3.up, false).gameObject);
        float f = Time.fixedTime;
        Step(20);
        False(a.goLight.activeSelf);
        // On the 10-long loop, z is the distance travelled at 40 units per second, modulo 10.
        Near(new Vector3(0, 1, (Time.fixedTime - f) * 40 % 10), Pos);
        // Every TrackEnd brings back the light and a forward speed of 10; an EndLeft name moves
        // the rider to x=−1, and any other name leaves it at x=1.
        foreach (var (end, x) in new[] { ("EndRight", 1), ("Other", 1), ("EndLeft", -1) })
        {
            Hit("TrackEnd", end);
            Step(30);
            True(a.goLight.activeSelf && Pos.x == x && rb.velocity.z == 10);
        }
        // A Tuto object named "Tuto_3" yields AE_Tuto3; the Win event only arrives on the 45th
        // frame after the hit.
        Hit("Tuto", "Tuto_3");
        Hit("Win");
        Step(44);
        DoesNotContain("AE_Win", ev);
        Step();
        Equal(" AE_GainCoin AE_SpeedUp AE_TrackEndLoop AE_Tuto3 AE_Win", ev);
    }

    [Fact]
    public void RiderFalls()
    {
        var a = Rider();
        // The ground is shortened to 60 deep, so a run with a tiny jump goes past its end, beyond
        // z=30, and falls below y=−1.
        GameObject.FindGameObjectWithTag("Ground").transform.localScale = new Vector3(60, 1, 60);
        MoveStart_Lua();
        // 15 frames into a 0.1 jump, vertical velocity is between −0.85 and −0.75.
        Jump_Lua(0.1f);
        Step(15);
        InRange(a.GetComponent<Rigidbody>().velocity.y, -0.85, -0.75);
        Scene.StepUntil(() => ev.Contains("AE_Die"));
        True(Pos.z > 30 && Pos.y < -1);
        ReSpawnReady_Lua();
        ReSpawn_Lua();
        Step(10);
        // Turning the respawned rider upside down counts as a death on the next frame.
        a.transform.rotation = Quaternion.Euler(180, 0, 0);
        Step();
        ReSpawnReady_Lua();
        ReSpawn_Lua();
        // At speed 0.5, a TrackEnd hit gives a third AE_Die.
        a.moveBaseSpeed = 0.5f;
        Hit("TrackEnd");
        Step();
        Equal(" AE_Jump AE_JumpOver AE_Die AE_Die AE_Die", ev);
    }

    [Fact]
    public void TrackGroupPoints()
    {
        // The group holds a forward track and a reversed one, 20 long in all.
        var g = Group(Vector3.up, false, true);
        // 0.65 × 20 = 13 lies 3 units into the reversed second track, which runs back from z=10,
        // so the point is (0,1,7) facing backwards with its right side pointing left. First and
        // last points both lie at (0,1,0).
        True(g.GetInterpolatedPoint(0.65f, out var p, out var f, out var n, out var r));
        Near(new Vector3(0, 1, 7), p, Vector3.back, f, Vector3.up, n, Vector3.left, r, Vector3.up, g.firstPoint, Vector3.up, g.lastPoint);
        True(g.baked && !g.GetInterpolatedPoint(1.5f, out p, out f, out n, out r));
        // 1.5 is outside the group and returns false; 0.5 is the joint at z=10.
        True(g.GetInterpolatedPoint(0.5f, out p, out f, out n, out r));
        Near(new Vector3(0, 1, 10), p);
    }

    [Fact]
    public void OnTrackAgentRides()
    {
        Scene.Clear();
        Floor("Track");
        int calls = 0;
        // The callback counts completed loops of the 10-long single-track group.
        var o = Make<OnTrackAgent>(x => (x.trackGroup, x.onTrackGroupFinished) = (Group(default, false), _ => calls++));
        Step(60);
        Equal(1, o.speed, 3);
        Equal(0, calls);
        Near(new Vector3(0, 0, o.dist), o.transform.position);
        // After 900 more frames the speed has reached 5, the agent has made 6 loops and is about
        // 7.54 into the current one.
        Step(900);
        Equal(5, o.speed);
        Equal(7.54, o.dist, 1);
        Equal(6, calls);
        // Holding mouse button 0 for 30 frames lifts the agent to between 1 and 2.
        SetMouseButton(0, true);
        Step(30);
        InRange(o.transform.position.y, 1, 2);
    }

    [Fact]
    public void OrbitCameraFollows()
    {
        Scene.Clear();
        var t = Go("T").transform;
        // The target starts at the origin, 10 below and 10 ahead of the camera.
        var c = Make<OrbitTrackingCamera>(x => (x.target, x.transform.position, x.transform.rotation) = (t, new Vector3(0, 10, -10), Quaternion.LookRotation(new Vector3(2, -10, 10)))).transform;
        Step();
        t.position = new Vector3(5, 3, 20);
        Step(240);
        // After the target moves to (5,3,20), the camera settles at (5,10,10), that is target +
        // (0,7,−10). Its view direction becomes (2,−7,10): the initial (2,−10,10) raised by the
        // target's 3-unit rise.
        Near(new Vector3(5, 10, 10), c.position, new Vector3(2, -7, 10).normalized, c.forward);
    }

    [Fact]
    public void RenderingFades()
    {
        Scene.Clear();
        var c = Color.red;
        var rd = Make<Rendering>(x => (x.mainCamera, x.lumColor1) = (x.GetComponent<Camera>(), c), typeof(Camera));
        // Setting the target colours to black makes one frame move _LumColor1 1/60 of the way from
        // red to black.
        rd.lumColor1 = rd.fogColor = Color.black;
        Step();
        Equal(Color.Lerp(c, Color.black, 1 / 60f), Shader.GetGlobalColor("_LumColor1"));
        // The reset calls apply the fog, background, track and car colours by the next frame.
        rd.ResetRenderingColor(c, c, c, c, c, c);
        rd.ResetCarColor(Color.green);
        Step();
        Equal(new[] { c, c, c, Color.green }, new[] { RenderSettings.fogColor, rd.mainCamera.backgroundColor, Shader.GetGlobalColor("_TrackColor"), Shader.GetGlobalColor("_CarColor") });
    }

    [Fact]
    public void BlockFaceMaterials()
    {
        Scene.Clear();
        // Standard error is captured so that setup on a block with one face can be shown to log
        // nothing.
        var (o, w, m) = (Console.Error, new System.IO.StringWriter(), new Material((Shader)null));
        Console.SetError(w);
        // With only FaceY, the shared material stays as assigned.
        var e = Make<BuildingBlockRendering>(x => Go("FaceY", x.gameObject, typeof(MeshRenderer)).GetComponent<Renderer>().sharedMaterial = m);
        // With three faces, each face gets its own material, all different from m, carrying the
        // block's scale (2,3,4) and UVScaleX.
        var b = Make<BuildingBlockRendering>(x => Array.ForEach(new[] { "FaceX", "FaceY", "FaceZ" }, n => Go(n, x.gameObject, typeof(MeshRenderer)).GetComponent<Renderer>().sharedMaterial = m));
        b.transform.localScale = new Vector3(2, 3, 4);
        Step();
        Console.SetError(o);
        True(w.ToString() == "" && e.GetComponentInChildren<Renderer>().sharedMaterial == m);
        var ms = b.GetComponentsInChildren<Renderer>().Select(r => r.sharedMaterial).Append(m);
        Equal(4, ms.Distinct().Count());
        Equal(new Vector4(2, 3, 4, 0), ms.First().GetVector("_Scale"));
        Equal(b.UVScaleX, ms.First().GetVector("_UVScale"));
    }

    [Fact]
    public void CommonResourceGives()
    {
        Scene.Clear();
        // One rare colour, no background colours and prefabs tagged A, S and E, in that order.
        var r = Make<CommonResource>(x => (x.rareColor, x.bgColors, x.prefabTracks) = (new[] { Color.red }, new Color[0], new[] { "A", "S", "E" }.Select(n => Prefab(Go(n))).ToArray()));
        // Index 0 gives red, while an index of −1 and an empty background list both fall back to
        // white.
        Equal(new[] { Color.red, Color.white, Color.white }, new[] { r.GetRareColor(0), r.GetRareColor(-1), r.GetBgColor(0) });
        // The start track comes from the second prefab, the end track from the third, and
        // CreateTrack(0) from the first.
        Equal("S E A", string.Join(" ", new[] { r.CreateStartTrack(), r.CreateEndTrack(), r.CreateTrack(0) }.Select(t => t.tag)));
    }
}
