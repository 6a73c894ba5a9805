// Stand-in for Silverlight for Windows Phone: dependency objects and properties (values, defaults, callbacks, attached, inherited and animated values, bindings).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback) { }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    /// <summary>
    /// A registered property. Register/RegisterAttached keep it under (owner type, name), so the XAML
    /// loader and animations find it by name on a type or its bases (Find) or on an attached owner.
    /// </summary>
    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata;
            IsAttached = attached;
            var value = metadata?.DefaultValue;
            DefaultValue = value == null && propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null
                ? Activator.CreateInstance(propertyType) : value;
        }

        internal string Name { get; }
        internal Type PropertyType { get; }
        internal Type OwnerType { get; }
        internal PropertyMetadata Metadata { get; }
        internal bool IsAttached { get; }
        internal object DefaultValue { get; }
        /// <summary>Inherited down the element tree when not set locally (DataContext).</summary>
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registry) registry[(dp.OwnerType, dp.Name)] = dp;
            return dp;
        }

        /// <summary>The property called <paramref name="name"/> on the type or its nearest base.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                    if (registry.TryGetValue((t, name), out var dp)) return dp;
            }
            return null;
        }

        public override string ToString() => OwnerType.Name + "." + Name;
    }

    /// <summary>
    /// Value layers, highest first: animated (owned by the storyboard that began last on it), local
    /// (SetValue, bindings, styles), inherited (for Inherits properties, from InheritanceParent), default.
    /// A change of the effective value runs the metadata callback, OnPropertyChanged and the observers.
    /// </summary>
    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> local = new Dictionary<DependencyProperty, object>();
        Dictionary<DependencyProperty, (object Value, object Owner)> animated;
        Dictionary<DependencyProperty, BindingExpression> bindings;

        /// <summary>Observers of effective value changes (bindings, template bindings).</summary>
        internal event Action<DependencyObject, DependencyProperty> ValueChanged;

        public Dispatcher Dispatcher => Dispatcher.Main;

        /// <summary>Where inherited values and binding contexts come from: the tree parent, or the
        /// element a behaviour, trigger or action is attached to.</summary>
        internal virtual DependencyObject InheritanceParent => null;

        public object GetValue(DependencyProperty dp)
        {
            if (animated != null && animated.TryGetValue(dp, out var a)) return a.Value;
            if (local.TryGetValue(dp, out var v)) return v;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            return local.TryGetValue(dp, out var v) ? v : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (bindings != null && bindings.TryGetValue(dp, out var b) && b.Binding.Mode != BindingMode.TwoWay)
                ClearBinding(dp);
            SetLocal(dp, value);
        }

        internal bool HasLocalOrAnimatedValue(DependencyProperty dp)
        {
            return local.ContainsKey(dp) || (animated != null && animated.ContainsKey(dp));
        }

        internal void SetLocal(DependencyProperty dp, object value)
        {
            value = Coerce(dp, value);
            Change(dp, () => local[dp] = value);
        }

        static object Coerce(DependencyProperty dp, object value)
        {
            if (value == null || dp.PropertyType.IsInstanceOfType(value)) return value;
            var type = Nullable.GetUnderlyingType(dp.PropertyType) ?? dp.PropertyType;
            if (type.IsEnum && value is string s) return Enum.Parse(type, s, true);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                return Convert.ChangeType(value, type, Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>The storyboard <paramref name="owner"/> takes the property over, holding its current value.</summary>
        internal void ClaimAnimation(DependencyProperty dp, object owner)
        {
            var current = GetValue(dp);
            animated ??= new Dictionary<DependencyProperty, (object, object)>();
            animated[dp] = (current, owner);
        }

        internal void SetAnimatedValue(DependencyProperty dp, object value, object owner)
        {
            if (animated == null || !animated.TryGetValue(dp, out var a) || a.Owner != owner) return;
            value = Coerce(dp, value);
            Change(dp, () => animated[dp] = (value, owner));
        }

        internal void ReleaseAnimation(DependencyProperty dp, object owner)
        {
            if (animated == null || !animated.TryGetValue(dp, out var a) || a.Owner != owner) return;
            Change(dp, () => animated.Remove(dp));
        }

        internal BindingExpression SetBindingCore(DependencyProperty dp, Binding binding)
        {
            ClearBinding(dp);
            var expression = new BindingExpression(this, dp, binding);
            (bindings ??= new Dictionary<DependencyProperty, BindingExpression>())[dp] = expression;
            expression.Activate();
            return expression;
        }

        internal bool HasBinding(DependencyProperty dp) => bindings != null && bindings.ContainsKey(dp);

        void ClearBinding(DependencyProperty dp)
        {
            if (bindings != null && bindings.Remove(dp, out var old)) old.Detach();
        }

        /// <summary>Re-evaluates this object's bindings, e.g. once its context element is known.</summary>
        internal void RefreshBindings()
        {
            if (bindings != null)
                foreach (var b in bindings.Values.ToList()) b.Activate();
        }

        void Change(DependencyProperty dp, Action mutate)
        {
            var old = GetValue(dp);
            mutate();
            var now = GetValue(dp);
            if (!Equals(old, now)) RaiseChanged(dp, old, now);
        }

        internal void RaiseChanged(DependencyProperty dp, object old, object now)
        {
            dp.Metadata?.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, old, now));
            OnValueChanged(dp, old, now);
            ValueChanged?.Invoke(this, dp);
        }

        /// <summary>Hook for subclasses (inheritance down the tree, text change events).</summary>
        internal virtual void OnValueChanged(DependencyProperty dp, object oldValue, object newValue) { }

        /// <summary>Property by name for the XAML loader: the most derived declaration wins, so a
        /// property hidden with <c>new</c> (WatermarkedTextBox.IsEnabled) is found before the base one.</summary>
        internal static PropertyInfo FindClrProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            return null;
        }
    }
}
