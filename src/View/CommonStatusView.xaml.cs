using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class CommonStatusView : Window
    {
        public void SetDeviceList(List<LIST_DEVICEINFO> list)
        {
        }

        public void AIBoxFactiryDefaultOption(string strResetNetwork, string strResetSettings)
        {
        }

        public void SetStatus(string strIP, string strStatus, bool IsDone)
        {
        }

        public CommonStatusView(HTTP_GET_CGI getType, MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
