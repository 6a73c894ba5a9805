// The host's handle on the phone's UI thread (not a platform API): tests and the phone program run
// the dispatcher's queued work, DispatcherTimer ticks and storyboards here, on the calling thread,
// which becomes the UI thread, and raise input events on elements.
using System;
using System.Windows;
using System.Windows.Threading;

namespace WindowsPhone
{
    public static class Host
    {
        /// <summary>Runs the UI thread until <paramref name="span"/> of real time has passed.</summary>
        public static void Run(TimeSpan span) => Dispatcher.Main.Pump(span, null);

        /// <summary>Runs the UI thread until <paramref name="condition"/> holds (checked between
        /// rounds of work) or <paramref name="timeout"/> has passed; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout) => Dispatcher.Main.Pump(timeout, condition);

        /// <summary>
        /// Raises an event of the element by name, as the touch screen would ("Click", "Tap",
        /// "ManipulationStarted", "MouseEnter", ...), at once on the calling (UI) thread; arguments
        /// with a Handled flag bubble to the ancestors until one sets it.
        /// </summary>
        public static void Raise(UIElement element, string eventName, EventArgs args) => UIElement.RaiseEvent(element, eventName, args);
    }
}
