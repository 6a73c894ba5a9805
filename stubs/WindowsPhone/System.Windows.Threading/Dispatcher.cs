// Stand-in for Silverlight for Windows Phone: the UI thread's Dispatcher and DispatcherTimer, run by WindowsPhone.Host on real time.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Media.Animation;

namespace System.Windows.Threading
{
    /// <summary>
    /// The one UI thread's FIFO queue. BeginInvoke always queues, from any thread; the work runs when
    /// the host pumps. The UI thread is the one that created the Application or pumps last.
    /// </summary>
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();

        readonly Queue<Action> queue = new Queue<Action>();
        readonly AutoResetEvent wake = new AutoResetEvent(false);
        Thread thread;

        Dispatcher() { }

        public bool CheckAccess() => thread == Thread.CurrentThread;

        public void BeginInvoke(Action a)
        {
            lock (queue) queue.Enqueue(a);
            wake.Set();
        }

        public void BeginInvoke(Delegate d, params object[] args) => BeginInvoke(() => d.DynamicInvoke(args));

        internal void BindToCurrentThread() => thread = Thread.CurrentThread;

        /// <summary>
        /// Runs the UI thread on the calling thread: the work queued before each round (work queued
        /// meanwhile waits for the next round), then due timer ticks, then running storyboards; until
        /// <paramref name="stop"/> holds (true) or <paramref name="timeout"/> of real time passed (false).
        /// </summary>
        internal bool Pump(TimeSpan timeout, Func<bool> stop)
        {
            BindToCurrentThread();
            var end = Clock.Now + timeout;
            while (true)
            {
                if (stop != null && stop()) return true;
                int count;
                lock (queue) count = queue.Count;
                for (int i = 0; i < count; i++)
                {
                    Action work;
                    lock (queue)
                        if (!queue.TryDequeue(out work)) break; // a nested pump (a gesture's) ran it
                    Run(work);
                }
                DispatcherTimer.TickDue(Clock.Now);
                Storyboard.TickAll(Clock.Now);
                var now = Clock.Now;
                if (now >= end) return stop != null && stop();
                bool idle;
                lock (queue) idle = queue.Count == 0;
                if (idle) wake.WaitOne(TimeSpan.FromMilliseconds(Math.Min(15, (end - now).TotalMilliseconds + 1)));
            }
        }

        /// <summary>An exception from UI work goes to Application.UnhandledException; unhandled, it
        /// leaves the pump (as it ended the app on the phone).</summary>
        internal static void Run(Action work)
        {
            try { work(); }
            catch (Exception e) when (Application.Handle(e)) { }
        }
    }

    public class DispatcherTimer
    {
        static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        TimeSpan due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get => running.Contains(this); set { if (value) Start(); else Stop(); } }
        public event EventHandler Tick;

        public void Start()
        {
            due = Clock.Now + Interval;
            if (!running.Contains(this)) running.Add(this);
        }

        public void Stop() => running.Remove(this);

        internal static void TickDue(TimeSpan now)
        {
            foreach (var timer in running.ToList())
            {
                if (now < timer.due || !running.Contains(timer)) continue;
                timer.due = now + (timer.Interval > TimeSpan.Zero ? timer.Interval : TimeSpan.FromMilliseconds(1));
                Dispatcher.Run(() => timer.Tick?.Invoke(timer, EventArgs.Empty));
            }
        }
    }

    /// <summary>The clock of timers and storyboards: real time since start.</summary>
    internal static class Clock
    {
        static readonly Stopwatch watch = Stopwatch.StartNew();
        internal static TimeSpan Now => watch.Elapsed;
    }
}
