/*
 * Registers once with the engine's low-memory event and passes each signal to the onLowMemory
 * listeners.
 */
using UnityEngine;

namespace common
{
    /// <summary>
    /// Passes the engine's low-memory signal on to the listeners, with the memory figures in MB.
    /// </summary>
    public class MemoryMgr : InstanceTemplate<MemoryMgr>
    {
        public enum LowLevel
        {
            Low,
            Middle,
            Critical,
        }

        public delegate void OnLowMemory(LowLevel level, long totalSpace, long usedSpace, long leftSpace);

        public OnLowMemory onLowMemory;

        bool inited;

        public void Init()
        {
            // A repeated Init adds no second handler, so each signal reaches the listeners only
            // once.
            if (!inited)
            {
                Application.lowMemory += HandleLowMemory;
                inited = true;
            }
        }

        void HandleLowMemory()
        {
            long total = SystemInfo.systemMemorySize;
            // Managed heap bytes are converted to whole MB to match systemMemorySize; for example,
            // 300 used of 4096 leaves 3796. The level passed is Low.
            long used = System.GC.GetTotalMemory(false) / (1024 * 1024);
            if (onLowMemory != null)
            {
                onLowMemory(LowLevel.Low, total, used, total - used);
            }
        }
    }
}
