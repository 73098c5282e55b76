/*
 * Checks command-line handling two ways: a whole run of the built program through ProgramRun, and
 * Parser filling a switch-tagged object directly. Quotes may wrap just the value or the whole
 * switch.
 */
using CLPrintMini;
using Xunit;

public class CommandLineTests
{
    /// <summary>
    /// Each property carries a switch name, and its type decides the conversion: a string is kept
    /// as is, an int goes through Convert.ChangeType, and a bool becomes true when its switch has
    /// no value.
    /// </summary>
    class Switches
    {
        [CommandLineSwitch( "printer", "" )]
        public string PrinterName { get; set; }

        [CommandLineSwitch( "copies", "" )]
        public int Copies { get; set; }

        [CommandLineSwitch( "scale", "" )]
        public bool Scale { get; set; }
    }

    [Fact]
    public void QuotedPrinterNameReachesThePrinterCheckAndUseShellExecutePrintsNothing()
    {
        string output;

        // The quotes keep the space inside the printer name, so the run gets as far as the printer
        // lookup and exits with 2, the unknown-printer code.
        Assert.Equal( 2, ProgramRun.Clprintmini( "\"/printer:No Such Printer\" /useshellexecute", out output ) );
        Assert.Equal( "", output );
    }

    [Fact]
    public void ParserFillsTheSwitchesOfItsTarget()
    {
        Switches windows = new Switches();
        // The program path is the first token and is skipped; /Printer matches "printer" despite
        // its case, and /unknown matches no property, so it is ignored.
        new Parser( "C:\\clprintmini.exe /Printer:\"My Printer\" /copies:3 /scale /unknown:1", windows ).Parse();
        Assert.Equal( "My Printer", windows.PrinterName );
        Assert.Equal( 3, windows.Copies );
        Assert.True( windows.Scale );

        // Mono quotes a whole argument that holds a space.
        Switches mono = new Switches();
        new Parser( "/tmp/clprintmini.exe \"/printer:My Printer\"", mono ).Parse();
        Assert.Equal( "My Printer", mono.PrinterName );
    }
}
