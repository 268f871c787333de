// Stand-in for the PlayMaker plug-in's state machine component (not PlayMaker): records the events it is sent.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public List<string> receivedEvents = new List<string>();

    private Fsm fsm;

    public Fsm Fsm
    {
        get
        {
            if (fsm == null)
            {
                fsm = new Fsm(gameObject);
            }
            return fsm;
        }
    }

    public void SendEvent(string eventName)
    {
        Debug.Log("PlayMakerFSM event: " + eventName);
        receivedEvents.Add(eventName);
    }
}
