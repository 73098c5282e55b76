using System;
using System.IO;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void TheJlogBesideTheProgramTurnsLoggingOnAndOff()
    {
        string folder = Path.Combine( Path.GetTempPath(), "clprintmini-logging-" + Guid.NewGuid().ToString( "N" ) );
        Directory.CreateDirectory( folder );
        foreach ( string file in Directory.GetFiles( ProgramRun.ProgramFolder ) ) File.Copy( file, Path.Combine( folder, Path.GetFileName( file ) ) );
        string output;

        try
        {
            string logs = Path.Combine( folder, "logs", "on" );
            File.WriteAllText( Path.Combine( folder, "clprintmini.exe.jlog" ), "[settings]\nSpecialCaseForceXmlDumpogMessageLevel=True\nLogDirectory=" + logs + "\nLogFileName=printlog\n" );
            Assert.Equal( 2, ProgramRun.Clprintmini( "/printer:nosuch", out output, folder ) );
            Assert.True( File.Exists( Path.Combine( logs, "printlog.log" ) ) );

            logs = Path.Combine( folder, "logs", "off" );
            File.WriteAllText( Path.Combine( folder, "clprintmini.exe.jlog" ), "[settings]\nSpecialCaseForceXmlDumpogMessageLevel=False\nLogDirectory=" + logs + "\n" );
            Assert.Equal( 2, ProgramRun.Clprintmini( "/printer:nosuch", out output, folder ) );
            Assert.False( Directory.Exists( logs ) );
        }
        finally
        {
            Directory.Delete( folder, true );
        }
    }
}
