/*
 * Checks the resource layer: ResMgr loads by path, ResCacheMgr caches by lower-case path, levels
 * are preloaded with progress, and the cache is dropped on low memory or DLC updates. The same
 * tests cover DlcImage sprite choice, the model inspector's render textures, JSON files and a
 * recharge timer. The cache's private dictionary is read through reflection, and Cached turns its
 * keys into an array that tests compare before and after each action with Except. Boot destroys
 * the cache singleton before booting, so every test starts with no cached paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using common;
using lua;
using m;
using UnityEngine;
using UnityEngine.UI.Ext;
using Xunit;

namespace Game.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// Reads the private instance field resObjs of the current ResCacheMgr; its keys are path
        /// strings.
        /// </summary>
        static IDictionary Objs => (IDictionary)typeof(ResCacheMgr).GetField("resObjs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ResCacheMgr.instance);
        static string[] Cached => Objs.Keys.Cast<string>().ToArray();
        /// <summary>
        /// The first object stored under a cached path, used to check that Load hands back the
        /// cached instance itself.
        /// </summary>
        static object Entry(string path) => ((ResCacheMgr.ResObj)Objs[path]).objs[0];

        static ResCacheMgr Boot()
        {
            // The singleton is destroyed before the boot so entries left by another test do not
            // show up in Cached.
            ResCacheMgr.DestroyInstance();
            Scene.Boot();
            return ResCacheMgr.instance;
        }

        [Fact]
        public void ResMgrLoadsByPath()
        {
            Boot();
            Assert.IsType<GameObject>(ResMgr.LoadObject("Utils/P_ModelInspector"));
            Assert.Equal("Icon", ResMgr.LoadSprite("tests/icon").name);
            // A first byte of '{' shows that the bytes come back unaltered from the unenc folder.
            Assert.Equal((byte)'{', ResMgr.LoadBytes("Bin_unenc/Tracking")[0]);
            Assert.Contains("GameOver", ResMgr.LoadString("Bin_unenc/Pointcut"));
            Assert.True(ResMgr.LoadSound("sound/s_screen_shift").length > 0);
        }

        [Fact]
        public void LoadResourceAsyncFromLua()
        {
            Boot();
            var pivot = new GameObject("pivot").transform;
            pivot.position = Vector3.one;
            var t = (LuaTable)Init.luaVm.Require("Tests.Res");
            t.InvokeStatic("load", "Utils/P_ModelInspector", pivot);
            // A missing path must also finish: the module stores false under "No/Such", and
            // StepUntil waits for that value.
            t.InvokeStatic("load", "No/Such", pivot);
            Scene.StepUntil(() => t["No/Such"] != null);
            var o = ((GameObject)t["Utils/P_ModelInspector"]).transform;
            // The loaded object must be parented to pivot and placed at the pivot's world position
            // (1,1,1).
            Assert.Equal((pivot, pivot.position, false), (o.parent, o.position, t["No/Such"]));
        }

        [Fact]
        public void ResCacheMgrCachesByLowerCasePath()
        {
            var rc = Boot();
            var before = Cached;
            // A lower-case disk load and a mixed-case Load return the same object, so both end up
            // under one lower-case key.
            Assert.Same(rc.LoadFromDisk("tests/list"), rc.Load("Tests/List"));
            Assert.Null(rc.Load(""));
            Assert.Empty(rc.LoadAll("No/Such"));
            Assert.Null(rc.LoadIfExists("No/Such"));
            rc.LoadAll("Tests/Icon");
            // The empty, missing and LoadAll calls add only "tests/list" and "tests/icon" to the
            // cache.
            Assert.Equal(new[] { "tests/list", "tests/icon" }, Cached.Except(before));
            Assert.IsType<Sprite>(rc.Load<Sprite>("Tests/Icon"));
            Assert.IsType<TextAsset>(rc.LoadFromDiskAsync("Tests/list").asset);
        }

        [Fact]
        public void PreloaderListsCacheLevels()
        {
            var rc = Boot();
            Preloader.Create();
            Preloader.Create();
            // Create is called twice, but only one Preloader must exist among untagged objects.
            Assert.Single(GameObject.FindGameObjectsWithTag("Untagged"), g => g.GetComponent<Preloader>());
            var before = Cached;
            var op = rc.CacheLevelAsync("Game");
            Assert.True(Scene.StepUntil(() => op.isDone) && op.progress == 1);
            var game = Cached.Except(before).ToArray();
            // The "Game" level adds exactly these six lower-case paths, in this order.
            Assert.Equal(new[] { "ui/p_instantloading", "utils/p_modelinspector", "sound/s_loop", "sound/s_random_a", "sound/s_random_b", "sound/s_screen_shift" }, game);
            Assert.All(game, p => Assert.Same(Entry(p), rc.Load(p)));
            var go = new GameObject("p");
            go.SetActive(false);
            // Listed paths carry extensions; the expected keys below have none, and "bin/x.bytes"
            // produces no entry at all.
            go.AddComponent<Preloader>().levelsRes = new() { new() { levelName = "L", objPaths = new() { "bin/x.bytes", "tests/icon.png", "tests/list.json" } } };
            go.SetActive(true);
            before = Cached;
            op = rc.CacheLevelAsync("L");
            var seen = new List<float>();
            Scene.StepUntil(() => { seen.Add(op.progress); return op.isDone; });
            // Progress goes up in thirds, one step per listed path, including the path that adds
            // nothing to the cache.
            Assert.Equal(new[] { 0, 1 / 3f, 2 / 3f, 1 }, seen.Distinct());
            Assert.Equal(new[] { "tests/icon", "tests/list" }, Cached.Except(before));
            Assert.IsType<Sprite>(rc.LoadAll<Sprite>("tests/icon").Single());
            before = Cached;
            // A level with no preloader entry completes after one frame with progress 1 and leaves
            // the cache unchanged.
            op = rc.CacheLevelAsync("None");
            EngineHost.Step();
            Assert.True(op.isDone && op.progress == 1 && Cached.Length == before.Length);
        }

        [Fact]
        public void LowMemoryAndDlcUpdatesDropCache()
        {
            // Loads a path, clears the cache with a low-memory event, and repeats this for the
            // Middle and Critical levels.
            var rc = Boot();
            rc.Load("tests/list");
            EngineHost.RaiseLowMemory();
            Assert.Empty(Cached);
            foreach (var level in new[] { MemoryMgr.LowLevel.Middle, MemoryMgr.LowLevel.Critical })
            {
                rc.Load("tests/list");
                MemoryMgr.instance.onLowMemory(level, 0, 0, 0);
                Assert.Empty(Cached);
            }
            rc.Load("tests/list");
            rc.Load("tests/icon");
            // A DLC update removes only the listed path; "tests/icon" stays cached.
            rc.DlcFileUpdated("pack", new[] { "tests/list" });
            Assert.Equal(new[] { "tests/icon" }, Cached);
        }

        [Fact]
        public void DlcImageLoadsByQualityAndLanguage()
        {
            Boot().Load("tests/icon");
            // Placeholder sprite without a texture, used when no matching sprite is chosen.
            var ph = Sprite.Create(null, default, default);
            // Each call builds an inactive DlcImage, fills its fields and then activates it, so
            // the sprite is chosen with all settings in place; it returns the name of the sprite
            // shown.
            Func<string, string> show = name =>
            {
                var go = new GameObject("img");
                go.SetActive(false);
                var img = go.AddComponent<DlcImage>();
                (img.imagePath, img.spriteName, img.placeholder, img.availableSetting) = ("assets/dlc/0.0.1/tests/icon.png", name, ph, DeviceProfiles.Quality.High);
                go.SetActive(true);
                return img.overrideSprite.name;
            };
            // "ICON" finds the sprite named "Icon" regardless of case, while "x" finds nothing and
            // leaves a sprite with an empty name.
            Assert.Equal(("Icon", ""), (show("ICON"), show("x")));
            // With Chinese as the system language, the "__ZHS" variant of the sprite is chosen.
            EngineHost.systemLanguage = SystemLanguage.Chinese;
            Assert.Equal("Icon__ZHS", show("icon"));
            (EngineHost.systemLanguage, EngineHost.graphicsShaderLevel) = (SystemLanguage.English, 40);
            // At shader level 40 the High quality setting is not met and no sprite name is shown;
            // level 50 is restored afterwards.
            Assert.Equal("", show("icon"));
            EngineHost.graphicsShaderLevel = 50;
        }

        [Fact]
        public void ShowLoadingInstantiatesOverlay()
        {
            Boot();
            // ShowLoading must return a fresh instance, not the loaded prefab.
            Assert.NotSame(ResMgr.LoadObject("UI/P_InstantLoading"), MenuLoading.ShowLoading());
        }

        [Fact]
        public void ModelInspectorRendersModels()
        {
            Boot();
            ModelInspector.Create();
            ModelInspector.Create();
            var mi = Assert.Single(GameObject.FindGameObjectsWithTag("ModelInspector")).GetComponent<ModelInspector>();
            var model = new GameObject("m").transform;
            model.position = Vector3.one;
            // The model is reparented to the inspector's pivot at local zero, and a 256×256
            // texture is returned; afterwards the camera keeps no target texture.
            var rt = mi.DoInspector(model.gameObject);
            Assert.Equal((mi.pivot, Vector3.zero, 256, 256), (model.parent, model.localPosition, rt.width, rt.height));
            Assert.Null(mi.GetComponent<Camera>().targetTexture);
            RenderTexture.ReleaseTemporary(rt);
            // Once rt has been released, a call with false gives a different texture, while a call
            // without the flag gives rt back.
            Assert.NotSame(rt, mi.DoInspector(null, false));
            Assert.Same(rt, mi.DoInspector(null));
            RTManager.DestroyInstance();
            // The "prefab:child" form leads the inspector to remove itself within the frame limit,
            // and RTManager then holds a 256-wide texture at index 1 and nothing at 2 or -1.
            mi.InspectorVehicles("UI/P_InstantLoading:P_Preloader");
            Assert.True(Scene.StepUntil(() => !GameObject.FindGameObjectWithTag("ModelInspector")));
            Assert.Equal(256, RTManager.instance.GetRTByIndex(1).width);
            Assert.Null(RTManager.instance.GetRTByIndex(2) ?? RTManager.instance.GetRTByIndex(-1));
        }

        [Fact]
        public void JsonFilesReadDownloadedThenBundled()
        {
            Boot();
            const string name = "Bin_unenc/Pointcut";
            // Reading a missing file and reading "Tests/List" both return null.
            Assert.Null(Utils.ReadJsonFile("No/Such", true) ?? Utils.ReadJsonFile("Tests/List", true));
            // Writing "{}" as version 2 succeeds, registers the file as existing, and the read
            // returns an empty object.
            Assert.True(Utils.WriteJsonFile(name, "2", "{}"u8.ToArray()) && Utils.HotUpdateJsonFileExists(name, "2"));
            Assert.Equal(0, Utils.ReadJsonFile(name, true).Count);
            // After a "{" is written as version 3, the read returns a two-entry object, not the
            // unparsable download.
            Utils.WriteJsonFile(name, "3", "{"u8.ToArray());
            Assert.Equal(2, Utils.ReadJsonFile(name, true).Count);
            // The first removal reports true and the second reports false, since nothing is left
            // to remove.
            Assert.Equal((true, false), (Utils.HotUpdateRemoveJsonFile(name), Utils.HotUpdateRemoveJsonFile(name)));
        }

        [Fact]
        public void UtilsRechargeKeepsSchedule()
        {
            // The schedule starts 210 s in the past with a 60 s period, so 3.5 periods have
            // elapsed.
            long now = MyTime.UtcNow.Ticks, s = TimeSpan.TicksPerSecond, next = now - 210 * s;
            int n = 2;
            float f = 0;
            Assert.True(Utils.Recharge(ref next, ref n, 3, 60) && Utils.Recharge(ref next, ref n, 3, 60) && Utils.Recharge(ref next, ref f, 3, 60) && Utils.Recharge(ref next, 60));
            Assert.Equal((3, 1f), (n, f));
            Assert.InRange(next, now + 29 * s, now + 31 * s);
            // Afterwards next lies about 30 s ahead (−210 + 4×60), so the elapsed periods advanced
            // the schedule rather than restarting it from now. n is capped at its maximum of 3, f
            // has reached 1, and none of the three overloads recharges again while next is still
            // in the future.
            Assert.False(Utils.Recharge(ref next, ref n, 3, 60) || Utils.Recharge(ref next, ref f, 3, 60) || Utils.Recharge(ref next, 60));
            // |1−2| + |2−0| + |3−5| = 1 + 2 + 2 = 5.
            Assert.Equal(5, Utils.GetManhattanDist(new Vector3(1, 2, 3), new Vector3(2, 0, 5)));
        }
    }
}
