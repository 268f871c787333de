using System;
using System.Linq;
using lua;
using UnityEngine;
using Xunit;
using static Agent;
using static UnityEngine.EngineHost;
using static Xunit.Assert;

namespace Game.Tests
{
    public class RideTests
    {
        string ev = "";

        static GameObject Go(string name, GameObject parent = null, params Type[] c)
        {
            var go = new GameObject(name, c);
            go.transform.SetParent(parent?.transform, false);
            go.tag = name;
            return go;
        }

        static T Make<T>(Action<T> set, params Type[] c) where T : Component
        {
            var go = Go("M", null, c);
            go.SetActive(false);
            var t = go.AddComponent<T>();
            set(t);
            go.SetActive(true);
            return t;
        }

        static GameObject Fx(string n)
        {
            var f = Go(n);
            f.SetActive(false);
            return Prefab(f);
        }

        static void Near(params Vector3[] v)
        {
            for (int i = 0; i < v.Length; i += 2)
            {
                True((v[i] - v[i + 1]).magnitude < 0.01f, v[i] + " " + v[i + 1]);
            }
        }

        static Collider Box(string name, string tag, GameObject parent = null)
        {
            var c = Go(name, parent, typeof(BoxCollider)).GetComponent<BoxCollider>();
            c.tag = tag;
            return c;
        }

        static Collider Hit(string name, string tag, GameObject parent = null)
        {
            var c = Box(name, tag, parent);
            current.gameObject.SendMessage("OnTriggerEnter", c);
            return c;
        }

        static GameObject Floor(string layer)
        {
            var g = Box(layer, layer).gameObject;
            g.layer = LayerMask.NameToLayer(layer);
            (g.transform.localScale, g.transform.position) = (new Vector3(60, 1, 999), Vector3.down / 2);
            return g;
        }

        static Vector3[] P(Vector3 a, Vector3 d = default) => new[] { a, a + d, a + 2 * d, a + 3 * d };

        static TrackGroup Group(Vector3 at, params bool[] inv)
        {
            var g = Go("Track_Loop");
            g.transform.position = at;
            var d = new Track.Data { points = P(Vector3.zero, Vector3.forward * 4), forwards = P(Vector3.forward), normals = P(Vector3.up), rights = P(Vector3.right), length = 10, cell = 4 };
            var tg = g.AddComponent<TrackGroup>();
            (tg.trackName, tg.length) = ("Loop", 10 * inv.Length);
            tg.tracks = inv.Select((v, i) => { var t = Go("T", g).AddComponent<Track>(); (t.transform.localPosition, t.inversed, t.data) = (Vector3.right * 10 * i, v, d); return t; }).ToList();
            tg.normalizedSeperators = tg.tracks.Select((t, i) => (i + 1f) / inv.Length).ToArray();
            return tg;
        }

        Agent Rider()
        {
            Scene.Boot();
            ((LuaTable)Init.luaVm.Require("Game.AgentMsgReceiver"))["OnMessage"] = (Action<string, string>)((m, a) => ev += " " + m + a);
            Floor("Ground");
            var rider = Make<Agent>(a =>
            {
                var r = a.gameObject;
                r.transform.position = new Vector3(-1, 0.5f, 0);
                (a.moveBaseSpeed, a.jumpBaseSpeed, a.jumpBaseCoolDown, a.horizonSpeed) = (10, 10, 1, 5);
                (a.goMoto, a.goLight, a.fxSpeedLine, a.fxLanding) = (Go("Moto", r, typeof(Animator)), Go("Light", r), Go("Lines", r), Go("Landing", r));
                a.bottomPoint = Go("Bottom", r).transform;
                a.bottomPoint.localPosition = Vector3.down * 0.6f;
                (a.fxEatCoin, a.prefabExplosion) = (Fx("Coin"), Fx("Boom"));
            }, typeof(Rigidbody), typeof(Animator));
            Step();
            return rider;
        }

