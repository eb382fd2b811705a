/*
 * Tests MainWindowModel's in-memory device list without any network. The tests cover rows built
 * from search replies or by hand, refusal of duplicate IPs, editing, removal by IP or MAC,
 * selection, ping text, and merging of key=value and capability replies. Each test builds its own
 * model, so no state is shared between tests.
 */
using DeviceManager.Interface;
using DeviceManager.Model;
using Xunit;

namespace DeviceManager.Tests
{
    public class MainWindowModelTests
    {
        /// <summary>
        /// Only the IP and, optionally, the MAC are set; rows are found by IP everywhere else in
        /// these tests.
        /// </summary>
        private static LIST_DEVICEINFO Row(string strIP, string strMac = null)
        {
            return new LIST_DEVICEINFO { IPADDR = strIP, MACADDR = strMac };
        }

        [Fact]
        public void SearchReplyBecomesRowWithTypeText()
        {
            MainWindowModel model = new MainWindowModel();
            // The test expects vend[2] = 1 to map to the DVR type and http_type = 1 to the HTTPS
            // text. The raw DEVICE_INFO must stay reachable through GetDeviceNetworkInfo.
            model.AddDeviceList(new DEVICE_INFO { vend = new byte[] { 0, 0, 1 }, ip = "127.0.0.3", mac = "00:11", model = "NVR16", swver = "NVR16.1.4", http_port = 8080, http_type = 1, rtsp_port = 554 });

            LIST_DEVICEINFO row = Assert.Single(model.DeviceList);
            Assert.Equal(Define.DEVICE_TYPE_DVR, row.DEVICETYPE);
            Assert.Equal(Define.HTTP_TYPE_HTTPS, row.HTTPTYPE);
            Assert.Equal(1, row.nHttpType);
            Assert.Equal(8080, row.HTTPPort);
            Assert.Equal(554, row.RtspPort);
            Assert.Equal("NVR16.1.4", row.SWVer);
            Assert.Equal(1, model.GetDeviceNetworkInfo("127.0.0.3").vend[2]);
        }

        [Fact]
        public void SameIPIsRefused()
        {
            MainWindowModel model = new MainWindowModel();
            Assert.True(model.AddDevice(Row("127.0.0.2")));
            // A second row with an IP already in the list is refused with false, and the list
            // keeps one row.
            Assert.False(model.AddDevice(Row("127.0.0.2")));
            Assert.Single(model.DeviceList);
        }

        [Fact]
        public void EditAndRemoveByIPDeleteByMac()
        {
            MainWindowModel model = new MainWindowModel();
            model.AddDevice(Row("127.0.0.2", "AA"));
            model.AddDevice(Row("127.0.0.3", "BB"));
            model.AddDevice(Row("127.0.0.4", "CC"));

            LIST_DEVICEINFO edit = Row("127.0.0.2");
            edit.HTTPPort = 8081;
            edit.ID = "USER";
            edit.mDeviceData.vend[2] = 2;
            model.EditDevice(edit);
            LIST_DEVICEINFO row = model.GetDeviceInfo("127.0.0.2");
            // The edit is matched by IP and its values are copied into the stored row, so the row
            // returned is not the edit object.
            Assert.NotSame(edit, row);
            Assert.Equal(8081, row.HTTPPort);
            Assert.Equal("USER", row.ID);
            Assert.Equal(2, row.mDeviceData.vend[2]);

            // RemoveDevice finds its row by IP, while DeleteDeviceItem finds its row by MAC, here
            // "CC".
            model.RemoveDevice(Row("127.0.0.3"));
            model.DeleteDeviceItem("CC");
            Assert.Equal("127.0.0.2", Assert.Single(model.DeviceList).IPADDR);
            // An IP that is not in the list gives null.
            Assert.Null(model.GetDeviceInfo("127.0.0.3"));
        }

        [Fact]
        public void CheckAllAndCheckedDevices()
        {
            MainWindowModel model = new MainWindowModel();
            model.AddDevice(Row("127.0.0.2"));
            model.AddDevice(Row("127.0.0.3"));

            model.DeviceAllCheck(true);
            Assert.Equal(2, model.GetCheckedDevice().Count);

            model.DeviceAllCheck(false);
            // After the check is cleared on every row, one row's Selected flag is set directly,
            // and GetCheckedDevice must return just that row.
            model.GetDeviceInfo("127.0.0.3").Selected = true;
            Assert.Equal("127.0.0.3", Assert.Single(model.GetCheckedDevice()).IPADDR);
        }

        [Fact]
        public void PingResultIsShownAsThePreviewReadsIt()
        {
            MainWindowModel model = new MainWindowModel();
            model.AddDevice(Row("127.0.0.2"));
            model.AddDevice(Row("127.0.0.3"));

            model.PingResult("127.0.0.2", true);
            model.PingResult("127.0.0.3", false);

            // UpdatePreviewAddr previews only rows whose PING contains "ok".
            Assert.Contains("ok", model.GetDeviceInfo("127.0.0.2").PING.ToLower());
            Assert.DoesNotContain("ok", model.GetDeviceInfo("127.0.0.3").PING.ToLower());
        }

        [Fact]
        public void KeyValueReplyIsMergedIntoDeviceInfo()
        {
            MainWindowModel model = new MainWindowModel();
            model.AddDevice(Row("127.0.0.2"));

            model.PushDeviceInfo(HTTP_GET_CGI.SETUP_SYSTEM_INFO, "127.0.0.2", "macaddr=00:11:22\r\nhwver=IPCAM\n");
            // Both line-end forms are accepted, and the later "hwver" overwrites the first. The
            // value keeps everything after the first '=', and a line without '=' adds nothing, so
            // three keys remain.
            model.PushDeviceInfo(HTTP_GET_CGI.SN, "127.0.0.2", "hwver=IPCAM2\nurl=http://x/?a=b\nnovalue\n");

            LIST_DEVICEINFO row = model.GetDeviceInfo("127.0.0.2");
            Assert.Equal("00:11:22", row.mDeviceInfo["macaddr"]);
            Assert.Equal("IPCAM2", row.mDeviceInfo["hwver"]);
            Assert.Equal("http://x/?a=b", row.mDeviceInfo["url"]);
            Assert.Equal(3, row.mDeviceInfo.Count);
        }

        [Fact]
        public void CapabilityReplyIsStoredAndReturned()
        {
            MainWindowModel model = new MainWindowModel();
            model.AddDevice(Row("127.0.0.2"));

            LIST_DEVICEINFO row = model.PushDeviceCapability("127.0.0.2", "{\"data\":{\"audio\":true}}");
            // The stored row itself is returned, holding the parsed JSON.
            Assert.Same(model.GetDeviceInfo("127.0.0.2"), row);
            Assert.True((bool)row.json_DeviceFromWebCapability["data"]["audio"]);

            // An IP that is not in the list gives null, and nothing is stored.
            Assert.Null(model.PushDeviceCapability("127.0.0.9", "{}"));
        }
    }
}
