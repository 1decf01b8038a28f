/*
 * Shows the device dialog, prefilled for editing when two command-line arguments are given, then
 * prints the entered address, name and built URI if the dialog is closed with OK, or "Cancelled"
 * otherwise.
 */
using System;
using System.Windows.Forms;

namespace DorlaNo.Example
{
    static class Program
    {
        // Usage: DorlaNo.Example.exe [address name]  (both given: edit mode)
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Only the first two arguments are used; with fewer than two, the empty constructor
            // opens a blank dialog.
            AddDeviceForm form = args.Length >= 2 ? new AddDeviceForm(args[0], args[1]) : new AddDeviceForm();
            using (form)
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    Console.WriteLine("DeviceAddress: " + form.DeviceAddress);
                    Console.WriteLine("DeviceName: " + form.DeviceName);
                    Console.WriteLine("Uri: " + form.Uri.AbsoluteUri);
                }
                else
                {
                    Console.WriteLine("Cancelled");
                }
            }
        }
    }
}
