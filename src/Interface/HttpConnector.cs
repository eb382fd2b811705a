/*
 * Sends every HTTP request the program makes to devices. The threaded entry points build an
 * HttpSenderModel, run the blocking HttpInterfaceRun on a background STA thread, and then call
 * Report. Report sends the result to MainWindow.CallHttpInfo on success or CallHttpError on
 * failure, tagged with the request type and the URL's host. HttpInterfaceRun creates a new handler
 * and client for each request, then applies authentication, cookie, body and extra headers. It
 * turns every outcome, including exceptions, into a bool and a text. The static mainWindow must be
 * assigned before any threaded call, because Report uses it from the worker thread.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using DeviceManager.Model;

namespace DeviceManager.Interface
{
    /// <summary>
    /// HTTP requests to the devices. HttpDeviceInfo, HttpDeviceInfo2 and DBFileUpload run on
    /// their own thread and report to MainWindow.CallHttpInfo / CallHttpError; HttpInterfaceRun
    /// and FirmwareUpdate are synchronous.
    /// </summary>
    public static class HttpConnector
    {
        /// <summary>
        /// This is shared by every worker thread. Report calls its methods directly on those
        /// threads, not through the dispatcher.
        /// </summary>
        public static MainWindow mainWindow;

        /// <summary>
        /// Used when HttpSenderModel.nTimeOutTime is 0 or negative.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 30000; // ms

        /// <summary>
        /// Requests strURL + "/cgi-bin/" + GetHttpProtocol(type) + strParam on its own thread.
        /// strBody goes as JSON when not empty; strSessionID as the ISESSIONID cookie when given.
        /// </summary>
        public static void HttpDeviceInfo(HTTP_GET_CGI type, string strURL, string strParam, string strID, string strPasswd, HTTP_TYPE httpType, string strBody, string strSessionID = "")
        {
            HttpSenderModel httpSender = new HttpSenderModel
            {
                type = type,
                strUri = strURL + "/cgi-bin/" + GetHttpProtocol(type) + strParam,
                strID = strID,
                strPasswd = strPasswd,
                httpType = httpType,
                bySendBuffer = string.IsNullOrEmpty(strBody) ? null : Encoding.UTF8.GetBytes(strBody),
                httpConType = string.IsNullOrEmpty(strBody) ? HTTP_CONTYPE.NON : HTTP_CONTYPE.JSON,
                // The connector answers whichever challenge the device sends, Basic or Digest.
                httpAuth = HTTP_AUTH.DIGEST,
                strCookie = string.IsNullOrEmpty(strSessionID) ? null : string.Format("ISESSIONID={0}", strSessionID)
            };

            // STA: CallHttpInfo can open a save dialog.
            Thread thread = new Thread(() =>
            {
                string strResult = "";
                bool bResult = HttpInterfaceRun(httpSender, ref strResult);
                // Report receives the base strURL, not the full URI, and takes only its host from
                // it.
                Report(type, strURL, bResult, strResult);
            });
            // SetApartmentState has to be called before Start. On a thread that has already
            // started, it throws.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Forwards every argument to HttpDeviceInfo unchanged, so the two behave the same.
        /// </summary>
        public static void HttpDeviceInfo2(HTTP_GET_CGI type, string strURL, string strParam, string strID, string strPasswd, HTTP_TYPE httpType, string strBody, string strSessionID = "")
        {
            HttpDeviceInfo(type, strURL, strParam, strID, strPasswd, httpType, strBody, strSessionID);
        }

        /// <summary>
        /// True and the reply body on a 2xx reply; false and an error text otherwise.
        /// </summary>
        public static bool HttpInterfaceRun(HttpSenderModel httpSender, ref string strResult)
        {
            byte[] byResult = null;
            bool bResult = HttpInterfaceRun(httpSender, ref byResult);
            // The byte overload sets byResult on every path: success, non-2xx status and
            // exception. So this decode never receives null.
            strResult = Encoding.UTF8.GetString(byResult);
            return bResult;
        }

        /// <summary>
        /// The byte form: the reply body, or the UTF-8 bytes of the error text.
        /// </summary>
        public static bool HttpInterfaceRun(HttpSenderModel httpSender, ref byte[] byResult)
        {
            try
            {
                using (HttpClientHandler handler = new HttpClientHandler())
                {
                    // The devices serve a self-signed certificate.
                    handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
                    // With cookie handling off, the handler keeps no cookie store between
                    // requests. The only cookie sent is the one built from strCookie.
                    handler.UseCookies = false;
                    if (httpSender.httpAuth == HTTP_AUTH.DIGEST)
                    {
                        // Credentials are used only when the device answers with a 401 challenge,
                        // so Digest costs one extra round trip.
                        handler.Credentials = new NetworkCredential(httpSender.strID, httpSender.strPasswd);
                    }

                    using (HttpClient client = new HttpClient(handler))
                    using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(httpSender.httpType.ToString()), httpSender.strUri))
                    {
                        // For example, nTimeOutTime 0 gives 30000 ms, and 5000 gives 5000 ms.
                        client.Timeout = TimeSpan.FromMilliseconds(httpSender.nTimeOutTime > 0 ? httpSender.nTimeOutTime : DEFAULT_TIMEOUT);

                        if (httpSender.httpAuth == HTTP_AUTH.BASIC)
                        {
                            // The header is "id:password" encoded as UTF-8 and then Base64, and it
                            // goes on the first request without waiting for a challenge.
                            string strAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", httpSender.strID, httpSender.strPasswd)));
                            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", strAuth);
                        }
                        if (!string.IsNullOrEmpty(httpSender.strCookie))
                        {
                            // TryAddWithoutValidation sends the cookie text exactly as given,
                            // without parsing it.
                            request.Headers.TryAddWithoutValidation("Cookie", httpSender.strCookie);
                        }

                        // A JSON request without a buffer goes with no body (a GET may carry none).
                        if (httpSender.httpConType == HTTP_CONTYPE.JSON && httpSender.bySendBuffer != null)
                        {
                            ByteArrayContent content = new ByteArrayContent(httpSender.bySendBuffer);
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                            request.Content = content;
                        }
                        else if (httpSender.httpConType == HTTP_CONTYPE.MULTIPART)
                        {
                            // MULTIPART needs bySendBuffer to be non-null and FormDataTable to
                            // hold the "name" and "filename" keys. UploadSender always fills all
                            // of these.
                            ByteArrayContent filePart = new ByteArrayContent(httpSender.bySendBuffer);
                            filePart.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            MultipartFormDataContent content = new MultipartFormDataContent();
                            // Writes a form-data Content-Disposition with the field name and the
                            // file name. MultipartFormDataContent creates the boundary itself.
                            content.Add(filePart, httpSender.FormDataTable["name"], httpSender.FormDataTable["filename"]);
                            request.Content = content;
                        }

                        if (httpSender.HeaderTable != null)
                        {
                            foreach (var header in httpSender.HeaderTable)
                            {
                                // Content headers such as Content-Range belong to the body.
                                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                                {
                                    // A content header given when the request has no body is
                                    // dropped without any error.
                                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                                }
                            }
                        }

                        // .Result blocks the calling thread until the reply or the timeout.
                        // Failures arrive wrapped in an AggregateException, and a timeout arrives
                        // as a TaskCanceledException.
                        using (HttpResponseMessage response = client.SendAsync(request).Result)
                        {
                            // The body is read before the status is checked, so a device's error
                            // text can go into the failure message.
                            byte[] byBody = response.Content.ReadAsByteArrayAsync().Result;
                            if (response.IsSuccessStatusCode)
                            {
                                byResult = byBody;
                                return true;
                            }

                            // For example, a 401 with reason "Unauthorized" and an empty body
                            // gives "401 Unauthorized : ".
                            string strError = string.Format("{0} {1} : {2}", (int)response.StatusCode, response.ReasonPhrase, Encoding.UTF8.GetString(byBody));
                            byResult = Encoding.UTF8.GetBytes(strError);
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // GetBaseException unwraps the AggregateException from .Result, so the message
                // names the real cause, such as a socket or timeout error, instead of the
                // wrapper's generic text.
                Exception inner = e.GetBaseException();
                byResult = Encoding.UTF8.GetBytes(inner.Message);
                return false;
            }
        }

        /// <summary>
        /// Posts the firmware bytes as one file part and returns the reply body, or the error
        /// text.
        /// </summary>
        public static string FirmwareUpdate(string strUrl, string strID, string strPasswd, bool bMultipartFormData, byte[] byFile, string strFileName, string strCookie, HTTP_AUTH httpAuth)
        {
            // Runs on the caller's thread and blocks it for up to the timeout. strUrl is used as
            // the complete URI. The bool result is discarded, so the caller can only judge success
            // from the returned text.
            string strResult = "";
            HttpInterfaceRun(UploadSender(HTTP_GET_CGI.SET_CAMERA_FIRMWAREUPDATE_RUN, strUrl, strID, strPasswd, bMultipartFormData, byFile, strFileName, strCookie, httpAuth), ref strResult);
            return strResult;
        }

        /// <summary>
        /// Reads the file and posts it as one file part on its own thread. The reply goes to
        /// CallHttpInfo / CallHttpError as SET_SYSTEM_SETSYSTEMDATA_STEP2_SET.
        /// </summary>
        public static void DBFileUpload(string strUrl, string strID, string strPasswd, bool bMultipartFormData, string strFileFullName, string strFileName, HTTP_AUTH httpAuth)
        {
            // The file is read on the worker thread, so a large file does not block the caller. A
            // read failure, such as a missing file, is reported as a failure carrying the
            // exception's message.
            Thread thread = new Thread(() =>
            {
                string strResult = "";
                bool bResult;
                try
                {
                    byte[] byFile = File.ReadAllBytes(strFileFullName);
                    bResult = HttpInterfaceRun(UploadSender(HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP2_SET, strUrl, strID, strPasswd, bMultipartFormData, byFile, strFileName, null, httpAuth), ref strResult);
                }
                catch (Exception e)
                {
                    bResult = false;
                    strResult = e.Message;
                }
                Report(HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP2_SET, strUrl, bResult, strResult);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static HttpSenderModel UploadSender(HTTP_GET_CGI type, string strUrl, string strID, string strPasswd, bool bMultipartFormData, byte[] byFile, string strFileName, string strCookie, HTTP_AUTH httpAuth)
        {
            // strUrl is used as given, with no cgi-bin path added. When bMultipartFormData is
            // false, the raw file bytes go as an application/json body and FormDataTable is not
            // used.
            return new HttpSenderModel
            {
                type = type,
                strUri = strUrl,
                strID = strID,
                strPasswd = strPasswd,
                httpType = HTTP_TYPE.POST,
                bySendBuffer = byFile,
                FormDataTable = new System.Collections.Generic.Dictionary<string, string> { { "name", "file" }, { "filename", strFileName } },
                httpConType = bMultipartFormData ? HTTP_CONTYPE.MULTIPART : HTTP_CONTYPE.JSON,
                httpAuth = httpAuth,
                strCookie = strCookie
            };
        }

        private static void Report(HTTP_GET_CGI type, string strURL, bool bResult, string strResult)
        {
            // A row without an IP gives "http://:0", which is no Uri; its reply goes to host "".
            Uri uri;
            string strHost = Uri.TryCreate(strURL, UriKind.Absolute, out uri) ? uri.Host : "";
            if (bResult)
            {
                mainWindow.CallHttpInfo(type, strHost, strResult);
            }
            else
            {
                mainWindow.CallHttpError(type, strHost, strResult);
            }
        }

        /// <summary>
        /// The path of each request. Types sent through HttpDeviceInfo are under /cgi-bin/;
        /// callers that build the URL themselves add what their format shows.
        /// </summary>
        public static string GetHttpProtocol(HTTP_GET_CGI type)
        {
            switch (type)
            {
                // key=value replies
                case HTTP_GET_CGI.SETUP_SYSTEM_INFO: return "system_info.cgi";
                case HTTP_GET_CGI.SETUP_VIDEO_INSTALL: return "video_install.cgi";
                case HTTP_GET_CGI.SETUP_VIDEO_CODEC: return "video_codec.cgi";
                case HTTP_GET_CGI.SN: return "sn.cgi";
                case HTTP_GET_CGI.GET_NVR_SYSTEMINFO: return "nvr_systeminfo.cgi";
                case HTTP_GET_CGI.GET_NVR_NETWORKINFO: return "nvr_networkinfo.cgi";
                case HTTP_GET_CGI.SET_CAMERA_REBOOTING:
                case HTTP_GET_CGI.SET_CAMERA_REBOOTING_Multi: return "reboot.cgi";
                case HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT:
                case HTTP_GET_CGI.SET_CAMERA_FACTORYDEFAOUT_Multi: return "factory_default.cgi";
                // The new password follows as the parameter.
                case HTTP_GET_CGI.SET_PASSWORD_CAMERA_SET:
                case HTTP_GET_CGI.SET_PASSWORD_DVR_SET: return "password.cgi?newpasswd=";
                case HTTP_GET_CGI.GET_CAPABILITY:
                case HTTP_GET_CGI.GET_CAPABILITY_Multi: return "capability.cgi";

                // web API: JSON replies, a session after the login
                case HTTP_GET_CGI.SET_SETUP_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN_FORSET:
                case HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_NETWORK_STEP1_LOGIN_FORSET:
                case HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP1_LOGIN_FORSET:
                case HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN:
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN_FORSET: return "api/login";
                case HTTP_GET_CGI.SET_SETUP_STEP2_GETSETUP:
                case HTTP_GET_CGI.SET_SETUP_STEP3_SETSETUP: return "api/setup";
                case HTTP_GET_CGI.SET_SETUP_STEP2_GETAUDIO:
                case HTTP_GET_CGI.SET_SETUP_STEP3_SETAUDIO: return "api/audio";
                case HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET:
                case HTTP_GET_CGI.SET_TIMESYNC_STEP2_GET_FORSET:
                case HTTP_GET_CGI.SET_TIMESYNC_STEP3_SET: return "api/timesync";
                case HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET:
                case HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP2_GET_FORSET:
                case HTTP_GET_CGI.SET_MOSTIONSENSOR_STEP3_SET: return "api/motionsensor";
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET:
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP2_GET_FORSET:
                case HTTP_GET_CGI.SET_NETWORK_INFO_STEP3_SET: return "api/network";
                case HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET:
                case HTTP_GET_CGI.SET_NETWORK_UPNP_STEP2_GET_FORSET:
                case HTTP_GET_CGI.SET_NETWORK_UPNP_STEP3_SET: return "api/network/upnp";
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET:
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP2_GET_FORSET:
                case HTTP_GET_CGI.SET_NETWORK_DDNS_STEP3_SET: return "api/network/ddns";
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET:
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP2_GET_FORSET:
                case HTTP_GET_CGI.SET_NETWORK_HTTPS_STEP3_SET: return "api/network/https";
                case HTTP_GET_CGI.SET_SYSTEM_SETSYSTEMDATA_STEP3_PUT: return "api/systemdb";
                // The quoted file name follows.
                case HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP2_GET: return "/cgi-bin/api/systemdb?file=";
                // These three paths carry their own "cgi-bin/" prefix, for callers that put the
                // path after the host themselves.
                case HTTP_GET_CGI.SET_CAMERA_FIRMWAREUPDATE_RUN: return "cgi-bin/api/firmware/run";
                case HTTP_GET_CGI.SET_CAMERA_FIRMWAREUPDATE_CHECK: return "cgi-bin/api/firmware/check";
                case HTTP_GET_CGI.SET_CAMERA_WEBAPI_REBOOTING: return "cgi-bin/api/reboot";

                // AI box
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_READY: return "api/firmware/ready";
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_UPLOAD: return "api/firmware/upload";
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_RUN: return "api/firmware/run";
                case HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_PROGRESS: return "api/firmware/progress";
                case HTTP_GET_CGI.SET_AIBOX_SETUP_REBOOT: return "api/system/reboot";
                case HTTP_GET_CGI.SET_AIBOX_SETUP_FACTORIDEFAULT: return "api/system/factorydefault";
                case HTTP_GET_CGI.SET_ADBOX_PORT: return "api/system/port";
                case HTTP_GET_CGI.SET_ADBOX_SYSTEMDB_EXPORT_REQUEST: return "api/systemdb/export";
                // Any type without a case, such as FIRMUPDATE, gives "". Through HttpDeviceInfo
                // the URI then ends at "/cgi-bin/" followed by strParam.
                default: return "";
            }
        }
    }
}
