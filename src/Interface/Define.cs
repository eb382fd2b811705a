/*
 * Shared protocol types: the request kinds, the HTTP method, body type and authentication choices
 * that make up an HttpSenderModel, the device kinds, and DEVICE_INFO, into which each search
 * reply's JSON is deserialized.
 */
namespace DeviceManager.Interface
{
    /// <summary>
    /// Every request the program sends; HttpConnector.GetHttpProtocol gives each one's path.
    /// </summary>
    public enum HTTP_GET_CGI
    {
        /// <summary>
        /// Members with no case in GetHttpProtocol, such as FIRMUPDATE and the SET_ADBOX_DATETIME
        /// ones, map to an empty path. The type also tells CallHttpInfo and CallHttpError which
        /// reply has arrived.
        /// </summary>
        FIRMUPDATE,
        GET_CAPABILITY,
        /// <summary>
        /// _Multi members share their path with the single form (capability.cgi here). They differ
        /// only in the type passed back with the reply.
        /// </summary>
        GET_CAPABILITY_Multi,
        GET_NVR_NETWORKINFO,
        GET_NVR_SYSTEMINFO,
        SETUP_SYSTEM_INFO,
        SETUP_VIDEO_CODEC,
        SETUP_VIDEO_INSTALL,
        SET_ADBOX_DATETIME,
        SET_ADBOX_DATETIME_SET,
        SET_ADBOX_DATETIME_SETUPINFO,
        SET_ADBOX_DATETIME_TIME,
        SET_ADBOX_IPADDR,
        SET_ADBOX_LICENSE,
        SET_ADBOX_LICENSE_VALIDATE,
        SET_ADBOX_PASSWORD_CHECKPW,
        SET_ADBOX_PASSWORD_SET,
        SET_ADBOX_PASSWORD_VALID,
        SET_ADBOX_PORT,
        SET_ADBOX_SYSTEMDB_EXPORT_DOWNLOAD,
        SET_ADBOX_SYSTEMDB_EXPORT_REQUEST,
        SET_ADBOX_SYSTEMDB_IMPORT,
        SET_ADBOX_SYSTEMINFO,
        SET_AIBOX_FIRMWAREUPDATE_PROGRESS,
        SET_AIBOX_FIRMWAREUPDATE_READY,
        SET_AIBOX_FIRMWAREUPDATE_RUN,
        SET_AIBOX_FIRMWAREUPDATE_UPLOAD,
        SET_AIBOX_SETUP_FACTORIDEFAULT,
        SET_AIBOX_SETUP_REBOOT,
        SET_CAMERA_FACTORYDEFAOUT,
        SET_CAMERA_FACTORYDEFAOUT_Multi,
        SET_CAMERA_FIRMWAREUPDATE_CHECK,
        SET_CAMERA_FIRMWAREUPDATE_RUN,
        SET_CAMERA_REBOOTING,
        SET_CAMERA_REBOOTING_Multi,
        SET_CAMERA_SETTING,
        SET_CAMERA_WEBAPI_REBOOTING,
        /// <summary>
        /// The STEP1, STEP2 and STEP3 members form login, read and write sequences. Each _FORSET
        /// member shares its path with the plain member and differs only in the type reported back.
        /// </summary>
        SET_MOSTIONSENSOR_STEP1_LOGIN,
        SET_MOSTIONSENSOR_STEP1_LOGIN_FORSET,
        SET_MOSTIONSENSOR_STEP2_GET,
        SET_MOSTIONSENSOR_STEP2_GET_FORSET,
        SET_MOSTIONSENSOR_STEP3_SET,
        SET_NETWORK_DDNS_STEP2_GET,
        SET_NETWORK_DDNS_STEP2_GET_FORSET,
        SET_NETWORK_DDNS_STEP3_SET,
        SET_NETWORK_HTTPS_STEP2_GET,
        SET_NETWORK_HTTPS_STEP2_GET_FORSET,
        SET_NETWORK_HTTPS_STEP3_SET,
        SET_NETWORK_INFO_STEP1_LOGIN,
        SET_NETWORK_INFO_STEP1_LOGIN_FORSET,
        SET_NETWORK_INFO_STEP2_GET,
        SET_NETWORK_INFO_STEP2_GET_FORSET,
        SET_NETWORK_INFO_STEP3_SET,
        SET_NETWORK_STEP1_LOGIN,
        SET_NETWORK_STEP1_LOGIN_FORSET,
        SET_NETWORK_UPNP_STEP2_GET,
        SET_NETWORK_UPNP_STEP2_GET_FORSET,
        SET_NETWORK_UPNP_STEP3_SET,
        SET_PASSWORD_CAMERA_SET,
        SET_PASSWORD_DVR_SET,
        SET_SETUP_STEP1_LOGIN,
        SET_SETUP_STEP2_GETAUDIO,
        SET_SETUP_STEP2_GETSETUP,
        SET_SETUP_STEP3_SETAUDIO,
        SET_SETUP_STEP3_SETSETUP,
        SET_SYSTEM_GETSYSTEMDATA_STEP1_LOGIN,
        SET_SYSTEM_GETSYSTEMDATA_STEP2_GET,
        SET_SYSTEM_SETSYSTEMDATA_STEP1_LOGIN,
        SET_SYSTEM_SETSYSTEMDATA_STEP2_SET,
        SET_SYSTEM_SETSYSTEMDATA_STEP3_PUT,
        SET_TIMESYNC_STEP1_LOGIN,
        SET_TIMESYNC_STEP1_LOGIN_FORSET,
        SET_TIMESYNC_STEP2_GET,
        SET_TIMESYNC_STEP2_GET_FORSET,
        SET_TIMESYNC_STEP3_SET,
        SN,
    }

