/*
 * Main window: it holds the device list model, the connector that searches for devices, one
 * instance of each settings sub-view, and the video preview. Devices come from a network search or
 * from a CSV file. Each added device gets info requests chosen by its type byte plus a ping
 * thread, and the replies come back through CallHttpInfo. Selecting a device passes it to the
 * visible sub-view and builds an RTSP preview URL. A separate thread polls shared fields every 10
 * ms and drives the VLC player, so UI handlers only set those fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

using System.Text;

using DeviceManager.Model;
using DeviceManager.Interface;
using DeviceManager.View;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Vlc.DotNet;
using Vlc.DotNet.Wpf;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;

namespace DeviceManager
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// 0 while not maximized through Maximize and 1 after it; only Maximize reads or writes it.
        /// </summary>
        int _WindowMaxmize = 0;

        /// <summary>
        /// Cleared when the window closes. That ends the VLC polling loop and makes LogView drop
        /// new lines.
        /// </summary>
        private bool bRunProgram = true;
        public MainWindowModel mainWindowModel;

        private SUBVIEW m_selectSubView;

        private Interface.Connector connector;

        /// <summary>
        /// Fallback credentials from the account boxes. GetAccountID and GetAccountPass use them
        /// for a device with no ID or password of its own.
        /// </summary>
        string strAccountID = "";
        string strAccountPasswd = "";

        /// <summary>
        /// bPreview means preview mode is on: the sub-view area is covered and SelectView refuses
        /// to switch. bPreviewStop is a one-time request for the VLC thread to stop the player, and
        /// the thread clears it.
        /// </summary>
        private bool bPreview = false;
        private bool bPreviewStop = false;

        private Thread vlcThread;

        /// <summary>
        /// Last device clicked in the list, stays null until the first selection. It is handed to
        /// each sub-view when shown and to the custom editor.
        /// </summary>
        private LIST_DEVICEINFO m_selectedDeviceinfo = null;
        /// <summary>
        /// Full path of the last CSV loaded; reload reads it again in list mode.
        /// </summary>
        private string m_strDeviceCsvFileName = "";
         

        public IPSettingView iPSettingView;
        private FwUpdateView fwUpdateView;
        private ViewHideWindow viewHideWindow;
        private SystemInfoView systemInfoView;
        private DeviceSetupView deviceSetupView;
        private ScriptExcutionView scriptExcutionView;
        private TimeSettingView timeSettingView;
        private PasswordView changePasswordView;
        private NetworkSettingView networkSettingView;
        private MotionSensorView motionSensorView;
        private SystemSetupView systemView;
        private AiBoxSetUpView aiboxSetupView;
        private PreviewView Sub_previewView;

        /// <summary>
        /// SetAiBoxRtspPort holds this lock while it writes the URL. The other writers of
        /// strRtspUrl in this file do not take it.
        /// </summary>
        private Object lockObject = new object();
        /// <summary>
        /// strRtspUrl is the URL waiting for the VLC thread, cleared once played. strCurRtspUrl is
        /// the URL last started, given to a newly opened pop-out. SubIsPreview is true while the
        /// pop-out shows the stream, and it keeps the built-in player from starting.
        /// </summary>
        private string strRtspUrl = "";
        private string strCurRtspUrl = "";
        private bool SubIsPreview = false;

        // Main View Button Brush
        Brush ViewBtnBack = new SolidColorBrush(Color.FromArgb(255, 0, 78, 144));

        /// <summary>
        /// The highlighted sub-view button; the next button click paints it back with ViewBtnBack.
        /// </summary>
        System.Windows.Controls.Button SelectedBtn;
        /// <summary>
        /// Custom editor window, null while none is open. SendClose resets it so a later click can
        /// open a new one.
        /// </summary>
        DeviceEditor deviceEditor = null;

        /// <summary>
        /// The player and its MediaPlayer are created before vlcThread starts, because the thread
        /// may call MediaPlayer on any pass. HttpConnector gets this window before the search
        /// started by the radio button can produce replies.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            SelectedBtn = btn_View_IPSetting;
            btn_View_IPSetting.Background = Brushes.Gray;

            this.MaxHeight = SystemParameters.WorkArea.Height;
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;

            mainWindowModel = new MainWindowModel();
            this.DataContext = mainWindowModel;

            connector = new Connector(this);

            iPSettingView = new IPSettingView(this);
            iPSettingView.SetConnector(connector);

            
            changePasswordView = new PasswordView(this);
            fwUpdateView = new FwUpdateView(this);
            viewHideWindow = new ViewHideWindow();
            systemInfoView = new SystemInfoView(this);
            deviceSetupView = new DeviceSetupView(this);
            scriptExcutionView = new ScriptExcutionView(this);
            timeSettingView = new TimeSettingView(this);
            networkSettingView = new NetworkSettingView(this);
            motionSensorView = new MotionSensorView(this);
            systemView = new SystemSetupView(this);
            aiboxSetupView = new AiBoxSetUpView(this);

            HttpConnector.mainWindow = this;
            
            Sub_previewView = new PreviewView(this);

            // The IP setting view is shown first, matching the button highlighted above. No device
            // is selected yet, so the view gets null.
            SelectView(SUBVIEW.IPSETTING);

            // Location of libvlc.dll and in sub folders depending on processor architecture 
            var vlcLibDirectory = new DirectoryInfo(Path.Combine(new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));

            VlcViewControl.SourceProvider.CreatePlayer(vlcLibDirectory);
            VlcViewControl.SourceProvider.MediaPlayer.Playing += MediaPlayer_Playing;
            
            // Set NIC Information
            mainWindowModel.SetNicList(connector.GetNicList());

            AccountID.Text = "ADMIN";
            AccountPass.Password = "1234";

            rb_DeviceLoadType_Local.IsChecked = true;

            // vlcThread is a foreground thread, so the process keeps running while its loop runs.
            // Window_Closing ends the loop by clearing bRunProgram.
            vlcThread = new Thread(VlcViewThread);
            vlcThread.Start();

            // Channel numbers 1..32 for the recorder preview. UpdatePreviewAddr uses SelectedIndex
            // (0..31), not the displayed number, when it builds the URL. The first channel starts
            // selected.
            List<int> chList = new List<int>();
            for (int i = 1; i <= 32; i++)
            {
                chList.Add(i);
            }

            cb_PreviewCh.ItemsSource = chList;
            cb_PreviewCh.SelectedIndex = 0;

            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            tb_ProgramName.Text = string.Format("iDevice Manager - ({0})", version);
        }


        /// <summary>
        /// Polling loop that makes every player call. On each 10 ms pass it first handles a stop
        /// request, then starts playback if a URL is waiting, preview mode is on and the pop-out
        /// does not hold the stream. The fields it reads are written by the UI thread and by
        /// SetAiBoxRtspPort's worker threads.
        /// </summary>
        private void VlcViewThread()
        {
            while (bRunProgram)
            {
                Thread.Sleep(10);

                // The URL is read before the stop check: a selection sets the stop flag before the
                // URL, so a new URL read here is never stopped after it plays.
                string strPlayUrl = strRtspUrl;
                if (bPreviewStop)
                {
                    // The flag is cleared after Stop, so one request stops the player once.
                    VlcViewControl.SourceProvider.MediaPlayer.Pause();
                    VlcViewControl.SourceProvider.MediaPlayer.Stop();
                    bPreviewStop = false;
                }

                // While the pop-out holds the stream, a waiting URL stays unplayed here;
                // ClosePreviewView later replaces it with the pop-out's URL.
                if (!strPlayUrl.Equals("") && bPreview && !SubIsPreview)
                {
                    VlcViewControl.SourceProvider.MediaPlayer.Play(new Uri(strPlayUrl));
                    // Remember what is playing before clearing the request so the pop-out can
                    // reuse it. A URL set since the read stays pending.
                    strCurRtspUrl = strPlayUrl;
                    Interlocked.CompareExchange(ref strRtspUrl, "", strPlayUrl);
                }
            }
        }
        /// <summary>
        /// DragMove returns when the button is released, and then a double-click toggles maximize.
        /// </summary>
        private void TitleBar_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
            if (e.ClickCount >= 2)
            {
                this.Maximize();
            }
        }

        private void Button_Exit_Click(Object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Maximizing also sets WindowStyle.None, and the size is limited by the MaxHeight and
        /// MaxWidth set in the constructor. Going back only sets WindowState to Normal.
        /// </summary>
        private void Maximize()
        {
            if (_WindowMaxmize == 0)
            {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                _WindowMaxmize = 1;
            }
            else
            {
                this.WindowState = WindowState.Normal;
                _WindowMaxmize = 0;
            }
        }

        private void ButtonMinimize_Click(Object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ButtonMaxmize_Click(Object sender, RoutedEventArgs e)
        {
            Maximize();
        }

        /// <summary>
        /// Fills the content grid with one sub-view and hands it the current selection. While
        /// preview mode is on the grid holds viewHideWindow, so this returns at once and
        /// m_selectSubView stays unchanged. btn_Preview_Click calls it again with m_selectSubView
        /// when preview turns off. The button handlers repaint their button before calling, so the
        /// highlight can move while the view stays.
        /// </summary>
        private void SelectView(SUBVIEW nSelected)
        {
            if (bPreview) return;

            GridContent.Children.Clear();

            m_selectSubView = nSelected;

            switch (nSelected)
            {
                case SUBVIEW.IPSETTING:
                    GridContent.Children.Add(iPSettingView);
                    iPSettingView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.PASSWORD:
                    GridContent.Children.Add(changePasswordView);
                    changePasswordView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.FIRMWARE:
                    GridContent.Children.Add(fwUpdateView);
                    fwUpdateView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.SYSTEMINFO:
                    GridContent.Children.Add(systemInfoView);
                    systemInfoView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.DEVICESETUP:
                    GridContent.Children.Add(deviceSetupView);
                    deviceSetupView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.SCRIPT_EXCUTION:
                    GridContent.Children.Add(scriptExcutionView);
                    scriptExcutionView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.TIMESETTING:
                    GridContent.Children.Add(timeSettingView);
                    timeSettingView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.NETWORK:
                    GridContent.Children.Add(networkSettingView);
                    networkSettingView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.MOTIONSENSOR:
                    GridContent.Children.Add(motionSensorView);
                    motionSensorView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.SYSTEM:
                    GridContent.Children.Add(systemView);
                    systemView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                case SUBVIEW.AIBOX:
                    GridContent.Children.Add(aiboxSetupView);
                    aiboxSetupView.SetSelectedDevice(m_selectedDeviceinfo);
                    break;
                default:
                    break;
            }
        }
        private void chkDeviceSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            mainWindowModel.DeviceAllCheck(true);
        }

        private void chkDeviceSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            mainWindowModel.DeviceAllCheck(false);
        }

        /// <summary>
        /// Search callback. It adds the found device to the model, then looks it up again by IP, so
        /// the info requests are sent for the record that the model holds.
        /// </summary>
        public void AddDeviceInfoCallBack(DEVICE_INFO deviceInfo)
        {
            this.mainWindowModel.AddDeviceList(deviceInfo);
            UpdateDeviceInfo(this.mainWindowModel.GetDeviceInfo(deviceInfo.ip));
        }


        private static void MediaPlayer_Playing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only ends the VLC loop and stops new log lines; the close itself goes ahead.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.bRunProgram = false;
        }

        public List<LIST_DEVICEINFO> GetCheckedDevice()
        {
            return mainWindowModel.GetCheckedDevice();
        }

        private void CB_NicList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CB_NicList.SelectedItem == null) return;

            NicData nicData = CB_NicList.SelectedItem as NicData;

            if (nicData == null) return;

            // The entry whose text contains "Any IPv4" is sent to the connector as "0", and any
            // other entry sends its own address. Either way the list is cleared and a new search
            // starts on the chosen interface.
            if (nicData.strIP.Contains("Any IPv4"))
                connector.SetNicSelectedIP("0");
            else
                connector.SetNicSelectedIP(nicData.strIP);

            mainWindowModel.SetIPlistClear();
            connector.ConDeviceSearch();
        }

        public Interface.DEVICE_INFO GetDeviceInfo(string strIP)
        {
            return mainWindowModel.GetDeviceNetworkInfo(strIP);
        }

        public void DeleteDeviceItem(string strMacAddr)
        {
            mainWindowModel.DeleteDeviceItem(strMacAddr);
        }

        /// <summary>
        /// The device's own ID wins; a null or empty ID, or no device, falls back to the account
        /// box. For example, a CSV row with an empty ID column uses the box text.
        /// </summary>
        public string GetAccountID(LIST_DEVICEINFO deviceInfo)
        {
            string strId = this.strAccountID;

            if (deviceInfo != null)
            {
                if (!string.IsNullOrEmpty(deviceInfo.ID))
                {
                    strId = deviceInfo.ID;
                }
            }

            return strId;
        }

        /// <summary>
        /// Same rule for the password: the device's strPasswd first, then the account box.
        /// </summary>
        public string GetAccountPass(LIST_DEVICEINFO deviceInfo)
        {
            string strPasswd = this.strAccountPasswd;

            if (deviceInfo != null)
            {
                if (!string.IsNullOrEmpty(deviceInfo.strPasswd))
                {
                    strPasswd = deviceInfo.strPasswd;
                }
            }
           
            return strPasswd;
        }

        /// <summary>
        /// With Ctrl held, flips the Selected flag of the first selected item. That flag is
        /// separate from the ListView's own selection.
        /// </summary>
        private void DeviceListView_Selected(object sender, RoutedEventArgs e)
        {
            LIST_DEVICEINFO Deviceinfo = (LIST_DEVICEINFO)DeviceListView.SelectedItems[0];

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Deviceinfo.Selected)
                {
                    Deviceinfo.Selected = false;
                }
                else
                {
                    Deviceinfo.Selected = true;
                }
            }
        }

        /// <summary>
        /// On a selection change: ask the VLC thread to stop the current stream, build the new
        /// preview URL, then update m_selectedDeviceinfo and the visible sub-view.
        /// UpdatePreviewAddr reads the list's selection, not m_selectedDeviceinfo, so the order of
        /// these two steps does not change the URL.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ListView)sender).SelectedIndex < 0) return;

            LIST_DEVICEINFO Deviceinfo = (LIST_DEVICEINFO)DeviceListView.SelectedItems[0];
            bPreviewStop = true;

            UpdatePreviewAddr();

            m_selectedDeviceinfo = Deviceinfo;

            switch (m_selectSubView)
            {
                case SUBVIEW.IPSETTING:iPSettingView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.PASSWORD:changePasswordView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.FIRMWARE: fwUpdateView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.SYSTEMINFO: systemInfoView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.DEVICESETUP: deviceSetupView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.SCRIPT_EXCUTION: scriptExcutionView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.TIMESETTING:timeSettingView.SetSelectedDevice(m_selectedDeviceinfo);break;
                case SUBVIEW.NETWORK: networkSettingView.SetSelectedDevice(m_selectedDeviceinfo); break;
                case SUBVIEW.MOTIONSENSOR: motionSensorView.SetSelectedDevice(m_selectedDeviceinfo); break;
                case SUBVIEW.SYSTEM: systemView.SetSelectedDevice(m_selectedDeviceinfo); break;
                case SUBVIEW.AIBOX: aiboxSetupView.SetSelectedDevice(m_selectedDeviceinfo); break;
            }

            // An open custom editor also follows the selection.
            if (deviceEditor != null)
            {
                deviceEditor.SelectItem(m_selectedDeviceinfo);
            }
        }


        /// <summary>
        /// Opens the device's web page on double-click; double-clicks outside a fixed region of the
        /// window are ignored. AI boxes open through the shell's default handler for the URL. Other
        /// types start iexplore.exe from Program Files with the URL as its argument.
        /// </summary>
        private void DeviceListView_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            if (DeviceListView.SelectedIndex < 0) return;

            Point p = e.GetPosition(this);
            if (p.X < 42 || p.Y < 415) return;

            LIST_DEVICEINFO Deviceinfo = (LIST_DEVICEINFO)DeviceListView.SelectedItems[0];
            string strPreviewAddr = string.Format("{0}://{1}:{2}", Define.GetHttpType(Deviceinfo.nHttpType), Deviceinfo.IPADDR, Deviceinfo.HTTPPort);

            if (Deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX)
            {
                Process.Start(strPreviewAddr);
            }
            else
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                string exe = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Internet Explorer\iexplore.exe";
                process.StartInfo = new System.Diagnostics.ProcessStartInfo(exe, strPreviewAddr);
                process.Start();
            }
        }

        /// <summary>
        /// Builds the RTSP URL for the selected device and publishes it to strRtspUrl for the VLC
        /// thread and to the pop-out. The channel box is enabled only for recorders. No URL is
        /// built unless the PING text contains "ok", compared in lower case. Camera and recorder
        /// URLs are built on the UI thread. The AI box URL is built on a new thread, because it may
        /// need an HTTP query first. Credentials go into the user-info part of the URL.
        /// </summary>
        private void UpdatePreviewAddr()
        {
            if (DeviceListView.SelectedIndex < 0) return;

            LIST_DEVICEINFO Deviceinfo = (LIST_DEVICEINFO)DeviceListView.SelectedItems[0];

            // vend holds the device type at index 2; a record without vend is skipped, and the
            // channel box keeps its state.
            if (Deviceinfo.mDeviceData.vend == null)
            {
                return;
            }

            if (Deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
            {
                cb_PreviewCh.IsEnabled = true;
            }
            else
            {
                cb_PreviewCh.IsEnabled = false;
            }

            if (Deviceinfo.PING == null) return;
            if (!Deviceinfo.PING.ToLower().Contains("ok")) return;

            if (Deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
            {
                // Only a search reply gives a camera its RTSP port; others use RTSP's standard one.
                if (Deviceinfo.RtspPort == 0) Deviceinfo.RtspPort = 554;
                string strBrand = "";
                // The "PRIVAZA" brand value selects the /gnz_media/second path. All other cameras
                // use /live/second.
                if (Deviceinfo.mDeviceInfo.TryGetValue("brand", out strBrand) && strBrand.Equals("PRIVAZA"))
                {
                    strRtspUrl = string.Format("rtsp://{0}:{1}@{2}:{3}/gnz_media/second", GetAccountID(Deviceinfo), GetAccountPass(Deviceinfo), Deviceinfo.IPADDR, Deviceinfo.RtspPort);
                }
                else
                {
                    strRtspUrl = string.Format("rtsp://{0}:{1}@{2}:{3}/live/second", GetAccountID(Deviceinfo), GetAccountPass(Deviceinfo), Deviceinfo.IPADDR, Deviceinfo.RtspPort);
                }
                Sub_previewView.SetRtspAddr(strRtspUrl);
            }
            else if (Deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
            {
                // The channel is appended as the zero-based SelectedIndex, e.g. channel "1" in the
                // box gives ".../live/second0".
                strRtspUrl = string.Format("rtsp://{0}:{1}@{2}:{3}/live/second{4}", GetAccountID(Deviceinfo), GetAccountPass(Deviceinfo), Deviceinfo.IPADDR, Deviceinfo.RtspPort, cb_PreviewCh.SelectedIndex);
                Sub_previewView.SetRtspAddr(strRtspUrl);
            } 
            else if (Deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX)
            {
                // A new thread for each call; when the port is already known it only builds the
                // URL.
                Thread thread = new Thread(() => SetAiBoxRtspPort(Deviceinfo));
                thread.Start();
            }
        }

        /// <summary>
        /// Runs off the UI thread. While RtspPort is 0 it asks the box for its ports over HTTP with
        /// digest auth. If the request fails or the reply is not JSON, it returns without setting a
        /// URL, so the preview stays as it was. An https value overwrites HTTPPort, so later
        /// requests to this box use it. A reply without rtsp leaves RtspPort at 0, and the
        /// /live/ch0 URL is built with port 0.
        /// </summary>
        private void SetAiBoxRtspPort(LIST_DEVICEINFO Deviceinfo)
        {
            // AI BOX : Get RTSP Port
            if (Deviceinfo.RtspPort == 0)
            {
                string strResult = "";
                string strURL = string.Format("{0}://{1}:{2}/{3}", Define.GetHttpType(Deviceinfo.nHttpType), Deviceinfo.IPADDR, Deviceinfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_PORT));
                if (!HttpConnector.HttpInterfaceRun(new DeviceManager.Model.HttpSenderModel
                {
                    type = HTTP_GET_CGI.SET_ADBOX_PORT,
                    strUri = strURL,
                    strID = GetAccountID(Deviceinfo),
                    strPasswd = GetAccountPass(Deviceinfo),
                    httpType = HTTP_TYPE.GET,
                    HeaderTable = null,
                    httpConType = HTTP_CONTYPE.JSON,
                    httpAuth = HTTP_AUTH.DIGEST
                }, ref strResult))
                {
                    return;
                }

                JObject json_return;
                try
                {
                    json_return = JObject.Parse(strResult);
                }
                catch
                {
                    // A reply that is no JSON sets no URL either.
                    return;
                }

                if (json_return["https"] != null)
                {
                    Deviceinfo.HTTPPort = (int)json_return["https"];
                }
                if (json_return["rtsp"] != null)
                {
                    Deviceinfo.RtspPort = (int)json_return["rtsp"];
                }
            }

            lock(lockObject)
            {
                strRtspUrl = string.Format("rtsp://{0}:{1}@{2}:{3}/live/ch0", GetAccountID(Deviceinfo), GetAccountPass(Deviceinfo), Deviceinfo.IPADDR, Deviceinfo.RtspPort);
                Sub_previewView.SetRtspAddr(strRtspUrl);
            }
        }

        /// <summary>
        /// Header and direction of the last sort; clicking the same header again reverses the
        /// direction.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Sorts the device list by the clicked column. The key is the column's binding path, or
        /// the header text when there is no binding. For example, two clicks on a column bound to
        /// IPADDR sort by IPADDR ascending, then descending. Padding headers and columns with
        /// neither key are ignored. The arrow template moves from the old header to the clicked
        /// one.
        /// </summary>
        private void gridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;

                    if (headerClicked != _lastHeaderClicked)
                        direction = ListSortDirection.Ascending;
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                            direction = ListSortDirection.Descending;
                        else
                            direction = ListSortDirection.Ascending;
                    }

                    string header = (headerClicked.Column.DisplayMemberBinding as Binding)?.Path.Path ?? headerClicked.Column.Header as string;

                    if (header == null)
                        return;

                    Sort(header, direction); //ListView 정렬 함수

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    //Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }


                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        /// <summary>
        /// Clears any earlier sort on the default collection view first, so only one column is
        /// sorted at a time.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(DeviceListView.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        public void PingResult(string strIP, bool bAlive)
        {
            mainWindowModel.PingResult(strIP, bAlive);
        }

        public void SetStatus(string strIP, string Status)
        {
            mainWindowModel.SetStatus(strIP, Status);
        }

        /// <summary>
        /// Can be called from any thread: the formatting and the insert run on the UI dispatcher,
        /// queued by BeginInvoke so the caller does not wait. The timestamp is taken when the
        /// queued action runs, and newest lines go to the top. A failed login logs as "&lt;time&gt;
        /// ERROR [ip] - [SETUP] Login Fail".
        /// </summary>
        public void LogView(LOGLEVEL nLevel, string strSubject, string strIP, string strLog)
        {
            if (!bRunProgram) return;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                string strLOGTYPE = "";
                if (LOGLEVEL.ERROR == nLevel)
                {
                    strLOGTYPE = "ERROR";
                }
                else if (LOGLEVEL.ALERT == nLevel)
                {
                    strLOGTYPE = "ALERT";
                }
                else if (LOGLEVEL.INFO == nLevel)
                {
                    strLOGTYPE = "INFO";
                }
                else
                {
                    strLOGTYPE = "etc";
                }

                string strLogString = string.Format("{0} {1} [{2}] - [{3}] {4}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), strLOGTYPE, strIP, strSubject, strLog);
                lb_Log.Items.Insert(0, strLogString);
            }));
        }


        /// <summary>
        /// Each sub-view button paints the previous button back, highlights itself, then calls
        /// SelectView. The highlight moves even when preview mode blocks the switch.
        /// </summary>
        private void button_subview_ipsetting(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_IPSetting.Background = Brushes.Gray;
            SelectedBtn = btn_View_IPSetting;
            SelectView(SUBVIEW.IPSETTING);
        }

        private void button_subview_password(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_PASSWD.Background = Brushes.Gray;
            SelectedBtn = btn_View_PASSWD;
            SelectView(SUBVIEW.PASSWORD);
        }

        private void button_subview_firmware(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_FWUPDATE.Background = Brushes.Gray;
            SelectedBtn = btn_View_FWUPDATE;
            SelectView(SUBVIEW.FIRMWARE);
        }

        private void button_subview_systeminfo(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_SYSTEMINFO.Background = Brushes.Gray;
            SelectedBtn = btn_View_SYSTEMINFO;
            SelectView(SUBVIEW.SYSTEMINFO);
        }

        private void button_subview_devicesetup(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_SETUP.Background = Brushes.Gray;
            SelectedBtn = btn_View_SETUP;
            SelectView(SUBVIEW.DEVICESETUP);
        }

        private void button_subview_timesetting(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_TIMESETTING.Background = Brushes.Gray;
            SelectedBtn = btn_View_TIMESETTING;
            SelectView(SUBVIEW.TIMESETTING);
        }

        private void btn_View_NETWORK_Click(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_NETWORK.Background = Brushes.Gray;
            SelectedBtn = btn_View_NETWORK;
            SelectView(SUBVIEW.NETWORK);
        }

        private void btn_View_MOTIONSENSOR_Click(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_MOTIONSENSOR.Background = Brushes.Gray;
            SelectedBtn = btn_View_MOTIONSENSOR;
            SelectView(SUBVIEW.MOTIONSENSOR);
        }

        private void button_subview_system(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_SYSTEM.Background = Brushes.Gray;
            SelectedBtn = btn_View_SYSTEM;
            SelectView(SUBVIEW.SYSTEM);
        }

        private void button_subview_aibox(Object sender, RoutedEventArgs e)
        {
            SelectedBtn.Background = ViewBtnBack;
            btn_View_AIBOX.Background = Brushes.Gray;
            SelectedBtn = btn_View_AIBOX;
            SelectView(SUBVIEW.AIBOX);
        }


        /// <summary>
        /// The fallback ID is updated on every change, so requests sent after an edit use the new
        /// text.
        /// </summary>
        private void AccountID_TextChanged(object sender, TextChangedEventArgs e)
        {
            strAccountID = AccountID.Text;
        }

        private void AccountPassword_TextChanged(object sender, RoutedEventArgs e)
        {
            strAccountPasswd = AccountPass.Password;
        }

        /// <summary>
        /// A channel change only rebuilds the recorder URL; it does not set bPreviewStop first.
        /// </summary>
        private void cb_PreviewCh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePreviewAddr();
        }

        /// <summary>
        /// Left Ctrl flips the Selected flag of the clicked item. Left Shift with an anchor from
        /// button-down flips every item from the earlier of the two, in list order, through the
        /// later one, both ends included. For example, anchor at row 2 and click at row 5 flips
        /// rows 2, 3, 4 and 5 once each. Items are matched by MACADDR, so rows with the same MAC
        /// count as one.
        /// </summary>
        private void DeviceListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DeviceListView.SelectedItems.Count > 0)
            {
                LIST_DEVICEINFO Deviceinfo = (LIST_DEVICEINFO)DeviceListView.SelectedItems[0];

                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if(Deviceinfo.Selected)
                    {
                        Deviceinfo.Selected = false;
                    }
                    else
                    {
                        Deviceinfo.Selected = true;
                    }
                }
                if (Keyboard.IsKeyDown(Key.LeftShift) && shiftDeviceinfo != null)
                {
                    bool bSelect = false;

                    LIST_DEVICEINFO first = null;
                    LIST_DEVICEINFO second = null;

                    foreach(LIST_DEVICEINFO deviceinfo in this.DeviceListView.Items)
                    {
                        if(deviceinfo.MACADDR.Equals(shiftDeviceinfo.MACADDR))
                        {
                            first = shiftDeviceinfo;
                            second = Deviceinfo;
                            break;
                        }
                        else if (deviceinfo.MACADDR.Equals(Deviceinfo.MACADDR))
                        {
                            first = Deviceinfo;
                            second = shiftDeviceinfo;
                            break;
                        }
                    }

                    if (first != null && second != null)
                    {
                        foreach (LIST_DEVICEINFO deviceinfo in this.DeviceListView.Items)
                        {
                            if (deviceinfo.MACADDR.Equals(first.MACADDR))
                            {
                                bSelect = true;
                            }
                            if (deviceinfo.MACADDR.Equals(second.MACADDR))
                            {
                                bSelect = false;
                                if (deviceinfo.Selected)
                                {
                                    deviceinfo.Selected = false;
                                }
                                else
                                {
                                    deviceinfo.Selected = true;
                                }
                            }
                            if (bSelect)
                            {
                                if (deviceinfo.Selected)
                                {
                                    deviceinfo.Selected = false;
                                }
                                else
                                {
                                    deviceinfo.Selected = true;
                                }
                            }
                        } // foreach
                    } // if (first != null && second != null)
                }
            }
        }

        /// <summary>
        /// Anchor for shift selection. It is set on button-down while left Shift is held and keeps
        /// that item until the next shift press.
        /// </summary>
        LIST_DEVICEINFO shiftDeviceinfo = null;
        private void DeviceListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DeviceListView.SelectedItems.Count > 0)
            {
                LIST_DEVICEINFO Deviceinfo = (LIST_DEVICEINFO)DeviceListView.SelectedItems[0];

                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    shiftDeviceinfo = Deviceinfo;
                }
            }
        }


        /// <summary>
        /// Manual and CSV additions go through here. When AddDevice returns false, a box reports a
        /// same IP and no info requests are sent.
        /// </summary>
        public void AddDeviceList(LIST_DEVICEINFO deviceInfo)
        {
            if(!mainWindowModel.AddDevice(deviceInfo))
            {
                MessageBox.Show("Same IP exists");
                return;
            }

            UpdateDeviceInfo(deviceInfo);
        }
        /// <summary>
        /// The removed record takes the selected device's type byte before RemoveDevice, so
        /// m_selectedDeviceinfo must not be null when this is called.
        /// </summary>
        public void DelDeviceList(LIST_DEVICEINFO deviceInfo)
        {
            deviceInfo.mDeviceData.vend[2] = m_selectedDeviceinfo.mDeviceData.vend[2];
            mainWindowModel.RemoveDevice(deviceInfo);
        }
        public void EditDeviceList(LIST_DEVICEINFO deviceInfo)
        {
            mainWindowModel.EditDevice(deviceInfo);
            UpdateDeviceInfo(deviceInfo);
        }

        /// <summary>
        /// Sends the info queries for one device by its type byte: four for a camera, two for a
        /// recorder, one for an AI box, and none for other values. The replies arrive through
        /// CallHttpInfo. A ping thread starts for every device whatever its type, and the list
        /// scrolls to its last item.
        /// </summary>
        private void UpdateDeviceInfo(LIST_DEVICEINFO deviceInfo)
        {
            string strURL = string.Format("{0}://{1}:{2}", Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort);

            if (deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
            {   // Camera
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SETUP_SYSTEM_INFO, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SETUP_VIDEO_INSTALL, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SETUP_VIDEO_CODEC, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SN, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
            }
            else if (deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
            {   // DVR/NVR
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.GET_NVR_SYSTEMINFO, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.GET_NVR_NETWORKINFO, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
            }
            else if(deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX)
            {   // AI BOX
                // AI boxes get SETUP_SYSTEM_INFO, so their reply goes through the camera helper in
                // CallHttpInfo.
                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SETUP_SYSTEM_INFO, strURL, "", GetAccountID(deviceInfo), GetAccountPass(deviceInfo), DeviceManager.Interface.HTTP_TYPE.GET, "");
            }

            DeviceManager.Interface.PingTester.PingTestThread(deviceInfo.IPADDR, this);

            DeviceListView.ScrollIntoView(DeviceListView.Items[DeviceListView.Items.Count - 1]);
        }

        /// <summary>
        /// Manual search: clears the list and starts a new search on the current interface.
        /// </summary>
        private void button_DeviceSearch(Object sender, RoutedEventArgs e)
        {
            mainWindowModel.SetIPlistClear();
            connector.ConDeviceSearch();
        }

        /// <summary>
        /// Called when the editor closes, so that button_customEditor can create a new one.
        /// </summary>
        public void SendClose(Define.VIEWTYPE viewType)
        {
            if (viewType == Define.VIEWTYPE.CUSTOM_EDITOR)
            {
                deviceEditor = null;
            }
        }

        /// <summary>
        /// Only one editor at a time; clicking again while it is open does nothing.
        /// </summary>
        public void button_customEditor(Object sender, RoutedEventArgs e)
        {
            if (deviceEditor == null)
            {
                deviceEditor = new DeviceEditor(this);
                deviceEditor.Topmost = true;
                deviceEditor.SetInit(m_selectedDeviceinfo);
                deviceEditor.Show();
            }
        }

        /// <summary>
        /// Writes one row per list item in view order, in the columns LoadList reads: IP, port,
        /// scheme number, type byte, ID, password. The default file name carries the local time as
        /// yyyyMMdd_HHmmss.
        /// </summary>
        private void button_UserListSave(Object sender, RoutedEventArgs e)
        {
            string strNowFileName = string.Format("DeviceList_{0}.csv", DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            SaveFileDialog csvDlg = new SaveFileDialog();
            csvDlg.Filter = "Device List File (*.csv) | *.csv; ";
            csvDlg.FileName = strNowFileName;

            if (csvDlg.ShowDialog() == true)
            {
                using (StreamWriter writer = new StreamWriter(csvDlg.FileName))
                {
                    writer.WriteLine("IP,HTTP PORT,\"Http Type(http: 0, https: 1)\",\"ITEMTYPE(0:CAMERA, 1:DVR / NVR, 2:AIBOX)\",ID,Password");

                    foreach (LIST_DEVICEINFO deviceinfo in this.DeviceListView.Items)
                    {
                        writer.WriteLine(string.Format("{0},{1},{2},{3},{4},{5}", deviceinfo.IPADDR, deviceinfo.HTTPPort, deviceinfo.nHttpType, deviceinfo.mDeviceData.vend[2], deviceinfo.ID, deviceinfo.strPasswd));
                    }

                    writer.Close();
                }
            }
        }

        private void button_UserListLoad(Object sender, RoutedEventArgs e)
        {
            OpenFileDialog txtDlg = new OpenFileDialog();
            txtDlg.Title = "Device List File Select";
            txtDlg.FileName = "*.csv";
            txtDlg.Filter = "Device List File (*.csv) | *.csv; ";

            if (txtDlg.ShowDialog() == true)
            {
                this.m_strDeviceCsvFileName = System.IO.Path.GetFullPath(txtDlg.FileName);
                LoadList(this.m_strDeviceCsvFileName);
            }
        }

        /// <summary>
        /// Replaces the whole list with the file's rows, skipping the first line as a header. Each
        /// row is split on comma or tab, columns are taken by position, and missing trailing
        /// columns keep their defaults. Rows go through AddDeviceList, which queries each device.
        /// Any exception, such as a port that is not a number, stops the load at that row with a
        /// message box, and earlier rows stay in the list.
        /// </summary>
        public void LoadList(string strfile)
        {
            int i = 0;

            if (string.IsNullOrEmpty(strfile)) return;

            mainWindowModel.ClearList();

            System.IO.StreamReader file = null;
            try
            {
                string line;
                file = new System.IO.StreamReader(strfile, Encoding.Default);

                // Tab is accepted as well as comma; '\n' never appears, because ReadLine strips
                // line ends.
                char[] delimiterChars = { '\n', '\t' , ','};

                while ((line = file.ReadLine()) != null)
                {
                    System.Console.WriteLine(line);
                    i++;

                    if (i == 1) continue;

                    string[] words = line.Split(delimiterChars);

                    LIST_DEVICEINFO deviceinfo = new LIST_DEVICEINFO();

                    if (words.Length >= 1)
                    {
                        deviceinfo.IPADDR = words[0];
                    }
                    if (words.Length >= 2)
                    {
                        // Column 3, the type, picks the field: 0 (or none) http, otherwise https.
                        // HTTPPort is always set below.
                        if (words.Length < 3 || Convert.ToInt32(words[2]) == 0)
                        {
                            deviceinfo.nHttpPort = Convert.ToInt32(words[1]);
                        }
                        else
                        {
                            deviceinfo.nHttpsPort = Convert.ToInt32(words[1]);
                        }

                        deviceinfo.HTTPPort = Convert.ToInt32(words[1]);
                    }
                    if (words.Length >= 3)
                    {
                        deviceinfo.nHttpType = Convert.ToInt32(words[2]);

                        if (deviceinfo.nHttpType == 0)
                        {
                            deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTP;
                        }
                        else
                        {
                            deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTPS;
                        }
                    }
                    if (words.Length >= 4)
                    {
                        // The type column is cast to a byte; the header written by the save
                        // handler lists 0 for camera, 1 for recorder and 2 for AI box. A value
                        // matching no type keeps the default label and gets no info queries.
                        deviceinfo.mDeviceData.vend[2] = (byte)Convert.ToInt32(words[3]);
                        if (deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
                        {
                            deviceinfo.DEVICETYPE = Define.DEVICE_TYPE_CAMERA;
                        }
                        else if (deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
                        {
                            deviceinfo.DEVICETYPE = Define.DEVICE_TYPE_DVR;
                        }
                        else if (deviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX)
                        {
                            deviceinfo.DEVICETYPE = Define.DEVICE_TYPE_AIBOX;
                        }

                    }
                    if (words.Length >= 5)
                    {
                        deviceinfo.ID = words[4];
                    }
                    if (words.Length >= 6)
                    {
                        deviceinfo.strPasswd = words[5];

                        // A non-empty password is only shown masked. An empty password leaves
                        // PASSWORD unchanged, and GetAccountPass then uses the box.
                        if (!string.IsNullOrEmpty(deviceinfo.strPasswd))
                        {
                            deviceinfo.PASSWORD = "****";
                        }
                    }

                    this.AddDeviceList(deviceinfo);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Local mode enables the local button, disables the list button, clears the list and
        /// searches the network again each time it is checked.
        /// </summary>
        private void rb_Checked_DeviceLoadType_Local(object sender, RoutedEventArgs e)
        {
            btn_DeviceLoadType_Local.IsEnabled = true;
            btn_DeviceLoadType_List.IsEnabled = false;

            Define.gDeviceSerchMode = Define.DeviceSearchType.LOCAL;

            this.mainWindowModel.SetIPlistClear();
            this.connector.ConDeviceSearch();
        }

        /// <summary>
        /// List mode clears the list and waits for a file; no search is started.
        /// </summary>
        private void rb_Checked_DeviceLoadType_List(object sender, RoutedEventArgs e)
        {
            btn_DeviceLoadType_Local.IsEnabled = false;
            btn_DeviceLoadType_List.IsEnabled = true;

            Define.gDeviceSerchMode = Define.DeviceSearchType.FILE_LIST;

            mainWindowModel.ClearList();
        }

        private void btn_DeviceReload_Click(object sender, RoutedEventArgs e)
        {
            UpdateDeviceLIst();
        }

        /// <summary>
        /// Reload repeats whichever mode is active; in list mode with no loaded file it does
        /// nothing.
        /// </summary>
        public void UpdateDeviceLIst()
        {
            if (rb_DeviceLoadType_Local.IsChecked == true)
            {
                this.mainWindowModel.SetIPlistClear();
                this.connector.ConDeviceSearch();
            }
            else
            {
                if (string.IsNullOrEmpty(this.m_strDeviceCsvFileName) != true)
                {
                    LoadList(this.m_strDeviceCsvFileName);
                }
            }
        }

        /// <summary>
        /// A double-click on the video opens the pop-out if none is loaded. The pop-out gets
        /// strCurRtspUrl, the URL last started, and takes over: SubIsPreview keeps the built-in
        /// player from starting, and bPreviewStop stops it.
        /// </summary>
        private void Grid_VLC_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (!Sub_previewView.IsLoaded)
                {
                    Sub_previewView = new PreviewView(this);
                    Sub_previewView.Topmost = true;
                    Sub_previewView.Show();
                    Sub_previewView.SetRtspAddr(strCurRtspUrl);
                    Sub_previewView.IsPreView(bPreview);
                    SubIsPreview = true;
                    bPreviewStop = true;
                }
            }
        }

        /// <summary>
        /// Same steps as the double-click on the video.
        /// </summary>
        private void PreviewNewView_Click(object sender, RoutedEventArgs e)
        {
            if (!Sub_previewView.IsLoaded)
            {   
                Sub_previewView = new PreviewView(this);
                Sub_previewView.Topmost = true;
                Sub_previewView.Show();
                Sub_previewView.SetRtspAddr(strCurRtspUrl);
                Sub_previewView.IsPreView(bPreview);
                SubIsPreview = true;
                bPreviewStop = true;
            }
        }

        /// <summary>
        /// Called by the pop-out when it closes, so the built-in player takes the stream back. The
        /// pop-out's current URL becomes the waiting URL, and the VLC thread plays it if preview
        /// mode is still on.
        /// </summary>
        public void ClosePreviewView()
        {
            SubIsPreview = false;
            bPreviewStop = false;
            strRtspUrl = Sub_previewView.GetPreviewURL();
        }

        /// <summary>
        /// Turning preview off clears the waiting URL, stops the player and restores the sub-view
        /// last chosen; SelectView works again because bPreview is already false. Turning it on
        /// hides the placeholder image, covers the sub-view area with viewHideWindow and builds the
        /// URL for the current selection. With nothing selected, no URL is set and nothing plays
        /// until a device is chosen.
        /// </summary>
        private void btn_Preview_Click(object sender, RoutedEventArgs e)
        {
            if (bPreview)
            {
                image_Preview.Visibility = Visibility.Visible;
                strRtspUrl = "";
                bPreview = false;
                bPreviewStop = true;
                Sub_previewView.IsPreView(bPreview);
                SelectView(m_selectSubView);
                btn_PreviewOnText.Text = "Preview OFF";
                btn_PreviewOnBlock.Fill = new SolidColorBrush(Colors.Black);
            }
            else
            {
                image_Preview.Visibility = Visibility.Collapsed;

                GridContent.Children.Clear();
                GridContent.Children.Add(viewHideWindow);
                bPreview = true;
                Sub_previewView.IsPreView(bPreview);
                UpdatePreviewAddr();
                btn_PreviewOnText.Text = "Preview ON";
                btn_PreviewOnBlock.Fill = new SolidColorBrush(Colors.Red);
            }
        }
    }
}
