/*
 * Declares the managed side of the native drive library's exports, plus SetDllDirectory from
 * kernel32. Each struct uses sequential layout with fixed-size inline text and arrays, so its size
 * and field order must match the native definition; the library fills them through ref parameters.
 * Per-drive calls take no drive argument and act on the drive last chosen with
 * SelectDevicebyDriveNum. GetHealthStatus returns uint, so its all-bits error is uint.MaxValue,
 * never a negative number.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
namespace BelleTia
{
    /// <summary>
    /// Declarations of the native drive library. Int results are 0 for success and negative for an
    /// error, unless said otherwise; the yes/no checks return 1 for yes.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Only a file name is given, so Windows finds the DLL through its normal search order,
        /// which SetDllDirectory can extend.
        /// </summary>
        const string Lib = "middlelayer.dll";

        /// <summary>
        /// Marshals as its int value in declaration order, InWindows 0 through MediaLess 3, so the
        /// order has to match the native enum.
        /// </summary>
        public enum FFU_MTHOOD_TYPE { InWindows, ISOImage, USBBoot, MediaLess }

        /// <summary>
        /// Tests see Ready before an erase and Erased after a successful one.
        /// </summary>
        public enum SECURE_ERASE_STATUS { NotSupported, Ready, Erased }

        /// <summary>
        /// The marshaler keeps a delegate passed to a call alive only until that call returns; in
        /// the tests, percents arrive in order, ending at 100.
        /// </summary>
        public delegate void ExProgressCallback(int percent);

        /// <summary>
        /// Structs default to ANSI, so each ByValTStr field is an inline buffer of SizeConst
        /// one-byte characters, terminator included; SysInfo is four 64-byte buffers, 256 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SysInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string OSName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string OSVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string ComputerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Architecture;
        }

        /// <summary>
        /// Two ints plus 64 + 32 + 16 bytes of text make 120 bytes, already 8-aligned, so Capacity
        /// sits at offset 120 and the struct is 128 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct device_list
        {
            public int DriveNumber;
            public int DevType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Serial;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string FWVersion;
            public long Capacity;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DiskInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Model;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Serial;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string FWVersion;
            public int PowerOnHours;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct USBDriveList
        {
            /// <summary>
            /// How many of the 8 DriveNumbers slots are in use.
            /// </summary>
            public int Count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] DriveNumbers;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MappingInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string MarketName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string FormFactor;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SMARTAttribute
        {
            public int Id;
            public int Current;
            public int Worst;
            public int Threshold;
            /// <summary>
            /// The four ints take 16 bytes, so Raw starts 8-aligned and each row is 24 bytes.
            /// </summary>
            public long Raw;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SMARTAttributeInfo
        {
            /// <summary>
            /// Only the first Count rows hold attributes; padding puts Rows at offset 8, so the
            /// struct is 8 + 30 × 24 = 728 bytes.
            /// </summary>
            public int Count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)] public SMARTAttribute[] Rows;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PerfMonitorData
        {
            public double ReadMBps;
            public double WriteMBps;
        }

        /// <summary>
        /// With the default ANSI charset this binds to SetDllDirectoryA; the folder counts for DLLs
        /// loaded after the call.
        /// </summary>
        [DllImport("kernel32.dll")] public static extern bool SetDllDirectory(string lpPathName);

        // Non-zero once the library is ready, 0 when not.
        [DllImport(Lib)] public static extern int OpenMiddelLayer(string installedPath, string serverURL);
        [DllImport(Lib)] public static extern void CloseMiddelLayer();
        [DllImport(Lib)] public static extern void ShowDebugLog(byte flag);
        [DllImport(Lib)] public static extern int GetSystemInformation(ref SysInfo si);
        [DllImport(Lib)] public static extern int UpdateSmartXml();
        // The number of drives found.
        [DllImport(Lib)] public static extern int DeviceScan();
        /// <summary>
        /// Returns a pointer to native memory laid out as device_list, for an index below the
        /// DeviceScan count; copy it out with Marshal.PtrToStructure.
        /// </summary>
        [DllImport(Lib)] public static extern IntPtr GetDeviceInfo(int index);
        /// <summary>
        /// A drive number that no scanned drive has gives a negative error.
        /// </summary>
        [DllImport(Lib)] public static extern int SelectDevicebyDriveNum(int devType, int driveNum);
        [DllImport(Lib)] public static extern void UnselectDevice();
        [DllImport(Lib)] public static extern int GetDiskInfo(ref DiskInfo diskInfo);
        [DllImport(Lib)] public static extern double GetLifePercentage();
        // 0 good, 1 warning, 2 bad; all bits set for an error.
        [DllImport(Lib)] public static extern uint GetHealthStatus();
        [DllImport(Lib)] public static extern double GetTemperature();
        [DllImport(Lib)] public static extern int GetUSBDrives(ref USBDriveList USBdrives);
        // 1 when a newer firmware exists.
        [DllImport(Lib)] public static extern int FirmwareUpdateCheck(StringBuilder newVersion, StringBuilder releaseNotes);
        /// <summary>
        /// Tests see progress end at 100; afterwards the update check finds nothing newer and the
        /// listed FWVersion changes.
        /// </summary>
        [DllImport(Lib)] public static extern int UpdateFirmwareInWindows(string fwPath, ExProgressCallback callback);
        [DllImport(Lib)] public static extern int DownloadFirmware(string destPath, ExProgressCallback callback);
        /// <summary>
        /// The ISO path comes first and the firmware path second.
        /// </summary>
        [DllImport(Lib)] public static extern int CreateISOImage(string isoFile, string fwPath);
        /// <summary>
        /// iDriveNumber has to be a drive from GetUSBDrives and fwPath an existing file; otherwise
        /// the result is negative.
        /// </summary>
        [DllImport(Lib)] public static extern int CreateUSBBootFFU(int iDriveNumber, string fwPath);
        /// <summary>
        /// The library writes an identifier into uuid, so give it capacity and keep it for
        /// RemoveMediaLess.
        /// </summary>
        [DllImport(Lib)] public static extern int UpdateFirmwareMediaLess(string fwPath, StringBuilder uuid);
        /// <summary>
        /// A bool return marshals as a 4-byte Win32 BOOL, where any non-zero value is true.
        /// </summary>
        [DllImport(Lib)] public static extern bool IsFFUSupport(FFU_MTHOOD_TYPE method);
        [DllImport(Lib)] public static extern int GenerateReport(string reportFile);
        [DllImport(Lib)] public static extern int GenerateMSINFOReport(string reportFile);
        [DllImport(Lib)] public static extern bool IsSupportSecureErase();
        [DllImport(Lib)] public static extern SECURE_ERASE_STATUS GetSecurityEraseStatus();
        [DllImport(Lib)] public static extern int SecureErase(int flag, string sePassword, int isUserPassword);
        [DllImport(Lib)] public static extern bool IsSupportSanitize();
        [DllImport(Lib)] public static extern int Sanitize();
        [DllImport(Lib)] public static extern int PSIDRevert(string psidLabel);
        [DllImport(Lib)] public static extern int CreateUSBBootSanitize(int iDriveNumber);
        [DllImport(Lib)] public static extern int CreateUSBBootSE(int iDriveNumber);
        [DllImport(Lib)] public static extern int CreateUSBBootPSID(int iDriveNumber);
        [DllImport(Lib)] public static extern int UpdateDeviceMapping();
        [DllImport(Lib)] public static extern int GetDeviceMappingInfo(string model, ref MappingInfo info);
        /// <summary>
        /// The builder's capacity sets how much text the library can write.
        /// </summary>
        [DllImport(Lib)] public static extern int GetNewFeature(StringBuilder info);
        [DllImport(Lib)] public static extern int GetSMARTInfo(ref SMARTAttributeInfo info);
        [DllImport(Lib)] public static extern int SmartSelfTest(int flag, ExProgressCallback callback);
        [DllImport(Lib)] public static extern int IsSupportTCG();
        [DllImport(Lib)] public static extern int IsSupporteDrive();
        [DllImport(Lib)] public static extern int IsActivatedSecurityDrive();
        [DllImport(Lib)] public static extern int RemoveMediaLess(string UUID);
        /// <summary>
        /// GetPerfMonitorData works only between this call and ClosePerfMonitor.
        /// </summary>
        [DllImport(Lib)] public static extern int OpenPerfMonitor();
        [DllImport(Lib)] public static extern void ClosePerfMonitor();
        [DllImport(Lib)] public static extern int GetPerfMonitorData(ref PerfMonitorData monitorStruct);
        /// <summary>
        /// 1 when the selected drive is the system drive, 0 when not, negative when none is
        /// selected.
        /// </summary>
        [DllImport(Lib)] public static extern int IsSystemDrive();
        [DllImport(Lib)] public static extern int CheckWllLog();
    }
}
