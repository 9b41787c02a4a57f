/*
 * Starts the upgrade window, refusing to run when a mutex named after the product already exists,
 * and reports any exception that escapes the window loop in a message box.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace FieldUpgrade
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool createdNew;
            var _applicationId = Application.ProductName;
            var _mutex = new Mutex(true, _applicationId, out createdNew);
            if (!createdNew)
            {
                MessageBox.Show("Running two upgrades is not allowed");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {   
                Application.Run(new FieldUpgradeForm());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "RUN-TIME ERROR");
            }
            // Keeps the mutex reachable until the window closes, so it cannot be collected and its
            // name freed while the form runs.
            GC.KeepAlive(_mutex);
        }
    }
}
