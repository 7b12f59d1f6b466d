/*
 * Starts the application by running Form1 as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace welvinex {
    static class Program {
        [STAThread]
        static void Main() {
            Application.Run(new Form1());
        }
    }
}
