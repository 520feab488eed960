/*
 * Checks that Crypt round-trips text and that loading with no config files writes and uses
 * defaults. Each test runs in a fresh empty working folder, because the configuration files are
 * read and written relative to the current directory.
 */
using LWDS.Configuration;
using LWDS.Utils;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LWDS.Tests {
    public class ConfigurationTests {
        /// <summary>
        /// Changes the whole process's current directory to a new random temp folder. FormsTests
        /// also uses it.
        /// </summary>
        internal static void UseEmptyWorkingFolder() {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        [Fact]
        public void Crypt_DecryptsWhatItEncrypted() {
            var first = Crypt.Encrypt("hasło");
            // Two encryptions of the same text differ, yet each decrypts back. Null decrypts to an
            // empty string.
            Assert.NotEqual(first, Crypt.Encrypt("hasło"));
            Assert.Equal("hasło", Crypt.Decrypt(first));
            Assert.Equal("", Crypt.Decrypt(null));
        }

        [Fact]
        public void Load_WritesTheDefaultsWhenTheFilesAreMissing() {
            UseEmptyWorkingFolder();
            // Non-default state is set first, so the asserted values must come from Load and not
            // from what the singletons already held.
            AppConfiguration.GetInstance().SetConfig(new AppConfig());
            ButtonsManager.GetInstance().SetButtons(new List<ButtonConfig>() { new ButtonConfig(), new ButtonConfig() });

            AppConfiguration.GetInstance().Load();
            ButtonsManager.GetInstance().Load();

            // The port 93 is expected both in the written AppConfig.xml and in memory, along with
            // a two-entry button list whose second StreamNumber is -1.
            Assert.Contains("<DevicePort>93</DevicePort>", File.ReadAllText("AppConfig.xml"));
            Assert.Equal(93, AppConfiguration.GetInstance().AppConfig.DevicePort);
            Assert.Equal(2, ButtonsManager.GetInstance().Buttons.Count);
            Assert.Equal(-1, ButtonsManager.GetInstance().Buttons[1].StreamNumber);
        }
    }
}
