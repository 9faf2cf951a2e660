// Stand-in for the Asterisk PBX's Manager Interface (AMI): the console host of PbxServer.
// Usage: AmiServer [port (5038)] [username (admin)] [secret (secret)]
// Lines typed on its input: "call <ext> <number> [name]" rings ext with a call from number;
// "vm <ext> <new> <old>" sets the mailbox counts of ext.
using System;
using System.Linq;
using System.Threading;

namespace AmiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5038;
            var username = args.Length > 1 ? args[1] : "admin";
            var secret = args.Length > 2 ? args[2] : "secret";

            var server = new PbxServer(username, secret);
            server.Start(port);
            Console.WriteLine($"AMI stand-in listening on 127.0.0.1:{server.Port}, user {username}");
            Console.WriteLine("Commands: call <ext> <number> [name] | vm <ext> <new> <old>");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 3 && words[0] == "call")
                {
                    server.IncomingCall(words[1], words[2], string.Join(" ", words.Skip(3)));
                }
                else if (words.Length == 4 && words[0] == "vm" && int.TryParse(words[2], out var newMsgs) && int.TryParse(words[3], out var oldMsgs))
                {
                    server.SetMailbox(words[1], newMsgs, oldMsgs);
                }
                else if (words.Length > 0)
                {
                    Console.WriteLine("Commands: call <ext> <number> [name] | vm <ext> <new> <old>");
                }
            }

            // Input closed (run in the background): keep serving.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
