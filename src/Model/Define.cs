namespace DeviceManager.Model
{
    public enum SUBVIEW
    {
        IPSETTING,
        SYSTEM,
        PASSWORD,
        SYSTEMINFO,
        TIMESETTING,
        DEVICESETUP,
        NETWORK,
        MOTIONSENSOR,
        FIRMWARE,
        AIBOX,
        SCRIPT_EXCUTION
    }

    public enum LOGLEVEL
    {
        ERROR,
        ALERT,
        INFO
    }

    public static class Define
    {
        // Protocol column texts
        public const string HTTP_TYPE_HTTP = "HTTP";
        public const string HTTP_TYPE_HTTPS = "HTTPS";

        // Type column texts, as the device list CSV header names them
        public const string DEVICE_TYPE_CAMERA = "CAMERA";
        public const string DEVICE_TYPE_DVR = "DVR/NVR";
        public const string DEVICE_TYPE_AIBOX = "AIBOX";

        public enum VIEWTYPE
        {
            CUSTOM_EDITOR
        }

        public enum DeviceSearchType
        {
            LOCAL,
            FILE_LIST
        }

        public static DeviceSearchType gDeviceSerchMode = DeviceSearchType.LOCAL;

        /// <summary>
        /// URL scheme for a device's nHttpType: 0 is http, anything else https.
        /// </summary>
        public static string GetHttpType(int nHttpType)
        {
            if (nHttpType == 0)
            {
                return "http";
            }
            return "https";
        }
    }
}
