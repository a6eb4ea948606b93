/*
 * Sets the working directory to the executable's folder so relative paths like Tools\7za.exe
 * resolve, then runs MainForm.
 */
using System;
using System.Windows.Forms;

namespace YeApkBatchRename
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Environment.CurrentDirectory = Application.StartupPath;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
