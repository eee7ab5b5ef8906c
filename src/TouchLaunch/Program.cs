using System;
using System.Windows.Forms;

namespace TouchLaunch
{
    /// <summary>
    /// Application entry point.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Run blocks until mainForm closes, which ends the program.
            Application.Run(new mainForm());
        }
    }
}
