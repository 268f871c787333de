using UnityEngine;

/// <summary>
/// Build settings of this client; plain values, no key of any service.
/// </summary>
public class BuildEnv
{
    public static string clientId = "runner-client";

    public static string talkingDataAppId = string.Empty;

    public static int appStoreChannelId = 0;

    public static string persistentDataPath
    {
        get { return Application.persistentDataPath; }
    }
}
