/*
 * Hosts the device panel. The constructor loads the saved parameters before building the window,
 * Loaded restores the window position and creates one KnobsterDeviceControl per device found by
 * the native scan, and Closing closes every control, then saves the position and writes the
 * parameters back. The libknobster entry points are declared here as statics, and the device
 * controls call them through MainWindow. ApiTimer_Tick probes the web API with the same empty POST
 * the device controls use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net;
using KnobsterToMelbetraAaoBridge.JSON;

namespace KnobsterToMelbetraAaoBridge
{
    public partial class MainWindow : Window
    {
        private enum KnobsterEvent
        {
            KNOBSTER_EVENT_NOT_CONNECTED,
            KNOBSTER_EVENT_INITIALIZING,
            KNOBSTER_EVENT_ERROR_NO_RESPONSE,
            KNOBSTER_EVENT_ERROR_TRANSFER,
            KNOBSTER_EVENT_NO_EVENT,
            KNOBSTER_EVENT_DIAL_MINOR_CW,
            KNOBSTER_EVENT_DIAL_MINOR_CCW,
            KNOBSTER_EVENT_DIAL_MAJOR_CW,
            KNOBSTER_EVENT_DIAL_MAJOR_CCW,
            KNOBSTER_EVENT_BUTTON_PRESSED,
            KNOBSTER_EVENT_BUTTON_RELEASED
        };

        /// <summary>
        /// Fills knobster_list with up to len device handles; the return value is used as the
        /// number of filled entries.
        /// </summary>
        [DllImport("libknobster.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int libknobster_scan([In, Out] IntPtr[] knobster_list, int len);

        [DllImport("libknobster.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int libknobster_connect([In] IntPtr knobster);

        [DllImport("libknobster.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libknobster_disconnect([In] IntPtr knobster);

        [DllImport("libknobster.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int libknobster_poll([In] IntPtr knobster);

        [DllImport("libknobster.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern SByte libknobster_get_channel([In] IntPtr knobster);

        [DllImport("libknobster.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void libknobster_close([In] IntPtr knobster);


        private Settings.Definitions profile = Settings.Definitions.Instance;
        private DispatcherTimer apiTimer;
        private int shutdownCounter;
        private int numOfKnobsters;
        private bool apiConnected;
        private CommObject apiComm;

        public MainWindow()
        {
            // Runs before InitializeComponent so the parameters, from the file or defaults, are in
            // place before anything in the window is built.
            profile.ReadXML();

            InitializeComponent();

            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;

            Title = "V" + profile.version + " (c)2021 MELBETRA - SI";

            apiTimer = new DispatcherTimer();
            apiTimer.Interval = new TimeSpan(0, 0, 0, 0, 5000);
            apiTimer.Tick += ApiTimer_Tick;
        }

        private void MainWindow_Closing(object sender, EventArgs e)
        {
            // The foreach cast means every child of devicePanel must be a KnobsterDeviceControl;
            // closing each one stops its timer and releases its native handle before the settings
            // are saved.
            foreach (KnobsterDeviceControl kdc in devicePanel.Children)
            {
                kdc.Close();
            }

            try
            {
                Properties.Settings.Default.MainWindowLocationLeft = Left;
                Properties.Settings.Default.MainWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch
            {
            }

            // Persists the parameters, including changes made in the Profile dialog.
            profile.WriteXML();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the stored position cannot be read or applied, the window falls back to being
                // centred.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.MainWindowLocationLeft;
                Top = Properties.Settings.Default.MainWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }


            apiComm = new CommObject();
            apiComm.getvars = new List<SimVar>();
            apiComm.setvars = new List<SimVar>();
            apiComm.buttons = new List<JSON.Button>();
            apiComm.triggers = new List<JSON.Trigger>();

            // At most 16 devices are scanned. Index i is both the displayed number, so the first
            // device shows as Knobster #0, and the starting channel, so the second device starts
            // on B.
            IntPtr[] knobsters = new IntPtr[16];
            numOfKnobsters = libknobster_scan(knobsters, 16);

            for (int i = 0; i < numOfKnobsters; i++)
            {
                KnobsterDeviceControl kdc = new KnobsterDeviceControl(knobsters[i], i, i);
                devicePanel.Children.Add(kdc);
            }

            // In debug mode with no device, a control with a zero handle is added so its timer can
            // send test presses.
            if (Settings.Definitions.DEBUG_MODE && numOfKnobsters == 0)
            {
                KnobsterDeviceControl kdc = new KnobsterDeviceControl(IntPtr.Zero, 0, 0);
                devicePanel.Children.Add(kdc);
            }
        }

        /// <summary>
        /// Probes the web API with an empty POST; success sets apiConnected and resets
        /// shutdownCounter only on the false-to-true transition, and any exception marks it
        /// disconnected until a later probe succeeds.
        /// </summary>
        private void ApiTimer_Tick(object sender, EventArgs e)
        {
            HttpWebResponse rsp = null;
            try
            {
                string url = "http://" + profile.WebApiIP + ":" + profile.WebApiPort.ToString() + "/webapi?json=";
                HttpWebRequest rq = (HttpWebRequest)WebRequest.Create(url);
                rq.Method = "POST";
                rq.ContentLength = 0;
                rsp = (HttpWebResponse)rq.GetResponse();
                rsp.Close();
                if (!apiConnected)
                {
                    shutdownCounter = 0;
                    apiConnected = true;
                }
            }
            catch
            {
                if (apiConnected)
                {
                    apiConnected = false;
                }
                return;
            }
            finally 
            { 
                if(rsp != null)
                {
                    try
                    {
                        rsp.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes; the dialog writes straight into the shared
        /// Definitions instance, so the device controls use the new values on their next request.
        /// </summary>
        private void bConfig_Click(object sender, RoutedEventArgs e)
        {
            Settings.Profile profWnd = new Settings.Profile();
            profWnd.Owner = this;
            profWnd.ShowDialog();
        }

        /// <summary>
        /// Same LED swap as in the device control: the image is reloaded only when unset or showing
        /// the other state.
        /// </summary>
        private void HandleLed(Image img, bool val)
        {
            if (val)
            {
                if (img.Source == null || img.Source.ToString().Equals(Settings.Definitions.iconDisConnected))
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(Settings.Definitions.iconConnected);
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    img.Source = bi;
                }
            }
            else
            {
                if (img.Source == null || img.Source.ToString().Equals(Settings.Definitions.iconConnected))
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(Settings.Definitions.iconDisConnected);
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    img.Source = bi;
                }
            }
        }
    }
}
