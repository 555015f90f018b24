/*
 * Plays one live camera feed through libVLC into a WinForms panel, either from an RTSP network
 * stream or from a DirectShow device. Settings changes, USB plug events, the retry timer, libVLC
 * callbacks and public calls never drive the player directly. Instead they enqueue state codes
 * into myStatesQueue under its lock, and a single background loop in processQueries takes one code
 * per pass and carries out connect, play, stop, refresh or rebuild steps. In RTSP mode the same
 * loop pings the camera on every pass and tracks whether it can be reached. A one-shot 10-second
 * timer keeps queuing retries until a libVLC playing event stops it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Concurrent;

namespace PlatinumView
{
    /// <summary>
    /// Owns the libVLC instance, the media player, the retry timer and the dispatcher loop; Dispose
    /// releases them.
    /// </summary>
    public class RTSPPlayer : IDisposable
    {
        /// <summary>
        /// Built by connect from arguments derived from settings. It is null before the first
        /// connect and briefly during the update and rebuild steps, and instanciatePlayer does
        /// nothing while it is null.
        /// </summary>
        private VlcInstance instance;
        /// <summary>
        /// Null until instanciatePlayer runs with an instance, and null again after stopPlayer.
        /// </summary>
        private VlcMediaPlayer player;
        /// <summary>
        /// Kept in a field so the delegate whose function pointer libVLC holds is not collected
        /// while attached. unsubscribePlayerEvents derives the detach pointer from whatever
        /// delegate this field holds at that moment.
        /// </summary>
        private VlcEventHandlerDelegate callback1;
        /// <summary>
        /// Replaced in the constructor with a configured one-shot timer.
        /// </summary>
        private PlatinumTimer retryTimer = new PlatinumTimer();
        private Logs myLogs = Logs.Instance;
        private App myApp = (App)App.Current;
        /// <summary>
        /// Runs processQueries on a background thread; see the constructor.
        /// </summary>
        private BackgroundWorkerTimerChecked mainDispatcher;

        /// <summary>
        /// One entry per successful libVLC event attach, so stopPlayer can detach them all before
        /// the player goes away.
        /// </summary>
        private HashSet<EventMap> mySubscribedEvents = new HashSet<EventMap>();
        /// <summary>
        /// Shared by the UI, timer, USB and libVLC callback threads and the dispatcher loop; every
        /// access locks on the queue object itself.
        /// </summary>
        private Queue<uint> myStatesQueue = new Queue<uint>();

        public delegate void PlayerStoppedHandler(object sender, EventArgs e);
        public event PlayerStoppedHandler PlayerStopped;
        public delegate void NewVideoPanelHandler(object sender, EventArgs e);
        public event NewVideoPanelHandler NewVideoPanel;
        public delegate void PlayerPlayingHandler(object sender, EventArgs e);
        public event PlayerPlayingHandler PlayerPlaying;
        public delegate void ConnexionLostHandler(object sender, EventArgs e);
        public event ConnexionLostHandler ConnexionLost;
        public delegate void VideoDisplaysVerticallyHandler(object sender, BoolEventArgs e);
        public event VideoDisplaysVerticallyHandler VideoDisplaysVertically;
        /// <summary>
        /// Never written here; getArgs reports orientation only through the VideoDisplaysVertically
        /// event.
        /// </summary>
        public bool isDisplayedVertically = false;

        /// <summary>
        /// Only changed by ethernetCameraReached, which runs from the RTSP-mode ping; in DirectShow
        /// mode it keeps its last value and isCameraReachable ignores it.
        /// </summary>
        private bool ethernetCameraReachable = false;

        private System.Windows.Forms.Panel myDisplayArea;
        private string myThreadID = "";
        /// <summary>
        /// Assumed disconnected until the constructor asks the detector, then flipped by the plug
        /// and unplug handlers.
        /// </summary>
        private bool usbDisconnected = true;
        private DriveDetector myUSBDevices = DriveDetector.Instance;
        /// <summary>
        /// Chooses between the normal and zoomed connect strings in instanciatePlayer.
        /// </summary>
        private bool isZoomed;
        /// <summary>
        /// Volatile because Dispose sets it on one thread while processQueries reads it on the
        /// dispatcher thread to end its loop.
        /// </summary>
        private volatile bool disposed = false;

        /// <summary>
        /// Subscribes to app and USB events, sets up the timer, queues the first connect and starts
        /// the loop. No VLC object exists yet when the constructor returns; they are created later
        /// on the dispatcher thread.
        /// </summary>
        public RTSPPlayer(System.Windows.Forms.Panel displayArea, bool zoomed)
        {
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
            myApp.Exit += new ExitEventHandler(onApplicationShutdown);

            myUSBDevices.USBCameraConnected += new DriveDetector.USBCameraConnectedHandler(newUSBDeviceDetected);
            myUSBDevices.USBCameraDisconnected += new DriveDetector.USBCameraDisconnectedHandler(USBDeviceRemoved);

            usbDisconnected = !myUSBDevices.isUSBCameraConnected();

            retryTimer = new PlatinumTimer();
            // AutoReset false makes each Start fire once. Retries continue only because the retry
            // step calls Start again while the camera is not playing.
            retryTimer.Interval = 10000; // 10 sec
            retryTimer.AutoReset = false;
            retryTimer.Elapsed += new ElapsedEventHandler(retryConnection);

            myDisplayArea = displayArea;
            isZoomed = zoomed;

            // HasToConnect is the first item the loop sees, so the instance and player are built
            // before any play request is handled.
            lock (myStatesQueue)
            {
                myStatesQueue.Enqueue(VideoThreadStates.HasToConnect);
            }

            // processQueries is the work and processQueriesEnded the completion handler; the
            // lambda only logs when the dispatcher fails.
            mainDispatcher = new BackgroundWorkerTimerChecked(5000, processQueries, processQueriesEnded, (o) =>
            {
                myLogs.addLogEntry("Unable to start camera dispatcher thread", EventTypes.error);
            });

            mainDispatcher.start();
        }

        /// <summary>
        /// Only the disposing path releases anything; the finalizer path does nothing. Setting
        /// disposed first lets the dispatcher loop leave at its next check. Any exception raised
        /// while releasing is logged and not rethrown.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    disposed = true;

                    if (player != null)
                    {
                        player.Dispose();
                    }

                    if (retryTimer != null)
                    {
                        retryTimer.Dispose();
                    }

                    if (mainDispatcher != null)
                    {
                        mainDispatcher.Dispose();
                    }

                    if (instance != null)
                    {
                        instance.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (RTSPPlayer) - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes false, so finalization touches no managed VLC objects.
        /// </summary>
        ~RTSPPlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only swaps the panel reference; the new handle is used the next time handlerCreated
        /// assigns a drawable.
        /// </summary>
        public void setNewDisplayArea (System.Windows.Forms.Panel displayArea)
        {
            myDisplayArea = displayArea;
        }

        /// <summary>
        /// Only clears the flag; playback resumes through the normal retry and play requests.
        /// </summary>
        private void newUSBDeviceDetected (object sender, EventArgs e)
        {
            myLogs.addLogEntry("New USB camera detected", EventTypes.information);
            usbDisconnected = false;
        }

        private void USBDeviceRemoved(object sender, EventArgs e)
        {
            myLogs.addLogEntry("USB camera removed!", EventTypes.information);
            usbDisconnected = true;

            // The recovery queued by cameraDisconnected stops and disposes the player on the
            // dispatcher thread and creates a new one.

            if (NewVideoPanel != null)
            {
                NewVideoPanel(this, new EventArgs());
            }

            cameraDisconnected();
        }

        /// <summary>
        /// Stops a pending retry, then queues HasToReinstanciate. That step rebuilds the instance,
        /// so new rotation, delay, crop and mode settings reach getArgs.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            if (retryTimer.Enabled)
            {
                retryTimer.Stop();
            }

            lock (myStatesQueue)
            {
                myStatesQueue.Enqueue(VideoThreadStates.HasToReinstanciate);
            }
        }

        /// <summary>
        /// Calls stopPlayer on the exiting thread directly instead of queuing it, because the loop
        /// may not get another pass.
        /// </summary>
        private void onApplicationShutdown(object sender, ExitEventArgs e)
        {
            stopPlayer();
        }

        //dont want to reassign handle before the old converted
        //a tad cludgey but just tweaking to make it work

        private void handlerCreated(object sender, EventArgs e)
        {
            // Detaches itself first so a later handle recreation does not start playback again
            // through this subscription.
            myDisplayArea.HandleCreated -= handlerCreated;
            handlerCreated();
        }
        private delegate void Refresh();
        /// <summary>
        /// A player that already has a drawable just plays and keeps its current surface. Otherwise
        /// the panel handle is assigned and playback started on the UI thread at Send priority,
        /// because the handle belongs to the UI thread.
        /// </summary>
        private void handlerCreated()
        {
            if (player != null && player.Drawable != IntPtr.Zero)
            {
                player.Play();
                return;
            }

            // Checks player again because the delegate runs later on the UI thread, by which point
            // the dispatcher may have set player to null.
            Refresh change = delegate
            {
                if (player != null)
                {
                    player.Drawable = myDisplayArea.Handle;
                    player.Play();
                }
            };

            PlatinumTools.UIThreadExecution(DispatcherPriority.Send, change);                      
        }

        /// <summary>
        /// Empty until processQueries has started on its thread.
        /// </summary>
        public string getThreadsID()
        {
            return "Video camera thread ID : " + myThreadID;
        }

        /// <summary>
        /// Needs both a libVLC Playing state and the USB flag to be clear, so an unplugged USB
        /// camera counts as not playing in RTSP mode too.
        /// </summary>
        private bool isCameraPlaying()
        {
            // Without a player (no instance yet) nothing plays, and the retry cycle goes on
            if (player == null)
                return false;
            libvlc_state_t state = LibVlc.libvlc_media_get_state(player.Media.Handle);
            return (state == libvlc_state_t.libvlc_Playing && !usbDisconnected);
        }

        /// <summary>
        /// If the camera is reachable, playback starts at once when the panel handle is ready, and
        /// otherwise waits for HandleCreated. If it is not reachable, the retry timer is started
        /// unless it is already running.
        /// </summary>
        private void playStream()
        {
            if (isCameraReachable())
            {
                if (myDisplayArea != null && myDisplayArea.IsHandleCreated && !myDisplayArea.RecreatingHandle)
                {
                    handlerCreated();
                }
                else
                {
                    myDisplayArea.HandleCreated += new EventHandler(handlerCreated);
                }
            }
            else
            {
                if (!retryTimer.Enabled)
                {
                    retryTimer.Start();
                }
            }
        }

        /// <summary>
        /// Dispatcher loop body. It records its thread ID and handles queued states until disposed.
        /// </summary>
        private void processQueries (DoWorkEventArgs eArgs)
        {
            myThreadID = "" + (int)Thread.CurrentThread.ManagedThreadId;

            // Runs until disposed. Each pass handles at most one queued state and then waits about 100
            // ms, so a burst of five states takes roughly half a second to drain.
            while (!disposed)
            {
                try
                {
                    // Stays 0 when the queue is empty, and that pass then does only the ping and
                    // the sleep.
                    uint state = 0;
                    lock (myStatesQueue)
                    {
                        if (myStatesQueue.Count > 0)
                        {
                            state = myStatesQueue.Dequeue();
                        }
                    }

                    switch (state)
                    {
                        case VideoThreadStates.HasToConnect:
                            {
                                connect();
                                break;
                            }
                        // Full teardown and reconnect using the current isZoomed. Unlike
                        // HasToReinstanciate it does not call playStream, so playback needs a
                        // later play request.
                        case VideoThreadStates.HasToUpdate:
                            {
                                stopPlayer();

                                if (instance != null)
                                {
                                    instance.Dispose();
                                    instance = null;
                                }

                                connect();

                                if (PlayerStopped != null)
                                {
                                    PlayerStopped(this, new EventArgs());
                                }

                                break;
                            }
                        case VideoThreadStates.HasToPlayStream:
                            {
                                playStream();
                                break;
                            }
                        // Same teardown as the update step, followed by an immediate play attempt.
                        // It serves settings changes and a camera that becomes reachable again.
                        case VideoThreadStates.HasToReinstanciate:
                            {
                                stopPlayer();

                                if (instance != null)
                                {
                                    instance.Dispose();
                                    instance = null;
                                }

                                connect();

                                if (PlayerStopped != null)
                                {
                                    PlayerStopped(this, new EventArgs());
                                }

                                playStream();

                                break;
                            }
                        // Example: with the camera still down, the timer fires,
                        // HasToRetryConnexion is queued, this step queues HasToPlayStream and
                        // restarts the timer. playStream then finds the timer running and does not
                        // start it a second time. The cycle repeats every 10 s until a playing
                        // event stops the timer.
                        case VideoThreadStates.HasToRetryConnexion:
                            {
                                if (player == null)
                                {
                                    instanciatePlayer();
                                }

                                // instanciatePlayer creates a player only when an instance
                                // exists; without one isCameraPlaying reports not playing.
                                if (!isCameraPlaying())
                                {
                                    lock (myStatesQueue)
                                    {
                                        myStatesQueue.Enqueue(VideoThreadStates.HasToPlayStream);
                                    }

                                    retryTimer.Start();
                                }

                                break;
                            }
                        // Stops playback but keeps the player and its event subscriptions, so a
                        // later play request reuses them.
                        case VideoThreadStates.HasToStopPlayer:
                            {
                                if (player != null)
                                {
                                    player.stop();
                                }

                                if (PlayerStopped != null)
                                {
                                    PlayerStopped(this, new EventArgs());
                                }

                                break;
                            }
                        // Replaces the player on the existing instance after a disconnect, then
                        // arms the retry timer so a retry followed by a play request restarts
                        // playback.
                        case VideoThreadStates.HasToRefresh:
                            {
                                stopPlayer();
                                instanciatePlayer();

                                if (PlayerStopped != null)
                                {
                                    PlayerStopped(this, new EventArgs());
                                }

                                if (!retryTimer.Enabled)
                                {
                                    retryTimer.Start();
                                }
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    myLogs.addLogEntry("Unknown IP camera error : " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                }

                // We use this ping exclusively in DYNAMIC mode
                if (myApp.settings.CameraDisplayMode == PlatinumIDs.CameraDisplayModes.RTSP)
                {
                    int msSpent = sendPing();
                    int sleepTime = 100 - msSpent;

                    if (sleepTime > 0)
                    {
                        Thread.Sleep(sleepTime);
                    }
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Returns the milliseconds spent. The Ping.Send overload takes a timeout in milliseconds,
        /// here 80. A change in reply status is reported only when it differs from the stored
        /// reachability, while an exception reports unreachable every time.
        /// </summary>
        private int sendPing()
        {
            DateTime timeA = DateTime.Now;

            try
            {
                Ping ping = new Ping();
                PingReply reply = ping.Send(myApp.settings.camIPAddress, 80);

                if (reply.Status == IPStatus.Success && !ethernetCameraReachable)
                {
                    ethernetCameraReached(true);
                }
                else if (reply.Status != IPStatus.Success && ethernetCameraReachable)
                {
                    ethernetCameraReached(false);
                }

                DateTime timeB = DateTime.Now;
                TimeSpan result = timeB.Subtract(timeA);
                return Convert.ToInt32(result.TotalMilliseconds);
            }
            catch (Exception)
            {
                ethernetCameraReached(false);

                TimeSpan result = DateTime.Now.Subtract(timeA);
                return Convert.ToInt32(result.TotalMilliseconds);
            }
        }

        /// <summary>
        /// A camera that becomes reachable while isCameraPlaying is still true gets a queued
        /// rebuild, which restarts the stream from scratch.
        /// </summary>
        private void ethernetCameraReached (bool reachable)
        {
            ethernetCameraReachable = reachable;

            if (reachable == true && isCameraPlaying())
            {
                lock (myStatesQueue)
                {
                    myStatesQueue.Enqueue(VideoThreadStates.HasToReinstanciate);
                }
            }
        }

        /// <summary>
        /// RTSP mode uses the ping result. DirectShow mode uses only the USB flag. Any other
        /// display mode is never reachable, so playStream keeps arming retries.
        /// </summary>
        private bool isCameraReachable()
        {
            if (myApp.settings.CameraDisplayMode == PlatinumIDs.CameraDisplayModes.RTSP)
            {
                return ethernetCameraReachable;
            }
            else if (myApp.settings.CameraDisplayMode == PlatinumIDs.CameraDisplayModes.DirectShow && !usbDisconnected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs only after processQueries returns or throws; both cases are logged as errors.
        /// </summary>
        private void processQueriesEnded (RunWorkerCompletedEventArgs eArgs)
        {
            if (eArgs.Error != null)
            {
                myLogs.addLogEntry("VLC thread ended with error : " + PlatinumTools.getEntireExceptionMessage(eArgs.Error), EventTypes.error);
            }
            else
            {
                myLogs.addLogEntry("VLC thread ended?!", EventTypes.error);
            }
        }

        /// <summary>
        /// While a retry is pending, only the zoom flag is stored and PlayerStopped raised; the
        /// next rebuild picks the flag up. Otherwise, when the zoom changes and the normal and
        /// zoomed connect strings differ, HasToUpdate is queued to reconnect on the other string.
        /// In every remaining case the player is just stopped.
        /// </summary>
        public void stopPlayer (bool zoomed)
        {
            //during the process of changing endoscope connect strings so stop player function ignored until new strings in place
            if (retryTimer.Enabled)
            {
                isZoomed = zoomed;

                if (PlayerStopped != null)
                {
                    PlayerStopped(this, new EventArgs());
                }

                return;
            }

            //need to replay video if endoscope changed connect strings
            if (isZoomed != zoomed && !myApp.settings.CameraEndConnectString.Equals(myApp.settings.CameraEndConnectZoomString))
            {
                isZoomed = zoomed;

                lock (myStatesQueue)
                {
                    myStatesQueue.Enqueue(VideoThreadStates.HasToUpdate);
                }
            }
            else
            {
                lock (myStatesQueue)
                {
                    myStatesQueue.Enqueue(VideoThreadStates.HasToStopPlayer);
                }
            }
        }
        
        /// <summary>
        /// Does nothing without an instance. It builds the source, creates the player or swaps its
        /// media, and attaches the three events. It throws VlcException when libVLC gives no event
        /// manager or an attach fails.
        /// </summary>
        private void instanciatePlayer()
        {
            if (instance != null)
            {
                //Default camera
                String camConnectEnd = myApp.settings.CameraEndConnectString;

                //Endoscope is displaying in the zoomed pannel
                if (isZoomed)
                {
                    camConnectEnd = myApp.settings.CameraEndConnectZoomString;
                }

                string RTSP_Dshow = "dshow://";
                string RTSP = "rtsp://" + myApp.settings.CameraLogin + ":" + myApp.settings.camPassword + "@" + myApp.settings.camIPAddress + ":" + myApp.settings.CameraPort + "/" + camConnectEnd;

                String sourceString = RTSP;
                if (myApp.settings.CameraDisplayMode == PlatinumIDs.CameraDisplayModes.DirectShow)
                {
                    sourceString = RTSP_Dshow;
                }

                // The VlcMedia wrapper is disposed at the end of this block, after the player has
                // been built on it or given it as its media.
                using (VlcMedia media = new VlcMedia(instance, sourceString))
                {
                    if (player == null)
                    {
                        player = new VlcMediaPlayer(media);
                    }
                    else
                    {
                        player.Media = media;
                    }

                    IntPtr manager = LibVlc.libvlc_media_player_event_manager(player.Handle);

                    if (manager == IntPtr.Zero)
                    {
                        throw new VlcException("Unable to get VLC media player manager");
                    }
                    else
                    {
                        // A new delegate on each call; the previous one is no longer referenced
                        // from this field.
                        callback1 = new VlcEventHandlerDelegate(CallBackEvent);

                        attachEvent(manager, libvlc_event_e.libvlc_MediaPlayerEndReached);
                        attachEvent(manager, libvlc_event_e.libvlc_MediaPlayerEncounteredError);
                        attachEvent(manager, libvlc_event_e.libvlc_MediaPlayerPlaying);
                    }
                }
            }
        }

        /// <summary>
        /// Every successful attach is recorded in mySubscribedEvents; a nonzero libVLC result
        /// throws and records nothing.
        /// </summary>
        private void attachEvent (IntPtr manager, libvlc_event_e eventType)
        {
            int result = LibVlc.libvlc_event_attach(manager, eventType, Marshal.GetFunctionPointerForDelegate(callback1), IntPtr.Zero);

            if (result != 0)
            {
                throw new VlcException("Unable to subscribe to a VLC event : " + eventType);
            }
            else
            {
                mySubscribedEvents.Add(new EventMap(manager, eventType));
            }
        }

        /// <summary>
        /// Convert.ToUInt16 throws for setting values outside 0 to 65535. The instance field is
        /// then left unchanged, and the error is logged by processQueries.
        /// </summary>
        private void connect()
        {
            instance = new VlcInstance(getArgs((uint)Convert.ToUInt16(myApp.settings.CameraRotation), (uint)Convert.ToUInt16(myApp.settings.CameraDisplayDelay), (uint)Convert.ToUInt16(myApp.settings.CameraCrop)));
            instanciatePlayer();
        }

        /// <summary>
        /// Called from the libVLC callback thread or the USB handler. It only raises ConnexionLost
        /// and queues HasToRefresh, leaving the player to the dispatcher thread.
        /// </summary>
        private void cameraDisconnected()
        {
            myLogs.addLogEntry("IP camera connection lost!", EventTypes.error);

            if (ConnexionLost != null)
            {
                ConnexionLost(this, new EventArgs());
            }

            lock (myStatesQueue)
            {
                myStatesQueue.Enqueue(VideoThreadStates.HasToRefresh);
            }
        }

        /// <summary>
        /// Runs on a libVLC thread. It only queues work, stops the timer and raises events, and
        /// never calls into the player.
        /// </summary>
        private void CallBackEvent(ref libvlc_event_t libvlc_event, IntPtr userData)
        {
            if (libvlc_event.type == libvlc_event_e.libvlc_MediaPlayerEndReached ||
                libvlc_event.type == libvlc_event_e.libvlc_MediaPlayerEncounteredError)
            {
                cameraDisconnected();
            }
            else if (libvlc_event.type == libvlc_event_e.libvlc_MediaPlayerPlaying)
            {
                if (retryTimer.Enabled)
                {
                    retryTimer.Stop();
                }

                if (PlayerPlaying != null)
                {
                    PlayerPlaying(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread each time the one-shot timer expires.
        /// </summary>
        private void retryConnection(object sender, ElapsedEventArgs e)
        {
            lock (myStatesQueue)
            {
                myStatesQueue.Enqueue(VideoThreadStates.HasToRetryConnexion);
            }
        }

        /// <summary>
        /// The HashSet removes duplicate arguments. Rotation also decides which
        /// VideoDisplaysVertically value is raised, on the thread that calls connect. Example:
        /// plus90 with crop 20 adds --transform-type=90 and croptop and cropbottom of 20, and
        /// reports vertical display.
        /// </summary>
        private string[] getArgs(uint rotation, uint displayDelay, uint crop)
        {
            HashSet<string> configArgs = new HashSet<string>();

            configArgs.Add("--reset-config");
            configArgs.Add("--no-osd");
            configArgs.Add("--video-on-top");

            if (myApp.settings.CameraDisplayMode == PlatinumIDs.CameraDisplayModes.DirectShow)
            {
                configArgs.Add("--dshow-vdev=" + myApp.settings.CameraDirectShowID);
                configArgs.Add("--dshow-size=" + Convert.ToUInt16(myApp.settings.CameraDirectShowResolutionWidth) + "x" + Convert.ToUInt16(myApp.settings.CameraDirectShowResolutionHeight));
                configArgs.Add("--dshow-fps=" + myApp.settings.CameraDirectShowFPS);
                configArgs.Add("--dshow-adev=none");
                configArgs.Add("--no-dshow-tuner");
                configArgs.Add("--live-caching=" + displayDelay);
                configArgs.Add("--dshow-chroma=" + myApp.settings.CameraDirectShowChroma);
                configArgs.Add("--dshow-aspect-ratio=4:3");
            }
            else if (myApp.settings.CameraDisplayMode == PlatinumIDs.CameraDisplayModes.RTSP)
            {
                configArgs.Add("--network-caching=" + displayDelay);
            }

            if (Convert.ToBoolean(myApp.settings.SoftwareOnly))
            {
                configArgs.Add("--no-overlay");
            }

            if (rotation == PlatinumIDs.CameraRotationModes.inverted)
            {
                configArgs.Add("--video-filter=rotate");
                configArgs.Add("--rotate-angle=180");

                if (VideoDisplaysVertically != null)
                {
                    VideoDisplaysVertically(this, new BoolEventArgs(false));
                }
            }
            else if (rotation == PlatinumIDs.CameraRotationModes.plus90)
            {
                configArgs.Add("--video-filter=transform:croppadd");
                configArgs.Add("--transform-type=90");
                configArgs.Add("--croppadd-croptop=" + crop);
                configArgs.Add("--croppadd-cropbottom=" + crop);

                if (VideoDisplaysVertically != null)
                {
                    VideoDisplaysVertically(this, new BoolEventArgs(true));
                }
            }
            else if (rotation == PlatinumIDs.CameraRotationModes.minus90)
            {
                configArgs.Add("--video-filter=transform:croppadd");
                configArgs.Add("--transform-type=270");
                configArgs.Add("--croppadd-croptop=" + crop);
                configArgs.Add("--croppadd-cropbottom=" + crop);

                if (VideoDisplaysVertically != null)
                {
                    VideoDisplaysVertically(this, new BoolEventArgs(true));
                }
            }
            else
            {
                if (VideoDisplaysVertically != null)
                {
                    VideoDisplaysVertically(this, new BoolEventArgs(false));
                }
            }

            return configArgs.ToArray<string>();
        }
       
        /// <summary>
        /// Ignored while a retry is pending, because the retry cycle queues its own play request.
        /// </summary>
        public void readStream()
        {
            if (!retryTimer.Enabled)
            {
                lock (myStatesQueue)
                {
                    myStatesQueue.Enqueue(VideoThreadStates.HasToPlayStream);
                }
            }
        }

        /// <summary>
        /// Detaches each recorded subscription using the pointer of the current callback1, then
        /// forgets all of them.
        /// </summary>
        private void unsubscribePlayerEvents()
        {
            foreach (EventMap e in mySubscribedEvents)
            {
                LibVlc.libvlc_event_detach(e.manager, e.eventType, Marshal.GetFunctionPointerForDelegate(callback1), IntPtr.Zero);
            }

            mySubscribedEvents.Clear();
        }

        /// <summary>
        /// Events are detached before the player is disposed, so libVLC stops calling back into a
        /// player that is being released. Without a player, only the recorded subscriptions are
        /// cleared.
        /// </summary>
        private void stopPlayer()
        {
            if (player != null)
            {
                player.stop();
                unsubscribePlayerEvents();
                player.Dispose();
                player = null;
            }
            else
            {
                unsubscribePlayerEvents();
            }
        }
    }

    /// <summary>
    /// Does not override Equals or GetHashCode, so the HashSet compares entries by reference and
    /// every Add keeps a new entry.
    /// </summary>
    public class EventMap
    {
        public IntPtr manager;
        public libvlc_event_e eventType;

        public EventMap (IntPtr m, libvlc_event_e e)
        {
            manager = m;
            eventType = e;
        }
    }
}
