// Stand-in for Adobe Reader's ActiveX control (AxAcroPDFLib.AxAcroPDF): it shows nothing, and
// printing hands the document to CUPS with lp, on the printer that is the default at that moment,
// as Reader prints to the default printer.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public string src { get; set; }

        /// <summary>
        /// Raised when the document can't be read or CUPS refuses the job.
        /// </summary>
        public event EventHandler OnError;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void printAllFit( bool shrinkToFit )
        {
            Print( "", shrinkToFit );
        }

        /// <summary>
        /// Prints the pages from to to, counted from 1.
        /// </summary>
        public void printPagesFit( int from, int to, bool shrinkToFit )
        {
            Print( " -P " + from + "-" + to, shrinkToFit );
        }

        private void Print( string pages, bool shrinkToFit )
        {
            // Enumerating the printers makes System.Drawing read CUPS again, so the default printer
            // below is the one of this moment.
            int installed = PrinterSettings.InstalledPrinters.Count;
            string printer = new PrinterSettings().PrinterName;

            string arguments = "-d " + Quote( printer ) + " -t " + Quote( Path.GetFileName( src ) ) + pages + ( shrinkToFit ? " -o fit-to-page" : "" ) + " -- " + Quote( src );

            if ( !IsPdf( src ) || Run( "lp", arguments ) != 0 )
            {
                if ( OnError != null ) OnError( this, EventArgs.Empty );
            }
        }

        private static bool IsPdf( string file )
        {
            try
            {
                byte[] head = new byte[5];
                using ( FileStream stream = File.OpenRead( file ) )
                {
                    return stream.Read( head, 0, 5 ) == 5 && Encoding.ASCII.GetString( head ) == "%PDF-";
                }
            }
            catch ( Exception )
            {
                return false;
            }
        }

        private static int Run( string program, string arguments )
        {
            ProcessStartInfo start = new ProcessStartInfo( program, arguments );
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;

            using ( Process process = Process.Start( start ) )
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Quote( string value )
        {
            return "\"" + value.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ) + "\"";
        }
    }
}
