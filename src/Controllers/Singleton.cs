/*
 * Holds one process-wide queue subscription. Start records the queue name and callback and
 * launches a background task that subscribes, then blocks until its cancellation token fires, when
 * it cancels the subscription and disposes its helper. Restart cancels that token and launches a
 * new task with a new helper, and QueueStatus reports on the most recent helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CALNELIA.Utility.Queue;

namespace CALNELIA.Web.Controllers
{
    public sealed class Singleton
    {
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private QueueHelper _queueHelper;

        public bool TaskRunning { get; private set; } = false;

        static Singleton()
        {
            Instance = new Singleton();
        }
        private Singleton() { }

        private Func<string, ulong, bool> _callback;

        private string _queueName;


        public void Start(string queueName, Func<string, ulong, bool> func)
        {
            _queueName = queueName;
            _callback = func;

            InitTask();
        }

        public static Singleton Instance { get; }

        private void InitTask()
        {
            // Blocks a second task; Restart clears the flag before calling this.
            if (TaskRunning) return;
            TaskRunning = true;

            var ct = _cts.Token;

            // the task keeps its own helper: after a restart the field holds the next task's
            var queueHelper = _queueHelper = new QueueHelper();

            Task.Factory.StartNew(() =>
            {
                // The task reads _queueName and _callback when it runs, so a Restart uses the
                // values from the latest Start.
                queueHelper.Subscription(new QueueImpl(_queueName), _callback, out var resultId);

                // WaitOne returns only after cancellation, so the loop below exits on its first
                // pass.
                ct.WaitHandle.WaitOne();
                while (true)
                    if (ct.IsCancellationRequested)
                    {
                        queueHelper.CancelSub(new QueueImpl(_queueName), resultId);
                        queueHelper.Dispose();
                        return;
                    }
            }, ct);
        }

        public void Restart()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            TaskRunning = false;
            InitTask();
        }

        public object QueueStatus
        {
            get
            {
                // Before the first start there is no helper, so an object with IsOpen false is
                // returned.
                return (_queueHelper == null) ? new { IsOpen = false } : (object)_queueHelper.Status();
            }

        }

    }
}
