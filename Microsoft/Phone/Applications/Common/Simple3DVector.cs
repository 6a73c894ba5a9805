using System;

namespace Microsoft.Phone.Applications.Common
{
    /// <summary>
    /// An acceleration in g along the device's axes: X to the right, Y to the top of the screen, Z
    /// out of the screen.
    /// </summary>
    public class Simple3DVector
    {
        public Simple3DVector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public double Magnitude
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }
    }
}
