// Stand-in for the program's update feed (the "Check for updates" server), for running and
// testing the updater on this machine. It serves, from a folder with one sub-folder per update
// channel (stable, beta, alpha) holding installers named <name>-<version>.<ext>:
//   GET /<channel>         -> {"Version": "<newest version>", "Installer": "<its file name>"}
//   GET /<channel>/<file>  -> the installer file
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UpdateServer
{
    public class UpdateFeedServer
    {
        private readonly string _folder;
        private HttpListener _listener;

        public UpdateFeedServer(string folder)
        {
            _folder = folder;
        }

        public int Port { get; private set; }

        public string Address => $"http://127.0.0.1:{Port}";

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add($"{Address}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public void Stop() => _listener.Close();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using var response = context.Response;
                var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                var channel = Path.Combine(_folder, Path.GetFileName(parts[0]));
                byte[] body = null;
                if (parts.Length == 1 && Directory.Exists(channel))
                {
                    var newest = Directory.GetFiles(channel)
                        .Select(f => (File: Path.GetFileName(f), Version: VersionOf(f)))
                        .Where(i => i.Version != null)
                        .OrderByDescending(i => i.Version)
                        .FirstOrDefault();
                    if (newest.File != null)
                    {
                        body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { Version = newest.Version.ToString(), Installer = newest.File }));
                        response.ContentType = "application/json";
                    }
                }
                else if (parts.Length == 2 && File.Exists(Path.Combine(channel, Path.GetFileName(parts[1]))))
                {
                    body = await File.ReadAllBytesAsync(Path.Combine(channel, Path.GetFileName(parts[1])));
                }

                if (body == null)
                {
                    response.StatusCode = 404;
                    continue;
                }
                await response.OutputStream.WriteAsync(body);
            }
        }

        /// <summary>
        /// "Setup-12.3.0.exe" gives 12.3.0; a name without a version gives null.
        /// </summary>
        private static Version VersionOf(string file)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            return Version.TryParse(name.Substring(name.LastIndexOf('-') + 1), out var version) ? version : null;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: UpdateServer <folder> [port]");
                return;
            }
            var server = new UpdateFeedServer(args[0]);
            server.Start(args.Length > 1 ? int.Parse(args[1]) : 8090);
            Console.WriteLine($"Update feed on {server.Address}/<channel>, from {Path.GetFullPath(args[0])}. Enter ends it.");
            Console.ReadLine();
            server.Stop();
        }
    }
}