    /// <summary>
    /// HttpInterfaceRun uses the member name as the HTTP method token through ToString(), so the
    /// names must stay exactly GET, POST and PUT.
    /// </summary>
    public enum HTTP_TYPE
    {
        GET,
        POST,
        PUT
    }

    public enum HTTP_CONTYPE
    {
        /// <summary>
        /// NON sends no body. JSON sends bySendBuffer as application/json when the buffer is not
        /// null. MULTIPART sends it as one octet-stream file part.
        /// </summary>
        NON,
        JSON,
        MULTIPART
    }

    public enum HTTP_AUTH
    {
        /// <summary>
        /// BASIC adds the Authorization header to the first request. DIGEST gives the credentials
        /// to the handler, which answers the device's 401 challenge.
        /// </summary>
        BASIC,
        DIGEST
    }

    /// <summary>
    /// The values of DEVICE_INFO.vend[2].
    /// </summary>
    public enum DEVICE_TYPE
    {
        /// <summary>
        /// Devices report the type as a number, so the declaration order sets the mapping: 0 is
        /// CAMERA, 1 is DVR, 2 is ADBOX.
        /// </summary>
        CAMERA,
        DVR,
        ADBOX
    }

    /// <summary>
    /// A device as a search reply gives it (JSON, one object per reply).
    /// </summary>
    public struct DEVICE_INFO
    {
        /// <summary>
        /// vend[2] is the device type: 0 camera, 1 recorder, 2 AI box.
        /// </summary>
        public byte[] vend;
        /// <summary>
        /// 1 static IP, 16 DHCP.
        /// </summary>
        public int net_type;
        /// <summary>
        /// Newtonsoft matches these fields to the reply's JSON keys by name. A key missing from the
        /// reply leaves the field at its default: null, or 0 for the ints.
        /// </summary>
        public string ip;
        public string mac;
        public string model;
        public string swver;
        public int http_port;
        /// <summary>
        /// 0 http, 1 https.
        /// </summary>
        public int http_type;
        public int rtsp_port;
    }
}
