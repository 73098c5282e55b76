using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;
using Microsoft.Win32;

/// <summary>
/// A process-wide logger. Its settings come from a config file found next to the process or
/// assembly, or through a registry path. Failures while loading are swallowed, so the logger keeps
/// its defaults.
/// </summary>
internal sealed class AppLogger
{
    private static AppLogger instance;
    private DaldeRex.RegistryValue _registryLocation;
    private LogSettings _settings = new LogSettings();
    private string _logFileName = string.Empty;

    private AppLogger()
    {
        LoadConfigSafely();
    }

    /// <summary>
    /// Make the classes thread safe.
    /// </summary>
    private readonly static object objSync = new object();

    /// <summary>
    /// The registry location holding the path of the config file.
    /// </summary>
    /// <returns></returns>
    internal DaldeRex.RegistryValue RegistryLocation()
    {
        return _registryLocation;
    }

    /// <summary>
    /// Set the registry location and reload the configuration.
    /// </summary>
    internal void SetRegistryLocation( DaldeRex.RegistryValue location )
    {
        _registryLocation = location;
        LoadConfigSafely();
    }

    /// <summary>
    /// Make it so that only one instance of the AppLogger class exists
    /// in the process.
    /// </summary>
    public static AppLogger GetInstance()
    {
        // Creation is locked, so two threads calling this for the first time at once share one
        // instance.
        lock ( objSync )
        {
            if ( instance == null )
            {
                instance = new AppLogger();
            }
        }

        return instance;
    }

    /// <summary>
    /// Get the version information
    /// </summary>
    /// <returns></returns>
    public static List<String> CollectEnvironmentInfo()
    {

        List<String> sysinfo = new List<String>();

        // get the AssemblyName for future use.
        try
        {

            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            var assemblyName = executingAssembly.GetName();

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo( executingAssembly.Location );

            sysinfo.Add( String.Format( "Full Moniker: {0}", executingAssembly.FullName ) );
            sysinfo.Add( String.Format( "ProductVersion: {0}", versionInfo.ProductVersion ) );
            sysinfo.Add( String.Format( "CommandLine: {0}", Environment.CommandLine ) );
            sysinfo.Add( String.Format( "CurrentDirectory: {0}", Environment.CurrentDirectory ) );
            sysinfo.Add( String.Format( "OperatingSystem: {0}", Environment.OSVersion ) );
            sysinfo.Add( String.Format( "Proc User: {0}", WindowsIdentity.GetCurrent().Name ) );
            sysinfo.Add( String.Format( "UserName: {0}", Environment.UserName ) );
            sysinfo.Add( String.Format( "UserDomainName: {0}", Environment.UserDomainName ) );
            sysinfo.Add( String.Format( "UserInteractive: {0}", Environment.UserInteractive ) );
            sysinfo.Add( String.Format( "CLR Version: {0}.{1}", Environment.Version.Major, Environment.Version.Minor ) );
            sysinfo.Add( String.Format( "Imaging Runtime Version: {0}", executingAssembly.ImageRuntimeVersion ) );
            // The check relies on pointer size: 4 bytes means a 32-bit process.
            sysinfo.Add( String.Format( "Process is 32Bit: {0}", IntPtr.Size == 4 ) );
            sysinfo.Add( String.Format( "Executable is: {0} ", assemblyName.ProcessorArchitecture ) );

            try
            {

                foreach ( var assembly in AppDomain.CurrentDomain.GetAssemblies() )
                {
                    var name = assembly.GetName();

                    // Only the first loaded assembly whose name starts with System.Core is
                    // reported.
                    if ( name.Name.StartsWith( "System.Core" ) )
                    {
                        sysinfo.Add( String.Format( "System.Core Version: {0}", name.Version ) );
                        break;
                    }
                }
            }
            catch ( Exception e )
            {
                sysinfo.Add( "Exception accessing AppDomain Information: " + e.Message );
            }

            var envpairs = Environment.GetEnvironmentVariables();

            List<String> envnames = new List<string>();

            envnames.Add( "COMPUTERNAME" );
            envnames.Add( "USERNAME" );
            envnames.Add( "APPDATA" );
            envnames.Add( "PROCESSOR_ARCHITECTURE" );
            envnames.Add( "PROCESSOR_IDENTIFIER" );

            foreach ( DictionaryEntry env in envpairs )
            {
                // Only the five variables listed above are logged; every other environment
                // variable is skipped.
                if ( envnames.Contains( env.Key.ToString() ) )
                {
                    sysinfo.Add( String.Format( "  {0}: {1}", env.Key, env.Value ) );
                }

            }
        }
        catch ( Exception e )
        {
            sysinfo.Add( "Exception accessing System.Environment: " + e.Message );
        }

        return sysinfo;

    }

