using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class NetworkSettingView : UserControl
    {
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
        }
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
        }

        public void SetControl(HTTP_GET_CGI getType, LIST_DEVICEINFO deviceinfo)
        {
        }

        public void DeviceSetup(HTTP_GET_CGI getType, LIST_DEVICEINFO deviceinfo)
        {
        }

        public NetworkSettingView(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
