/*
 * Checks that the Lua VM started by Scene.Boot resolves modules and CLR types, and that game
 * components reach Lua modules: the Agent's exports, a table that moves a GameObject, and messages
 * sent by LuaBehaviour. Each test boots a fresh scene, requires a module under the "Tests." prefix
 * and compares the strings or table fields it produces. The loader test changes Console.Error, a
 * host flag and two private static loader fields, and puts all of them back in its finally block
 * so later tests boot as usual.
 */
using System;
using System.IO;
using System.Reflection;
using lua;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LuaTests
    {
        /// <summary>
        /// Prefixes the short name, so Module("Loaders") requires "Tests.Loaders", and casts the
        /// result, which must be a table.
        /// </summary>
        static LuaTable Module(string name) => (LuaTable)Init.luaVm.Require("Tests." + name);

        [Fact]
        public void LoadersFindModulesAndTypes()
        {
            // Standard error is redirected into a buffer so the lookup failures that the module
            // provokes can be counted afterwards; the original writer is kept for the finally
            // block.
            var stderr = Console.Error;
            var err = new StringWriter();
            Console.SetError(err);
            var bf = BindingFlags.NonPublic | BindingFlags.Static;
            // The air script folder comes from a private static field through reflection, because
            // the test has to write a script into it; the same flags are used to reset
            // useAirLuaScripts at the end.
            var air = (string)typeof(LuaLoaders).GetField("airLuaScriptPath", bf).GetValue(null);
            var luaRoot = Path.Combine(Application.dataPath, "Resources", "_LuaRoot");
            // This folder under Application.dataPath is where the non-editor lookup is expected to
            // find scripts; it is deleted recursively in finally.
            Directory.CreateDirectory(luaRoot);
            try
            {
                Scene.Boot();
                var t = Module("Loaders");
                // The four fields are compared as one array: three must hold the resolved CLR
                // types and "found" must be false.
                Assert.Equal(new object[] { typeof(GameObject), typeof(LuaBehaviour), typeof(PlayMakerFSM), false },
                    new[] { t["go"], t["lb"], t["fsm"], t["found"] });
                // Exactly one stderr line may mention "No.Such", so a failed type lookup is
                // reported once and not repeated.
                Assert.Single(err.ToString().Split('\n'), l => l.Contains("No.Such"));
                Assert.Contains("'Tests.Nope'", err.ToString());

                // With isEditor false, "Tests.Where" must be read from a file whose name is the
                // dotted module name in lower case with a "_64" suffix and a ".txt" extension.
                EngineHost.isEditor = false;
                File.WriteAllText(Path.Combine(luaRoot, "tests.where_64.txt"), "return 'player'");
                Assert.Equal("player", Init.luaVm.Require("Tests.Where"));

                // After a Where.lua is placed under the air folder and the scene boots again, the
                // same Require returns 'air' even though the _LuaRoot file still exists, so the
                // air folder takes precedence.
                Directory.CreateDirectory(Path.Combine(air, "Tests"));
                File.WriteAllText(Path.Combine(air, "Tests", "Where.lua"), "return 'air'");
                Scene.Boot();
                Assert.Equal("air", Init.luaVm.Require("Tests.Where"));
            }
            finally
            {
                Console.SetError(stderr);
                EngineHost.isEditor = true;
                Directory.Delete(luaRoot, true);
                if (Directory.Exists(air))
                {
                    Directory.Delete(air, true);
                }
                // Static fields survive the engine reset in Scene.Boot, so the air flag is cleared
                // here explicitly.
                typeof(LuaLoaders).GetField("useAirLuaScripts", bf).SetValue(null, false);
            }
        }

        [Fact]
        public void AgentExportsDriveTheRider()
        {
            Scene.Boot();
            // A box 60 wide and 999 deep, centred one unit down, gives the rider a long floor.
            var ground = new GameObject("Ground", typeof(BoxCollider));
            (ground.transform.position, ground.transform.localScale) = (Vector3.down, new Vector3(60, 1, 999));
            var rider = new GameObject("Rider", typeof(BoxCollider));
            // The object stays inactive while components and fields are added, so the Agent only
            // starts once every reference below is assigned.
            rider.SetActive(false);
            rider.AddComponent<Rigidbody>();
            rider.AddComponent<Animator>();
            var agent = rider.AddComponent<Agent>();
            agent.goMoto = new GameObject();
            agent.goMoto.AddComponent<Animator>();
            agent.fxSpeedLine = new GameObject();
            agent.fxLanding = new GameObject();
            agent.bottomPoint = new GameObject().transform;
            agent.moveBaseSpeed = 10;
            agent.horizonSpeed = 5;
            agent.jumpBaseCoolDown = 1;
            rider.SetActive(true);
            EngineHost.Step();

            var m = Module("Rider");
            // Each export returns its results as one space-separated string, and the whole string
            // is compared.
            Assert.Equal("false true true", m.InvokeStatic1("Go"));
            // 31 frames let the started rider move before its position and speeds are read.
            EngineHost.Step(31);
            Assert.Equal("1.0 0 10 10", m.InvokeStatic1("Where"));
            Assert.Equal("false true", m.InvokeStatic1("Pause"));
            Assert.Equal("false true 1.0 3 10 10", m.InvokeStatic1("Revive"));
        }

        [Fact]
        public void ObsAgentTableMovesItsObject()
        {
            Scene.Boot();
            var parent = new GameObject("Road");
            parent.transform.position = new Vector3(10, 0, 0);
            var go = new GameObject("Obs");
            go.transform.SetParent(parent.transform);
            // The parent sits at x=10, so a local position of (1,2,3) appears in world space as
            // (11,2,3); the expected string holds both triples.
            Assert.Equal("11.0 2.0 3.0 1.0 2.0 3.0", Module("Rider").InvokeStatic1("Obs", go));
        }

        [Fact]
        public void LuaBehaviourMessagesReachTheModule()
        {
            Scene.Boot();
            var go = new GameObject("Tab");
            go.SetActive(false);
            // luaScript is set while the object is inactive, so the behaviour binds to "Tests.Msg"
            // when it is enabled.
            var lb = go.AddComponent<LuaBehaviour>();
            lb.luaScript = "Tests.Msg";
            go.SetActive(true);
            lb.SendLuaMessage("InitTabNum", 2);
            lb.SendLuaMessage("SetTabTitle", "none");
            lb.SendLuaMessage2("OnTabChangeActive");
            // The module gathers what the three messages deliver into "got"; the last message is
            // sent through SendLuaMessage2, which takes no argument.
            Assert.Equal("Tab2Tab", Module("Msg")["got"]);
        }
    }
}
