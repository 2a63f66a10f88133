/*
 * Starts the Windows Forms application with a main window on the serial port named by the first
 * argument, or COM1.
 */
using System;
using System.Windows.Forms;

namespace nModbusPC
{
    static class Program
    {
        /// <summary>
        /// args[0]: 记录仪串口名，缺省 COM1。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args.Length > 0 ? args[0] : "COM1"));
        }
    }
}
