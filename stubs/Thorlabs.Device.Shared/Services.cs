// Stand-in for the host's polling and reconnect services (Thorlabs.Device.Shared), which no
// registry serves.
using System;
using System.Threading;
using System.Threading.Tasks;
using Thorlabs.Device.Shared.Helper;

namespace Thorlabs.Device.Shared.PoolingService
{
    public class PollingExecuteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raises PollingExecuteEvent once each interval on its own thread; a tick that runs long
    /// delays the next one rather than overlapping it.
    /// </summary>
    public class PollingService : IDisposable
    {
        private readonly TimeSpan interval;
        private ManualResetEvent stopped;

        public event EventHandler<PollingExecuteEventArgs> PollingExecuteEvent;

        public PollingService(TimeSpan interval)
        {
            this.interval = interval;
        }

        public void Start()
        {
            var stop = stopped = new ManualResetEvent(false);
            new Thread(() =>
            {
                while (!stop.WaitOne(interval))
                {
                    PollingExecuteEvent?.Invoke(this, new PollingExecuteEventArgs());
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stopped?.Set();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

namespace Thorlabs.Device.Shared.Service
{
    public class PreviewReconnectionEventParam
    {
    }

    public class ReconnectionedEventParam
    {
        public bool IsSuccessful { get; set; }
    }

    public static class DeviceReconnectService
    {
        private const int Attempts = 3;
        private static readonly TimeSpan Pause = TimeSpan.FromSeconds(1);

        public static event Action<PreviewReconnectionEventParam> PreviewReconnect;

        public static event Action<ReconnectionedEventParam> Reconnected;

        /// <summary>
        /// Raises PreviewReconnect, tries reconnect up to three times a second apart until it
        /// returns true, then raises Reconnected and calls completed with the outcome.
        /// </summary>
        public static Task Reconnect(Func<bool> reconnect, Action<bool> completed)
        {
            return Task.Run(() =>
            {
                PreviewReconnect?.Invoke(new PreviewReconnectionEventParam());
                bool isSuccessful = false;
                for (int attempt = 0; attempt < Attempts && !isSuccessful; attempt++)
                {
                    if (attempt > 0)
                    {
                        Thread.Sleep(Pause);
                    }
                    try
                    {
                        isSuccessful = reconnect();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex.Message);
                    }
                }
                Reconnected?.Invoke(new ReconnectionedEventParam { IsSuccessful = isSuccessful });
                completed?.Invoke(isSuccessful);
            });
        }
    }
}
