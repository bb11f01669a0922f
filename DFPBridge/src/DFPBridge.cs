/*
 * Collects the installed Plug and Play drivers through PowerShell and WMI, sends them to a
 * driver-update service, and marks each driver as out of date or current. getDriverList exports
 * the drivers to a CSV in the temp folder and parses it into DriverItem objects, one per distinct
 * hardware ID. It posts comma-joined field lists to the service, merges the reply back by hardware
 * ID, and writes JSON snapshots to temp files. Callers read results from those files rather than
 * from return values. fixDriverNew and fixEDDriverNew fetch per-device details through
 * getDeviceInfo and save the reply under a caller-chosen temp file name.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.IO;

namespace DFPBridge
{
    /// <summary>
    /// Holds no instance state, so every call works only on its own locals and the temp folder;
    /// files under fixed names are overwritten by each run.
    /// </summary>
    public class DFPBridge
    {
        /// <summary>
        /// Endpoint that getDriverInfo posts the batched driver request to.
        /// </summary>
        private static string URL_GET_DRIVER_INFO = ServiceUrl.Of("https://www.updates.example/api/driver-dump");
        /// <summary>
        /// Endpoint that getDeviceInfo posts a single hardware ID to.
        /// </summary>
        private static string URL_GET_HARDWARE_INFO = ServiceUrl.Of("https://www.updates.example/api/hardware-detail");

        /// <summary>
        /// Status written to DriverItem.status when isVersionNew reports a newer version from the
        /// service; DRIVER_STATUS_UPDATED is used otherwise.
        /// </summary>
        private static string DRIVER_STATUS_OUTOFDATE = "OUT_OF_DATE";
        private static string DRIVER_STATUS_UPDATED = "UPDATED";

        private const string DRIVER_TEXT_FILE = "DriverResults.txt";
        /// <summary>
        /// Receives the merged driver list as JSON once the service reply has been applied.
        /// </summary>
        private const string DRIVER_TEXT_FILENEW = "DriverResultsNew.txt";
        /// <summary>
        /// Deleted at the start of getDriverList and rewritten with the exception message if its
        /// outer try fails, so it only reflects the latest run.
        /// </summary>
        private const string DFP_ERROR_FILE = "DFPError.txt";

        /// <summary>
        /// Always returns "{}"; the real output is DriverDataRequest.txt, DriverDataResponse.txt,
        /// DriverResultsNew.txt or DFPError.txt in the temp folder. scanCount and productId are
        /// copied into the request unchanged.
        /// </summary>
        public async Task<string> getDriverList(string scanCount, string productId)
        {
            string jsonRequest;
            string emptyData = "{}";

            string outFilepath = "\"" + Path.GetTempPath() + "PSDrivers.csv\"";

            // Clears any error left by an earlier run before this one can record its own.
            if (File.Exists(Path.GetTempPath() + DFP_ERROR_FILE))
            {
                File.Delete(Path.GetTempPath() + DFP_ERROR_FILE);
            }

            // get ALL INSTALLED Drivers using powershell with 'Get-WmiObject Win32_PnPSignedDriver' - We can NOT use Get-WindowsDriver as this cmdlet is for installing a driver NOT retrieving a list
            string createCsvPS = "Get-WmiObject Win32_PnPSignedDriver| select devicename, FriendlyName, Manufacturer, DriverVersion, DriverDate, HardwareID, DeviceID  | Export-CSV -Path \"" + outFilepath + "\"";

            // Runs PowerShell hidden and waits for it to exit, so the CSV is complete before it is
            // read below.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "powershell.exe";
            startInfo.Arguments = "-Command \"" + createCsvPS + "\"";
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            using Process process = new Process() { StartInfo = startInfo };
            process.Start();
            process.WaitForExit();

            //read the CSV
            string AllDriversText = File.ReadAllText(Path.GetTempPath() + "PSDrivers.csv");

            // Parsed DriverItem objects, serialized once before the request and again after the
            // reply is merged.
            ArrayList AllDriversList = new ArrayList();

            // A single request object whose fields grow into parallel comma-separated lists, one
            // entry per accepted driver in the same order.
            DriverItemForRequest driversInfo = new DriverItemForRequest();
            // Used as a set of raw hardware IDs already seen; the value is never read. The first
            // row for an ID wins and later duplicates are skipped.
            Dictionary<string, string> arrHardwarePair = new Dictionary<string, string>();

            try
            {
                // An empty CSV skips parsing, the request and all output files, and the method
                // still returns "{}".
                if (AllDriversText != "")
                {
                    //split the csv file at each new line
                    bool firstLine = true;
                    bool secondLine = true;
                    foreach (string line in AllDriversText.Split('\n'))
                    {
                        string tmpStr = line;
                        // Skips the first two lines, which Export-CSV writes as the
                        // type-information line and the column header. Later blank lines fall
                        // through and are dropped by the field-count check.
                        if (tmpStr.Trim() == "" || firstLine || secondLine)
                        {
                            if (firstLine)
                            {
                                firstLine = false;
                                continue;
                            }
                            else if (secondLine)
                            {
                                secondLine = false;
                                continue;
                            }

                        }
                        tmpStr = tmpStr.Trim().Trim('"');

                        // Export-CSV quotes every field, so fields are split between the quotes
                        // and a value that itself contains a comma stays in its column.
                        string[] data = tmpStr.Split(new string[] { "\",\"" }, StringSplitOptions.None);
                        // Rows with fewer than seven fields, including blank lines, are ignored.
                        if (data.Length >= 7)
                        {
                            string hardware_id = data[5];
                            if (!arrHardwarePair.ContainsKey(hardware_id))
                            {
                                arrHardwarePair.Add(hardware_id, hardware_id);
                                DriverItem tmp = new DriverItem();
                                tmp.deviceName = data[0];
                                tmp.friendlyName = data[1];
                                tmp.manufacturer = data[2];
                                tmp.driverVersion = data[3];
                                // Keeps the leading yyyyMMdd part of a WMI date, e.g.
                                // "20210315000000.******+000" becomes "20210315"; shorter values
                                // are kept as they are.
                                if (data[4] != "" && data[4].Length >= 8)
                                {
                                    tmp.driverDate = data[4].Substring(0, 8);
                                }
                                else
                                {
                                    tmp.driverDate = data[4];
                                }

                                tmp.hardwareID = data[5];
                                tmp.deviceID = data[6];
                                tmp.status = "";
                                // Rows lacking a version or device name are left out of both the
                                // list and the request, but their ID stays in arrHardwarePair.
                                if (tmp.driverVersion != null && tmp.driverVersion != "" && tmp.deviceName != null && tmp.deviceName != "")
                                {
                                    AllDriversList.Add(tmp);
                                    //send the data to API
                                    if (data[5] == null || data[5] == "")
                                    {
                                        data[5] = "null";
                                    }
                                    if (data[3] == null || data[3] == "")
                                    {
                                        data[3] = "null";
                                    }
                                    if (data[2] == null || data[2] == "")
                                    {
                                        data[2] = "null";
                                    }
                                    if (data[1] == null || data[1] == "")
                                    {
                                        data[1] = "null";
                                    }
                                    // Empty fields go out as the text null so every list keeps one
                                    // slot per driver. Each field ends with a comma, e.g.
                                    // "PCI\VEN_1&DEV_2,USB\VID_3&PID_4,".
                                    driversInfo.hardware_id += filterHardwareId(data[5]) + ",";
                                    driversInfo.latest_version += data[3] + ",";
                                    driversInfo.manufacturer += data[2] + ",";
                                    driversInfo.driver_model += data[1] + ",";
                                    // Set on every accepted row; it stays unset if no row
                                    // qualifies.
                                    driversInfo.product_id = productId;
                                }
                                
                            }
                        }
                    }

                    //add scanCount to payload
                    driversInfo.scanCount = scanCount;
                    string json = JsonConvert.SerializeObject(AllDriversList);
                    File.WriteAllText(Path.GetTempPath() + "DriverDataRequest.txt", json);

                    // The serialized request sends the accumulated lists plus scanCount and
                    // product_id.
                    jsonRequest = DriverItemToJSON(driversInfo);

                    //driver response data
                    string respData = Task.Run<string>(async () => await getDriverInfo(jsonRequest)).Result;
                    File.WriteAllText(Path.GetTempPath() + "DriverDataResponse.txt", respData);

                    // The reply must be a JSON object with a "data" member; a JSON false there
                    // converts to the string "False" and means nothing is merged.
                    dynamic respJson = Newtonsoft.Json.JsonConvert.DeserializeObject(respData);
                    string dataString = Convert.ToString(respJson["data"]);
                    if (dataString != "False")
                    {
                        foreach (DriverItemForRequest itemData in JSONToDriverItemArray(dataString))
                        {
                            // The service's ID is matched against the local ID reduced by
                            // filterHardwareId, ignoring case. Entries with no local match are
                            // ignored.
                            DriverItem driverItem = findDriverByHardwareId(AllDriversList, itemData.hardware_id);
                            if (driverItem != null)
                            {
                                string driverVersion = driverItem.driverVersion;
                                string latestVersion = itemData.latest_version;

                                // Computed before latestVersion is overwritten, comparing the
                                // installed version with the service's version.
                                bool versionIsNew = isVersionNew(driverVersion, latestVersion);

                                driverItem.latestVersion = latestVersion;
                                driverItem.latestDate = itemData.latest_date;
                                // Manufacturer takes the service's value; the local one stays
                                // when the service leaves it out.
                                driverItem.manufacturer = itemData.manufacturer ?? driverItem.manufacturer;
                                driverItem.driverClass = itemData.driver_class;

                                if (versionIsNew)
                                {
                                    driverItem.status = DRIVER_STATUS_OUTOFDATE;
                                }
                                else
                                {
                                    driverItem.status = DRIVER_STATUS_UPDATED;
                                }

                                // driverItem is already the object held in the list, so the
                                // changes above are visible even if no entry matches here.
                                updateDriverByHardwareId(AllDriversList, driverItem);
                            }
                        }

                        //now compile json string and write it to the file
                        string driveroutput = JsonConvert.SerializeObject(AllDriversList);

                        //write the file back
                        string DriverTextFileNew = Path.GetTempPath() + DRIVER_TEXT_FILENEW;

                        // A write failure here is only printed to the console and does not reach
                        // DFPError.txt.
                        try
                        {
                            // Write the JSON string to a file.
                            File.WriteAllText(DriverTextFileNew, driveroutput);
                            System.Console.WriteLine("Written string data to " + DriverTextFileNew);
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine(e.Message);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                File.WriteAllText(Path.GetTempPath() + DFP_ERROR_FILE, e.Message);
            }

            // Returned on every path.
            return emptyData;
        }

        /// <summary>
        /// Returns the first item whose two-segment hardware ID equals hardwareId ignoring case, or
        /// null. A null hardwareId throws.
        /// </summary>
        private DriverItem findDriverByHardwareId(ArrayList arrItems, string hardwareId)
        {
            DriverItem di = null;
            foreach (DriverItem driverItem in arrItems)
            {
                if (filterHardwareId(driverItem.hardwareID).ToLower() == hardwareId.ToLower())
                {
                    di = driverItem;
                    break;
                }
            }
            return di;
        }

        /// <summary>
        /// Replaces the first entry whose filtered ID equals di.hardwareID as given, ignoring case.
        /// The list is left untouched when none matches.
        /// </summary>
        private void updateDriverByHardwareId(ArrayList arrItems, DriverItem di)
        {
            for (int i = 0; i < arrItems.Count; i++)
            {
                DriverItem driverItem = (DriverItem)arrItems[i];
                if (filterHardwareId(driverItem.hardwareID).ToLower() == di.hardwareID.ToLower())
                {
                    arrItems[i] = di;
                    break;
                }
            }
        }

        private bool isVersionNew(string current, string updated)
        {
            bool retStatus = false;
            try
            {
                string[] currentArr = current.Split('.');
                string[] updatedArr = updated.Split('.');

                ArrayList listCurrent = new ArrayList();
                listCurrent.AddRange(currentArr);
                ArrayList listUpdated = new ArrayList();
                listUpdated.AddRange(updatedArr);

                //the two lists must be the same, so add 0 to the shorter if they are not the same size
                int cnt1 = currentArr.Length;
                int cnt2 = updatedArr.Length;
                if (cnt1 > cnt2)
                {
                    for (int i = 0; i < cnt1 - cnt2; i++)
                    {
                        listUpdated.Add("0");
                    }
                }
                else if (cnt2 > cnt1)
                {
                    for (int i = 0; i < cnt2 - cnt1; i++)
                    {
                        listCurrent.Add("0");
                    }
                }

                //they are now the same length
                bool comparisonComplete = false;
                int j = 0;
                while (!comparisonComplete)
                {
                    // A part that is not a whole number, e.g. "1.0a" or an empty version, throws
                    // here and is caught below, so the method returns false.
                    Int64 currentNum = Convert.ToInt64(listCurrent[j]);
                    Int64 updateNum = Convert.ToInt64(listUpdated[j]);
                    if (updateNum > currentNum)
                    {
                        retStatus = true;//update is required b/c fist num greater than the second
                        comparisonComplete = true;
                    }
                    else if (updateNum < currentNum)
                    {
                        retStatus = false;//update not required b/c second not greater than the first
                        comparisonComplete = true;
                    }
                    else
                    {

                        if ((j + 1) >= listCurrent.Count)
                        {
                            comparisonComplete = true;
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return retStatus;
        }

        private string DriverItemToJSON(DriverItemForRequest itemForReq)
        {
            return JsonConvert.SerializeObject(itemForReq);
        }

        /// <summary>
        /// Maps each element of the service's JSON array to a DriverItemForRequest; version_date is
        /// read into latest_date. Fields missing from an element are left unset, while hardware_id
        /// is always assigned.
        /// </summary>
        private ArrayList JSONToDriverItemArray(string data)
        {
            ArrayList list = new ArrayList();
            dynamic driverList = JsonConvert.DeserializeObject(data);
            // The data must be a JSON array; driverList.Count comes from the deserialized array.
            for (int i = 0; i < driverList.Count; i++)
            {
                dynamic driv = driverList[i];
                DriverItemForRequest drv = new DriverItemForRequest();
                drv.hardware_id = driv.hardware_id;

                if (driv.latest_version != null)
                {
                    drv.latest_version = driv.latest_version;
                }
                if (driv.version_date != null)
                {
                    drv.latest_date = driv.version_date;
                }
                if (driv.manufacturer != null)
                {
                    drv.manufacturer = driv.manufacturer;
                }
                if (driv.driver_class != null)
                {
                    drv.driver_class = driv.driver_class;
                }

                list.Add(drv);
            }
            return list;
        }

        /// <summary>
        /// Keeps only the first two '&amp;'-separated segments, e.g.
        /// "PCI\VEN_8086&amp;DEV_1234&amp;SUBSYS_0&amp;REV_01" becomes "PCI\VEN_8086&amp;DEV_1234".
        /// IDs without '&amp;' are returned unchanged, and a null id throws.
        /// </summary>
        private string filterHardwareId(string id)
        {
            string tmpId = id;
            if (id.IndexOf("&") > -1)
            {
                string[] arr = id.Split('&');
                if (arr.Length >= 2)
                {
                    tmpId = arr[0] + "&" + arr[1];
                }
            }
            return tmpId;
        }

        /// <summary>
        /// Posts dataString as UTF-8 JSON and returns the response body as text. The blocking
        /// WebRequest calls run on a pool thread through Task.Run.
        /// </summary>
        public async Task<string> getDriverInfo(string dataString)
        {
            string retVal = "{}";

            await Task.Run(() =>
            {
                // Sets the protocol for the whole process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                byte[] data = System.Text.Encoding.UTF8.GetBytes(dataString);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL_GET_DRIVER_INFO);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                request.Headers.Add("Authorization", "");

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                String respString = "";
                WebResponse hWebResp = null;
                try
                {
                    // Any failure, including HTTP error statuses that WebRequest raises as
                    // exceptions, reaches the caller.
                    hWebResp = request.GetResponse();
                }
                catch (Exception)
                {
                    throw;
                }
                if (hWebResp != null)
                {
                    respString = new StreamReader(hWebResp.GetResponseStream()).ReadToEnd();
                    hWebResp.Close();
                    retVal = respString;
                }
            });

            return retVal;
        }

        /// <summary>
        /// Posts one hardware ID and returns the raw response body. Exceptions from the request
        /// propagate to the awaiting caller.
        /// </summary>
        public async Task<string> getDeviceInfo(string hardwareId)
        {
            string retVal = "{}";

            await Task.Run(() =>
            {
                // Doubles backslashes so a Windows ID such as PCI\VEN_1 becomes a valid JSON
                // string, because the body is built by concatenation rather than a serializer.
                hardwareId = hardwareId.Replace("\\", "\\\\");
                string dataString = "{\"hardware_id\":\"" + hardwareId + "\",\"version\":2}";

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                byte[] data = System.Text.Encoding.UTF8.GetBytes(dataString);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL_GET_HARDWARE_INFO);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                request.Headers.Add("Authorization", "");

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                String respString = "";
                WebResponse hWebResp = null;
                try
                {
                    hWebResp = request.GetResponse();
                }
                catch (Exception)
                {
                    throw;
                }
                if (hWebResp != null)
                {
                    respString = new StreamReader(hWebResp.GetResponseStream()).ReadToEnd();
                    hWebResp.Close();
                    retVal = respString;
                }
            });

            return retVal;
        }

        /// <summary>
        /// Reduces the ID to two segments with filterHardwareId before the lookup, so the service
        /// sees the same form getDriverList sends.
        /// </summary>
        public string fixDriverNew(string filename, string hardwareId)
        {
            string retVal = "";
            try
            {
                hardwareId = filterHardwareId(hardwareId);
                // filename is appended directly to the temp path.
                string outfile = Path.GetTempPath() + filename;

                // Blocks on the request; the answer is written to the file and an empty return
                // string means success, while a failed request writes no file and returns the error.
                string deviceData = Task.Run<string>(async () => await getDeviceInfo(hardwareId)).Result;
                File.WriteAllText(outfile, deviceData);

            }
            catch (Exception e)
            {
                retVal = "Error: " + e.Message;
                System.Console.WriteLine(e.StackTrace);
            }

            return retVal;
        }

        /// <summary>
        /// Same as fixDriverNew except that hardwareId is sent exactly as given, without
        /// filterHardwareId. An empty return means the reply was written to the file.
        /// </summary>
        public string fixEDDriverNew(string filename, string hardwareId)
        {
            string retVal = "";
            try
            {
                string outfile = Path.GetTempPath() + filename;
                string deviceData = Task.Run<string>(async () => await getDeviceInfo(hardwareId)).Result;
                File.WriteAllText(outfile, deviceData);

            }
            catch (Exception e)
            {
                // The stack trace goes to the console, while the caller gets only the message
                // prefixed with "Error: ".
                retVal = "Error: " + e.Message;
                System.Console.WriteLine(e.StackTrace);
            }

            return retVal;
        }
    }

 

}
