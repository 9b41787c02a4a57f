using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace FieldUpgrade
{
    /// <summary>
    /// DiskDrive locates the upgrade disk by its volume label and can dismount a drive through the
    /// Win32 volume API.
    /// </summary>
    public class DiskDrive
    {
        #region Private Variables

        private String driveLetter;        // Removable Drive Letter
        private String driveVolume;        // Removable Drive Volume Label
        private const int GENERIC_READ = unchecked((int)0x80000000);
        private const int GENERIC_WRITE = 0x40000000;
        private const int FILE_SHARE_READ = 1;
        private const int FILE_SHARE_WRITE = 2;
        private const int OPEN_EXISTING = 3;
        private const int FSCTL_DISMOUNT_VOLUME = 0x00090020;
        private const int IOCTL_STORAGE_LOAD_MEDIA = 0x002D480C;
        private const int INVALID_HANDLE_VALUE = -1;

        #endregion

        /// <summary>
        /// DLL import for Device IO Control
        /// </summary>
        /// <param name="hDevice"></param>
        /// <param name="dwIoControlCode"></param>
        /// <param name="lpInBuffer"></param>
        /// <param name="nInBufferSize"></param>
        /// <param name="lpOutBuffer"></param>
        /// <param name="nOutBufferSize"></param>
        /// <param name="lpBytesReturned"></param>
        /// <param name="lpOverlapped"></param>
        /// <returns>True for success, False for failure.</returns>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool DeviceIoControl(IntPtr hDevice, int dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, ref int lpBytesReturned, IntPtr lpOverlapped);
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        public Boolean Found
        {
            get { return driveLetter != string.Empty; }
        }

        public string Drive
        {
            get { return driveLetter; }
        }

        public string Volume
        {
            get { return driveVolume; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DiskDrive()
        {
            driveLetter = string.Empty;
            driveVolume = String.Empty;
        }

        /// <summary>
        /// Keeps the first drive labelled LANTEK_DISK. A: and B: and optical drives are skipped,
        /// and a removable drive must be ready before its label is read, since reading VolumeLabel
        /// on a drive that is not ready throws. A drive whose label cannot be read is skipped, and
        /// the scan goes on with the next one.
        /// </summary>
        public void Find()
        {
            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            driveLetter = String.Empty;
            foreach (DriveInfo d in drives)
            {
                try
                {
                    if (!d.Name.Contains("A:") && !d.Name.Contains("B:") && d.DriveType != DriveType.CDRom
                        && (d.DriveType != DriveType.Removable || d.IsReady == true) && d.VolumeLabel == "LANTEK_DISK")
                    {
                        driveVolume = d.VolumeLabel;
                        // driveLetter was reset just above, so this holds only the name, e.g.
                        // "E:\".
                        driveLetter += d.Name;
                        break;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Opens a raw handle to the volume path, e.g. "E:\" gives \\.\E:. Removable drives get
        /// read and write access, optical drives read only, and any other type throws
        /// ArgumentException.
        /// </summary>
        private IntPtr OpenVolume(DriveInfo drive)
        {
            IntPtr res;
            Char driveletter = char.Parse(drive.Name.Length > 1 ? drive.Name.Remove(1) : drive.Name);
            int access;
            switch (drive.DriveType)
            {
                case DriveType.Removable:
                    access = GENERIC_READ | GENERIC_WRITE;
                    break;
                case DriveType.CDRom:
                    access = GENERIC_READ;
                    break;
                default:
                    throw new ArgumentException(String.Format("Cannot eject--'{0}' is not a removable drive.", drive.Name));
            }
            res = CreateFile(String.Format(@"\\.\{0}:", driveletter), access, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFile reports failure with a handle value of -1.
            if (res.ToInt32() == INVALID_HANDLE_VALUE)
            {
                throw new IOException("Unable to open volume");
            }
            return res;
        }

        /// <summary>
        /// Dismount the given drive.
        /// </summary>
        /// <param name="Drive">drive string Ex. "L"</param>
        /// <returns></returns>
        public Boolean Dismount(String Drive)
        {
            bool result;
            int bytesReturned;
            bytesReturned = 0;
            // Drive may be a bare letter such as "L". Throws from OpenVolume for non-removable
            // drives or when the volume cannot be opened; false means the dismount request failed,
            // with the error code readable through Marshal.GetLastWin32Error because SetLastError
            // is set.
            DriveInfo drv = new DriveInfo(Drive);
            IntPtr ptr = OpenVolume(drv);
            result = DeviceIoControl(ptr, FSCTL_DISMOUNT_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
            CloseHandle(ptr);
            return result;
        }
    }
}
