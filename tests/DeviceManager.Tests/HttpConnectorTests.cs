/*
 * Tests HttpConnector's synchronous calls against an emulated camera, recorder and AI box that
 * DeviceStubFixture starts on three loopback addresses. xUnit creates the fixture once for
 * HttpConnectorTests through IClassFixture and disposes it after the class's tests. Each test
 * builds an HttpSenderModel through Sender and Url and runs it through Run or HttpInterfaceRun,
 * then parses or checks the reply. Tests that need a camera session first call Login and pass the
 * returned cookie on later requests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DeviceManager.Interface;
using DeviceManager.Model;
using DeviceStub;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DeviceManager.Tests
{
    /// <summary>
    /// The device stand-in, started in the test run on addresses and a port of its own.
    /// </summary>
    public sealed class DeviceStubFixture : IDisposable
    {
        public const string CAMERA = "127.0.0.12";
        public const string RECORDER = "127.0.0.13";
        public const string AIBOX = "127.0.0.14";
        public const string ID = "ADMIN";
        public const string PASSWD = "1234";
        public readonly int nPort;
        private readonly IDisposable m_stub;

        public DeviceStubFixture()
        {
            // Binding port 0 makes the OS choose a free port on the camera address; the port is
            // read, then released so the devices can bind it.
            TcpListener listener = new TcpListener(IPAddress.Parse(CAMERA), 0);
            listener.Start();
            nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // A search port of 0 starts no UDP search answer, so only the three HTTP listeners
            // run, all on nPort.
            m_stub = DeviceStubHost.Start(CAMERA, RECORDER, AIBOX, nPort, 0, ID, PASSWD);
        }

        public void Dispose()
        {
            // Stops all three devices; the fixture owns the handle Start returned.
            m_stub.Dispose();
        }
    }

    /// <summary>
    /// HttpConnector's synchronous calls, sent as the program sends them.
    /// </summary>
    public class HttpConnectorTests : IClassFixture<DeviceStubFixture>
    {
        private const string ID = DeviceStubFixture.ID;
        private const string PASSWD = DeviceStubFixture.PASSWD;
        // The login JSON as the views build it.
        private const string LOGIN_BODY = "{\"login\":{\"userid\":\"" + ID + "\",\"passwd\":\"" + PASSWD + "\",\"timestamp\":1700000000000}}";
        private readonly int m_nPort;

        public HttpConnectorTests(DeviceStubFixture stub)
        {
            m_nPort = stub.nPort;
        }

        private string Url(string strIP, string strPath)
        {
            return string.Format("http://{0}:{1}/{2}", strIP, m_nPort, strPath);
        }

        /// <summary>
        /// Every request sent through here uses the fixture's account and JSON content; a null body
        /// leaves bySendBuffer null, and the cookie is only set when one is given.
        /// </summary>
        private HttpSenderModel Sender(string strIP, string strPath, HTTP_TYPE httpType, HTTP_AUTH httpAuth, string strCookie = null, string strBody = null)
        {
            return new HttpSenderModel
            {
                strUri = Url(strIP, strPath),
                strID = ID,
                strPasswd = PASSWD,
                httpType = httpType,
                httpAuth = httpAuth,
                httpConType = HTTP_CONTYPE.JSON,
                bySendBuffer = strBody == null ? null : Encoding.UTF8.GetBytes(strBody),
                strCookie = strCookie
            };
        }

        /// <summary>
        /// On failure, the text HttpInterfaceRun wrote into strResult becomes the assertion
        /// message, so the test output shows the connector's error.
        /// </summary>
        private static string Run(HttpSenderModel httpSender)
        {
            string strResult = "";
            Assert.True(HttpConnector.HttpInterfaceRun(httpSender, ref strResult), strResult);
            return strResult;
        }

        /// <summary>
        /// The camera login as MultiThreadStatusView sends it; returns the session cookie.
        /// </summary>
        private string Login(string strIP)
        {
            // The login reply is JSON, and the cookie is built as "ISESSIONID=" followed by the
            // value at data.login.ISESSIONID.
            JObject json = JObject.Parse(Run(Sender(strIP, "cgi-bin/" + HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_NETWORK_INFO_STEP1_LOGIN), HTTP_TYPE.POST, HTTP_AUTH.BASIC, null, LOGIN_BODY)));
            return "ISESSIONID=" + json["data"]["login"]["ISESSIONID"];
        }

        [Fact]
        public void BasicRequestReturnsTheBody()
        {
            // Only address and account are set here; every other field keeps the model's defaults,
            // and the plain-text reply is expected to contain "swver2=".
            HttpSenderModel httpSender = new HttpSenderModel { strUri = Url(DeviceStubFixture.CAMERA, "cgi-bin/" + HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SETUP_SYSTEM_INFO)), strID = ID, strPasswd = PASSWD };

            Assert.Contains("swver2=", Run(httpSender));
        }

        [Fact]
        public void DigestRequestAnswersTheChallenge()
        {
            JObject json = JObject.Parse(Run(Sender(DeviceStubFixture.AIBOX, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_PORT), HTTP_TYPE.GET, HTTP_AUTH.DIGEST)));

            // The AI box's port reply is expected to report the fixture's HTTP port in its "https"
            // field.
            Assert.Equal(m_nPort, (int)json["https"]);

            // HttpDeviceInfo sends this way to every device: a camera's Basic challenge is
            // answered too, and the login body goes again with the answer.
            json = JObject.Parse(Run(Sender(DeviceStubFixture.CAMERA, "cgi-bin/" + HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_TIMESYNC_STEP1_LOGIN), HTTP_TYPE.POST, HTTP_AUTH.DIGEST, null, LOGIN_BODY)));

            Assert.NotNull(json["data"]["login"]["ISESSIONID"]);
        }

        [Fact]
        public void FailuresGiveTheirErrorText()
        {
            string strResult = "";
            HttpSenderModel basic = Sender(DeviceStubFixture.RECORDER, "cgi-bin/" + HttpConnector.GetHttpProtocol(HTTP_GET_CGI.GET_NVR_SYSTEMINFO), HTTP_TYPE.GET, HTTP_AUTH.BASIC);
            basic.strPasswd = "wrong";
            // A wrong password must make the call return false, with the result text starting with
            // the status line.
            Assert.False(HttpConnector.HttpInterfaceRun(basic, ref strResult));
            Assert.StartsWith("401 Unauthorized : ", strResult);

            // Nothing listens there: the exception's message.
            HttpSenderModel unreachable = Sender("127.0.0.15", "", HTTP_TYPE.GET, HTTP_AUTH.BASIC);
            // The fixture binds no listener on 127.0.0.15.
            Assert.False(HttpConnector.HttpInterfaceRun(unreachable, ref strResult));
            Assert.NotEmpty(strResult);
        }

        [Fact]
        public void ByteFormGivesTheBytes()
        {
            // The camera DB download as CallHttpInfo sends it: the quoted file name after the path.
            string strUri = string.Format("http://{0}:{1}{2}\"{3}\"", DeviceStubFixture.CAMERA, m_nPort, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_SYSTEM_GETSYSTEMDATA_STEP2_GET), "db_IPCAM.2.1.0_20240102_030405.ndb");
            HttpSenderModel httpSender = new HttpSenderModel { strUri = strUri, strID = ID, strPasswd = PASSWD, httpConType = HTTP_CONTYPE.JSON, strCookie = Login(DeviceStubFixture.CAMERA) };
            byte[] buffer = null;
            // The byte[] overload fills the buffer with the response body.
            Assert.True(HttpConnector.HttpInterfaceRun(httpSender, ref buffer));
            Assert.NotEmpty(buffer);
        }

        [Fact]
        public void AiBoxFirmwareUploadSendsChunksWithContentRange()
        {
            // Above one chunk of 1 MiB, so the upload takes two.
            byte[] byFile = new byte[1024 * 1024 + 4096];
            // Seed 1 gives the same file content on every run.
            new Random(1).NextBytes(byFile);
            string strIP = DeviceStubFixture.AIBOX;

            // The ready reply's token and expiry are sent as headers with every chunk of the
            // upload.
            JObject ready = JObject.Parse(Run(Sender(strIP, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_READY), HTTP_TYPE.POST, HTTP_AUTH.DIGEST, null, string.Format("{{\"filesize\": {0}}}", byFile.Length))));
            Dictionary<string, string> HeaderTable = new Dictionary<string, string> { { "X-Auth-Token", ready["token"].ToString() }, { "X-Auth-Expires", ready["expires"].ToString() } };

            JObject reply = null;
            // With 1,052,672 bytes, the first pass sends bytes 0-1048575 and the second sends
            // 1048576-1052671 (4,096 bytes), each labelled "/1052672".
            for (int nPos = 0; nPos < byFile.Length; nPos += 1024 * 1024)
            {
                // Math.Min trims the last chunk to what remains.
                byte[] byPacket = new byte[Math.Min(1024 * 1024, byFile.Length - nPos)];
                Buffer.BlockCopy(byFile, nPos, byPacket, 0, byPacket.Length);
                // Content-Range is a body header: the connector puts it on the multipart content.
                HeaderTable["Content-Range"] = string.Format("bytes {0}-{1}/{2}", nPos, nPos + byPacket.Length - 1, byFile.Length);
                HttpSenderModel upload = Sender(strIP, HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBOX_FIRMWAREUPDATE_UPLOAD), HTTP_TYPE.POST, HTTP_AUTH.DIGEST);
                // The same dictionary is reused for each chunk, and only Content-Range changes
                // between passes.
                upload.HeaderTable = HeaderTable;
                upload.bySendBuffer = byPacket;
                upload.httpConType = HTTP_CONTYPE.MULTIPART;
                upload.FormDataTable = new Dictionary<string, string> { { "name", "file" }, { "filename", "AIBOX.3.1.0.bin" } };
                reply = JObject.Parse(Run(upload));
            }

            // Only the reply to the last chunk is checked; its "received" count must equal the
            // whole file length.
            Assert.Equal(byFile.Length, (int)reply["received"]);
        }

        [Fact]
        public void CameraFirmwareUploadReturnsTheStoredPath()
        {
            string strIP = DeviceStubFixture.CAMERA;

            // The camera needs the login cookie for the upload, and the JSON reply's "file0" must
            // end with the uploaded file name.
            string strResponse = HttpConnector.FirmwareUpdate(Url(strIP, "upload"), ID, PASSWD, true, new byte[] { 1, 2, 3, 4 }, "IPCAM.2.2.0.bin", Login(strIP), HTTP_AUTH.BASIC);

            Assert.EndsWith("/IPCAM.2.2.0.bin", (string)JObject.Parse(strResponse)["file0"]);
        }
    }
}
