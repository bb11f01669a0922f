namespace DFPBridge
{
    /// <summary>
    /// One installed driver: the local scan values and, once the service has answered, its latest
    /// version, date, class and download details.
    /// </summary>
    public class DriverItem
    {
        public string deviceName;
        public string friendlyName;
        public string manufacturer;
        public string driverVersion;
        public string driverDate;
        public string hardwareID;
        public string deviceID;
        public string status;
        public string latestVersion;
        public string latestDate;
        public string driverClass;
        public string fileSize;
        public string downloadURL;
    }

    /// <summary>
    /// The request and answer shape of the driver service; snake_case fields bind its keys.
    /// </summary>
    public class DriverItemForRequest
    {
        public string hardware_id;
        public string latest_version;
        public string latest_date;
        public string manufacturer;
        public string driver_model;
        public string driver_class;
        public string download_url;
        public string file_size;
        public string product_id;
        public string scanCount;
    }
}
