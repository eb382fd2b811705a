/*
 * Turns device HTTP replies into model and view updates. CallHttpInfo switches on the request kind
 * and checks the reply. It stores returned data on the device record that mainWindowModel finds by
 * IP, then passes that record to the sub-view that owns the flow. Setting flows run in steps: a
 * step-1 login reply saves a session id and sends the step-2 reads with it, step-2 replies fill a
 * view, and step-3 replies only report the outcome. CallHttpError sends failure text to the same
 * views, and the two UpdateDeviceInfo_ helpers copy raw key/value pairs from mDeviceInfo into a
 * device's displayed properties.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Interface;
using DeviceManager.Model;
using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceManager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Copies camera keys from the raw mDeviceInfo map into display properties. Every key is
        /// optional, and a missing key leaves the earlier property value in place. Because of that,
        /// calling this after each partial reply (system info, video install, codec, serial) builds
        /// the fields up over several calls. It fetches nothing itself, so CallHttpInfo must merge
        /// the reply into mDeviceInfo with PushDeviceInfo before calling it.
        /// </summary>
        public void UpdateDeviceInfo_SETUP_CAMERA_SYSTEM_INFO(LIST_DEVICEINFO deviceinfo)
        {
            if(deviceinfo.mDeviceInfo.ContainsKey("macaddr"))
            {
                deviceinfo.MACADDR = deviceinfo.mDeviceInfo["macaddr"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("hwver"))
            {
                deviceinfo.Model = deviceinfo.mDeviceInfo["hwver"];
            }
            // The camera firmware version is read from swver2; the recorder helper below reads
            // swver instead.
            if (deviceinfo.mDeviceInfo.ContainsKey("swver2"))
            {
                deviceinfo.SWVer = deviceinfo.mDeviceInfo["swver2"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("gateway"))
            {
                deviceinfo.GateWay = deviceinfo.mDeviceInfo["gateway"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("subnet"))
            {
                deviceinfo.SubnetMask = deviceinfo.mDeviceInfo["subnet"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("dns1"))
            {
                deviceinfo.DNS1 = deviceinfo.mDeviceInfo["dns1"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("dns2"))
            {
                deviceinfo.DNS2 = deviceinfo.mDeviceInfo["dns2"];
            }
            // dhcpon is parsed as an integer: "0" gives net_type 1 and any other number gives 16,
            // so "1" gives 16. A value that is not a number makes Int32.Parse throw
            // FormatException, and nothing in this method catches it.
            if (deviceinfo.mDeviceInfo.ContainsKey("dhcpon"))
            {
                if (Int32.Parse(deviceinfo.mDeviceInfo["dhcpon"]) == 0)
                {
                    deviceinfo.mDeviceData.net_type = 1; // Static IP
                }
                else
                {
                    deviceinfo.mDeviceData.net_type = 16; // DHCP
                }
            }

            // HTTPTYPE is worked out again from nHttpType on every call: 0 gives the HTTP label
            // and any other value gives HTTPS. The label therefore follows later changes to
            // nHttpType, such as the one made after an HTTPS set reply.
            if (deviceinfo.nHttpType == 0)
            {
                deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTP;
            }
            else
            {
                deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTPS;
            }
        }

        /// <summary>
        /// Recorder version of the camera helper. It follows the same optional-key pattern but uses
        /// the recorder key names (swver, subnetmask, ddns1server, ddns2server, dhcp) and also
        /// fills the RTSP and HTTP ports. CallHttpInfo runs it after both the system-info and the
        /// network-info replies, so each call fills only what that reply carried.
        /// </summary>
        public void UpdateDeviceInfo_SETUP_DVR_SYSTEM_INFO(LIST_DEVICEINFO deviceinfo)
        {
            if (deviceinfo.mDeviceInfo.ContainsKey("macaddr"))
            {
                deviceinfo.MACADDR = deviceinfo.mDeviceInfo["macaddr"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("hwver"))
            {
                deviceinfo.Model = deviceinfo.mDeviceInfo["hwver"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("swver"))
            {
                deviceinfo.SWVer = deviceinfo.mDeviceInfo["swver"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("gateway"))
            {
                deviceinfo.GateWay = deviceinfo.mDeviceInfo["gateway"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("subnetmask"))
            {
                deviceinfo.SubnetMask = deviceinfo.mDeviceInfo["subnetmask"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("ddns1server"))
            {
                deviceinfo.DNS1 = deviceinfo.mDeviceInfo["ddns1server"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("ddns2server"))
            {
                deviceinfo.DNS2 = deviceinfo.mDeviceInfo["ddns2server"];
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("dhcp"))
            {
                if (Int32.Parse(deviceinfo.mDeviceInfo["dhcp"]) == 0)
                {
                    deviceinfo.mDeviceData.net_type = 16; // Static IP
                }
                else
                {
                    deviceinfo.mDeviceData.net_type = 1; // Dynamic IP
                }
            }

            // Ports are parsed with Int32.Parse, so rtspport "554" sets RtspPort to 554 and a
            // value that is not a number throws. UpdatePreviewAddr later builds the recorder
            // stream URL from the RtspPort set here.
            if (deviceinfo.mDeviceInfo.ContainsKey("rtspport"))
            {
                deviceinfo.RtspPort = Int32.Parse(deviceinfo.mDeviceInfo["rtspport"]);
            }
            if (deviceinfo.mDeviceInfo.ContainsKey("netserviceport"))
            {
                deviceinfo.HTTPPort = Int32.Parse(deviceinfo.mDeviceInfo["netserviceport"]);
            }

            if (deviceinfo.nHttpType == 0)
            {
                deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTP;
            }
            else
            {
                deviceinfo.HTTPTYPE = Define.HTTP_TYPE_HTTPS;
            }
        }

        /// <summary>
        /// Central handler for every HTTP reply, keyed by request type. Many cases check for
        /// {"message":"Success","status":200} and then store "data" on the device or chain the next
        /// step. A reply from a device no longer in the list is dropped.
        /// </summary>
        public void CallHttpInfo(DeviceManager.Interface.HTTP_GET_CGI getType, string strIP, string strResult)
        {
            // A reply can arrive for a device that has left the list. Every branch that needs the
            // device looks it up again by IP and does nothing when GetDeviceInfo returns null.
            // JObject.Parse runs inside a try only for the step-1 logins; in the other cases a
            // reply that is not JSON throws out of this method.
            switch (getType)
            {
                // The four camera info replies share one path. PushDeviceInfo merges the raw reply
                // into the device's mDeviceInfo, the camera helper refreshes the display fields,
                // and the system info view redraws from the record. The four replies each take
                // this path separately, and each adds its own keys.
                case DeviceManager.Interface.HTTP_GET_CGI.SETUP_SYSTEM_INFO:
                case DeviceManager.Interface.HTTP_GET_CGI.SETUP_VIDEO_INSTALL:
                case DeviceManager.Interface.HTTP_GET_CGI.SETUP_VIDEO_CODEC:
                case DeviceManager.Interface.HTTP_GET_CGI.SN:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceData = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceData == null)
                    {
                        return;
                    }
                    UpdateDeviceInfo_SETUP_CAMERA_SYSTEM_INFO(deviceData);
                    this.systemInfoView.UpdateSystemInfo(deviceData);
                    deviceData.STATUS = "";
                    break;
                // GET_CAPABILITY stores the capability and also rebuilds the setup controls. The
                // _Multi variant only calls SettingInfo and skips UpdateSetupControl. When
                // PushDeviceCapability returns null, the setup view is left as it was.
                case DeviceManager.Interface.HTTP_GET_CGI.GET_CAPABILITY:
                    LIST_DEVICEINFO deviceCap = this.mainWindowModel.PushDeviceCapability(strIP, strResult);
                    if (deviceCap != null)
                    {
                        this.deviceSetupView.SettingInfo(deviceCap);
                        this.deviceSetupView.UpdateSetupControl(deviceCap);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.GET_CAPABILITY_Multi:
                    LIST_DEVICEINFO deviceCapMulti = this.mainWindowModel.PushDeviceCapability(strIP, strResult);
                    if (deviceCapMulti != null)
                    {
                        this.deviceSetupView.SettingInfo(deviceCapMulti);
                    }
                    break;
                // Reboot and factory-default replies, single and _Multi, use the same pattern:
                // merge the reply, find the device again, and pass the request kind to
                // systemView.SettingInfo along with the record.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_REBOOTING:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceReboot = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceReboot != null)
                    {
                        this.systemView.SettingInfo(getType, deviceReboot);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceRebootMulti = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceRebootMulti != null)
                    {
                        this.systemView.SettingInfo(getType, deviceRebootMulti);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceFactoryDefault = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceFactoryDefault != null)
                    {
                        this.systemView.SettingInfo(getType, deviceFactoryDefault);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT_Multi:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceFactoryDefaultMulti = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceFactoryDefaultMulti != null)
                    {
                        this.systemView.SettingInfo(getType, deviceFactoryDefaultMulti);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN_FORSET:
                    // Step 1 of every session flow: on a good login, save ISESSIONID and fire the
                    // step-2 requests for this flow with that session. An exception in this block
                    // is logged and goes to the flow's view as an error.
                    try
                    {
                        // The JObject indexer returns null for a missing key, so a reply without
                        // message or status fails the check below instead of throwing.
                        JObject json_return = JObject.Parse(strResult);
                        JToken message = json_return["message"];
                        JToken status = json_return["status"];

                        // Success needs the exact, case-sensitive text "Success" and status 200.
                        // On failure the method returns at once, so no step-2 request is sent and
                        // the flow ends with a log line and a modal box. A status that cannot
                        // convert to int throws inside ToObject and ends up in the catch below.
                        if (message == null || status == null || message.ToString().Equals("Success") == false || status.ToObject<int>() != 200)
                        {
                            LogView(LOGLEVEL.ERROR, "SETUP", strIP, "Login Fail");
                            MessageBox.Show("Login process failed for camera setup");
                            return;
                        }

                        LIST_DEVICEINFO deviceRember = this.mainWindowModel.GetDeviceInfo(strIP);
                        JObject json_data = new JObject();
                        // The session id is at data.login.ISESSIONID, and each level is checked
                        // for null. If any level is missing, or the device is no longer listed,
                        // the reply is dropped without a message and no step-2 request goes out.
                        if (deviceRember != null && json_return["data"] != null && json_return["data"]["login"]!= null && json_return["data"]["login"]["ISESSIONID"] != null)
                        {
                            deviceRember.strLoginISESSIONID = json_return["data"]["login"]["ISESSIONID"].ToString();
                            deviceRember.STATUS = "";

                            // Base URL for the step-2 requests: the scheme from
                            // GetHttpType(nHttpType), then the reply's IP and the record's
                            // HTTPPort. Every step-2 request sends the saved session id as its
                            // last argument.
                            string strURL = string.Format("{0}://{1}:{2}", Define.GetHttpType(deviceRember.nHttpType), strIP, deviceRember.HTTPPort);

                            // The setup flow makes two reads with the same session, setup data and
                            // audio data. Their replies come back separately under
                            // SET_SETUP_STEP2_GETSETUP and SET_SETUP_STEP2_GETAUDIO.
                            if (DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP1_LOGIN == getType)
                            {
                                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP2_GETSETUP, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                                HttpConnector.HttpDeviceInfo(DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP2_GETAUDIO, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                            }
                            else if (DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN == getType || DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN_FORSET == getType)
                            {
                                // Each flow has a plain login and a _FORSET login, and the choice
                                // only decides which step-2 kind is requested. That kind then
                                // picks the reply handler: plain reads end in the view's
                                // SetControl, _FORSET reads in its DeviceSetup. The variables
                                // default to the _FORSET kinds and are swapped when the login was
                                // the plain one.
                                HTTP_GET_CGI upnpStep2 = HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET;
                                HTTP_GET_CGI ddnsStep2 = HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET;
                                HTTP_GET_CGI httpsStep2 = HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET;
                                if (DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN == getType)
                                {
                                    upnpStep2 = HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET;
                                    ddnsStep2 = HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET;
                                    httpsStep2 = HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET;
                                }

                                // Three separate reads for UPNP, DDNS and HTTPS, each with its own
                                // reply. The network view is updated once per reply.
                                HttpConnector.HttpDeviceInfo(upnpStep2, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                                HttpConnector.HttpDeviceInfo(ddnsStep2, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                                HttpConnector.HttpDeviceInfo(httpsStep2, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                            }
                            else if (DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN == getType || DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN_FORSET == getType)
                            {
                                // Same plain / _FORSET pairing for time sync, with a single step-2
                                // read.
                                HTTP_GET_CGI timeStep2 = HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET_FORSET;
                                if (DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN == getType)
                                {
                                    timeStep2 = HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET;
                                }
                                HttpConnector.HttpDeviceInfo(timeStep2, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                            }
                            else if (DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN == getType || DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN_FORSET == getType)
                            {
                                HTTP_GET_CGI mtStep2 = HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET_FORSET;
                                if (DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN == getType)
                                {
                                    mtStep2 = HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET;
                                }
                                HttpConnector.HttpDeviceInfo(mtStep2, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                            }
                            else if (DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP1_LOGIN == getType)
                            {
                                // The system DB export does not go back through this dispatcher:
                                // the file is downloaded into buffer right here. The name is
                                // db_<SWVer>_<local time as yyyyMMdd_HHmmss>.ndb, so SWVer "1.2"
                                // gives "db_1.2_" followed by the timestamp and ".ndb".
                                string strDBName = string.Format("db_{0}_{1}.ndb", deviceRember.SWVer, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                                byte[] buffer = null;
                                // The file name goes after the protocol path inside literal double
                                // quotes, so the device receives it quoted. This URL uses the
                                // record's IPADDR, while the other URLs in this method use strIP
                                // from the reply.
                                string strDBgetURL = string.Format("{0}://{1}:{2}{3}\"{4}\"", Define.GetHttpType(deviceRember.nHttpType), deviceRember.IPADDR, deviceRember.HTTPPort, HttpConnector.GetHttpProtocol(DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP2_GET), strDBName);
                                // The request sends both the account credentials with basic auth
                                // and the ISESSIONID cookie from the login reply. HttpInterfaceRun
                                // fills buffer through ref. When it does not return true, the
                                // buffer is decoded as UTF-8, shown in a box, and the export ends.
                                if (HttpConnector.HttpInterfaceRun(new DeviceManager.Model.HttpSenderModel
                                {
                                    strUri = strDBgetURL,
                                    strID = GetAccountID(deviceRember),
                                    strPasswd = GetAccountPass(deviceRember),
                                    httpType = DeviceManager.Interface.HTTP_TYPE.GET,
                                    HeaderTable = null,
                                    bySendBuffer = null,
                                    httpConType = HTTP_CONTYPE.JSON,
                                    httpAuth = HTTP_AUTH.BASIC,
                                    strCookie = string.Format("ISESSIONID={0}", deviceRember.strLoginISESSIONID)
                                }, ref buffer) != true)
                                {
                                    string strResultTxt = Encoding.UTF8.GetString(buffer);
                                    MessageBox.Show(string.Format("SystemDB Down Ready Fail! : {0}", strResultTxt));
                                    return;
                                }

                                // A modal save dialog offers the generated name. Cancelling it
                                // throws the downloaded bytes away, and nothing is written.
                                SaveFileDialog dbDlg = new SaveFileDialog();
                                dbDlg.Filter = "DB file (*.ndb)|*.ndb";
                                dbDlg.FileName = strDBName;

                                if (dbDlg.ShowDialog() == true)
                                {
                                    File.WriteAllBytes(dbDlg.FileName, buffer);
                                }
                            }
                            else if (DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP1_LOGIN == getType)
                            {
                                // DB import: after login, the file the user picked in systemView
                                // is posted to /upload on the device. The
                                // SET_SYSTEM_SETSYSTEMDATA_STEP2_SET case below handles a reply
                                // that carries file0 and goes on with the PUT.
                                HttpConnector.DBFileUpload(string.Format("{0}://{1}:{2}/upload", Define.GetHttpType(deviceRember.nHttpType), strIP, deviceRember.HTTPPort), GetAccountID(deviceRember), GetAccountPass(deviceRember), true, systemView.GetFileFullName(), systemView.GetFileName(), HTTP_AUTH.BASIC);
                            }
                            else if (DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN == getType || DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN_FORSET == getType)
                            {
                                // Same plain / _FORSET pairing for the IP setting flow.
                                HTTP_GET_CGI netStep2 = HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET_FORSET;
                                if (DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN == getType)
                                {
                                    netStep2 = HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET;
                                }
                                HttpConnector.HttpDeviceInfo(netStep2, strURL, "", GetAccountID(deviceRember), GetAccountPass(deviceRember), DeviceManager.Interface.HTTP_TYPE.GET, "", deviceRember.strLoginISESSIONID);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The error is logged under SETUP whatever the flow. CallHttpError then
                        // sends e.Message to the view that owns this request kind; for example,
                        // SET_MOSTIONSENSOR_STEP1_LOGIN goes to motionSensorView.
                        LogView(LOGLEVEL.ERROR, "SETUP", strIP, e.Message);
                        CallHttpError(getType, strIP, e.Message);
                    }
                    break;
                // Setup read reply. A failure here opens a modal box, unlike the other step-2
                // reads, which only log or send a view message. On success the data object is
                // stored on the record, and the record is passed to DeviceSetup.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP2_GETSETUP:
                    JObject json_return_select = JObject.Parse(strResult);
                    JToken message_setup = json_return_select["message"];
                    JToken status_setup = json_return_select["status"];

                    if (message_setup == null || status_setup == null || message_setup.ToString().Equals("Success") == false || status_setup.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "SETUP", strIP, "Get SetupInfo Fail");
                        MessageBox.Show("Failed to get setup information for camera setup");
                        return;
                    }

                    LIST_DEVICEINFO deviceSetup = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceSetup != null && json_return_select["data"] != null)
                    {
                        deviceSetup.json_DeviceFromWebSetupData = json_return_select["data"].ToObject<JObject>();
                        deviceSetupView.DeviceSetup(deviceSetup);
                    }
                    break;
                // Step-3 replies carry nothing that is kept. Only the outcome goes to the log and
                // to the setup view's message area.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP3_SETSETUP:
                    JObject json_return_set_setup = JObject.Parse(strResult);
                    JToken message_set_setup = json_return_set_setup["message"];
                    JToken status_set_setup = json_return_set_setup["status"];

                    if (message_set_setup == null || status_set_setup == null || message_set_setup.ToString().Equals("Success") == false || status_set_setup.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "SETUP", strIP, "Set SetupInfo Fail");
                        this.deviceSetupView.SendMessage(strIP, "Device setup failed", true);
                        return;
                    }
                    LogView(LOGLEVEL.INFO, "SETUP", strIP, "Device setup Success");
                    this.deviceSetupView.SendMessage(strIP, "Device setup Success!", true);
                    break;
                // A failed audio read is reported through the setup view's message area, not a
                // modal box like the setup read above.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP2_GETAUDIO:
                    JObject json_return_audio = JObject.Parse(strResult);
                    JToken message_audio = json_return_audio["message"];
                    JToken status_audio = json_return_audio["status"];

                    if (message_audio == null || status_audio == null || message_audio.ToString().Equals("Success") == false || status_audio.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "SETUP", strIP, "Get Audio Info Fail");
                        this.deviceSetupView.SendMessage(strIP, "Failed to get setup information for camera setup", true);
                        return;
                    }

                    LIST_DEVICEINFO deviceAudio = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceAudio != null && json_return_audio["data"] != null)
                    {
                        deviceAudio.json_DeviceFromWebAudioData = json_return_audio["data"].ToObject<JObject>();
                        deviceSetupView.SetDeviceAudio(deviceAudio);
                    }
                    break;
                // An audio set result, success or failure, only reaches the log; the setup view
                // gets nothing.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP3_SETAUDIO:
                    JObject json_return_set_audio = JObject.Parse(strResult);
                    JToken message_set_audio = json_return_set_audio["message"];
                    JToken status_set_audio = json_return_set_audio["status"];

                    if (message_set_audio == null || status_set_audio == null || message_set_audio.ToString().Equals("Success") == false || status_set_audio.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "SETUP", strIP, "Set Audio SetupInfo Fail");
                        return;
                    }
                    LogView(LOGLEVEL.INFO, "SETUP", strIP, "Device Audio setup Success");
                    break;
                // Both time-sync reads store into the same json_DeviceFromWebTimeSync field. They
                // differ only in the view call that follows: DeviceSetup after this _FORSET read,
                // SetControl after the plain read below.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET_FORSET:
                    JObject json_return_select_time = JObject.Parse(strResult);
                    JToken message_Gettime = json_return_select_time["message"];
                    JToken status_Gettime = json_return_select_time["status"];

                    if (message_Gettime == null || status_Gettime == null || message_Gettime.ToString().Equals("Success") == false || status_Gettime.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "TIMESYNC", strIP, "Get Time Sync Info Fail");
                        return;
                    }

                    LIST_DEVICEINFO deviceTimeSync = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceTimeSync != null && json_return_select_time["data"] != null)
                    {
                        deviceTimeSync.json_DeviceFromWebTimeSync = json_return_select_time["data"].ToObject<JObject>();
                        timeSettingView.DeviceSetup(deviceTimeSync);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET:
                    JObject json_return_select_time2 = JObject.Parse(strResult);
                    JToken message_Gettime2 = json_return_select_time2["message"];
                    JToken status_Gettime2 = json_return_select_time2["status"];

                    if (message_Gettime2 == null || status_Gettime2 == null || message_Gettime2.ToString().Equals("Success") == false || status_Gettime2.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "TIMESYNC", strIP, "Get Time Sync Info Fail");
                        return;
                    }

                    LIST_DEVICEINFO deviceTimeSync2 = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceTimeSync2 != null && json_return_select_time2["data"] != null)
                    {
                        deviceTimeSync2.json_DeviceFromWebTimeSync = json_return_select_time2["data"].ToObject<JObject>();
                        timeSettingView.SetControl(deviceTimeSync2);
                    }
                    break;
                // Time set outcome goes to both the log and the time view, using different texts
                // for failure and success.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP3_SET:
                    JObject json_return_settime = JObject.Parse(strResult);
                    JToken message_settime = json_return_settime["message"];
                    JToken status_settime = json_return_settime["status"];

                    if (message_settime == null || status_settime == null || message_settime.ToString().Equals("Success") == false || status_settime.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "TIMESYNC", strIP, "Set Time Sync Fail");

                        this.timeSettingView.SendMessage(strIP, "Device Time Sync failed", true);
                        return;
                    }
                    LogView(LOGLEVEL.INFO, "TIMESYNC", strIP, "Device Time Sync Success");
                    this.timeSettingView.SendMessage(strIP, "Time setup Success!", true);
                    break;
                // The three _FORSET network reads share one handler. getType picks which of the
                // UPNP, DDNS or HTTPS fields receives data, and DeviceSetup also receives getType.
                // A failure is only logged, with text naming the sub-area.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET:
                    JObject json_return_select_network = JObject.Parse(strResult);
                    JToken message_Getnetwork = json_return_select_network["message"];
                    JToken status_Getnetwork = json_return_select_network["status"];

                    if (message_Getnetwork == null || status_Getnetwork == null || message_Getnetwork.ToString().Equals("Success") == false || status_Getnetwork.ToObject<int>() != 200)
                    {
                        if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET)
                        {
                            LogView(LOGLEVEL.ERROR, "NETWORK", strIP, "Get UPNP Fail");
                        }
                        else if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET)
                        {
                            LogView(LOGLEVEL.ERROR, "NETWORK", strIP, "Get DDNS Fail");
                        }
                        else if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET)
                        {
                            LogView(LOGLEVEL.ERROR, "NETWORK", strIP, "Get HTTPS Fail");
                        }

                        return;
                    }

                    LIST_DEVICEINFO deviceNetwork = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceNetwork != null && json_return_select_network["data"] != null)
                    {
                        if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET)
                        {
                            deviceNetwork.json_DeviceFromWeb_UPNP = json_return_select_network["data"].ToObject<JObject>();
                        } else if(getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET)
                        {
                            deviceNetwork.json_DeviceFromWeb_DDNS = json_return_select_network["data"].ToObject<JObject>();
                        }
                        else if (getType == HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET)
                        {
                            deviceNetwork.json_DeviceFromWeb_HTTPS = json_return_select_network["data"].ToObject<JObject>();
                        }

                        networkSettingView.DeviceSetup(getType, deviceNetwork);
                    }
                    break;
                // Plain network reads store data the same way as the _FORSET handler. Here a
                // failure also reaches the network view, and success ends in SetControl instead of
                // DeviceSetup.
                case HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET:
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET:
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET:
                    JObject json_return_network2 = JObject.Parse(strResult);
                    JToken message_network2 = json_return_network2["message"];
                    JToken status_network2 = json_return_network2["status"];

                    if (message_network2 == null || status_network2 == null || message_network2.ToString().Equals("Success") == false || status_network2.ToObject<int>() != 200)
                    {
                        string strLog = "";
                        if(getType == HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET)
                        {
                            strLog = "Get UPNP(STEP2) FAIL";
                        }
                        else if (getType == HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET)
                        {
                            strLog = "Get DDNS(STEP2) FAIL";
                        }
                        else if (getType == HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET)
                        {
                            strLog = "Get HTTPS(STEP2) FAIL";
                        }

                        networkSettingView.SendMessage(strIP, strLog, true);
                        LogView(LOGLEVEL.ERROR, "NETWORK", strIP, strLog);
                        return;
                    }

                    LIST_DEVICEINFO deviceNetwork2 = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceNetwork2 != null && json_return_network2["data"] != null)
                    {
                        if (getType == HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET)
                        {
                            deviceNetwork2.json_DeviceFromWeb_UPNP = json_return_network2["data"].ToObject<JObject>();
                        }
                        else if (getType == HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET)
                        {
                            deviceNetwork2.json_DeviceFromWeb_DDNS = json_return_network2["data"].ToObject<JObject>();
                        }
                        else if(getType == HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET)
                        {
                            deviceNetwork2.json_DeviceFromWeb_HTTPS = json_return_network2["data"].ToObject<JObject>();
                        }

                        networkSettingView.SetControl(getType, deviceNetwork2);
                    }
                    break;
                // Set results for the three network sub-areas. Only the HTTPS set changes local
                // state. When its data has httpson, the record switches to HTTPS (nHttpType 1) if
                // true or HTTP (0) if false, so later URLs built from nHttpType use the new
                // scheme. HTTPPort is not changed here.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP3_SET:
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP3_SET:
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP3_SET:
                    JObject json_return_network3 = JObject.Parse(strResult);
                    JToken message_network3 = json_return_network3["message"];
                    JToken status_network3 = json_return_network3["status"];

                    if (message_network3 == null || status_network3 == null || message_network3.ToString().Equals("Success") == false || status_network3.ToObject<int>() != 200)
                    {
                        string strLog = "";
                        if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP3_SET)
                        {
                            strLog = "Get UPNP(STEP3) FAIL";
                        }
                        else if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP3_SET)
                        {
                            strLog = "Get DDNS(STEP3) FAIL";
                        }
                        else if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP3_SET)
                        {
                            strLog = "Get HTTPS(STEP3) FAIL";
                        }

                        LogView(LOGLEVEL.ERROR, "SETUP", strIP, strLog);
                        networkSettingView.SendMessage(strIP, strLog, true);

                        return;
                    }
                    string strLogInfo = "";

                    if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP3_SET)
                    {
                        strLogInfo = "Set  Success";
                    }
                    else if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP3_SET)
                    {
                        strLogInfo = "Set  Success";
                    }
                    else if (getType == DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP3_SET)
                    {
                        strLogInfo = "Set  Success";
                        JToken data = json_return_network3["data"];
                        if(data != null)
                        {
                            JToken httpson = data["httpson"];
                            if(httpson != null)
                            {
                                // For example, httpson true gives nSelect 1, nHttpType 1 and the
                                // HTTPS label; false gives 0 and HTTP.
                                bool bHttpOn = httpson.ToObject<Boolean>();
                                int nSelect = 0;
                                
                                if(bHttpOn)
                                {
                                    nSelect = 1;
                                }

                                LIST_DEVICEINFO deviceSetting = this.mainWindowModel.GetDeviceInfo(strIP);
                                if (deviceSetting != null)
                                {
                                    deviceSetting.nHttpType = nSelect;

                                    if(nSelect == 1)
                                    {
                                        deviceSetting.HTTPTYPE = Define.HTTP_TYPE_HTTPS;
                                    }
                                    else
                                    {
                                        deviceSetting.HTTPTYPE = Define.HTTP_TYPE_HTTP;
                                    }
                                }
                            }
                        }
                    }

                    LogView(LOGLEVEL.INFO, "SETUP", strIP, strLogInfo);
                    networkSettingView.SendMessage(strIP, strLogInfo, true);
                    break;
                // Motion sensor reads follow the time-sync pattern. They use one field,
                // json_DeviceFromWebMotionSensor, with DeviceSetup after this _FORSET read and
                // SetControl after the plain read.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET_FORSET:
                    JObject json_return_select_mt = JObject.Parse(strResult);
                    JToken message_Getmt = json_return_select_mt["message"];
                    JToken status_Getmt = json_return_select_mt["status"];

                    if (message_Getmt == null || status_Getmt == null || message_Getmt.ToString().Equals("Success") == false || status_Getmt.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "MotionSensor", strIP, "Get MotionSensor Info Fail");
                        return;
                    }

                    LIST_DEVICEINFO deviceMt = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceMt != null && json_return_select_mt["data"] != null)
                    {
                        deviceMt.json_DeviceFromWebMotionSensor = json_return_select_mt["data"].ToObject<JObject>();
                        motionSensorView.DeviceSetup(deviceMt);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET:
                    JObject json_return_select_mt2 = JObject.Parse(strResult);
                    JToken message_Getmt2 = json_return_select_mt2["message"];
                    JToken status_Getmt2 = json_return_select_mt2["status"];

                    if (message_Getmt2 == null || status_Getmt2 == null || message_Getmt2.ToString().Equals("Success") == false || status_Getmt2.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "MotionSensor", strIP, "Get MotionSensor Info Fail");
                        return;
                    }

                    LIST_DEVICEINFO deviceMt2 = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceMt2 != null && json_return_select_mt2["data"] != null)
                    {
                        deviceMt2.json_DeviceFromWebMotionSensor = json_return_select_mt2["data"].ToObject<JObject>();
                        motionSensorView.SetControl(deviceMt2);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP3_SET:
                    JObject json_return_setmt = JObject.Parse(strResult);
                    JToken message_setmt = json_return_setmt["message"];
                    JToken status_setmt = json_return_setmt["status"];

                    if (message_setmt == null || status_setmt == null || message_setmt.ToString().Equals("Success") == false || status_setmt.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "MotionSensor", strIP, "Set MotionSensor Fail");

                        this.motionSensorView.SendMessage(strIP, "Device MotionSensor failed", true);
                        return;
                    }
                    LogView(LOGLEVEL.INFO, "MotionSensor", strIP, "Device Motion Sensor Success");
                    this.motionSensorView.SendMessage(strIP, "Device MotionSensor Success!", true);
                    break;
                // Password change for camera and recorder. The reply is merged into mDeviceInfo
                // and return_code is read back from there. The code is parsed as hexadecimal, so
                // "0" or "00" count as success, while "1A" is 26 and counts as failure, with
                // return_message shown. A code that is not hexadecimal makes Convert.ToInt32
                // throw.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_PASSWORD_CAMERA_SET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_PASSWORD_DVR_SET:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceChangePasswordData = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceChangePasswordData == null)
                    {
                        return;
                    }
                    string strResultCode = "";
                    if (deviceChangePasswordData.mDeviceInfo.TryGetValue("return_code", out strResultCode))
                    {
                        if (Convert.ToInt32(strResultCode, 16) == 0)
                        {
                            // The attempted password is copied into strPasswd only on success, so
                            // later requests through GetAccountPass use it. On failure the old
                            // password stays on the record.
                            deviceChangePasswordData.STATUS = "Complete";
                            deviceChangePasswordData.strPasswd = deviceChangePasswordData.strTryChangePassword;
                            this.changePasswordView.SendMessage(deviceChangePasswordData.IPADDR, "Complete", true);
                        }
                        else
                        {
                            string strReturnMessage = "";
                            deviceChangePasswordData.mDeviceInfo.TryGetValue("return_message", out strReturnMessage);
                            string strStatus = string.Format("FAIL : {0}", strReturnMessage);
                            this.changePasswordView.SendMessage(deviceChangePasswordData.IPADDR, strStatus, true);
                        }
                    }

                    // When return_code is absent, TryGetValue leaves strResultCode null, and that
                    // case is reported as not connected.
                    if (strResultCode == null)
                    {
                        this.changePasswordView.SendMessage(deviceChangePasswordData.IPADDR, "FAIL : Not Connected", true);
                    }
                    break;
                // Second step of the DB import: the upload reply must name the stored file in
                // file0. That path is placed in a {"path":{"filepath":...}} body and sent as a PUT
                // with the login session, under the STEP3_PUT kind handled just below.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP2_SET:
                    JObject json_return_dbset = JObject.Parse(strResult);
                    if(json_return_dbset["file0"] == null)
                    {
                        this.systemView.SendMessage(strIP, string.Format("Fail : There is no json data in the return.[{0}]", "file0"), true);
                        return;
                    }

                    string strFilePath = json_return_dbset["file0"].ToString();
                    string strJson = "{\"path\":{\"filepath\":\"" + strFilePath + "\"}}";

                    LIST_DEVICEINFO deviceDBPath = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceDBPath == null)
                    {
                        this.systemView.SendMessage(strIP, "Fail : The device is no longer in the list.", true);
                        return;
                    }
                    string strURLDBPath = string.Format("{0}://{1}:{2}", Define.GetHttpType(deviceDBPath.nHttpType), deviceDBPath.IPADDR, deviceDBPath.HTTPPort);
                    HttpConnector.HttpDeviceInfo2(DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP3_PUT, strURLDBPath, "", GetAccountID(deviceDBPath), GetAccountPass(deviceDBPath), DeviceManager.Interface.HTTP_TYPE.PUT, strJson, deviceDBPath.strLoginISESSIONID);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP3_PUT:
                    JObject json_return_dbset2 = JObject.Parse(strResult);
                    JToken message_dbset2 = json_return_dbset2["message"];
                    JToken status_dbset2 = json_return_dbset2["status"];

                    if (message_dbset2 == null || status_dbset2 == null || message_dbset2.ToString().Equals("Success") == false || status_dbset2.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "DBSetup", strIP, "Set DBSetup Fail");
                        this.systemView.SendMessage(strIP, "Device DBSetup failed", true);
                        return;
                    }
                    LogView(LOGLEVEL.INFO, "DBSetup", strIP, "Device DBSetup Success");
                    this.systemView.SendMessage(strIP, "Device DBSetup Success!", true);
                    break;
                // IP setting reads fill json_DeviceFromWebNetwork. The _FORSET read ends in
                // iPSettingView.DeviceSetup, and the plain read below ends in SetControl.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET_FORSET:
                    JObject json_return_select_n = JObject.Parse(strResult);
                    JToken message_n = json_return_select_n["message"];
                    JToken status_n = json_return_select_n["status"];

                    if (message_n == null || status_n == null || message_n.ToString().Equals("Success") == false || status_n.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "NETWORK", strIP, "Get Setup Info Fail");
                        return;
                    }

                    LIST_DEVICEINFO deviceSetupN = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceSetupN != null && json_return_select_n["data"] != null)
                    {
                        deviceSetupN.json_DeviceFromWebNetwork = json_return_select_n["data"].ToObject<JObject>();
                        iPSettingView.DeviceSetup(deviceSetupN);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET:
                    JObject json_return_select_n2 = JObject.Parse(strResult);
                    JToken message_n2 = json_return_select_n2["message"];
                    JToken status_n2 = json_return_select_n2["status"];

                    if (message_n2 == null || status_n2 == null || message_n2.ToString().Equals("Success") == false || status_n2.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "NETWORK", strIP, "Get Setup Info Fail");
                        return;
                    }

                    LIST_DEVICEINFO deviceSetupN2 = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceSetupN2 != null && json_return_select_n2["data"] != null)
                    {
                        deviceSetupN2.json_DeviceFromWebNetwork = json_return_select_n2["data"].ToObject<JObject>();
                        iPSettingView.SetControl(deviceSetupN2);
                    }
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP3_SET:
                    JObject json_return_n3 = JObject.Parse(strResult);
                    JToken message_n3 = json_return_n3["message"];
                    JToken status_n3 = json_return_n3["status"];

                    if (message_n3 == null || status_n3 == null || message_n3.ToString().Equals("Success") == false || status_n3.ToObject<int>() != 200)
                    {
                        LogView(LOGLEVEL.ERROR, "NETWORK", strIP, "Setup Fail");
                        this.iPSettingView.SendMessage(strIP, "Setup failed", true);
                        return;
                    }
                    LogView(LOGLEVEL.INFO, "NETWORK", strIP, "Setup Success");
                    this.iPSettingView.SendMessage(strIP, "Setup Success!", true);
                    break;
                // Recorder info comes in two replies, system and network. Each is merged into
                // mDeviceInfo and the recorder helper runs again, so fields from both build up on
                // the same record.
                case DeviceManager.Interface.HTTP_GET_CGI.GET_NVR_SYSTEMINFO:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceNvrSystem = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceNvrSystem == null)
                    {
                        return;
                    }
                    UpdateDeviceInfo_SETUP_DVR_SYSTEM_INFO(deviceNvrSystem);
                    this.systemInfoView.UpdateSystemInfo(deviceNvrSystem);
                    deviceNvrSystem.STATUS = "";
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.GET_NVR_NETWORKINFO:
                    this.mainWindowModel.PushDeviceInfo(getType, strIP, strResult);
                    LIST_DEVICEINFO deviceNvrNetwork = this.mainWindowModel.GetDeviceInfo(strIP);
                    if (deviceNvrNetwork == null)
                    {
                        return;
                    }
                    UpdateDeviceInfo_SETUP_DVR_SYSTEM_INFO(deviceNvrNetwork);
                    this.systemInfoView.UpdateSystemInfo(deviceNvrNetwork);
                    deviceNvrNetwork.STATUS = "";
                    break;
                // Firmware update replies go to fwUpdateView as raw text with no parsing.
                case DeviceManager.Interface.HTTP_GET_CGI.FIRMUPDATE:
                    this.fwUpdateView.SetStatus(strIP, strResult);
                    break;
                // These kinds, like any kind not named in the switch, cause no action in this
                // method.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_SETTING:
                case HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP2_GET:
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_READY:
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_UPLOAD:
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_RUN:
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_PROGRESS:
                case HTTP_GET_CGI.SET_AIBOX_SETUP_REBOOT:
                case HTTP_GET_CGI.SET_AIBOX_SETUP_FACTORIDEFAULT:
                case HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_EXPORT_REQUEST:
                case HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_EXPORT_DOWNLOAD:
                case HTTP_GET_CGI.SET_ADBOX_PASSWORD_CHECKPW:
                case HTTP_GET_CGI.SET_ADBOX_PASSWORD_VALID:
                case HTTP_GET_CGI.SET_ADBOX_PASSWORD_SET:
                case HTTP_GET_CGI.SET_ADBOX_SYSTEMINFO:
                case HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_IMPORT:
                case HTTP_GET_CGI.SET_ADBOX_DATETIME:
                case HTTP_GET_CGI.SET_ADBOX_DATETIME_TIME:
                case HTTP_GET_CGI.SET_ADBOX_DATETIME_SETUPINFO:
                case HTTP_GET_CGI.SET_ADBOX_DATETIME_SET:
                case HTTP_GET_CGI.SET_ADBOX_LICENSE:
                case HTTP_GET_CGI.SET_ADBOX_LICENSE_VALIDATE:
                case HTTP_GET_CGI.SET_ADBOX_IPADDR:
                case HTTP_GET_CGI.SET_ADBOX_PORT:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends an error text for a request kind to the view that started that flow, shown with no
        /// parsing and no logging here. Every step of a flow maps to the same view; for example,
        /// all network UPNP, DDNS and HTTPS steps go to networkSettingView. Reboot and
        /// factory-default errors both use systemView's SendMessage_FactoryD_Rebooting.
        /// SET_PASSWORD_DVR_SET and any unlisted kind are dropped.
        /// </summary>
        public void CallHttpError(DeviceManager.Interface.HTTP_GET_CGI getType, string strIP, string strResult)
        {
            switch (getType)
            {
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP2_GETSETUP:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP3_SETSETUP:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP2_GETAUDIO:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SETUP_STEP3_SETAUDIO:
                    this.deviceSetupView.SendMessage(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT_Multi:
                    this.systemView.SendMessage_FactoryD_Rebooting(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_REBOOTING:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi:
                    this.systemView.SendMessage_FactoryD_Rebooting(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP3_SET:
                    this.motionSensorView.SendMessage(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_TIMESYNC_STEP3_SET:
                    this.timeSettingView.SendMessage(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_UPNP_STEP3_SET:
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP3_SET:
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP3_SET:
                    this.networkSettingView.SendMessage(strIP, strResult, true);
                    break;
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET_FORSET:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_NETWORK_INFO_STEP3_SET:
                    this.iPSettingView.SendMessage(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP1_LOGIN:
                case DeviceManager.Interface.HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP2_GET:
                    this.systemView.SendMessage(strIP, strResult, true);
                    break;
                // Only the camera password kind reaches changePasswordView; the recorder kind
                // falls through to the empty default.
                case DeviceManager.Interface.HTTP_GET_CGI.SET_PASSWORD_CAMERA_SET:
                    this.changePasswordView.SendMessage(strIP, strResult, true);
                    break;
                case HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP2_SET:
                case HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP3_PUT:
                    this.systemView.SendMessage(strIP, strResult, true);
                    break;
                case DeviceManager.Interface.HTTP_GET_CGI.SET_PASSWORD_DVR_SET:
                default:
                    break;
            }
        }
    }
}