        [Fact]
        public void RiderMovesSwitchesLanesJumpsAndPauses()
        {
            var t = Rider().transform;
            Step(30);
            Near(new Vector3(-1, 0.5f, 0), t.position);
            MoveStart_Lua();
            Step(30);
            Equal(10, t.position.z, 1);
            InRange(TotalDistance_Lua(), 9, 10);
            HorizontalMove_Lua(1);
            HorizontalMove_Lua(1);
            Step(30);
            Equal(1, t.position.x);
            float start = Time.realtimeSinceStartup;
            Jump_Lua(1);
            True(Scene.StepUntil(() => ev.Contains("AE_JumpOver")));
            InRange(Time.realtimeSinceStartup - start, 1, 2);
            True(t.position.y < 0.6f && current.fxLanding.activeSelf);
            Pause_Lua();
            Step();
            float z = t.position.z;
            Step(10);
            Equal(z, t.position.z);
            Resume_Lua();
            Step();
            True(t.position.z > z);
            Equal(" AE_HorizontalMove AE_HorizontalMove AE_Jump AE_JumpOver", ev);
        }

        [Fact]
        public void TriggersOnTheWay()
        {
            var a = Rider();
            var rb = a.GetComponent<Rigidbody>();
            MoveStart_Lua();
            var disk = Hit("Disk", "Disk");
            Step();
            True(disk == null && GameObject.FindGameObjectWithTag("Coin"));
            Hit("Boost", "SpeedUp");
            Step();
            Equal(40, rb.velocity.z);
            Hit("Start", "TrackStart", Group(new Vector3(0, 0.5f, 100), false).gameObject);
            float f = Time.fixedTime;
            Step(30);
            False(a.goLight.activeSelf);
            Near(new Vector3(0, 0.5f, 100 + (Time.fixedTime - f) * 40 % 10), a.transform.position);
            Hit("EndRight", "TrackEnd");
            Step(30);
            True(a.goLight.activeSelf);
            Equal(1, a.transform.position.x);
            Equal(10, rb.velocity.z);
            Hit("Tuto_3", "Tuto");
            Hit("Goal", "Win");
            Step(44);
            DoesNotContain("AE_Win", ev);
            Step(2);
            Equal(" AE_GainCoin AE_SpeedUp AE_TrackEndLoop AE_Tuto3 AE_Win", ev);
        }

        [Fact]
        public void FallOrObstacleKillsExceptAfterRespawn()
        {
            var a = Rider();
            Step(180);
            MoveStart_Lua();
            a.transform.position += Vector3.down * 2;
            Step();
            False(a.goMoto.activeSelf);
            NotNull(GameObject.FindGameObjectWithTag("Boom"));
            float z = a.transform.position.z;
            Step(46);
            Null(GameObject.FindGameObjectWithTag("Boom"));
            ReSpawnReady_Lua();
            True(a.goMoto.activeSelf && a.goMoto.GetComponent<Animator>().GetBool("revive"));
            Near(new Vector3(-1, 3, z - 16), a.transform.position);
            ReSpawn_Lua();
            Hit("Wall", "Obstacle");
            Step(180);
            Hit("Wall", "Obstacle");
            Equal(" AE_Die AE_DieOver AE_Die", ev);
        }

        [Fact]
        public void JumpIsClampedTo60To100Percent()
        {
            float Rise(float s)
            {
                Rider();
                MoveStart_Lua();
                Jump_Lua(s);
                Step();
                return current.GetComponent<Rigidbody>().velocity.y;
            }
            float top = Rise(1);
            Equal(top, Rise(5));
            Equal(top * 0.6f, Rise(0.1f), 4);
        }

        [Fact]
        public void TrackEndPicksTheLane()
        {
            var a = Rider();
            MoveStart_Lua();
            foreach (var (end, x) in new[] { ("EndRight", 1), ("Other", 1), ("EndLeft", -1) })
            {
                Hit(end, "TrackEnd");
                Step(30);
                Equal(x, a.transform.position.x);
            }
            Empty(ev);
        }

        [Fact]
        public void TrackGroupInterpolates()
        {
            Scene.Clear();
            var g = Group(Vector3.up, false, true);
            True(g.GetInterpolatedPointByDist(3, out var p, out var f, out var n, out var r));
            Near(new Vector3(0, 1, 3), p);
            True(g.GetInterpolatedPoint(0.65f, out p, out f, out n, out r));
            Near(new Vector3(10, 1, 7), p, Vector3.back, f, Vector3.up, n, Vector3.left, r);
            False(g.GetInterpolatedPoint(1.5f, out p, out f, out n, out r));
            Near(Vector3.zero, p, Vector3.up, g.firstPoint, new Vector3(10, 1, 0), g.lastPoint);
            True(g.baked);
        }