    public void LogEnvironment( LogLevel logLevelMessage )
    {
        GetInstance().Log( "Start Dump Known System Information (PDFXEdit.Core)", LogLevel.Debug );

        List<String> sysinfo = CollectEnvironmentInfo();

        foreach ( String s in sysinfo )
        {
            GetInstance().Log( s, logLevelMessage );
        }

        GetInstance().Log( "End Dump Known System Infomation (PDFXEdit.Core)", LogLevel.Debug );
    }

    /// <summary>
    /// Read the configuration, ignoring any error.
    /// </summary>
    public void LoadConfigSafely()
    {
        try
        {
            ReadConfiguration();
        }
        catch ( Exception )
        {

        }
    }

    /// <summary>
    /// Attempt to figure out where the executing assembly exists.
    /// </summary>
    /// <returns></returns>
    private static string GetPath()
    {

        // CodeBase is a URI, so the path is unescaped to turn sequences such as %20 back into a
        // space.
        UriBuilder uri = new UriBuilder( Assembly.GetExecutingAssembly().CodeBase );
        return Path.GetDirectoryName( Uri.UnescapeDataString( uri.Path ) );
    }

    /// <summary>
    /// Determine which config file should be read.
    /// </summary>
    /// <returns></returns>
    private string FindConfigFile()
    {
        // fetch the current app domain directory in case the configfile is missing here.
        string cfgFile = AppDomain.CurrentDomain.BaseDirectory + "clprintmini.exe.jlog";

        // if the cfg file appears in the memory's path, use that file instead.
        string processBinDirLoggerFile = Process.GetCurrentProcess().MainModule.FileName + ".jlog";

        // fetch the location of the executing assembly.
        string pluginDir = Path.Combine( GetPath(), "clprintmini.dll.jlog" );

        // retrieve from the registry the path name.
        string registryName = GetPathFromRegistry();

        // Search order is: next to the process executable, then the assembly directory, then the
        // path stored in the registry. If none exist, the result is the base-directory default,
        // which may not exist either.
        if ( File.Exists( processBinDirLoggerFile ) )
        {
            cfgFile = processBinDirLoggerFile;
        }
        else if ( File.Exists( pluginDir ) )
        {
            cfgFile = pluginDir;
        }
        else if ( File.Exists( registryName ) )
        {
            cfgFile = registryName;
        }

        return cfgFile;
    }

