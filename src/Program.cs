using System;

internal static class Program
{
    /// <summary>
    /// Runs one print request; its result is the process exit code.
    /// </summary>
    [STAThread]
    static int Main()
    {
        return new PrintRunner().Run();
    }
}
