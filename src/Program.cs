/*
 * Starts the tester window on an STA thread and holds it in a public static field that other code
 * can reach.
 */
using System;
using System.Windows.Forms;

namespace SCPITester
{
    static class Program
    {
        public static Form1 myFormObject;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            myFormObject = new Form1();
            Application.Run(myFormObject);
        }
    }
}
