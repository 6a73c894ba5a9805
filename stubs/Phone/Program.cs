// The phone: starts the app as the Start screen or a tile does and runs its UI thread, passing it the user's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using My3DBrowser;
using WindowsPhone;

namespace Phone
{
    static class Program
    {
        /// <summary>dotnet run --project stubs/Phone -- [start uri]; one command a line, each answered.
        /// "--activate PAGE" brings back, in this new process, an app whose process the phone ended.</summary>
        static int Main(string[] args)
        {
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();
            var tombstoned = args.Length == 2 && args[0] == "--activate";
            try
            {
                var app = new App();
                // The start page is on the screen once it has loaded.
                var loaded = false;
                app.RootFrame.Navigated += (s, e) => ((FrameworkElement)e.Content).Loaded += (s2, e2) => loaded = true;
                if (tombstoned) Host.Reactivate(args[1]);
                else Host.Launch(args.Length > 0 ? args[0] : "/MainPage.xaml");
                Host.RunUntil(() => loaded, TimeSpan.FromSeconds(30));
                if (tombstoned) Console.Out.WriteLine("ok");
                var phone = new Commands();
                while (!phone.Ended)
                {
                    // The UI thread runs (pages load, animations finish) while the next line is awaited.
                    string line = null;
                    while (!Host.RunUntil(() => input.TryTake(out line) || input.IsCompleted, TimeSpan.FromHours(1))) { }
                    if (line == null) break;
                    // Activated without its instance preserved: the phone had ended the app's process.
                    if (line.Trim() == "activate") return Tombstoned(app.RootFrame.CurrentSource.OriginalString, input);
                    Console.Out.WriteLine(phone.Execute(line));
                }
            }
            catch (ApplicationTerminatedException) { }
            return 0;
        }

        /// <summary>Starts the app again in a new process on the page it showed and hands it the rest of the input.</summary>
        static int Tombstoned(string page, BlockingCollection<string> input)
        {
            var start = new ProcessStartInfo(Environment.ProcessPath) { RedirectStandardInput = true };
            if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet") start.ArgumentList.Add(typeof(Program).Assembly.Location);
            start.ArgumentList.Add("--activate");
            start.ArgumentList.Add(page);
            using var next = Process.Start(start);
            new Thread(() =>
            {
                try
                {
                    foreach (var line in input.GetConsumingEnumerable()) next.StandardInput.WriteLine(line);
                    next.StandardInput.Close();
                }
                catch (IOException) { }
            }) { IsBackground = true }.Start();
            next.WaitForExit();
            return next.ExitCode;
        }
    }
}