    /// <summary>
    /// Attempt to read the path to the location of the config file.
    /// </summary>
    /// <returns></returns>
    private string GetPathFromRegistry()
    {


        // Open the key specified by the registry location
        RegistryKey rkey = null;
        string registryPath = string.Empty;

        try
        {

            // With no registry location set, the result is an empty string, and File.Exists
            // reports false for it.
            if ( RegistryLocation() == null )
            {
                return registryPath;
            }
            else
            {

                RegistryHive rhive = RegistryLocation().Hive;

                // Only CurrentUser and LocalMachine are read; any other hive leaves the key null.
                switch ( rhive )
                {
                    case RegistryHive.CurrentUser:
                        {
                            // Open the key specified by the registry location.
                            rkey = Registry.CurrentUser.OpenSubKey( RegistryLocation().Path, false );

                            break;
                        }
                    case RegistryHive.LocalMachine:
                        {
                            // Open the key specified by the registry location.
                            rkey = Registry.LocalMachine.OpenSubKey( RegistryLocation().Path, false );

                            break;
                        }

                }

                if ( rkey != null )
                {
                    // Retrieve the requisite registry value.
                    object regValue = rkey.GetValue( RegistryLocation().Value );

                    if ( regValue != null )
                    {
                        // A value that is not a string yields null here, and File.Exists reports
                        // false for null.
                        registryPath = regValue as string;
                    }

                    // close the key
                    rkey.Close();
                }

            }
        }
        catch ( Exception )
        {

        }


        return registryPath;
    }

    /// <summary>
    /// Attempt to read the settings from the file.
    /// </summary>
    private void ReadConfiguration()
    {
        try
        {
            string cfgFile = FindConfigFile();

            if ( File.Exists( cfgFile ) )
            {

                DaldeRex.IniFile config = new DaldeRex.IniFile( cfgFile );

                _settings.LogLevelMessagesName = config.IniReadValue( "settings", "LogLevelMessages", _settings.LogLevelMessagesName );
                _settings.LogSpecialCaseFilenames = config.IniReadValue( "settings", "LogSpecialCaseFilenamesDirPath", _settings.LogSpecialCaseFilenames );
                _settings.LogFileName = config.IniReadValue( "settings", "LogFileName", _settings.LogFileName );
                _settings.LogDirectory = config.IniReadValue( "settings", "LogDirectory", _settings.LogDirectory );

                // A setting that is missing falls back to its current value. A value that does not
                // parse throws, and because everything sits in one try, the settings after it keep
                // their previous values.
                _settings.LogMaxFiles = int.Parse( config.IniReadValue( "settings", "LogMaxFiles", _settings.LogMaxFiles + string.Empty ) );
                _settings.LogMaxKilobytesPerFile = int.Parse( config.IniReadValue( "settings", "LogMaxKilobytesPerFile", _settings.LogMaxKilobytesPerFile + string.Empty ) );
                _settings.IncludeThreadsInLog = bool.Parse( config.IniReadValue( "settings", StringTable.dt( -720728049 ), _settings.IncludeThreadsInLog + string.Empty ) );
                _settings.WriteToStdOut = bool.Parse( config.IniReadValue( "settings", "WriteToStdOut", _settings.WriteToStdOut + string.Empty ) );
                _settings.MinLogMessageLevel = ConvertStringToLevel( config.IniReadValue( "settings", "MinLogMessageLevel", ConvertLevelToString( _settings.MinLogMessageLevel ) ) );
                _settings.MessageKeyFile = config.IniReadValue( "settings", StringTable.dt( -720727976 ), _settings.MessageKeyFile );
                // LoggingEnabled defaults to False whenever the file lacks this key, so a config
                // file is needed for any logging to happen.
                _settings.LoggingEnabled = bool.Parse( config.IniReadValue( "settings", "SpecialCaseForceXmlDumpogMessageLevel", "False" ) );

                _settings.LogDirectory = ExpandVariables( _settings.LogDirectory );
                _settings.LogFileName = ExpandVariables( _settings.LogFileName );

                // The size limit is applied only after a config file has been read.
                LimitLogSize();

            }

            // This runs whether or not a config file exists, so plain text can still be allowed
            // through the key file named in the environment.
            _settings.PlainTextAllowed = CanDecryptMessages();
        }
        catch ( Exception )
        {

        }
    }

