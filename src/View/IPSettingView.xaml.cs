using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceManager.View
{
    public partial class IPSettingView : UserControl
    {
        private MainWindow mainWindow;
        private Connector m_connector = null;

        private LIST_DEVICEINFO m_selectedDeviceinfo = null;
        // The edits of the last Set, applied by DeviceSetup over the freshly read data.
        private JObject m_jsonEdit = null;

        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }
            // Another device's data must not be set on this one.
            if (selectedDeviceinfo != m_selectedDeviceinfo)
            {
                Tb_Network.Text = "";
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
        }
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
            SettingRequest.AddStatus(lb_Status, strIP, strMessage);
        }
        public void SetControl(LIST_DEVICEINFO deviceinfo)
        {
            SettingRequest.Show(Tb_Network, deviceinfo.json_DeviceFromWebNetwork);
        }

        public void DeviceSetup(LIST_DEVICEINFO deviceinfo)
        {
            SettingRequest.Set(mainWindow, HTTP_GET_CGI.SET_NETWORK_INFO_STEP3_SET, deviceinfo, deviceinfo.json_DeviceFromWebNetwork, m_jsonEdit);
        }

        public void SetConnector(Connector connector)
        {
            m_connector = connector;
        }

        public IPSettingView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void Btn_Get(object sender, RoutedEventArgs e)
        {
            SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN, m_selectedDeviceinfo);
        }

        private void Btn_Set(object sender, RoutedEventArgs e)
        {
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }
            JObject jsonEdit = SettingRequest.ParseEdit(Tb_Network);
            if (jsonEdit == null)
            {
                return;
            }
            m_jsonEdit = jsonEdit;
            SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN_FORSET, m_selectedDeviceinfo);
        }
    }

    /// <summary>
    /// What the setting views (IP Setting, Time, Network, Motion Sensor, Setup) send and show.
    /// The replies come back through MainWindow.CallHttpInfo / CallHttpError.
    /// </summary>
    internal static class SettingRequest
    {
        public static string GetURL(LIST_DEVICEINFO deviceinfo)
        {
            return string.Format("{0}://{1}:{2}", Define.GetHttpType(deviceinfo.nHttpType), deviceinfo.IPADDR, deviceinfo.HTTPPort);
        }

        /// <summary>
        /// Step 1 of a flow: the login JSON, as SystemSetupView builds it.
        /// </summary>
        public static void Login(MainWindow mainWindow, HTTP_GET_CGI type, LIST_DEVICEINFO deviceinfo)
        {
            if (deviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            TimeSpan time = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
            JObject login = new JObject
            {
                { "userid", mainWindow.GetAccountID(deviceinfo)},
                { "passwd", mainWindow.GetAccountPass(deviceinfo)},
                { "timestamp", (long)time.TotalSeconds*1000},
            };
            JObject loginObject = new JObject
            {
                { "login", login}
            };

            HttpConnector.HttpDeviceInfo(type, GetURL(deviceinfo), "", mainWindow.GetAccountID(deviceinfo), mainWindow.GetAccountPass(deviceinfo), HTTP_TYPE.POST, loginObject.ToString(), "");
        }

        /// <summary>
        /// Step 3 of a flow: the edits merged over a copy of the freshly read data, put with the
        /// session of step 1. An edited array replaces the device's one.
        /// </summary>
        public static void Set(MainWindow mainWindow, HTTP_GET_CGI type, LIST_DEVICEINFO deviceinfo, JObject jsonFresh, JObject jsonEdit)
        {
            JObject jsonSet = (JObject)jsonFresh.DeepClone();
            jsonSet.Merge(jsonEdit, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });

            HttpConnector.HttpDeviceInfo(type, GetURL(deviceinfo), "", mainWindow.GetAccountID(deviceinfo), mainWindow.GetAccountPass(deviceinfo), HTTP_TYPE.PUT, jsonSet.ToString(), deviceinfo.strLoginISESSIONID);
        }

        /// <summary>
        /// The box's JSON object, or null once the parser's message is shown.
        /// </summary>
        public static JObject ParseEdit(TextBox textBox)
        {
            try
            {
                return JObject.Parse(textBox.Text);
            }
            catch (JsonReaderException e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Shows the JSON in the box; callable from any thread.
        /// </summary>
        public static void Show(TextBox textBox, JObject json)
        {
            string strJson = json.ToString();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                textBox.Text = strJson;
            }));
        }

        /// <summary>
        /// Adds "ip : text" at the top of the status list; callable from any thread.
        /// </summary>
        public static void AddStatus(ListBox listBox, string strIP, string strMessage)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                listBox.Items.Insert(0, string.Format("{0} : {1}", strIP, strMessage));
            }));
        }
    }
}
