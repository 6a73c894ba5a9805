// Stand-in for Silverlight for Windows Phone: the gradient and video brushes, transforms, power easing and the Ellipse and Path shapes the tutorial overlays use (kept as their properties; nothing is drawn).
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    [ContentProperty("GradientStops")]
    public sealed class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new Point(1, 1);
        public Collection<GradientStop> GradientStops { get; } = new Collection<GradientStop>();
    }

    /// <summary>Paints with video from a source; no source is set and nothing is shown here.</summary>
    public sealed class VideoBrush : Brush
    {
        public Transform Transform { get; set; }
    }

    [ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public Collection<Transform> Children { get; } = new Collection<Transform>();
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));

        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);
        public double Angle { get => (double)GetValue(AngleProperty); set => SetValue(AngleProperty, value); }
    }

    public sealed class SkewTransform : Transform
    {
        public static readonly DependencyProperty AngleXProperty = DependencyProperty.Register("AngleX", typeof(double), typeof(SkewTransform), null);
        public static readonly DependencyProperty AngleYProperty = DependencyProperty.Register("AngleY", typeof(double), typeof(SkewTransform), null);

        public double AngleX { get => (double)GetValue(AngleXProperty); set => SetValue(AngleXProperty, value); }
        public double AngleY { get => (double)GetValue(AngleYProperty); set => SetValue(AngleYProperty, value); }
    }

    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty SkewXProperty = DependencyProperty.Register("SkewX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty SkewYProperty = DependencyProperty.Register("SkewY", typeof(double), typeof(CompositeTransform), null);

        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double TranslateX { get => (double)GetValue(TranslateXProperty); set => SetValue(TranslateXProperty, value); }
        public double TranslateY { get => (double)GetValue(TranslateYProperty); set => SetValue(TranslateYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double SkewX { get => (double)GetValue(SkewXProperty); set => SetValue(SkewXProperty, value); }
        public double SkewY { get => (double)GetValue(SkewYProperty); set => SetValue(SkewYProperty, value); }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    /// <summary>t to the power Power, eased in, out or both.</summary>
    public sealed class PowerEase : IEasingFunction
    {
        public double Power { get; set; } = 2;
        public EasingMode EasingMode { get; set; }

        public double Ease(double normalizedTime)
        {
            double In(double t) => Math.Pow(t, Power);
            switch (EasingMode)
            {
                case EasingMode.EaseIn: return In(normalizedTime);
                case EasingMode.EaseOut: return 1 - In(1 - normalizedTime);
                default: return normalizedTime < 0.5 ? In(normalizedTime * 2) / 2 : 1 - In((1 - normalizedTime) * 2) / 2;
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public sealed class Ellipse : Shape { }

    public sealed class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(System.Windows.Media.Geometry), typeof(Path), null);
        public System.Windows.Media.Geometry Data { get => (System.Windows.Media.Geometry)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }
}
