// Stand-in for the PrinterMonitorTW spooler watcher: it reads the printers' CUPS queues (libcups'
// cupsGetJobs) on a worker thread and raises JobSet, JobWritten and JobDeleted for the jobs that
// match the monitored job info.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrinterMonitorTW
{
    /// <summary>
    /// The job to watch for: its document is the file's name and its owner the user.
    /// </summary>
    public class MonitoredJobInfo
    {
        public string FileName { get; set; }
        public string User { get; set; }
    }

    public enum PrintJobEventType
    {
        JobSet,
        JobWritten,
        JobDeleted
    }

    public class PrintJob
    {
        public int JobId { get; internal set; }
        public string Document { get; internal set; }
        /// <summary>
        /// The job's CUPS state: 3 pending, 4 held, 5 processing, 6 stopped.
        /// </summary>
        public int StatusCode { get; internal set; }
        public string MachineName { get; internal set; }
        /// <summary>
        /// CUPS holds a job while its data still arrives.
        /// </summary>
        public bool Spooling { get { return StatusCode == 4; } }
        internal int Size { get; set; }
    }

    public class PrintJobEventArgs : EventArgs
    {
        public PrintJob PrintJob { get; internal set; }
        public PrintJobEventType EventType { get; internal set; }
    }

    public delegate void PrintJobEventHandler( object sender, PrintJobEventArgs args );

    public class PrinterMonitorComponent
    {
        [StructLayout( LayoutKind.Sequential )]
        struct cups_job_t
        {
            public int id;
            public IntPtr dest;
            public IntPtr title;
            public IntPtr user;
            public IntPtr format;
            public int state;
            public int size;
            public int priority;
            public IntPtr completed_time;
            public IntPtr creation_time;
            public IntPtr processing_time;
        }

        [DllImport( "libcups.so.2" )]
        static extern int cupsGetJobs( out IntPtr jobs, string name, int myjobs, int whichjobs );

        [DllImport( "libcups.so.2" )]
        static extern void cupsFreeJobs( int count, IntPtr jobs );

        const int CUPS_WHICHJOBS_ACTIVE = 0;

        readonly Dictionary<string, MonitoredJobInfo> printers = new Dictionary<string, MonitoredJobInfo>();
        readonly Dictionary<string, Dictionary<int, PrintJob>> known = new Dictionary<string, Dictionary<int, PrintJob>>();
        Thread worker;
        volatile bool connected = true;

        public event PrintJobEventHandler JobSet;
        public event PrintJobEventHandler JobWritten;
        public event PrintJobEventHandler JobDeleted;

        /// <summary>
        /// Starts watching the printer's queue; the jobs already in it are known from now on.
        /// </summary>
        public void AddPrinter( string name, MonitoredJobInfo info )
        {
            lock ( printers )
            {
                printers[name] = info;
                known[name] = ReadJobs( name, info );
            }

            if ( worker == null )
            {
                worker = new Thread( Watch );
                worker.IsBackground = true;
                worker.Start();
            }
        }

        public void RemovePrinter( string name )
        {
            lock ( printers )
            {
                printers.Remove( name );
                known.Remove( name );
            }
        }

        /// <summary>
        /// Stops the worker after its current round; it may be called from an event handler.
        /// </summary>
        public void Disconnect()
        {
            connected = false;
        }

        public bool DoesPrinterContainsMonitoredJob( string name, MonitoredJobInfo info )
        {
            return ReadJobs( name, info ).Count > 0;
        }

        void Watch()
        {
            while ( connected )
            {
                Thread.Sleep( 50 );

                List<KeyValuePair<string, MonitoredJobInfo>> watched;
                lock ( printers ) watched = new List<KeyValuePair<string, MonitoredJobInfo>>( printers );

                foreach ( KeyValuePair<string, MonitoredJobInfo> printer in watched )
                {
                    Dictionary<int, PrintJob> jobs = ReadJobs( printer.Key, printer.Value );
                    Dictionary<int, PrintJob> before;
                    lock ( printers )
                    {
                        if ( !known.TryGetValue( printer.Key, out before ) ) continue;
                        known[printer.Key] = jobs;
                    }

                    foreach ( PrintJob job in jobs.Values )
                    {
                        PrintJob old;
                        bool seen = before.TryGetValue( job.JobId, out old );

                        if ( !seen || old.StatusCode != job.StatusCode ) Raise( JobSet, job, PrintJobEventType.JobSet );
                        if ( seen && job.Size > old.Size ) Raise( JobWritten, job, PrintJobEventType.JobWritten );
                    }

                    foreach ( PrintJob job in before.Values )
                    {
                        if ( !jobs.ContainsKey( job.JobId ) ) Raise( JobDeleted, job, PrintJobEventType.JobDeleted );
                    }
                }
            }
        }

        void Raise( PrintJobEventHandler handler, PrintJob job, PrintJobEventType type )
        {
            if ( handler != null && connected )
            {
                PrintJobEventArgs args = new PrintJobEventArgs();
                args.PrintJob = job;
                args.EventType = type;
                handler( this, args );
            }
        }

        /// <summary>
        /// The printer's active jobs whose title is the name of the info's file and whose user is
        /// the info's user.
        /// </summary>
        static Dictionary<int, PrintJob> ReadJobs( string name, MonitoredJobInfo info )
        {
            Dictionary<int, PrintJob> result = new Dictionary<int, PrintJob>();
            IntPtr jobs;
            int count = cupsGetJobs( out jobs, name, 0, CUPS_WHICHJOBS_ACTIVE );

            for ( int i = 0; i < count; i++ )
            {
                cups_job_t job = (cups_job_t)Marshal.PtrToStructure( jobs + i * Marshal.SizeOf( typeof( cups_job_t ) ), typeof( cups_job_t ) );

                string title = Marshal.PtrToStringAnsi( job.title );

                if ( title == Path.GetFileName( info.FileName ) && Marshal.PtrToStringAnsi( job.user ) == info.User )
                {
                    PrintJob printJob = new PrintJob();
                    printJob.JobId = job.id;
                    printJob.Document = title;
                    printJob.StatusCode = job.state;
                    // The queue is this machine's CUPS, which the job was sent to.
                    printJob.MachineName = Environment.MachineName;
                    printJob.Size = job.size;
                    result[job.id] = printJob;
                }
            }

            if ( count > 0 ) cupsFreeJobs( count, jobs );

            return result;
        }
    }
}