    /// <summary>
    /// Check whether a key file is available that decrypts the log messages.
    /// </summary>
    /// <returns></returns>
    private bool CanDecryptMessages()
    {
        string keyFile = string.Empty;

        if ( !string.IsNullOrEmpty( _settings.MessageKeyFile ) )
        {
            keyFile = _settings.MessageKeyFile;
        }
        else if ( Environment.GetEnvironmentVariable( StringTable.dt( -720727976 ) ) != null )
        {
            keyFile = Environment.GetEnvironmentVariable( StringTable.dt( -720727976 ) );
        }

        string probe = StringTable.dt( -720726121 );

        // Plain text is allowed only when the key file can decrypt a probe encrypted with the
        // built-in key. Without a key file, DecryptMessage returns its input unchanged, which is
        // ciphertext and so does not match the probe.
        return DecryptMessage( EncryptMessage( probe ), keyFile ) == probe;
    }

    /// <summary>
    /// Keep the total size of all log files within bounds.
    /// </summary>
    private void LimitLogSize()
    {
        // Caps the total at about 2000: 10 files of 500 become 10 of 200. A single file is capped
        // at 2000.
        if ( _settings.LogMaxFiles > 0 && _settings.LogMaxKilobytesPerFile > 0 && _settings.LogMaxFiles * _settings.LogMaxKilobytesPerFile > 2000 )
        {
            if ( _settings.LogMaxFiles == 1 )
            {
                _settings.LogMaxKilobytesPerFile = 2000;
                return;
            }

            int size = 2000 / _settings.LogMaxFiles;
            _settings.LogMaxKilobytesPerFile = size;
        }
    }

    /// <summary>
    /// Replace the environment variables found in the value.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private string ExpandVariables( string value )
    {
        string result = value;

        try
        {
            Regex regex = new Regex( StringTable.dt( -720726118 ), RegexOptions.IgnoreCase );

            // Each match is replaced with its variable's value. An undefined variable yields null,
            // and String.Replace with null removes the match.
            for ( Match match = regex.Match( value ); match.Success; match = match.NextMatch() )
            {
                string variable = Environment.GetEnvironmentVariable( match.Value.Replace( StringTable.dt( -720726133 ), string.Empty ) );
                result = result.Replace( match.Value, variable );
            }
        }
        catch ( Exception )
        {

        }

        return result;
    }

    private LogLevel ConvertStringToLevel( string level )
    {
        if ( level == StringTable.dt( -720726029 ) )
        {
            return LogLevel.Debug;
        }

        if ( level == StringTable.dt( -720726042 ) )
        {
            return LogLevel.Info;
        }

        if ( level == StringTable.dt( -720726037 ) )
        {
            return LogLevel.Warn;
        }

        // Any text that is not recognised becomes Error, the highest level.
        return LogLevel.Error;
    }

    private string ConvertLevelToString( LogLevel level )
    {
        switch ( level )
        {
            case LogLevel.Debug:
                return StringTable.dt( -720726029 );
            case LogLevel.Info:
                return StringTable.dt( -720726042 );
            case LogLevel.Warn:
                return StringTable.dt( -720726037 );
            default:
                return StringTable.dt( -720726049 );
        }
    }

    /// <summary>
    /// Encrypt the message so that it does not look like clear text in 
    /// the log file.
    /// </summary>
    private static string EncryptMessage( string message )
    {
        string key = StringTable.dt( -720726079 );
        byte[] data = Encoding.UTF8.GetBytes( message );

        // A fresh 5120-bit provider is built for every message. With OAEP padding, a single block
        // holds at most the key's size less 42 bytes, so a longer entry is encrypted block by
        // block and the blocks are joined with spaces.
        using ( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider( 5120 ) )
        {
            try
            {
                rsa.FromXmlString( key );
                int blockSize = rsa.KeySize / 8 - 42, offset = 0;
                List<string> blocks = new List<string>();

                do
                {
                    byte[] block = new byte[Math.Min( blockSize, data.Length - offset )];
                    Array.Copy( data, offset, block, 0, block.Length );
                    blocks.Add( Convert.ToBase64String( rsa.Encrypt( block, true ) ) );
                    offset += block.Length;
                } while ( offset < data.Length );

                return string.Join( " ", blocks.ToArray() );
            }
            finally
            {
                // Not persisting stops the imported key from being stored in the machine's key
                // container.
                rsa.PersistKeyInCsp = false;
            }
        }
    }

