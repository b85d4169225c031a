/*
 * Starts the Windows Forms message loop with a TestDalForm as its main window.
 */
using System;
using System.Windows.Forms;

namespace TestDal
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new TestDalForm());
        }
    }
}
