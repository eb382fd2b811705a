using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class FwUpdateView : UserControl
    {
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
        }

        public void SetStatus(string strIP, string strResult)
        {
        }

        public FwUpdateView(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
