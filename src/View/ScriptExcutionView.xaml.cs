/*
 * Holds the main window and the latest selected device for the script panel; a null selection is
 * ignored, so the previous device stays selected.
 */
using System.Windows.Controls;
using DeviceManager.Model;

namespace DeviceManager.View
{
    public partial class ScriptExcutionView : UserControl
    {
        private MainWindow mainWindow;

        private LIST_DEVICEINFO m_selectedDeviceinfo = null;

        public ScriptExcutionView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
        }

        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }
            m_selectedDeviceinfo = selectedDeviceinfo;
        }
    }
}
