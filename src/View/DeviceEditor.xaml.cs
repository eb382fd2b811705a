/*
 * Shows one device in a window's fields and turns them back into a new row for the main window's
 * add, edit and delete calls. SelectItem fills the fields from a row. GetDeviceInfo reads them
 * into a fresh LIST_DEVICEINFO on each button press, and any exception from parsing or from the
 * main window is shown in a message box. Closing the window tells the main window through
 * SendClose.
 */
using System;
using System.Windows;
using DeviceManager.Model;
using DeviceManager.Interface;

namespace DeviceManager.View
{
    /// <summary>
    /// Edits the device list one row at a time, with the columns of the device list CSV.
    /// </summary>
    public partial class DeviceEditor : Window
    {
        private MainWindow mainWindow;

        public DeviceEditor(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        public void SetInit(LIST_DEVICEINFO deviceinfo)
        {
            SelectItem(deviceinfo);
        }

        /// <summary>
        /// Fills the fields from the device; a null device leaves them as they are.
        /// </summary>
        public void SelectItem(LIST_DEVICEINFO deviceinfo)
        {
            if (deviceinfo == null)
            {
                return;
            }

            tb_IP.Text = deviceinfo.IPADDR;
            tb_HttpPort.Text = deviceinfo.HTTPPort.ToString();
            // The HTTP type and device type numbers are used as combo indexes, so the combo items
            // must stay in that order, with HTTP first.
            cb_HttpType.SelectedIndex = deviceinfo.nHttpType;
            cb_ItemType.SelectedIndex = deviceinfo.mDeviceData.vend[2];
            tb_ID.Text = deviceinfo.ID;
            pb_Password.Password = deviceinfo.strPasswd;
        }

        /// <summary>
        /// Builds a list row from the fields the way MainWindow.LoadList builds one from a CSV row.
        /// A port that is not a number throws.
        /// </summary>
        private LIST_DEVICEINFO GetDeviceInfo()
        {
            LIST_DEVICEINFO deviceinfo = new LIST_DEVICEINFO();

            deviceinfo.IPADDR = tb_IP.Text.Trim();
            // Convert.ToInt32 throws FormatException on empty or non-numeric text and
            // OverflowException above the int range; the button handlers catch both.
            deviceinfo.HTTPPort = Convert.ToInt32(tb_HttpPort.Text);

            deviceinfo.nHttpType = cb_HttpType.SelectedIndex;
            // With nothing selected the index is -1, which is not 0 and so gives HTTPS.
            if (deviceinfo.nHttpType == 0)
            {
                deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTP;
            }
            else
            {
                deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTPS;
            }

            // With no item selected, the index -1 casts to byte 255, which matches neither camera
            // nor DVR and falls into the AI box case.
            deviceinfo.mDeviceData.vend[2] = (byte)cb_ItemType.SelectedIndex;
            if (deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
            {
                deviceinfo.DEVICETYPE = Define.DEVICE_TYPE_CAMERA;
            }
            else if (deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
            {
                deviceinfo.DEVICETYPE = Define.DEVICE_TYPE_DVR;
            }
            else
            {
                deviceinfo.DEVICETYPE = Define.DEVICE_TYPE_AIBOX;
            }

            // Unlike the IP, the ID is not trimmed.
            deviceinfo.ID = tb_ID.Text;
            deviceinfo.strPasswd = pb_Password.Password;
            // The mask is set only for a non-empty password; the real one stays in strPasswd.
            if (!string.IsNullOrEmpty(deviceinfo.strPasswd))
            {
                deviceinfo.PASSWORD = "****";
            }

            return deviceinfo;
        }

        private void Btn_Add(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWindow.AddDeviceList(GetDeviceInfo());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Btn_Edit(object sender, RoutedEventArgs e)
        {
            try
            {
                LIST_DEVICEINFO deviceinfo = GetDeviceInfo();
                // Edit changes a listed row; the replies of its info requests need that row.
                if (mainWindow.mainWindowModel.GetDeviceInfo(deviceinfo.IPADDR) == null)
                {
                    MessageBox.Show("No item selected.");
                    return;
                }
                mainWindow.EditDeviceList(deviceinfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Btn_Delete(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row passed is built from the fields, not taken from the list.
                mainWindow.DelDeviceList(GetDeviceInfo());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Tells the main window that this editor has closed, under CUSTOM_EDITOR.
            mainWindow.SendClose(Define.VIEWTYPE.CUSTOM_EDITOR);
        }
    }
}
