using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    public partial class PreviewView : Window
    {
        public void SetRtspAddr(string strUrl)
        {
        }

        public void IsPreView(bool bPreview)
        {
        }

        public string GetPreviewURL()
        {
            return "";
        }

        public PreviewView(MainWindow _mainWindow)
        {
            InitializeComponent();
        }
    }
}
