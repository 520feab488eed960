/*
 * Edits the device address, port, password and refresh interval in a two-column table. The fields
 * are filled from the current AppConfig, with the password decrypted for display. OK runs
 * SaveSettings, which builds a new AppConfig, encrypts the password again, replaces the config and
 * saves it. Enter and Esc trigger OK and Anuluj.
 */
using LWDS.Configuration;
using LWDS.Utils;
using System.Windows.Forms;

namespace LWDS {
    public class SettingsForm : Form {
        internal readonly TextBox addressBox = new TextBox() { Width = 150 };
        internal readonly NumericUpDown portBox = new NumericUpDown() { Maximum = 65535 };
        internal readonly TextBox passwordBox = new TextBox() { Width = 150, UseSystemPasswordChar = true };
        /// <summary>
        /// A minimum of 1 second keeps MainForm's timer interval at 1000 ms or more.
        /// </summary>
        internal readonly NumericUpDown intervalBox = new NumericUpDown() { Minimum = 1, Maximum = 3600 };
        /// <summary>
        /// Two columns make each AddRow pair fill one row, with the label or left control in the
        /// first column.
        /// </summary>
        private readonly TableLayoutPanel layout = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2 };

        public SettingsForm() {
            Text = "Ustawienia";
            var config = AppConfiguration.GetInstance().AppConfig;
            addressBox.Text = config.DeviceAddress;
            // Assigning Value outside the box's range throws ArgumentOutOfRangeException. A stored
            // port outside 0..65535 or an interval outside 1..3600 stops the form from opening.
            portBox.Value = config.DevicePort;
            passwordBox.Text = Crypt.Decrypt(config.DevicePassword);
            intervalBox.Value = config.RefreshInterval;
            AddRow("Adres urządzenia", addressBox);
            AddRow("Port", portBox);
            AddRow("Hasło", passwordBox);
            AddRow("Odświeżanie [s]", intervalBox);
            var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (s, e) => SaveSettings();
            var cancel = new Button() { Text = "Anuluj", DialogResult = DialogResult.Cancel };
            // The OK and Anuluj buttons take the last row of the table.
            AddRow(ok, cancel);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void AddRow(string label, Control field) {
            AddRow(new Label() { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, field);
        }

        private void AddRow(Control left, Control right) {
            layout.Controls.Add(left);
            layout.Controls.Add(right);
        }

        /// <summary>
        /// Replaces the whole config with a new object built from the four fields. The password is
        /// stored only in encrypted form.
        /// </summary>
        internal void SaveSettings() {
            AppConfiguration.GetInstance().SetConfig(new AppConfig() {
                DeviceAddress = addressBox.Text,
                DevicePort = (int)portBox.Value,
                DevicePassword = Crypt.Encrypt(passwordBox.Text),
                RefreshInterval = (int)intervalBox.Value
            });
            AppConfiguration.GetInstance().Save();
        }
    }
}
