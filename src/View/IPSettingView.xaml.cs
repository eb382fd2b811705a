/*
 * Reads a device's network settings as JSON into a text box and writes edits back. Get starts a
 * login for the highlighted device, and SetControl later shows the network data that was read. Set
 * parses the box, keeps the edit in a field and starts the login for setting; DeviceSetup then
 * sends the step 3 request, applying the kept edit over that device's read network data.
 */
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
            // m_jsonEdit is read when this runs, so a later Set replaces the edit for a device
            // that is still waiting.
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
            // Text that is not a JSON object gives null; then nothing is sent and the earlier kept
            // edit stays.
            JObject jsonEdit = SettingRequest.ParseEdit(Tb_Network);
            if (jsonEdit == null)
            {
                return;
            }
            m_jsonEdit = jsonEdit;
            SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN_FORSET, m_selectedDeviceinfo);
        }
    }
}
