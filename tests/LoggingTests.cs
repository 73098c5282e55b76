/*
 * Copies the program's build folder to a fresh temporary folder and writes a .jlog settings file
 * beside the copy. The log directory named in that file then shows whether a run wrote a log.
 * Three runs cover logging switched on by a file named after the exe, numbered rotation with a
 * file named after the dll, and logging switched off.
 */
using System;
using System.IO;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void TheJlogBesideTheProgramTurnsLoggingOnAndOff()
    {
        // A new GUID keeps the folder unique, so files left by an earlier run can't satisfy the
        // asserts.
        string folder = Path.Combine( Path.GetTempPath(), "clprintmini-logging-" + Guid.NewGuid().ToString( "N" ) );
        Directory.CreateDirectory( folder );
        foreach ( string file in Directory.GetFiles( ProgramRun.ProgramFolder ) ) File.Copy( file, Path.Combine( folder, Path.GetFileName( file ) ) );
        string output;

        try
        {
            string logs = Path.Combine( folder, "logs", "on" );
            // With the key set to True and LogFileName set to printlog, the failing run (exit 2,
            // unknown printer) must leave printlog.log in the named directory.
            File.WriteAllText( Path.Combine( folder, "clprintmini.exe.jlog" ), "[settings]\nSpecialCaseForceXmlDumpogMessageLevel=True\nLogDirectory=" + logs + "\nLogFileName=printlog\n" );
            Assert.Equal( 2, ProgramRun.Clprintmini( "/printer:nosuch", out output, folder ) );
            Assert.True( File.Exists( Path.Combine( logs, "printlog.log" ) ) );

            // Beside the program's assembly, a full numbered file of 2 KB is past a 1 KB limit.
            logs = Path.Combine( folder, "logs", "dll" );
            File.Delete( Path.Combine( folder, "clprintmini.exe.jlog" ) );
            File.WriteAllText( Path.Combine( folder, "clprintmini.dll.jlog" ), "[settings]\nSpecialCaseForceXmlDumpogMessageLevel=True\nLogDirectory=" + logs + "\nLogFileName=printlog\nLogMaxFiles=2\nLogMaxKilobytesPerFile=1\n" );
            Directory.CreateDirectory( logs );
            // A 2048-byte printlog.0.log is over the 1 KB limit, so the run must write
            // printlog.1.log, which LogMaxFiles=2 still allows.
            File.WriteAllText( Path.Combine( logs, "printlog.0.log" ), new string( 'x', 2048 ) );
            Assert.Equal( 2, ProgramRun.Clprintmini( "/printer:nosuch", out output, folder ) );
            Assert.True( File.Exists( Path.Combine( logs, "printlog.1.log" ) ) );
            File.Delete( Path.Combine( folder, "clprintmini.dll.jlog" ) );

            logs = Path.Combine( folder, "logs", "off" );
            // With the key set to False, the log directory must not be created at all.
            File.WriteAllText( Path.Combine( folder, "clprintmini.exe.jlog" ), "[settings]\nSpecialCaseForceXmlDumpogMessageLevel=False\nLogDirectory=" + logs + "\n" );
            Assert.Equal( 2, ProgramRun.Clprintmini( "/printer:nosuch", out output, folder ) );
            Assert.False( Directory.Exists( logs ) );
        }
        finally
        {
            // The recursive delete removes the copied program and every log under it, even when an
            // assert has failed.
            Directory.Delete( folder, true );
        }
    }
}
