using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The program's runs share CUPS's default printer and the X display: one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Runs the built program, or another command, and gives back its exit code and output.
/// </summary>
internal static class ProgramRun
{
    /// <summary>
    /// The program's build folder, beside this project's: src/bin/CONFIGURATION/net48.
    /// </summary>
    public static readonly string ProgramFolder = Path.GetFullPath( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "bin", new DirectoryInfo( AppDomain.CurrentDomain.BaseDirectory ).Parent.Name, "net48" ) );

    public static readonly string ThreePagePdf = Path.GetFullPath( Path.Combine( ProgramFolder, "..", "..", "..", "..", "tests", "data", "three.pdf" ) );

    public static int Clprintmini( string arguments, out string output, string folder = null, Action whileRunning = null )
    {
        return Command( "mono", Path.Combine( folder ?? ProgramFolder, "clprintmini.exe" ) + " " + arguments, out output, whileRunning );
    }

    public static int Command( string program, string arguments, out string output, Action whileRunning = null )
    {
        ProcessStartInfo start = new ProcessStartInfo( program, arguments );
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["MONO_IOMAP"] = "all";

        using ( Process process = Process.Start( start ) )
        {
            System.Threading.Tasks.Task<string> read = process.StandardOutput.ReadToEndAsync();
            while ( whileRunning != null && !process.WaitForExit( 500 ) ) whileRunning();
            Assert.True( process.WaitForExit( 120000 ), program + " " + arguments + " did not end" );
            output = read.Result;
            return process.ExitCode;
        }
    }
}
