/*
 * Tests Switch against a TcpListener on a free loopback port that plays the device. The config
 * points at that port and holds the encrypted password "tajne". Test parallelization is off
 * because the tests share the configuration singletons and the process's current directory.
 */
using LWDS.Configuration;
using LWDS.Utils;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LWDS.Tests {
    public class SwitchTests {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back from LocalEndpoint after
        /// Start. Only the port and password are set; the other fields keep their AppConfig
        /// defaults.
        /// </summary>
        private static TcpListener PointConfigAtListener() {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            AppConfiguration.GetInstance().SetConfig(new AppConfig() {
                DevicePort = ((IPEndPoint)listener.LocalEndpoint).Port,
                DevicePassword = Crypt.Encrypt("tajne")
            });
            return listener;
        }

        [Fact]
        public async Task SendCommandAsync_SendsLoginThenRouteToTheDevice() {
            var listener = PointConfigAtListener();
            // Reads until the client closes, so a passing test also shows that the connection is
            // closed after sending.
            var received = Task.Run(() => {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII)) {
                    return reader.ReadToEnd();
                }
            });

            Assert.True(await Switch.SendCommandAsync(1, 300));
            Assert.Equal("LOGIN tajne\r\nDST 1 ADDR:\"239.192.1.44\"\n\r", await received);
            listener.Stop();
        }

        [Fact]
        public async Task GetConfig_MarksTheButtonsOfTheActiveRoutes() {
            var listener = PointConfigAtListener();
            // The fake device reads byte by byte until "DST" arrives, replies with a greeting and
            // three destination lines, then drains until the client disconnects.
            var device = Task.Run(() => {
                using (var client = listener.AcceptTcpClient()) {
                    var stream = client.GetStream();
                    var text = new StringBuilder();
                    while (!text.ToString().Contains("DST")) text.Append((char)stream.ReadByte());
                    var reply = Encoding.ASCII.GetBytes("Witaj\r\nDST 1 ADDR:\"239.192.1.44\"\r\nDST 2 ADDR:\"\"\r\nDST 3 ADDR:\"239.192.0.7\"\r\n");
                    stream.Write(reply, 0, reply.Length);
                    while (stream.ReadByte() != -1) { }
                }
            });
            // Button (1,300) matches destination 1, and (2,0) matches destination 2's empty
            // address, which maps to stream 0. The address for destination 3 is expected not to
            // give stream 5, and destination 4 is never reported.
            ButtonsManager.GetInstance().SetButtons(new[] { (1, 300), (2, 0), (3, 5), (4, 300) }
                .Select(b => new ButtonConfig() { InputNumber = b.Item1, StreamNumber = b.Item2 }).ToList());
            using (var form = new MainForm()) {
                // Reading Handle forces the window handle to exist, because the form is never
                // shown here.
                var handle = form.Handle;
                Switch.GetConfig(form);
                var colors = form.Controls[0].Controls.Cast<Button>().Select(b => b.BackColor == Color.LightGreen);
                Assert.Equal(new[] { true, true, false, false }, colors);
            }
            await device;
            listener.Stop();
        }

        [Fact]
        public void GetConfigFromDriver_ClosesTheConnectionWhenTheDeviceResetsIt() {
            var listener = PointConfigAtListener();
            // Closing with a zero linger time resets the connection instead of closing it
            // normally.
            Task.Run(() => {
                var client = listener.AcceptTcpClient();
                client.LingerState = new LingerOption(true, 0);
                client.Close();
            });
            // Counts the process's open file descriptors through /proc, so this test needs Linux.
            // An equal count after the exception shows the socket was released.
            int openFiles = Directory.GetFiles("/proc/self/fd").Length;
            Assert.ThrowsAny<IOException>(() => Switch.GetConfigFromDriver());
            Assert.Equal(openFiles, Directory.GetFiles("/proc/self/fd").Length);
            listener.Stop();
        }

        [Theory]
        [InlineData(300, "239.192.1.44")]
        [InlineData(0, "")]
        public void StreamsMapToMulticastAddressesAndBack(int stream, string address) {
            var getMcastIP = typeof(Switch).GetMethod("GetMcastIP", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(address, getMcastIP.Invoke(null, new object[] { stream }));
            Assert.Equal(stream, Switch.GetStreamFromIP(address));
        }

        /// <summary>
        /// A valid address outside the stream mapping gives 0, and text that is not an address
        /// gives -1.
        /// </summary>
        [Theory]
        [InlineData("0.0.0.0", 0)]
        [InlineData("224.0.1.44", 0)]
        [InlineData("adres", -1)]
        public void GetStreamFromIP_GivesZeroForOtherAddressesAndMinusOneForInvalidOnes(string address, int stream) {
            Assert.Equal(stream, Switch.GetStreamFromIP(address));
        }
    }
}
