// Stands in for the client framework library Base: trace scopes written to a log file.
using System;
using System.IO;

namespace Base.Trace
{
    /// <summary>
    /// One traced block: writes its start, its notes and its end with the elapsed time to trace.log
    /// while tracing is enabled (Others.TraceEnabled).
    /// </summary>
    public class TraceScope : IDisposable
    {
        private static readonly object _Lock = new object();
        private readonly string _Name;
        private readonly DateTime _Start = DateTime.Now;
        private string _EndInfo;

        public static string FileName
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trace.log"); }
        }

        public TraceScope(string name, object owner, string info)
        {
            _Name = owner == null ? name : (owner is string ? (string)owner : owner.GetType().Name) + "." + name;
            _Write("BEGIN " + _Name + (string.IsNullOrEmpty(info) ? "" : " " + info));
        }

        public void WriteInfo(string text, params object[] args)
        {
            _Write("INFO  " + _Name + " " + (args.Length == 0 ? text : string.Format(text, args)));
        }

        public void SetEndInfo(string text, params object[] args)
        {
            _EndInfo = args.Length == 0 ? text : string.Format(text, args);
        }

        public void Dispose()
        {
            _Write("END   " + _Name + " " + (DateTime.Now - _Start).TotalMilliseconds + " ms" + (_EndInfo == null ? "" : " " + _EndInfo));
        }

        private static void _Write(string line)
        {
            if (!Others.TraceEnabled) return;
            try
            {
                lock (_Lock)
                    File.AppendAllText(FileName, DateTime.Now.ToString("HH:mm:ss.fff ") + line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
