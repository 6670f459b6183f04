// Stand-in for the host's device data service base (Thorlabs.Device.Shared), which no registry
// serves.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Thorlabs.Device.Shared.DeviceDataService
{
    /// <summary>
    /// Base of a device's data service. While the queue thread runs, every device call made
    /// through Invoke runs on it, one at a time, whichever thread asks.
    /// </summary>
    public abstract class DataService
    {
        protected int deviceHandle = -1;

        private BlockingCollection<Action> queue;
        private Thread queueThread;

        public string SerialNO { get; set; }

        public bool IsConnected => deviceHandle >= 0;

        public abstract int TryOpenDevice(string serialNo);

        public abstract int TryCloseDevice();

        public abstract int TryListDevice(ref string result);

        public void StartQueueThread()
        {
            StopQueueThread();
            var calls = queue = new BlockingCollection<Action>();
            queueThread = new Thread(() =>
            {
                foreach (var call in calls.GetConsumingEnumerable())
                {
                    call();
                }
            }) { IsBackground = true };
            queueThread.Start();
        }

        /// <summary>
        /// Lets the queued calls finish, then ends the thread.
        /// </summary>
        public void StopQueueThread()
        {
            if (queue == null)
            {
                return;
            }
            queue.CompleteAdding();
            if (Thread.CurrentThread != queueThread)
            {
                queueThread.Join();
            }
            queue = null;
            queueThread = null;
        }

        /// <summary>
        /// Runs the call on the queue thread and hands back its result or its exception. With no
        /// queue thread running, the call runs on the caller's thread.
        /// </summary>
        public int Invoke(Func<int> call)
        {
            var calls = queue;
            if (calls == null)
            {
                return call();
            }
            var result = new TaskCompletionSource<int>();
            calls.Add(() =>
            {
                try
                {
                    result.SetResult(call());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }
    }
}
