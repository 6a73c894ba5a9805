// Stand-in for Silverlight for Windows Phone: data binding (Binding, converters, binding expressions).
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Animation;
using WindowsPhone.Xaml;

namespace System.Windows.Data
{
    /// <summary>
    /// A binding expression finds its source and walks the path, subscribing to each step's change
    /// notifications, then pushes the converted value into the target. Each Activate first drops
    /// every earlier subscription, so a refresh rebuilds the whole chain. Only OneWay and TwoWay
    /// exist here; Silverlight also has OneTime.
    /// </summary>
    public enum BindingMode { OneWay = 1, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase { }

    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }

        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
    }

    /// <summary>
    /// Keeps a target property up to date with its source: Source, else the element named
    /// ElementName, else the DataContext of the target (for a DependencyObject outside the tree, of
    /// the element it is attached to). Follows INotifyPropertyChanged and dependency property changes
    /// along the path, and DataContext changes; TwoWay writes target changes back.
    /// </summary>
    public sealed class BindingExpression
    {
        readonly DependencyObject target;
        readonly DependencyProperty property;
        readonly List<Action> unsubscribe = new List<Action>();
        (object Owner, string Name) leaf;
        bool updating;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
        }

        internal Binding Binding { get; }

        internal void Activate()
        {
            Detach();
            if (Binding.Mode == BindingMode.TwoWay) Watch(target, property, OnTargetChanged);
            var source = Binding.Source;
            if (source == null)
            {
                var context = ContextElement();
                if (context == null) return;
                if (Binding.ElementName != null) source = context.FindName(Binding.ElementName);
                else
                {
                    var dataContextOwner = property == FrameworkElement.DataContextProperty && context == target ? context.VisualParent : context;
                    if (dataContextOwner == null) return;
                    Watch(dataContextOwner, FrameworkElement.DataContextProperty, Activate);
                    source = dataContextOwner.GetValue(FrameworkElement.DataContextProperty);
                }
            }
            var value = source;
            var steps = Binding.Path?.Steps().ToList() ?? new List<(string, string, int)>();
            leaf = (null, null);
            for (int i = 0; i < steps.Count && value != null; i++)
            {
                var owner = value;
                if (owner is DependencyObject d && steps[i].Name != null && PropertyPathWalker.FindProperty(d, steps[i]) is DependencyProperty dp)
                    Watch(d, dp, Refresh);
                else if (owner is INotifyPropertyChanged npc)
                {
                    var step = i;
                    PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == steps[step].Name) Refresh(); };
                    npc.PropertyChanged += handler;
                    unsubscribe.Add(() => npc.PropertyChanged -= handler);
                }
                leaf = (owner, steps[i].Name);
                value = PropertyPathWalker.Step(owner, steps[i]);
            }
            if (value == null && steps.Count > 0 && leaf.Owner == null) return;
            Push(value);
        }

        void Refresh()
        {
            if (!updating) Activate();
        }

        void Push(object value)
        {
            if (Binding.Converter != null)
                value = Binding.Converter.Convert(value, property.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (Binding.StringFormat != null) value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            if (value is string s && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
                value = XamlValues.Convert(s, property.PropertyType);
            else if (value != null && !(value is string) && property.PropertyType == typeof(string))
                value = System.Convert.ToString(value, CultureInfo.CurrentCulture); // e.g. a TimeSpan shown in a TextBlock
            if (value == null && property.PropertyType.IsValueType) value = property.DefaultValue;
            updating = true;
            try { target.SetLocal(property, value); }
            finally { updating = false; }
        }

        /// <summary>
        /// This writes back on every change of the target property. Silverlight's TextBox.Text, by
        /// default, updates its source only when the box loses focus.
        /// </summary>
        void OnTargetChanged()
        {
            if (updating || leaf.Owner == null || leaf.Name == null) return;
            var value = target.GetValue(property);
            var clr = DependencyObject.FindClrProperty(leaf.Owner.GetType(), leaf.Name);
            if (Binding.Converter != null)
                value = Binding.Converter.ConvertBack(value, clr?.PropertyType ?? typeof(object), Binding.ConverterParameter, CultureInfo.CurrentCulture);
            updating = true;
            try
            {
                if (clr != null && clr.CanWrite) clr.SetValue(leaf.Owner, value);
            }
            finally { updating = false; }
        }

        FrameworkElement ContextElement()
        {
            DependencyObject o = target;
            while (o != null && !(o is FrameworkElement)) o = o.InheritanceParent;
            return (FrameworkElement)o;
        }

        void Watch(DependencyObject source, DependencyProperty dp, Action changed)
        {
            Action<DependencyObject, DependencyProperty> handler = (s, p) => { if (p == dp) changed(); };
            source.ValueChanged += handler;
            unsubscribe.Add(() => source.ValueChanged -= handler);
        }

        internal void Detach()
        {
            foreach (var u in unsubscribe) u();
            unsubscribe.Clear();
        }
    }
}
