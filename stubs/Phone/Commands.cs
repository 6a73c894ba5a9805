// The phone's touch screen, keys, sensors and system as typed commands (DESIGN.md, "The phone"): each line acts on the running app through WindowsPhone.Host and gets one answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using WindowsPhone;

namespace Phone
{
    /// <summary>
    /// Called on the UI thread. A NAME is the x:Name of an element of the current page (or of the
    /// open context menu), or a path "outer.inner" where a name alone is not unique.
    /// </summary>
    public sealed class Commands
    {
        static readonly string[] Shown = { "Text", "Content", "Header", "IsChecked", "SelectedIndex", "Source", "DocumentTitle", "CurrentState" };

        /// <summary>The app has closed (close, or Back on its first page).</summary>
        public bool Ended { get; private set; }

        /// <summary>
        /// Carries out one command line as UI work, as the phone delivers its input: an exception
        /// from the app goes to its UnhandledException handler, and one left unhandled leaves here.
        /// </summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            Func<string> command;
            try { command = Parse(words[0], words.Skip(1).ToArray(), line.Trim()); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { command = null; }
            if (command == null) return "usage: " + Usage;
            if (words[0] == "wait")
                return command();
            string answer = null;
            var done = false;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try { answer = command(); }
                catch (Exception e) { answer = "exception: " + e.GetType().Name + ": " + e.Message; throw; }
                finally { done = true; }
            });
            Host.RunUntil(() => done, TimeSpan.FromHours(1));
            Host.Run(TimeSpan.Zero); // the work the input queued
            return answer;
        }

        const string Usage = "show [NAME] | tap NAME [INDEX] | tap link TEXT | hold NAME [INDEX] | hold link TEXT | hold image SRC | type NAME TEXT | enter NAME"
            + " | drag NAME DX DY | flick NAME left|right|up|down | pinch NAME RATIO | tilt X Y Z | orient portrait|landscape | network on|off"
            + " | back | answer ok|cancel | wait MS | deactivate | activate [preserved] | close";

        Func<string> Parse(string verb, string[] a, string line)
        {
            // The text after the first n words of the arguments.
            string Text(int n) => line.Split(' ', n + 2, StringSplitOptions.RemoveEmptyEntries)[n + 1];
            double Number(string s) => double.Parse(s, CultureInfo.InvariantCulture);
            switch (verb)
            {
                case "show": return () => a.Length == 0 ? Show() : With(a[0], e => Tree(e));
                case "tap" when a[0] == "link" && a.Length > 1: var link = Text(1); return () => InBrowser(b => b.TapLink(link), "link " + link);
                case "hold" when a[0] == "link" && a.Length > 1: link = Text(1); return () => InBrowser(b => b.HoldLink(link), "link " + link);
                case "hold" when a[0] == "image" && a.Length > 1: var src = Text(1); return () => InBrowser(b => b.HoldImage(src), "image " + src);
                case "tap" when a.Length > 1: var index = int.Parse(a[1]); return () => With(a[0], e => Done(Host.TapItem(e, index)));
                case "tap": return () => With(a[0], e => Done(Host.Tap(e)));
                case "hold" when a.Length > 1: index = int.Parse(a[1]); return () => With(a[0], e => Done(Host.HoldItem(e, index)));
                case "hold": return () => With(a[0], e => Done(Host.Hold(e)));
                case "type": var text = Text(1); return () => With(a[0], e => e is TextBox box ? Done(box.Text = text) : "not a text box: " + a[0]);
                case "enter": return () => With(a[0], e => { Host.PressKey(e, Key.Enter); return "ok"; });
                case "drag": var (dx, dy) = (Number(a[1]), Number(a[2])); return () => With(a[0], e => Done(Host.Drag(e, dx, dy)));
                case "pinch": var ratio = Number(a[1]); return () => With(a[0], e => Done(Host.Pinch(e, ratio)));
                case "flick":
                    var (fx, fy) = a[1] switch { "left" => (-200, 0), "right" => (200, 0), "up" => (0, -200), "down" => (0, 200), _ => throw new FormatException() };
                    return () => With(a[0], e => Done(Host.Flick(e, fx, fy)));
                case "tilt": var (x, y, z) = (Number(a[0]), Number(a[1]), Number(a[2])); return () => { Host.Tilt(x, y, z); return "ok"; };
                case "orient":
                    var orientation = a[0] switch { "portrait" => PageOrientation.PortraitUp, "landscape" => PageOrientation.LandscapeLeft, _ => throw new FormatException() };
                    return () => { Host.Orient(orientation); return "ok"; };
                case "network" when a[0] == "on" || a[0] == "off": var on = a[0] == "on"; return () => { Host.Network(on); return "ok"; };
                case "back": return () => Host.Back() ? "ok" : End();
                case "answer":
                    var result = a[0] switch { "ok" => MessageBoxResult.OK, "cancel" => MessageBoxResult.Cancel, _ => throw new FormatException() };
                    return () => { Host.AnswerNextMessageBox(result); return "ok"; };
                case "wait": var span = TimeSpan.FromMilliseconds(Number(a[0])); return () => { Host.Run(span); return "ok"; };
                case "deactivate": return () => { Host.Deactivate(); return "ok"; };
                case "activate": var preserved = a.Length > 0 && a[0] == "preserved"; return () => { Host.Activate(preserved); return "ok"; };
                case "close": return () => { Host.Close(); return End(); };
                default: return null;
            }
        }

        string End()
        {
            Ended = true;
            return "closed";
        }

        static string Done(object reached) => reached is false ? "not reachable" : "ok";

        static UIElement Page => (Application.Current?.RootVisual as ContentControl)?.Content as UIElement;

        /// <summary>The page and, while one is open, the context menu over it.</summary>
        static IEnumerable<UIElement> Roots() => new[] { Page, Host.OpenContextMenu }.Where(e => e != null);

        static IEnumerable<UIElement> Below(DependencyObject root) =>
            Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(root)).Select(i => VisualTreeHelper.GetChild(root, i)).OfType<UIElement>()
                .SelectMany(child => Below(child).Prepend(child));

        /// <summary>Each name of the path within the element found for the one before: the element
        /// of that name in the scope's XAML, else the only (visible) one of that name below it.</summary>
        static string With(string path, Func<UIElement, string> act)
        {
            UIElement found = null;
            foreach (var name in path.Split('.'))
            {
                var under = found == null ? Roots().SelectMany(r => Below(r).Prepend(r)) : Below(found);
                var named = under.OfType<FrameworkElement>().Where(e => e.Name == name).ToList();
                if ((found ?? Page) is FrameworkElement scope && scope.FindName(name) is FrameworkElement inScope && named.Contains(inScope))
                    named = new List<FrameworkElement> { inScope };
                if (named.Count(Visible) == 1) named = named.Where(Visible).ToList(); // e.g. the current tab's
                if (named.Count == 0) return "no element " + path;
                if (named.Count > 1) return path + " is not unique: " + string.Join(", ", named.Select(PathOf));
                found = named[0];
            }
            return act(found);
        }

        static string PathOf(FrameworkElement element)
        {
            var names = new List<string>();
            for (DependencyObject e = element; e != null && e != Page; e = VisualTreeHelper.GetParent(e))
                if (e is FrameworkElement fe && fe.Name != "") names.Insert(0, fe.Name);
            return string.Join(".", names);
        }

        static bool Visible(DependencyObject element)
        {
            for (var e = element; e != null; e = VisualTreeHelper.GetParent(e))
                if (e is UIElement u && u.Visibility != Visibility.Visible) return false;
            return true;
        }

        /// <summary>On the page of the current tab: its visible WebBrowser.</summary>
        static string InBrowser(Func<WebBrowser, bool> act, string what)
        {
            var browser = Page == null ? null : Below(Page).OfType<WebBrowser>().FirstOrDefault(Visible);
            if (browser == null) return "no browser";
            return act(browser) ? "ok" : "no " + what;
        }

        static string Show() =>
            Page == null ? "no page" : string.Concat(Roots().Select(Tree)).TrimEnd();

        /// <summary>One line an element that has a name, a value or items (indented by depth);
        /// the children of a collapsed element are left out.</summary>
        static string Tree(UIElement root)
        {
            var text = new StringBuilder();
            void Add(UIElement e, int depth)
            {
                var line = Describe(e);
                if (line != null) text.Append(' ', 2 * depth).AppendLine(line);
                if (e.Visibility != Visibility.Visible) return;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(e); i++)
                    if (VisualTreeHelper.GetChild(e, i) is UIElement child) Add(child, line != null ? depth + 1 : depth);
            }
            Add(root, 0);
            return text.ToString().TrimEnd();
        }

        static string Describe(UIElement e)
        {
            var line = new StringBuilder(e.GetType().Name);
            var name = (e as FrameworkElement)?.Name;
            if (!string.IsNullOrEmpty(name)) line.Append(" #").Append(name);
            if (e.Visibility != Visibility.Visible) line.Append(" Collapsed");
            else if (e.Opacity == 0) line.Append(" Transparent");
            var values = Shown.Select(p => (p, e.GetType().GetProperties().FirstOrDefault(q => q.Name == p && q.GetIndexParameters().Length == 0)?.GetValue(e)))
                .Where(pv => pv.Item2 is string || pv.Item2 is bool || pv.Item2 is int || pv.Item2 is Uri || pv.Item2 is Enum)
                .Select(pv => $" {pv.p}={(pv.Item2 is string s ? "\"" + s + "\"" : pv.Item2)}").ToList();
            foreach (var value in values) line.Append(value);
            if (e is ItemsControl items)
                line.Append(" items=").Append(items.Items.Count)
                    .Append(items.Items.All(i => i is string) && items.Items.Count > 0 ? " [" + string.Join(", ", items.Items) + "]" : "");
            return string.IsNullOrEmpty(name) && values.Count == 0 && !(e is ItemsControl) && !(e is WebBrowser) && e != Page ? null : line.ToString();
        }
    }
}
