/*
 * Tilts the attached element in 3D with the phone by driving a PlaneProjection from accelerometer
 * readings. Enabling while attached, or attaching while enabled, runs Initialize, which reuses or
 * creates the PlaneProjection and subscribes to the shared AccelerometerHelper; disabling or
 * detaching unsubscribes and clears the element's Projection. The behavior never switches the
 * accelerometer on itself.
 */
using System;
using Microsoft.Phone.Applications.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace My3DBrowser.Behaviors
{
    public class SensorPlaneProjectionBehavior : Behavior<FrameworkElement>
    {
        private PlaneProjection pp;
        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set 
            {
                // Returning on an unchanged value keeps the handler from being subscribed twice.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;

                if (value)
                {
                    // Before attachment there is no element; OnAttached then performs the setup.
                    if (AssociatedObject != null)
                        Initialize();
                }
                else
                {
                    // This clears Projection even when it was a PlaneProjection the element
                    // already had.
                    DeInitialize();
                }
            }
        }

        private void DeInitialize()
        {
            if (AssociatedObject == null)
                return;

            AccelerometerHelper.Instance.ReadingChanged -= AccelerometerOnCurrentValueChanged;
            AssociatedObject.Projection = null;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (IsEnabled)
                Initialize();
        }

        private void Initialize()
        {
            // With a null RenderTransform nothing is subscribed and the element never tilts.
            if (AssociatedObject.RenderTransform != null)
            {
                if (AssociatedObject.Projection is PlaneProjection)
                {
                    pp = AssociatedObject.Projection as PlaneProjection;
                }
                else if (AssociatedObject.Projection == null)
                {
                    //create new PlaneProjection and set it as the projection for the associated Object.
                    pp = new PlaneProjection();
                    AssociatedObject.Projection = pp;
                }
                else
                {
                    // Any other projection type makes enabling fail.
                    throw new InvalidOperationException("Projection of the associated object must be null or a planeprojection"); 
                }

                //start accelerometer, which turns the projection found or made above
                AccelerometerHelper.Instance.ReadingChanged += AccelerometerOnCurrentValueChanged;
            }
        }

        private void AccelerometerOnCurrentValueChanged(object sender, AccelerometerHelperReadingEventArgs args)
        {
            // Marshal to the UI thread
            Dispatcher.BeginInvoke(() => 
            {
                // Dividing each component by the magnitude bounds rotation to ±45 degrees; e.g. Y
                // 0.5 with magnitude 1.0 gives RotationX 22.5.
                var currentValue = args.LowPassFilteredAcceleration;
                pp.RotationX = (currentValue.Y * 45) / (currentValue.Magnitude);
                pp.RotationY = (currentValue.X * 45) / (currentValue.Magnitude);
            });
        }

        private double RadiantToDegree(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Runs after base detaching, while AssociatedObject is still available for the null
            // check.
            DeInitialize();
        }
    }
}
