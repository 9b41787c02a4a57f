using System;
using System.IO;

namespace FieldUpgrade.Tests
{
    static class Firmware
    {
        /// <summary>
        /// Writes a firmware file whose last 100 bytes carry "VERSION: version", dated hoursOld ago.
        /// </summary>
        public static string Write(string folder, string name, string version, int hoursOld)
        {
            string path = Path.Combine(folder, name);
            var bytes = new byte[2500];
            new Random(name.GetHashCode()).NextBytes(bytes);
            using (var file = new FileStream(path, FileMode.Create))
            {
                file.Write(bytes, 0, bytes.Length);
                byte[] tail = System.Text.Encoding.ASCII.GetBytes(("\nVERSION: " + version + "\n").PadRight(100));
                file.Write(tail, 0, tail.Length);
            }
            File.SetLastWriteTime(path, DateTime.Now.AddHours(-hoursOld));
            return path;
        }
    }
}