    /// <summary>
    /// Decrypt the message with the key held in the key file.
    /// </summary>
    private static string DecryptMessage( string message, string keyFile )
    {
        // A missing key file returns the input unchanged, and any decryption failure does the same
        // in the catch below.
        if ( !File.Exists( keyFile ) )
        {
            return message;
        }

        string result;
        string key = File.ReadAllText( keyFile );

        using ( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider( 5120 ) )
        {
            try
            {
                rsa.FromXmlString( key );
                List<byte> plain = new List<byte>();

                // Each space-separated block is decrypted on its own, as EncryptMessage wrote it.
                foreach ( string block in message.Split( ' ' ) )
                {
                    byte[] data = Convert.FromBase64String( block );
                    plain.AddRange( rsa.Decrypt( data, true ) );
                }

                result = Encoding.UTF8.GetString( plain.ToArray() );
            }
            catch ( Exception )
            {
                result = message;
            }
            finally
            {
                rsa.PersistKeyInCsp = false;
            }
        }

        return result;
    }

    public void LogToFile( string message, LogLevel level, bool specialCase )
    {
        WriteLogEntry( message, _logFileName, level, specialCase );
    }

    public void Log( string message, LogLevel level )
    {
        WriteLogEntry( message, _logFileName, level, false );
    }

    public void WriteLogEntry( string message, string source, LogLevel level, bool specialCase )
    {
        StreamWriter writer = null;

        // A single lock serialises all writers, so the rotation check and the append happen as one
        // unit.
        lock ( objSync )
        {
            try
            {
                // The checks run in this order: enabled, level, source allow-list, then the source
                // deny-list. Any failure returns before a file is touched.
                if ( !_settings.LoggingEnabled )
                {
                    return;
                }

                if ( level < _settings.MinLogMessageLevel )
                {
                    return;
                }

                if ( !IsAllowedSource( source ) )
                {
                    return;
                }

                if ( IsSpecialCaseFilename( source ) )
                {
                    return;
                }

                string logStatement, logMsgLevel, logProcessId;
                DateTime logdate = DateTime.Now;

                // Special-case entries go to a separate file extension and are never encrypted.
                string fileName = GenerateLogFileName( _settings.SpecialCase | specialCase );

                if ( !File.Exists( fileName ) )
                {
                    File.Create( fileName ).Close();
                }

                writer = File.AppendText( fileName );

                logMsgLevel = string.Format( "{0,8}", "[" + ConvertLevelToString( level ) + "]" );
                logProcessId = string.Format( "{0,8}", "[" + Process.GetCurrentProcess().Id + "]" );

                // The format string puts literal braces around the date.
                logStatement = logdate.ToString( "{dd/MMM/yyyy - H:mm:ss}" ) + "\t" + logProcessId + logMsgLevel + "[" + source + StringTable.dt( -720729105 ) + message + GetThreadInformation();

                // Encrypt the Log Message unless it may be written as plain text.
                if ( !_settings.SpecialCase && !specialCase && !_settings.PlainTextAllowed )
                {
                    logStatement = EncryptMessage( logStatement );
                }

                if ( _settings.WriteToStdOut )
                {
                    Console.WriteLine( logStatement );
                }

                writer.WriteLine( logStatement );
                writer.Flush();
            }
            catch ( Exception ex )
            {
                Console.WriteLine( StringTable.dt( -720729133 ) + ex.Message );
            }
            finally
            {
                try
                {
                    if ( writer != null )
                    {
                        writer.Close();
                    }
                }
                catch ( Exception ex )
                {
                    Console.WriteLine( StringTable.dt( -720729133 ) + ex.Message );
                }
            }
        }
    }

