/*
 * Stores a list of ButtonConfig entries in Buttons.xml, following the same pattern as
 * AppConfiguration. A single static instance holds the list. Load writes the current list when the
 * file is missing and then reads the file back, and Save serializes the list again. A loaded file
 * replaces the list as a whole, so afterwards the number of buttons is whatever the file holds. An
 * unreadable XML file is either rewritten from the current list or ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LWDS.Configuration {
    class ButtonsManager {
        private static readonly ButtonsManager instance;
        static ButtonsManager() {
            instance = new ButtonsManager();
        }
        private XmlSerializer serializer = new XmlSerializer(typeof(List<ButtonConfig>));
        private string ConfigFileName = "Buttons.xml";
        /// <summary>
        /// The defaults are four entries with null name and description and both numbers at -1;
        /// these are what a missing file is created from.
        /// </summary>
        public List<ButtonConfig> Buttons = new List<ButtonConfig>() {
            new ButtonConfig(), new ButtonConfig(), 
            new ButtonConfig(), new ButtonConfig() };

        private ButtonsManager() { }

        public static ButtonsManager GetInstance() { return instance; }

        private void SaveConfigFile() {
            try {
                using (var f = new FileStream(ConfigFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
                    serializer.Serialize(f, Buttons);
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
                    // Deserialize builds a new list, so references to the previous Buttons list
                    // held elsewhere keep the old entries.
                    Buttons = (List<ButtonConfig>)serializer.Deserialize(f);
                }
            }
            catch (InvalidOperationException) {
                if (MessageBox.Show("Plik z konfiguracją klawiszy jest nieprawidłowy i nie może zostać odczytany.\n" +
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

        /// <summary>
        /// The given list is stored by reference, so changes the caller makes to it afterwards are
        /// what Save writes.
        /// </summary>
        public void SetButtons(List<ButtonConfig> btns) {
            Buttons = btns;
        }
   
        public void Save() {
            SaveConfigFile();
        }
    }

    public class ButtonConfig {
        public string Name;
        public string Description;
        /// <summary>
        /// Both numbers start at -1, which differs from the stream value 0 that Switch uses for an
        /// empty multicast address.
        /// </summary>
        public int StreamNumber = -1;
        public int InputNumber = -1;
    }
}
