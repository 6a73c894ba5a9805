/*
 * Extension methods for walking up the visual tree. GetVisualParent returns the direct parent, and
 * GetVisualAncestors yields each ancestor in turn, nearest first, leaving out the starting node.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace My3DBrowser
{
    internal static class TreeHelpers
    {
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            var parent = node.GetVisualParent();
            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }

        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            // A parent that is not a FrameworkElement gives null, so the ancestor walk stops
            // there.
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
