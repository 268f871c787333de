/*
 * Supplies the Lua runtime with script bytes and CLR types through the attributed ScriptLoader and
 * TypeLoader. In the editor, or once CheckAirLuaExist finds _ScriptLua under persistentDataPath,
 * scripts are read as .lua files from disk. Otherwise they come from Resources text assets named
 * for the process bitness.
 */
using System.Collections.Generic;
using System.IO;
using lua;
using UnityEngine;
using System;

public class LuaLoaders {
    private static string airLuaScriptPath = Application.persistentDataPath + "/_ScriptLua";
    private static bool useAirLuaScripts = false;

    /// <summary>
    /// Must run before scripts load for the persistent folder to be used; it never sets the flag
    /// back to false.
    /// </summary>
    public static void CheckAirLuaExist() {
        if (Directory.Exists(airLuaScriptPath)) {
            useAirLuaScripts = true;
        }
    }

    private static byte[] LoadScriptInEditor(string scriptName, out string scriptPath) {
        // Dotted module names become paths, so "ui.main" reads <root>/ui/main.lua.
        scriptName = scriptName.Replace('.', '/');
        string root;
        if (useAirLuaScripts) {
            root = airLuaScriptPath;
        } else {
            root = Path.Combine(Application.dataPath, "_ScriptLua");
        }

        var path = Path.Combine(root, scriptName);
        path += ".lua";

        if (File.Exists(path)) {
            scriptPath = path;
            return File.ReadAllBytes(path);
        }

        scriptPath = string.Empty;
        return null;
    }

    private static byte[] LoadLuaScriptRunTime(string scriptName, out string scriptPath) {
        // Picked by pointer size and lowercased: "UI.Main" in a 64-bit process loads Resources
        // "_LuaRoot/ui.main_64".
        if (IntPtr.Size > 4) {
            scriptName = scriptName + "_64";
        } else {
            scriptName = scriptName + "_32";
        }
        scriptName = scriptName.ToLower();

        var asset = Resources.Load<TextAsset>("_LuaRoot/" + scriptName);
        if (asset != null) {
            scriptPath = scriptName;
            return asset.bytes;
        }

        scriptPath = string.Empty;
        return null;
    }

    [LuaScriptLoader]
    public static byte[] ScriptLoader(string scriptName, out string scriptPath) {
        if (Application.isEditor || useAirLuaScripts) {
            return LoadScriptInEditor(scriptName, out scriptPath);
        } else {
            return LoadLuaScriptRunTime(scriptName, out scriptPath);
        }
    }

    private static Dictionary<string, Type> cachedTypes = new Dictionary<string, Type>();
    [LuaTypeLoader]
    public static Type TypeLoader(string typename) {
        typename = typename.Trim();
        Type type;
        if (cachedTypes.TryGetValue(typename, out type)) {
            if (type == null)
                Debug.LogError("cannot find type " + typename);
            return type;
        }
        // An unqualified name only searches the calling assembly and mscorlib, so known assemblies
        // are tried in turn; a miss is cached as null and logged on later lookups.
        type = Type.GetType(typename);
        if (type == null)
            type = Type.GetType(typename + ",UnityEngine");
        if (type == null)
            type = Type.GetType(typename + ",UnityEngine.UI");
        if (type == null)
            type = Type.GetType(typename + ",Assembly-CSharp-firstpass");
        if (type == null)
            type = Type.GetType(typename + ",PlayMaker");

        cachedTypes.Add(typename, type);
        return type;
    }
}
