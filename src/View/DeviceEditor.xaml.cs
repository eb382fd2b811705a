using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class DeviceEditor : Window
    {
        public void SetInit(LIST_DEVICEINFO deviceinfo)
        {
        }

        public void SelectItem(LIST_DEVICEINFO deviceinfo)
        {
        }

        public DeviceEditor(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
