/*
 * Sends a new password for the selected device in one GET, choosing the camera or recorder request
 * from the device type in vend[2]. An empty password gets a message box, and any other device type
 * gets a status line; neither sends a request. The attempted password is stored on the device
 * before the request goes out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    /// <summary>
    /// Changes the password of the highlighted camera or recorder. CallHttpInfo keeps the new
    /// password on success and reports through SendMessage.
    /// </summary>
    public partial class PasswordView : UserControl
    {
        private MainWindow mainWindow;

        private LIST_DEVICEINFO m_selectedDeviceinfo = null;

        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
        }

        /// <summary>
        /// IsDone is not used; the line goes through the dispatcher to the top of lb_Status.
        /// </summary>
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
            SettingRequest.AddStatus(lb_Status, strIP, strMessage);
        }

        public PasswordView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void Btn_ChangePassword(object sender, RoutedEventArgs e)
        {
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            // The password is taken as typed, with no trimming; an empty value is refused below.
            string strNewPassword = pb_NewPassword.Password;
            if (string.IsNullOrEmpty(strNewPassword))
            {
                MessageBox.Show("Enter a new password.");
                return;
            }

            HTTP_GET_CGI getType;
            if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
            {
                getType = HTTP_GET_CGI.SET_PASSWORD_CAMERA_SET;
            }
            else if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
            {
                getType = HTTP_GET_CGI.SET_PASSWORD_DVR_SET;
            }
            else
            {
                // Reported in the status list rather than a message box, and nothing is sent.
                SendMessage(m_selectedDeviceinfo.IPADDR, "The password change is for cameras and recorders.", true);
                return;
            }

            // CallHttpInfo makes this the device's password when the device reports success.
            m_selectedDeviceinfo.strTryChangePassword = strNewPassword;

            // The password is URL-escaped so characters such as '&' or spaces stay one query
            // value. The request uses the account MainWindow gives for this device, and the body
            // is empty.
            HttpConnector.HttpDeviceInfo(getType, SettingRequest.GetURL(m_selectedDeviceinfo), Uri.EscapeDataString(strNewPassword), mainWindow.GetAccountID(m_selectedDeviceinfo), mainWindow.GetAccountPass(m_selectedDeviceinfo), HTTP_TYPE.GET, "");
        }
    }
}
