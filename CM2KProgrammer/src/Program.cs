/*
 * Starts an Eto application on the WinForms platform, with MainForm as its main window.
 */
using System;
using Eto.Forms;

namespace CM2KProgrammer
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            new Application(Eto.Platforms.WinForms).Run(new MainForm());
        }
    }
}
