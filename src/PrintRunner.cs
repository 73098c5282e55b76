/*
 * Reads the print options from the command line into switch-bound properties, builds a
 * PrinterSettings from them, and prints one PDF through a hidden form. Run drives the whole job:
 * it parses the switches, optionally logs the environment, and calls Execute. Execute calls
 * ConfigurePrinterSettings first and then PrintStringEx. ConfigurePrinterSettings reports failures
 * through its ref pair of message and exit code: 2 for an unknown printer, 4 for a paper size, 8
 * for a paper source, 16 for a resolution, and 32 for a cancelled properties dialog. Any
 * exception, including a print error from the form, becomes code 64, and 1 means the job was sent.
 * Unmanaged devmode memory is held in a field from configuration until Execute's finally block
 * frees it.
 */
using System;
using AdobeHelper;
using CLPrintMini;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Runtime.InteropServices;


internal sealed class PrintRunner
{
    /// <summary>
    /// Each field backs one switch property below. The string options start out null or empty, and
    /// every check in ConfigurePrinterSettings treats both as "switch not given".
    /// </summary>
    string collate;
    string devmode;
    string duplex;
    string setprinterresolution;
    string colormode;
    string copies = string.Empty;
    /// <summary>
    /// While this stays false, Run writes the result text to the console. When the useshellexecute
    /// switch sets it, Run prints nothing.
    /// </summary>
    bool useShellExecute = false;
    int pauseDuration = 0;
    string range = string.Empty;
    bool printerProperties = false;
    bool scale = false;
    string orientation = string.Empty;
    string printer = string.Empty;
    string setsize = string.Empty;
    string setsource = string.Empty;
    string pdffile = string.Empty;
    /// <summary>
    /// Holds the HGLOBAL block copied from the devmode switch. It stays non-zero only between
    /// ConfigurePrinterSettings and the finally block in Execute, which frees it and resets it.
    /// </summary>
    IntPtr pDevMode = IntPtr.Zero;


    /// <summary>
    /// The first argument of each attribute is the switch name. Parser is given this object
    /// together with the command line, so these properties are where the parsed values are expected
    /// to land.
    /// </summary>
    [CommandLineSwitch("collate", "")]
    public string Collate { get { return collate; } set { collate = value; } }

    [CommandLineSwitch("devmode", "")]
    public string DevMode { get { return devmode; } set { devmode = value; } }

    [CommandLineSwitch("duplex", "")]
    public string Duplex { get { return duplex; } set { duplex = value; } }

    [CommandLineSwitch("setprinterresolution", "")]
    public string SetPrinterResolution { get { return setprinterresolution; } set { setprinterresolution = value; } }

    [CommandLineSwitch("colormode", "")]
    public string ColorMode { get { return colormode; } set { colormode = value; } }

    [CommandLineSwitch("copies", "")]
    public string Copies { get { return copies; } set { copies = value; } }

    [CommandLineSwitch("useshellexecute", "")]
    public bool UseShellExecute { get { return useShellExecute; } set { useShellExecute = value; } }

    [CommandLineSwitch("pauseduration", "")]
    public int PauseDuration { get { return pauseDuration; } set { pauseDuration = value; } }

    [CommandLineSwitch("range", "")]
    public string PageRange { get { return range; } set { range = value; } }

    [CommandLineSwitch("printerproperties", "")]
    public bool ShowPrinterProperties { get { return printerProperties; } set { printerProperties = value; } }

    [CommandLineSwitch("scale", "")]
    public bool Scale { get { return scale; } set { scale = value; } }

    [CommandLineSwitch("orientation", "")]
    public string Orientation { get { return orientation; } set { orientation = value; } }

    [CommandLineSwitch("printer", "")]
    public string PrinterName { get { return printer; } set { printer = value; } }

    [CommandLineSwitch("setsize", "")]
    public string PaperSize { get { return setsize; } set { setsize = value; } }

    [CommandLineSwitch("setsource", "")]
    public string PaperSource { get { return setsource; } set { setsource = value; } }

