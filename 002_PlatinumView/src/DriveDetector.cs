/*
 * Watches for a USB camera, recognised by the CameraWindowsID text in the app settings, being
 * plugged in or removed, and reports it to subscribers. The single shared instance is built on
 * first use of Instance and starts two WMI watchers that poll for USB hub creation and deletion.
 * Each WMI event goes through DeviceInsertedEvent or DeviceRemovedEvent, which match the device ID
 * and raise USBCameraConnected or USBCameraDisconnected. isUSBCameraConnected answers the same
 * question on demand, and registerForDeviceChange separately asks Windows to send device-interface
 * messages to a window.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace PlatinumView
{
    public class DriveDetector
    {
        
        /// <summary>
        /// Both events carry the WMI TargetInstance object of the hub that appeared or went away,
        /// so subscribers can read properties such as DeviceID from it.
        /// </summary>
        public delegate void USBCameraConnectedHandler(object sender, ObjectEventArgs<ManagementBaseObject> e);
        public delegate void USBCameraDisconnectedHandler(object sender, ObjectEventArgs<ManagementBaseObject> e);
        public event USBCameraConnectedHandler USBCameraConnected;
        public event USBCameraDisconnectedHandler USBCameraDisconnected;

        //object to ensure thread-safety 
        private static Object locker = new Object();
        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// Either watcher can stay null if the constructor's WMI setup throws before it is
        /// assigned.
        /// </summary>
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        /// <summary>
        /// Device type 5 selects device-interface notifications, and the flags combine as 0 | 4 =
        /// 4: the recipient is a window handle and every interface class is reported, so the
        /// filter's class GUID is ignored.
        /// </summary>
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

        /// <summary>
        /// Sequential layout matches the Win32 structure: three ints, a 16-byte GUID and a short
        /// that stands in for the first character of the variable-length name, so Marshal.SizeOf
        /// gives 30 bytes, rounded up to 32 for 4-byte alignment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        private static DriveDetector theInstance;
        /// <summary>
        /// Application.Current is captured once, but settings.CameraWindowsID is read again on
        /// every event and query, so a changed ID applies from the next check.
        /// </summary>
        private App myApp = ((App)System.Windows.Application.Current);

        public static DriveDetector Instance
        {
            get
            {
                // only create the instance on first time
                if (theInstance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each building an instance, which would start two pairs of watchers.
                    lock (locker)
                    {
                        if (theInstance == null)
                        {
                            theInstance = new DriveDetector();
                        }
                    }
                }
                return theInstance;
            }
        }

        /// <summary>
        /// Initilize a new Instance DriveDetect to listen for USB changes
        /// </summary>
        private DriveDetector()
        {
            try
            {
                // WITHIN 2 makes WMI poll every 2 seconds, so an insertion or removal can be
                // reported up to about 2 seconds after it happens.
                WqlEventQuery InsertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                insertWatcher = new ManagementEventWatcher(InsertQuery);
                insertWatcher.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
                insertWatcher.Start();

                WqlEventQuery RemoveQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBHub'");
                removeWatcher = new ManagementEventWatcher(RemoveQuery);
                removeWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
                removeWatcher.Start();
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the instance still exists but may raise fewer
                // events or none.
                myLogs.addLogEntry("Unable to listen for USB devices changes - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Stop watching USB changes
        /// </summary>
        public void stopWatchers()
        {
            try
            {
                removeWatcher.Stop();
                insertWatcher.Stop();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fire an event if a USB device was inserted
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject mo = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                // String.Contains is an ordinal, case-sensitive substring test: with an ID of
                // VID_1234, a DeviceID that includes VID_1234&PID_5678 matches, and vid_1234 would
                // not. Nothing is raised when there are no subscribers.
                if (mo["DeviceID"].ToString().Contains(myApp.settings.CameraWindowsID)  && USBCameraConnected!=null)
                {
                    USBCameraConnected(this, new ObjectEventArgs<ManagementBaseObject>(mo));
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to fire USB device detection - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Fire an event if a USB device was removed
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                ManagementBaseObject mo = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (mo["DeviceID"].ToString().Contains(myApp.settings.CameraWindowsID)  && USBCameraDisconnected!=null)
                {
                    USBCameraDisconnected(this, new ObjectEventArgs<ManagementBaseObject>(mo));
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to fire USB device removal - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Ask Windows to send every device interface arrival / removal to the main window
        /// </summary>
        /// <param name="source">the main window's handle source</param>
        public void registerForDeviceChange(HwndSource source)
        {
            try
            {
                DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
                // dbcc_size must hold the marshaled size of the fixed part, 32 bytes here; the
                // name is left empty because the filter selects by device type only.
                filter.dbcc_size = Marshal.SizeOf(filter);
                filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                IntPtr buffer = Marshal.AllocHGlobal(filter.dbcc_size);
                Marshal.StructureToPtr(filter, buffer, false);
                // After this call, the window behind source.Handle receives WM_DEVICECHANGE
                // messages for device-interface arrivals and removals, separately from the WMI
                // watchers.
                RegisterDeviceNotification(source.Handle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                Marshal.FreeHGlobal(buffer);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to register for device changes - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// Return if the USB camera is connected
        /// </summary>
        /// <returns>Wheter the camera is connected</returns>
        public bool isUSBCameraConnected()
        {
             // Win32_USBControllerDevice links each USB controller to a device, and Dependent
             // holds the device's WMI object path, whose text includes the device's key, so a
             // substring match can find the camera.
             ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_USBControllerDevice");

             ManagementObjectCollection WPDs = searcher.Get();
             bool found = false;
             // The loop keeps going after a match. The result is true if any entry matches and
             // false when the query returns nothing, and WMI errors are not caught here but reach
             // the caller.
             foreach (ManagementObject mo in WPDs)
             {
                 if (mo["Dependent"].ToString().Contains(myApp.settings.CameraWindowsID))
                 {
                     found = true;
                 }
             }
             return found;
        }
    }
}
