/*
 * Opens a maximized window with a browser filling it. The browser loads the page for the version
 * that BrideNoUpdate.getUltima picks, after the bin folder is created under the application
 * directory.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace EvveLia
{
    static class Program
    {
        /// <summary>
        /// Both fields can be assigned; the tests point them at a local server and a temporary
        /// folder.
        /// </summary>
        public static string APPSERVER = "http://localhost:8080";
        /// <summary>
        /// Trailing slashes are trimmed so appending "/bin" never yields a double separator.
        /// </summary>
        public static string APPDIR = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

        [STAThread]
        static void Main()
        {
            Directory.CreateDirectory(APPDIR + "/bin");
            string version = BrideNoUpdate.getUltima(false);
            Console.WriteLine("Version : " + version);
            Form ventana = new Form { Text = "EvveLia", WindowState = FormWindowState.Maximized };
            ventana.Controls.Add(new WebBrowser { Dock = DockStyle.Fill, Url = BrideNoUpdate.getUrl(version) });
            Application.Run(ventana);
        }
    }
}
