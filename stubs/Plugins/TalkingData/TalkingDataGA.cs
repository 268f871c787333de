// Stand-in for the TalkingData game analytics SDK (not the SDK): logs each call with its values.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId)
    {
        Debug.Log("TalkingDataGA.OnStart appId=" + appId + " channelId=" + channelId);
    }

    public static void OnEvent(string actionId, Dictionary<string, object> parameters)
    {
        string values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        Debug.Log("TalkingDataGA.OnEvent " + actionId + " {" + values + "}");
    }

    public static void OnEnd()
    {
        Debug.Log("TalkingDataGA.OnEnd");
    }
}

public enum AccountType
{
    ANONYMOUS = 0,
}

public class TDGAAccount
{
    private string accountId;

    private TDGAAccount(string accountId)
    {
        this.accountId = accountId;
    }

    public static TDGAAccount SetAccount(string accountId)
    {
        Debug.Log("TDGAAccount.SetAccount " + accountId);
        return new TDGAAccount(accountId);
    }

    public void SetAccountType(AccountType type)
    {
        Debug.Log("TDGAAccount.SetAccountType " + accountId + " " + type);
    }

    public void SetAccountName(string accountName)
    {
        Debug.Log("TDGAAccount.SetAccountName " + accountId + " " + accountName);
    }

    public void SetLevel(int level)
    {
        Debug.Log("TDGAAccount.SetLevel " + accountId + " " + level);
    }

    public void SetGameServer(string gameServer)
    {
        Debug.Log("TDGAAccount.SetGameServer " + accountId + " " + gameServer);
    }
}
