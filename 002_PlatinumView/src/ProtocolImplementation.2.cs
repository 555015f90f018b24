using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        #region class variables

        /// <summary>
        /// Subscribers receive the warning texts as a list rather than one message per event.
        /// </summary>
        public delegate void TableWarningHandler(object sender, List<string> list);
        public event TableWarningHandler TableWarning;

        public delegate void TableRampsSpeedsCalibrationReceivedHandler(object sender, TableRampsSpeedsCalibrationEventArgs e);
        public event TableRampsSpeedsCalibrationReceivedHandler TableRampsSpeedsCalibrationReceived;

        public delegate void TablePositionsCalibrationReceivedHandler(object sender, TablePositionsCalibrationEventArgs e);
        public event TablePositionsCalibrationReceivedHandler TablePositionsCalibrationReceived;

        /// <summary>
        /// Operator button presses carry no sender or arguments, so a handler cannot tell which
        /// instance raised them.
        /// </summary>
        public delegate void PrepPressedHandler();
        public event PrepPressedHandler PrepPressed;

        public delegate void ScopyPressedHandler();
        public event ScopyPressedHandler ScopyPressed;

        public delegate void DeviceInfoReceivedHandler(object sender, DeviceInfoEventArgs e);
        public event DeviceInfoReceivedHandler DeviceInfoReceived;

        public delegate void MovementsInhibitedHandler(object sender, MovementsInhibitedEventArgs e);
        public event MovementsInhibitedHandler MovementsInhibited;

        public delegate void TableInformationProcessedHandler(object sender, TableInformationEventArgs e);
        public event TableInformationProcessedHandler TableInformationProcessed;

        public delegate void ConsoleInformationReceivedHandler(object sender, ConsoleInformationEventArgs e);
        public event ConsoleInformationReceivedHandler ConsoleInformationReceived;

        public delegate void JoysticksReleasedHandler(object sender, JoysticksReleasedEventArgs e);
        public event JoysticksReleasedHandler JoysticksReleased;

        public delegate void GridStatusHandler(object sender, GridStatusEventArgs e);
        public event GridStatusHandler GridStatus;

        public delegate void TomographyCancelledHandler(object sender, TomographyCancelledEventArgs e);
        public event TomographyCancelledHandler TomographyCancelled;

        public delegate void DirectModeInputEventHandler(object sender, PlatinumView.DirectModeInputEventArgs e);
        public event DirectModeInputEventHandler DirectModeInputEvent;

        public delegate void TableIsSleepingHandler(object sender, TableIsSleepingEventArgs e);
        public event TableIsSleepingHandler TableIsSleeping;

        public delegate void CassetteInformationReceivedHandler(object sender, CassetteInformationReceivedEventArgs e);
        public event CassetteInformationReceivedHandler CassetteInformationReceived;

        public delegate void TableManualCommandsReceivedHandler(object sender, ManualCommandsReceivedEventArgs e);
        public event TableManualCommandsReceivedHandler TableManualCommandsReceived;

        public delegate void TomographyInformationReceivedHandler(object sender, TomographyInformationReceivedEventArgs e);
        public event TomographyInformationReceivedHandler TomographyInformationReceived;

        public delegate void AnswerReceivedHandler(object sender, AnswerReceivedEventArgs e);
        public event AnswerReceivedHandler AnswerReceived;
        
        public delegate void GetPositionReceivedHandler(object sender, GetPositionReceivedEventArgs e);
        public event GetPositionReceivedHandler GetPositionReceived;

        public delegate void MoverStatusChangedHandler(object sender, MoverStatusEventArgs e);
        public event MoverStatusChangedHandler MoverStatusChanged;

        public delegate void MoverImagerChangedHandler(object sender, MoverImagerChangedEventArgs e);
        public event MoverImagerChangedHandler MoverImagerChanged;

        /// <summary>
        /// Events stay null until a screen subscribes, so raising code must check for null or copy
        /// the delegate first.
        /// </summary>
        public delegate void TomosFileCreatedHandler(object sender, TomosFileCreatedEventArgs e);
        public event TomosFileCreatedHandler TomosFileCreated;

        #endregion
        #region properties

        /// <summary>
        /// Single shared link to the table controller; every screen that subscribes must go through
        /// this property so all handlers attach to the same object and its events.
        /// </summary>
        public static ProtocolImplementation Instance
        {
            get
            {
                // Double-checked lock: the outer test skips the lock on every call once the
                // instance exists, and the inner test stops a second thread that was waiting on
                // the lock from building another instance.
                if (theInstance == null)
                    lock (locker)
                    {
                        // Without this second check, two threads that both saw null before the
                        // lock would each create an instance, and handlers attached to the first
                        // one would never hear anything.
                        if (theInstance == null)
                            theInstance = new ProtocolImplementation();
                    }
                return theInstance;
            }
        }
     
        #endregion

    }// class Protocol Implementation

}
