/*
 * Turns accelerometer readings into flick gestures and raises FlickOccured for each one. The
 * constructor calibrates and subscribes to the shared AccelerometerHelper and switches it on, so
 * creating the object starts detection. Each reading runs a small state machine: while the phone
 * is still, the direction resets to Idle; when motion starts from Idle, the dominant axis picks a
 * direction, remapped through the Orientation property; a later strong reading, at most once a
 * second, fires the event with that direction.
 */
using System;
using Microsoft.Phone.Applications.Common;
using System.Windows.Threading;
using My3DBrowser.Core;
using Microsoft.Phone.Controls;

namespace My3DBrowser.Accelerometer
{
    public class FlickDetector
    {
        private readonly Dispatcher dispatcher;
        private FlickType currentFlickDirection;
        /// <summary>
        /// Starting at construction time means no flick can fire during the first second.
        /// </summary>
        private DateTime lastFlickDetectedTime = DateTime.Now;

        /// <summary>
        /// Read whenever a new direction is picked, so the page must keep it current for axes to
        /// map to screen directions.
        /// </summary>
        public PageOrientation Orientation { get; set; }

        public FlickDetector(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            //Accelerometer adjustment
            AccelerometerHelper.Instance.Calibrate(true, true);   //start value of accelerometer

            //Start Accelerometer 
            AccelerometerHelper.Instance.ReadingChanged += new EventHandler<AccelerometerHelperReadingEventArgs>(Instance_ReadingChanged);
            AccelerometerHelper.Instance.IsActive = true;
        }

        void Instance_ReadingChanged(object sender, AccelerometerHelperReadingEventArgs e)
        {
            //Check if the phone is still
            if (Math.Abs(e.RawAcceleration.Magnitude - e.LowPassFilteredAcceleration.Magnitude) < 0.08)     //raw acceleration - low pass acceleration
            {
                // A raw versus low-pass magnitude gap under 0.08 counts as still; going back to
                // Idle lets the next movement choose a fresh direction.
                currentFlickDirection = FlickType.Idle;
                return;
            }


            // A direction is chosen only from Idle, so once set it stays fixed until the phone is
            // still again; the reading that sets it never fires the event itself.
            if (currentFlickDirection == FlickType.Idle)
            {
                //Check Direction
                double xDir = e.RawAcceleration.X - e.LowPassFilteredAcceleration.X;
                double yDir = e.RawAcceleration.Y - e.LowPassFilteredAcceleration.Y;

                // The axis with the larger deviation wins, and it must pass ±0.8 or the state
                // stays Idle; e.g. xDir 0.9 and yDir 0.3 give Left in portrait but Up in
                // landscape.
                if (Math.Abs(xDir) > Math.Abs(yDir))
                {

                    if (xDir > 0.8)
                    {
                        if (OrientationLib.GetIsInPortraitMode(Orientation))
                            currentFlickDirection = FlickType.Left;
                        else
                            currentFlickDirection = FlickType.Up;
                    }
                    else if (xDir < -0.8)
                    {
                        if (OrientationLib.GetIsInPortraitMode(Orientation))
                            currentFlickDirection = FlickType.Right;
                        else
                            currentFlickDirection = FlickType.Down;
                    }
                }
                else
                {
                    if (yDir > 0.8)
                    {                       
                        if (OrientationLib.GetIsInPortraitMode(Orientation))
                            currentFlickDirection = FlickType.Down;
                        else
                            currentFlickDirection = FlickType.Right;
                    }
                    else if (yDir < -0.8)
                    {
                        if (OrientationLib.GetIsInPortraitMode(Orientation))
                            currentFlickDirection = FlickType.Up;
                        else
                            currentFlickDirection = FlickType.Left;
                    }
                }
            }
            else if ((DateTime.Now - lastFlickDetectedTime) > TimeSpan.FromSeconds(1) && Math.Abs(e.RawAcceleration.Magnitude - e.AverageAcceleration.Magnitude) > 0.2)
            {
                // Reached only with a direction set: it fires once more than a second has passed
                // since the last flick and the raw magnitude differs from the average by over 0.2.
                FireFlickOccured(currentFlickDirection);
                // The direction stays set after firing, so continued motion can fire the same
                // direction again a second later.
                lastFlickDetectedTime = DateTime.Now;
            }
        }

        private void FireFlickOccured(FlickType flickType)
        {
            // With no handlers attached the flick is dropped.
            if (FlickOccured != null)
                FlickOccured(this, new FlickOccuredEventArgs(flickType));
        }

        public event EventHandler<FlickOccuredEventArgs> FlickOccured;
    }

    public class FlickOccuredEventArgs : EventArgs
    {
        public FlickType FlickType { get; set; }

        public FlickOccuredEventArgs(FlickType flickType)
        {
            FlickType = flickType;
        }
    }
}
