/*
 * Lets the user read and edit the device's UPnP, DDNS and HTTPS settings as JSON text, one box per
 * section. Get sends the step-1 login, and SetControl fills the box that matches each step-2 read
 * type it is given. Set checks all three boxes, keeps their edits and sends the FORSET login.
 * DeviceSetup then merges one section's kept edits over its freshly read copy and sends the step-3
 * set, so Btn_Set must have filled the edit fields first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;
using Newtonsoft.Json.Linq;

namespace DeviceManager.View
{
    public partial class NetworkSettingView : UserControl
    {
        private MainWindow mainWindow;

        /// <summary>
        /// Null until a non-null device is chosen; Btn_Get passes it unchecked, and
        /// SettingRequest.Login then shows the "No item selected." box.
        /// </summary>
        private LIST_DEVICEINFO m_selectedDeviceinfo = null;
        // The edits of the last Set, applied by DeviceSetup over the freshly read sections.
        private JObject m_jsonUpnpEdit = null;
        private JObject m_jsonDdnsEdit = null;
        private JObject m_jsonHttpsEdit = null;

        /// <summary>
        /// A null argument is ignored and keeps the earlier selection and the box contents.
        /// </summary>
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }
            // Another device's data must not be set on this one.
            if (selectedDeviceinfo != m_selectedDeviceinfo)
            {
                Tb_Upnp.Text = "";
                Tb_Ddns.Text = "";
                Tb_Https.Text = "";
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
        }
        /// <summary>
        /// IsDone is not used; the line goes to the top of the status list through the dispatcher,
        /// so a worker thread may call this.
        /// </summary>
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
            SettingRequest.AddStatus(lb_Status, strIP, strMessage);
        }

        /// <summary>
        /// Read types other than these three are ignored; Show turns the stored JObject into text
        /// and sets the box on the UI thread.
        /// </summary>
        public void SetControl(HTTP_GET_CGI getType, LIST_DEVICEINFO deviceinfo)
        {
            switch (getType)
            {
                case HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET: SettingRequest.Show(Tb_Upnp, deviceinfo.json_DeviceFromWeb_UPNP); break;
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET: SettingRequest.Show(Tb_Ddns, deviceinfo.json_DeviceFromWeb_DDNS); break;
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET: SettingRequest.Show(Tb_Https, deviceinfo.json_DeviceFromWeb_HTTPS); break;
            }
        }

        /// <summary>
        /// Each FORSET read is answered with its step-3 set. It is built from a deep copy of the
        /// fresh section with the edits merged in and arrays replaced, so fields missing from the
        /// box keep the device's values.
        /// </summary>
        public void DeviceSetup(HTTP_GET_CGI getType, LIST_DEVICEINFO deviceinfo)
        {
            switch (getType)
            {
                case HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET:
                    SettingRequest.Set(mainWindow, HTTP_GET_CGI.SET_NETWORK_UPNP_STEP3_SET, deviceinfo, deviceinfo.json_DeviceFromWeb_UPNP, m_jsonUpnpEdit);
                    break;
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET:
                    SettingRequest.Set(mainWindow, HTTP_GET_CGI.SET_NETWORK_DDNS_STEP3_SET, deviceinfo, deviceinfo.json_DeviceFromWeb_DDNS, m_jsonDdnsEdit);
                    break;
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET:
                    SettingRequest.Set(mainWindow, HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP3_SET, deviceinfo, deviceinfo.json_DeviceFromWeb_HTTPS, m_jsonHttpsEdit);
                    break;
            }
        }

        public NetworkSettingView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void Btn_Get(object sender, RoutedEventArgs e)
        {
            SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN, m_selectedDeviceinfo);
        }

        /// <summary>
        /// One login reads all three sections again; each is set with its own box's edits.
        /// </summary>
        private void Btn_Set(object sender, RoutedEventArgs e)
        {
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }
            // Each box is parsed only if the one before it parsed, so at most one parser message
            // is shown: a bad UPnP box leaves all three null and Set stops.
            JObject jsonUpnp = SettingRequest.ParseEdit(Tb_Upnp);
            JObject jsonDdns = jsonUpnp == null ? null : SettingRequest.ParseEdit(Tb_Ddns);
            JObject jsonHttps = jsonDdns == null ? null : SettingRequest.ParseEdit(Tb_Https);
            if (jsonHttps == null)
            {
                return;
            }
            // The kept edits change only once all three boxes parse, so a failed Set leaves the
            // previous Set's edits in place.
            m_jsonUpnpEdit = jsonUpnp;
            m_jsonDdnsEdit = jsonDdns;
            m_jsonHttpsEdit = jsonHttps;
            SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN_FORSET, m_selectedDeviceinfo);
        }
    }
}
