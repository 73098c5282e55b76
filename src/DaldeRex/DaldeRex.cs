/*
 * Small support types for the Adobe helper: an INI reader and writer over the Win32 profile-string
 * functions, a plain holder for a registry hive, path and value, and a LogLevel enum and Logger
 * singleton that forward to the application-wide AppLogger.
 */
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DaldeRex
{
    class IniFile
    {
        public string Path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string iniPath)
        {
            Path = iniPath;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, this.Path);
        }

        /// <summary>
        /// Reads into a 1024-character buffer; when the call returns no characters, whether the key
        /// is missing or empty, defaultValue is returned instead.
        /// </summary>
        public string IniReadValue(string section, string key, string defaultValue = "")
        {
            StringBuilder stringBuilder = new StringBuilder(1024);

          if (GetPrivateProfileString(section, key, "", stringBuilder, 1024, this.Path) > 0)
          {
            return stringBuilder.ToString();
          }

          return defaultValue;
        }
    }  

    class RegistryValue
    {
        private RegistryHive hive;
        private string path;
        private string value;

        internal RegistryValue(RegistryHive hive, string path, string value)
        {
            this.Hive = hive;
            this.Path = path;
            this.Value = value;
        }

        public RegistryHive Hive
        {
            get { return this.hive; }
            set { this.hive = value; }
        }

        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }   

    /// <summary>
    /// The levels that the Adobe helper logs at, each AppLogger's level of the same name.
    /// </summary>
    enum LogLevel
    {
        INFO = global::LogLevel.Info,
        ERROR = global::LogLevel.Error
    }

    /// <summary>
    /// The name under which the Adobe helper logs: its entries go to AppLogger.
    /// </summary>
    class Logger
    {
        /// <summary>
        /// Single shared instance; Settings and Write both go to AppLogger.GetInstance() on every
        /// call, so this object holds no state of its own.
        /// </summary>
        public static readonly Logger Instance = new Logger();

        public LogSettings Settings
        {
            get { return AppLogger.GetInstance().Settings(); }
        }

        public void Write(string message, LogLevel level)
        {
            // The cast works because each member is defined as the same-named global LogLevel
            // value.
            AppLogger.GetInstance().Log(message, (global::LogLevel)level);
        }
    }
}
