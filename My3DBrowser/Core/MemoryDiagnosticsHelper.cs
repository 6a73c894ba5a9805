/*
 * Both methods pass DeviceStatus figures straight through: the phone's total memory, and the
 * memory this app is using at the moment of the call.
 */
using Microsoft.Phone.Info;

namespace My3DBrowser.Core
{
    /// <summary>
    /// The phone's memory figures, in bytes.
    /// </summary>
    public static class MemoryDiagnosticsHelper
    {
        public static long GetTotalMemory()
        {
            return DeviceStatus.DeviceTotalMemory;
        }

        public static long GetMemoryUsageByApplication()
        {
            return DeviceStatus.ApplicationCurrentMemoryUsage;
        }
    }
}
