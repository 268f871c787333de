/*
 * Gives the engine's unique identifier for this device.
 */
using UnityEngine;

namespace common
{
    public class Device
    {
        public static string uuid
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }
    }
}