    [CommandLineSwitch("pdffile", "")]
    public string PdfFile { get { return pdffile; } set { pdffile = value; } }


    /// <summary>
    /// Returns the process exit code. It is 1 on success; otherwise it is the single failure code
    /// that Execute or ConfigurePrinterSettings chose.
    /// </summary>
    public int Run()
    {
        AppLogger.GetInstance().Log( "Start.", LogLevel.Debug );

        // The full raw command line is passed in, so the Parse call below must run before any
        // switch property is read.
        Parser parser = new Parser( Environment.CommandLine, this );
        AppLogger.GetInstance().Log( "System.Environment.CommandLine: " + Environment.CommandLine, LogLevel.Debug );

        parser.Parse();
        AppLogger.GetInstance().Log( "Completed parsing the parameters from the commandline.", LogLevel.Info );

        // The environment dump is skipped entirely unless logging is enabled in the loaded
        // settings.
        if ( AppLogger.GetInstance().Settings().LoggingEnabled ) AppLogger.GetInstance().LogEnvironment( LogLevel.Debug );

        Adobe1.AdobeScriptFix();

        // Starts at 1, but Execute always assigns its own value before returning.
        int returncode = 1;
        string results = Execute( ref returncode );

        if ( !UseShellExecute )
        {
            Console.WriteLine( results );
        }

        AppLogger.GetInstance().Log( "[Returning " + returncode + " exitcode for the console application].", LogLevel.Debug );

        return returncode;
    }

    /// <summary>
    /// Prints the file by running the print form modally on its own message loop. It returns the
    /// form's Error text, which is empty when the form reported no error.
    /// </summary>
    private string PrintStringEx( PrinterSettings ps, string filename )
    {
        AppLogger.GetInstance().Log( "Starting PrintStringEx.", LogLevel.Debug );

        Adobe1 form = new Adobe1();
        // The negative position together with Visible = false keeps the form off-screen while it
        // prints.
        form.Location = new System.Drawing.Point( -100, -100 );

        form.PrinterName = ps.PrinterName;
        form.PDFFileName = filename;
        form.FitToPage = Scale;
        // The form receives the whole configured PrinterSettings, so every choice made in
        // ConfigurePrinterSettings reaches it through this one object.
        form.NewPrinterDefaultSettings = ps;
        form.Range = PageRange;

        form.Visible = false;

        // Application.Run returns only after the form closes, so form.Error is read after
        // printing has finished.
        Application.Run( form );

        AppLogger.GetInstance().Log( "Completed RunAdobePrintPreview.", LogLevel.Debug );

        // Execute treats any non-empty value here as a failure and turns it into exit code 64.
        return form.Error;

    }

    /// <summary>
    /// For a custom resolution this builds a text such as "600 x 600" from X and Y, for example X =
    /// 600 and Y = 600. Every other kind uses the library's ToString. This text is what the
    /// setprinterresolution switch must match, case-insensitively.
    /// </summary>
    private string GetResolution( System.Drawing.Printing.PrinterResolution resolution )
    {
        if ( resolution.Kind == System.Drawing.Printing.PrinterResolutionKind.Custom )
        {
            return resolution.X + " x " + resolution.Y;
        }

        return resolution.ToString();
    }

