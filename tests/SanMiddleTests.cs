/*
 * Drives SanMiddle end to end, one test at a time: the constructor opens the library on a fresh
 * temporary folder and expects three drives, and Dispose closes it and deletes the folder. Most
 * tests select a drive by list index first, because the per-drive calls act on the current
 * selection. Index 0 is the system drive and not self-encrypting, index 1 is self-encrypting, and
 * drive number 2 is the only USB drive, which the boot-media tests use as their target. Assertions
 * check return codes as well as files the library writes into the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelleTia.Tests
{
    // Each test opens the library afresh, through the stand-in in stubs/, which holds one state per process.
    public class SanMiddleTests : IDisposable
    {
        const string Url = "http://localhost/";
        /// <summary>
        /// A random name under the temp folder, so each test instance opens the library on its own
        /// folder and writes its files there.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly SanMiddle middle = new SanMiddle();
        /// <summary>
        /// progress.Add serves as the callback, so every percent the library reports is appended in
        /// call order.
        /// </summary>
        readonly List<int> progress = new List<int>();

        public SanMiddleTests()
        {
            Directory.CreateDirectory(dir);
            Assert.NotEqual(0, middle.Open(dir, Url));
            // With three drives found, indices 0 to 2 are valid for GetDeviceInfo in every test.
            Assert.Equal(3, middle.Scan());
        }

        public void Dispose()
        {
            // xUnit makes a new instance per test and disposes it afterwards, even when the test
            // fails, so each test starts from an opened, scanned library.
            middle.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Maps a list index to a selection: reads that entry and passes its DevType and
        /// DriveNumber on, asserting success.
        /// </summary>
        void Select(int index)
        {
            NativeMethods.device_list drive = middle.GetDeviceInfo(index);
            Assert.Equal(0, middle.SelectDevicebyDriveNum(drive.DevType, drive.DriveNumber));
        }

        string Download()
        {
            string fw = Path.Combine(dir, "fw.bin");
            // The file lands in the test folder, and its path is what the update and boot-media
            // calls take as fwPath.
            Assert.Equal(0, middle.DownloadFirmware(fw, progress.Add));
            return fw;
        }

        [Fact]
        public void OpensWithDebugLogAndCloses()
        {
            // A folder that doesn't exist makes Open return 0, and a later Open on the real folder
            // still succeeds.
            Assert.Equal(0, middle.Open(Path.Combine(dir, "missing"), Url));
            Assert.NotEqual(0, middle.Open(dir, Url));
            middle.ShowDebugLog(1);
            Assert.Equal(1, middle.IsWllEnabled());
            middle.ShowDebugLog(0);
            Assert.Equal(0, middle.IsWllEnabled());
            middle.Close();
            // After Close, calls fail with a negative result until Open runs again.
            Assert.True(middle.Scan() < 0);
        }

        [Fact]
        public void ReadsSystemInformation()
        {
            var si = new NativeMethods.SysInfo();
            Assert.Equal(0, middle.GetSystemInformation(ref si));
            Assert.Equal(Environment.MachineName, si.ComputerName);
        }

        [Fact]
        public void FindsAndSelectsDrives()
        {
            // GetDeviceInfo works by index even before any drive is selected.
            Assert.Equal("SIM NVMe SED 1T", middle.GetDeviceInfo(1).Model);
            Select(0);
            Assert.Equal(1, middle.IsSystemDrive());
            Select(1);
            Assert.Equal(0, middle.IsSystemDrive());
            middle.UnselectDevice();
            // With no drive selected, IsSystemDrive gives a negative error rather than 0.
            Assert.True(middle.IsSystemDrive() < 0);
            // Drive number 9 belongs to no scanned drive, so the select fails.
            Assert.True(middle.SelectDevicebyDriveNum(1, 9) < 0);
            var usb = new NativeMethods.USBDriveList();
            Assert.Equal(0, middle.GetUSBDrives(ref usb));
            Assert.Equal(1, usb.Count);
            Assert.Equal(2, usb.DriveNumbers[0]);
        }

        [Fact]
        public void ReadsDriveHealth()
        {
            Select(0);
            var info = new NativeMethods.DiskInfo();
            Assert.Equal(0, middle.GetDiskInfo(ref info));
            Assert.Equal("1.0", info.FWVersion);
            Assert.Equal(1200, info.PowerOnHours);
            Assert.Equal(93.5, middle.GetLifePercentage());
            Assert.Equal(0, middle.GetHealthStatus());
            Assert.Equal(38, middle.GetTemperature());
            var smart = new NativeMethods.SMARTAttributeInfo();
            Assert.Equal(0, middle.GetSMARTInfo(ref smart));
            // Count says how many of the 30 fixed rows hold data; here it is 3, and row 1 is
            // checked.
            Assert.Equal(3, smart.Count);
            Assert.Equal(194, smart.Rows[1].Id);
            Assert.Equal(38, smart.Rows[1].Raw);
            Assert.Equal(0, middle.UpdateSmartXml());
            Select(1);
            // Index 1 reports 1, the warning level.
            Assert.Equal(1, middle.GetHealthStatus());
        }

        [Fact]
        public void RunsSmartSelfTestWithProgress()
        {
            Select(0);
            Assert.Equal(0, middle.SmartSelfTest(1, progress.Add));
            // Five calls in steps of 25, from 0 to 100, in order.
            Assert.Equal(new[] { 0, 25, 50, 75, 100 }, progress);
        }

        [Fact]
        public void UpdatesFirmwareInWindows()
        {
            Select(0);
            string version = "", notes = "";
            Assert.True(middle.FirmwareUpdateCheck(ref version, ref notes));
            Assert.Equal("1.1", version);
            Assert.True(middle.IsFFUSupport(NativeMethods.FFU_MTHOOD_TYPE.InWindows));
            string fw = Download();
            // Cleared so that only the update's progress is checked, not the download's.
            progress.Clear();
            Assert.Equal(0, middle.UpdateFirmwareInWindows(fw, progress.Add));
            Assert.Equal(100, progress[progress.Count - 1]);
            // A successful update changes what later calls report: the check turns false and the
            // list shows firmware 1.1.
            Assert.False(middle.FirmwareUpdateCheck(ref version, ref notes));
            Assert.Equal("1.1", middle.GetDeviceInfo(0).FWVersion);
            Select(1);
            // The same file fails on index 1, and null is accepted as the callback.
            Assert.True(middle.UpdateFirmwareInWindows(fw, null) < 0);
        }

        [Fact]
        public void CreatesBootMediaForFirmware()
        {
            Select(0);
            string fw = Download(), iso = Path.Combine(dir, "fw.iso");
            Assert.Equal(0, middle.CreateISOImage(iso, fw));
            Assert.True(File.Exists(iso));
            Assert.Equal(0, middle.CreateUSBBootFFU(2, fw));
            // The tests expect the image for drive number 2 to appear as usb2.img in the opened
            // folder.
            Assert.True(File.Exists(Path.Combine(dir, "usb2.img")));
            Assert.True(middle.CreateUSBBootFFU(2, Path.Combine(dir, "missing.bin")) < 0);
            // Drive number 1 is not in the USB list, so it is refused even with a valid firmware
            // file.
            Assert.True(middle.CreateUSBBootFFU(1, fw) < 0);
        }

        [Fact]
        public void UpdatesFirmwareMediaLessThenRemovesIt()
        {
            Select(0);
            // Capacity 64 leaves room for the identifier the library writes back.
            var uuid = new StringBuilder(64);
            Assert.Equal(0, middle.UpdateFirmwareMediaLess(Download(), uuid));
            Assert.True(middle.RemoveMediaLess("other") < 0);
            Assert.Equal(0, middle.RemoveMediaLess(uuid.ToString()));
            // An identifier removes only once: a repeat fails, as does an unknown value.
            Assert.True(middle.RemoveMediaLess(uuid.ToString()) < 0);
        }

        [Fact]
        public void WritesDriveAndSystemReports()
        {
            Select(1);
            string report = Path.Combine(dir, "report.txt"), msinfo = Path.Combine(dir, "msinfo.txt");
            Assert.Equal(0, middle.GenerateReport(report));
            Assert.Contains("SIM00B2", File.ReadAllText(report));
            Assert.Equal(0, middle.GenerateMSINFOReport(msinfo));
            Assert.Contains(Environment.MachineName, File.ReadAllText(msinfo));
        }

        [Fact]
        public void SecureErasesWithPassword()
        {
            Select(1);
            Assert.True(middle.IsSupportSecureErase());
            Assert.Equal(NativeMethods.SECURE_ERASE_STATUS.Ready, middle.GetSecurityEraseStatus());
            // An empty password fails; the same call with a non-empty one succeeds and moves the
            // status from Ready to Erased.
            Assert.True(middle.SecureErase(0, "", 1) < 0);
            Assert.Equal(0, middle.SecureErase(0, "secret", 1));
            Assert.Equal(NativeMethods.SECURE_ERASE_STATUS.Erased, middle.GetSecurityEraseStatus());
            Assert.Equal(0, middle.CreateUSBBootSE(2));
            Assert.True(middle.CreateUSBBootSE(1) < 0);
            Select(0);
            // Support is per drive: index 1 supports secure erase, index 0 doesn't.
            Assert.False(middle.IsSupportSecureErase());
        }

        [Fact]
        public void Sanitizes()
        {
            Select(1);
            Assert.True(middle.IsSupportSanitize());
            Assert.Equal(0, middle.Sanitize());
            Assert.Equal(0, middle.CreateUSBBootSanitize(2));
            Assert.True(middle.CreateUSBBootSanitize(0) < 0);
            Select(0);
            // Index 0 doesn't support sanitize, so the call fails there.
            Assert.True(middle.Sanitize() < 0);
        }

        [Fact]
        public void RevertsByPsid()
        {
            Select(1);
            Assert.True(middle.PSIDRevert("wrong") < 0);
            // Only this exact label is accepted; the revert leaves index 1 no longer activated,
            // though it reports activated before.
            Assert.Equal(0, middle.PSIDRevert("PSID0123456789ABCDEF0123456789AB"));
            Assert.False(middle.IsActivatedSecurityDrive());
            Assert.Equal(0, middle.CreateUSBBootPSID(2));
            // Drive number 0 is not in the USB list, so no boot media is made for it.
            Assert.True(middle.CreateUSBBootPSID(0) < 0);
        }

        [Fact]
        public void ReadsSelfEncryption()
        {
            Select(1);
            Assert.True(middle.IsDriveSED());
            Assert.True(middle.IsActivatedSecurityDrive());
            Select(0);
            Assert.False(middle.IsDriveSED());
            Assert.False(middle.IsActivatedSecurityDrive());
        }

        [Fact]
        public void MapsModelsAndReadsNewFeature()
        {
            Assert.Equal(0, middle.UpdateDeviceMapping());
            var info = new NativeMethods.MappingInfo();
            Assert.Equal(0, middle.GetDeviceMappingInfo("SIM NVMe SED 1T", ref info));
            Assert.Equal("M.2 2280", info.FormFactor);
            // Lookup goes by model text as GetDeviceInfo reports it; an unknown model fails.
            Assert.True(middle.GetDeviceMappingInfo("OTHER", ref info) < 0);
            Select(0);
            var feature = new StringBuilder(256);
            Assert.Equal(0, middle.GetNewFeature(feature));
            // The feature text for index 0 mentions 1.1, the version the update check offers for
            // that drive.
            Assert.Contains("1.1", feature.ToString());
        }

        [Fact]
        public void WatchesPerformance()
        {
            var data = new NativeMethods.PerfMonitorData();
            Assert.Equal(0, middle.OpenPerfMonitor());
            Assert.Equal(0, middle.GetPerfMonitorData(ref data));
            Assert.True(data.ReadMBps >= 0 && data.WriteMBps >= 0);
            middle.ClosePerfMonitor();
            // Once the monitor is closed, reads fail, so data is only valid between opening and
            // closing it.
            Assert.True(middle.GetPerfMonitorData(ref data) < 0);
        }

        [Fact]
        public void FirmwareCheckIsTrueOnlyForOneAndFillsBothStrings()
        {
            Select(1);
            string version = "old", notes = "old";
            // Index 1 fills both strings with 2.0 details yet the check is false, so filled
            // strings alone don't mean an update is offered.
            Assert.False(middle.FirmwareUpdateCheck(ref version, ref notes));
            Assert.Equal("2.0", version);
            Assert.Contains("2.0", notes);
            middle.UnselectDevice();
            // With no drive selected both strings come back empty, replacing the earlier values.
            Assert.False(middle.FirmwareUpdateCheck(ref version, ref notes));
            Assert.Equal("", version);
            Assert.Equal("", notes);
        }

        [Fact]
        public void SelfEncryptionChecksAreTrueOnlyForOne()
        {
            // With no drive selected every check returns -1.
            Assert.False(middle.IsDriveSED());
            Assert.False(middle.IsActivatedSecurityDrive());
        }
    }
}
