/*
 * One device row for the WPF grid. Each bound property stores its value through SetField, which
 * raises PropertyChanged only when the value actually changes, so the grid redraws only changed
 * cells. The plain public fields hold what the program gets from the device and uses to talk to
 * it: the raw search struct, merged key=value replies, ports, session and password, and one JSON
 * snapshot per web API section. Changing a field raises no notification, so the grid shows such
 * data only after a property is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DeviceManager.Interface;
using Newtonsoft.Json.Linq;

namespace DeviceManager.Model
{
    /// <summary>
    /// One row of the device list. The properties are the grid's columns; the fields hold what the
    /// program learns from and sends to the device.
    /// </summary>
    public class LIST_DEVICEINFO : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _Selected;
        private string _DEVICETYPE;
        private string _IPADDR;
        /// <summary>
        /// Unlike the other string columns, which start null, the MAC column starts as an empty
        /// string.
        /// </summary>
        private string _MACADDR = "";
        private string _Model;
        private string _SWVer;
        private string _HTTPTYPE;
        private int _HTTPPort;
        private string _ID;
        private string _PASSWORD;
        private string _PING;
        private string _STATUS;
        private string _GateWay;
        private string _SubnetMask;
        private string _DNS1;
        private string _DNS2;
        private int _RtspPort;

        public bool Selected { get { return _Selected; } set { SetField(ref _Selected, value); } }
        public string DEVICETYPE { get { return _DEVICETYPE; } set { SetField(ref _DEVICETYPE, value); } }
        public string IPADDR { get { return _IPADDR; } set { SetField(ref _IPADDR, value); } }
        public string MACADDR { get { return _MACADDR; } set { SetField(ref _MACADDR, value); } }
        public string Model { get { return _Model; } set { SetField(ref _Model, value); } }
        public string SWVer { get { return _SWVer; } set { SetField(ref _SWVer, value); } }
        public string HTTPTYPE { get { return _HTTPTYPE; } set { SetField(ref _HTTPTYPE, value); } }
        public int HTTPPort { get { return _HTTPPort; } set { SetField(ref _HTTPPort, value); } }
        public string ID { get { return _ID; } set { SetField(ref _ID, value); } }
        public string PASSWORD { get { return _PASSWORD; } set { SetField(ref _PASSWORD, value); } }
        public string PING { get { return _PING; } set { SetField(ref _PING, value); } }
        public string STATUS { get { return _STATUS; } set { SetField(ref _STATUS, value); } }
        public string GateWay { get { return _GateWay; } set { SetField(ref _GateWay, value); } }
        public string SubnetMask { get { return _SubnetMask; } set { SetField(ref _SubnetMask, value); } }
        public string DNS1 { get { return _DNS1; } set { SetField(ref _DNS1, value); } }
        public string DNS2 { get { return _DNS2; } set { SetField(ref _DNS2, value); } }
        /// <summary>
        /// 0 until known. The AI box preview asks the box for its port while this is 0.
        /// </summary>
        public int RtspPort { get { return _RtspPort; } set { SetField(ref _RtspPort, value); } }

        /// <summary>
        /// Merged key=value replies of the device (MainWindowModel.PushDeviceInfo).
        /// </summary>
        public Dictionary<string, string> mDeviceInfo = new Dictionary<string, string>();
        /// <summary>
        /// vend is created with three bytes, so vend[2] can be read before any search reply. A row
        /// not filled from a search therefore reads as type 0, CAMERA.
        /// </summary>
        public DEVICE_INFO mDeviceData = new DEVICE_INFO { vend = new byte[3] };

        /// <summary>
        /// Define.GetHttpType turns 0 into "http" and any other value into "https".
        /// </summary>
        public int nHttpType = 0;
        public int nHttpPort = 0;
        public int nHttpsPort = 0;

        /// <summary>
        /// This is the value passed to HttpDeviceInfo as strSessionID. While it is "", no
        /// ISESSIONID cookie is sent.
        /// </summary>
        public string strLoginISESSIONID = "";
        /// <summary>
        /// The real password; PASSWORD only shows a mask.
        /// </summary>
        public string strPasswd = "";
        public string strTryChangePassword = "";

        /// <summary>
        /// Each of these stays null until the reply for its API section has been parsed into it.
        /// </summary>
        public JObject json_DeviceFromWebCapability;
        public JObject json_DeviceFromWebSetupData;
        public JObject json_DeviceFromWebAudioData;
        public JObject json_DeviceFromWebTimeSync;
        public JObject json_DeviceFromWebNetwork;
        public JObject json_DeviceFromWebMotionSensor;
        public JObject json_DeviceFromWeb_UPNP;
        public JObject json_DeviceFromWeb_DDNS;
        public JObject json_DeviceFromWeb_HTTPS;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property. For example, setting IPADDR
        /// to the string it already holds compares equal, so nothing is stored and no event is
        /// raised.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // The null-conditional call skips raising the event when nothing has subscribed, such
            // as before the row is bound to the grid.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
