// The host's handle on the phone's UI thread (no platform API): run the dispatcher, timers and storyboards on the calling thread, raise input events.
using System;
using System.Windows;
using System.Windows.Threading;

namespace WindowsPhone
{
    /// <summary>
    /// The calling thread becomes the UI thread: what Dispatcher.BeginInvoke queued (in order),
    /// DispatcherTimer ticks, storyboards and Loaded run only while Run or RunUntil runs.
    /// </summary>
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

        /// <summary>The answer the user gives to the next MessageBox (without one it is OK).</summary>
        public static void AnswerNextMessageBox(MessageBoxResult answer) => MessageBox.Answers.Enqueue(answer);
    }
}
