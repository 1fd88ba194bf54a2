/*
 * Entry point: enables visual styles, then runs the main form's message loop on this STA thread
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace ObdeNix.ALPR.Interface
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
