/*
 * Shows the highlighted device's capability and applies two JSON edits, setup and audio, to one
 * device or many. Selecting a device asks for its capability, and UpdateSetupControl shows the
 * reply only if that device is still highlighted. Single and Multi keep both edits in fields and
 * start a login for each device. DeviceSetup and SetDeviceAudio later send the step 3 requests,
 * each applying the kept edit over the data read from that device.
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
    public partial class DeviceSetupView : UserControl
    {
        private MainWindow mainWindow;

        private LIST_DEVICEINFO m_selectedDeviceinfo = null;
        // The edits of the last Single or Multi, applied over each device's freshly read data.
        private JObject m_jsonSetupEdit = null;
        private JObject m_jsonAudioEdit = null;

        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }
            // The comparison is by reference; reselecting the same row keeps the shown capability
            // while a fresh request goes out.
            if (selectedDeviceinfo != m_selectedDeviceinfo)
            {
                Tb_Capability.Text = "";
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
            GetCapability(HTTP_GET_CGI.GET_CAPABILITY, m_selectedDeviceinfo);
        }
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
            SettingRequest.AddStatus(lb_Status, strIP, strMessage);
        }

        public void SettingInfo(LIST_DEVICEINFO deviceinfo)
        {
            SendMessage(deviceinfo.IPADDR, "Capability received", true);
        }

        /// <summary>
        /// Shows the capability when it is the highlighted device's.
        /// </summary>
        public void UpdateSetupControl(LIST_DEVICEINFO deviceinfo)
        {
            // The JSON is turned into text on the calling thread, and the highlighted check runs
            // on the UI thread, so a reply for a device that is no longer highlighted is dropped.
            string strJson = deviceinfo.json_DeviceFromWebCapability.ToString();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deviceinfo == m_selectedDeviceinfo)
                {
                    Tb_Capability.Text = strJson;
                }
            }));
        }

        public void DeviceSetup(LIST_DEVICEINFO deviceinfo)
        {
            // m_jsonSetupEdit is read when this runs, so a later Single or Multi press replaces
            // the edits for any device whose step 3 has not yet run.
            SettingRequest.Set(mainWindow, HTTP_GET_CGI.SET_SETUP_STEP3_SETSETUP, deviceinfo, deviceinfo.json_DeviceFromWebSetupData, m_jsonSetupEdit);
        }

        public void SetDeviceAudio(LIST_DEVICEINFO deviceinfo)
        {
            SettingRequest.Set(mainWindow, HTTP_GET_CGI.SET_SETUP_STEP3_SETAUDIO, deviceinfo, deviceinfo.json_DeviceFromWebAudioData, m_jsonAudioEdit);
        }

        public DeviceSetupView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void GetCapability(HTTP_GET_CGI type, LIST_DEVICEINFO deviceinfo)
        {
            HttpConnector.HttpDeviceInfo(type, SettingRequest.GetURL(deviceinfo), "", mainWindow.GetAccountID(deviceinfo), mainWindow.GetAccountPass(deviceinfo), HTTP_TYPE.GET, "");
        }

        /// <summary>
        /// Keeps both boxes' edits; false (nothing kept) when either is not a JSON object.
        /// </summary>
        private bool KeepEdits()
        {
            JObject jsonSetup = SettingRequest.ParseEdit(Tb_SetupEdit);
            // The audio box is parsed only when the setup box parsed, and both fields change
            // together or not at all.
            JObject jsonAudio = jsonSetup == null ? null : SettingRequest.ParseEdit(Tb_AudioEdit);
            if (jsonAudio == null)
            {
                return false;
            }
            m_jsonSetupEdit = jsonSetup;
            m_jsonAudioEdit = jsonAudio;
            return true;
        }

        private void Btn_Single_Setup(object sender, RoutedEventArgs e)
        {
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }
            if (KeepEdits() == false)
            {
                return;
            }
            SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_SETUP_STEP1_LOGIN, m_selectedDeviceinfo);
        }

        private void Btn_Multi_Setup(object sender, RoutedEventArgs e)
        {
            List<LIST_DEVICEINFO> list = mainWindow.GetCheckedDevice();

            if (list.Count <= 0)
            {
                MessageBox.Show("No item selected.");
                return;
            }
            if (KeepEdits() == false)
            {
                return;
            }
            // Each checked device gets a capability request and a login back to back, and all of
            // them share the one pair of kept edits.
            foreach (LIST_DEVICEINFO deviceinfo in list)
            {
                GetCapability(HTTP_GET_CGI.GET_CAPABILITY_Multi, deviceinfo);
                SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_SETUP_STEP1_LOGIN, deviceinfo);
            }
        }
    }
}
