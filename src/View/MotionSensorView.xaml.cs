using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class MotionSensorView : UserControl
    {
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
        }
        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
        }
        public void SetControl(LIST_DEVICEINFO deviceinfo)
        {
        }

        public void DeviceSetup(LIST_DEVICEINFO deviceinfo)
        {
        }

        public MotionSensorView(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
