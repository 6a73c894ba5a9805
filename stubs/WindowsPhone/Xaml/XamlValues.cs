// Stand-in for Silverlight's XAML type converters and markup extensions: attribute text to a property's type, and {Name …} markup.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WindowsPhone.Xaml
{
    /// <summary>
    /// Colour names resolve only through the properties of Colors, so a name such as AliceBlue
    /// throws FormatException in this stub, while Silverlight's XAML parser accepts the full set of
    /// named colours.
    /// </summary>
    internal static class XamlValues
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        internal static object Convert(string text, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            text = text.Trim();
            if (t == typeof(string) || t == typeof(object)) return text;
            if (t.IsEnum) return Enum.Parse(t, text, true);
            if (t == typeof(bool)) return bool.Parse(text);
            if (t == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, Invariant);
            if (t.IsPrimitive) return System.Convert.ChangeType(text, t, Invariant);
            if (t == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(CornerRadius))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(GridLength))
            {
                if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (text.EndsWith("*")) return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), Invariant), GridUnitType.Star);
                return new GridLength(double.Parse(text, Invariant));
            }
            if (t == typeof(Point))
            {
                var n = Numbers(text);
                return new Point(n[0], n[1]);
            }
            if (t == typeof(Color)) return ParseColor(text);
            if (t == typeof(FontWeight)) return typeof(FontWeights).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null)
                ?? throw new FormatException($"unknown font weight '{text}'");
            if (t == typeof(InputScope))
                return new InputScope { Names = { new InputScopeName((InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), text, true)) } };
            if (t.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ParseColor(text));
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(text, Invariant);
            if (t == typeof(Duration))
                return text == "Automatic" ? Duration.Automatic : text == "Forever" ? Duration.Forever : new Duration(TimeSpan.Parse(text, Invariant));
            if (t == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(text, Invariant));
            if (t == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (t.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (t.IsAssignableFrom(typeof(Geometry))) return new Geometry(text);
            var ctor = t.GetConstructor(new[] { typeof(string) });
            if (ctor != null) return ctor.Invoke(new object[] { text });
            var parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { text });
            throw new FormatException($"no conversion of '{text}' to {t.Name}");
        }

        static double[] Numbers(string text) =>
            text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Invariant)).ToArray();

        /// <summary>#AARRGGBB, #RRGGBB, #ARGB, #RGB or a name of Colors.</summary>
        static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                var hex = text.Substring(1);
                if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
                if (hex.Length == 6) hex = "FF" + hex;
                var v = uint.Parse(hex, NumberStyles.HexNumber, Invariant);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return named != null ? (Color)named.GetValue(null) : throw new FormatException($"unknown colour '{text}'");
        }
    }

    /// <summary>A markup extension: {Name Positional, Key=Value, Key={Nested}}, with 'quoted' values
    /// and backslash escapes (StringFormat=\{0:P0\}). The name loses its prefix (x:Null → Null).</summary>
    internal sealed class Markup
    {
        internal string Name;
        internal string Positional;
        internal readonly Dictionary<string, object> Args = new Dictionary<string, object>();

        internal static Markup Parse(string text)
        {
            int i = 0;
            return Parse(text, ref i);
        }

        static Markup Parse(string s, ref int i)
        {
            var markup = new Markup();
            i++; // '{'
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}') i++;
            markup.Name = s.Substring(start, i - start);
            markup.Name = markup.Name.Substring(markup.Name.IndexOf(':') + 1);
            while (i < s.Length)
            {
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
                if (i >= s.Length || s[i] == '}') { i++; break; }
                var token = ReadValue(s, ref i, true);
                if (i < s.Length && s[i] == '=')
                {
                    i++;
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    markup.Args[((string)token).Trim()] = ReadValue(s, ref i, false);
                }
                else markup.Positional = token as string ?? markup.Positional;
            }
            return markup;
        }

        static object ReadValue(string s, ref int i, bool key)
        {
            if (s[i] == '{' && !(i + 1 < s.Length && s[i + 1] == '}')) return Parse(s, ref i);
            if (s[i] == '\'' || s[i] == '"')
            {
                var quote = s[i++];
                var quoted = new StringBuilder();
                while (i < s.Length && s[i] != quote)
                {
                    if (s[i] == '\\' && i + 1 < s.Length) i++;
                    quoted.Append(s[i++]);
                }
                i++;
                return quoted.ToString();
            }
            var text = new StringBuilder();
            while (i < s.Length && s[i] != ',' && s[i] != '}' && !(key && s[i] == '='))
            {
                if (s[i] == '\\' && i + 1 < s.Length) i++;
                text.Append(s[i++]);
            }
            return text.ToString().Trim();
        }
    }
}
