// Stand-in for the devices: no real camera, recorder or AI box can be reached here, so this
// program plays all three on loopback addresses, each with its own HTTP listener and its state in
// memory, and answers the program's LAN search for them.
// Start: dotnet run --project stubs/DeviceStub -- [--camera 127.0.0.2] [--recorder 127.0.0.3]
//        [--aibox 127.0.0.4] [--port 8080] [--search-port 19019] [--user ADMIN] [--password 1234]
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceStub
{
    public static class DeviceStubHost
    {
        public const string SEARCH_REQUEST = "DEVICE_SEARCH";
        /// <summary>
        /// The search arrives as a broadcast on loopback.
        /// </summary>
        private const string SEARCH_BIND = "127.255.255.255";

        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>
            {
                ["camera"] = "127.0.0.2", ["recorder"] = "127.0.0.3", ["aibox"] = "127.0.0.4",
                ["port"] = "8080", ["search-port"] = "19019", ["user"] = "ADMIN", ["password"] = "1234"
            };
            for (int i = 0; i < args.Length; i += 2)
            {
                string strKey = args[i].TrimStart('-');
                if (!options.ContainsKey(strKey) || i + 1 >= args.Length)
                {
                    Console.Error.WriteLine("usage: DeviceStub " + string.Join(" ", options.Select(o => string.Format("[--{0} {1}]", o.Key, o.Value))));
                    return 1;
                }
                options[strKey] = args[i + 1];
            }

            using (ManualResetEventSlim stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            using (Start(options["camera"], options["recorder"], options["aibox"], int.Parse(options["port"]), int.Parse(options["search-port"]), options["user"], options["password"]))
            {
                Console.WriteLine("camera {0}, recorder {1}, AI box {2}, HTTP port {3}, search port {4}, account {5}; Ctrl+C stops.",
                    options["camera"], options["recorder"], options["aibox"], options["port"], options["search-port"], options["user"]);
                stop.Wait();
            }
            return 0;
        }

        /// <summary>
        /// Starts the three devices on the given addresses and HTTP port, and the search answer on
        /// nSearchPort (0: none). Disposing stops them.
        /// </summary>
        public static IDisposable Start(string strCamera, string strRecorder, string strAiBox, int nPort, int nSearchPort, string strUser, string strPasswd)
        {
            Device[] devices =
            {
                new Device(DeviceKind.Camera, strCamera, nPort, strUser, strPasswd),
                new Device(DeviceKind.Recorder, strRecorder, nPort, strUser, strPasswd),
                new Device(DeviceKind.AiBox, strAiBox, nPort, strUser, strPasswd)
            };
            Running running = new Running { m_devices = devices };
            try
            {
                foreach (Device device in devices)
                {
                    device.Start();
                }
                if (nSearchPort > 0)
                {
                    running.m_search = new UdpClient(new IPEndPoint(IPAddress.Parse(SEARCH_BIND), nSearchPort));
                    new Thread(() => AnswerSearch(running.m_search, devices)) { IsBackground = true }.Start();
                }
            }
            catch
            {
                running.Dispose();
                throw;
            }
            return running;
        }

        /// <summary>
        /// Each device answers a search request from its own address with its DEVICE_INFO JSON.
        /// </summary>
        private static void AnswerSearch(UdpClient udp, Device[] devices)
        {
            try
            {
                while (true)
                {
                    IPEndPoint remote = null;
                    byte[] byRequest = udp.Receive(ref remote);
                    if (Encoding.UTF8.GetString(byRequest) != SEARCH_REQUEST) continue;

                    foreach (Device device in devices)
                    {
                        using (UdpClient reply = new UdpClient(new IPEndPoint(IPAddress.Parse(device.Ip), 0)))
                        {
                            byte[] byReply = device.SearchReply();
                            reply.Send(byReply, byReply.Length, remote);
                        }
                    }
                    Console.WriteLine("search from {0}: {1} replies", remote, devices.Length);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // Closed by Dispose.
            }
        }

        private sealed class Running : IDisposable
        {
            public Device[] m_devices;
            public UdpClient m_search;

            public void Dispose()
            {
                m_search?.Dispose();
                foreach (Device device in m_devices)
                {
                    device.Stop();
                }
            }
        }
    }
}
