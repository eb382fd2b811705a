using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    /// <summary>
    /// Restores the system DB file chosen in SystemSetupView on each listed camera. Update sends
    /// the login; CallHttpInfo chains the upload and the PUT, and each result comes back through
    /// SystemSetupView.SendMessage.
    /// </summary>
    public partial class SystemDBStatusView : Window
    {
        private MainWindow mainWindow = null;
        private List<LIST_DEVICEINFO> m_arrCheckedList = new List<LIST_DEVICEINFO>();
        List<FwDeviceData> arrDBDeviceList = new List<FwDeviceData>();

        public void SetFwList(List<LIST_DEVICEINFO> list)
        {
            foreach (LIST_DEVICEINFO lvi in list)
            {
                arrDBDeviceList.Add(new FwDeviceData() { DeviceIP = lvi.IPADDR, UpdateState = "preparing" });
            }

            m_arrCheckedList = list;
            DBUpdateList.ItemsSource = arrDBDeviceList;
        }

        /// <summary>
        /// Only shows the file: the upload reads the file SystemSetupView holds, which is the same.
        /// </summary>
        public void SetFwEtcInfo(string strfileFullName, string strfileName)
        {
            tb_DBFile.Text = strfileFullName;
        }

        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
            CommonStatusView.SetRowStatus(DBUpdateList, arrDBDeviceList, strIP, strMessage);
        }

        public SystemDBStatusView()
        {
            InitializeComponent();

            mainWindow = (MainWindow)Application.Current.MainWindow;
        }

        private void Btn_DBUpdateBegin(object sender, RoutedEventArgs e)
        {
            // One pass per window, as in the firmware dialog.
            btn_StartDBUpdate.IsEnabled = false;

            foreach (LIST_DEVICEINFO deviceInfo in m_arrCheckedList)
            {
                if (deviceInfo.mDeviceData.vend[2] != (int)DEVICE_TYPE.CAMERA)
                {
                    SendMessage(deviceInfo.IPADDR, "The SystemDB restore is for cameras.", true);
                    continue;
                }

                SendMessage(deviceInfo.IPADDR, "Updating SystemDB.", false);
                SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP1_LOGIN, deviceInfo);
            }
        }

        private void Btn_DBConfirm(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
