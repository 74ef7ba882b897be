using System;
using System.Windows.Forms;

namespace PreCleanSegy
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Must run before any window is created, or the visual style settings are not applied.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main window closes, so the 0 exit code is returned only after the
            // UI has ended.
            Application.Run(new Form1());
            return 0;
        }
    }
}
