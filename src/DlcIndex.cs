/*
 * Turns the server's pack index into a list of packs. DlcMgr reads each pack's size, whether it is
 * mandatory and which resource paths it can serve.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

/// <summary>
/// The server's index.json: each pack's name, size in bytes, demand and the resource paths it holds.
/// </summary>
public class DlcIndex
{
    public enum Demand
    {
        Mandatory,
        OnDemand,
    }

    public class Pack
    {
        public string name;
        public long size;
        public Demand demand;
        public string[] files;
    }

    public List<Pack> packs = new List<Pack>();

    public static DlcIndex Parse(byte[] bytes)
    {
        var index = new DlcIndex();
        foreach (JSONNode p in JSON.ParseFromBytes(bytes)["packs"].AsArray)
        {
            var files = new List<string>();
            foreach (JSONNode f in p["files"].AsArray)
            {
                files.Add(f.Value);
            }

            // The size is read with the invariant culture, so "1048576" parses the same on every
            // locale. The demand text must match an enum name exactly ("Mandatory" or "OnDemand"),
            // or Enum.Parse throws and the whole index fails.
            index.packs.Add(new Pack
            {
                name = p["name"].Value,
                size = long.Parse(p["size"].Value, CultureInfo.InvariantCulture),
                demand = (Demand)Enum.Parse(typeof(Demand), p["demand"].Value),
                files = files.ToArray(),
            });
        }
        return index;
    }
}
