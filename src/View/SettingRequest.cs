using System;
using System.Windows;
using System.Windows.Controls;
using DeviceManager.Model;
using DeviceManager.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DeviceManager.View
{
    /// <summary>
    /// What the views send and show: the session login and step-3 set of the setting views, and
    /// the status lines. The replies come back through MainWindow.CallHttpInfo / CallHttpError.
    /// </summary>
    internal static class SettingRequest
    {
        public static string GetURL(LIST_DEVICEINFO deviceinfo)
        {
            return string.Format("{0}://{1}:{2}", Define.GetHttpType(deviceinfo.nHttpType), deviceinfo.IPADDR, deviceinfo.HTTPPort);
        }

        /// <summary>
        /// Step 1 of a flow: the login JSON, with the time in milliseconds since the Unix epoch,
        /// truncated to whole seconds.
        /// </summary>
        public static void Login(MainWindow mainWindow, HTTP_GET_CGI type, LIST_DEVICEINFO deviceinfo)
        {
            if (deviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            TimeSpan time = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
            JObject login = new JObject
            {
                { "userid", mainWindow.GetAccountID(deviceinfo)},
                { "passwd", mainWindow.GetAccountPass(deviceinfo)},
                { "timestamp", (long)time.TotalSeconds*1000},
            };
            JObject loginObject = new JObject
            {
                { "login", login}
            };

            HttpConnector.HttpDeviceInfo(type, GetURL(deviceinfo), "", mainWindow.GetAccountID(deviceinfo), mainWindow.GetAccountPass(deviceinfo), HTTP_TYPE.POST, loginObject.ToString(), "");
        }

        /// <summary>
        /// Step 3 of a flow: the edits merged over a copy of the freshly read data, put with the
        /// session of step 1. An edited array replaces the device's one.
        /// </summary>
        public static void Set(MainWindow mainWindow, HTTP_GET_CGI type, LIST_DEVICEINFO deviceinfo, JObject jsonFresh, JObject jsonEdit)
        {
            JObject jsonSet = (JObject)jsonFresh.DeepClone();
            jsonSet.Merge(jsonEdit, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });

            HttpConnector.HttpDeviceInfo(type, GetURL(deviceinfo), "", mainWindow.GetAccountID(deviceinfo), mainWindow.GetAccountPass(deviceinfo), HTTP_TYPE.PUT, jsonSet.ToString(), deviceinfo.strLoginISESSIONID);
        }

        /// <summary>
        /// The box's JSON object, or null once the parser's message is shown.
        /// </summary>
        public static JObject ParseEdit(TextBox textBox)
        {
            try
            {
                return JObject.Parse(textBox.Text);
            }
            catch (JsonReaderException e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Shows the JSON in the box; callable from any thread.
        /// </summary>
        public static void Show(TextBox textBox, JObject json)
        {
            string strJson = json.ToString();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                textBox.Text = strJson;
            }));
        }

        /// <summary>
        /// Adds "ip : text" at the top of the status list; callable from any thread.
        /// </summary>
        public static void AddStatus(ListBox listBox, string strIP, string strMessage)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                listBox.Items.Insert(0, string.Format("{0} : {1}", strIP, strMessage));
            }));
        }
    }
}
