using System.Collections.Generic;
using DeviceManager.Interface;

namespace DeviceManager.Model
{
    /// <summary>
    /// One request for HttpConnector.HttpInterfaceRun.
    /// </summary>
    public class HttpSenderModel
    {
        public HTTP_GET_CGI type;
        public string strUri;
        public string strID;
        public string strPasswd;
        public HTTP_TYPE httpType = HTTP_TYPE.GET;
        public Dictionary<string, string> HeaderTable;
        public byte[] bySendBuffer;
        /// <summary>
        /// For MULTIPART: "name" is the form field, "filename" the file name of the one part.
        /// </summary>
        public Dictionary<string, string> FormDataTable;
        public HTTP_CONTYPE httpConType = HTTP_CONTYPE.NON;
        public HTTP_AUTH httpAuth = HTTP_AUTH.BASIC;
        public string strCookie;
        /// <summary>
        /// Milliseconds; 0 takes the connector's default.
        /// </summary>
        public int nTimeOutTime = 0;
    }
}
