using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CLPrintMini
{
    internal static class PrinterDialogs
    {
        /// <summary>
        /// Lets the user adjust the settings in the print dialog, owned by the window whose handle
        /// is given. Returns true only when the dialog is left with OK.
        /// </summary>
        public static bool Configure( PrinterSettings settings, IntPtr owner )
        {
            using ( PrintDialog dialog = new PrintDialog() )
            {
                dialog.PrinterSettings = settings;

                return dialog.ShowDialog( Control.FromHandle( owner ) ) == DialogResult.OK;
            }
        }
    }
}
