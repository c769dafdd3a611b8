/*
 * Bridges one Knobster device to the web API. After Loaded connects the native handle, a
 * DispatcherTimer probes the API every 5 seconds until an empty POST succeeds, then switches to 55
 * ms ticks that poll the device and turn each event into a GET request. One shared JSON.Button
 * holds the device ID, channel, button number and value. The channel is set by the constructor, by
 * device CHANNEL events and by the mouse wheel, and SendRequest reads all four fields. A failed
 * send drops back to 5-second probing, while a device error closes the handle and stops the timer;
 * Close releases the handle when the window shuts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net;
using KnobsterToMelbetraAaoBridge.JSON;
using System.Windows.Media.Imaging;

namespace KnobsterToMelbetraAaoBridge
{
    public partial class KnobsterDeviceControl : UserControl
    {
        /// <summary>
        /// Values come from casting the integer returned by libknobster_poll, so each member's
        /// position must match the code the library returns for it; reordering or inserting members
        /// changes which case a code lands in.
        /// </summary>
        private enum KnobsterEvent
        {
            KNOBSTER_EVENT_NOT_CONNECTED,
            KNOBSTER_EVENT_INITIALIZING,
            KNOBSTER_EVENT_CHANNEL,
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

        private Settings.Definitions profile = Settings.Definitions.Instance;
        private bool apiConnected;
        private IntPtr myKnobster;
        private DispatcherTimer apiTimer;
        /// <summary>
        /// Both dial positions start mid-range and are clamped to 0..127 on each turn; the
        /// position, not the turn, is what gets sent as bval.
        /// </summary>
        private int currentMinorPosition = 64;
        private int currentMajorPosition = 64;

        /// <summary>
        /// One instance is reused for every request: each event handler overwrites btn and bval
        /// just before SendRequest, which reads the fields at call time.
        /// </summary>
        private JSON.Button btn = new JSON.Button();

        /// <summary>
        /// knobsterId only labels the control; channelId is the starting channel, shown as a
        /// letter, so 0 shows A and 2 shows C. The timer is created here but only started by the
        /// Loaded handler.
        /// </summary>
        public KnobsterDeviceControl(IntPtr knobster, int knobsterId, int channelId)
        {
            this.InitializeComponent();

            lbDevice.Text = "Knobster #" + knobsterId.ToString();

            myKnobster = knobster;

            this.Loaded += KnobsterDeviceControl_Loaded;

            btn.dev = profile.WebApiID;
            btn.chn = channelId;
            tbChannel.Text = ((char)('A' + btn.chn)).ToString();

            apiTimer = new DispatcherTimer();
            apiTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);
            apiTimer.Tick += ApiTimer_Tick;
        }

        /// <summary>
        /// Stops polling before closing the native handle so no tick uses it afterwards; a handle
        /// already zeroed after a device error is skipped, and library exceptions are swallowed.
        /// </summary>
        public void Close()
        {
            apiTimer.Stop();
            try
            {
                if (myKnobster != IntPtr.Zero)
                {
                    MainWindow.libknobster_close(myKnobster);
                }
            }
            catch
            {
            }
        }

        private void KnobsterDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In debug mode the timer runs with no device; otherwise the handle must be non-zero
            // and connect must return 0, and the short-circuit keeps connect from being called on
            // a zero handle.
            if (Settings.Definitions.DEBUG_MODE || (myKnobster != IntPtr.Zero && MainWindow.libknobster_connect(myKnobster) == 0))
            {
                profile.logIt("API Timer started");
                apiTimer.Start();
            }
        }

        /// <summary>
        /// Swaps the LED image only when it is unset or shows the opposite state, judged by
        /// comparing the source's string form with the pack URIs, so repeated calls with the same
        /// value reload nothing.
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

        /// <summary>
        /// Each tick first makes sure the API is reachable, then forwards device events. rq and rsp
        /// go to SendRequest by value, so the finally block below only ever sees this tick's probe
        /// response.
        /// </summary>
        private void ApiTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                HttpWebRequest rq = null;
                HttpWebResponse rsp = null;

                // Probe phase: any exception leaves apiConnected false and the interval at 5 s, so
                // the next tick retries. On success the same tick goes straight on to polling at
                // the new 55 ms interval.
                if (!apiConnected)
                {
                    // let's check if API is connected
                    try
                    {
                        string url = "http://" + profile.WebApiIP + ":" + profile.WebApiPort.ToString() + "/webapi?json=";
                        rq = (HttpWebRequest)WebRequest.Create(url);
                        rq.Method = "POST";
                        rq.ContentLength = 0;
                        rsp = (HttpWebResponse)rq.GetResponse();
                        rsp.Close();
                        profile.logIt("WebAPI connected");
                        apiTimer.Stop();
                        apiTimer.Interval = new TimeSpan(0, 0, 0, 0, 55);
                        apiTimer.Start();
                        apiConnected = true;
                        HandleLed(iPressed, true);
                    }
                    catch
                    {
                        return;
                    }
                }

                // Debug mode sends a full press and release of button 1 on every tick instead of
                // polling the device.
                if (Settings.Definitions.DEBUG_MODE)
                {
                    btn.btn = 1;
                    btn.bval = 127;
                    SendRequest(rq, rsp);
                    btn.btn = 1;
                    btn.bval = 0;
                    SendRequest(rq, rsp);
                    return;
                }

                KnobsterEvent ev = KnobsterEvent.KNOBSTER_EVENT_ERROR_NO_RESPONSE;
                // The queue is drained until NO_EVENT, so several turns between ticks are all
                // forwarded in one tick; not connected or initializing ends the tick.
                while (myKnobster != IntPtr.Zero)
                {
                    ev = (KnobsterEvent)MainWindow.libknobster_poll(myKnobster);
                    if (ev == KnobsterEvent.KNOBSTER_EVENT_NO_EVENT)
                        break;

                    try
                    {
                        switch (ev)
                        {
                            case KnobsterEvent.KNOBSTER_EVENT_NOT_CONNECTED:
                            case KnobsterEvent.KNOBSTER_EVENT_INITIALIZING:
                                return;

                            // The CHANNEL case also returns, so events queued behind it wait for
                            // the next tick.
                            case KnobsterEvent.KNOBSTER_EVENT_CHANNEL:
                                {
                                    SByte channel = MainWindow.libknobster_get_channel(myKnobster);
                                    // Every known channel, 0 (A) included, is applied; -1
                                    // (unknown) keeps the current one.
                                    if (channel >= 0)
                                    {
                                        btn.chn = channel;
                                        tbChannel.Text = ((char)('A' + btn.chn)).ToString();
                                    }
                                    return;
                                }
                            // Device failure: the handle is closed and zeroed so the loop and
                            // Close skip it, the LED goes dark and the timer stops, ending polling
                            // for this control.
                            case KnobsterEvent.KNOBSTER_EVENT_ERROR_NO_RESPONSE:
                            case KnobsterEvent.KNOBSTER_EVENT_ERROR_TRANSFER:
                                try
                                {
                                    MainWindow.libknobster_close(myKnobster);
                                    myKnobster = IntPtr.Zero;
                                }
                                catch { }
                                HandleLed(iPressed, false);
                                apiTimer.Stop();
                                return;

                            // With ForceKeyUp a press sends 127 then 0 at once and the release
                            // sends nothing, so each press yields one pair; without it the press
                            // sends 127 and the release sends 0.
                            case KnobsterEvent.KNOBSTER_EVENT_BUTTON_PRESSED:
                                btn.btn = 1;
                                btn.bval = 127;
                                SendRequest(rq, rsp);
                                if (profile.ForceKeyUp)
                                {
                                    btn.btn = 1;
                                    btn.bval = 0;
                                    SendRequest(rq, rsp);
                                }
                                break;

                            case KnobsterEvent.KNOBSTER_EVENT_BUTTON_RELEASED:
                                if (!profile.ForceKeyUp)
                                {
                                    btn.btn = 1;
                                    btn.bval = 0;
                                    SendRequest(rq, rsp);
                                }
                                break;

                            // Dial turns use button numbers 11/12 (minor) and 21/22 (major) with
                            // the clamped position. Example: from 64, two clockwise and one
                            // counter-clockwise minor turns send btn 11 with 65, btn 11 with 66,
                            // then btn 12 with 65; at 127 a clockwise turn still sends 127.
                            case KnobsterEvent.KNOBSTER_EVENT_DIAL_MINOR_CW:
                                btn.btn = 11;
                                currentMinorPosition++;
                                if (currentMinorPosition > 127)
                                    currentMinorPosition = 127;
                                btn.bval = currentMinorPosition;
                                SendRequest(rq, rsp);
                                break;

                            case KnobsterEvent.KNOBSTER_EVENT_DIAL_MINOR_CCW:
                                btn.btn = 12;
                                currentMinorPosition--;
                                if (currentMinorPosition < 0)
                                    currentMinorPosition = 0;
                                btn.bval = currentMinorPosition;
                                SendRequest(rq, rsp);
                                break;

                            case KnobsterEvent.KNOBSTER_EVENT_DIAL_MAJOR_CW:
                                btn.btn = 21;
                                currentMajorPosition++;
                                if (currentMajorPosition > 127)
                                    currentMajorPosition = 127;
                                btn.bval = currentMajorPosition;
                                SendRequest(rq, rsp);
                                break;

                            case KnobsterEvent.KNOBSTER_EVENT_DIAL_MAJOR_CCW:
                                btn.btn = 22;
                                currentMajorPosition--;
                                if (currentMajorPosition < 0)
                                    currentMajorPosition = 0;
                                btn.bval = currentMajorPosition;
                                SendRequest(rq, rsp);
                                break;
                        }
                    }
                    catch
                    {
                        // Any failed send, such as a WebException from GetResponse, marks the API
                        // disconnected and returns to 5-second probing; the device handle stays
                        // open.
                        HandleLed(iPressed, false);
                        apiTimer.Stop();
                        apiTimer.Interval = new TimeSpan(0, 0, 0, 5, 0);
                        apiTimer.Start();
                        apiConnected = false;
                        return;
                    }
                    finally
                    {
                        if (rsp != null)
                        {
                            try
                            {
                                rsp.Close();
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything else thrown during the tick is logged with its stack trace, and the
                // timer keeps running.
                profile.logIt("KnobsterDeviceControl: " + ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        private void SendRequest(HttpWebRequest rq, HttpWebResponse rsp)
        {
            string query = "dev=" + btn.dev.ToString() + "&chn=" + btn.chn.ToString() + "&btn=" + btn.btn.ToString() + "&bval=" + btn.bval.ToString();
            string url = "http://" + profile.WebApiIP + ":" + profile.WebApiPort.ToString() + "/webapi?" + query;

            rq = (HttpWebRequest)WebRequest.Create(url);
            rq.Method = "GET";
            rq.ContentLength = 0;
            rsp = (HttpWebResponse)rq.GetResponse();
            if (rsp != null)
            {
                rsp.Close();
            }
        }

        /// <summary>
        /// Each wheel event moves the channel one step within 0..15, shown as A..P; a positive
        /// delta goes up, any other delta goes down, and the next send uses the new value.
        /// </summary>
        private void tbChannel_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (btn.chn < 15)
                {
                    btn.chn++;
                }
            }
            else
            {
                if (btn.chn > 0)
                {
                    btn.chn--;
                }
            }

            tbChannel.Text = ((char)('A' + btn.chn)).ToString();
        }

        private void cbForceKU_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
