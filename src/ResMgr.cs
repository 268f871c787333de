/*
 * Static wrappers over Resources.Load for objects, sprites, text, bytes and audio clips. An
 * asynchronous load instantiates the result under an optional pivot and reports it through a C# or
 * Lua callback.
 */
using System;
using System.Collections;
using common;
using lua;
using UnityEngine;

public class ResMgr {
    public static UnityEngine.Object LoadObject(string uri) {
        return Resources.Load(uri);
    }

    public static Sprite LoadSprite(string uri) {
        var sprite = Resources.Load<Sprite>(uri);
        return sprite;
    }

    public static byte[] LoadBytes(string uri) {
        var asset = Resources.Load<TextAsset>(uri);
        return asset.bytes;
    }

    public static string LoadString(string uri) {
        var asset = Resources.Load<TextAsset>(uri);
        return asset.text;
    }

    public static AudioClip LoadSound(string uri) {
        var clip = Resources.Load<AudioClip>(uri);
        return clip;
    }

    public static void LoadResourceAsync(string uri, Transform pivot, Action<GameObject> complete) {
        CommonApplication.StartUnbreakableCoroutine(LoadAsync(uri, pivot, complete));
    }

    /// <summary>
    /// Polls once per frame until the request is done, and a missing asset reports null. Parenting
    /// passes false, so the instance keeps its local transform values under pivot.
    /// </summary>
    private static IEnumerator LoadAsync(string uri, Transform pivot, Action<GameObject> complete) {
        var req = Resources.LoadAsync(uri);
        while (!req.isDone) {
            yield return null;
        }
        if (req.asset != null) {
            GameObject obj = UnityEngine.Object.Instantiate(req.asset) as GameObject;
            if (pivot != null)
            {
                obj.transform.SetParent(pivot, false);
            }

            if (complete != null) {
                complete.Invoke(obj);
            }
        } else {
            if (complete != null) {
                complete.Invoke(null);
            }
        }
    }

    /// <summary>
    /// The Retain result keeps the Lua function for the callback and is disposed after its one
    /// call; a null callback loads without notifying.
    /// </summary>
    public static void LoadResourceAsync_Lua(string uri, Transform pivot, LuaFunction complete) {
        if (complete == null) {
            LoadResourceAsync(uri, pivot, null);
        } else {
            var localNotice = complete.Retain();
            LoadResourceAsync(uri, pivot, suc => {
                localNotice.Invoke(suc);
                localNotice.Dispose();
            });
        }
    }
}
