// Stand-in for MVVM Light's DispatcherHelper (not in its .NET Standard build): the UI dispatcher.
using System;
using System.Windows;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize() => UIDispatcher = Deployment.Current.Dispatcher;

        /// <summary>Runs at once on the UI thread, else queues it there.</summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher.CheckAccess()) action();
            else UIDispatcher.BeginInvoke(action);
        }
    }
}
