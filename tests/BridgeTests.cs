using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DFPBridge;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    [Collection("stand-ins")]
    public class BridgeTests
    {
        static readonly string Temp = StandIns.Temp;

        static Dictionary<string, DriverItem> scan()
        {
            // The scan writes its results to DriverResultsNew.txt; ToDictionary throws if two
            // devices share a name.
            new DFPBridge.DFPBridge().getDriverList("0", "PRODUCT_ID_PLACEHOLDER").Wait();
            return JsonConvert.DeserializeObject<List<DriverItem>>(File.ReadAllText(Temp + "DriverResultsNew.txt"))
                .ToDictionary(d => d.deviceName);
        }

        [Fact]
        public void ScanMarksDriversFromTheCatalogue()
        {
            Dictionary<string, DriverItem> drivers = scan();

            DriverItem intel = drivers["Intel(R) UHD Graphics 620"];
            Assert.Equal("OUT_OF_DATE", intel.status);
            Assert.Equal("31.0.101.2111", intel.latestVersion);
            Assert.Equal("2023-03-01", intel.latestDate);
            Assert.Equal("Display", intel.driverClass);
            // The installed driver's date is yyyyMMdd, while the catalogue date is yyyy-MM-dd.
            Assert.Equal("20200901", intel.driverDate);
            Assert.Equal("UPDATED", drivers["Realtek High Definition Audio"].status);
            // the manufacturer's comma leaves the hardware ID in its column
            DriverItem cam = drivers["Contoso HD Webcam"];
            Assert.Equal("OUT_OF_DATE", cam.status);
            Assert.Equal(@"USB\VID_1234&PID_5678&REV_0100", cam.hardwareID);
            Assert.Equal(@"USB\VID_1234&PID_5678&MI_00\6&2A5B3C4D&0&0000", cam.deviceID);
            // A device that the catalogue does not list gets an empty status.
            Assert.Equal("", drivers["Microsoft ACPI-Compliant Control Method Battery"].status);
            // IDs are sent cut to their first two parts and joined by commas, with a trailing
            // comma; backslashes are doubled in the JSON.
            Assert.True(StandIns.WaitFor(() => StandIns.Requests.Contains(@"""hardware_id"":""PCI\\VEN_8086&DEV_9BC4,HDAUDIO\\FUNC_01&VEN_10EC,USB\\VID_1234&PID_5678,ACPI\\PNP0C0A,")));
            Assert.False(File.Exists(Temp + "DFPError.txt"));
        }

        [Fact]
        public void ScanWithoutServerWritesTheError()
        {
            // The finally block restarts the server so later tests have it.
            StandIns.StopServer();
            try
            {
                new DFPBridge.DFPBridge().getDriverList("0", "PRODUCT_ID_PLACEHOLDER").Wait();
            }
            finally
            {
                StandIns.StartServer();
            }
            Assert.True(File.Exists(Temp + "DFPError.txt"));
            // A failed scan leaves no results file.
            Assert.False(File.Exists(Temp + "DriverResultsNew.txt"));

            // a service that answers with an error: the error file tells that answer
            StandIns.WithCatalogue("{", () => new DFPBridge.DFPBridge().getDriverList("0", "PRODUCT_ID_PLACEHOLDER").Wait());
            Assert.Contains("(500)", File.ReadAllText(Temp + "DFPError.txt"));
        }

        static string lookUp(string hardwareId)
        {
            File.Delete(Temp + "out.dat");
            // Runs the bridge under mono as its own process with an ID and an output name; the
            // file lands in Temp.
            Process p = Process.Start(new ProcessStartInfo("mono", "\"" + StandIns.Bin + "DFPBridge.exe\" \"" + hardwareId + "\" out.dat") { UseShellExecute = false });
            p.WaitForExit();
            return File.ReadAllText(Temp + "out.dat");
        }

        [Fact]
        public void DeviceLookUpWritesTheDownloadDetails()
        {
            string found = lookUp(@"PCI\VEN_8086&DEV_9BC4&SUBSYS_09C41028&REV_05");
            Assert.Contains(@"""success"":true", found);
            Assert.Contains(StandIns.BaseUrl + "/files/intel-gfx.exe", found);
            Assert.True(StandIns.WaitFor(() => StandIns.Requests.Contains(@"""hardware_id"":""PCI\\VEN_8086&DEV_9BC4"",")));

            // An unknown ID writes only the failure flag.
            Assert.Equal(@"{""success"":false}", lookUp(@"PCI\VEN_1234&DEV_0000&SUBSYS_0"));
        }

        [Fact]
        public void LookUpWithoutShorteningSendsTheWholeId()
        {
            // An empty string means success; this call sends the ID uncut.
            Assert.Equal("", new DFPBridge.DFPBridge().fixEDDriverNew("out.dat", @"USB\VID_1234&PID_5678&REV_0100"));
            Assert.True(StandIns.WaitFor(() => StandIns.Requests.Contains(@"""hardware_id"":""USB\\VID_1234&PID_5678&REV_0100""")));

            // a service that answers with an error: the error comes back and no file is written
            File.Delete(Temp + "out.dat");
            StandIns.WithCatalogue("{", () => Assert.StartsWith("Error: ", new DFPBridge.DFPBridge().fixEDDriverNew("out.dat", @"USB\VID_1234&PID_5678&REV_0100")));
            Assert.False(File.Exists(Temp + "out.dat"));
        }
    }
}