        [Fact]
        public void OnTrackAgentRidesWrapsAndJumpsNearTheSurface()
        {
            Scene.Clear();
            var floor = Floor("Track");
            int calls = 0;
            var o = Go("Rider", null, typeof(OnTrackAgent)).GetComponent<OnTrackAgent>();
            (o.trackGroup, o.onTrackGroupFinished) = (Group(Vector3.zero, false, false), x => calls++);
            Step(60);
            Equal(1, o.speed, 3);
            Equal(60, calls);
            Near(new Vector3(0, 0, o.dist), o.transform.position);
            Step(900);
            Equal(5, o.speed);
            InRange(o.dist, 0, 20);
            SetMouseButton(0, true);
            Step();
            Equal(5 - 9.8f / 60, o.jumpSpeed, 3);
            SetMouseButton(0, false);
            UnityEngine.Object.DestroyImmediate(floor);
            Step(120);
            SetMouseButton(0, true);
            Step();
            True(o.jumpSpeed < 0);
        }

        [Fact]
        public void OrbitCameraFollowsTargetAtItsHeight()
        {
            Scene.Clear();
            var t = Go("Target").transform;
            var c = Go("Cam").transform;
            (c.position, c.rotation) = (new Vector3(0, 10, -10), Quaternion.LookRotation(new Vector3(2, -10, 10)));
            c.gameObject.AddComponent<OrbitTrackingCamera>().target = t;
            Step();
            t.position = new Vector3(5, 3, 20);
            Step(240);
            Near(new Vector3(5, 10, 10), c.position, new Vector3(2, -7, 10).normalized, c.forward);
        }

        [Fact]
        public void RenderingSetsGlobalsAndFadesColours()
        {
            Scene.Clear();
            var c = Color.red;
            var rd = Make<Rendering>(x => (x.mainCamera, x.lumColor1) = (x.GetComponent<Camera>(), c), typeof(Camera));
            Step();
            Equal(c, Shader.GetGlobalColor("_LumColor1"));
            rd.lumColor1 = rd.fogColor = Color.black;
            Step();
            Equal(Color.Lerp(c, Color.black, 1 / 60f), Shader.GetGlobalColor("_LumColor1"));
            Equal(Color.Lerp(Color.blue, Color.black, 1 / 60f), rd.mainCamera.backgroundColor);
            rd.ResetRenderingColor(Color.white, c, c, c, c, c);
            rd.ResetCarColor(Color.green);
            Step();
            Equal(Color.white, RenderSettings.fogColor);
            Equal(c, Shader.GetGlobalColor("_TrackColor"));
            Equal(Color.green, Shader.GetGlobalColor("_CarColor"));
        }

        [Fact]
        public void BlockFacesGetOwnScaledMaterials()
        {
            Scene.Clear();
            var m = new Material((Shader)null);
            Renderer[] Block(params string[] faces) => Make<BuildingBlockRendering>(b =>
            {
                foreach (var n in faces)
                {
                    var f = Go(n, b.gameObject, typeof(MeshRenderer));
                    (f.GetComponent<MeshRenderer>().sharedMaterial, f.transform.localScale) = (m, new Vector3(2, 3, 4));
                }
                b.UVScaleY = Vector3.one;
            }).GetComponentsInChildren<Renderer>();
            var ms = Block("FaceX", "FaceY", "FaceZ").Select(r => r.sharedMaterial).Append(m).ToList();
            var none = Block("FaceY");
            Step();
            Equal(4, ms.Distinct().Count());
            Equal(new Vector4(2, 3, 4, 0), ms[1].GetVector("_Scale"));
            Equal(new Vector4(1, 1, 1, 0), ms[1].GetVector("_UVScale"));
            Equal(new Vector4(), m.GetVector("_Scale"));
            Same(m, none[0].sharedMaterial);
        }

        [Fact]
        public void CommonResourceGivesColoursAndTracks()
        {
            Scene.Clear();
            var r = Make<CommonResource>(x => (x.rareColor, x.bgColors, x.prefabTracks) = (new[] { Color.red }, new[] { Color.blue }, new[] { "A", "S", "E" }.Select(Fx).ToArray()));
            Equal(new[] { Color.red, Color.white, Color.white, Color.blue, Color.white }, new[] { r.GetRareColor(0), r.GetRareColor(1), r.GetRareColor(-1), r.GetBgColor(0), r.GetBgColor(1) });
            Equal("S E A", string.Join(" ", new[] { r.CreateStartTrack(), r.CreateEndTrack(), r.CreateTrack(0) }.Select(t => t.tag)));
        }
    }
}
