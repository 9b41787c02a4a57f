using System;
using System.Globalization;
using System.Text;
using System.IO;

namespace FieldUpgrade
{

    /// <summary>
    /// Holds the tester type, the version reported by the tester and the version read from the
    /// upgrade images, and compares each against 3.0.
    /// </summary>
    public class Version
    {
        private LantekType testerType;
        private String upgradeVersion;
        private String testerVersion;

        public LantekType TesterType
        {
            get { return testerType; }
            set { testerType = value; }
        }          // Tester Type I or II

        public String UpgradeVersion
        {
            get { return upgradeVersion; }
            set { upgradeVersion = value; }
        }  // Upgrade Version

        public String TesterVersion
        {
            get { return testerVersion; }
            set { testerVersion = value; }
        }  // Tester Version

        /// <summary>
        /// Determine Lantek Version from Os image file.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        public Version(LantekType type, String path)
        {
            testerVersion = String.Empty;
            // path is joined directly to "app.img", so it must end with a separator, e.g. "E:\".
            // LantekII takes the newest IDL file, and any other type resets every field.
            switch (type)
            {
                case LantekType.LantekI:
                    FileInfo appfile = new FileInfo(path + @"app.img");
                    if (appfile.Exists)
                    {
                        // Without app.img upgradeVersion stays null.
                        upgradeVersion = this.ReadVersionImage(path + @"app.img");
                    }
                    testerType = LantekType.LantekI;
                    break;
                case LantekType.LantekII:
                    testerType = LantekType.LantekII;
                    upgradeVersion = this.ReadVersion3(path);
                    break;
                default:
                    this.Initialize();
                    break;
            }
        }

        /// <summary>
        /// Default the Version string values.
        /// </summary>
        public void Initialize()
        {
            testerType = LantekType.Unknown;
            testerVersion = String.Empty;
            upgradeVersion = String.Empty;
        }

        /// <summary>
        /// Is this Tester a Version 3 Lantek
        /// </summary>
        /// <returns></returns>
        public Boolean TesterIsVersion_3()
        {
            // Parses at most the first five characters as a float with a point as the decimal
            // separator whatever the culture, e.g. "2.9500" gives "2.950", 2.95, false. Text that
            // is not a number throws FormatException.
            bool v3 = false;
            if (testerVersion.Length > 5)
            {
                string verstr = testerVersion.Substring(0, 5);
                float ver = float.Parse(verstr, CultureInfo.InvariantCulture);
                if (ver.CompareTo(3.0000f) >= 0)
                {
                    v3 = true;
                }
                else
                {
                    v3 = false;
                }
            }
            else if (testerVersion.Length > 0)
            {
                if (float.Parse(testerVersion, CultureInfo.InvariantCulture).CompareTo(3.0000f) >= 0)
                {
                    v3 = true;
                }
                else
                {
                    v3 = false;
                }
            }
            else
            {
                // An empty tester version counts as version 3.
                v3 = true;
            }
            return (v3);
        }

        /// <summary>
        /// Is this Upgrade for a Version 3 Lantek
        /// </summary>
        /// <returns></returns>
        public Boolean UpgradeIsVersion_3()
        {
            // Here the test is strictly greater than 3.0, so an upgrade of "3.0" is false while a
            // tester at "3.0" is true. There is no empty branch, so upgradeVersion must hold a
            // number.
            bool v3 = false;
            if (upgradeVersion.Length > 5)
            {
                string verstr = UpgradeVersion.Substring(0, 5);
                float ver = float.Parse(verstr, CultureInfo.InvariantCulture);
                if (ver.CompareTo(3.0000f) > 0)
                {
                    v3 = true;
                }
                else
                {
                    v3 = false;
                }
            }
            else
            {
                if (float.Parse(upgradeVersion, CultureInfo.InvariantCulture).CompareTo(3.0000f) > 0)
                {
                    v3 = true;
                }
                else
                {
                    v3 = false;
                }
            }
            return (v3);
        }

