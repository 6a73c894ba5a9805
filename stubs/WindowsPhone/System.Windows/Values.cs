// Stand-in for Silverlight for Windows Phone: the value types and enums of System.Windows.
namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum GridUnitType { Auto, Pixel, Star }
    public enum TextAlignment { Center, Left, Right }
    public enum TextWrapping { NoWrap = 1, Wrap = 2 }
    public enum TextTrimming { None, WordEllipsis }

    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() => Weight.ToString();
    }

    /// <summary>The named weights; the XAML loader also reads weight names from here.</summary>
    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight { Weight = 400 };
        public static FontWeight Bold => new FontWeight { Weight = 700 };
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
        {
            TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft;
        }

        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => $"{X},{Y}";
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() => $"{Width},{Height}";
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
    }

    /// <summary>A TimeSpan, or Automatic (the timeline's natural length; also default(Duration)), or Forever.</summary>
    public struct Duration
    {
        readonly TimeSpan timeSpan;
        readonly int kind; // 0 Automatic, 1 TimeSpan, 2 Forever

        public Duration(TimeSpan timeSpan) { this.timeSpan = timeSpan; kind = 1; }
        Duration(int kind) { timeSpan = TimeSpan.Zero; this.kind = kind; }

        public static Duration Automatic => default;
        public static Duration Forever => new Duration(2);
        public bool HasTimeSpan => kind == 1;
        public TimeSpan TimeSpan => HasTimeSpan ? timeSpan : throw new InvalidOperationException("Duration has no TimeSpan");

        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
        public override string ToString() => kind == 1 ? timeSpan.ToString() : kind == 0 ? "Automatic" : "Forever";
    }
}
