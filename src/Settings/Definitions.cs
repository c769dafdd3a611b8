/*
 * Holds the app-wide settings in a lazily created singleton. Its constructor computes the version
 * string and the config and log paths and starts from default Parameters; ReadXML replaces those
 * with the file's contents and WriteXML stores them back. The public properties pass straight
 * through to the current Parameters object, so a ReadXML after values were set discards them.
 * logIt appends timestamped lines to a log file named after the start time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace KnobsterToMelbetraAaoBridge.Settings
{
    public class Definitions
    {
        // constants
        public static bool DEBUG_MODE = false;
        public static DateTime dt1970 = new DateTime(1970, 1, 1);
        public static double NmInFeet = 6076.12;
        public static double NmInMeters = 1852.0;
        public static double FeetInMeters = 0.3048;
        /// <summary>
        /// Static initializers run in textual order, so FeetInMeters is already set here and this
        /// comes to about 3.28084.
        /// </summary>
        public static double MetersInFeet = 1.0 / Definitions.FeetInMeters;
        public static double FeetPerSecondInKnots = 0.592484;
        public static double KnotsInFeetPerSecond = 1.6878092;
        public static string iconDisConnected = "pack://application:,,,/KnobsterToMelbetraAaoBridge;component/Resources/led_circle_green_dark.png";
        public static string iconConnected = "pack://application:,,,/KnobsterToMelbetraAaoBridge;component/Resources/led_circle_green_bright_dark.png";
        public static string[] varGetHeaders = new string[] { "(A:", "(P:", "(E:", "(L:", "(H:" };

        private static Definitions instance;

        public string version;
        public string configPath;
        public string configFile;
        private string logFileName;

        private Parameters parameters;

        /// <summary>
        /// Created on first access and shared by every caller, so a value set through the Profile
        /// dialog is what the device controls read.
        /// </summary>
        public static Definitions Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new Definitions();
                }
                return instance;
            }
        }

        private Definitions()
        {
            parameters = new Parameters();

            // Example: assembly version 1.2.3 becomes "1.02 b03".
            version = Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "." + Definitions.make2Digits(Assembly.GetEntryAssembly().GetName().Version.Minor) +
                " b" + Definitions.make2Digits(Assembly.GetEntryAssembly().GetName().Version.Build);

            configPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar.ToString() + "MELBETRA_SI" + Path.DirectorySeparatorChar.ToString() + "KnobsterBridge";
            // The folder is created up front so the config writer and logIt can open files in it.
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            configFile = Path.Combine(configPath, "MelbetraKnobsterBridgeConfig.xml");
            // One log file per start, named by hour, minute and second: starting at 9:05:07 gives
            // BridgeLog_090507.txt.
            logFileName = Path.Combine(configPath, "BridgeLog_" + Definitions.make2Digits(DateTime.Now.Hour) + Definitions.make2Digits(DateTime.Now.Minute) + Definitions.make2Digits(DateTime.Now.Second) + ".txt");
        }

        public bool ForceKeyUp
        {
            get => parameters.forceKeyUp;
            set => parameters.forceKeyUp = value;
        }

        public int WebApiID
        {
            get => parameters.webApiSetID;
            set => parameters.webApiSetID = value;
        }

        public string WebApiIP
        {
            get => parameters.webApiIP;
            set => parameters.webApiIP = value;
        }

        public int WebApiPort
        {
            get => parameters.webApiPort;
            set => parameters.webApiPort = value;
        }
        
        /// <summary>
        /// Any read or parse failure, such as the missing file on a first run, is logged and leaves
        /// default Parameters in place; the null check also covers a deserializer returning null.
        /// </summary>
        public void ReadXML()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Parameters));
                using (var fileStream = new StreamReader(configFile))
                {
                    parameters = (Parameters)serializer.Deserialize(fileStream);
                }
            }
            catch (Exception ex)
            {
                logIt("Error reading config file: " + ex.Message);
                logIt("Path: " + configFile);
                parameters = null;
            }

            if (parameters == null)
            {
                logIt("New Parameters");
                parameters = new Parameters();
            }
        }

        /// <summary>
        /// Overwrites the file; errors are logged, not thrown, so a failed save never stops the
        /// window from closing.
        /// </summary>
        public void WriteXML()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Parameters));
                using (var fileStream = new StreamWriter(configFile))
                {
                    serializer.Serialize(fileStream, parameters);
                }
            }
            catch (Exception ex)
            {
                logIt("Error writing config file: " + ex.Message);
            }
        }

        /// <summary>
        /// Pads single digits and keeps only the last three characters of values of 100 or more: 7
        /// gives 07, 42 stays 42, 1234 gives 234.
        /// </summary>
        public static string make2Digits(int val)
        {
            string temp = val.ToString();
            if (val < 10)
            {
                temp = "0" + temp;
            }
            if (val >= 100)
            {
                temp = temp.Substring(temp.Length - 3);
            }
            return temp;
        }

        /// <summary>
        /// Opens the file in append mode for each line, so an entry is on disk once the writer is
        /// disposed; I/O errors are swallowed. Milliseconds are not padded, so 5 ms prints as .5.
        /// </summary>
        public void logIt(string s)
        {
            try
            {
                using (var fileStream = new StreamWriter(logFileName, true))
                {
                    DateTime dt = DateTime.Now;
                    fileStream.WriteLine(dt.ToString() + "." + dt.Millisecond.ToString() + " : " + s);
                }
            }
            catch { }
        }
    }
}
