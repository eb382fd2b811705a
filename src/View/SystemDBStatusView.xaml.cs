using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class SystemDBStatusView : Window
    {
        public void SetFwList(List<LIST_DEVICEINFO> list)
        {
        }

        public void SetFwEtcInfo(string strfileFullName, string strfileName)
        {
        }

        public void SendMessage(string strIP, string strMessage, bool IsDone)
        {
        }

        public SystemDBStatusView()
        {
            InitializeComponent();
        }
    }
}
