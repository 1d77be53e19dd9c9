/*
 * Holds one device's values as plain get/set properties over private fields, with no checks and no
 * change notification, so a row bound to a Device shows a later change only when the list is
 * rebound or refreshed. ClientGlobals keeps one instance for the direct-IP device.
 */
namespace CALRILIO
{
    // One discovered device: a row of the main list, bound by property name
    public class Device
    {
        /// <summary>
        /// Every string field starts as null until something sets it; nothing in this class fills
        /// in defaults or trims values.
        /// </summary>
        private string _deviceType;
        private string _serialNo;
        private string _ipAddress;
        private string _serverConfig;
        private string _deviceId;
        private string _status;
        private string _phyAddr;
        private string _logName;
        private string _location;
        private string _timezone;
        private string _kernel;
        /// <summary>
        /// Starts false, so a Device that has not been filled in reads as unencrypted.
        /// </summary>
        private bool _encrypted;
        /// <summary>
        /// Stored and returned exactly as given; this class does not encrypt, compare or check it.
        /// </summary>
        private string _password;
        private string _boardType;

        public string deviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public string serialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        public string ipAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public string serverConfig
        {
            get { return _serverConfig; }
            set { _serverConfig = value; }
        }

        public string deviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public string status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string phyAddr
        {
            get { return _phyAddr; }
            set { _phyAddr = value; }
        }

        public string logName
        {
            get { return _logName; }
            set { _logName = value; }
        }

        public string location
        {
            get { return _location; }
            set { _location = value; }
        }

        public string timezone
        {
            get { return _timezone; }
            set { _timezone = value; }
        }

        public string kernel
        {
            get { return _kernel; }
            set { _kernel = value; }
        }

        public bool encrypted
        {
            get { return _encrypted; }
            set { _encrypted = value; }
        }

        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string boardType
        {
            get { return _boardType; }
            set { _boardType = value; }
        }
    }
}
