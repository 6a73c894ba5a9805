// Stand-in for Silverlight for Windows Phone: Application, Deployment, resource dictionaries, styles and the phone theme resources.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsPhone.Xaml;

namespace System.Windows
{
    public class Application
    {
        UIElement rootVisual;

        /// <summary>The thread that creates the application is the UI thread.</summary>
        public Application()
        {
            Current = this;
            Dispatcher.Main.BindToCurrentThread();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>The services App.xaml declares (the phone's PhoneApplicationService).</summary>
        public IList<IApplicationService> ApplicationLifetimeObjects { get; } = new List<IApplicationService>();

        /// <summary>The live tree's root: setting it makes its elements live (Loaded is queued).</summary>
        public UIElement RootVisual
        {
            get => rootVisual;
            set
            {
                if (rootVisual == value) return;
                if (rootVisual != null) LayoutManager.SetLive(rootVisual, false);
                rootVisual = value;
                if (value != null) LayoutManager.SetLive(value, true);
            }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>An exception escaping dispatched work: true when an UnhandledException handler set Handled.</summary>
        internal static bool Handle(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception);
            Current?.UnhandledException?.Invoke(Current, args);
            return args.Handled;
        }

        /// <summary>The phone theme's resources, the last place a {StaticResource} key is looked up.</summary>
        internal static readonly ResourceDictionary Theme = CreateTheme();

        static ResourceDictionary CreateTheme()
        {
            var theme = new ResourceDictionary();
            void Brush(string key, uint argb) => theme[key] = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            Brush("PhoneForegroundBrush", 0xFFFFFFFF);
            Brush("PhoneBackgroundBrush", 0xFF000000);
            Brush("PhoneContrastBackgroundBrush", 0xFFFFFFFF);
            Brush("PhoneAccentBrush", 0xFF1BA1E2);
            Brush("PhoneChromeBrush", 0xFF1F1F1F);
            Brush("PhoneSubtleBrush", 0x99FFFFFF);
            Brush("PhoneDisabledBrush", 0x66FFFFFF);
            theme["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            theme["PhoneFontFamilySemiBold"] = new FontFamily("Segoe WP Semibold");
            var sizes = new Dictionary<string, double>
            {
                ["Small"] = 18.667, ["Normal"] = 20, ["Medium"] = 22.667, ["MediumLarge"] = 25.333,
                ["Large"] = 32, ["ExtraLarge"] = 42.667, ["ExtraExtraLarge"] = 72, ["Huge"] = 186.667,
            };
            foreach (var size in sizes) theme["PhoneFontSize" + size.Key] = size.Value;
            Style Text(double size, string brush) => new Style(typeof(TextBlock))
            {
                Setters =
                {
                    new Setter(TextBlock.FontFamilyProperty, theme["PhoneFontFamilyNormal"]),
                    new Setter(TextBlock.FontSizeProperty, size),
                    new Setter(TextBlock.ForegroundProperty, theme[brush]),
                },
            };
            theme["PhoneTextNormalStyle"] = Text(20, "PhoneForegroundBrush");
            theme["PhoneTextLargeStyle"] = Text(32, "PhoneForegroundBrush");
            theme["PhoneTextSubtleStyle"] = Text(20, "PhoneSubtleBrush");
            return theme;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled = false) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public sealed class ApplicationServiceContext { }

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    /// <summary>Keys are strings (x:Key) or, for implicit styles, the target Type.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        public bool Contains(object key) => ContainsKey(key);
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; set; }
        public Collection<Setter> Setters { get; } = new Collection<Setter>();

        /// <summary>Sets each setter's value where the element has no local value of its own.</summary>
        internal void ApplyTo(FrameworkElement element)
        {
            foreach (var setter in Setters)
            {
                if (setter.Property == null || element.HasLocalOrAnimatedValue(setter.Property)) continue;
                var value = setter.Value is string s && setter.Property.PropertyType != typeof(string) && setter.Property.PropertyType != typeof(object)
                    ? XamlValues.Convert(s, setter.Property.PropertyType) : setter.Value;
                element.SetValue(setter.Property, value);
            }
        }
    }

    public sealed class Setter : DependencyObject
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }

        /// <summary>In XAML a property name, resolved against the enclosing Style's TargetType.</summary>
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's child elements or text go to (Panel.Children,
    /// ContentControl.Content, Border.Child, ...); a collection-typed one gets each child added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
