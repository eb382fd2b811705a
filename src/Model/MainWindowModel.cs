/*
 * Keeps the device rows and NIC entries that the window binds, as two observable collections.
 * Search replies enter through AddDeviceList, which maps a DEVICE_INFO to a row and hands it to
 * AddDevice; editor rows go straight to AddDevice, EditDevice or RemoveDevice. Rows are found by
 * IP through FindByIP, which takes no lock itself, so each public caller holds lockList around it.
 * Ping, status, info and capability replies look up their row that way and then write to it after
 * the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DeviceManager.Interface;
using Newtonsoft.Json.Linq;

namespace DeviceManager.Model
{
    /// <summary>
    /// The device list and the NIC list that MainWindow binds. The list changes only on the UI
    /// thread; replies and pings arrive on worker threads, so every access takes the lock.
    /// </summary>
    public class MainWindowModel
    {
        /// <summary>
        /// Rows are unique by IPADDR: AddDevice refuses a second row with an IP already listed, and
        /// every IP lookup returns the first match.
        /// </summary>
        public ObservableCollection<LIST_DEVICEINFO> DeviceList { get; } = new ObservableCollection<LIST_DEVICEINFO>();
        public ObservableCollection<NicData> NicList { get; } = new ObservableCollection<NicData>();

        private readonly object lockList = new object();

        public void SetNicList(List<NicData> nicList)
        {
            // Replaces the whole NIC list with the given entries, in their order; an empty list
            // leaves the combo with no entries.
            NicList.Clear();
            foreach (NicData nicData in nicList)
            {
                NicList.Add(nicData);
            }
        }

        /// <summary>
        /// Adds a row for a search reply. An IP already listed is not added twice.
        /// </summary>
        public void AddDeviceList(DEVICE_INFO deviceInfo)
        {
            LIST_DEVICEINFO device = new LIST_DEVICEINFO();
            device.mDeviceData = deviceInfo;
            device.IPADDR = deviceInfo.ip;
            device.MACADDR = deviceInfo.mac;
            device.Model = deviceInfo.model;
            device.SWVer = deviceInfo.swver;
            device.HTTPPort = deviceInfo.http_port;
            device.nHttpType = deviceInfo.http_type;
            // An http_type of 0 gives the HTTP label; any other value, such as 1, gives HTTPS.
            device.HTTPTYPE = deviceInfo.http_type == 0 ? Define.HTTP_TYPE_HTTP : Define.HTTP_TYPE_HTTPS;
            device.RtspPort = deviceInfo.rtsp_port;

            // The third vend byte holds the device type; a value matching none of the three cases
            // leaves DEVICETYPE at whatever the new row starts with.
            switch (device.mDeviceData.vend[2])
            {
                case (int)DEVICE_TYPE.CAMERA: device.DEVICETYPE = Define.DEVICE_TYPE_CAMERA; break;
                case (int)DEVICE_TYPE.DVR: device.DEVICETYPE = Define.DEVICE_TYPE_DVR; break;
                case (int)DEVICE_TYPE.ADBOX: device.DEVICETYPE = Define.DEVICE_TYPE_AIBOX; break;
            }

            // The bool result is dropped, so a reply from an IP already listed is ignored and the
            // existing row keeps its data.
            AddDevice(device);
        }

        /// <summary>
        /// False when a row with the same IP is already listed.
        /// </summary>
        public bool AddDevice(LIST_DEVICEINFO deviceInfo)
        {
            lock (lockList)
            {
                // The check and the add sit under one lock, so two replies for the same IP on
                // different threads cannot both pass the check.
                if (FindByIP(deviceInfo.IPADDR) != null)
                {
                    return false;
                }
                DeviceList.Add(deviceInfo);
                return true;
            }
        }

        public void RemoveDevice(LIST_DEVICEINFO deviceInfo)
        {
            lock (lockList)
            {
                LIST_DEVICEINFO device = FindByIP(deviceInfo.IPADDR);
                if (device != null)
                {
                    DeviceList.Remove(device);
                }
            }
        }

        /// <summary>
        /// Updates the row of the given device's IP with what the device editor sets.
        /// </summary>
        public void EditDevice(LIST_DEVICEINFO deviceInfo)
        {
            lock (lockList)
            {
                LIST_DEVICEINFO device = FindByIP(deviceInfo.IPADDR);
                // An IP that is not listed is ignored; the editor checks for this first and shows
                // a message.
                if (device == null) return;

                // Only the port, HTTP type, device type and account fields are copied; IP, MAC,
                // model, version and RTSP port keep their search-reply values. The row object
                // stays the same, so anything holding it sees the change.
                device.HTTPPort = deviceInfo.HTTPPort;
                device.nHttpType = deviceInfo.nHttpType;
                device.HTTPTYPE = deviceInfo.HTTPTYPE;
                device.mDeviceData.vend[2] = deviceInfo.mDeviceData.vend[2];
                device.DEVICETYPE = deviceInfo.DEVICETYPE;
                device.ID = deviceInfo.ID;
                device.strPasswd = deviceInfo.strPasswd;
                device.PASSWORD = deviceInfo.PASSWORD;
            }
        }

        public void DeleteDeviceItem(string strMacAddr)
        {
            lock (lockList)
            {
                foreach (LIST_DEVICEINFO device in DeviceList)
                {
                    // Matching is by MAC, not IP, and only the first matching row is removed.
                    if (device.MACADDR != null && device.MACADDR.Equals(strMacAddr))
                    {
                        DeviceList.Remove(device);
                        // Returning right after Remove keeps the foreach from moving on over a
                        // changed collection, which would throw.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The row of that IP, or null.
        /// </summary>
        public LIST_DEVICEINFO GetDeviceInfo(string strIP)
        {
            lock (lockList)
            {
                // The row is returned by reference; callers such as PingResult and SetStatus write
                // to it after the lock is released.
                return FindByIP(strIP);
            }
        }

        public DEVICE_INFO GetDeviceNetworkInfo(string strIP)
        {
            LIST_DEVICEINFO device = GetDeviceInfo(strIP);
            if (device == null)
            {
                // A missing IP gives a newly constructed DEVICE_INFO instead of null.
                return new DEVICE_INFO();
            }
            return device.mDeviceData;
        }

        public List<LIST_DEVICEINFO> GetCheckedDevice()
        {
            // The checked rows are copied under the lock, so callers can loop over the copy while
            // the list changes; the rows themselves are shared.
            List<LIST_DEVICEINFO> list = new List<LIST_DEVICEINFO>();
            lock (lockList)
            {
                foreach (LIST_DEVICEINFO device in DeviceList)
                {
                    if (device.Selected)
                    {
                        list.Add(device);
                    }
                }
            }
            return list;
        }

        public void DeviceAllCheck(bool bCheck)
        {
            lock (lockList)
            {
                foreach (LIST_DEVICEINFO device in DeviceList)
                {
                    device.Selected = bCheck;
                }
            }
        }

        public void ClearList()
        {
            lock (lockList)
            {
                DeviceList.Clear();
            }
        }

        public void SetIPlistClear()
        {
            ClearList();
        }

        public void PingResult(string strIP, bool bAlive)
        {
            LIST_DEVICEINFO device = GetDeviceInfo(strIP);
            if (device != null)
            {
                // true shows "OK" and false shows "Fail"; a result for an IP no longer listed is
                // dropped.
                device.PING = bAlive ? "OK" : "Fail";
            }
        }

        public void SetStatus(string strIP, string strStatus)
        {
            LIST_DEVICEINFO device = GetDeviceInfo(strIP);
            if (device != null)
            {
                device.STATUS = strStatus;
            }
        }

        /// <summary>
        /// Merges a key=value reply, one pair per line, into that device's mDeviceInfo.
        /// </summary>
        public void PushDeviceInfo(HTTP_GET_CGI getType, string strIP, string strResult)
        {
            LIST_DEVICEINFO device = GetDeviceInfo(strIP);
            if (device == null) return;

            // Locks the device's own info store, not lockList, so two merges into the same row's
            // store do not interleave.
            lock (device.mDeviceInfo)
            {
                // Both CR and LF split lines and empty entries are dropped, so CRLF line endings
                // give no blank lines.
                foreach (string line in strResult.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int nPos = line.IndexOf('=');
                    // A line with no '=' (-1) or with '=' first (0, an empty key) is skipped. For
                    // " fw = 1.2=b " the key is "fw" and the value "1.2=b", since only the first
                    // '=' splits.
                    if (nPos <= 0) continue;

                    device.mDeviceInfo[line.Substring(0, nPos).Trim()] = line.Substring(nPos + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Stores the JSON capability reply on the device and returns it; null when the IP is not
        /// listed.
        /// </summary>
        public LIST_DEVICEINFO PushDeviceCapability(string strIP, string strResult)
        {
            LIST_DEVICEINFO device = GetDeviceInfo(strIP);
            if (device == null) return null;

            // JObject.Parse throws on text that is not a JSON object; the exception reaches the
            // caller and the earlier capability stays.
            device.json_DeviceFromWebCapability = JObject.Parse(strResult);
            return device;
        }

        private LIST_DEVICEINFO FindByIP(string strIP)
        {
            foreach (LIST_DEVICEINFO device in DeviceList)
            {
                // Rows with a null IP never match, and string Equals is ordinal, so a null strIP
                // finds nothing.
                if (device.IPADDR != null && device.IPADDR.Equals(strIP))
                {
                    return device;
                }
            }
            return null;
        }
    }
}
