using System;
using System.Net.NetworkInformation;
using System.Threading;

namespace DeviceManager.Interface
{
    public static class PingTester
    {
        private const int PING_TIMEOUT = 1000; // ms

        /// <summary>
        /// Pings the address on a worker thread and reports the result to MainWindow.PingResult.
        /// </summary>
        public static void PingTestThread(string strIP, MainWindow mainWindow)
        {
            Thread thread = new Thread(() =>
            {
                bool bAlive = false;
                try
                {
                    using (Ping ping = new Ping())
                    {
                        bAlive = ping.Send(strIP, PING_TIMEOUT).Status == IPStatus.Success;
                    }
                }
                catch (Exception)
                {   // PingException, or ArgumentException for an empty address: counts as failed.
                }
                mainWindow.PingResult(strIP, bAlive);
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
