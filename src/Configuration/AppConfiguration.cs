/*
 * Keeps one process-wide AppConfig holding the device address, port, encrypted password and
 * refresh interval, and stores it as XML in AppConfig.xml, a relative path. Load writes the
 * in-memory defaults first if the file is absent, then replaces AppConfig with the deserialized
 * copy. Callers change settings with SetConfig and then write them with Save. File and parse
 * errors are shown in message boxes and are not thrown to callers.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LWDS.Configuration {
    class AppConfiguration {
        private static readonly AppConfiguration instance;
        static AppConfiguration() {
            instance = new AppConfiguration();
        }
        private XmlSerializer serializer = new XmlSerializer(typeof(AppConfig));
        private string ConfigFileName = "AppConfig.xml";
        public AppConfig AppConfig = new AppConfig();

        private AppConfiguration() { }

        public static AppConfiguration GetInstance() { return instance; }

        private void SaveConfigFile() {
            try {
                // FileMode.Create overwrites any existing file, so each save replaces the whole
                // XML document with the current AppConfig.
                using (var f = new FileStream(ConfigFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
                    serializer.Serialize(f, AppConfig);
                }
            }
            catch (Exception e) {
                MessageBox.Show($"Nie można utworzyć pliku ustawień.\nWystąpił wyjątek:\n{e.Message}");
            }
        }

        public void Load() {
            if (!File.Exists(ConfigFileName)) {
                SaveConfigFile();
            }
            try {
                using (var f = new FileStream(ConfigFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    AppConfig = (AppConfig)serializer.Deserialize(f);
                }
            }
            catch (InvalidOperationException) {
                if (MessageBox.Show("Plik z konfiguracją programu jest nieprawidłowy i nie może zostać odczytany.\n" +
                    "Program musi utworzyć nowy plik z konfiguracją domyślną.\n" +
                    "W przeciwnym wypadku uruchomienie apliacji będzie niemożliwe.\n" +
                    "Utworzyć nowy plik konfiguracyjny?",
                    "Nieprawidołowy plik ustawień",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Error) == DialogResult.Yes) {
                    SaveConfigFile();
                }
                else {
                    Environment.Exit(-1);
                }
            }
            catch (Exception) {
                MessageBox.Show("Nie można odczytać pliku z ustawieniami."
                    , "Nie można odczytać pliku", MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        public void SetConfig(AppConfig config) {
            AppConfig = config;
        }

        public void Save() {
            SaveConfigFile();
        }
    }

    public class AppConfig {
        /// <summary>
        /// Holds text produced by Crypt.Encrypt; Switch.SendCommandAsync passes it through
        /// Crypt.Decrypt, which turns null or blank into an empty password.
        /// </summary>
        public string DevicePassword;
        public int RefreshInterval = 5; // [second]
        public string DeviceAddress = "localhost";
        public int DevicePort = 93;
    }
}
