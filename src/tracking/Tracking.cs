/*
 * Routes analytics events to channel objects. Initialize loads a JSON table saying which channels
 * receive each event ID, and creates one EventsInterface per channel by finding a type in this
 * namespace named after that channel. SendEvent then invokes, on each enabled channel, the
 * EventsInterface method named after the ID, and the ID overload swallows every failure. The
 * helper senders only build the parameter object for one event each.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using SimpleJSON;
using common;

namespace tracking
{
    // Tracking manager
     internal class Tracking : InstanceTemplate<Tracking>
    {
        private Dictionary<ID, Event> events = new Dictionary<ID, Event>();
        private EventsInterface[] channelInstances = new EventsInterface[(int)Channel._END];

        //entry
        public void Initialize()
        {
            // Clearing first lets Initialize run again; a repeated ID in the file makes Add throw.
            this.events.Clear();
            JSONArray arr = JsonDataReader.ReadJsonFile("Bin_unenc/Tracking", true)["events"] as JSONArray;
            foreach (JSONClass j in arr)
            {
                Event e = new Event();
                e.id = (ID)j["ID"].AsInt;
                string p = j["Params"].Value;
                e.parameters = p == string.Empty ? new List<string>() : new List<string>(p.Split(new char[] { ',' }));
                for (int i = 0; i < (int)Channel._END; ++i)
                {
                    string col = ((Channel)i).ToString();
                    // Each channel's flag comes from a column named after that Channel value.
                    e.channels[i] = j[col].AsBool;
                }
                events.Add(e.id, e);
            }


            for (int i = 0; i < (int)Channel._END; ++i)
            {
                // MTA never gets an instance, so events routed to it fail at invoke and are
                // dropped.
                if (i == (int)Channel.MTA)
                {
                    continue;
                }

                string name = ((Channel)i).ToString();
                // A channel without a matching type keeps a null slot, and its sends fail and are
                // dropped the same way.
                Type t = Type.GetType("tracking." + name);
                if (t == null)
                {
                    continue;
                }

                channelInstances[i] = (EventsInterface)Activator.CreateInstance(t);
            }
        }

        public void SendEvent(string id, string jsonString)
        {
            // An unknown event name throws here, before the guarded send.
            ID eventId = (ID)Enum.Parse(typeof(ID), id);
            JSONClass jc = (JSONClass)JSON.Parse(jsonString); // throws
            SendEvent(eventId, jc);
        }

        /// <summary>
        /// A null parameter object becomes empty. An ID missing from the table throws on lookup,
        /// and the outer catch drops the whole send.
        /// </summary>
        public void SendEvent(ID id, JSONClass parameters)
        {
            try
            {
                if (parameters == null)
                {
                    parameters = new JSONClass();
                }

                Event evt = events[id];// throws

                for (int i = 0; i < (int)Channel._END; ++i)
                {
                    if (evt.channels[i])
                    {
                        try
                        {
                            // NonPublic is needed because the event methods are protected; calling
                            // through the base MethodInfo still dispatches to a channel's
                            // override.
                            MethodInfo m = typeof(EventsInterface).GetMethod(id.ToString(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(JSONClass) }, null);
                            m.Invoke(this.channelInstances[i], new object[] { parameters });
                        }
                        catch (Exception e)
                        {
                            // Exceptions thrown inside the channel method arrive wrapped, so the
                            // wrapper is peeled off before the exception is discarded.
                            if (e is TargetInvocationException)
                            {
                                e = ((TargetInvocationException)e).InnerException;
                            }
                            // just fucking ignore these events
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                }
            }
        }

        public void SendTrackedButtonTracking(string eventName)
        {
            JSONClass p = new JSONClass();
            p["name"] = eventName;
            this.SendEvent(ID.TrackedButton, p);
        }

        public void SendMissionUnlockTracking(int id)
        {
            JSONClass p = new JSONClass();
            p["id"] = new JSONData(id);
            this.SendEvent(ID.MissionUnlock, p);
        }

        public void SendMissionPlayedTracking(int id, bool win, int star)
        {
            JSONClass p = new JSONClass();
            p["id"] = new JSONData(id);
            p["win"] = new JSONData(win);
            p["star"] = new JSONData(star);
            this.SendEvent(ID.MissionPlayed, p);
        }

        public void SendShowPageTracking(string id)
        {
            JSONClass p = new JSONClass();
            p["id"] = id;
            this.SendEvent(ID.ShowPage, p);
        }

        public void SendCoinSpentTracking(string location, int curCoin, int cost)
        {
            JSONClass p = new JSONClass();
            p["location"] = location;
            p["curCoin"] = new JSONData(curCoin);
            p["cost"] = new JSONData(cost);
            this.SendEvent(ID.CoinSpent, p);
        }

        public void SendPurchaseSuccessTracking(string packageId)
        {
            JSONClass p = new JSONClass();
            p["packageId"] = packageId;
            this.SendEvent(ID.PurchaseSuccess, p);
        }

        // test code
        internal class _Test
        {
            /// <summary>
            /// Debug button that sends CustomTest with no parameters, which the send path replaces
            /// with an empty object.
            /// </summary>
            [common.FloatingDebug.Item("Tracking", "CustomTest", common.FloatingDebug.ItemAttribute.Type.BUTTON)]
            static void CustomTest()
            {
                Tracking.instance.SendEvent(ID.CustomTest, null);
            }
        }
    }
}
