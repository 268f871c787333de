/*
 * Checks the Lua pointcut module: entries and triggers are counted per point, and once a point's
 * limit is reached a result is written to the module's log string a few frames later. While that
 * result is pending, music volume is 0; it returns to 1 afterwards. Each test boots, clears the
 * log and drives the module through its static functions.
 */
using lua;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PointcutTests
    {
        static LuaTable Boot()
        {
            Scene.Boot();
            return (LuaTable)Init.luaVm.Require("Tests.Pointcut");
        }

        /// <summary>
        /// Current music volume, which shows whether the pointcut has muted playback.
        /// </summary>
        static float Music => SoundMgr.instance.GetVolume(SoundMgr.Mixer.Music);

        [Fact]
        public void EnterPointShowsAdOnceSharesReachLimitation()
        {
            var m = Boot();
            // The log is emptied first so the asserts only see entries made by this test.
            m["log"] = "";
            m.InvokeStatic("enter", "Play");
            // Points "Play" and "None" and two ShareGift entries with parameter 2 leave the log
            // empty even after three frames.
            m.InvokeStatic("enter", "None");
            m.InvokeStatic("enter", "ShareGift", 2);
            m.InvokeStatic("enter", "ShareGift", 2);
            EngineHost.Step(3);
            Assert.Equal("", m["log"]);
            // Parameter 3 mutes music at once, but the log entry only appears after the following
            // frames.
            m.InvokeStatic("enter", "ShareGift", 3);
            Assert.Equal(0f, Music);
            Assert.Equal("", m["log"]);
            EngineHost.Step(3);
            Assert.Equal("ttruec2,50", m["log"]);
            Assert.Equal(1f, Music);
        }

        [Fact]
        public void EnterPointWithoutParameterCountsEntries()
        {
            var m = Boot();
            m["log"] = "";
            // "could" stays false for the first three GameOver entries and turns true before the
            // fourth; after that entry and one frame it is false again, so the count starts over.
            for (int i = 0; i < 3; i++)
            {
                Assert.False((bool)m.InvokeStatic1("could", "GameOver"));
                m.InvokeStatic("enter", "GameOver");
            }
            Assert.True((bool)m.InvokeStatic1("could", "GameOver"));
            m.InvokeStatic("enter", "GameOver");
            EngineHost.Step();
            Assert.Equal("ttruec1,100", m["log"]);
            Assert.False((bool)m.InvokeStatic1("could", "GameOver"));
        }

        [Fact]
        public void TriggerPointcutShowsUntilTriggerReach()
        {
            var m = Boot();
            m["log"] = "";
            m.InvokeStatic("trigger", "ShareGift");
            Assert.Equal(0f, Music);
            m.InvokeStatic("trigger", "ShareGift");
            EngineHost.Step(2);
            Assert.Equal("ttruec2,50", m["log"]);
            // The same query before and after enter(ShareGift, 3) differs only in its first field
            // (0 to 1) and third field (0.0 to 3.0).
            Assert.Equal("0 1 0.0 1 1 3 2 50", m.InvokeStatic1("tables", "ShareGift"));
            m.InvokeStatic("enter", "ShareGift", 3);
            Assert.Equal("1 1 3.0 1 1 3 2 50", m.InvokeStatic1("tables", "ShareGift"));
        }
    }
}