    /// <summary>
    /// Get some thread information, because we are using threads in this application
    /// </summary>
    /// <returns>The string object contented thread info.</returns>
    private string GetThreadInformation()
    {
        // if thread logging is turned off, don't bother retrieving. 
        if ( !_settings.IncludeThreadsInLog ) return string.Empty;

        string ret = "";
        try
        {
            ret += Thread.CurrentThread.Name;
            ret += Thread.CurrentThread.ManagedThreadId;
        }
        catch ( Exception )
        {
            // SKIP..
        }
        return "   [" + ret + "]";
    }

    private bool IsUsableDirectoryName( string fqDirectory )
    {
        // Whitespace-only paths are rejected before Path.GetPathRoot is called.
        if ( fqDirectory.Trim() == string.Empty )
        {
            return false;
        }

        string dir;

        try
        {
            dir = Path.GetPathRoot( fqDirectory );
        }
        catch ( ArgumentException )
        {
            return false;
        }

        if ( dir.IndexOfAny( Path.GetInvalidPathChars() ) >= 0 ) { return false; }

        return true;
    }

    /// <summary>
    /// Create each missing directory of the path.
    /// </summary>
    /// <param name="fqDirectory"></param>
    private void CreateDirectoryPath( string fqDirectory )
    {
        if ( !IsUsableDirectoryName( fqDirectory ) ) return;

        try
        {
            string tmpDir = string.Empty;
            string[] pathSegments;

            // The path is split on backslashes and rebuilt one segment at a time, creating each
            // missing level. A forward-slash path is treated as a single segment.
            pathSegments = fqDirectory.Split( '\\' );

            for ( int i = 0; i < pathSegments.Length; i++ )
            {
                tmpDir = tmpDir + pathSegments[i] + "\\";

                if ( !Directory.Exists( tmpDir ) ) // if it doesn't exist, create
                {
                    Directory.CreateDirectory( tmpDir );
                }

            }
        }
        catch ( Exception )
        {

        }

    }

    /// <summary>
    /// Create the directory if missing, then return the log directory.
    /// </summary>
    /// <returns></returns>
    private string DetermineLogDirectory()
    {
        try
        {
            // An empty directory setting means logs go to the application base directory.
            if ( _settings.LogDirectory == null || _settings.LogDirectory.Equals( string.Empty ) )
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }

            CreateDirectoryPath( _settings.LogDirectory );

            if ( Directory.Exists( _settings.LogDirectory ) )
            {
                return _settings.LogDirectory;
            }
        }
        catch ( Exception )
        {

        }


        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>
    /// Picks the file for the next entry. A fixed name with one file is emptied when full.
    /// Otherwise the first numbered file "name.N.ext" that is missing or under the limit is used;
    /// when all are full, the oldest is deleted and reused.
    /// </summary>
    private string GenerateLogFileName( bool specialCase )
    {
        string fqFileName, fqUserName;
        string extension = ".log";

        string logDirectory = DetermineLogDirectory();
        int ctr;

        fqUserName = WindowsIdentity.GetCurrent().Name;
        fqUserName = fqUserName.Replace( '\\', '.' );

        if ( specialCase )
        {
            extension = ".ecdihelper.log";
        }

        // create the fully qualified log file name from the supplied parameters.
        fqFileName = logDirectory + "\\" + fqUserName + "." + 0 + extension;

        // if the filename has been given, use it instead of the user name.
        if ( !string.IsNullOrEmpty( _settings.LogFileName ) )
        {
            fqUserName = _settings.LogFileName;
        }

        // a single log file with the given name.
        if ( _settings.LogMaxFiles <= 1 && !string.IsNullOrEmpty( _settings.LogFileName ) )
        {
            fqFileName = logDirectory + "\\" + _settings.LogFileName + extension;

            // get the file length in bytes of the filename if it exists
            FileInfo file = new FileInfo( fqFileName );

            // if the logfile exists, and it's larger than is allowed by the user.
            if ( File.Exists( fqFileName ) && (ulong)file.Length >= (ulong)_settings.LogMaxKilobytesPerFile * 1024 )
            {
                try
                {
                    // recreate it empty.
                    File.WriteAllText( fqFileName, string.Empty );
                }
                catch ( Exception )
                {

                }
            }

            return fqFileName;
        }


        // If LogMaxFiles is zero or less, the loop never runs and the "user.0" name built above is
        // returned.
        for ( ctr = 0 ; ctr < _settings.LogMaxFiles ; ctr++ )
        {
            // set the file name with extensions
            fqFileName = logDirectory + "\\" + fqUserName + "." + ctr + extension;

            // get the file length in bytes of the filename if it exists
            FileInfo file = new FileInfo( fqFileName );

            // if file exists, is less than maximum threshold return this filename.
            if ( File.Exists( fqFileName ) && (ulong)file.Length < (ulong)_settings.LogMaxKilobytesPerFile * 1024 || !File.Exists( fqFileName ) )
            {
                break;
            }


            // at maximum number of files and the log file is full
            // delete the oldest file in the path and keep going.
            if ( ( ctr + 1 ) == _settings.LogMaxFiles )
            {

                // The wildcard also matches the special-case extension and other prefixes, so the
                // oldest match may not be one of the numbered files.
                fqFileName = GetOldestFile( logDirectory, fqUserName + @"*" + extension );

                try
                {
                    // if it exists, delete it.
                    File.Delete( fqFileName );

                }
                catch ( Exception )
                {

                }

                return fqFileName;
            }

        }

        return fqFileName;
    }

