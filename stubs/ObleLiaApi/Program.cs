// Stand-in for the ObleLia plug-in's sign-in and data services: the console host of ObleLiaApiServer.
// Usage: ObleLiaApi <data.json> [port (5080)] [key file (ObleLiaApi.key.xml in the temp folder)]
// The key file keeps the signing key between runs; its public half is printed and written next to
// it (.public.xml) for the plug-in's settings.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace ObleLiaApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ObleLiaApi <data.json> [port] [key file]");
                return;
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            var keyFile = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "ObleLiaApi.key.xml");

            var key = RSA.Create(2048);
            if (File.Exists(keyFile))
                key.FromXmlString(File.ReadAllText(keyFile));
            else
                File.WriteAllText(keyFile, key.ToXmlString(true));

            using var server = new ObleLiaApiServer(args[0], port, key);
            server.Start();
            var publicKeyFile = Path.ChangeExtension(keyFile, ".public.xml");
            File.WriteAllText(publicKeyFile, server.PublicKeyXml);
            Console.WriteLine($"ObleLia services stand-in on {server.Address}");
            Console.WriteLine($"Plug-in settings: Data API {server.Address}, Authorize {server.Address}/authorize, Token {server.Address}/token");
            Console.WriteLine($"Token issuer's key ({publicKeyFile}):");
            Console.WriteLine(server.PublicKeyXml);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}
