/*
 * Runs a firmware update from one file to a list of checked devices and shows each device's
 * progress as a row in a window. The caller must call SetFwEtcInfo and SetFwList before the window
 * loads. Loading then reads the whole file into memory on a background thread, and the update
 * button starts a coordinator thread that filters devices by model name and starts one worker
 * thread per device. A shared semaphore lets at most 15 workers talk to devices at once, and every
 * worker reports through SetStatus, which posts the change to the UI thread and rewrites the
 * matching row. Camera and DVR devices go through a session login, single upload, run and
 * validation poll, while the third type uses a token-based chunked upload, run, progress poll and
 * reboot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Data;
using System.Threading;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;



using DeviceManager.Model;
using DeviceManager.Interface;
using System.Security.Policy;

namespace DeviceManager.View
{
    /// <summary>
    /// One row of the update list: the device address used to find the row and the status text
    /// shown for it.
    /// </summary>
    public class FwDeviceData
    {
        public string DeviceIP { get; set; }
        /// <summary>
        /// Written only on the UI thread by SetStatus; the class raises no change notification, so
        /// the list is refreshed after each write.
        /// </summary>
        public string UpdateState { get; set; }
    }

    public partial class MultiThreadStatusView : Window
    {
        /// <summary>
        /// Whole firmware image, filled by FileLoadThreadRun and then only read by every device
        /// worker; its length drives the chunking and the announced file size of the token-based
        /// update.
        /// </summary>
        private byte[] m_FirmwarefileByte = null;
        /// <summary>
        /// Path read by FileLoadThreadRun; set by SetFwEtcInfo.
        /// </summary>
        private string m_strFullfileName = null;
        /// <summary>
        /// Short file name: its text before the first dot is compared with each device's model, and
        /// it is sent as the upload file name.
        /// </summary>
        private string m_strfileName = null;
        /// <summary>
        /// Rows bound to FwUpdateList, one per non-null checked device, in list order.
        /// </summary>
        List<FwDeviceData> arrFwDeviceList = new List<FwDeviceData>();

        /// <summary>
        /// Upper bound on device workers in their network phase at once; workers over the limit
        /// block in WaitOne until another worker releases a slot.
        /// </summary>
        private static int _maximumThreads = 15;       // Resources allocated - replace 15 with your value as needed
        /// <summary>
        /// Static, so it is shared by all instances, and each constructor replaces it with a fresh
        /// semaphore holding all 15 slots.
        /// </summary>
        private static Semaphore _resourcePool = null; // object for pool of resources, uses semaphore as needed

        private MainWindow mainWindow = null;
        /// <summary>
        /// Devices set by SetFwList; this is the caller's list object itself, not a copy.
        /// </summary>
        private List<LIST_DEVICEINFO> m_arrCheckedList = null;

        public MultiThreadStatusView()
        {
            InitializeComponent();

            // Kept so worker threads can reach the log view and the account lookups.
            mainWindow = (MainWindow)Application.Current.MainWindow;
            _resourcePool = new Semaphore(_maximumThreads, _maximumThreads);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The read runs off the UI thread so a large file does not freeze the window; the
            // thread touches controls only through the dispatcher.
            Thread thread_FirmwareFileLoad = new Thread(() => { FileLoadThreadRun(); });
            thread_FirmwareFileLoad.Start();
        }

        private void FileLoadThreadRun()
        {
            // Both buttons are disabled until the bytes are in memory, so neither an update nor
            // the confirm close can start while the load is running.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FileLoadStaus.Text = "Wait - Loading file";
                btn_Corfirm.IsEnabled = false;
                btn_StartFirmwareUpdate.IsEnabled = false;
            }));

            // A read failure shows its reason, and the buttons stay disabled.
            try
            {
                m_FirmwarefileByte = File.ReadAllBytes(m_strFullfileName);
            }
            catch (Exception e)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => { FileLoadStaus.Text = e.Message; }));
                return;
            }

            // Posted after the read returns; actions posted at the same priority run in order, so
            // this always follows the "Wait" text.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FileLoadStaus.Text = "Firmware Update Ready";
                btn_Corfirm.IsEnabled = true;
                btn_StartFirmwareUpdate.IsEnabled = true;
            }));
        }

        // Confirm Button Clicked
        private void Btn_FwConfirm(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window; the button is enabled only after loading and again after
            // every worker has ended.
            Window.GetWindow(this).Close();
        }


        // Update Button Click
        private void Btn_FwUpdateBegin(object sender, RoutedEventArgs e)
        {
            // Both buttons stay disabled for the whole run and only Confirm is re-enabled at the
            // end, so a second run cannot start from this window.
            btn_Corfirm.IsEnabled = false;
            btn_StartFirmwareUpdate.IsEnabled = false;

            FileLoadStaus.Text = "Firmware Updating....";

            // The coordinator runs on its own thread because it blocks in Join until every device
            // worker finishes.
            Thread thread_FirmwarefwUpdateRun = new Thread(() => { FwUpdateThreadRun(); });
            thread_FirmwarefwUpdateRun.Start();
        }

        /// <summary>
        /// Coordinator for one update run: it walks the checked devices, marks and skips those that
        /// cannot take this file, starts a worker per remaining device and waits for all of them.
        /// Devices whose type is none of the three handled values get no thread and keep their
        /// "preparing" status.
        /// </summary>
        public void FwUpdateThreadRun()
        {
            // The model is the text before the first dot; for example a file named "ABC.1.2.bin"
            // gives "ABC".
            string[] strfilename = m_strfileName.Split('.');
            if (strfilename.Length == 0)
            {
                mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", "", "The file name of the selected file is invalid.");
                return;
            }

            // Holds only threads actually started, so the Join below waits for exactly those.
            List<Thread> threads = new List<Thread>();
            foreach (LIST_DEVICEINFO deviceInfo in m_arrCheckedList)
            {
                // A null entry has no row (see SetFwList) and is skipped.
                if (deviceInfo == null)
                {
                    continue;
                }

                // A device with no software version cannot be matched to a model, so it gets a
                // status and is passed over instead of updated.
                if (deviceInfo.SWVer == null)
                {
                    SetStatus(deviceInfo.IPADDR, "Pass[Not Model Version]");
                    continue;
                }

                // The third byte of the vendor data selects the update protocol; camera and DVR
                // share the session-based worker, the third type uses the token-based one.
                if (deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.CAMERA)
                {
                    string[] strSWVer = deviceInfo.SWVer.Split('.');
                    if (strSWVer.Length == 0)
                    {
                        SetStatus(deviceInfo.IPADDR, "No sw version information for the selected device.");
                        mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, "No sw version information for the selected device.");
                        continue;

                    }
                    // Exact, case-sensitive comparison of the first dot-separated parts: a device
                    // version "ABC.3.4" matches the file "ABC.1.2.bin", while "ABD.3.4" is
                    // rejected with both names shown in the row and the log.
                    if (strSWVer[0].Equals(strfilename[0]) == false)
                    {
                        SetStatus(deviceInfo.IPADDR, string.Format("The model name[{0}] of the file and the model name[{1}] of the device are different.", strfilename[0], strSWVer[0]));
                        mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, string.Format("The model name[{0}] of the file and the model name[{1}] of the device are different.", strfilename[0], strSWVer[0]));
                        continue;
                    }

                    // Each iteration captures its own deviceInfo, so every thread works on its own
                    // device entry; the thread is started before the next device is examined.
                    Thread thread_FwUpdate = new Thread(() => { FwUpdateDeviceThreadRun(deviceInfo); });
                    thread_FwUpdate.Start();
                    threads.Add(thread_FwUpdate);
                }
                else if (deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.DVR)
                {
                    string[] strSWVer = deviceInfo.SWVer.Split('.');
                    if (strSWVer.Length == 0)
                    {
                        SetStatus(deviceInfo.IPADDR, "No sw version information for the selected device.");
                        mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, "No sw version information for the selected device.");
                        continue;
                    }
                    if (strSWVer[0].Equals(strfilename[0]) == false)
                    {
                        SetStatus(deviceInfo.IPADDR, string.Format("The model name[{0}] of the file and the model name[{1}] of the device are different.", strfilename[0], strSWVer[0]));
                        mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, string.Format("The model name[{0}] of the file and the model name[{1}] of the device are different.", strfilename[0], strSWVer[0]));
                        continue;
                    }

                    Thread thread_FwUpdate = new Thread(() => { FwUpdateDeviceThreadRun(deviceInfo); });
                    thread_FwUpdate.Start();
                    threads.Add(thread_FwUpdate);
                }
                else if (deviceInfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.ADBOX) //Aibox
                {
                    string[] strSWVer = deviceInfo.SWVer.Split('.');
                    if (strSWVer.Length == 0)
                    {
                        SetStatus(deviceInfo.IPADDR, "No sw version information for the selected device.");
                        mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, "No sw version information for the selected device.");
                        continue;
                    }

                    if (strSWVer[0].Equals(strfilename[0]) == false)
                    {
                        SetStatus(deviceInfo.IPADDR, string.Format("The model name[{0}] of the file and the model name[{1}] of the device are different.", strfilename[0], strSWVer[0]));
                        mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, string.Format("The model name[{0}] of the file and the model name[{1}] of the device are different.", strfilename[0], strSWVer[0]));
                        continue;
                    }

                    // This type goes to the token-based chunked upload instead of the
                    // session-based worker.
                    Thread thread_FwUpdate = new Thread(() => { AiboxFwUpdateThreadRun(deviceInfo); });
                    thread_FwUpdate.Start();
                    threads.Add(thread_FwUpdate);
                }
            }

            // Blocks the coordinator until every started worker has returned, whatever its
            // outcome, before the window reports completion.
            threads.ForEach(p => { p.Join(); });

            // The completion text says only that the run ended; each row's own status tells
            // whether that device succeeded.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
               btn_Corfirm.IsEnabled = true;

                FileLoadStaus.Text = "Firmware update complete.";
            }));
        }
        /// <summary>
        /// Updates one device of the third type: a ready request announcing the file size returns a
        /// token and expiry, the file is posted in chunks of at most 1 MiB carrying those values as
        /// headers, a run request starts the install, progress is polled until it reports 200, and
        /// a reboot request ends it. Each failing step writes a status and returns, and the finally
        /// block frees the semaphore slot on every path.
        /// </summary>
        public void AiboxFwUpdateThreadRun(LIST_DEVICEINFO deviceInfo)
        {

            // Blocks while 15 other workers hold slots; the slot is then held through all requests
            // and the polling.
            _resourcePool.WaitOne();
            try
            {
                mainWindow.LogView(LOGLEVEL.ERROR, "FWUpdate", deviceInfo.IPADDR, string.Format("FWUpdate Enters Thread {0}", deviceInfo.IPADDR));

                SetStatus(deviceInfo.IPADDR, "Updating firmware.");

                string strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_READY));
                string strResponseBuffer = "";
                // Body such as {"filesize": 2621440} for a 2.5 MiB file.
                string strJson = string.Format("{{\"filesize\": {0}}}", m_FirmwarefileByte.Length);

                Dictionary<string, string> HeaderTable = new Dictionary<string, string>();

                HttpSenderModel sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_READY;
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.POST;
                sHttpSendMsg.HeaderTable = null;
                sHttpSendMsg.bySendBuffer = Encoding.UTF8.GetBytes(strJson);
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.httpAuth = HTTP_AUTH.DIGEST;
                sHttpSendMsg.strCookie = null;

                // The ready request uses digest authentication with the device account; a false
                // return ends the worker before any byte of the file is sent.
                bool retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);
                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, "Firmware Update Ready Fail!");
                    return;
                }

                // JObject.Parse throws on invalid text; Json then stays null for the check below.
                JObject Json = null;
                try
                {
                    Json = JObject.Parse(strResponseBuffer);
                }
                catch
                {
                }
                if (Json == null)
                {
                    SetStatus(deviceInfo.IPADDR, "Firmware Update Ready Fail - The json data received is invalid.");
                    return;
                }

                // Both values come from this one response and are reused unchanged for every chunk
                // and for the run request.
                JToken expiresJson = Json["expires"];
                JToken tokenJson = Json["token"];
                if ( (expiresJson == null) || (tokenJson == null) )
                {
                    SetStatus(deviceInfo.IPADDR, "Firmware Update Ready Fail - There are no Expires,Token of Json data");
                    return;
                }

                int nFirmwarefileLength = m_FirmwarefileByte.Length;
                int nRemainFirmwareSend = nFirmwarefileLength;

                int nFirmwarefilePos = 0;

                int nPacketSize = 0;
                int nMaxPacketSize = 1024 * 1024;

                // One 1 MiB buffer is reused for every full-size chunk.
                byte[] byPacket = new byte[nMaxPacketSize];
                // Any failed chunk stops the loop, and no chunk is resent. An empty file sends no
                // chunk at all and goes straight to the run request.
                while (nRemainFirmwareSend > 0)
                {
                    if (nRemainFirmwareSend > nMaxPacketSize)
                    {
                        nPacketSize = nMaxPacketSize;
                    }
                    else
                    {
                        // The last, shorter chunk gets a fresh array of exactly the remaining
                        // size, so the send buffer holds no bytes left over from the previous
                        // chunk.
                        byPacket = new byte[nRemainFirmwareSend];
                        nPacketSize = nRemainFirmwareSend;
                    }

                    Buffer.BlockCopy(m_FirmwarefileByte, nFirmwarefilePos, byPacket, 0, nPacketSize);

                    // For a 2,621,440-byte file the ranges are "bytes 0-1048575/2621440", "bytes
                    // 1048576-2097151/2621440" and "bytes 2097152-2621439/2621440"; the end index
                    // is inclusive, hence the minus one.
                    string str_contentRange = string.Format("bytes {0}-{1}/{2}", nFirmwarefilePos, nFirmwarefilePos + nPacketSize - 1, nFirmwarefileLength);

                    // Cleared each chunk so the headers carry only the current range along with
                    // the token and expiry.
                    HeaderTable.Clear();
                    HeaderTable.Add("X-Auth-Token", tokenJson.ToString());
                    HeaderTable.Add("X-Auth-Expires", expiresJson.ToString());
                    HeaderTable.Add("Content-Range", str_contentRange);

                    Console.WriteLine(str_contentRange);

                    // Percentage of bytes already sent before this chunk: for the file above the
                    // three chunks show 0%, 40% and 80%, so 100% is never shown here.
                    double dstatus = ((nFirmwarefilePos + 1.0) / (nFirmwarefileLength) * 100.0);
                    SetStatus(deviceInfo.IPADDR, string.Format("Firmware Uploading - {0:0.}%", dstatus));

                    strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_UPLOAD));
                    // The form fields name the part "file" and give the selected file name.
                    Dictionary<string, string> FormDataTable = new Dictionary<string, string>();
                    FormDataTable.Add("name", "file");
                    FormDataTable.Add("filename", m_strfileName);

                    sHttpSendMsg = new HttpSenderModel();
                    sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_UPLOAD;
                    sHttpSendMsg.strUri = strUrl;
                    sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                    sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                    sHttpSendMsg.httpType = HTTP_TYPE.POST;
                    sHttpSendMsg.HeaderTable = HeaderTable;
                    sHttpSendMsg.bySendBuffer = byPacket;
                    sHttpSendMsg.FormDataTable = FormDataTable;
                    sHttpSendMsg.httpConType = HTTP_CONTYPE.MULTIPART;
                    sHttpSendMsg.httpAuth = HTTP_AUTH.DIGEST;
                    sHttpSendMsg.strCookie = null;

                    retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);
                    if (retval == false)
                    {
                        break;
                    }
                    // Position and remainder advance only after a successful send, so after a
                    // break they still point at the failed chunk.
                    nFirmwarefilePos += nPacketSize;
                    nRemainFirmwareSend -= nPacketSize;
                }

                // Reached after all chunks succeeded or after the loop broke; on a failure the row
                // shows the response buffer text from the failed request.
                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }

                // The run request carries the same token and expiry but no range header and no
                // body.
                HeaderTable.Clear();
                HeaderTable.Add("X-Auth-Token", tokenJson.ToString());
                HeaderTable.Add("X-Auth-Expires", expiresJson.ToString());

                strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_RUN));

                sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_RUN;
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.POST;
                sHttpSendMsg.HeaderTable = HeaderTable;
                sHttpSendMsg.bySendBuffer = null;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.httpAuth = HTTP_AUTH.DIGEST;
                sHttpSendMsg.strCookie = null;

                retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);
                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }

                strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_PROGRESS));

                sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_PROGRESS;
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.GET;
                sHttpSendMsg.HeaderTable = null;
                sHttpSendMsg.bySendBuffer = null;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.httpAuth = HTTP_AUTH.DIGEST;
                sHttpSendMsg.strCookie = null;
                // Each progress poll waits at most 10 seconds.
                sHttpSendMsg.nTimeOutTime = 10000;

                // Failed polls are counted across the whole loop and not reset by a successful
                // one, and a failed poll is retried at once without the one-second pause; after 10
                // retries the eleventh failure ends the loop with retval false.
                int reTry = 10;
                while (true)
                {
                    retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);
                    if (retval == false)
                    {
                        if(reTry > 0)
                        {
                            reTry--;
                            Console.WriteLine("Try!");
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        try
                        {
                            Json = JObject.Parse(strResponseBuffer);
                        }
                        catch
                        {
                            SetStatus(deviceInfo.IPADDR, "Firmware Update Progress Fail - The json data received is invalid.");
                            return;
                        }
                        JToken progressJson = Json["progress"];
                        if (progressJson == null)
                        {
                            // A response without a progress field leaves the loop with retval
                            // true, so the reboot request still follows.
                            break;
                        }

                        int nProgress = progressJson.ToObject<int>();
                        // 200 means the install finished, any value above 200 is treated as
                        // failure, and lower values are shown as a percentage.
                        if (nProgress == 200)
                        {
                            break;
                        }
                        else if (nProgress > 200)
                        {
                            SetStatus(deviceInfo.IPADDR, "Fail !!");
                            return;
                        }
                        else
                        {
                            SetStatus(deviceInfo.IPADDR, string.Format("Firmware Updating - {0}%", nProgress));
                        }

                        Thread.Sleep(1000);
                    }
                }


                // Only the retry-exhausted case arrives here with retval false.
                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }

                // Sent only after progress reached 200 or the progress field was absent.
                strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_SETUP_REBOOT));

                sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.type = HTTP_GET_CGI.SET_AIBOX_SETUP_REBOOT;
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.GET;
                sHttpSendMsg.HeaderTable = null;
                sHttpSendMsg.bySendBuffer = null;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.httpAuth = HTTP_AUTH.DIGEST;
                sHttpSendMsg.strCookie = null;

                retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);
                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }

                // Written only when the reboot request itself succeeded.
                SetStatus(deviceInfo.IPADDR, "Firmware Update Complete");
            }
            finally
            {
                _resourcePool.Release();
            }
        }
        /// <summary>
        /// Must run before the window loads, since FileLoadThreadRun reads the full path and the
        /// update loop splits the short name.
        /// </summary>
        public void SetFwEtcInfo( string strfileFullName, string strfileName)
        {
            m_strFullfileName = strfileFullName;
            m_strfileName = strfileName;
        }

        /// <summary>
        /// Updates one camera or DVR: a JSON login yields a session ID kept on the device entry and
        /// sent as a cookie, the file is uploaded in one request, the path the device returns goes
        /// into a run request, and a check endpoint is polled once a second until it reports type
        /// 7, when a reboot request is sent. Failures set the row's status and end the worker; the
        /// finally block frees the semaphore slot on every path.
        /// </summary>
        public void FwUpdateDeviceThreadRun(LIST_DEVICEINFO deviceInfo)
        {
            _resourcePool.WaitOne();
            try
            {
                mainWindow.LogView(LOGLEVEL.ERROR, "FWUpdate", deviceInfo.IPADDR, string.Format("FWUpdate Enters Thread {0}", deviceInfo.IPADDR));

                SetStatus(deviceInfo.IPADDR, "Updating firmware.");

                TimeSpan span = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
                // The cast binds before the multiplication, so whole seconds are scaled: 12.7
                // seconds gives 12, then 12000, always a multiple of 1000.
                long timestamp = (long)span.TotalSeconds * 1000; //milliseconds

                /***********************************LOGIN*/
                JObject firstLevelJson = new JObject();

                JObject secondLevelJson = new JObject();
                secondLevelJson.Add("userid", mainWindow.GetAccountID(deviceInfo));
                secondLevelJson.Add("passwd", mainWindow.GetAccountPass(deviceInfo));
                secondLevelJson.Add("timestamp", timestamp);
                // Body shape {"login":{"userid":…,"passwd":…,"timestamp":…}}.
                firstLevelJson.Add("login", secondLevelJson);
                string strResponseBuffer = "";
                string strUrl = string.Format("{0}://{1}:{2}/cgi-bin/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN));
                HttpSenderModel sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.type = HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN;
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.POST;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.bySendBuffer = Encoding.UTF8.GetBytes(firstLevelJson.ToString());

                // The login is posted as JSON with no cookie, since the session does not exist
                // yet.
                bool retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);

                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }

                try
                {
                    firstLevelJson = JObject.Parse(strResponseBuffer);
                }
                catch
                {
                    SetStatus(deviceInfo.IPADDR, "FAIL");
                    return;
                }

                JToken messageJson = firstLevelJson["message"];
                JToken statusJson = firstLevelJson["status"];
                // A failed login is logged and ends the row with a login failure.
                if ((messageJson == null) || (statusJson == null) || (messageJson.ToString().Equals("Success") == false) || (statusJson.ToObject<int>() != 200))
                {
                    mainWindow.LogView(LOGLEVEL.ERROR, "IPSETUP", deviceInfo.IPADDR, "Login process failed for camera setup");
                    SetStatus(deviceInfo.IPADDR, "FAIL : Login failed");
                    return;
                }

                // The session ID is stored on the shared device entry only when the response
                // carries data.login.ISESSIONID; otherwise the cookie is built from whatever value
                // the entry already held.
                if (firstLevelJson["data"] != null && firstLevelJson["data"]["login"] != null && firstLevelJson["data"]["login"]["ISESSIONID"] != null)
                {
                    deviceInfo.strLoginISESSIONID = firstLevelJson["data"]["login"]["ISESSIONID"].ToString();
                }

                string strCookie = string.Format("ISESSIONID={0}", deviceInfo.strLoginISESSIONID);

                /* UPLOAD FIRMWARE FILE */
                strUrl = string.Format("{0}://{1}:{2}/upload", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort);
                // The whole image is sent in one call using basic authentication plus the session
                // cookie, and the reply is expected to be JSON.
                string response = HttpConnector.FirmwareUpdate(strUrl, mainWindow.GetAccountID(deviceInfo), mainWindow.GetAccountPass(deviceInfo), true, m_FirmwarefileByte, m_strfileName, strCookie, HTTP_AUTH.BASIC);

                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }


                string referenceFileName = "";
                try
                {
                    firstLevelJson = JObject.Parse(response);
                    // The device answers with a reference to the stored file under "file0"; that
                    // value becomes the filepath of the run request, and its absence or a non-JSON
                    // reply fails the row.
                    if (firstLevelJson["file0"] != null)
                    {
                        referenceFileName = firstLevelJson["file0"].ToString();
                    }
                    else
                    {
                        SetStatus(deviceInfo.IPADDR, "FAIL");
                        return;
                    }
                }
                catch
                {
                    SetStatus(deviceInfo.IPADDR, "FAIL");
                    return;
                }

                // Verbatim format string with doubled quotes and braces; a reference "a/b.bin"
                // yields {"firmware":{"filepath":"a/b.bin"}}.
                string strJson = string.Format(@"{{""firmware"":{{""filepath"":""{0}""}}}}", referenceFileName);
                /* RUN */
                strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_CAMERA_FIRMWAREUPDATE_RUN));

                sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.PUT;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.bySendBuffer = Encoding.UTF8.GetBytes(strJson);
                sHttpSendMsg.strCookie = strCookie;

                retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);

                if (retval == false)
                {
                    SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                    return;
                }

                try
                {
                    // The run response is only checked to be JSON; its content is not inspected.
                    firstLevelJson = JObject.Parse(strResponseBuffer);
                }
                catch
                {
                    SetStatus(deviceInfo.IPADDR, "FAIL");
                    return;
                }

                /* Check firmware validating */
                strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_CAMERA_FIRMWAREUPDATE_CHECK));

                // This request object, with no body, is resent unchanged on every pass of the poll
                // below.
                sHttpSendMsg = new HttpSenderModel();
                sHttpSendMsg.strUri = strUrl;
                sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                sHttpSendMsg.httpType = HTTP_TYPE.PUT;
                sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                sHttpSendMsg.strCookie = strCookie;

                // Counts passes of the poll; see the timeout check near the loop's end.
                float _timeout = 0;
                while(true)
                {
                    retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);

                    if (retval == false)
                    {
                        SetStatus(deviceInfo.IPADDR, strResponseBuffer);
                        break;
                    }

                    try
                    {
                        firstLevelJson = JObject.Parse(strResponseBuffer);
                    }
                    catch
                    {
                        SetStatus(deviceInfo.IPADDR, "FAIL");
                        break;
                    }

                    messageJson = firstLevelJson["message"];
                    statusJson = firstLevelJson["status"];
                    // Each poll must report message "Success" and status 200, as the login did;
                    // otherwise the row fails and polling stops.
                    if (  (messageJson == null) || (statusJson == null) || (messageJson.ToString().Equals("Success") == false) || (statusJson.ToObject<int>() != 200))
                    {
                        mainWindow.LogView(LOGLEVEL.ERROR, "IPSETUP", deviceInfo.IPADDR, "Login process failed for camera setup");
                        SetStatus(deviceInfo.IPADDR, "FAIL");
                        break;
                    }

                    int progress_type = 0;
                    int progress_state = 0;
                    if(firstLevelJson["data"] != null && firstLevelJson["data"]["check"] != null && firstLevelJson["data"]["check"]["state"] != null)
                    {
                        progress_state = firstLevelJson["data"]["check"]["state"].ToObject<int>();
                    }

                    // A missing state is read as 0 and does not stop the poll.
                    if ( progress_state == 1) //validating is failed
                    {
                        SetStatus(deviceInfo.IPADDR, "FAIL");
                        break;
                    }

                    if (firstLevelJson["data"] != null && firstLevelJson["data"]["check"] != null && firstLevelJson["data"]["check"]["type"] != null)
                    {
                        progress_type = firstLevelJson["data"]["check"]["type"].ToObject<int>();
                    }
                    else
                    {
                        SetStatus(deviceInfo.IPADDR, "FAIL");
                        break;
                    }

                    // Type 7 ends the poll: the reboot request is sent and the row shows "Success"
                    // whatever that request returns.
                    if (progress_type == 7) //Done
                    {
                        strUrl = string.Format("{0}://{1}:{2}/{3}", Model.Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_CAMERA_WEBAPI_REBOOTING));

                        sHttpSendMsg = new HttpSenderModel();
                        sHttpSendMsg.strUri = strUrl;
                        sHttpSendMsg.strID = mainWindow.GetAccountID(deviceInfo);
                        sHttpSendMsg.strPasswd = mainWindow.GetAccountPass(deviceInfo);
                        sHttpSendMsg.httpType = HTTP_TYPE.PUT;
                        sHttpSendMsg.httpConType = HTTP_CONTYPE.JSON;
                        sHttpSendMsg.strCookie = strCookie;

                        retval = HttpConnector.HttpInterfaceRun(sHttpSendMsg, ref strResponseBuffer);

                        SetStatus(deviceInfo.IPADDR, "Success");
                        break;
                    }

                    // The old value is compared before the increment, so the limit trips on the
                    // pass where the counter was 181, the 182nd pass; with the one-second sleep
                    // that is a little over three minutes.
                    if (_timeout++ > 180) //3 minutes
                    {
                        SetStatus(deviceInfo.IPADDR, "FAIL");
                        break;
                    }

                    Thread.Sleep(1000);
                }

                // Logged on every way out of the poll, failures included; an early return before
                // the poll skips it.
                mainWindow.LogView(LOGLEVEL.ERROR, "FwUpdate", deviceInfo.IPADDR, string.Format("FWUpdate Exits Thread {0}", deviceInfo.IPADDR));
            }
            finally
            {
                _resourcePool.Release();
            }
        }

        /// <summary>
        /// Posts the change to the UI thread, so worker threads can call it directly; the first row
        /// whose address equals strIP gets the text, and an address with no row changes nothing.
        /// With duplicate addresses only the first row is updated.
        /// </summary>
        public void SetStatus(string strIP, string strStatus)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (FwDeviceData fwData in arrFwDeviceList)
                {
                    if (fwData.DeviceIP.Equals(strIP))
                    {
                        fwData.UpdateState = strStatus;
                        break;
                    }
                }

                // Needed because FwDeviceData raises no change notification and the source is a
                // plain List.
                FwUpdateList.Items.Refresh();
            }));
        }

        /// <summary>
        /// This must be called before the window loads. m_arrCheckedList may still hold null
        /// entries, which get no row here and are skipped by the update loop.
        /// </summary>
        public void SetFwList(List<LIST_DEVICEINFO> arrCheckedList)
        {
            foreach (LIST_DEVICEINFO lvi in arrCheckedList)
            {
                if (lvi != null)
                {
                    FwDeviceData fwData = new FwDeviceData() { DeviceIP = lvi.IPADDR, UpdateState = "preparing" };
                    arrFwDeviceList.Add(fwData);
                }
            }

            m_arrCheckedList = arrCheckedList;
            // Binding here makes every row appear with "preparing" before any status arrives.
            FwUpdateList.ItemsSource = arrFwDeviceList;
        }

        /// <summary>
        /// Lets the user move the window by dragging it with the left mouse button.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
