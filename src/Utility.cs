using System;
using System.Text;
using System.IO;

namespace FieldUpgrade
{
    using Lantek = Constants.Lantek;
    using HandsetType = Constants.Lantek.HandsetType;
    using Constant = Constants.Constant;


    /// <summary>
    /// Parses identification replies from testers and queries their battery or charger state over
    /// the serial link.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Order matters: ParseLantek stores the 1-based position of the first entry found in the
        /// tester model, e.g. "Lantek 500" gives 2.
        /// </summary>
        public String[] Models = { "Lantek 350", "Lantek 500", "Lantek 750", "Lantek 1000", "LT8000", "LT8100", "LT8155", "LT8600" };

        public Utility()
        {
        }

        /// <summary>
        /// Check the battery Level of the LT8XXX meter.
        /// At this time we are  always getting a false OK.  
        /// We have a balanced battery and the meter always returns a 1 value
        /// for in the AC status
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public Boolean BatteryLevelOK(SerialDevice.SerialConnection serial, LantekType type)
        {
            // Both buffers are flushed first so stale replies are not parsed. LantekI passes when
            // battv exceeds 3000; every other type passes only when the AC value is "1".
            int voltage = 0;
            int retry;
            serial.lib.FlushReceiveBuffer();
            serial.lib.FlushTransmitBuffer();

            switch (type)
            {
                case LantekType.LantekI:
                    {
                        String resp = String.Empty;
                        retry = 0;
                        // A display handset is queried with neinfo, a remote with feinfo.
                        if (serial.tester.handset == HandsetType.Display)
                        {
                            // Main tester info command, the "feinfo" for remote
                            serial.lib.PutString("neinfo" + '\r');
                        }
                        else
                        {
                            serial.lib.PutString("feinfo" + '\r');
                        }
                        // The one second wait gives the tester time to reply before polling.
                        System.Threading.Thread.Sleep(Constant.OneSecond);
                        // Waits for a non-empty line for up to 20 reads.
                        do
                        {
                            resp = serial.lib.GetString();
                            retry++;
                        } while(resp.Length == 0 && retry < 20);
                        do
                        {
                            // Parse the Battery Level
                            if (resp.Contains("EndInfo.battv"))
                            {
                                // The value starts two characters past '=', e.g. "EndInfo.battv =
                                // 3250" gives "3250".
                                voltage = Convert.ToInt32(resp.Substring(resp.IndexOf('=') + 2), 10);
                                break;
                            }
                            resp = serial.lib.GetString();
                        } while (resp.Length > 0);

                        // voltage stays 0 when no battv line arrives, so a missing reply counts as
                        // a low battery.
                        if (voltage > Constant.UpgradeBatteryThreshold)
                        {
                            // Battery Level is okay
                            return true;
                        }
                        else
                        {
                            // Battery Level is bad, go charge tester
                            return false;
                        }
                    }
                case LantekType.LantekII:
                default:
                    {
                        String resp;
                        String response = String.Empty;
                        // Return to the tester's command line console
                        serial.lib.PutString("exit\n");
                        // Log back in to get the attention of the tester
                        serial.lib.PutString("login IdealLantekII\r");
                        // Waits for "successful login"; this wait and the next two share one limit of
                        // 20 reads without the expected text.
                        retry = 0;
                        do
                        {
                            // Check for the resulting tester response "success login"
                            System.Threading.Thread.Sleep(100);
                            resp = serial.lib.GetString();
                        } while (!resp.Contains("successful login") && ++retry < 20);
                        // Get the "INFORMATION STATUS" from the tester
                        serial.lib.PutString("info\r");
                        do
                        {
                            // Wait for the start of the response
                            System.Threading.Thread.Sleep(Constant.QtrSecond);
                            resp = serial.lib.GetString();
                        } while (!resp.Contains("Information") && ++retry < 20);
                        // Reading continues through empty reads until FWversion has been seen, within
                        // that limit, and then until a read comes back empty.
                        do
                        {
                            System.Threading.Thread.Sleep(Constant.QtrSecond);
                            // Continue reading data until we have a empty string
                            // It should looks something good this:
                            // SOFTWARE
                            // SN{46538468}        *
                            // MN{712100}          *
                            // PN{}                *
                            // HND{Near}           *
                            // FWversion{V3.0.3bP12}   *
                            // BLversion{0xC0001a20;0x12}  *
                            // BLchecksum{0x02a75E77}  *
                            // BOARD{}             *
                            // CableShark
                            // SER_COMM{9600}      *
                            // ARM_WARNINGS{}      *
                            // BLOCK{SECU}         *
                            // ST{RUNNING}         *
                            // UPGRT{NONE}         *
                            // MEAS_STATUS
                            // CURRENT-TEST{}      *
                            // ST{HALTED}          *
                            // INPUT_STATUS
                            // PWR{ON}             *
                            // IN{ON}              *
                            // DUALTEST{OFF}       *
                            // IP{0.0.0.0}         *
                            // TIME
                            // Y{0}          
                            // M{0}
                            // D{5}
                            // h{0}
                            // m{0}
                            // s{0}
                            // STATUS
                            // ST{NONE}            *
                            // LG{NONE}            *
                            // ACTIVE{OFF}         *
                            // "AC{-1}"            * we are getting this, meter is being charged
                            // AUTO{ON}            *
                            // ENABLE{ON}          *
                            // BATT{OFF}           *
                            // BATTERY{0}          *
                            // CR1{NONE}           *
                            // CEXT{OFF}           *
                            // ILD{NONE}           *
                            // COM{ON}             *
                            // BERT{NONE}          *
                            // TCOUNT{1}           *
                            // ERRORS{0}           *
                            response = response + resp + '\n';
                            resp = serial.lib.GetString();
                        } while (resp.Length > 0 || (!response.Contains("FWversion") && ++retry < 20)); // Continue Search for Battery Level
                        // Braces are not separators, so "AC = 1" yields the tokens "AC" and "1",
                        // but "AC{-1}" stays one token. After the loop, index points at the token
                        // following "AC", or past the end when there is none, which reads as not
                        // on AC.
                        String[] strings = response.Split(new char[] { ' ', '=', '(', ')', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                        int index = 0;
                        // Find the Battery AC setting
                        foreach (string s in strings)
                        {
                            index++;
                            if (s == "AC")
                            {
                                break;

                            }
                        }
                        bool ac = (index < strings.Length && strings[index] == "1");
                        // Return the battery status
                        if (ac == true)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
            }
        }

        /// <summary>
        /// Check if there are any files named "app.img" and "sharkos.img" in the requested update path.
        /// </summary>
        /// <param name="path">Path holding files for update</param>
        /// <returns>True for one of the files exist, else Fale for none</returns>
        public Boolean CheckUpgradeFiles(String path)
        {
            // True when both app.img and sharkos.img exist, or when any file name contains "IDL".
            FileInfo file = new FileInfo(path + @"\" + @"app.img");
            FileInfo shark = new FileInfo(path + @"\" + @"sharkos.img");
            if (file.Exists && shark.Exists)
            {
                return true;
            }
            // additional check for LantekII
            DirectoryInfo info = new DirectoryInfo(path);
            FileInfo[] files = info.GetFiles();
            foreach (FileInfo f in files)
            {
                if (f.Name.Contains("IDL"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each keyword takes the next token as its value, and i is advanced so that value is not
        /// scanned again as a keyword.
        /// </summary>
        public void ParseLantek(ref SerialDevice.SerialConnection serial, String response)
        {
            char[] sep = { ' ', '(', ')' };
            // "Huh?" means the command was not understood; neinfo is sent, then feinfo if that is
            // also refused. Parsing still runs on the original response.
            if (response.Contains("Huh?"))
            {
                serial.lib.PutString("neinfo" + '\r');
                String hold = serial.lib.GetString();
                if (hold == "Huh?")
                {
                    serial.lib.PutString("feinfo" + '\r');
                    hold = serial.lib.GetString();
                }
            }
            String[] strings = response.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strings.Length; i++)
            {
                if (strings[i].Contains("CableShark"))
                {
                    i++;
                    serial.tester.model = "Lantek " + strings[i];
                }
                if (strings[i].Contains("Version"))
                {
                    i++;
                    serial.tester.version = strings[i];
                    serial.tester.version.TrimStart(sep);
                    serial.tester.version.TrimEnd(sep);
                    if (serial.tester.version.Contains("V"))
                    {
                        // Keeps the text after the first 'V', e.g. "V2.10" gives "2.10".
                        serial.tester.version = serial.tester.version.Substring(serial.tester.version.IndexOf('V') + 1);
                    }
                }
                // retrieve the serial number of the tester
                if (strings[i].Contains("SN"))
                {
                    i++;
                    serial.tester.serialnumber = strings[i];
                }
                // DH marks a display handset and is followed by its test count.
                if (strings[i].Contains("DH"))
                {
                    serial.tester.handset = HandsetType.Display;
                    i++;
                    serial.tester.tests = Convert.ToInt32(strings[i]);
                }
                if (strings[i].Contains("RH"))
                {
                    serial.tester.handset = HandsetType.Remote;
                }
            }
            for (int i = 0; i < Models.Length; i++)
            {
                if (serial.tester.model.Contains(Models[i]))
                {
                    // ++i turns the index into the 1-based model code, and the loop then stops.
                    serial.tester.modelcode = ++i;
                    break;
                }
            }
        }

        public void ParseLantekPro(ref SerialDevice.SerialConnection serial, String response)
        {
        }

        public void ParseCatalyst(ref SerialDevice.SerialConnection serial, String response)
        {
        }


        /// <summary>
        /// Reads the identification reply token by token, taking the token after each keyword as
        /// its value. AC is only ever set to true here, never cleared.
        /// </summary>
        private void ParseLantekII(ref SerialDevice.SerialConnection serial, String response)
        {
            // Parse string holding tester identification
            string[] param = response.Split(new char[] { ' ', '=', '(', ')', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Fetch the Values of each Identification
            int index = 0;
            foreach (string s in param)
            {
                if (s.Contains("Near"))
                {
                    serial.tester.handset = HandsetType.Display;
                }
                else if (s.Contains("Far"))
                {
                    serial.tester.handset = HandsetType.Remote;
                }
                else if (s.Contains("Model_Number"))
                {
                    serial.tester.model = "LANTEKII" + ' ' + param[index + 1];
                }
                else if (s.Contains("Serial_Number"))
                {
                    serial.tester.serialnumber = param[index + 1];
                }
                else if (s.Contains("FWversion"))
                {
                    serial.tester.version = param[index + 1];
                } 
                else if (s.Contains("AC") && param[index+1] == "1")
                {
                    serial.tester.AC = true;
                }
                index++;
            }
        }

        /// <summary>
        /// Markers are checked in this order and the first match wins; a reply with no marker
        /// leaves the tester unchanged.
        /// </summary>
        public void ParseIdentify(ref SerialDevice.SerialConnection serial, String response)
        {
            if (response.Contains("Ideal Industries"))
            {
                this.ParseLantek(ref serial, response);
            }
            else if (response.Contains("LANTEK PRO"))
            {
                ParseLantekPro(ref serial, response);
            }
            else if (response.Contains("LT8"))
            {
                ParseCatalyst(ref serial, response);
            }
            else if (response.Contains("Information"))
            {
                ParseLantekII(ref serial, response);
            }
        }

    }
}
