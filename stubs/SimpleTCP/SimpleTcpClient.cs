// Stand-in for the SimpleTCP NuGet package, which is not served here: a small TCP client with
// only the members that LWDS calls. It is not the package's code.
using System;
using System.Net.Sockets;
using System.Text;

namespace SimpleTCP {
    public class Message {
        public string MessageString { get; }
        public Message(string messageString) { MessageString = messageString; }
    }

    public class SimpleTcpClient : IDisposable {
        private TcpClient client;

        public SimpleTcpClient Connect(string host, int port) {
            client = new TcpClient(host, port);
            return this;
        }

        /// <summary>
        /// Writes the text and a line end, then waits up to the timeout for a reply and returns
        /// all the text that has arrived, or null when nothing came.
        /// </summary>
        public Message WriteLineAndGetReply(string data, TimeSpan timeout) {
            var bytes = Encoding.UTF8.GetBytes(data + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
            if (!client.Client.Poll((int)(timeout.TotalMilliseconds * 1000), SelectMode.SelectRead) || client.Available == 0) return null;
            var reply = new byte[client.Available];
            int read = client.GetStream().Read(reply, 0, reply.Length);
            return new Message(Encoding.UTF8.GetString(reply, 0, read));
        }

        public void Disconnect() {
            client?.Close();
        }

        public void Dispose() {
            Disconnect();
        }
    }
}
