// Stands in for the client framework library Base: progress of a repeated attempt (waits between retries within a time limit).
using System;
using System.Threading;
using System.Windows.Forms;

namespace Base.Progresses
{
    public interface IProgress : IDisposable
    {
        bool NextStep(string message, int delaySeconds);
    }

    /// <summary>
    /// Counts the time of repeated attempts: NextStep waits the delay (keeping the window alive)
    /// and answers whether another attempt still fits into the limit.
    /// </summary>
    public class Progress : IProgress
    {
        private readonly DateTime _End;
        private readonly string _Text;

        public Progress(int timeoutSeconds, string text)
        {
            _End = DateTime.Now.AddSeconds(timeoutSeconds);
            _Text = text;
        }

        public bool NextStep(string message, int delaySeconds)
        {
            if (DateTime.Now.AddSeconds(delaySeconds) > _End) return false;
            Auditlog.AddToAuditlog(_Text + ": " + message);
            DateTime until = DateTime.Now.AddSeconds(delaySeconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
        }
    }
}
