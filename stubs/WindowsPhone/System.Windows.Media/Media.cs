// Stand-in for Silverlight for Windows Phone: brushes, colours, fonts, transforms, projections, geometry (as data), cache modes and VisualTreeHelper.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum StretchDirection { UpOnly, DownOnly, Both }
    public enum PenLineJoin { Miter, Bevel, Round }
    /// <summary>
    /// Silverlight's enum also has Individualizing and AcquiringLicense, which are missing here.
    /// </summary>
    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }

    /// <summary>Kept as set: nothing is drawn, so nothing is cached.</summary>
    public abstract class CacheMode : DependencyObject { }
    /// <summary>
    /// Silverlight's BitmapCache also has a RenderAtScale property, which is missing here.
    /// </summary>
    public sealed class BitmapCache : CacheMode { }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    /// <summary>Named colours; the XAML loader also reads colour names from here.</summary>
    public static class Colors
    {
        /// <summary>
        /// Only seven colours are defined here, while Silverlight's Colors also has others such as
        /// Red, Blue and Yellow.
        /// </summary>
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color DarkGray => Color.FromArgb(255, 169, 169, 169);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color DimGray => Color.FromArgb(255, 105, 105, 105);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }

    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(Brush), new PropertyMetadata(1.0));
        public static readonly DependencyProperty TransformProperty = DependencyProperty.Register("Transform", typeof(Transform), typeof(Brush), null);
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Transform Transform { get => (Transform)GetValue(TransformProperty); set => SetValue(TransformProperty, value); }
    }

    public sealed class GradientStop : DependencyObject
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(GradientStop), null);
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(GradientStop), null);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        /// <summary>
        /// A plain Collection with no setter here, whereas Silverlight's GradientStops is a
        /// GradientStopCollection.
        /// </summary>
        public Collection<GradientStop> GradientStops { get; } = new Collection<GradientStop>();
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public static readonly DependencyProperty StartPointProperty = DependencyProperty.Register("StartPoint", typeof(Point), typeof(LinearGradientBrush), null);
        public static readonly DependencyProperty EndPointProperty = DependencyProperty.Register("EndPoint", typeof(Point), typeof(LinearGradientBrush), new PropertyMetadata(new Point(1, 1)));
        public Point StartPoint { get => (Point)GetValue(StartPointProperty); set => SetValue(StartPointProperty, value); }
        public Point EndPoint { get => (Point)GetValue(EndPointProperty); set => SetValue(EndPointProperty, value); }
    }

    public abstract class TileBrush : Brush
    {
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(TileBrush), new PropertyMetadata(Stretch.Fill));
        public Stretch Stretch { get => (Stretch)GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
    }

    public sealed class ImageBrush : TileBrush
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageBrush), null);
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    }

    /// <summary>Paints a video (nothing is painted here).</summary>
    public sealed class VideoBrush : TileBrush { }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public override string ToString() => Color.ToString();
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override string ToString() => Source;
    }

    public class ImageSource : DependencyObject { }

    public abstract class Transform : DependencyObject { }

    public sealed class TransformCollection : Collection<Transform> { }

    [ContentProperty("Children")]
    public sealed class TransformGroup : Transform
    {
        public TransformCollection Children { get; set; } = new TransformCollection();
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), null);
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(RotateTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(RotateTransform), null);
        public double Angle { get => (double)GetValue(AngleProperty); set => SetValue(AngleProperty, value); }
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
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
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty SkewXProperty = DependencyProperty.Register("SkewX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty SkewYProperty = DependencyProperty.Register("SkewY", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), null);
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), null);
        public double CenterX { get => (double)GetValue(CenterXProperty); set => SetValue(CenterXProperty, value); }
        public double CenterY { get => (double)GetValue(CenterYProperty); set => SetValue(CenterYProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double SkewX { get => (double)GetValue(SkewXProperty); set => SetValue(SkewXProperty, value); }
        public double SkewY { get => (double)GetValue(SkewYProperty); set => SetValue(SkewYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double TranslateX { get => (double)GetValue(TranslateXProperty); set => SetValue(TranslateXProperty, value); }
        public double TranslateY { get => (double)GetValue(TranslateYProperty); set => SetValue(TranslateYProperty, value); }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), null);
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), null);

        public double X { get => (double)GetValue(XProperty); set => SetValue(XProperty, value); }
        public double Y { get => (double)GetValue(YProperty); set => SetValue(YProperty, value); }
    }

    public abstract class Projection : DependencyObject { }

    /// <summary>
    /// Only five of the plane projection's properties exist here, while Silverlight also has ones
    /// such as CenterOfRotationX, LocalOffsetX and GlobalOffsetZ.
    /// </summary>
    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = DependencyProperty.Register("RotationX", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty RotationZProperty = DependencyProperty.Register("RotationZ", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty CenterOfRotationZProperty = DependencyProperty.Register("CenterOfRotationZ", typeof(double), typeof(PlaneProjection), null);
        public static readonly DependencyProperty LocalOffsetYProperty = DependencyProperty.Register("LocalOffsetY", typeof(double), typeof(PlaneProjection), null);

        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double RotationZ { get => (double)GetValue(RotationZProperty); set => SetValue(RotationZProperty, value); }
        public double CenterOfRotationZ { get => (double)GetValue(CenterOfRotationZProperty); set => SetValue(CenterOfRotationZProperty, value); }
        public double LocalOffsetY { get => (double)GetValue(LocalOffsetYProperty); set => SetValue(LocalOffsetYProperty, value); }
    }

    /// <summary>A geometry is kept as its XAML text (path mini-language), not parsed.</summary>
    public class Geometry : DependencyObject
    {
        internal Geometry() { }
        internal Geometry(string data) { Data = data; }
        internal string Data { get; }
        public override string ToString() => Data ?? base.ToString();
    }

    /// <summary>
    /// Silverlight's RectangleGeometry also has RadiusX and RadiusY, which are missing here.
    /// </summary>
    public sealed class RectangleGeometry : Geometry
    {
        public static readonly DependencyProperty RectProperty = DependencyProperty.Register("Rect", typeof(Rect), typeof(RectangleGeometry), null);
        public Rect Rect { get => (Rect)GetValue(RectProperty); set => SetValue(RectProperty, value); }
    }

    /// <summary>Walks the element tree (the stand-in has one tree: children and parents as held).</summary>
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.TreeChildren.Count() ?? 0;
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).TreeChildren.ElementAt(childIndex);
        public static DependencyObject GetParent(DependencyObject reference) => (reference as UIElement)?.VisualParent;
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Only None exists here, while Silverlight also has DelayCreation, IgnoreImageCache and
    /// BackgroundCreation.
    /// </summary>
    public enum BitmapCreateOptions { None = 0 }

    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    /// <summary>An image by its Uri; nothing is downloaded or decoded.</summary>
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        /// <summary>
        /// PixelWidth and PixelHeight are never set here and stay 0, whereas Silverlight fills them
        /// in once the image is decoded.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        /// <summary>
        /// Defaults to None here, while a Silverlight BitmapImage starts with DelayCreation.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
    }
}
