/*
 * Starts the WinForms client with MainForm, but first shows a message and exits if another process
 * with the same name is already running.
 */
using System;
using System.Windows.Forms;

namespace O3DClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Проверяем на уже запущенную копию программы

            System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);

            // The list includes this process itself, so more than one entry means another copy
            // exists; matching is by name only.
            if (processes.Length > 1)
            {
                string message = "Another copy of this application is already running.";

                MessageBox.Show(message, "O3DClient",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);

                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until MainForm closes.
            Application.Run(new MainForm());
        }
    }
}
