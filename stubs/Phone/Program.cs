// The phone: starts the app as the Start screen or a tile does and runs its UI thread, passing it the user's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using My3DBrowser;
using WindowsPhone;

namespace Phone
{
    static class Program
    {
        /// <summary>dotnet run --project stubs/Phone -- [start uri]; one command a line, each answered.</summary>
        static int Main(string[] args)
        {
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();
            try
            {
                var app = new App();
                // The start page is on the screen once it has loaded.
                var loaded = false;
                app.RootFrame.Navigated += (s, e) => ((FrameworkElement)e.Content).Loaded += (s2, e2) => loaded = true;
                Host.Launch(args.Length > 0 ? args[0] : "/MainPage.xaml");
                Host.RunUntil(() => loaded, TimeSpan.FromSeconds(30));
                var phone = new Commands();
                while (!phone.Ended)
                {
                    // The UI thread runs (pages load, animations finish) while the next line is awaited.
                    string line = null;
                    while (!Host.RunUntil(() => input.TryTake(out line) || input.IsCompleted, TimeSpan.FromHours(1))) { }
                    if (line == null) break;
                    Console.Out.WriteLine(phone.Execute(line));
                }
            }
            catch (ApplicationTerminatedException) { }
            return 0;
        }
    }
}
