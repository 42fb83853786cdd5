/*
 * Wraps a native disk-management library, reached through NativeMethods, as instance methods for
 * the rest of the program. Open first points the DLL search path at the install folder and then
 * opens the native layer with a server URL. Almost every other method forwards its arguments
 * unchanged and returns the native result. The exceptions are FirmwareUpdateCheck, IsDriveSED and
 * IsActivatedSecurityDrive, which turn integer results into bools, and GetDeviceInfo, which copies
 * a native struct into managed memory. SanMiddle keeps no fields, so any state such as the
 * selected device or an open monitor lives in the native library.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using BelleTia.Properties;
using System.Windows.Forms;
namespace BelleTia
{
    public class SanMiddle
    {
        /// <summary>
        /// Returns the native open result, or 0 if the call throws, for example when the DLL or
        /// entry point cannot be loaded; the exception is swallowed.
        /// </summary>
        public int Open(string strInstalledPath, string serverURL) //get middle dll ready
        {
            int ret = 0;
            // Runs before the first call into the middle layer so Windows also searches
            // strInstalledPath for the DLLs it loads; this call sits outside the try, so its
            // exceptions are not caught.
            NativeMethods.SetDllDirectory(strInstalledPath);
            try
            {
                ret = NativeMethods.OpenMiddelLayer(strInstalledPath, serverURL);
                return ret;
            }
            catch (System.Exception)
            {
                return ret;
            }
        }

        public void Close()
        {
            NativeMethods.CloseMiddelLayer();
        }
        public void ShowDebugLog(byte flag)
        {
            NativeMethods.ShowDebugLog(flag);
        }
        /// <summary>
        /// The native side fills the caller's struct in place through the ref parameter; the int is
        /// its status code.
        /// </summary>
        public int GetSystemInformation(ref NativeMethods.SysInfo si)
        {
            return NativeMethods.GetSystemInformation(ref si);
        }
		public int UpdateSmartXml()
        {
            return NativeMethods.UpdateSmartXml();
        }
        public int Scan()
        {
            return NativeMethods.DeviceScan();
        }

        /// <summary>
        /// PtrToStructure copies the native struct at the returned pointer into a managed
        /// device_list; nothing here frees the native memory.
        /// </summary>
        public NativeMethods.device_list GetDeviceInfo(int index)
        {
            IntPtr pnt = NativeMethods.GetDeviceInfo(index);
            return (NativeMethods.device_list)Marshal.PtrToStructure(pnt, typeof(NativeMethods.device_list));
        }

        public int SelectDevicebyDriveNum(int devType, int driveNum)
        {
            return NativeMethods.SelectDevicebyDriveNum(devType, driveNum);
        }

        public void UnselectDevice()
        {
            NativeMethods.UnselectDevice();
        }

        public int GetDiskInfo(ref NativeMethods.DiskInfo diskInfo)
        {
            return NativeMethods.GetDiskInfo(ref diskInfo);
        }

        public double GetLifePercentage()
        {
            return NativeMethods.GetLifePercentage();
        }

        public int GetHealthStatus()
        {
            // The native result is cast to int before it is returned, so callers get a plain
            // integer status.
            return (int)NativeMethods.GetHealthStatus();
        }

        public double GetTemperature()
        {
            return NativeMethods.GetTemperature();
        }
        public int GetUSBDrives(ref NativeMethods.USBDriveList USBdrives)
        {
            return NativeMethods.GetUSBDrives(ref USBdrives);
        }

        /// <summary>
        /// Native code writes into fixed-capacity buffers of 10 and 240 characters. Both out
        /// strings are set whatever the result, and only a native return of exactly 1 yields true.
        /// For example, 0 or -1 both give false.
        /// </summary>
        public bool FirmwareUpdateCheck(ref string strNewVersion, ref string strReleaseNotes)
        {
            StringBuilder newVersion = new StringBuilder(10);
            StringBuilder releaseNotes = new StringBuilder(240);
            int ret = NativeMethods.FirmwareUpdateCheck(newVersion, releaseNotes);
            strNewVersion = newVersion.ToString();
            strReleaseNotes = releaseNotes.ToString();
            if (ret == 1)
                return true;
            return false;

        }

        /// <summary>
        /// The callback delegate crosses into native code; if native code calls it after this
        /// returns, the caller must keep a reference so the garbage collector does not collect it.
        /// </summary>
        public int UpdateFirmwareInWindows(string fwPath, NativeMethods.ExProgressCallback callback)
        {
            return NativeMethods.UpdateFirmwareInWindows(fwPath, callback);
        }

        public int DownloadFirmware(string destPath, NativeMethods.ExProgressCallback callback)
        {
            return NativeMethods.DownloadFirmware(destPath, callback);
        }

        public int CreateISOImage(string isoFile, string fwPath)
        {
            return NativeMethods.CreateISOImage(isoFile, fwPath);
        }

        public int CreateUSBBootFFU(int iDriveNumber, string fwPath)
        {
            return NativeMethods.CreateUSBBootFFU(iDriveNumber, fwPath);
        }

        /// <summary>
        /// The native side writes into the caller's StringBuilder, so its capacity must be large
        /// enough for what it returns.
        /// </summary>
        public int UpdateFirmwareMediaLess(string fwPath, StringBuilder uuid)
        {
            return NativeMethods.UpdateFirmwareMediaLess(fwPath, uuid);
        }
        public bool IsFFUSupport(NativeMethods.FFU_MTHOOD_TYPE method)
        {
            return NativeMethods.IsFFUSupport(method);
        }

        public int GenerateReport(string reportFile)
        {
            return NativeMethods.GenerateReport(reportFile);
        }

        public int GenerateMSINFOReport(string reportFile)
        {
            return NativeMethods.GenerateMSINFOReport(reportFile);
        }

        public bool IsSupportSecureErase()
        {
            return NativeMethods.IsSupportSecureErase();
        }

        public NativeMethods.SECURE_ERASE_STATUS GetSecurityEraseStatus()
        {
            return NativeMethods.GetSecurityEraseStatus();
        }

        public int SecureErase(int flag, string sePassword, int isUserPassword)
        {
            return NativeMethods.SecureErase(flag, sePassword, isUserPassword);
        }


        public bool IsSupportSanitize()
        {
            return NativeMethods.IsSupportSanitize();
        }

        public int Sanitize()
        {
            return NativeMethods.Sanitize();
        }
        public int PSIDRevert(string psidLabel)
        {
            return NativeMethods.PSIDRevert(psidLabel);
        }
        public int CreateUSBBootSanitize(int iDriveNumber)
        {
            return NativeMethods.CreateUSBBootSanitize(iDriveNumber);
        }
        public int CreateUSBBootSE(int iDriveNumber)
        {
            return NativeMethods.CreateUSBBootSE(iDriveNumber);
        }
        public int CreateUSBBootPSID(int iDriveNumber)
        {
            return NativeMethods.CreateUSBBootPSID(iDriveNumber);
        }

        public int UpdateDeviceMapping()
        {
            return NativeMethods.UpdateDeviceMapping();
        }
        public int GetDeviceMappingInfo(string model, ref NativeMethods.MappingInfo info)
        {
            return NativeMethods.GetDeviceMappingInfo(model, ref info);
        }
        /// <summary>
        /// Same pattern: the text is written into the caller-supplied StringBuilder and the int is
        /// the native status.
        /// </summary>
        public int GetNewFeature(StringBuilder info)
        {
            return NativeMethods.GetNewFeature(info);
        }
        public int GetSMARTInfo(ref NativeMethods.SMARTAttributeInfo info)
        {
            return NativeMethods.GetSMARTInfo(ref info);
        }
        public int SmartSelfTest(int flag, NativeMethods.ExProgressCallback callback)
        {
            return NativeMethods.SmartSelfTest(flag, callback);
        }




        /// <summary>
        /// A drive counts as self-encrypting when either check returns exactly 1. Because ||
        /// short-circuits, IsSupporteDrive is not called when TCG already returns 1.
        /// </summary>
        public bool IsDriveSED()
        {
            if ((NativeMethods.IsSupportTCG() == 1) || (NativeMethods.IsSupporteDrive() == 1))
                return true;
            return false;
        }

        /// <summary>
        /// Only a native result of 1 means activated; any other value, including other nonzero
        /// codes, gives false.
        /// </summary>
        public bool IsActivatedSecurityDrive()
        {
            if (NativeMethods.IsActivatedSecurityDrive() == 1)
                return true;
            return false;
        }


        public int RemoveMediaLess(string UUID)
        {
            return NativeMethods.RemoveMediaLess(UUID);
        }

        public int OpenPerfMonitor()
        {
            return NativeMethods.OpenPerfMonitor();
        }

        public void ClosePerfMonitor()
        {
            NativeMethods.ClosePerfMonitor();
        }

        /// <summary>
        /// Fills the caller's struct through ref with each call, so one struct can be reused across
        /// polls.
        /// </summary>
        public int GetPerfMonitorData(ref NativeMethods.PerfMonitorData monitorStruct)
        {
            return NativeMethods.GetPerfMonitorData(ref monitorStruct);
        }

        public int IsSystemDrive()
        {
            return NativeMethods.IsSystemDrive();
        }

        /// <summary>
        /// Forwards to CheckWllLog and returns its integer unchanged rather than a bool.
        /// </summary>
        public int IsWllEnabled()
        {
            return NativeMethods.CheckWllLog();
        }

    }
}
