/*
 * Builds the main window: a panel with one button per configured ButtonConfig, whose click sends
 * that input and stream route through Switch.SendCommandAsync. A timer polls the device through
 * Switch.GetConfig on a worker thread, and SetActiveRoutes colours the buttons of the routes
 * reported back. The menu opens the settings and button dialogs; after OK it reapplies the refresh
 * interval or rebuilds the buttons. Polling starts only once the form is shown.
 */
using LWDS.Configuration;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LWDS {
    public class MainForm : Form {
        /// <summary>
        /// Added to Controls first, so it is Controls[0], which the tests rely on.
        /// </summary>
        private readonly FlowLayoutPanel buttonsPanel = new FlowLayoutPanel() { Dock = DockStyle.Fill };
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Timer refreshTimer = new Timer();

        public MainForm() {
            Text = "LWDS";
            var menu = new MenuStrip();
            menu.Items.Add("Ustawienia", null, (s, e) => EditSettings());
            menu.Items.Add("Przyciski", null, (s, e) => EditButtons());
            // Docking lays out later-added controls first, so the menu takes the top and this Fill
            // panel gets the remaining space.
            Controls.Add(buttonsPanel);
            Controls.Add(menu);
            BuildButtons();
            SetRefreshInterval();
            refreshTimer.Tick += (s, e) => RefreshRoutes();
            // The first poll and the timer wait for Shown, so the form already has a window handle
            // when route results come back.
            Shown += (s, e) => {
                RefreshRoutes();
                refreshTimer.Start();
            };
        }

        /// <summary>
        /// Clears and recreates the buttons from the current list. Tag keeps each button's config
        /// for SetActiveRoutes. A button is enabled only when both numbers are set: input 3 with
        /// stream -1 gives a disabled button.
        /// </summary>
        private void BuildButtons() {
            buttonsPanel.Controls.Clear();
            foreach (var config in ButtonsManager.GetInstance().Buttons) {
                var button = new Button() {
                    Text = config.Name,
                    Tag = config,
                    Size = new Size(140, 60),
                    Enabled = config.InputNumber != -1 && config.StreamNumber != -1
                };
                toolTip.SetToolTip(button, config.Description);
                button.Click += async (s, e) => await Switch.SendCommandAsync(config.InputNumber, config.StreamNumber);
                buttonsPanel.Controls.Add(button);
            }
        }

        private void SetRefreshInterval() {
            // The setting is in seconds. For example, 5 gives 5000 ms, and the dialog's 1..3600
            // range keeps it between 1000 and 3,600,000 ms.
            refreshTimer.Interval = AppConfiguration.GetInstance().AppConfig.RefreshInterval * 1000;
        }

        private void EditSettings() {
            using (var form = new SettingsForm()) {
                if (form.ShowDialog(this) == DialogResult.OK) SetRefreshInterval();
            }
        }

        private void EditButtons() {
            using (var form = new ButtonsForm()) {
                if (form.ShowDialog(this) == DialogResult.OK) BuildButtons();
            }
        }

        private void RefreshRoutes() {
            // GetConfig blocks on the device, so it runs on a worker thread.
            Task.Run(() => Switch.GetConfig(this));
        }

        /// <summary>
        /// A button turns green when any route matches both its input and its stream exactly. For
        /// example, routes {(1,300)} make a (1,300) button green and leave (1,0) at the default
        /// colour. Every panel control is cast to Button with a ButtonConfig tag, as BuildButtons
        /// creates them.
        /// </summary>
        public void SetActiveRoutes(Switch.Route[] routes) {
            foreach (Button button in buttonsPanel.Controls) {
                var config = (ButtonConfig)button.Tag;
                bool active = routes.Any(r => r.Input == config.InputNumber && r.Stream == config.StreamNumber);
                button.BackColor = active ? Color.LightGreen : SystemColors.Control;
            }
        }
    }
}
