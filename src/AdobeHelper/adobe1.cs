/*
 * Prints one PDF through the embedded Acrobat ActiveX control from a tiny, minimized form, then
 * puts the printer state back and closes. On load the form checks the file name and page range,
 * starts a print-job monitor on the target printer, makes that printer the Windows default if it
 * is not already, applies the requested DEVMODE through PrinterUtil, and starts printing. Three
 * paths can end the run: monitor events once the job stops spooling, a polling timer once the job
 * leaves the queue, and the control's error event. All three meet in CloseAdobe, which reverts the
 * default printer and the saved settings at most once. Helper supplies the user name used to match
 * the job and diagnostic system info for the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AxAcroPDFLib;
using Microsoft.Win32;
using PaperSize = System.Drawing.Printing.PaperSize;
using Timer = System.Windows.Forms.Timer;

namespace AdobeHelper
{
    public partial class Adobe1 : Form
    {
        /// <summary>
        /// Identifies the job to watch by file name and user; filled in ActivatePrinterMonitor and
        /// passed both to AddPrinter and to the timer's queue check.
        /// </summary>
        private PrinterMonitorTW.MonitoredJobInfo _monitoredJobInfo = new PrinterMonitorTW.MonitoredJobInfo();
        private PrinterMonitorTW.PrinterMonitorComponent _jobMonitor;
        /// <summary>
        /// Default printer name captured in Load before any switch; CloseAdobe restores it only if
        /// the default is still PrinterName at that point.
        /// </summary>
        private string _oldDefaultPrinter;
        /// <summary>
        /// Unmanaged PRINTER_INFO_2 buffer returned by PrinterUtil.SetPrinterSettings, holding the
        /// printer's settings from before the change; this form owns it until
        /// SetPrinterSettingsRevert frees it, and it is IntPtr.Zero when those settings could not
        /// be read.
        /// </summary>
        private IntPtr _oldPrinterDefaultSettings;

        public Adobe1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by Load when it rejects its input; Load itself only returns, and the Shown handler
        /// performs the close.
        /// </summary>
        private bool _closeAdobe;
        /// <summary>
        /// Once-only guard for CloseAdobe, read and written only under _closeLock.
        /// </summary>
        private bool _closeAdobeAlreadyCalled;
        /// <summary>
        /// Set once the timer or a monitor event has decided to stop; later monitor events return
        /// early, and a later tick goes straight to CloseAdobe.
        /// </summary>
        private bool _stopMonitoringStarted;
        private readonly object _closeLock = new object();
        /// <summary>
        /// Parses a single page or a single "first-last" range into from and to, returning an empty
        /// string on success or a message on failure. A blank range succeeds with from = to = 0,
        /// which Load reads as every page. Examples: "3" gives 3..3; " 2-5 " trims, finds '-' at
        /// index 1 and gives 2..5; "2,3" sets both to -1 and returns the multi-range message; "x-4"
        /// makes int.Parse throw and returns the catch message. A numberOfPages of -1 skips the
        /// upper-bound check.
        /// </summary>
        public static string ConvertPrintRange(string range, ref int from, ref int to, int numberOfPages = -1)
        {
            from = 0;
            to = 0;
             
            // Trim runs before the try block, so a null range throws to the caller instead of
            // producing an error string.
            range = range.Trim();
            if (string.IsNullOrEmpty(range)) return "";
            
            try
            {
                if (range.Contains(","))
                {
                    // -1 keeps this case apart from the blank-range result of 0..0.
                    from = -1;
                    to = -1;
                    return "Invalid print range. /adobe doesn't support multiple page ranges.\nSupported: /range:2 or /range:2-5.\nNot supported /range:2,3 or /range:2-3, 4-5";
                }

                // Only the first '-' splits the text: with "2-3-4" the right side "3-4" fails
                // int.Parse and lands in the catch, and "-3" fails on its empty left side.
                int index = range.IndexOf("-");

                if (index == -1)
                {
                    from = int.Parse(range);
                    to = from;
                }
                else
                {
                    from = int.Parse(range.Substring(0, index));
                    to = int.Parse(range.Substring(index + 1, range.Length - (index + 1)));
                }

                // The lower bound is checked against 1, and a reversed range such as "5-2" is
                // refused.
                if (from < 1 || to < from)
                    return "Invalid print range";

                // Given a page count such as 10, a range like 8-12 is refused because 12 > 10;
                // Load passes -1, so the check is skipped there.
                if (numberOfPages != -1 && to > numberOfPages)
                    return "Invalid print range";

            }
            catch (Exception)
            {
                return "Invalid print range.";
            }

            return "";
        }

        private string _error = "";

        /// <summary>
        /// Set only by Load when it rejects its input, so it stays empty when printing was started.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }

        private string _range = "";
        /// <summary>
        /// Page range text in the form ConvertPrintRange accepts; empty means every page.
        /// </summary>
        public string Range
        {
            set { _range = value; }
            get { return _range; }
        }

        public string PDFFileName { set; get; }
        public string PrinterName { set; get; }
        public bool FitToPage { set; get; }
        /// <summary>
        /// Printer settings whose DEVMODE is applied while printing; its own PrinterName decides
        /// which printer SetPrinterSettings opens.
        /// </summary>
        public PrinterSettings NewPrinterDefaultSettings { set; get; }

        /// <summary>
        /// Runs the print setup in a fixed order. The monitor is registered before printing so the
        /// job's events are seen, and the old default printer and old DEVMODE are captured before
        /// they are replaced so that CloseAdobe can put them back. On rejected input it sets Error
        /// and _closeAdobe and returns before any printer state is touched.
        /// </summary>
        private void adobe1_Load(object sender, EventArgs e)
        {
            DaldeRex.Logger.Instance.Write("adobe1.adobe1_load start", DaldeRex.LogLevel.INFO);
            axAcroPDF1.OnError += axAcroPDF1_OnError;

            string tempLogInfo = string.Format("fileName={0} fittopage={1} pages={2}", PDFFileName, FitToPage, Range);
            DaldeRex.Logger.Instance.Write("adobe1.adobe1_load parms " + tempLogInfo, DaldeRex.LogLevel.INFO);
            
            if (string.IsNullOrEmpty(PDFFileName))
            {
                DaldeRex.Logger.Instance.Write("adobe1.adobe1_load end empty _filename", DaldeRex.LogLevel.INFO);
                Error = "PDF file name not set.";
                _closeAdobe = true;
                return;
            }
            
            // print range
            int from = 0, to = 0;
            // The page count is not known here, so -1 turns off the upper-bound check; Acrobat
            // receives any range that passes the other checks.
            string rangeError = ConvertPrintRange(Range, ref from, ref to, -1);
            if (!string.IsNullOrEmpty(rangeError))
            {
                Error = rangeError;
                _closeAdobe = true;
                return;
            }

            // The document is loaded into the control by setting src, and this comes before the
            // print calls below.
            axAcroPDF1.src = PDFFileName;
            ActivatePrinterMonitor();

            DaldeRex.Logger.Instance.Write("adobe1.adobe1_load fileName=" + PDFFileName + " user = " + _monitoredJobInfo.User + " machineName = " + Environment.MachineName + " printer = " + PrinterName, DaldeRex.LogLevel.INFO);
            // A fresh PrinterSettings reports the current default, so this is the user's default
            // before this run changes it.
            _oldDefaultPrinter = PrinterUtil.GetDefaultPrinterName();

            // The default is switched only when it differs; for example, with default "A" and
            // PrinterName "B", "B" becomes the default until CloseAdobe.
            if (!_oldDefaultPrinter.Equals(PrinterName))
            {
                PrinterUtil.SetDefaultPrinter(PrinterName);
            }

            _oldPrinterDefaultSettings = PrinterUtil.SetPrinterSettings(NewPrinterDefaultSettings);
            
            // now print
            if (from == 0 && to == 0)
            {
                axAcroPDF1.printAllFit(FitToPage);
            }
            else
            {
                axAcroPDF1.printPagesFit(from, to, FitToPage);
            }
            
            // The first check waits 10 seconds; timer_Tick then shortens later checks to 5
            // seconds.
            _timer.Interval = 10000; // 10s
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        private Timer _timer = new Timer();

        /// <summary>
        /// Registers PrinterName with the job monitor together with the file name and current user
        /// that identify the job, and routes the monitor's set, written and deleted events to
        /// StopMonitoringIfNeeded.
        /// </summary>
        private void ActivatePrinterMonitor()
        {
            _monitoredJobInfo.FileName = PDFFileName;
            _monitoredJobInfo.User = Helper.GetUserName();
            _jobMonitor = new PrinterMonitorTW.PrinterMonitorComponent();
            _jobMonitor.AddPrinter(PrinterName, _monitoredJobInfo);
            _jobMonitor.JobSet += jobMonitor_JobSet;
            _jobMonitor.JobWritten += jobMonitor_JobWritten;
            _jobMonitor.JobDeleted += jobMonitor_JobDeleted;
        }

        /// <summary>
        /// A job counts as finished as soon as it is no longer spooling.
        /// </summary>
        private bool StopMonitoringJob(PrinterMonitorTW.PrintJob printJob)
        {
            DaldeRex.Logger.Instance.Write("adobe1.StopMonitoringJob start", DaldeRex.LogLevel.INFO);

            bool stopMonitoring = !printJob.Spooling;
            DaldeRex.Logger.Instance.Write("adobe1.StopMonitoringJob stopMonitoring=" + stopMonitoring.ToString() + " end", DaldeRex.LogLevel.INFO);

            return stopMonitoring;
        }

        /// <summary>
        /// Builds a one-line description of a job event for the log; null args give "null", and an
        /// exception while reading fields keeps whatever text was built before it.
        /// </summary>
        private string GetJobStr(PrinterMonitorTW.PrintJobEventArgs args)
        {
            DaldeRex.Logger.Instance.Write("adobe1.GetJobStr start", DaldeRex.LogLevel.INFO);

            string str = "";
            
            if (args == null)
            {
                str = "null";
            }
            else
            {
                try 
                {
                    str += "jobId = " + args.PrintJob.JobId;
                    str += " document= " + args.PrintJob.Document;
                    str += " eventType= " + args.EventType;
                    str += " statusCode = " + args.PrintJob.StatusCode;
                    str += " machineName = " + args.PrintJob.MachineName;
                }
                catch (Exception)
                { 
                }
            }
            
            DaldeRex.Logger.Instance.Write("adobe1.GetJobStr end", DaldeRex.LogLevel.INFO);
            return str;
        }

        /// <summary>
        /// Polling fallback to the job events. It closes when the monitor is absent, when a stop is
        /// already under way, or when the monitored job is no longer in PrinterName's queue; while
        /// the job is present it keeps polling every 5 seconds.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            DaldeRex.Logger.Instance.Write("adobe1.timer_Tick tick", DaldeRex.LogLevel.INFO);
            _timer.Interval = 5000;

            if (_jobMonitor == null || _stopMonitoringStarted || !_jobMonitor.DoesPrinterContainsMonitoredJob(PrinterName, _monitoredJobInfo))
            {
                DaldeRex.Logger.Instance.Write("adobe1.timer_Tick it doesn't contain job. Timeout.", DaldeRex.LogLevel.INFO);
                // Marking the stop before CloseAdobe makes any monitor event that arrives
                // meanwhile return early in StopMonitoringIfNeeded.
                _stopMonitoringStarted = true;
                CloseAdobe(true);
            }
            else
            {
                DaldeRex.Logger.Instance.Write("adobe1.timer_Tick it does contain", DaldeRex.LogLevel.INFO);
            }
        }

        /// <summary>
        /// Removes the printer from the monitor and disconnects it; returns at once when
        /// ActivatePrinterMonitor never ran, as when Load rejected its input.
        /// </summary>
        private void DeactivatePrinterMonitor()
        {
            DaldeRex.Logger.Instance.Write("DeactivatePrinterMonitor start", DaldeRex.LogLevel.INFO);
            if (_jobMonitor == null)
                return;
            DaldeRex.Logger.Instance.Write("DeactivatePrinterMonitor 1", DaldeRex.LogLevel.INFO);

            _jobMonitor.RemovePrinter(PrinterName);
            DaldeRex.Logger.Instance.Write("DeactivatePrinterMonitor 2", DaldeRex.LogLevel.INFO);

            _jobMonitor.Disconnect();
            DaldeRex.Logger.Instance.Write("DeactivatePrinterMonitor 3", DaldeRex.LogLevel.INFO);
        }

        /// <summary>
        /// Shared by all three monitor events. The first event whose job is no longer spooling
        /// stops the timer and calls CloseAdobe; earlier events only log, and events after it
        /// return at the _stopMonitoringStarted check.
        /// </summary>
        private void StopMonitoringIfNeeded(PrinterMonitorTW.PrintJob printJob)
        {
            DaldeRex.Logger.Instance.Write("adobe1.StopMonitoringIfNeeded start", DaldeRex.LogLevel.INFO);

            if (_stopMonitoringStarted)
            {
                DaldeRex.Logger.Instance.Write("adobe1.StopMonitoringIfNeeded stopMonitoringStarted=" + _stopMonitoringStarted.ToString() + " end", DaldeRex.LogLevel.INFO);
                return;
            }

            if (StopMonitoringJob(printJob))
            {
                _stopMonitoringStarted = true;
                // Stopping the timer here keeps further ticks from running once the close has
                // begun.
                _timer.Stop();

                DaldeRex.Logger.Instance.Write("adobe1.StopMonitoringIfNeeded calling CloseAdobe end", DaldeRex.LogLevel.INFO);
                CloseAdobe(true);
            }

            DaldeRex.Logger.Instance.Write("adobe1.StopMonitoringIfNeeded end", DaldeRex.LogLevel.INFO);
        }

        private void jobMonitor_JobDeleted(object sender, PrinterMonitorTW.PrintJobEventArgs args)
        {
            StopMonitoringIfNeeded(args.PrintJob);
        }

        private void jobMonitor_JobWritten(object sender, PrinterMonitorTW.PrintJobEventArgs args)
        {
            StopMonitoringIfNeeded(args.PrintJob);
        }

        private void jobMonitor_JobSet(object sender, PrinterMonitorTW.PrintJobEventArgs args)
        {
            StopMonitoringIfNeeded(args.PrintJob);
        }

        /// <summary>
        /// Any error reported by the Acrobat control ends the run through the same
        /// restore-and-close path.
        /// </summary>
        void axAcroPDF1_OnError(object sender, EventArgs e)
        {
            Console.WriteLine(@"Error in acrobat reader.");
            CloseAdobe(true);
        }

        /// <summary>
        /// Target of the Invoke in CloseAdobe when the call arrives off the form's thread.
        /// </summary>
        void CloseForm()
        {
            Close();
        }

        private delegate void CloseCallback();

        /// <summary>
        /// Runs at most once. The flag is checked and set under a lock before the restore work, so
        /// a call from another thread, or one that re-enters during the restore, returns
        /// immediately. When restoreSettings is true, the default printer and paper settings are
        /// reverted before the form closes.
        /// </summary>
        private void CloseAdobe(bool restoreSettings)
        {
            DaldeRex.Logger.Instance.Write("CloseAdobe start", DaldeRex.LogLevel.INFO);
            lock (_closeLock)
            {
                if (_closeAdobeAlreadyCalled)
                    return;
                _closeAdobeAlreadyCalled = true;
            }
            DaldeRex.Logger.Instance.Write("CloseAdobe 1", DaldeRex.LogLevel.INFO);

            try
            {
                if (restoreSettings)
                {
                    DaldeRex.Logger.Instance.Write("CloseAdobe 2", DaldeRex.LogLevel.INFO);

                    DeactivatePrinterMonitor();
                    DaldeRex.Logger.Instance.Write("CloseAdobe 3", DaldeRex.LogLevel.INFO);

                    string defaultPrinter = PrinterUtil.GetDefaultPrinterName();
                    DaldeRex.Logger.Instance.Write("CloseAdobe 4", DaldeRex.LogLevel.INFO);

                    // The old default is restored only if PrinterName is still the default and was
                    // not already the default before Load. Example: old "A", PrinterName "B" and
                    // current "B" restores "A"; if the default has since become "C", it is left
                    // alone.
                    if (defaultPrinter.Equals(PrinterName) && !PrinterName.Equals(_oldDefaultPrinter))
                    {
                        PrinterUtil.SetDefaultPrinter(_oldDefaultPrinter);
                    }

                    DaldeRex.Logger.Instance.Write("CloseAdobe 5", DaldeRex.LogLevel.INFO);
                    // Reapplies the DEVMODE saved by SetPrinterSettings and frees the saved
                    // buffer, so _oldPrinterDefaultSettings must not be used after this call.
                    PrinterUtil.SetPrinterSettingsRevert(_oldPrinterDefaultSettings, PrinterName);
                    DaldeRex.Logger.Instance.Write("CloseAdobe 6", DaldeRex.LogLevel.INFO);
                }

                DaldeRex.Logger.Instance.Write("CloseAdobe 7", DaldeRex.LogLevel.INFO);

                // Monitor events can reach this method on another thread, so Close is marshalled
                // through Invoke when required.
                if (InvokeRequired)
                {
                    CloseCallback callback = CloseForm;
                    Invoke(callback);
                }
                else
                {
                    Close();
                }

                DaldeRex.Logger.Instance.Write("CloseAdobe 8", DaldeRex.LogLevel.INFO);
            }
            catch (Exception ex)
            {
                DaldeRex.Logger.Instance.Write("CloseAdobe ex.Message=" + ex.Message, DaldeRex.LogLevel.ERROR);
                DaldeRex.Logger.Instance.Write("CloseAdobe ex.StackTrace=" + ex.StackTrace, DaldeRex.LogLevel.ERROR);
                // Any failure while restoring or closing ends the application, so the hidden form
                // does not stay open.
                Application.Exit();
            }
        }

        /// <summary>
        /// Walks 24 registry paths under HKEY_CURRENT_USER, made of each of the four Reader and
        /// Acrobat roots (native and Wow6432Node) combined with each listed version. For each path
        /// that exists, it sets bExecutePrint to 1 in an EWH subkey if one is present, and opens or
        /// creates AVAlert\cCheckbox\cAcrobat to set iWarnScriptPrintAll to 1. Missing paths are
        /// skipped; an exception ends the whole walk because the catch sits outside both loops.
        /// </summary>
        public static void AdobeScriptFix()
        {
            DaldeRex.Logger.Instance.Write("adobe1.AdobeScriptFix start", DaldeRex.LogLevel.INFO);
            try
            {
                string[] keys = new string[] {"SOFTWARE\\Adobe\\Acrobat Reader", "SOFTWARE\\Adobe\\Adobe Acrobat", "SOFTWARE\\Wow6432Node\\Adobe\\Acrobat Reader", "SOFTWARE\\Wow6432Node\\Adobe\\Adobe Acrobat" };
                string[] versions = new string[] {"DC", "11.0", "10.0", "9.0", "8.0", "7.0"};

                foreach (var key in keys)
                {
                    foreach (var adobeVersion in versions)
                    {
                        RegistryKey adobeKey = Registry.CurrentUser.OpenSubKey(string.Format("{0}\\{1}", key, adobeVersion), true);

                        if (adobeKey != null)
                        {
                            DaldeRex.Logger.Instance.Write("AdobeScriptFix adobeKey is not null for adobeVersion=" + adobeVersion, DaldeRex.LogLevel.INFO);
                            RegistryKey ewhKey = adobeKey.OpenSubKey("EWH", true);

                            if (ewhKey != null)
                            {
                                ewhKey.SetValue("bExecutePrint", 1);
                                ewhKey.Close();
                            }

                            // This subkey is created when missing, unlike EWH, which is written
                            // only if it already exists.
                            string alertKeyString = string.Format("{0}\\{1}\\AVAlert\\cCheckbox\\cAcrobat", key, adobeVersion);

                            RegistryKey alertKey = Registry.CurrentUser.OpenSubKey(alertKeyString, true) ??
                                                   Registry.CurrentUser.CreateSubKey(alertKeyString);

                            if (alertKey != null)
                            {
                                DaldeRex.Logger.Instance.Write("AdobeScriptFix adobeKey is not null for alertKey=" + alertKey, DaldeRex.LogLevel.INFO);
                                alertKey.SetValue("iWarnScriptPrintAll", 1);
                                alertKey.Close();
                            }

                            adobeKey.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DaldeRex.Logger.Instance.Write("adobe1.AdobeScriptFix exception=" + ex.Message, DaldeRex.LogLevel.ERROR);
            }

            DaldeRex.Logger.Instance.Write("adobe1.AdobeScriptFix end", DaldeRex.LogLevel.INFO);
        }

        /// <summary>
        /// Load only flags rejected input, so the close for that case happens here, after the form
        /// is shown, through the same once-only CloseAdobe.
        /// </summary>
        void Adobe1_Shown(object sender, EventArgs e)
        {
            if (_closeAdobe)
            {
                CloseAdobe(true);
            }
        }
        
        /// <summary>
        /// The Acrobat control is taken out of Controls before the base disposal on every call,
        /// whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            
            this.Controls.Remove(axAcroPDF1);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Static helpers that supply the current Windows user name and diagnostic environment details
    /// for the log.
    /// </summary>
    class Helper
    {
        public static string GetUserName()
        {
            DaldeRex.Logger.Instance.Write("Helper.GetUserName start", DaldeRex.LogLevel.INFO);
            string userName = "", fullName = "";
            try
            {
                var ident = System.Security.Principal.WindowsIdentity.GetCurrent();
                
                // this one have domain
                if (ident.Name.Contains("\\"))
                {
                    userName = ident.Name.Split('\\')[1];
                }
                else
                {
                    userName = ident.Name;
                }
            }
            catch (Exception ex)
            {
                DaldeRex.Logger.Instance.Write("Helper.GetUserName exception=" + ex.Message, DaldeRex.LogLevel.ERROR);
            }

            DaldeRex.Logger.Instance.Write("Helper.GetUserName userName=" + userName + " fullName=" + fullName + "  end", DaldeRex.LogLevel.INFO);
            return userName;
        }

        /// <summary>
        /// Collects version, process, machine and environment lines for diagnostics; after the
        /// "Enviroment variables=" header, each environment variable becomes its own KEY=VALUE
        /// line. Any exception yields an empty list.
        /// </summary>
        internal static List<string> GetSystemInfo()
        {
            DaldeRex.Logger.Instance.Write("Helper.GetSystemInfo start", DaldeRex.LogLevel.INFO);
            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                List<string> text = new List<string> 
                                           {
                                               string.Format("Program version={0}", versionInfo.ProductVersion), 
                                               string.Format("commandLine= {0}", Environment.CommandLine), 
                                               string.Format("currentDirectory={0}", Environment.CurrentDirectory), 
                                               string.Format("OSVersion={0}", Environment.OSVersion), 
                                               string.Format("ProcessorCount={0}", Environment.ProcessorCount), 
                                               string.Format("Amount of physical memory mapped to the process context={0}", Environment.WorkingSet), 
                                               string.Format("UserName={0}", Environment.UserName), 
                                               string.Format("SystemDirectory={0}", Environment.SystemDirectory),
                                               string.Format("MachineName={0}", Environment.MachineName),
                                               string.Format("TickCount={0}", Environment.TickCount),
                                               string.Format("UserDomainName={0}", Environment.UserDomainName),
                                               string.Format("Current process is running in user interactive mode={0}", Environment.UserInteractive),
                                               string.Format(".net version major={0} minor={1}", Environment.Version.Major, Environment.Version.Minor),
                                               "Enviroment variables="
                                           };
                foreach (System.Collections.DictionaryEntry pair in Environment.GetEnvironmentVariables())
                {
                    text.Add(string.Format("{0}={1}", pair.Key, pair.Value));
                }


                DaldeRex.Logger.Instance.Write("Helper.GetSystemInfo end", DaldeRex.LogLevel.INFO);
                return text;
            }
            catch (Exception ex)
            {
                DaldeRex.Logger.Instance.Write("Helper.GetSystemInfo exception=" + ex.Message, DaldeRex.LogLevel.ERROR);
            }
            return new List<string>();
        }

        /// <summary>
        /// Logs each GetSystemInfo line at the caller's chosen level, while its own start and end
        /// markers stay at INFO.
        /// </summary>
        internal static void WriteSystemInfo(DaldeRex.LogLevel selectedLogLevel)
        {
            DaldeRex.Logger.Instance.Write("Helper.WriteSystemInfo start", DaldeRex.LogLevel.INFO);
            foreach (var str in GetSystemInfo())
            {
                DaldeRex.Logger.Instance.Write(str, selectedLogLevel);
            }

            DaldeRex.Logger.Instance.Write("Helper.WriteSystemInfo end", DaldeRex.LogLevel.INFO);
        }
    }    
    
    /// <summary>
    /// Win32 print-spooler wrappers that Adobe1 uses to switch the default printer and to swap a
    /// printer's default DEVMODE and later restore it.
    /// </summary>
    internal static class PrinterUtil
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        [DllImport("winspool.Drv", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetPrinterW", CallingConvention = CallingConvention.StdCall, ExactSpelling = true)]
        private static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 dwBuf, out Int32 dwNeeded);

        [DllImport("winspool.drv", SetLastError=true, CharSet=CharSet.Unicode, EntryPoint="SetPrinterW")]
        static extern bool SetPrinter(IntPtr hPrinter, int Level, IntPtr pPrinter, int Command); 

        [DllImport("winspool.drv", CharSet=CharSet.Unicode, SetLastError=true, CallingConvention=CallingConvention.StdCall, EntryPoint="ClosePrinter", ExactSpelling=true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pointer);

        /// <summary>
        /// Managed layout of the spooler's PRINTER_INFO_2, with fields in native order; only
        /// pDevMode is read here, when SetPrinterSettingsRevert recovers the saved DEVMODE.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)] 
        public struct PRINTER_INFO_2 
        { 
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pServerName; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pPrinterName; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pShareName; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pPortName; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pDriverName; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pComment; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pLocation; 
            public IntPtr pDevMode; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pSepFile; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pPrintProcessor; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pDatatype; 
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pParameters; 
            public IntPtr pSecurityDescriptor; 
            public uint Attributes; 
            public uint Priority; 
            public uint DefaultPriority; 
            public uint StartTime; 
            public uint UntilTime; 
            public uint Status; 
            public uint cJobs; 
            public uint AveragePPM; 
        } 

        /// <summary>
        /// Level-9 info carries just a DEVMODE pointer, the per-user default that SetPrinter
        /// replaces here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)] 
        internal struct PRINTER_INFO_9 
        { 
            public IntPtr pDevMode; 
        }

        /// <summary>
        /// A new PrinterSettings starts out on the system default printer, so its name is the
        /// current default.
        /// </summary>
        public static string GetDefaultPrinterName()
        {
            return new PrinterSettings().PrinterName;
        }

        /// <summary>
        /// Replaces the printer's default DEVMODE with the one from newTemporaryDefaultSettings and
        /// returns the previous settings as an unmanaged PRINTER_INFO_2 buffer, which the caller
        /// owns and must pass to SetPrinterSettingsRevert. Returns IntPtr.Zero when the printer
        /// cannot be opened or its level-2 info cannot be read; exceptions are logged, and the
        /// printer handle is closed in every case.
        /// </summary>
        public static IntPtr SetPrinterSettings(PrinterSettings newTemporaryDefaultSettings)
        {
            if (DaldeRex.Logger.Instance.Settings.IsLoggingEnabled)
            {
                DaldeRex.Logger.Instance.Write("SetPrinterSettings want to set paperSize=" + newTemporaryDefaultSettings.DefaultPageSettings.PaperSize + " for printer=" + newTemporaryDefaultSettings.PrinterName, DaldeRex.LogLevel.INFO);
                PrinterSettings beforeSetting = new PrinterSettings();
                beforeSetting.PrinterName = newTemporaryDefaultSettings.PrinterName;
                DaldeRex.Logger.Instance.Write("SetPrinterSettings current paperSize=" + beforeSetting.DefaultPageSettings.PaperSize + " for printer=" + beforeSetting.PrinterName, DaldeRex.LogLevel.INFO);
            }

            IntPtr oldPrinterInfo2 = IntPtr.Zero;
            IntPtr printerHandle = IntPtr.Zero;

            try
            {
                OpenPrinter(newTemporaryDefaultSettings.PrinterName, out printerHandle, IntPtr.Zero);

                if (printerHandle != IntPtr.Zero)
                {
                    int bytesNeeded;

                    // This first call passes no buffer and only reports the size needed for level
                    // 2.
                    GetPrinter(printerHandle, 2, IntPtr.Zero, 0, out bytesNeeded);

                    if (bytesNeeded > 0)
                    {
                        IntPtr pPrinterInfo2 = Marshal.AllocHGlobal(bytesNeeded);

                        if (GetPrinter(printerHandle, 2, pPrinterInfo2, bytesNeeded, out bytesNeeded))
                        {
                            // The level-2 buffer is kept rather than freed because its pDevMode
                            // points into it, so it has to stay allocated until the revert.
                            oldPrinterInfo2 = pPrinterInfo2;

                            // GetHdevmode returns a movable global handle, and GlobalLock gives
                            // the DEVMODE address that goes into the level-9 struct.
                            IntPtr hDevModeNew = newTemporaryDefaultSettings.GetHdevmode();
                            IntPtr pDevModeNew = GlobalLock(hDevModeNew);

                            GetPrinter(printerHandle, 9, IntPtr.Zero, bytesNeeded, out bytesNeeded);
                            PRINTER_INFO_9 pinfo9 = new PRINTER_INFO_9();

                            pinfo9.pDevMode = pDevModeNew;

                            IntPtr pPrinterInfo9 = Marshal.AllocHGlobal(bytesNeeded);
                            // fDeleteOld is false because the freshly allocated block holds no
                            // earlier structure to release.
                            Marshal.StructureToPtr(pinfo9, pPrinterInfo9, false);

                            if (DaldeRex.Logger.Instance.Settings.IsLoggingEnabled)
                            {
                                PrinterSettings beforeSetting = new PrinterSettings();
                                beforeSetting.PrinterName = newTemporaryDefaultSettings.PrinterName;
                                DaldeRex.Logger.Instance.Write("SetPrinterSettings beforeSetPrinter current paperSize=" + beforeSetting.DefaultPageSettings.PaperSize + " for printer=" + beforeSetting.PrinterName, DaldeRex.LogLevel.INFO);
                            }
                            
                            // Level 9 with command 0 installs the new DEVMODE as the printer's
                            // per-user default.
                            SetPrinter(printerHandle, 9, pPrinterInfo9, 0);

                            if (DaldeRex.Logger.Instance.Settings.IsLoggingEnabled)
                            {
                                PrinterSettings afterSetting = new PrinterSettings();
                                afterSetting.PrinterName = newTemporaryDefaultSettings.PrinterName;
                                DaldeRex.Logger.Instance.Write("SetPrinterSettings afterSetPrinter current paperSize=" + afterSetting.DefaultPageSettings.PaperSize + " for printer=" + afterSetting.PrinterName, DaldeRex.LogLevel.INFO);
                            }

                            // The level-9 wrapper is freed, then the new DEVMODE, which SetPrinter
                            // has copied, is unlocked and freed.
                            Marshal.FreeHGlobal(pPrinterInfo9);
                            GlobalUnlock(hDevModeNew);
                            GlobalFree(hDevModeNew);
                        }
                        else
                        {
                            // On failure the level-2 buffer is released and IntPtr.Zero is
                            // returned.
                            Marshal.FreeHGlobal(pPrinterInfo2);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DaldeRex.Logger.Instance.Write("Error in SetPrinterSettings:" + exception.Message, DaldeRex.LogLevel.INFO);
            }
            finally
            {
                if (printerHandle != IntPtr.Zero)
                    ClosePrinter(printerHandle);
            }

            return oldPrinterInfo2;
        }

        /// <summary>
        /// Restores the DEVMODE saved by SetPrinterSettings by pointing a level-9 struct at the
        /// pDevMode inside the saved PRINTER_INFO_2 buffer, then frees that buffer. The buffer is
        /// freed only on the path where the level-9 size query reports bytes; errors are logged,
        /// and the printer handle is always closed.
        /// </summary>
        public static void SetPrinterSettingsRevert(IntPtr oldDefaultSettings, string printerName)
        {
            IntPtr printerHandle = IntPtr.Zero;
            try
            {
                OpenPrinter(printerName, out printerHandle, IntPtr.Zero);

                if (printerHandle != IntPtr.Zero)
                {
                    int bytesNeeded;

                    PRINTER_INFO_9 pinfo9 = new PRINTER_INFO_9();

                    // The saved struct is read out of the buffer, and its pDevMode still points
                    // into that buffer, so the free below waits until after SetPrinter.
                    PRINTER_INFO_2 pinfo2Old = (PRINTER_INFO_2)Marshal.PtrToStructure(oldDefaultSettings, typeof(PRINTER_INFO_2));
                    pinfo9.pDevMode = pinfo2Old.pDevMode;

                    GetPrinter(printerHandle, 9, IntPtr.Zero, 0, out bytesNeeded);

                    if (bytesNeeded > 0)
                    {
                        IntPtr pPrinterInfo9 = Marshal.AllocHGlobal(bytesNeeded);
                        Marshal.StructureToPtr(pinfo9, pPrinterInfo9, false);

                        if (DaldeRex.Logger.Instance.Settings.IsLoggingEnabled)
                        {
                            PrinterSettings beforeSetting = new PrinterSettings();
                            beforeSetting.PrinterName = printerName;
                            DaldeRex.Logger.Instance.Write("SetPrinterSettingsRevert beforeSetPrinter current paperSize=" + beforeSetting.DefaultPageSettings.PaperSize + " for printer=" + beforeSetting.PrinterName, DaldeRex.LogLevel.INFO);
                        }

                        SetPrinter(printerHandle, 9, pPrinterInfo9, 0);

                        if (DaldeRex.Logger.Instance.Settings.IsLoggingEnabled)
                        {
                            PrinterSettings afterSetting = new PrinterSettings();
                            DaldeRex.Logger.Instance.Write("SetPrinterSettingsRevert afterSetPrinter current paperSize=" + afterSetting.DefaultPageSettings.PaperSize + " for printer=" + afterSetting.PrinterName, DaldeRex.LogLevel.INFO);
                        }

                        Marshal.FreeHGlobal(pPrinterInfo9);
                        // This releases the caller's pointer, which must not be passed in again.
                        Marshal.FreeHGlobal(oldDefaultSettings);
                    }
                }
            }
            catch (Exception exception)
            {
                DaldeRex.Logger.Instance.Write("Error in SetPrinterSettingsRevert:" + exception.Message, DaldeRex.LogLevel.ERROR);
            }
            finally
            {
                if (printerHandle != IntPtr.Zero)
                    ClosePrinter(printerHandle);
            }
        }
    }
}
