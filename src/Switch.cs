/*
 * Talks to a device over TCP using the address, port and password from AppConfiguration.
 * SendCommandAsync logs in and routes an input to a multicast group derived from a stream number.
 * GetConfig asks the device for its DST table, parses each DST line into an input and stream pair,
 * and hands the array to MainForm on the form's thread. GetMcastIP and GetStreamFromIP convert
 * between stream numbers and 239.192.x.y addresses, so stream numbers 1 to 65535 survive the round
 * trip.
 */
using LWDS.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LWDS {
    public static class Switch {
        private static readonly object _syncObject = new object();
        public static async Task<bool> SendCommandAsync(int input, int stream) {
            var config = Configuration.AppConfiguration.GetInstance().AppConfig;
            string mcastIP = GetMcastIP(stream);
            string loginCommand = $"LOGIN {Utils.Crypt.Decrypt(config.DevicePassword)}\r\n";
            byte[] loginData = Encoding.ASCII.GetBytes(loginCommand);
            string setStreamCommand = $"DST {input} ADDR:\"{mcastIP}\"\n\r";
            byte[] setStreamData = Encoding.ASCII.GetBytes(setStreamCommand);
            try {
                using (var client = new TcpClient()) {
                    // Nothing is read back from the device. True only means the connection and
                    // both writes completed; any exception shows a message and returns false.
                    await client.ConnectAsync(config.DeviceAddress, config.DevicePort);
                    await client.GetStream().WriteAsync(loginData, 0, loginData.Length);
                    await client.GetStream().WriteAsync(setStreamData, 0, setStreamData.Length);
                    client.Close();
                }
            }
            catch (Exception e) {
                MessageBox.Show("Nie można wysłać komendy.\nWystąpił wyjątek:\n" + e.Message);
                return false;
            }           
            return true;
        }

        public static string GetConfigFromDriver() {
            var config = AppConfiguration.GetInstance().AppConfig;
            var client = new SimpleTCP.SimpleTcpClient().Connect(config.DeviceAddress, config.DevicePort);
            try {
                // This exchange waits only 100 ms, while the DST query that follows waits up to
                // 2000 ms for its reply.
                client.WriteLineAndGetReply("", TimeSpan.FromMilliseconds(100)); // odczytaj zbedne znaki
                var reply = client.WriteLineAndGetReply("DST\r\n", TimeSpan.FromMilliseconds(2000));
                return reply.MessageString;
            }
            finally {
                client.Disconnect();
                client.Dispose();
            }
        }

        public static void GetConfig(MainForm form) {
            try {
                string configLines = GetConfigFromDriver();
                var routes = GetRoutesFromString(configLines);
                // Invoke runs SetActiveRoutes on the thread that owns the form. Any failure,
                // including a connection error or timeout, is swallowed, and the form keeps its
                // previous routes.
                form.Invoke(new Action(() => form.SetActiveRoutes(routes)));
            }
            catch (Exception) {
                // Event not relevant enough.
            }
        }

        /// <summary>
        /// Reads at least one 1024-byte chunk and keeps reading while DataAvailable is true, then
        /// decodes all collected bytes as ASCII.
        /// </summary>
        private static string GetResponse(NetworkStream stream) {
            var data = new Byte[1024];
            using (var mStream = new MemoryStream()) {
                do {
                    int read = stream.Read(data, 0, data.Length);
                    mStream.Write(data, 0, read);
                }
                while (stream.DataAvailable);
                return Encoding.ASCII.GetString(mStream.ToArray(), 0, (int)mStream.Length);
            }
        }
        private static string GetMcastIP(int stream) {
            if (stream == 0) return "";
            int octet1 = 239;
            int octet2 = 192;
            // Example: stream 300 gives octet3 = floor(300/256) = 1 and octet4 = 300 - 256 = 44,
            // which is 239.192.1.44.
            int octet3 = (int)Math.Floor(stream / 256d);
            int octet4 = stream - octet3 * 256;
            return $"{octet1}.{octet2}.{octet3}.{octet4}";
        }

        public static int GetStreamFromIP(string ip) {
            try {
                if (string.IsNullOrWhiteSpace(ip) || ip.Equals("0.0.0.0")) return 0;
                var ipBytes = IPAddress.Parse(ip).GetAddressBytes();
                if (ipBytes[0] == 239 && ipBytes[1] == 192) {
                    return ipBytes[3] + ipBytes[2] * 256;
                }
                return 0;
            }
            catch (Exception) {
                return -1;
            }
        }

        public class Route {
            public int Input;
            public int Stream;
        }

        private static Route[] GetRoutesFromString(string lines) {
            List<Route> routes = new List<Route>();
            // The reply is split only on CRLF, and only lines beginning "DST " become routes.
            var dstLines = lines.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => x.StartsWith("DST "));
            foreach (var line in dstLines) {
                routes.Add(ParseDstLine(line));
            }
            return routes.ToArray();
        }

        private static Route ParseDstLine(string line) {
            return new Route() {
                Input = GetInputNumber(line),
                Stream = GetStreamNumber(line)
            };
        }

        private static int GetInputNumber(string line) {
            var regexInput = new Regex("^DST [\\d]+");
            var matches = regexInput.Matches(line);
            if (matches.Count == 0) return 0;
            // "DST 12 ADDR:..." matches "DST 12", and the text after the space gives 12; a line
            // without digits after DST gives input 0.
            return int.Parse(matches[0].Value.Split(' ')[1]);
        }

        private static int GetStreamNumber(string line) {
            var regexStream = new Regex(" ADDR:\"(((\\d{1,3})\\.){3})(\\d{1,3})\"");
            var matches = regexStream.Matches(line);
            if (matches.Count == 0) return 0;
            return GetStreamFromIP(matches[0].Value.Split(':')[1].Replace("\"", ""));
        }

    }
}
