// Stand-in for Silverlight for Windows Phone: visual states (VisualStateManager, groups, states), the
// template attributes and PropertyPath.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public static class VisualStateManager
    {
        /// <summary>Attached: the groups declared on an element (XAML: VisualStateManager.VisualStateGroups).</summary>
        public static readonly DependencyProperty VisualStateGroupsProperty =
            DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collection<VisualStateGroup>), typeof(VisualStateManager), null);

        public static Collection<VisualStateGroup> GetVisualStateGroups(FrameworkElement obj)
        {
            if (obj == null) return new Collection<VisualStateGroup>();
            var groups = (Collection<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        /// <summary>
        /// Finds the state among the groups of the control's root element (template root, or the
        /// content of a UserControl/ContentControl) or of the control itself; begins its storyboard,
        /// stops the group's previous one, sets CurrentState and raises CurrentStateChanged.
        /// False when no group has the state.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null || stateName == null) return false;
            foreach (var root in new[] { control.StateRoot, control })
            {
                foreach (var group in GetVisualStateGroups(root).ToList())
                {
                    var state = group.States.FirstOrDefault(s => s.Name == stateName);
                    if (state == null) continue;
                    group.GoTo(state, root, control);
                    return true;
                }
            }
            return false;
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public string Name { get; internal set; }
        public Collection<VisualState> States { get; } = new Collection<VisualState>();
        public VisualState CurrentState { get; private set; }
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        internal void GoTo(VisualState state, FrameworkElement root, Control control)
        {
            var old = CurrentState;
            if (old == state) return;
            state.Storyboard?.Begin(root);
            old?.Storyboard?.Stop();
            CurrentState = state;
            CurrentStateChanged?.Invoke(this, new VisualStateChangedEventArgs { OldState = old, NewState = state, Control = control });
        }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; internal set; }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; internal set; }
        public VisualState NewState { get; internal set; }
        public Control Control { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary>
    /// A path of property steps: "Opacity", "(UIElement.Opacity)",
    /// "(UIElement.Projection).(PlaneProjection.RotationY)", "Children[0].X". The owner type in a
    /// "(Type.Name)" step is not checked: the name is looked up on the object at hand.
    /// </summary>
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path ?? ""; }
        public PropertyPath(string path, params object[] pathParameters) : this(path) { }

        public string Path { get; }

        /// <summary>The steps: (owner type name or null, property name or null, index or -1).</summary>
        internal IEnumerable<(string Owner, string Name, int Index)> Steps()
        {
            var steps = new List<(string, string, int)>();
            int i = 0;
            var p = Path.Trim();
            if (p == "" || p == ".") return steps;
            while (i < p.Length)
            {
                if (p[i] == '.') { i++; continue; }
                if (p[i] == '[')
                {
                    var close = p.IndexOf(']', i);
                    steps.Add((null, null, int.Parse(p.Substring(i + 1, close - i - 1))));
                    i = close + 1;
                    continue;
                }
                string name, owner = null;
                if (p[i] == '(')
                {
                    var close = p.IndexOf(')', i);
                    name = p.Substring(i + 1, close - i - 1);
                    var dot = name.LastIndexOf('.');
                    if (dot > 0) owner = name.Substring(0, dot).Trim();
                    name = name.Substring(dot + 1);
                    i = close + 1;
                }
                else
                {
                    var end = p.IndexOfAny(new[] { '.', '[' }, i);
                    if (end < 0) end = p.Length;
                    name = p.Substring(i, end - i);
                    i = end;
                }
                steps.Add((owner, name.Trim(), -1));
            }
            return steps;
        }
    }
}
