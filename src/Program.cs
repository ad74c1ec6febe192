using System;
using System.Windows.Forms;

namespace SceneryTools
{
    static class Program
    {
        /// <summary>
        /// Starts the one main window, which holds a tab for each part of the program.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
