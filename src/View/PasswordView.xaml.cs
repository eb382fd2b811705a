using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class PasswordView : UserControl
    {
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
        }
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
        }

        public PasswordView(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