    private string GetOldestFile( string dir, string searchPattern )
    {
        string fqfilename = dir + StringTable.dt( -720729339 ) + 0 + ".log";

        try
        {
            string[] fileEntries = Directory.GetFiles( dir, searchPattern );
            DateTime[] writeTimes = new DateTime[fileEntries.Length];


            for ( int i = 0; i < fileEntries.Length; i++ )
            {
                writeTimes[i] = new FileInfo( fileEntries[i] ).LastWriteTime;
            }

            // Sorting the times ascending moves the paths with them, so index 0 is the least
            // recently written file. When nothing matches, this throws and the default name is
            // returned.
            Array.Sort( writeTimes, fileEntries );

            return fileEntries[0];
        }
        catch ( Exception )
        {

        }


        // return the full file name.
        return fqfilename;
    }

    /// <summary>
    /// Is the source one of the names that must not be logged?
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    private bool IsSpecialCaseFilename( string filename )
    {

        if ( _settings != null && _settings.LogSpecialCaseFilenames != null )
        {
            // Entries are compared whole and without regard to case. Spaces after commas become
            // part of the name.
            string[] clientFiles = _settings.LogSpecialCaseFilenames.ToLower().Split( ',' );

            foreach ( var cf in clientFiles )
            {
                if ( cf.Equals( filename.ToLower() ) ) return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Is the source one of the names whose messages should be logged?
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    private bool IsAllowedSource( string source )
    {
        // A configured list, including an empty one, is checked by exact name. Only a null list
        // allows every source.
        if ( _settings != null && _settings.LogLevelMessagesName != null )
        {
            string[] names = _settings.LogLevelMessagesName.ToLower().Split( ',' );

            foreach ( var name in names )
            {
                if ( name.Equals( source.ToLower() ) ) return true;
            }
        }
        else if ( _settings != null )
        {
            if ( _settings.LogLevelMessagesName == null || _settings.LogLevelMessagesName.Equals( string.Empty ) )
            {
                return true;
            }
        }

        return false;
    }

    public string LogFileName()
    {
        return _logFileName;
    }

    public void SetLogFileName( string name )
    {
        _logFileName = name;
    }

    internal LogSettings Settings()
    {
        return _settings;
    }
}
