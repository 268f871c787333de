/*
 * Loads a JSON object either from encrypted resource bytes through ResCacheMgr or, when unenc is
 * true, from a plain TextAsset. It returns null when nothing loads, and the as-cast also yields
 * null when the parsed root is not a JSON object.
 */
using UnityEngine;
using SimpleJSON;

internal class JsonDataReader {

    public static JSONClass ReadJsonFile(string path, bool unenc = false) {
        byte[] bytes;

        if (!unenc) {
            bytes = ResCacheMgr.instance.LoadEncAsBytes(path);
        } else {
            TextAsset txtAsset = ResCacheMgr.instance.Load<TextAsset>(path, true);
            if (txtAsset == null) {
                return null;
            }
            bytes = txtAsset.bytes;
        }

        if (bytes == null) {
            return null;
        }

        JSONClass json = JSON.ParseFromBytes(bytes) as JSONClass;

        return json;
    }

    public static JSONClass ReadJsonString(string json) {
        JSONClass jc = JSON.Parse(json) as JSONClass;
        return jc;
    }
}
