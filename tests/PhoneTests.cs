/*
 * Drives the already started app through the phone program's text commands. It opens the address
 * box on the top face, types a loopback address and presses enter, then polls the browser control
 * until the served page's title shows. A one-request HttpListener serves the page, and the test
 * finally looks for the address in the settings' history list. The test runs in the "UI thread"
 * collection, one at a time with the other tests that touch the UI thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SuperBrowser.Data;
using Xunit;

// The phone program's commands on the started app (the one AppTests starts).
[Collection("UI thread")]
public class PhoneTests
{
    [Fact]
    public void AnAddressTypedOnTheTopFaceLoadsInTheTabAndEntersTheHistory()
    {
        // A TcpListener on port 0 gets a free loopback port from the system and is stopped at
        // once, so that HttpListener can take the same port through its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/typed.html";
        probe.Stop();
        using var server = new HttpListener { Prefixes = { url.Replace("typed.html", "") } };
        server.Start();
        Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            var page = Encoding.UTF8.GetBytes("<html><head><title>Typed page</title></head><body>typed</body></html>");
            context.Response.ContentType = "text/html";
            await context.Response.OutputStream.WriteAsync(page);
            context.Response.Close();
        });

        // Reading AppTests.Page first makes sure the app is started before any command is
        // executed.
        _ = AppTests.Page;
        var phone = new Phone.Commands();
        // The address box is on the top face; the app bar opens by itself on the first start only.
        Assert.True(phone.Execute("tap EnterWebAddressButton") == "ok"
            || phone.Execute("tap AppbarPanel.PART_ExpandCollapseButton") + phone.Execute("tap EnterWebAddressButton") == "okok");
        phone.Execute("wait 1000");
        Assert.Equal("ok", phone.Execute("type favouritesPage.AddressTextBox " + url.Substring("http://".Length)));
        Assert.Equal("ok", phone.Execute("enter favouritesPage.AddressTextBox"));
        var shown = "";
        // At most 200 rounds of a 100 ms wait plus a show, so the title has about 20 seconds to
        // appear.
        for (var i = 0; i < 200 && !shown.Contains("Typed page"); i++)
            shown = phone.Execute("wait 100") + phone.Execute("show BrowserControl");
        Assert.Contains($"Source={url} DocumentTitle=\"Typed page\"", shown);
        Assert.Contains(SurfCubeSettings.Instance.HistoryEntries, h => h.Url == url);
    }
}
