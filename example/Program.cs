/*
 * Shows the order the library needs: Open, Scan before GetDeviceInfo, a select before per-drive
 * reads, then Close; a zero from Open exits with code 1.
 */
using System;
using System.Text;
using BelleTia;

// A caller's program: opens the drive library from its own folder, lists the drives and reads the
// first one's health and firmware.
class Program
{
    static int Main()
    {
        var middle = new SanMiddle();
        if (middle.Open(AppDomain.CurrentDomain.BaseDirectory, "http://localhost/") == 0)
        {
            Console.WriteLine("The drive library did not open.");
            return 1;
        }
        int count = middle.Scan();
        for (int i = 0; i < count; i++)
        {
            NativeMethods.device_list drive = middle.GetDeviceInfo(i);
            Console.WriteLine("Drive {0}: {1}, firmware {2}", drive.DriveNumber, drive.Model, drive.FWVersion);
        }
        NativeMethods.device_list first = middle.GetDeviceInfo(0);
        // DevType and DriveNumber must come from the same list entry; the health, temperature and
        // life reads below act on this selection.
        middle.SelectDevicebyDriveNum(first.DevType, first.DriveNumber);
        Console.WriteLine("Health {0}, temperature {1} C, life {2}%", middle.GetHealthStatus(), middle.GetTemperature(), middle.GetLifePercentage());
        // The check overwrites both strings even when it returns false, so the empty starting
        // values only satisfy ref.
        string version = "", notes = "";
        if (middle.FirmwareUpdateCheck(ref version, ref notes))
            Console.WriteLine("Firmware {0} is available: {1}", version, notes);
        else
            Console.WriteLine("The firmware is up to date.");
        middle.Close();
        return 0;
    }
}
