/*
 * Each case names a printer and one setting the program can't apply, then expects an exit code and
 * a message fragment. The codes are 2, 4, 8, 16 and 64, one per failing switch, and 32 for the
 * properties dialog left without OK.
 */
using Xunit;

public class PrinterSettingsTests
{
    [Theory]
    [InlineData( "/printer:nosuch", 2, "The named printer was not found" )]
    [InlineData( "/printer:Office /setsize:Bogus", 4, "setsize parameter" )]
    [InlineData( "/printer:Office /setsource:Bogus", 8, "setsource parameter" )]
    [InlineData( "/printer:PDF \"/setprinterresolution:7 x 7\"", 16, "setresolution parameter" )]
    [InlineData( "/printer:Office /copies:many", 64, "General error: " )]
    public void ASwitchThatCantBeAppliedStopsWithItsCode( string switches, int code, string message )
    {
        string output;

        // Every run gets the same three-page PDF, so only the failing switch decides the code.
        Assert.Equal( code, ProgramRun.Clprintmini( "/pdffile:" + ProgramRun.ThreePagePdf + " " + switches, out output ) );
        Assert.Contains( message, output );
    }

    [Fact]
    public void PrinterPropertiesLeftWithoutOkStopsWith32()
    {
        string output, ignored;

        // While the program runs, xdotool sends Escape every 500 ms until the process ends, which
        // closes the dialog without OK.
        Assert.Equal( 32, ProgramRun.Clprintmini( "/pdffile:" + ProgramRun.ThreePagePdf + " /printer:Office /printerproperties", out output, null,
            () => ProgramRun.Command( "xdotool", "key Escape", out ignored ) ) );
        Assert.Contains( "The user did not dismiss the dialog window using the Ok button.", output );
    }
}
