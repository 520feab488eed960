// Stand-in for the audio-over-IP routing device, not the device itself: it listens on loopback
// at the port given on the command line (default 93), prints every line it receives, keeps one
// address for each of eight destinations and answers a bare DST with all of them.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Device {
    static class Program {
        private static readonly string[] addresses = Enumerable.Repeat("", 8).ToArray();

        static void Main(string[] args) {
            int port = args.Length > 0 ? int.Parse(args[0]) : 93;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Listening on port {port}");
            while (true) {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }

        private static void Serve(TcpClient client) {
            using (client) {
                var stream = client.GetStream();
                var line = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) != -1) {
                    if (b != '\n') {
                        line.Append((char)b);
                        continue;
                    }
                    string text = line.ToString().Trim('\r');
                    line.Clear();
                    Console.WriteLine(text);
                    string reply = Handle(text);
                    if (reply != null) {
                        var data = Encoding.ASCII.GetBytes(reply);
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
        }

        private static string Handle(string line) {
            lock (addresses) {
                if (line == "DST") {
                    return string.Concat(addresses.Select((a, i) => $"DST {i + 1} ADDR:\"{a}\"\r\n"));
                }
                var match = Regex.Match(line, "^DST ([1-8]) ADDR:\"([^\"]*)\"$");
                if (match.Success) {
                    addresses[int.Parse(match.Groups[1].Value) - 1] = match.Groups[2].Value;
                }
                return null;
            }
        }
    }
}
