/*
 * Makes sure the per-user key for one installed version exists and runs the program. It then
 * checks that the run set two values under that version to 1: bExecutePrint under EWH and
 * iWarnScriptPrintAll under AVAlert\cCheckbox\cAcrobat.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Xunit;

public class ReaderRegistryTests
{
    [Fact]
    public void RunLetsReaderPrintFromScriptForEachInstalledVersion()
    {
        // Mono keeps the registry per user: the program sees the keys this test makes.
        const string Version = "SOFTWARE\\Adobe\\Acrobat Reader\\DC";
        string[] levels = { "SOFTWARE\\Adobe", "SOFTWARE\\Adobe\\Acrobat Reader", Version, Version + "\\EWH" };
        // Finds the shallowest level that doesn't exist yet, before CreateSubKey makes it, so the
        // cleanup deletes only what this test added; null means every level already existed.
        string made = levels.FirstOrDefault( level => { using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( level ) ) return key == null; } );
        Registry.CurrentUser.CreateSubKey( Version + "\\EWH" ).Close();
        string output;

        try
        {
            // The exit code isn't checked; only the registry values written during the run are.
            ProgramRun.Clprintmini( "/printer:nosuch", out output );

            using ( RegistryKey ewh = Registry.CurrentUser.OpenSubKey( Version + "\\EWH" ) )
                Assert.Equal( 1, ewh.GetValue( "bExecutePrint" ) );
            using ( RegistryKey alert = Registry.CurrentUser.OpenSubKey( Version + "\\AVAlert\\cCheckbox\\cAcrobat" ) )
                Assert.Equal( 1, alert.GetValue( "iWarnScriptPrintAll" ) );
        }
        finally
        {
            // DeleteSubKeyTree removes the created key and everything below it, including the
            // values the program wrote, while keys that were already there stay.
            if ( made != null ) Registry.CurrentUser.DeleteSubKeyTree( made );
        }
    }
}
