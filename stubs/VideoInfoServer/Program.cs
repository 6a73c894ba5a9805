// Stand-in for YouTube's video-info service: starts VideoInfoServer from the command line.
using System;
using System.Threading;

namespace YouTubeStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = -1;
            string folder = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--videos") folder = args[i + 1];
            }
            if (port < 0 || folder == null)
            {
                Console.Error.WriteLine("usage: VideoInfoServer --port PORT --videos FOLDER");
                return 2;
            }
            var server = VideoInfoServer.Start(port, folder);
            Console.WriteLine($"video info on http://127.0.0.1:{server.Port}/ for the videos in {server.Folder}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
