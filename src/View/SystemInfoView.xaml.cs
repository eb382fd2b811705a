using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class SystemInfoView : UserControl
    {
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
        }

        public void UpdateSystemInfo(LIST_DEVICEINFO deviceinfo)
        {
        }

        public SystemInfoView(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
