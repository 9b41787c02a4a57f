// Stand-in for the DevInfo library (the Windows device list). Here the devices of the class
// "Ports" are the entries of the folder named by the environment variable FIELDUPGRADE_PORTS,
// each named as Windows shows the device, e.g. "Gadget Serial (COM5)".
using System;
using System.IO;
using System.Text;

namespace DevInfo
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Puts the name of the index-th device of the class into description and returns 0;
        /// returns 1 past the last device.
        /// </summary>
        public static int EnumerateDevices(uint index, string deviceClass, StringBuilder description)
        {
            string[] devices = deviceClass == "Ports" ? PortEntries() : new string[0];
            if (index >= devices.Length)
                return 1;
            description.Length = 0;
            description.Append(Path.GetFileName(devices[index]));
            return 0;
        }

        /// <summary>
        /// The entries of the FIELDUPGRADE_PORTS folder, sorted by name; none when it is unset or missing.
        /// </summary>
        internal static string[] PortEntries()
        {
            string folder = Environment.GetEnvironmentVariable("FIELDUPGRADE_PORTS");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new string[0];
            string[] entries = Directory.GetFileSystemEntries(folder);
            Array.Sort(entries, StringComparer.Ordinal);
            return entries;
        }
    }
}
