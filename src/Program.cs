using System;
using System.Windows.Forms;

namespace Paper
{
    static class Program
    {
        /// <summary>
        /// The start: the first argument is the paper to open.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Settings.CommandLineArgument = args[0];
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
