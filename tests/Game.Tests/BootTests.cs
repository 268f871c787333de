/*
 * Boots the game through the Scene helpers and checks what startup leaves in place, from a posted
 * action running within one EngineHost.Step to the Lua VM, the frame rate and post-processing.
 * Other tests check the shader-level and screen-size limits for post-processing, and the exact
 * events Init sends to its PlayMakerFSM during the network and Fed checks. A test that changes
 * shared EngineHost or BuildEnv values puts them back in a finally block, because later tests
 * expect the defaults.
 */
using System.IO;
using common;
using common.pointcut;
using lua;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        /// <summary>
        /// Returns the events the Init object's PlayMakerFSM received, in order, so a test can
        /// compare the whole sequence.
        /// </summary>
        static string[] Events(Init init) => init.GetComponent<PlayMakerFSM>().receivedEvents.ToArray();

        [Fact]
        public void Boot()
        {
            // Clears the pointcut singleton and both Lua loaders left by earlier tests, so the
            // asserts below see only what Scene.Boot sets up.
            InstanceTemplate<PointcutMgr>.DestroyInstance();
            Lua.scriptLoader = null;
            Lua.typeLoader = null;
            Scene.Boot();
            bool posted = false;
            CommonApplication.Post(() => posted = true);
            EngineHost.Step();
            Assert.True(posted);
            Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "Dlc")));
            Assert.NotNull(InstanceTemplate<PointcutMgr>.instance.GetPointcut("GameOver"));
            Assert.Equal(true, Init.luaVm.Require("Tests.Boot"));
            Assert.Equal(30, Application.targetFrameRate);
            Assert.True(Camera.main.GetComponent<PostProcessLayer>().enabled);
        }

        [Fact]
        public void InitKeepsOneStub()
        {
            Scene.Boot();
            var vm = Init.luaVm;
            // A second Init component must leave the existing Lua VM in place.
            new GameObject("Init").AddComponent<Init>();
            Assert.Same(vm, Init.luaVm);
            GameObject placed = null;
            // The callback places an object tagged _InitStub during boot, and that object must end
            // up with a MonoBehaviour.
            Scene.Boot(() => (placed = new GameObject("placed")).tag = "_InitStub");
            Assert.NotNull(placed.GetComponent<MonoBehaviour>());
            Assert.Equal(true, Init.luaVm.Require("Tests.Boot"));
        }

        /// <summary>
        /// Builds a fresh scene with a main camera carrying a PostProcessLayer and an Init object
        /// with a PlayMakerFSM, using the given shader level and screen size, and returns whether
        /// the layer is enabled right after Init is added.
        /// </summary>
        static bool PostProcessing(int shaderLevel, int width, int height)
        {
            Scene.Clear();
            EngineHost.graphicsShaderLevel = shaderLevel;
            EngineHost.currentResolution = new Resolution { width = width, height = height };
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            var layer = camera.AddComponent<PostProcessLayer>();
            var boot = new GameObject("Init");
            boot.AddComponent<PlayMakerFSM>();
            boot.AddComponent<Init>();
            return layer.enabled;
        }

        [Fact]
        public void PostProcessingCutoffs()
        {
            try
            {
                // Level 44 at 1920x1080 gives off and level 45 at 2000x2000 gives on, while 2001
                // in either width or height gives off even at level 50.
                Assert.False(PostProcessing(44, 1920, 1080));
                Assert.True(PostProcessing(45, 2000, 2000));
                Assert.False(PostProcessing(50, 2001, 1080));
                Assert.False(PostProcessing(50, 1080, 2001));
            }
            finally
            {
                // Puts back the values the other tests boot with, since Boot expects the layer to
                // be on.
                EngineHost.graphicsShaderLevel = 50;
                EngineHost.currentResolution = new Resolution { width = 1920, height = 1080 };
            }
        }

        [Fact]
        public void CheckNetWork()
        {
            var init = Scene.Boot();
            init.CheckNetWork();
            // There are two checks but only one expected event, so the check made while
            // unreachable sends nothing to the FSM.
            EngineHost.internetReachability = NetworkReachability.NotReachable;
            try
            {
                init.CheckNetWork();
            }
            finally
            {
                EngineHost.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }
            Assert.Equal(new[] { "CE_Network_Reachable" }, Events(init));
        }

        [Fact]
        public void InitFedFails()
        {
            var init = Scene.Boot();
            var clientId = BuildEnv.clientId;
            // An empty clientId makes the Fed check report CE_InitFed_Fail instead of
            // CE_Fed_Inited.
            BuildEnv.clientId = "";
            try
            {
                init.CheckNetWork();
                init.InitFed();
                init.CheckInitFedSuccess();
            }
            finally
            {
                BuildEnv.clientId = clientId;
            }
            Assert.Equal(new[] { "CE_Network_Reachable", "CE_InitFed_Fail" }, Events(init));
        }

        [Fact]
        public void CheckInitFedSuccess()
        {
            var init = Scene.Boot();
            init.CheckNetWork();
            init.InitFed();
            init.CheckInitFedSuccess();
            Assert.Equal(new[] { "CE_Network_Reachable", "CE_Fed_Inited" }, Events(init));
        }
    }
}
