using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    /// <summary>
    /// Reboots or factory-defaults each listed device when it opens and shows a row per device.
    /// Cameras and recorders answer through CallHttpInfo / CallHttpError and SystemSetupView;
    /// AI boxes are asked on a worker thread here.
    /// </summary>
    public partial class CommonStatusView : Window
    {
        private MainWindow mainWindow;
        private HTTP_GET_CGI m_getType;

        private List<LIST_DEVICEINFO> m_arrDeviceList = new List<LIST_DEVICEINFO>();
        List<FwDeviceData> arrStatusList = new List<FwDeviceData>();

        // The AI box factory default options, "true" or "false".
        private string m_strResetNetwork = "false";
        private string m_strResetSettings = "false";

        public void SetDeviceList(List<LIST_DEVICEINFO> list)
        {
            foreach (LIST_DEVICEINFO lvi in list)
            {
                arrStatusList.Add(new FwDeviceData() { DeviceIP = lvi.IPADDR, UpdateState = "preparing" });
            }

            m_arrDeviceList = list;
            StatusList.ItemsSource = arrStatusList;
        }

        public void AIBoxFactiryDefaultOption(string strResetNetwork, string strResetSettings)
        {
            m_strResetNetwork = strResetNetwork;
            m_strResetSettings = strResetSettings;
        }

        public void SetStatus(string strIP, string strStatus, bool IsDone)
        {
            SetRowStatus(StatusList, arrStatusList, strIP, strStatus);
        }

        /// <summary>
        /// Sets the row of strIP on the UI thread, so it is safe from any thread. The rows raise no
        /// change notifications, so the list is refreshed. SystemDBStatusView uses it too.
        /// </summary>
        internal static void SetRowStatus(ListView listView, List<FwDeviceData> arrRows, string strIP, string strStatus)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (FwDeviceData rowData in arrRows)
                {
                    if (rowData.DeviceIP.Equals(strIP))
                    {
                        rowData.UpdateState = strStatus;
                        break;
                    }
                }

                listView.Items.Refresh();
            }));
        }

        public CommonStatusView(HTTP_GET_CGI getType, MainWindow _mainWindow)
        {
            m_getType = getType;
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (LIST_DEVICEINFO deviceInfo in m_arrDeviceList)
            {
                if (deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX)
                {
                    Thread thread_AiboxRun = new Thread(() => { AiboxThreadRun(deviceInfo); });
                    thread_AiboxRun.IsBackground = true;
                    thread_AiboxRun.Start();
                }
                else
                {
                    HttpConnector.HttpDeviceInfo(m_getType, SettingRequest.GetURL(deviceInfo), "", mainWindow.GetAccountID(deviceInfo), mainWindow.GetAccountPass(deviceInfo), HTTP_TYPE.GET, "");
                }
            }
        }

        /// <summary>
        /// The AI box's own reboot (GET) or factory default (POST with the two options).
        /// </summary>
        private void AiboxThreadRun(LIST_DEVICEINFO deviceInfo)
        {
            HttpSenderModel sHttpSendMsg = new HttpSenderModel();
            sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
            sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
            sHttpSendMsg.httpAuth = HTTP_AUTH.DIGEST;

            if (m_getType == HTTP_GET_CGI.SET_CAMERA_REBOOTING || m_getType == HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi)
            {
                sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_SETUP_REBOOT;
                sHttpSendMsg.httpType = HTTP_TYPE.GET;
            }
            else
            {
                sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_SETUP_FACTORIDEFAULT;
                sHttpSendMsg.httpType = HTTP_TYPE.POST;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                // The options are the JSON literals true or false.
                sHttpSendMsg.bySendBuffer = Encoding.UTF8.GetBytes(string.Format("{{\"network\": {0}, \"settings\": {1}}}", m_strResetNetwork, m_strResetSettings));
            }
            sHttpSendMsg.strUri = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(sHttpSendMsg.type));

            string strResponseBuffer = "";
            if (HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer) == false)
            {
                SetStatus(deviceInfo.IPADDR, strResponseBuffer, true);
                return;
            }
            SetStatus(deviceInfo.IPADDR, "Complete", true);
        }

        private void Btn_Confirm(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
