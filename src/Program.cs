/*
 * Entry point: enables visual styles and runs the MainForm message loop on a single-threaded
 * apartment thread until the form closes.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

namespace Picolink_Programmer
{
    static class Program
    {
        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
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
