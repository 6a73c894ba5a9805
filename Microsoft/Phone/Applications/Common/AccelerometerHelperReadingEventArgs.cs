using System;

namespace Microsoft.Phone.Applications.Common
{
    /// <summary>
    /// One reading in three forms: as measured (less the calibration), smoothed by the low-pass
    /// filter, and averaged over the last readings.
    /// </summary>
    public class AccelerometerHelperReadingEventArgs : EventArgs
    {
        public Simple3DVector RawAcceleration { get; set; }

        public Simple3DVector LowPassFilteredAcceleration { get; set; }

        public Simple3DVector AverageAcceleration { get; set; }
    }
}
