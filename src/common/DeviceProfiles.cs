/*
 * Sorts the device into one of three tiers, checking the strictest first.
 */
using UnityEngine;

namespace common
{
    /// <summary>
    /// Quality tier of this device, from its shader level and memory.
    /// </summary>
    public class DeviceProfiles
    {
        public enum Quality
        {
            Low,
            Middle,
            High,
        }

        public static Quality quality
        {
            get
            {
                // For example, shader level 45 with 4096 MB of memory gives High, while level 45
                // with 2048 MB falls through to Middle.
                if (SystemInfo.graphicsShaderLevel >= 45 && SystemInfo.systemMemorySize >= 3000)
                {
                    return Quality.High;
                }
                if (SystemInfo.graphicsShaderLevel >= 30 && SystemInfo.systemMemorySize >= 1500)
                {
                    return Quality.Middle;
                }
                return Quality.Low;
            }
        }
    }
}
