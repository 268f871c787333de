/*
 * Tests for the tracking singleton, which turns game events into calls that show up as text lines
 * on standard output. Each test builds a fresh instance through Booted, then runs its sends inside
 * Log, which captures the console text so it can be compared with lines built by Sent. Besides
 * plain events, the tests check the start and end calls wrapped around GameStart and GameEnd, the
 * account calls made on login, and the debug items that trigger tracking.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using common;
using common.FloatingDebug;
using SimpleJSON;
using tracking;
using Xunit;

namespace Game.Tests
{
    public class TrackingTests
    {
        /// <summary>
        /// Runs send with Console.Out redirected to a buffer and returns what was written.
        /// </summary>
        static string Log(Action send)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                send();
            }
            finally
            {
                // Restored in finally, so a send that throws does not leave later tests writing
                // into this buffer.
                Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>
        /// Prefixes each expected line with "TalkingDataGA." and ends it with a newline, matching
        /// the captured output exactly.
        /// </summary>
        static string Sent(params string[] lines) => string.Concat(lines.Select(l => "TalkingDataGA." + l + "\n"));

        static Tracking Booted()
        {
            // Dropping the existing singleton first makes Scene.Boot create a new one, so session
            // or account state from earlier tests does not carry over.
            InstanceTemplate<Tracking>.DestroyInstance();
            Scene.Boot();
            return Tracking.instance;
        }

        [Fact]
        public void SendEvent()
        {
            var t = Booted();
            Assert.Equal(Sent("OnEvent ShowPage {id=shop}"), Log(() => t.SendEvent("ShowPage", "{\"id\":\"shop\"}")));
        }

        [Fact]
        public void SendEventErrors()
        {
            var t = Booted();
            // An unknown event name throws, and so does a payload that parses but is not an
            // object, such as the array "[1]".
            Assert.Throws<ArgumentException>(() => t.SendEvent("Nope", "{}"));
            Assert.Throws<InvalidCastException>(() => t.SendEvent("GamePause", "[1]"));
            // An ID value with no matching event writes nothing instead of throwing.
            Assert.Empty(Log(() => t.SendEvent((ID)99, new JSONClass())));
        }

        [Fact]
        public void SendHelpers()
        {
            var t = Booted();
            Assert.Equal(Sent("OnEvent TrackedButton {name=play}", "OnEvent MissionUnlock {id=3}",
                "OnEvent MissionPlayed {id=3, win=true, star=2}", "OnEvent ShowPage {id=shop}",
                "OnEvent CoinSpent {location=shop, curCoin=10, cost=4}", "OnEvent PurchaseSuccess {packageId=p1}"),
                Log(() =>
                {
                    t.SendTrackedButtonTracking("play");
                    t.SendMissionUnlockTracking(3);
                    t.SendMissionPlayedTracking(3, true, 2);
                    t.SendShowPageTracking("shop");
                    t.SendCoinSpentTracking("shop", 10, 4);
                    t.SendPurchaseSuccessTracking("p1");
                }));
        }

        [Fact]
        public void TalkingDataSession()
        {
            var t = Booted();
            // GameStart is preceded by OnStart, with an empty appId and channel 0. GameEnd is
            // preceded by OnEnd. A null payload is sent as {_fake_parameter=0}.
            Assert.Equal(Sent("OnStart appId= channelId=0", "OnEvent GameStart {_fake_parameter=0}", "OnEnd", "OnEvent GameEnd {_fake_parameter=0}"),
                Log(() =>
                {
                    t.SendEvent(ID.GameStart, null);
                    t.SendEvent(ID.GameEnd, null);
                }));
        }

        [Fact]
        public void TalkingDataAccount()
        {
            var t = Booted();
            var u = Device.uuid;
            var log = Log(() =>
            {
                t.SendEvent(ID.LoginSuccess, null);
                t.SendEvent("CustomTest", "{\"x\":1}");
            });
            // Login first sets the account to the device uuid and marks it ANONYMOUS, before the
            // event itself is written.
            Assert.StartsWith($"TDGAAccount.SetAccount {u}\nTDGAAccount.SetAccountType {u} ANONYMOUS\n", log);
            // CustomTest gets uuid and time fields added to its payload. The time value varies, so
            // only the text up to it is matched.
            Assert.Contains(Sent("OnEvent LoginSuccess {_fake_parameter=0}") + $"TalkingDataGA.OnEvent CustomTest {{uuid={u}, time=", log);
        }

        [Fact]
        public void DebugItems()
        {
            Booted();
            // The ServerUtc debug item returns a time string in "MM/dd HH:mm:ss", which is parsed
            // back so it can be checked against MyTime.
            var utc = DateTime.ParseExact((string)Items.Run("Utils", "ServerUtc"), "MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((MyTime.UtcNow - utc).TotalSeconds, 0, 5);
            Assert.StartsWith("TalkingDataGA.OnEvent CustomTest {uuid=" + Device.uuid, Log(() => Items.Run("Tracking", "CustomTest")));
        }
    }
}
