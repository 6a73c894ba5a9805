// Stand-in for the phone's accelerometer (Microsoft.Devices.Sensors, Windows Phone 7.1): how the phone is held, set by WindowsPhone.Host.Tilt.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Devices.Sensors
{
    public enum SensorState { NotSupported, Ready, Initializing, NoData, NoPermissions, Disabled }

    public interface ISensorReading
    {
        DateTimeOffset Timestamp { get; }
    }

    public struct AccelerometerReading : ISensorReading
    {
        /// <summary>In g; (0, 0, -1) for a phone lying face up.</summary>
        public Vector3 Acceleration { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public class SensorReadingEventArgs<T> : EventArgs where T : ISensorReading
    {
        public T SensorReading { get; set; }
    }

    /// <summary>Windows Phone 7.0's form of a reading.</summary>
    public class AccelerometerReadingEventArgs : EventArgs
    {
        internal AccelerometerReadingEventArgs(AccelerometerReading reading)
        {
            X = reading.Acceleration.X;
            Y = reading.Acceleration.Y;
            Z = reading.Acceleration.Z;
            Timestamp = reading.Timestamp;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public DateTimeOffset Timestamp { get; }
    }

    public class AccelerometerFailedException : Exception
    {
        public AccelerometerFailedException(string message) : base(message) { }
    }

    public abstract class SensorBase<TSensorReading> : IDisposable where TSensorReading : ISensorReading
    {
        public TSensorReading CurrentValue { get; protected set; }
        public bool IsDataValid { get; protected set; }
        public TimeSpan TimeBetweenUpdates { get; set; } = TimeSpan.FromMilliseconds(20);
        public event EventHandler<SensorReadingEventArgs<TSensorReading>> CurrentValueChanged;

        public abstract void Start();
        public abstract void Stop();
        public void Dispose() => Stop();

        protected void OnCurrentValueChanged(TSensorReading reading) =>
            CurrentValueChanged?.Invoke(this, new SensorReadingEventArgs<TSensorReading> { SensorReading = reading });
    }

    /// <summary>
    /// While started, reports how the phone is held every TimeBetweenUpdates, off the UI thread
    /// (ReadingChanged and CurrentValueChanged), one reading at a time; the phone's tilt command
    /// changes that and is reported at once.
    /// </summary>
    public sealed class Accelerometer : SensorBase<AccelerometerReading>
    {
        static readonly List<Accelerometer> started = new List<Accelerometer>();
        static Vector3 held = new Vector3(0, 0, -1);
        Timer timer;

        public static bool IsSupported => true;
        public SensorState State { get; private set; } = SensorState.Ready;

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public override void Start()
        {
            lock (started)
            {
                if (started.Contains(this)) return;
                started.Add(this);
                timer = new Timer(_ => Report(), null, TimeSpan.Zero, TimeBetweenUpdates);
            }
        }

        public override void Stop()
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
                held = new Vector3((float)x, (float)y, (float)z);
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
                Vector3 now;
                lock (started)
                {
                    if (!started.Contains(this)) return;
                    now = held;
                }
                var reading = new AccelerometerReading { Acceleration = now, Timestamp = DateTimeOffset.Now };
                CurrentValue = reading;
                IsDataValid = true;
                ReadingChanged?.Invoke(this, new AccelerometerReadingEventArgs(reading));
                OnCurrentValueChanged(reading);
            }
        }
    }
}
