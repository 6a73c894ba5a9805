using System;
using Microsoft.Devices.Sensors;

namespace Microsoft.Phone.Applications.Common
{
    /// <summary>
    /// The one accelerometer of the app, shared by all its listeners: each reading of the sensor
    /// is handed on calibrated, low-pass filtered and averaged, on the sensor's thread.
    /// </summary>
    public sealed class AccelerometerHelper
    {
        /// <summary>
        /// Weight of a new reading in the low-pass filter.
        /// </summary>
        private const double LowPassWeight = 0.1;

        /// <summary>
        /// Number of the latest readings that the average spans.
        /// </summary>
        private const int AverageLength = 25;

        private static AccelerometerHelper _instance;

        private Accelerometer _sensor;
        private bool _calibrateX;
        private bool _calibrateY;
        private double _offsetX;
        private double _offsetY;
        private Simple3DVector _lowPass;
        private readonly Simple3DVector[] _latest = new Simple3DVector[AverageLength];
        private int _latestCount;
        private int _latestNext;

        private AccelerometerHelper()
        {
        }

        public static AccelerometerHelper Instance
        {
            get { return _instance ?? (_instance = new AccelerometerHelper()); }
        }

        public event EventHandler<AccelerometerHelperReadingEventArgs> ReadingChanged;

        /// <summary>
        /// While true the sensor runs and its readings are handed on.
        /// </summary>
        public bool IsActive
        {
            get { return _sensor != null; }
            set
            {
                if (value == IsActive)
                    return;

                if (value)
                {
                    _sensor = new Accelerometer();
                    _sensor.ReadingChanged += SensorReadingChanged;
                    _sensor.Start();
                }
                else
                {
                    _sensor.ReadingChanged -= SensorReadingChanged;
                    _sensor.Stop();
                    _sensor = null;
                }
            }
        }

        /// <summary>
        /// The next reading counts as level on the chosen axes: its X and Y become their zero.
        /// </summary>
        public void Calibrate(bool xAxis, bool yAxis)
        {
            _calibrateX = xAxis;
            _calibrateY = yAxis;
        }

        private void SensorReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            if (_calibrateX)
                _offsetX = e.X;
            if (_calibrateY)
                _offsetY = e.Y;
            _calibrateX = _calibrateY = false;

            var raw = new Simple3DVector(e.X - _offsetX, e.Y - _offsetY, e.Z);

            _lowPass = _lowPass == null
                ? raw
                : new Simple3DVector(_lowPass.X + (raw.X - _lowPass.X) * LowPassWeight,
                                     _lowPass.Y + (raw.Y - _lowPass.Y) * LowPassWeight,
                                     _lowPass.Z + (raw.Z - _lowPass.Z) * LowPassWeight);

            _latest[_latestNext] = raw;
            _latestNext = (_latestNext + 1) % AverageLength;
            _latestCount = Math.Min(_latestCount + 1, AverageLength);
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < _latestCount; i++)
            {
                x += _latest[i].X;
                y += _latest[i].Y;
                z += _latest[i].Z;
            }

            var handler = ReadingChanged;
            if (handler != null)
            {
                handler(this, new AccelerometerHelperReadingEventArgs
                {
                    RawAcceleration = raw,
                    LowPassFilteredAcceleration = _lowPass,
                    AverageAcceleration = new Simple3DVector(x / _latestCount, y / _latestCount, z / _latestCount)
                });
            }
        }
    }
}
