// Stand-in for Silverlight for Windows Phone: a placeholder of the few UI types that Common's
// extension methods name, until the UI core of the stand-in replaces it.
namespace System.Windows
{
    public class DependencyObject { }
    public class PropertyPath { public PropertyPath(string path) { } }
    public struct Duration { public Duration(TimeSpan timeSpan) { } }
}
namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference) { return 0; }
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { throw new ArgumentOutOfRangeException(); }
    }
}
namespace System.Windows.Media.Animation
{
    using System.Collections.Generic;
    public class Timeline : DependencyObject { public Duration Duration { get; set; } }
    public class DoubleAnimation : Timeline { public double? To { get; set; } }
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        public event EventHandler Completed { add { } remove { } }
        public void Begin() { }
        public static void SetTarget(Timeline timeline, DependencyObject target) { }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { }
    }
}
namespace System.Windows.Controls { }
namespace System.Windows.Ink { }
