using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// indicates whether the string is null, empty or whitespace
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsNullOrWhiteSpace(this string data)
        {
            // Null, empty, or only whitespace characters of any kind return true.
            return (string.IsNullOrEmpty(data) || Regex.IsMatch(data, @"^[\s]*$"));
        }
        // Recurses through the child elements of the specified parent.
        public static IEnumerator<DependencyObject> GetDescendantsEnumerator(this DependencyObject parent)
        {
            int numOfChildren = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numOfChildren; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                yield return child;

                // Search the child's children.
                var grandChildrenEnumerator = child.GetDescendantsEnumerator();
                while (grandChildrenEnumerator.MoveNext())
                {
                    yield return grandChildrenEnumerator.Current;
                }
            }
        }

        // Recurses through the child elements of the specified parent and calls the 
        // predicate method on each child. If the child that matches the parameter 
        // is found, the continueEnumeration method can run and return the child.
        public static DependencyObject FindFirstDescendant(this DependencyObject parent, Func<DependencyObject, bool> predicate)
        {
            var descendantsEnumerator = parent.GetDescendantsEnumerator();

            // Look at each child to see whether the child meets the predicate specified.
            while (descendantsEnumerator.MoveNext())
            {
                if (predicate(descendantsEnumerator.Current))
                {
                    return descendantsEnumerator.Current;
                }
            }
            return null;
        }

        /// <summary>
        /// The Completed handler is attached after Begin; this works because completion is raised
        /// later, but a zero duration would still complete asynchronously.
        /// </summary>
        public static Storyboard AnimateDoubleTo(this DependencyObject element, TimeSpan duration, PropertyPath propertyPath, double value, EventHandler completed = null)
        {
            // Set up a storyboard
            var storyboard = new Storyboard();
            var animation = new DoubleAnimation();
            animation.Duration = new Duration(duration);
            Storyboard.SetTargetProperty(animation, propertyPath);
            Storyboard.SetTarget(animation, element);

            // Animate toward the final value:
            animation.To = value;

            storyboard.Children.Add(animation);

            // Begin the animation:
            storyboard.Begin();

            if (null != completed)
            {
                storyboard.Completed += completed;
            }

            return storyboard;
        }

        public static string Dump(this Exception ex)
        {
            var retVal = string.Format("{0}\n{1}", ex.Message, ex.StackTrace);
            if (null != ex.InnerException)
            {
                retVal += "\n Inner Exception: \n" + ex.InnerException.Dump();
            }
            return retVal;
        }

        public static string DumpWithComment(this Exception ex, string comment)
        {
            // Comment comes first; lines are joined with " ### " and the result is cut to 250
            // characters, so deep inner exceptions may be lost.
            string dump = string.Format("{2}\n{0}\n{1}", ex.Message, ex.StackTrace, comment);
            if (null != ex.InnerException)
            {
                dump += "\n Inner Exception: \n" + ex.InnerException.Dump();
            }
            dump = dump.Replace("\n", " ### ");
            return dump.Substring(0, Math.Min(250, dump.Length));
        }
    }
}
