/*
 * Starts the window with loaded settings; the window saves them when it closes.
 */
using System;
using System.Windows.Forms;

namespace PdfMnS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(Settings.Load()));
        }
    }
}
