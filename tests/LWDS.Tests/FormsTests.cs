/*
 * Fills the two editing forms through their internal fields without showing them and calls their
 * save methods directly. It then clears the singletons and reloads from disk, so the assertions
 * prove the data went through the files. The button test also builds a MainForm to check the text
 * and enabled state of the buttons made from the saved list.
 */
using LWDS.Configuration;
using LWDS.Utils;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LWDS.Tests {
    public class FormsTests {
        [Fact]
        public void SettingsForm_SavesTheTypedSettingsWithTheEncryptedPassword() {
            ConfigurationTests.UseEmptyWorkingFolder();
            AppConfiguration.GetInstance().SetConfig(new AppConfig());
            using (var form = new SettingsForm()) {
                form.addressBox.Text = "urzadzenie";
                form.portBox.Value = 9393;
                form.passwordBox.Text = "nowehaslo";
                form.intervalBox.Value = 3;
                form.SaveSettings();
            }
            // Resetting the config before Load makes the asserted values come from AppConfig.xml
            // rather than from memory.
            AppConfiguration.GetInstance().SetConfig(new AppConfig());
            AppConfiguration.GetInstance().Load();

            var config = AppConfiguration.GetInstance().AppConfig;
            Assert.Equal(("urzadzenie", 9393, 3), (config.DeviceAddress, config.DevicePort, config.RefreshInterval));
            Assert.Equal("nowehaslo", Crypt.Decrypt(config.DevicePassword));
            // The typed password must not appear in plain text in the saved file.
            Assert.DoesNotContain("nowehaslo", File.ReadAllText("AppConfig.xml"));
        }

        [Fact]
        public void ButtonsForm_SavesTheEditedRowsAndMainFormShowsThem() {
            ConfigurationTests.UseEmptyWorkingFolder();
            // Four blank configs give the grid four rows to overwrite.
            ButtonsManager.GetInstance().SetButtons(Enumerable.Range(0, 4).Select(i => new ButtonConfig()).ToList());
            using (var form = new ButtonsForm()) {
                form.grid.Rows[0].SetValues("Studio", "Wejście 1", 1, 300);
                form.grid.Rows[1].SetValues("Cisza", null, 2, 0);
                // Null number cells are saved as -1, while row 1's stream 0 counts as set. The
                // following assertions trace this as inputs {1,2,3,-1} and streams {300,0,-1,7}.
                form.grid.Rows[2].SetValues(null, null, 3, null);
                form.grid.Rows[3].SetValues(null, null, null, 7);
                form.SaveButtons();
            }
            ButtonsManager.GetInstance().SetButtons(null);
            ButtonsManager.GetInstance().Load();

            Assert.Equal(new[] { 1, 2, 3, -1 }, ButtonsManager.GetInstance().Buttons.Select(b => b.InputNumber));
            Assert.Equal(new[] { 300, 0, -1, 7 }, ButtonsManager.GetInstance().Buttons.Select(b => b.StreamNumber));
            using (var main = new MainForm()) {
                // Controls[0] is the buttons panel, because MainForm adds it before the menu.
                var buttons = main.Controls[0].Controls.Cast<Button>();
                Assert.Equal(new[] { "Studio", "Cisza", "", "" }, buttons.Select(b => b.Text));
                // Rows 3 and 4 each have one number at -1, so their buttons are disabled. Their
                // null names show as empty text.
                Assert.Equal(new[] { true, true, false, false }, buttons.Select(b => b.Enabled));
            }
        }
    }
}
