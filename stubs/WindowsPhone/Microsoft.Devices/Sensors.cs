// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors, Windows Phone 7.1): how the phone is held, set by WindowsPhone.Host.Tilt.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Devices.Sensors
{
    /// <summary>Windows Phone 7.0's form of a reading: in g; (0, 0, -1) for a phone lying face up.</summary>
    public class AccelerometerReadingEventArgs : EventArgs
    {
        internal AccelerometerReadingEventArgs(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// While started, reports how the phone is held every 20 ms, off the UI thread (ReadingChanged),
    /// one reading at a time; the phone's tilt command changes that and is reported at once.
    /// </summary>
    public sealed class Accelerometer
    {
        static readonly List<Accelerometer> started = new List<Accelerometer>();
        static (double X, double Y, double Z) held = (0, 0, -1);
        Timer timer;

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start()
        {
            lock (started)
            {
                if (started.Contains(this)) return;
                started.Add(this);
                timer = new Timer(_ => Report(), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(20));
            }
        }

        public void Stop()
        {
            lock (started)
            {
                started.Remove(this);
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>The phone is now held so (in g); every started accelerometer reports it before this returns.</summary>
        internal static void Tilt(double x, double y, double z)
        {
            List<Accelerometer> sensors;
            lock (started)
            {
                held = (x, y, z);
                sensors = new List<Accelerometer>(started);
            }
            var worker = new Thread(() => sensors.ForEach(s => s.Report()));
            worker.Start();
            worker.Join();
        }

        void Report()
        {
            lock (this)
            {
                (double X, double Y, double Z) now;
                lock (started)
                {
                    if (!started.Contains(this)) return;
                    now = held;
                }
                ReadingChanged?.Invoke(this, new AccelerometerReadingEventArgs(now.X, now.Y, now.Z));
            }
        }
    }
}
