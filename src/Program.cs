/*
 * Loads the app settings and then the button list into their singletons before creating MainForm,
 * because MainForm's constructor reads both. STAThread is required for the WinForms message loop.
 */
using LWDS.Configuration;
using System;
using System.Windows.Forms;

namespace LWDS {
    static class Program {
        [STAThread]
        static void Main() {
            AppConfiguration.GetInstance().Load();
            ButtonsManager.GetInstance().Load();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