        /// <summary>
        /// Check the firmware image files, for out current firmware version.
        /// </summary>
        /// <param name="path">String path location to Upgrade image files</param>
        /// <returns></returns>
        public Boolean CheckVersion(String path)
        {
            Boolean result = false;
            // Unlike the constructor, path here is given without a trailing separator.
            String app_version = ReadVersionImage(path + @"\" + @"app.img");
            String shark_version = ReadVersionImage(path + @"\" + @"sharkos.img");
            String idl_version = ReadVersion3(path);
            // LantekI fails only when neither image yields a version; otherwise upgradeVersion is
            // taken from app.img, or from sharkos.img when app.img has none.
            if(testerType == LantekType.LantekI && app_version == String.Empty && shark_version == string.Empty){
                result = false;
            } else if (testerType == LantekType.LantekII && idl_version == string.Empty){
                result = false;
            }
            else
            {
                switch (testerType)
                {
                    case LantekType.LantekI:
                        // Load things we need
                        upgradeVersion = (app_version != String.Empty) ? app_version : shark_version;
                        result = true;
                        break;
                    case LantekType.LantekII:
                        // Load things we need
                        upgradeVersion = idl_version;
                        result = true;
                        break;
                    default:
                        // An unknown tester type resets all fields and returns false.
                        Initialize();
                        break;
                }
            }
            return (result);
        }

        /// <summary>
        /// The version in the newest IDL file in path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>the version as a string</returns>
        public String ReadVersion3(String path)
        {
            // Returns the version from the IDL file with the latest write time, or empty when
            // there is none. The strict comparison keeps the first file found when times tie.
            String version = String.Empty;
            long lastDate = 0;
            DirectoryInfo info = new DirectoryInfo(path);
            FileInfo[] files = info.GetFiles("*.IDL");
            foreach (FileInfo f in files)
            {
                if (f.Name.Contains("IDL") & (f.LastWriteTime.Ticks > lastDate))
                {
                    lastDate = f.LastWriteTime.Ticks;
                    version = ReadVersionImage(f.DirectoryName + "\\" + f.Name);
                }
            }
            return version;
        }

        /// <summary>
        /// Read the Version string from a file.
        /// </summary>
        /// <param name="path">String</param>
        /// <returns></returns>
        public String ReadVersionFile(String path)
        {
            // Reads the whole file as ASCII and returns the word after the first "Version", e.g.
            // "Version 2.10" gives "2.10", or else the first word.
            FileInfo file = new FileInfo(path);
            if (file.Exists)
            {
                FileStream stream = new FileStream(file.FullName, FileMode.Open);
                int NBR_BYTES_READ = (int)stream.Length;
                byte[] bytes = new byte[NBR_BYTES_READ];
                char[] split = { ' ', '\r', '\n' };
                stream.Read(bytes, 0, NBR_BYTES_READ);
                stream.Close();
                ASCIIEncoding e = new System.Text.ASCIIEncoding();
                String value = e.GetString(bytes);
                if (value.Contains("Version"))
                {
                    value = value.Substring(value.IndexOf("Version"));
                    string[] parse = value.Split(split,StringSplitOptions.RemoveEmptyEntries);
                    return parse[1];
                }
                else
                {
                    string[] parse = value.Split(split, StringSplitOptions.RemoveEmptyEntries);
                    return parse[0];
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Read Version from an Image file.
        /// </summary>
        /// <param name="path">String file path</param>
        /// <returns>String</returns>
        public String ReadVersionImage(String path)
        {
            // The version sits in the last 100 bytes of the image, so the file must be at least
            // that long. Tokens are split on colon, space, CR and LF, and the token after the
            // first one holding "Version" or "VERSION" is returned, e.g. "VERSION: 3.05" gives
            // "3.05".
            System.Text.ASCIIEncoding e = new System.Text.ASCIIEncoding();
            FileInfo file = new FileInfo(path);
            if (!file.Exists) return String.Empty;
            FileStream stream = new FileStream(path, FileMode.Open);
            char[] split = { ':', ' ', '\r','\n'};
            byte[] bytes = new byte[100];
            stream.Seek(-100, SeekOrigin.End);
            stream.Read(bytes, 0, 100);
            stream.Close();
            String value = e.GetString(bytes);
            string[] param = value.Split(split, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < param.Length; i++)
            {
                if (param[i].Contains("Version") || param[i].Contains("Version".ToUpper()))
                    return param[i + 1];
            }
            return String.Empty;
        }
    }
}
