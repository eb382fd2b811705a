/*
 * Code-behind for a WPF panel that reboots or factory-resets devices, downloads a device's system
 * database, and pushes a chosen system database file to one or many devices. Device targets come
 * either from the single selection stored by SetSelectedDevice or from the host window's checked
 * list. Each action opens a modal progress dialog and keeps a reference to it in a field.
 * Background work then reports results through SendMessage, SendMessage_FactoryD_Rebooting and
 * SettingInfo, which marshal onto the UI thread and update whichever dialog that field holds, if
 * it is still loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DeviceManager.Model;
using DeviceManager.Interface;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace DeviceManager.View
{
    /// <summary>
    /// SystemSetupView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SystemSetupView : UserControl
    {
        /// <summary>
        /// Host window. It supplies the checked-device list and per-device account credentials, and
        /// it is handed to each progress dialog.
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// Last device passed to SetSelectedDevice. The single-device buttons act on it and treat
        /// null as "nothing selected".
        /// </summary>
        private LIST_DEVICEINFO m_selectedDeviceinfo = null;
        /// <summary>
        /// Most recent reboot or factory-default dialog. SendMessage_FactoryD_Rebooting and
        /// SettingInfo send their status updates to it.
        /// </summary>
        private CommonStatusView m_commonStatusView = null;
        /// <summary>
        /// Most recent system database upload dialog, which SendMessage updates.
        /// </summary>
        private SystemDBStatusView m_statusView = null;
        
        /// <summary>
        /// Both file fields are set together by Bt_SystemData_FileSelect. An empty fileFullName
        /// blocks both upload buttons.
        /// </summary>
        private string fileName;
        private string fileFullName;

        public SystemSetupView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }
        
        public string GetFileName()
        {
            return fileName;
        }
        public string GetFileFullName()
        {
            return fileFullName;
        }

        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {            
            // A null argument is ignored, so the previous selection stays active rather than being
            // cleared.
            if(selectedDeviceinfo == null) 
            {
                return;
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
        }

        /// <summary>
        /// The single selection is wrapped in a one-element list and sent through the same
        /// multi-device reboot request type as the bulk button, so one dialog handles both cases.
        /// </summary>
        private void Btn_Single_Rebooting(object sender, RoutedEventArgs e)
        {
            List<LIST_DEVICEINFO> list = new List<LIST_DEVICEINFO>();

            if(m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }
            
            MessageBoxResult result = MessageBox.Show(string.Format("Are you sure you want to do the Rebooting of {0}?",m_selectedDeviceinfo.IPADDR), "Message", MessageBoxButton.YesNo);
            
            if (result == MessageBoxResult.No)
                return;

            list.Add(m_selectedDeviceinfo);

            // ShowDialog blocks until the dialog closes, so the field must be assigned first for
            // the status callbacks to reach the dialog while it is open.
            CommonStatusView commonStatusView = new CommonStatusView(HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi, mainWindow);
            m_commonStatusView = commonStatusView;
            commonStatusView.SetDeviceList(list);
            commonStatusView.ShowDialog();
        }

        private void Btn_Multi_Rebooting(object sender, RoutedEventArgs e)
        {
            // Uses the host window's checked devices instead of the single selection. An empty
            // list stops here before any confirmation is shown.
            List<LIST_DEVICEINFO> list = mainWindow.GetCheckedDevice();

            if(list.Count <= 0)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            MessageBoxResult result = MessageBox.Show("Do you really want to do Rebooting?", "Message", MessageBoxButton.YesNo);
            
            if (result == MessageBoxResult.No)
                return;
          

            CommonStatusView commonStatusView = new CommonStatusView(HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi, mainWindow);
            m_commonStatusView = commonStatusView;
            commonStatusView.SetDeviceList(list);
            commonStatusView.ShowDialog();
        }
        /// <summary>
        /// Same flow as the single reboot, but the two reset checkboxes are also passed to the
        /// dialog as the strings "true" or "false".
        /// </summary>
        private void Btn_Single_FactoryDefault(object sender, RoutedEventArgs e)
        {
            List<LIST_DEVICEINFO> list = new List<LIST_DEVICEINFO>();
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            MessageBoxResult result = MessageBox.Show(string.Format("Are you sure you want to do the Factory Default of {0}?", m_selectedDeviceinfo.IPADDR), "Message", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.No)
            {
                return;
            }

            list.Add(m_selectedDeviceinfo);
            string networkOption;
            string SettingOption;


            networkOption = "false";
            // IsChecked is a nullable bool, so comparing it with true treats an unchecked or
            // indeterminate box as "false".
            if (cb_FactotyDefault_RetsetNetSet.IsChecked == true)
            {
                networkOption = "true";
            }

            SettingOption = "false";
            if (cb_FactotyDefault_RetsetStatic.IsChecked == true)
            {
                SettingOption = "true";
            }


            CommonStatusView commonStatusView = new CommonStatusView(HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT_Multi, mainWindow);
            m_commonStatusView = commonStatusView;

            // The reset options are handed over before the device list is set and the modal dialog
            // is shown.
            commonStatusView.AIBoxFactiryDefaultOption(networkOption, SettingOption);

            commonStatusView.SetDeviceList(list);
            commonStatusView.ShowDialog();

        }
        /// <summary>
        /// Bulk counterpart of Btn_Single_FactoryDefault. It reads the same two checkboxes and
        /// applies them to every checked device.
        /// </summary>
        private void Btn_Multi_FactoryDefault(object sender, RoutedEventArgs e)
        {
            List<LIST_DEVICEINFO> list = mainWindow.GetCheckedDevice();

            if (list.Count <= 0)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            MessageBoxResult result = MessageBox.Show("Do you really want to do factory default?", "Message", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.No)
            {
                return;
            }
          

            string networkOption;
            string SettingOption;

            networkOption = "false";
            if (cb_FactotyDefault_RetsetNetSet.IsChecked == true)
            {
                networkOption = "true";
            }

            SettingOption = "false";
            if (cb_FactotyDefault_RetsetStatic.IsChecked == true)
            {
                SettingOption = "true";
            }

            CommonStatusView commonStatusView = new CommonStatusView(HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT_Multi, mainWindow);
            m_commonStatusView = commonStatusView;
            
            commonStatusView.AIBoxFactiryDefaultOption(networkOption, SettingOption);
                        
            commonStatusView.SetDeviceList(list);
            commonStatusView.ShowDialog();
            
        }

        /// <summary>
        /// Downloads the selected device's system database. The method it uses depends on the
        /// device type code in vend[2]; any other type code does nothing after the confirmation.
        /// </summary>
        private void Btn_SystemDataDownLoad(object sender, RoutedEventArgs e)
        {
            List<LIST_DEVICEINFO> list = new List<LIST_DEVICEINFO>();
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            MessageBoxResult result = MessageBox.Show(string.Format("Are you sure you want to Download SystemDB {0}?", m_selectedDeviceinfo.IPADDR), "Message", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.No)
            {
                return;
            }
            list.Add(m_selectedDeviceinfo);

            if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
            {
                // This only posts the login step. CallHttpInfo then fetches the file and offers
                // the save dialog.
                SettingRequest.Login(mainWindow, HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP1_LOGIN, m_selectedDeviceinfo);
            }
            else if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX)
            {

                string strExportResp = "";
                string strUri;

                strUri = string.Format("{0}://{1}:{2}/{3}", DeviceManager.Model.Define.GetHttpType(m_selectedDeviceinfo.nHttpType), m_selectedDeviceinfo.IPADDR, m_selectedDeviceinfo.HTTPPort, DeviceManager.Interface.HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_EXPORT_REQUEST));

                HttpSenderModel httpSender = new HttpSenderModel()
                {
                    type = HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_EXPORT_REQUEST,
                    strUri = strUri,
                    strID = mainWindow.GetAccountID(m_selectedDeviceinfo),
                    strPasswd = mainWindow.GetAccountPass(m_selectedDeviceinfo),
                    httpType = HTTP_TYPE.GET,
                    HeaderTable = null,
                    bySendBuffer = null,
                    httpConType = HTTP_CONTYPE.NON,
                    httpAuth = HTTP_AUTH.DIGEST
                };

                // A false result means the export could not be prepared, and the method stops
                // without trying the second request.
                if (false == DeviceManager.Interface.HttpConnector.HttpInterfaceRun(httpSender, ref strExportResp))
                {
                    MessageBox.Show("SystemDB Down Ready Fail!");
                    return;
                }

                // JObject.Parse throws on invalid text; jsonRes then stays null for the check below.
                JObject jsonRes = null;
                try
                {
                    jsonRes = JObject.Parse(strExportResp);
                }
                catch
                {
                }
                if (null == jsonRes)
                {
                    MessageBox.Show("SystemDB Down Ready Fail - The json data received is invalid.");
                    return;
                }

                // The device's JSON reply must contain a "url" member. Its value is the path used
                // for the actual download.
                JToken jsonToken = jsonRes["url"];
                if (null == jsonToken)
                {
                    MessageBox.Show("SystemDB Down Ready Fail - There are no Expires,Token of Json data");
                    return;
                }

                byte[] byResponseBuffer = null;

                // No slash is inserted between the port and the token, so the url value supplies
                // its own leading path separator.
                strUri = string.Format("{0}://{1}:{2}{3}", DeviceManager.Model.Define.GetHttpType(m_selectedDeviceinfo.nHttpType), m_selectedDeviceinfo.IPADDR, m_selectedDeviceinfo.HTTPPort, jsonToken);

                // Step two fetches the raw database bytes from the path the device returned, using
                // the same credentials and auth mode. On failure the buffer holds the error text.
                if (false == DeviceManager.Interface.HttpConnector.HttpInterfaceRun(new HttpSenderModel()
                {
                    type = HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_EXPORT_REQUEST,
                    strUri = strUri,
                    strID = mainWindow.GetAccountID(m_selectedDeviceinfo),
                    strPasswd = mainWindow.GetAccountPass(m_selectedDeviceinfo),
                    httpType = HTTP_TYPE.GET,
                    HeaderTable = null,
                    bySendBuffer = null,
                    httpConType = HTTP_CONTYPE.NON,
                    httpAuth = HTTP_AUTH.DIGEST
                }, ref byResponseBuffer))
                {
                    // On failure the response buffer is decoded as UTF-8 text and shown in the
                    // message.
                    MessageBox.Show(string.Format("SystemDB Download Fail! : {0}", System.Text.Encoding.UTF8.GetString(byResponseBuffer)));
                    return;
                }



                // The suggested file name is built from the device's software version and the
                // local time. For SWVer "2.1" it gives "db_2.1_" followed by a yyyyMMdd_HHmmss
                // stamp and ".ndb".
                string strfileName = string.Format("db_{0}_{1}.ndb", m_selectedDeviceinfo.SWVer, DateTime.Now.ToString("yyyyMMdd_HHmmss"));  

                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Filter = "DB file (*.ndb)|*.ndb";
                saveFileDialog.FileName= strfileName;

                // If the save dialog is cancelled, the downloaded bytes are discarded.
                if (saveFileDialog.ShowDialog() == true)
                {
                    System.IO.File.WriteAllBytes(saveFileDialog.FileName, byResponseBuffer);
                }

 
            }

        }

        /// <summary>
        /// Uploads the chosen system database file to every checked device through a
        /// SystemDBStatusView. The file is checked before the device list, so a missing file is
        /// reported first.
        /// </summary>
        private void Btn_Multi_SystemData(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(fileFullName))
            {
                MessageBox.Show("Select a firmware file.");
                return;
            }

            List<LIST_DEVICEINFO> list = mainWindow.GetCheckedDevice();

            if (list.Count <= 0)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            SystemDBStatusView statusView = new SystemDBStatusView();
            m_statusView = statusView;

            // The dialog receives the device list, then the full path and the bare file name,
            // before it is shown modally.
            statusView.SetFwList(list);
            statusView.SetFwEtcInfo(fileFullName, fileName);

            statusView.ShowDialog();
        }

        /// <summary>
        /// Single-device version of the upload. The selected device is wrapped in a one-element
        /// list and passed to the same dialog type.
        /// </summary>
        private void Btn_Single_SystemData(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(fileFullName))
            {
                MessageBox.Show("Select a firmware file.");
                return;
            }

            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            List<LIST_DEVICEINFO> list = new List<LIST_DEVICEINFO>();
            list.Add(m_selectedDeviceinfo);

            SystemDBStatusView statusView = new SystemDBStatusView();
            m_statusView = statusView;

            statusView.SetFwList(list);
            statusView.SetFwEtcInfo(fileFullName, fileName);

            statusView.ShowDialog();
        }

        private void Bt_SystemData_FileSelect(object sender, RoutedEventArgs e)
        {
            OpenFileDialog FileDialog = new OpenFileDialog();
            FileDialog.Title = "SystemDB File Select";
            // The initial name "*.ndb" pre-fills the dialog's name box as a wildcard pattern,
            // alongside the .ndb filter.
            FileDialog.FileName = "*.ndb";
            FileDialog.Filter = "SystemDB File (*.ndb) | *.ndb; ";

            if (FileDialog.ShowDialog() == true)
            {
                fileName = FileDialog.SafeFileName;
                fileFullName = FileDialog.FileName;
            }
            // This runs even when the dialog is cancelled, so the text box shows the previously
            // chosen path, or null if none was chosen.
            Tb_systemDBFile.Text = fileFullName;
        }

        /// <summary>
        /// Can be called from any thread. BeginInvoke queues the update on the UI dispatcher and
        /// returns at once. The update is dropped if no upload dialog exists or it is no longer
        /// loaded, for example after it was closed.
        /// </summary>
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_statusView != null && m_statusView.IsLoaded == true)
                {
                    m_statusView.SendMessage(strIP, strMessage, IsDone);
                }
            }));

        }

        /// <summary>
        /// Same marshalling and loaded check as SendMessage, but it targets the reboot or
        /// factory-default dialog and passes the text straight to SetStatus.
        /// </summary>
        public void SendMessage_FactoryD_Rebooting(string strIP, string strMessage, bool IsDone)
        {

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_commonStatusView != null && m_commonStatusView.IsLoaded == true)
                {
                    m_commonStatusView.SetStatus(strIP, strMessage, IsDone);
                }
            }));

        }

        /// <summary>
        /// Turns a device's response fields into a status line on the reboot or factory-default
        /// dialog. The work runs on the UI dispatcher and does nothing if no such dialog has been
        /// created. The "return_code" value is read as hexadecimal, where 0 means success.
        /// </summary>
        public void SettingInfo(HTTP_GET_CGI getType, LIST_DEVICEINFO deviceinfo)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            { 
                string resultCode="";

                if (m_commonStatusView == null)
                    return;

                // Reboot requests of either the single or the multi type are handled here.
                if (getType == HTTP_GET_CGI.SET_CAMERA_REBOOTING || getType == HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi)
                {
                    if (deviceinfo.mDeviceInfo.TryGetValue("return_code", out resultCode))
                    {
                        // Base 16 parse. For example, "0" gives 0 and "1A" gives 26.
                        // Convert.ToInt32 throws FormatException on text that is not hexadecimal.
                        int resultCodeInt = Convert.ToInt32(resultCode, 16);

                        // Only a zero code marks the device "Complete". Any other code is shown as
                        // "FAIL : " followed by the device's "return_message", if it has one.
                        if (resultCodeInt == 0)
                        {
                            deviceinfo.STATUS = "Complete";
                            m_commonStatusView.SetStatus(deviceinfo.IPADDR, "Complete", true);
                        }
                        else
                        {
                            string errorMessage = "";

                            deviceinfo.mDeviceInfo.TryGetValue("return_message", out errorMessage);

                            string sending = string.Format("FAIL : {0}", errorMessage);
                            m_commonStatusView.SetStatus(deviceinfo.IPADDR, sending, true);
                        }
                    }
                    // resultCode is null here when no "return_code" value was found for this
                    // device, and that is reported as "FAIL : Not Connected".
                    if (resultCode == null)
                    {
                        m_commonStatusView.SetStatus(deviceinfo.IPADDR, "FAIL : Not Connected", true);
                    }
                }
                else if ( getType == HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT || getType == HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT_Multi)
                {
                    if (deviceinfo.mDeviceInfo.TryGetValue("return_code", out resultCode))
                    {
                        int resultCodeInt = Convert.ToInt32(resultCode, 16);

                        if (resultCodeInt == 0)
                        {
                            deviceinfo.STATUS = "Complete";
                            m_commonStatusView.SetStatus(deviceinfo.IPADDR, "Complete", true);
                        }
                        else
                        {
                            string errorMessage = "";

                            deviceinfo.mDeviceInfo.TryGetValue("return_message", out errorMessage);

                            string sending = string.Format("FAIL : {0}", errorMessage);
                            m_commonStatusView.SetStatus(deviceinfo.IPADDR, sending, true);
                        }
                    }
                    if (resultCode == null)
                    {
                        m_commonStatusView.SetStatus(deviceinfo.IPADDR, "FAIL : Not Connected", true);
                    }
                }

                // This check sits outside the type branches, so it runs for every getType,
                // including reboot and factory default. It applies the same zero-means-Complete
                // rule.
                if (deviceinfo.mDeviceInfo.TryGetValue("return_code", out resultCode))
                {
                    int resultCodeInt = Convert.ToInt32(resultCode, 16);

                    if (resultCodeInt == 0)
                    {
                        deviceinfo.STATUS = "Complete";
                        m_commonStatusView.SetStatus(deviceinfo.IPADDR, "Complete", true);
                    }
                    else
                    {
                        string errorMessage = "";

                        deviceinfo.mDeviceInfo.TryGetValue("return_message", out errorMessage);

                        string sending = string.Format("FAIL : {0}", errorMessage);
                        m_commonStatusView.SetStatus(deviceinfo.IPADDR, sending, true);
                    }
                }
                // As above, a null resultCode after the lookup is reported as "FAIL : Not
                // Connected".
                if (resultCode == null)
                {
                    m_commonStatusView.SetStatus(deviceinfo.IPADDR, "FAIL : Not Connected", true);
                }
                
            }));


        }
    }
}
