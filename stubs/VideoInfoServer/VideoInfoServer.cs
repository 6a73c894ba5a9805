// Stand-in for YouTube's video-info service (get_video_info) and its streams, for a folder of local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace YouTubeStandIn
{
    /// <summary>
    /// A small HTTP/1.1 server on 127.0.0.1 that the app reaches as its http_proxy. It answers
    /// <c>http://www.youtube.com/get_video_info?video_id=ID</c> for the videos of a folder, in the
    /// form the real service had, and serves those videos under <c>/videos/FILE</c>:
    /// <c>ID.mp4</c> is itag 18 (360p), <c>ID.hd.mp4</c> is itag 22 (720p), the first line of
    /// <c>ID.txt</c> is the title (else the id). Anything else gets 404. One line per request goes
    /// to standard output.
    /// </summary>
    public sealed class VideoInfoServer : IDisposable
    {
        private readonly TcpListener _listener;

        public int Port { get; }
        public string Folder { get; }

        private VideoInfoServer(int port, string folder)
        {
            Folder = Path.GetFullPath(folder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "VideoInfoServer" }.Start();
        }

        /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port, see Port).</summary>
        public static VideoInfoServer Start(int port, string folder) => new VideoInfoServer(port, folder);

        public void Dispose() => _listener.Stop();

        /// <summary>
        /// The first line of the answer for a video id: a status=ok answer with title and
        /// url_encoded_fmt_stream_map, or, for an id without a file, status=fail without the map.
        /// </summary>
        public string VideoInfo(string id)
        {
            var formats = new List<string>();
            if (Find(id + ".hd.mp4") != null) formats.Add(Format(id + ".hd.mp4", "hd720", 22));
            if (Find(id + ".mp4") != null) formats.Add(Format(id + ".mp4", "medium", 18));
            if (formats.Count == 0)
                return "status=fail&errorcode=100&reason=" + Encode("This video does not exist.");
            string txt = Find(id + ".txt");
            string title = txt != null ? File.ReadLines(txt).FirstOrDefault("").Trim() : id;
            return "status=ok&video_id=" + Encode(id) + "&title=" + Encode(title)
                + "&url_encoded_fmt_stream_map=" + Encode(string.Join(",", formats));
        }

        // One entry of the map, laid out as the real service did: the stream address first, the
        // type (whose ';' ends the address for the app) and the itag last.
        private string Format(string file, string quality, int itag)
        {
            string url = $"http://127.0.0.1:{Port}/videos/{Uri.EscapeDataString(file)}?itag={itag}";
            return "url=" + Encode(url) + "&quality=" + quality
                + "&type=" + Encode("video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"") + "&itag=" + itag;
        }

        private static string Encode(string s) => WebUtility.UrlEncode(s);

        /// <summary>The full path of a file of the folder, or null when there is no such file.</summary>
        private string Find(string name)
        {
            if (string.IsNullOrEmpty(name) || name.StartsWith('.') || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0)
                return null;
            string path = Path.Combine(Folder, name);
            return File.Exists(path) ? path : null;
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; } // stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.Latin1);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    string host = "127.0.0.1";
                    for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) host = line.Substring(5).Trim();
                    if (requestLine.Length != 3) return;
                    Answer(stream, requestLine[0], requestLine[1], host);
                }
                catch (Exception e) when (e is IOException || e is SocketException) { }
            }
        }

        private void Answer(Stream stream, string method, string target, string host)
        {
            // Absolute form when reached as the proxy, origin form when reached directly.
            Uri.TryCreate(target.StartsWith('/') ? "http://" + host + target : target, UriKind.Absolute, out Uri uri);
            string type = "text/plain", what = "not here", file = null;
            byte[] body = Encoding.ASCII.GetBytes("Not found\n");
            bool found = false;
            if ((method == "GET" || method == "HEAD") && uri != null && uri.Scheme == "http")
            {
                string h = uri.Host.ToLowerInvariant(), path = uri.AbsolutePath;
                bool youtube = h == "www.youtube.com" || h == "youtube.com" || h == "m.youtube.com" || uri.IsLoopback;
                if (youtube && path == "/get_video_info")
                {
                    string id = Query(uri.Query, "video_id") ?? "";
                    string info = VideoInfo(id);
                    found = true;
                    type = "application/x-www-form-urlencoded";
                    body = Encoding.UTF8.GetBytes(info);
                    what = info.StartsWith("status=ok") ? "video info " + id : "video info, no video " + id;
                }
                else if (uri.IsLoopback && path.StartsWith("/videos/") && path.EndsWith(".mp4")
                         && (file = Find(Uri.UnescapeDataString(path.Substring(8)))) != null)
                {
                    found = true;
                    type = "video/mp4";
                    what = "video " + Path.GetFileName(file);
                }
            }
            long length = file != null ? new FileInfo(file).Length : body.Length;
            Console.WriteLine($"{method} {target} -> {(found ? 200 : 404)} {what}");
            stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Type: {type}\r\n"
                + $"Content-Length: {length}\r\nConnection: close\r\n\r\n"));
            if (method == "HEAD") return;
            if (file != null)
                using (var f = File.OpenRead(file)) f.CopyTo(stream);
            else
                stream.Write(body);
        }

        private static string Query(string query, string key)
        {
            foreach (string pair in query.TrimStart('?').Split('&'))
                if (pair.StartsWith(key + "=")) return WebUtility.UrlDecode(pair.Substring(key.Length + 1));
            return null;
        }
    }
}
