/*
 * Tracks the folders and drive the upgrade works with: the running executable's directory, an
 * upgrade folder beneath it, a chosen upgrade file and a tester drive. The constructor fills the
 * first two and clears the drive, and GetDrive turns a drive bitmask into a root path such as C:\.
 */
using System;
using System.Reflection;
using System.IO;
namespace FieldUpgrade
{
    public  class Paths
    {
        /// <summary>
        /// As an int this is the sign bit; the scan in GetDrive stops when the mask reaches it, so
        /// only bits 0 to 30 are tested.
        /// </summary>
        const int MAX_SHIFT = unchecked((int)0x80000000);  // bit 31

        private string programDirectory;
        private string upgradeDirectory;
        private string upgradeFile;
        
        private string lantekDrive;

        public Paths()
        {            
            ProgramDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            // GetDirectoryName drops the trailing separator, so C:\Tools becomes
            // C:\Tools\FieldUpgrade\ here.
            UpgradeDirectory = ProgramDirectory + @"\FieldUpgrade\";
            LantekDrive = string.Empty;
        }

        public String ProgramDirectory
        {
            get
            {
                return programDirectory;
            }
            set
            {
                programDirectory = value;
            }
        }

        public String UpgradeDirectory
        {
            get
            {
                return upgradeDirectory;
            }
            set
            {
                upgradeDirectory = value;
            }
        }

        public String DirectoryVersion3
        {
            get
            {
                return @"\Version3\";
            }
        }


        public String UpgradeFile
        {
            get
            {
                return upgradeFile;
            }
            set
            {
                upgradeFile = value;
            }
        }

        public String LantekDrive
        {
            get
            {
                return lantekDrive;
            }
            set
            {
                lantekDrive = value;
            }
        }

        /// <summary>
        /// Returns the drive for the lowest set bit, counting bit 0 as A: mask 0x14 has bits 2 and
        /// 4 set and gives C:\. A zero mask returns an empty string.
        /// </summary>
        public String GetDrive(int drive_mask)
        {
            int bitMask = 1;
            char chDrive = 'A';

            do
            {
                if ((bitMask & drive_mask) > 0)
                    break;

                bitMask <<= 1;
                chDrive++;

            } while (bitMask != MAX_SHIFT);

            if (bitMask != MAX_SHIFT)
                return chDrive + @":\";
            return string.Empty;

        }

    }
}
