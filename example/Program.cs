// The start: does Unity's part for the boot scene (its objects and the PlayMaker state machine's
// steps), then plays the boot steps on the engine stand-in, printing each step and FSM event.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

class Program
{
    static PlayMakerFSM fsm;
    static int eventsSeen;

    static void Main()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<PostProcessLayer>();

        var boot = new GameObject("Init");
        fsm = boot.AddComponent<PlayMakerFSM>();
        var init = boot.AddComponent<Init>();
        EngineHost.Step();

        Console.WriteLine("step: CheckNetWork");
        init.CheckNetWork();
        if (!Received("CE_Network_Reachable"))
        {
            return;
        }

        Console.WriteLine("step: InitFed");
        init.InitFed();
        Console.WriteLine("step: CheckInitFedSuccess");
        init.CheckInitFedSuccess();
        if (!Received("CE_Fed_Inited"))
        {
            return;
        }

        Console.WriteLine("step: DownloadDlc");
        init.DownloadDlc();
        var dlc = InstanceTemplate<DlcMgr>.instance;
        // The DLC check ends once the index is in and no mandatory pack is missing; the downloads
        // run in real time, so each frame also waits a little.
        for (int frame = 0; frame < 1000 && !(dlc.isReadyForDownloading && !dlc.hasRequiredBundles); frame++)
        {
            EngineHost.Step();
            Thread.Sleep(10);
        }
        int mandatory = dlc.GetAllPacks(DlcIndex.Demand.Mandatory).Length, onDemand = dlc.GetAllPacks(DlcIndex.Demand.OnDemand).Length;
        if (mandatory + onDemand == 0)
        {
            Console.WriteLine("DownloadDlc done: no pack index could be read (is the game server running?)");
            return;
        }
        Console.WriteLine("DownloadDlc done: " + mandatory + " mandatory and " + onDemand + " on-demand packs listed, mandatory ones "
            + (dlc.hasRequiredBundles ? "missing" : "stored"));
        // The sound table comes with the mandatory sound pack.
        var table = ResCacheMgr.instance.Load<TextAsset>("sound/sdd", false);
        Console.WriteLine("sound table: " + (table == null ? "missing" : SimpleJSON.JSON.ParseFromBytes(table.bytes)["events"].AsArray.Count + " sounds"));
    }

    static bool Received(string name)
    {
        bool found = false;
        for (; eventsSeen < fsm.receivedEvents.Count; eventsSeen++)
        {
            Console.WriteLine("event: " + fsm.receivedEvents[eventsSeen]);
            found |= fsm.receivedEvents[eventsSeen] == name;
        }
        return found;
    }
}
