using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    /// <summary>
    /// Shows the values the highlighted device has reported (mDeviceInfo), key and value.
    /// </summary>
    public partial class SystemInfoView : UserControl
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
            ShowSystemInfo();
        }

        /// <summary>
        /// Called by CallHttpInfo on a worker thread as each info reply is merged.
        /// </summary>
        public void UpdateSystemInfo(LIST_DEVICEINFO deviceinfo)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (deviceinfo != null && deviceinfo == m_selectedDeviceinfo)
                {
                    ShowSystemInfo();
                }
            }));
        }

        public SystemInfoView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void ShowSystemInfo()
        {
            // PushDeviceInfo writes the dictionary under this lock on worker threads.
            List<KeyValuePair<string, string>> list;
            lock (m_selectedDeviceinfo.mDeviceInfo)
            {
                list = new List<KeyValuePair<string, string>>(m_selectedDeviceinfo.mDeviceInfo);
            }
            lv_SystemInfo.ItemsSource = list;
        }
    }
}
