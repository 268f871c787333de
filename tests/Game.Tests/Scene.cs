using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Game.Tests
{
    /// <summary>
    /// Builds the boot scene as the example does, on a fresh engine state and data folder.
    /// </summary>
    public static class Scene
    {
        static IDisposable server;

        public static void Clear()
        {
            EngineHost.Reset();
            EngineHost.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(EngineHost.persistentDataPath);
        }

        public static Init Boot(Action placed = null)
        {
            Clear();
            placed?.Invoke();
            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<PostProcessLayer>();
            var boot = new GameObject("Init");
            boot.AddComponent<PlayMakerFSM>();
            var init = boot.AddComponent<Init>();
            EngineHost.Step();
            return init;
        }

        /// <summary>
        /// The boot scene up to its DLC step: the index is read and the mandatory packs are stored.
        /// </summary>
        public static void BootDlc(Action before = null, bool server = true)
        {
            if (server)
            {
                StartServer();
            }
            InstanceTemplate<DlcMgr>.DestroyInstance();
            Dlc.DestroyInstance();
            ResCacheMgr.DestroyInstance();
            var init = Boot();
            before?.Invoke();
            init.InitFed();
            init.DownloadDlc();
            var mgr = InstanceTemplate<DlcMgr>.instance;
            Xunit.Assert.True(StepUntil(() => mgr.isReadyForDownloading && !mgr.hasRequiredBundles));
        }

        public static void StartServer()
        {
            if (server == null)
            {
                server = GameServer.Server.Start();
            }
        }

        /// <summary>
        /// Steps frames until the condition holds; real-time work (HTTP) gets a little time each frame.
        /// </summary>
        public static bool StepUntil(Func<bool> done, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                {
                    return true;
                }
                EngineHost.Step();
                Thread.Sleep(5);
            }
            return done();
        }
    }
}
