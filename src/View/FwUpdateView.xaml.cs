/*
 * Keeps the chosen firmware file's name and full path in fields, along with the last non-null
 * highlighted device, and reports per-device results into the status list through SetStatus. Both
 * update buttons check the file first, then the devices, and pass the list to ShowFwUpdate, which
 * runs the status dialog modally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;
using Microsoft.Win32;

namespace DeviceManager.View
{
    /// <summary>
    /// Picks a firmware file and opens MultiThreadStatusView for the highlighted (Single) or the
    /// checked (Multi) devices.
    /// </summary>
    public partial class FwUpdateView : UserControl
    {
        private MainWindow mainWindow;

        private LIST_DEVICEINFO m_selectedDeviceinfo = null;

        private string fileName;
        private string fileFullName;

        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
        }

        public void SetStatus(string strIP, string strResult)
        {
            SettingRequest.AddStatus(lb_Status, strIP, strResult);
        }

        public FwUpdateView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        private void Bt_Firmware_FileSelect(object sender, RoutedEventArgs e)
        {
            OpenFileDialog FileDialog = new OpenFileDialog();
            FileDialog.Title = "Firmware File Select";

            if (FileDialog.ShowDialog() == true)
            {
                // The part of the name before the first '.' is the model the dialog checks.
                fileName = FileDialog.SafeFileName;
                fileFullName = FileDialog.FileName;
            }
            // This also runs on cancel: the box then shows the path chosen before, or nothing if
            // none was chosen.
            Tb_firmwareFile.Text = fileFullName;
        }

        private void Btn_Single_FwUpdate(object sender, RoutedEventArgs e)
        {
            // The file is checked before the device, so with neither set only the file message
            // shows.
            if (string.IsNullOrEmpty(fileFullName))
            {
                MessageBox.Show("Select a firmware file.");
                return;
            }

            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            List<LIST_DEVICEINFO> list = new List<LIST_DEVICEINFO>();
            // Single uses the same dialog with a one-item list.
            list.Add(m_selectedDeviceinfo);
            ShowFwUpdate(list);
        }

        private void Btn_Multi_FwUpdate(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(fileFullName))
            {
                MessageBox.Show("Select a firmware file.");
                return;
            }

            // A copy of the checked rows, taken at the moment of the press.
            List<LIST_DEVICEINFO> list = mainWindow.GetCheckedDevice();

            if (list.Count <= 0)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            ShowFwUpdate(list);
        }

        private void ShowFwUpdate(List<LIST_DEVICEINFO> list)
        {
            // The list and the file must be set before the dialog loads: loading reads the file.
            MultiThreadStatusView statusView = new MultiThreadStatusView();
            statusView.SetFwList(list);
            statusView.SetFwEtcInfo(fileFullName, fileName);
            // ShowDialog blocks until the status dialog closes, so only one update runs from this
            // view at a time.
            statusView.ShowDialog();
        }
    }
}
