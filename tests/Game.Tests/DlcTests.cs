/*
 * Drives the DLC system through Scene.BootDlc and checks its results on disk under
 * persistentDataPath/Dlc and in Dlc's byte counters. The shared numbers are a 346-byte mandatory
 * sound pack, five on-demand packs, and 1113 bytes left to download after boot, 358 of which are
 * the Icons pack. On-demand downloads need permission before they are arranged, and tests wait for
 * them with Scene.StepUntil.
 */
using System;
using System.IO;
using common;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DlcTests
    {
        /// <summary>
        /// Read on each use, so it follows the instance that a new boot puts in place.
        /// </summary>
        static DlcMgr mgr => InstanceTemplate<DlcMgr>.instance;

        static string Stored(string pack) => Path.Combine(Application.persistentDataPath, "Dlc", pack);

        static bool Has(string pack) => mgr.GetBundleInfo(pack).downloaded;

        /// <summary>
        /// The before action goes to Scene.BootDlc, and tests use it to put files or state in place
        /// that the boot then meets.
        /// </summary>
        static void Boot(Action before = null, bool server = true) => Scene.BootDlc(before, server);

        [Fact]
        public void BootDownloadsMandatoryPacks()
        {
            Boot();
            Assert.Equal(346, new FileInfo(Stored("Sound_Mandatory.pack")).Length);
            Assert.Equal(5, mgr.GetAllPacks(DlcIndex.Demand.OnDemand).Length);
            // The condition never holds, so this runs all 30 steps, and without permission none of
            // the 1113 bytes move.
            Scene.StepUntil(() => false, 30);
            Assert.Equal(1113, Dlc.instance.totalBytesRemaining);
            Assert.False(Dlc.instance.allowDownload);
        }

        [Fact]
        public void BootArrangesOnDemandPacksAfterBrokenFile()
        {
            Boot(() =>
            {
                // A 3-byte mandatory pack and a 358-byte all-zero Icons pack exist before boot.
                // Afterwards every update must finish, the Icons file must keep those zeros, and
                // download must be allowed.
                File.WriteAllBytes(Stored("Sound_Mandatory.pack"), new byte[3]);
                File.WriteAllBytes(Stored("Icons_OnDemand.pack"), new byte[358]);
            });
            Assert.True(Scene.StepUntil(() => !Dlc.instance.hasAnyUpdate));
            Assert.Equal(new byte[358], File.ReadAllBytes(Stored("Icons_OnDemand.pack")));
            Assert.True(Dlc.instance.allowDownload);
        }

        [Fact]
        public void BootWithoutServerHasNoPacks()
        {
            // Rewrites DlcServer in the Fed.json beside the test binaries for this boot only; the
            // finally block restores the file.
            var fed = Path.Combine(AppContext.BaseDirectory, "Fed.json");
            var text = File.ReadAllText(fed);
            File.WriteAllText(fed, "{\"DlcServer\": \"http://127.0.0.1:1/dlc/\"}");
            try
            {
                Boot(null, false);
            }
            finally
            {
                File.WriteAllText(fed, text);
            }
            Assert.Empty(mgr.GetAllPacks(DlcIndex.Demand.OnDemand));
            Assert.False(Dlc.instance.hasAnyUpdate);
        }

        [Fact]
        public void DlcDownloadsWithPermissionInPriorityOrder()
        {
            Boot();
            var dlc = Dlc.instance;
            int arranged = 0;
            dlc.onNewDownloadArranged += () => arranged++;
            Action run = null;
            // The check returns true but only hands over a permission action. Nothing is arranged
            // until that action runs, and each run counts, so two runs give 2.
            Assert.True(dlc.CheckBundleUpdate("Icons_OnDemand.pack", a => run = a));
            Assert.Equal(0, arranged);
            run();
            run();
            Assert.Equal(2, arranged);
            Assert.True(Scene.StepUntil(() => Has("Icons_OnDemand.pack")));
            Assert.False(dlc.CheckBundleUpdate("Icons_OnDemand.pack"));
            Assert.False(dlc.CheckBundleUpdate("None.pack"));
            // 1113 bytes in all, minus the 358-byte Icons pack, leave 755 remaining and a progress
            // of 358/1113, about 0.32; other packs still wait.
            Assert.Equal(1113, dlc.totalBytes);
            Assert.Equal(358, dlc.totalBytesDownloaded);
            Assert.Equal(755, dlc.totalBytesRemaining);
            Assert.Equal(358f / 1113, dlc.progress);
            Assert.True(dlc.hasAnyDownloadings && dlc.hasAnyUpdate);

            // With one thread, the count goes from 2 to 7, and the Basic packs finish while Extra
            // has not, which shows the priority order.
            Dlc.maxDownloadThread = 1;
            dlc.ArrangeAllOnDemandPacks();
            Assert.True(dlc.CheckBundleUpdate("Extra_OnDemand.pack"));
            Assert.Equal(7, arranged);
            Assert.True(Scene.StepUntil(() => Has("Event_Basic.pack")));
            Assert.True(Has("Skills_Basic.pack") && !Has("Extra_OnDemand.pack"));
            Assert.True(Scene.StepUntil(() => !dlc.hasAnyUpdate));
            Dlc.maxDownloadThread = 2;
            Assert.False(dlc.hasAnyDownloadings);
            Assert.Equal(1f, dlc.progress);
            Dlc.DestroyInstance();
            Dlc.instance.Initialize();
            Assert.True(Dlc.instance.allowDownload);
        }

        [Fact]
        public void ControllerFollowsDownloadsUntilDestroyed()
        {
            Scene.Clear();
            // Destroying Dlc first empties the event, so the single handler counted is the
            // controller's, and one Step after Destroy must clear it.
            Dlc.DestroyInstance();
            var go = new GameObject("DlcController");
            var controller = go.AddComponent<DlcController>();
            Assert.Same(controller, DlcController.current);
            Assert.Single(Dlc.instance.onNewDownloadArranged.GetInvocationList());
            UnityEngine.Object.Destroy(go);
            EngineHost.Step();
            Assert.Null(DlcController.current);
            Assert.Null(Dlc.instance.onNewDownloadArranged);
        }

        [Fact]
        public void SoundPackReloadsSoundTable()
        {
            SoundMgr.DestroyInstance();
            SoundEvent shift = null;
            Boot(() =>
            {
                // s_screen_shift is missing while SoundMgr starts before the packs and is present
                // after boot, so the sound pack reloads the table.
                SoundMgr.instance.Initialize();
                shift = SoundMgr.instance.GetSoundEvent("s_screen_shift");
            });
            Assert.Null(shift);
            Assert.NotNull(SoundMgr.instance.GetSoundEvent("s_screen_shift"));
        }

        [Fact]
        public void OnDemandPackFilesLoadAfterDownload()
        {
            Boot();
            var rc = ResCacheMgr.instance;
            // Nothing loads before the download. Afterwards Icons/Shop and icons/shop give the
            // same asset, while missing or undownloaded files give null.
            Assert.Null(rc.Load("icons/shop"));
            Dlc.instance.CheckBundleUpdate("Icons_OnDemand.pack", allow => allow());
            Assert.True(Scene.StepUntil(() => Has("Icons_OnDemand.pack")));
            var shop = rc.Load<Texture2D>("Icons/Shop");
            Assert.Equal("shop", shop.name);
            Assert.Same(shop, rc.LoadFromDiskAsync("icons/shop").asset);
            Assert.Null(rc.Load("extra/bonus") ?? rc.LoadFromDiskAsync("no/such").asset);
            // A Low warning keeps the cached texture, while Critical drops it, so the next Load
            // builds a new object.
            MemoryMgr.instance.onLowMemory(MemoryMgr.LowLevel.Low, 0, 0, 0);
            Assert.Same(shop, rc.Load("icons/shop"));
            MemoryMgr.instance.onLowMemory(MemoryMgr.LowLevel.Critical, 0, 0, 0);
            Assert.NotSame(shop, rc.Load("icons/shop"));
        }
    }
}
