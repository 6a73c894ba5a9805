// Stand-in for Microsoft.Phone.Info.DeviceStatus: the memory figures, read from this machine and process.
using System;

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>The memory the device has, in bytes.</summary>
        public static long DeviceTotalMemory => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        /// <summary>The memory the app uses now (its working set), in bytes.</summary>
        public static long ApplicationCurrentMemoryUsage => Environment.WorkingSet;
    }
}