    /// <summary>
    /// Applies the switches in a fixed order: printer, devmode, properties dialog, copies, duplex,
    /// size, color, source, resolution, collate and orientation. The first failing lookup sets
    /// results and returncode and returns at once, leaving the later switches unapplied. The caller
    /// must check results, not the returned object.
    /// </summary>
    private PrinterSettings ConfigurePrinterSettings( ref string results, ref int returncode )
    {
        AppLogger.GetInstance().Log( "Begin ConfigurePrinterSettings.", LogLevel.Debug );

        // A new PrinterSettings starts on the system default printer, so when no printer switch is
        // given the job goes there.
        PrinterSettings ps = new System.Drawing.Printing.PrinterSettings();

        // Verify the printer is installed.

        if ( !String.IsNullOrEmpty( PrinterName ) )
        {
            bool found = false;
            // A name starting with a backslash, such as a network path, is accepted as given
            // without being checked against the installed printers.
            if ( PrinterName.StartsWith("\\") )
            {
                found = true;
                ps.PrinterName = PrinterName;
            }
            else
            {
                // Names match case-insensitively, and the installed spelling is stored. For
                // example, "my printer" selects an installed "My Printer".
                foreach ( string s in System.Drawing.Printing.PrinterSettings.InstalledPrinters )
                {
                    if ( s.ToLower().Equals( PrinterName.ToLower() ) )
                    {
                        found = true;
                        ps.PrinterName = s;
                        break;
                    }
                }
            }
            
            if ( !found )
            {
                results = "The named printer was not found as an installed printer name.";
                returncode = 2;

                AppLogger.GetInstance().Log( "[Returning:" + returncode + "] " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
                return ps;
            }
        }

        // Retrieve the base64 encoded devmode
        if ( !String.IsNullOrEmpty( DevMode ) )
        {
            // convert the devmode string into something that we can read.
            byte[] byteArray = Convert.FromBase64String( DevMode );

            // copy the deserialize devmode to memory
            pDevMode = Marshal.AllocHGlobal( byteArray.Length );
            Marshal.Copy( byteArray, 0, pDevMode, byteArray.Length );
            // The devmode is applied before the properties dialog and the later switches, so those
            // can still override what it sets.
            ps.SetHdevmode( pDevMode );
        }

        // Let the user adjust the printer settings in the printer properties dialog box.
        if ( ShowPrinterProperties )
        {
            // The dialog needs a parent window handle. A temporary top-most form supplies it and
            // is disposed right after the dialog closes.
            Form owner = new Form();
            owner.TopMost = true;
            bool confirmed = PrinterDialogs.Configure( ps, owner.Handle );
            owner.Dispose();
            if ( !confirmed )
            {


                results = "The user did not dismiss the dialog window using the Ok button.";
                returncode = 32;

                AppLogger.GetInstance().Log( "[Returning:" + returncode + "] " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
                return ps;
            }
        }

        // Configure the printed number of copies.
        if ( !String.IsNullOrEmpty( Copies ) )
        {
            // short.Parse throws on a non-numeric value or one above 32767. Execute catches it and
            // stops with code 64.
            ps.Copies = short.Parse( Copies );
        }

        // Set the printer duplex to default so that 
        // the printer will use the printer owners defaults,
        // unless the devmode or the properties dialog chose it.
        if ( ps.CanDuplex && String.IsNullOrEmpty( DevMode ) && !ShowPrinterProperties ) { ps.Duplex = System.Drawing.Printing.Duplex.Default; }

        if ( !String.IsNullOrEmpty( Duplex ) )
        {
            // The letters map as follows: S to Default, V to Horizontal, H to Vertical and D to
            // Simplex.
            switch (Duplex.ToUpper())
            {
                case "S":
                    {
                        ps.Duplex = System.Drawing.Printing.Duplex.Default;

                        break;
                    }
                case "V":
                    {
                        ps.Duplex = System.Drawing.Printing.Duplex.Horizontal;

                        break;
                    }
                case "H":
                    {
                        ps.Duplex = System.Drawing.Printing.Duplex.Vertical;

                        break;
                    }
                case "D":
                    {
                        ps.Duplex = System.Drawing.Printing.Duplex.Simplex;

                        break;
                    }
                // Any other letter leaves the duplex as it was set above, without an error.
                default:
                    {

                        break;
                    }
            }

            
        }

        // If the inbound paper size is not empty
        // then set the paper size to the inbound papersize
        // during the printing job.
        if ( !String.IsNullOrEmpty( PaperSize ) )
        {
            bool found = false;
            foreach ( PaperSize p in ps.PaperSizes )
            {
                // The printer's paper name has each "&" doubled before the comparison, so the
                // switch must spell it that way. For example, a paper named "A&B" matches the
                // input "A&&B". The comparison does not fold case.
                if ( PaperSize.CompareTo( p.PaperName.Replace( "&", "&&" ) ) == 0 )
                {
                    ps.DefaultPageSettings.PaperSize = p;
                    found = true;
                    break;
                }
            }

            // Returning here leaves color, source, resolution, collate and orientation unapplied.
            if ( !found )
            {
                results = "Check the spelling provided the setsize parameter. We are unable to locate that paper size for that printer.";
                returncode = 4;

                AppLogger.GetInstance().Log( "[Returning:" + returncode + "] " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
                return ps;
            }

        }

        // If specified, set the desired mode for the print.
        if ( !String.IsNullOrEmpty( ColorMode ) )
        {
            // Configure the color printing mode.
            if ( ColorMode.ToUpper().Equals( "COLOR" ) && ps.SupportsColor )
            {
                // The "COLOR" value is silently ignored on a printer that does not support color,
                // so the printer's default stays in effect.
                ps.DefaultPageSettings.Color = true;
            }
            if ( ColorMode.ToUpper().Equals( "GRAYSCALE" ) )
            {
                ps.DefaultPageSettings.Color = false;
            }
        }

        // If the inbound tray source is not empty
        // then set the paper source to the inbound source
        // during the printing job.
        if ( !String.IsNullOrEmpty( PaperSource ) )
        {
            bool found = false;
            foreach ( PaperSource p in ps.PaperSources )
            {
                // Source names must match exactly through CompareTo, which does not fold case,
                // unlike the case-insensitive resolution check below.
                if ( PaperSource.CompareTo( p.SourceName ) == 0 )
                {
                    ps.DefaultPageSettings.PaperSource = p;
                    found = true;
                    break;
                }
            }

            if ( !found )
            {
                returncode = 8;
                results = "Check the spelling provided the setsource parameter. We are unable to locate that sheet source for that printer.";

                AppLogger.GetInstance().Log( "[Returning:" + returncode + "] " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
                return ps;
            }

        }

        // If the inbound resolution is not empty
        // then try to find the resolution in the printer settings
        // if it is found then set it.
        if ( !String.IsNullOrEmpty( SetPrinterResolution ) )
        {
            bool found = false;
            foreach ( PrinterResolution p in ps.PrinterResolutions )
            {
                // Both sides are upper-cased before the comparison, so "600 X 600" and "600 x 600"
                // are treated as the same resolution.
                if ( SetPrinterResolution.ToUpper().CompareTo( GetResolution(p).ToUpper() ) == 0 )
                {
                    ps.DefaultPageSettings.PrinterResolution = p;
                    found = true;
                    break;
                }
            }

            if ( !found )
            {
                results = "Check the spelling provided the setresolution parameter. We are unable to locate that sheet resolution for that printer.";
                returncode = 16;

                AppLogger.GetInstance().Log( "[Returning:" + returncode + "] " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
                return ps;
            }

        }

        // If the inbound collation exists, then setting the collation.
        if ( !String.IsNullOrEmpty( Collate ) )
        {
            // Only "true" or "false", in any case, change collation. Any other value leaves the
            // printer's setting unchanged.
            if ( Collate.ToUpper().Equals( "TRUE" ) )
            {
                ps.Collate = true;
            }
            if ( Collate.ToUpper().Equals( "FALSE" ) )
            {
                ps.Collate = false;
            }
        }

        // Set the orientation.
        if ( !String.IsNullOrEmpty( Orientation ) )
        {
            // Only "landscape" or "portrait" take effect. Other values keep the default page
            // orientation.
            if ( Orientation.ToUpper().Equals( "LANDSCAPE" ) )
            {
                ps.DefaultPageSettings.Landscape = true;
            }
            if ( Orientation.ToUpper().Equals( "PORTRAIT" ) )
            {
                ps.DefaultPageSettings.Landscape = false;
            }
        }

        // The guard skips all of the string building below when logging is off.
        if ( AppLogger.GetInstance().Settings().LoggingEnabled )
        {
            AppLogger.GetInstance().Log( "[PrinterSettings]:", LogLevel.Debug );
            AppLogger.GetInstance().Log( "Orientation ==> " + ps.DefaultPageSettings.Landscape, LogLevel.Debug );
            AppLogger.GetInstance().Log( "Collate ==> " + ps.Collate, LogLevel.Debug );

            AppLogger.GetInstance().Log( "PrinterResolution ==> " + ps.DefaultPageSettings.PrinterResolution, LogLevel.Debug );
            AppLogger.GetInstance().Log( "PaperSource ==> " + ps.DefaultPageSettings.PaperSource, LogLevel.Debug );
            AppLogger.GetInstance().Log( "PaperSize ==> " + ps.DefaultPageSettings.PaperSize, LogLevel.Debug );
            AppLogger.GetInstance().Log( "Color ==> " + ps.DefaultPageSettings.Color, LogLevel.Debug );
            AppLogger.GetInstance().Log( "Copies ==> " + ps.Copies, LogLevel.Debug );
            AppLogger.GetInstance().Log( "Duplex ==> " + ps.Duplex, LogLevel.Debug );
            AppLogger.GetInstance().Log( "PrinterName ==> " + ps.PrinterName, LogLevel.Debug );

            AppLogger.GetInstance().Log( "End ConfigurePrinterSettings.", LogLevel.Debug );
            AppLogger.GetInstance().Log( "[Returning:" + returncode + "] " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
        }

        // On success, results is still empty and returncode is unchanged, which is how Execute
        // tells that configuration succeeded.
        return ps;
    }

    /// <summary>
    /// Execute.
    /// </summary>
    private string Execute( ref int returncode )
    {

        AppLogger.GetInstance().Log( "Starting Execute.", LogLevel.Debug );
        
        // Stays empty until ConfigurePrinterSettings reports a failure or the print form returns
        // an error.
        string results = String.Empty;

        // The try starts before the settings are made, so a switch value that throws ends with
        // code 64 and the devmode memory is freed on every return.
        try
        {
            AppLogger.GetInstance().Log( "Create new empty PrinterSettings based off the computer.", LogLevel.Debug );
            // Runs inside the try, so a bad base64 devmode or a copies value that will not parse
            // is also caught and ends with code 64.
            PrinterSettings printerSettings = ConfigurePrinterSettings( ref results, ref returncode );

            // A non-empty message means that configuration stopped early with its own code. That
            // code is returned as it is, and nothing is printed.
            if ( !String.IsNullOrEmpty( results ) )
            {
                AppLogger.GetInstance().Log( "[Returning " + returncode + " results]: " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
                return results;
            }

            results = PrintStringEx( printerSettings, PdfFile );

            // Throwing here sends a print error down the same path as an unexpected exception, so
            // it gets the "General error:" prefix and code 64.
            if ( !String.IsNullOrEmpty( results ) ) { throw new Exception( results ); }


        }
        catch ( Exception ex )
        {
            results = "General error: " + ex.Message;
            returncode = 64;
            AppLogger.GetInstance().Log( "[Returning " + returncode + " results]: " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
            return results;
        }
        finally
        {
            // This runs on every return path, including the early configuration failure and the
            // catch block, so the devmode block is freed exactly once.
            if ( pDevMode != IntPtr.Zero )
            {
                // Release the memory holding the DevMode
                Marshal.FreeHGlobal( pDevMode );
                pDevMode = IntPtr.Zero;
            }
        }

        // This point is reached only when configuration and printing both succeeded, so the
        // earlier code is overwritten with 1.
        returncode = 1;

        results = "The print job was sent to the printer.";

        AppLogger.GetInstance().Log( "[Returning " + returncode + " results]: " + results + StringTable.dt( -720725210 ), LogLevel.Debug );
        return results;
    }

}
