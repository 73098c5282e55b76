/*
 * Prints through CUPS and reads the result back. Each run first makes the PDF queue the default,
 * then runs the program. It then polls the user's PDF folder for files written since the run began
 * and extracts their text with pdftotext. The asserts check the pages printed, the message, the
 * exit code, and that PDF is the default again afterwards. ConvertPrintRange is also checked
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AdobeHelper;
using Xunit;

public class PrintTests
{
    /// <summary>
    /// Files here are picked by write time, so older PDFs left in the folder don't affect the
    /// checks.
    /// </summary>
    static readonly string CupsPdfFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ), "PDF" );

    static string DefaultPrinter()
    {
        string output;
        // lpstat -d prints a line naming the system default destination; callers check only how it
        // ends, which is the queue name.
        ProgramRun.Command( "lpstat", "-d", out output );
        return output.Trim();
    }

    /// <summary>
    /// Runs the program while PDF is the default printer; start is when it began.
    /// </summary>
    static int RunWhilePdfIsDefault( string arguments, out string output, out DateTime start )
    {
        ProgramRun.Command( "lpoptions", "-d PDF", out output );
        Directory.CreateDirectory( CupsPdfFolder );
        // Going back one second allows for file times that are coarser than, or slightly behind,
        // this clock.
        start = DateTime.UtcNow.AddSeconds( -1 );

        return ProgramRun.Clprintmini( arguments, out output );
    }

    /// <summary>
    /// The text of the cups-pdf files written since the given time, once one is there.
    /// </summary>
    static string PrintedSince( DateTime start, int seconds )
    {
        string text = "";

        // Polls every 500 ms, so seconds * 2 rounds cover the given seconds; for example, 3 gives
        // 6 rounds. The loop stops at the first round that finds text, and an empty result means
        // nothing was printed in time.
        for ( int i = 0; i < seconds * 2 && text == ""; i++ )
        {
            Thread.Sleep( 500 );
            foreach ( FileInfo file in new DirectoryInfo( CupsPdfFolder ).GetFiles( "*.pdf" ).Where( f => f.LastWriteTimeUtc >= start ) )
            {
                string output;
                ProgramRun.Command( "pdftotext", "\"" + file.FullName + "\" -", out output );
                text += output;
            }
        }

        return text;
    }

    /// <summary>
    /// Runs the program while PDF is the default printer and checks that it reports the message,
    /// prints nothing and leaves PDF the default; gives back the exit code.
    /// </summary>
    static int RunThatPrintsNothing( string arguments, string message )
    {
        string output;
        DateTime start;

        int exitCode = RunWhilePdfIsDefault( arguments, out output, out start );
        Assert.Contains( message, output );
        Assert.EndsWith( "PDF", DefaultPrinter() );
        // Three seconds of polling with no new file counts as nothing printed.
        Assert.Equal( "", PrintedSince( start, 3 ) );

        return exitCode;
    }

    [Fact]
    public void PrintsTheRangeOnTheNamedPrinterAndRestoresTheDefault()
    {
        string output;
        DateTime start;

        // Exit code 1 comes with the sent-job message here; with /range:2-3, only pages 2 and 3 of
        // the three-page file may appear.
        Assert.Equal( 1, RunWhilePdfIsDefault( "/pdffile:" + ProgramRun.ThreePagePdf + " /printer:Office /range:2-3", out output, out start ) );
        Assert.Contains( "The print job was sent to the printer.", output );
        Assert.EndsWith( "PDF", DefaultPrinter() );

        // The wait is up to 30 s because the job must pass through the queue before the file is
        // written.
        string printed = PrintedSince( start, 30 );
        Assert.Contains( "Page 2", printed );
        Assert.Contains( "Page 3", printed );
        Assert.DoesNotContain( "Page 1", printed );
    }

    [Fact]
    public void AnUnreadableDocumentIsReportedPrintsNothingAndRestoresTheDefault()
    {
        RunThatPrintsNothing( "/pdffile:/nonexistent/missing.pdf /printer:Office", "Error in acrobat reader." );
    }

    [Fact]
    public void ARangeThatLoadRefusesEndsTheRunPrintsNothingAndRestoresTheDefault()
    {
        // A comma list is refused while the range is converted, which gives 64 and the General
        // error prefix, the same code as an unconvertible /copies.
        Assert.Equal( 64, RunThatPrintsNothing( "/pdffile:" + ProgramRun.ThreePagePdf + " /printer:Office /range:2,3", "General error: Invalid print range. /adobe doesn't support multiple page ranges." ) );
    }

    [Fact]
    public void ConvertPrintRangeFollowsItsRules()
    {
        int from = 0, to = 0;

        // A blank range is no range: the message is empty and both bounds stay 0.
        Assert.Equal( "", Adobe1.ConvertPrintRange( " ", ref from, ref to ) );
        Assert.Equal( new[] { 0, 0 }, new[] { from, to } );
        Assert.Equal( "", Adobe1.ConvertPrintRange( "3", ref from, ref to ) );
        Assert.Equal( new[] { 3, 3 }, new[] { from, to } );
        // The optional last argument is the page count, so 5 allows the end page 5 while 6 is
        // refused below.
        Assert.Equal( "", Adobe1.ConvertPrintRange( "2-5", ref from, ref to, 5 ) );
        Assert.Equal( new[] { 2, 5 }, new[] { from, to } );
        // Besides the message, the refused list sets both bounds to -1.
        Assert.StartsWith( "Invalid print range. /adobe doesn't support multiple page ranges.", Adobe1.ConvertPrintRange( "2,3", ref from, ref to ) );
        Assert.Equal( new[] { -1, -1 }, new[] { from, to } );
        // Page 0 and an end past the page count give the message without a period; a non-number
        // gives it with one.
        Assert.Equal( "Invalid print range", Adobe1.ConvertPrintRange( "0-2", ref from, ref to ) );
        Assert.Equal( "Invalid print range", Adobe1.ConvertPrintRange( "2-6", ref from, ref to, 5 ) );
        Assert.Equal( "Invalid print range.", Adobe1.ConvertPrintRange( "two", ref from, ref to ) );
    }
}
