/*
 * Finds devices on the LAN with one UDP broadcast and collects their JSON replies for a fixed
 * time. GetNicList supplies the interface choices and SetNicSelectedIP stores one. ConDeviceSearch
 * copies that choice and starts a background thread, which binds to the chosen address, sends the
 * request and then receives until the deadline. Each reply that parses as DEVICE_INFO is posted to
 * MainWindow.AddDeviceInfoCallBack on the UI dispatcher. A socket error while binding or sending
 * is logged through MainWindow.LogView.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using DeviceManager.Model;
using Newtonsoft.Json;

namespace DeviceManager.Interface
{
    /// <summary>
    /// LAN search: one UDP broadcast request on SEARCH_PORT; every device answers with its
    /// DEVICE_INFO as JSON.
    /// </summary>
    public class Connector
    {
        public const int SEARCH_PORT = 19019;
        public const string SEARCH_REQUEST = "DEVICE_SEARCH";
        private const string NIC_ANY = "Any IPv4";
        /// <summary>
        /// The whole receive window: replies that arrive after it are not read.
        /// </summary>
        private const int SEARCH_TIME = 3000; // ms

        private MainWindow mainWindow;
        /// <summary>
        /// "0" searches from any address.
        /// </summary>
        private string strNicSelectedIP = "0";

        public Connector(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
        }

        /// <summary>
        /// "Any IPv4" first, then the IPv4 address of each running interface.
        /// </summary>
        public List<NicData> GetNicList()
        {
            List<NicData> list = new List<NicData>();
            list.Add(new NicData { strIP = NIC_ANY, strName = NIC_ANY });

            // The list is rebuilt on each call, so it reflects interfaces that came up or went
            // down since the last call.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are down, disconnected or in any other non-Up state are left
                // out.
                if (nic.OperationalStatus != OperationalStatus.Up) continue;

                foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses are listed, because the search broadcast is IPv4 only.
                    // An interface with two IPv4 addresses gives two entries.
                    if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        list.Add(new NicData { strIP = addr.Address.ToString(), strName = string.Format("{0} ({1})", addr.Address, nic.Name) });
                    }
                }
            }
            return list;
        }

        public void SetNicSelectedIP(string strIP)
        {
            strNicSelectedIP = strIP;
        }

        public void ConDeviceSearch()
        {
            // The selection is copied before the thread starts, so a later SetNicSelectedIP does
            // not change a search that is already running.
            string strLocalIP = strNicSelectedIP;
            Thread thread = new Thread(() => DeviceSearchThread(strLocalIP));
            // A background thread does not keep the process alive when the window closes during a
            // search.
            thread.IsBackground = true;
            thread.Start();
        }

        private void DeviceSearchThread(string strLocalIP)
        {
            IPAddress localAddr = IPAddress.Any;
            IPAddress broadcastAddr = IPAddress.Broadcast;
            // With "0" the socket binds to every address and sends to 255.255.255.255. With a real
            // address it binds there and sends to that subnet's broadcast address, so the request
            // leaves through that interface.
            if (!strLocalIP.Equals("0"))
            {
                localAddr = IPAddress.Parse(strLocalIP);
                broadcastAddr = GetBroadcastAddress(localAddr);
            }

            try
            {
                // Port 0 lets the system choose a free local port. Devices reply to that port, and
                // this same socket receives the replies.
                using (UdpClient udp = new UdpClient(new IPEndPoint(localAddr, 0)))
                {
                    // Sending to a broadcast address needs this option. Without it, Send throws a
                    // SocketException.
                    udp.EnableBroadcast = true;
                    byte[] request = Encoding.UTF8.GetBytes(SEARCH_REQUEST);
                    udp.Send(request, request.Length, new IPEndPoint(broadcastAddr, SEARCH_PORT));

                    DateTime endTime = DateTime.Now.AddMilliseconds(SEARCH_TIME);
                    while (DateTime.Now < endTime)
                    {
                        // The timeout is reset to the time still left, so the loop ends near the
                        // deadline. For example, 2400 ms left gives 2400, and 0.4 ms left casts to
                        // 0, which Math.Max raises to 1, because 0 would mean wait forever.
                        udp.Client.ReceiveTimeout = Math.Max(1, (int)(endTime - DateTime.Now).TotalMilliseconds);
                        IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                        byte[] reply;
                        try
                        {
                            reply = udp.Receive(ref remote);
                        }
                        catch (SocketException)
                        {
                            // A receive timeout raises SocketException, and it ends the search
                            // normally. Any other receive error also ends it.
                            break;
                        }

                        DEVICE_INFO deviceInfo;
                        try
                        {
                            deviceInfo = JsonConvert.DeserializeObject<DEVICE_INFO>(Encoding.UTF8.GetString(reply));
                        }
                        catch (JsonException)
                        {
                            // A reply that is not valid JSON for DEVICE_INFO is skipped, and the
                            // loop waits for the next reply.
                            continue;
                        }
                        // BeginInvoke hands the row to the UI thread without waiting. A device
                        // that answers twice is posted twice.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => mainWindow.AddDeviceInfoCallBack(deviceInfo)));
                    }
                }
            }
            catch (SocketException e)
            {
                mainWindow.LogView(LOGLEVEL.ERROR, "SEARCH", strLocalIP, e.Message);
            }
        }

        /// <summary>
        /// The broadcast address of the interface that holds this address; 127.255.255.255 for
        /// loopback.
        /// </summary>
        private static IPAddress GetBroadcastAddress(IPAddress localAddr)
        {
            if (IPAddress.IsLoopback(localAddr))
            {
                return IPAddress.Parse("127.255.255.255");
            }

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
                {
                    if (addr.Address.Equals(localAddr) && addr.IPv4Mask != null)
                    {
                        byte[] ip = localAddr.GetAddressBytes();
                        byte[] mask = addr.IPv4Mask.GetAddressBytes();
                        for (int i = 0; i < ip.Length; i++)
                        {
                            ip[i] = (byte)(ip[i] | ~mask[i]);
                        }
                        return new IPAddress(ip);
                    }
                }
            }
            // An address found on no interface, or one with no IPv4 mask, falls back to the
            // limited broadcast address.
            return IPAddress.Broadcast;
        }
    }
}
