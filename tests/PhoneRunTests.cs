using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The phone program in processes of its own, as a user starts it: each test on a new isolated store,
// with http_proxy at a local server that answers for the outside hosts.
public class PhoneRunTests : IDisposable
{
    readonly string home = Directory.CreateTempSubdirectory("phone-").FullName;
    readonly Server server = new Server();

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(home, true);
    }

    [Fact]
    public void ASearchTypedOnTheTopFaceReachesTheSearchEngineThroughTheProxy()
    {
        using var phone = new PhoneRun(server, home);
        // The app bar is open on the first start.
        Assert.True(phone.Shows("DocumentTitle=\"Search: local pages\"", "show BrowserControl",
            "tap EnterWebAddressButton", "wait 1000", "type favouritesPage.AddressTextBox local pages", "enter favouritesPage.AddressTextBox"));
        Assert.Contains("http://m.bing.com/search/search.aspx?q=local+pages&go=&d=&dl=&a=results&MID=1", server.Requests);
    }

    [Fact]
    public void TheTabsComeBackAfterTheAppWasDeactivatedOrClosed()
    {
        const string kept = "DocumentTitle=\"kept\"";
        using (var phone = new PhoneRun(server, home))
        {
            Assert.True(phone.Shows(kept, "show BrowserControl",
                "tap EnterWebAddressButton", "wait 1000", "type favouritesPage.AddressTextBox " + server.Root + "kept", "enter favouritesPage.AddressTextBox"));
            Assert.True(phone.Shows(kept, "show BrowserControl", "deactivate", "activate preserved"));
            Assert.True(phone.Shows(kept, "show BrowserControl", "deactivate", "activate")); // in a new process
            phone.Send("close");
        }
        using (var phone = new PhoneRun(server, home))
            Assert.True(phone.Shows(kept, "show BrowserControl"));
    }

    [Fact]
    public void ATabRestoredAsleepWakesWhenChosenInTheDesktopModeOn()
    {
        using var phone = new PhoneRun(server, home);
        Assert.True(phone.Shows("DocumentTitle=\"asleep\"", "show BrowserControl",
            "tap EnterWebAddressButton", "wait 1000", "type favouritesPage.AddressTextBox " + server.Root + "asleep", "enter favouritesPage.AddressTextBox"));
        Assert.True(phone.Shows("DocumentTitle=\"awake\"", "show BrowserControl", "tap DesktopModeSwitch", "tap TabsIconButton", "wait 1000",
            "tap NewTabButton", "wait 1000", "type favouritesPage.AddressTextBox " + server.Root + "awake", "enter favouritesPage.AddressTextBox"));
        // In a new process only the active tab loads; the other one loads when it is chosen.
        Assert.True(phone.Shows("DocumentTitle=\"asleep\"", "show BrowserControl", "deactivate", "activate", "wait 2000", "tap TabsList 0"));
        Assert.Contains("Windows NT", server.Agents[server.Root + "asleep"]);
    }

    [Fact]
    public void ATileStartOpensItsPageInTheTabOnlyOnItsLaunch()
    {
        using var phone = new PhoneRun(server, home, "/MainPage.xaml?NavigateTo=" + Uri.EscapeDataString(server.Root + "pinned"));
        Assert.True(phone.Shows($"Source={server.Root}pinned DocumentTitle=\"pinned\"", "show BrowserControl"));
        var moved = $"Source={server.Root}moved DocumentTitle=\"moved\"";
        Assert.True(phone.Shows(moved, "show BrowserControl",
            "tap EnterWebAddressButton", "wait 1000", "type favouritesPage.AddressTextBox " + server.Root + "moved", "enter favouritesPage.AddressTextBox"));
        // An activation brings back the page the tab was on; a page sent to it again would show after the wait.
        Assert.True(phone.Shows(moved, "show BrowserControl", "deactivate", "activate preserved", "wait 2000"));
        Assert.True(phone.Shows(moved, "show BrowserControl", "deactivate", "activate", "wait 2000")); // in a new process
    }

    /// <summary>The phone program (Phone.dll beside the tests) with its answers collected.</summary>
    sealed class PhoneRun : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int marks;

        public PhoneRun(Server server, string home, string startUri = null)
        {
            var start = new ProcessStartInfo(Environment.ProcessPath) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            if (startUri != null) start.ArgumentList.Add(startUri);
            start.Environment["XDG_DATA_HOME"] = home;
            start.Environment["http_proxy"] = server.Root;
            start.Environment["no_proxy"] = "127.0.0.1,localhost";
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        /// <summary>Sends the commands, then the probe every 100 ms until the answers since hold the text.</summary>
        public bool Shows(string text, string probe, params string[] commands)
        {
            // The answers still due to earlier probes come before this mark's, and are not counted.
            var mark = "sync" + ++marks;
            Send("show " + mark);
            for (var i = 0; i < 300 && !Holds("no element " + mark); i++) Thread.Sleep(100);
            lock (output) output.Clear();
            foreach (var command in commands) Send(command);
            for (var i = 0; i < 300; i++)
            {
                if (Holds(text)) return true;
                Send("wait 100\n" + probe);
                Thread.Sleep(100);
            }
            return false;
        }

        bool Holds(string text)
        {
            lock (output) return output.ToString().Contains(text);
        }

        public void Send(string line) => process.StandardInput.WriteLine(line);

        public void Dispose()
        {
            try { process.StandardInput.Close(); } catch (IOException) { }
            if (!process.WaitForExit(10000)) process.Kill(true);
            process.Dispose();
        }
    }

    /// <summary>On 127.0.0.1 a page titled by its path; for an outside host (as the proxy) the search
    /// engine's results titled by the search. Keeps each requested address, and the latest user agent for it.</summary>
    sealed class Server : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly ConcurrentDictionary<string, string> Agents = new ConcurrentDictionary<string, string>();
        public readonly string Root;

        public Server()
        {
            listener.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Answer(client));
                }
            });
        }

        void Answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var uri = new Uri(new Uri(Root), reader.ReadLine().Split(' ')[1]);
                Requests.Enqueue(uri.AbsoluteUri);
                for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                    if (line.StartsWith("User-Agent:")) Agents[uri.AbsoluteUri] = line;
                var title = uri.IsLoopback ? uri.AbsolutePath.Trim('/') : "Search: " + System.Web.HttpUtility.ParseQueryString(uri.Query)["q"];
                var body = Encoding.UTF8.GetBytes("<html><head><title>" + title + "</title></head><body>" + title + "</body></html>");
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(body);
            }
        }

        public void Dispose() => listener.Stop();
    }
}
