using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using System.ServiceModel;

namespace PlatinumView
{
    [CallbackBehavior(UseSynchronizationContext = false)]
    public partial class Main : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// These are plain fields, so bound controls are not notified when they change.
        /// </summary>
        public bool areXRForbidden = false, areMAGForbidden = false;
        private bool fluoroTimerBlinking = false, fluoroDoseExceeded = false, limitAlreadyReached = false, isServiceKeyUsed, isDAPTestBeingProcessedUsed = false;
        private BackgroundWorkerTimerChecked buzzThread;
        private int gridFormatType;
        private bool generatorStatusIsLocked = false;
        private int gridSupportStatus = 0;
        private DateTime startToBuzzAt;
        private OtherConsoleManager distantConsole;
        private bool consoleMicroPressed = false;
        private RTSPPlayer ipCamera;
        private CommunicationsChain myComPage;
        private Window1 myMainWindow;
        private bool videoZoomed = false;
        private AvailabilityParameters myWidgetsVisibility;
        private bool blinkingAlignments, blinkingErrors, blinkingGrid, blinkingEmergency;
        private CassetteInformation lastCassetteInfo;
        private bool scopyXR = false, emergencyButtonEmergency = false, scopyHLF = false;
        private APRSelectionPage myAPRSelectionPage;
        public TomographyForm myTomographyPage;
        public StitchingPage2 myStitchingPage;
        private SleepingConsolePage mySleepingConsolePage;
        private UrologyPage myUrologyPage;
        ErrorWindow warningErrorWindow, errorErrorWindow;

        public event MainInitializedHandler MainInitialized;
        public event WorkstationLoadedHandler WorkstationLoaded;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the name only. The value is used just for the trace line,
        /// which is written only while at least one handler is subscribed.
        /// </summary>
        void onPropertyChanged(string name, object value)
        {
            // The handler is copied to a local so that a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(name));
                // The timestamp has millisecond precision, e.g. "09:41:05.032 | Main | View |
                // tableReady=True".
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Main | View | " + name + "=" + value);
            }
        }

        /// <summary>
        /// The class turns off WCF's synchronization context, so service callbacks run off the UI
        /// thread. GetValue and SetValue throw there unless the call is marshalled through the
        /// Dispatcher.
        /// </summary>
        public bool generatorReady
        {
            get { return (bool)GetValue(generatorReadyProperty); }
            set
            {
                // Every set notifies and logs, even when the value is unchanged.
                SetValue(generatorReadyProperty, value); onPropertyChanged("generatorReady", value);
            }
        }

        public string openedPopup
        {
            get { return (string)GetValue(openedPopupProperty); }
            set
            {
                SetValue(openedPopupProperty, value); onPropertyChanged("openedPopup", value);
            }
        }

        public bool enableDetectorMovements
        {
            get { return (bool)GetValue(enableDetectorMovementsProperty); }
            set
            {
                SetValue(enableDetectorMovementsProperty, value);
                onPropertyChanged("enableDetectorMovements", value);
            }
        }

        public bool forbidCassetteEjection
        {
            get { return (bool)GetValue(forbidCassetteEjectionProperty); }
            set
            {
                SetValue(forbidCassetteEjectionProperty, value);
                onPropertyChanged("forbidCassetteEjection", value);
            }
        }

        public bool enableCollimatorModeChange
        {
            get { return (bool)GetValue(enableCollimatorModeChangeProperty); }
            set
            {
                SetValue(enableCollimatorModeChangeProperty, value);
                onPropertyChanged("enableCollimatorModeChange", value);
            }
        }

        public bool tableAutoKeyCollimatorMode
        {
            get { return (bool)GetValue(tableAutoKeyCollimatorModeProperty); }
            set
            {
                SetValue(tableAutoKeyCollimatorModeProperty, value);
                onPropertyChanged("tableAutoKeyCollimatorMode", value);
            }
        }

        public bool isScopyActive
        {
            get { return (bool)GetValue(isScopyActiveProperty); }
            set
            {
                SetValue(isScopyActiveProperty, value);
                onPropertyChanged("isScopyActive", value);
            }
        }

        public bool detectorPresent
        {
            get { return (bool)GetValue(detectorPresentProperty); }
            set
            {
                SetValue(detectorPresentProperty, value);
                onPropertyChanged("detectorPresent", value);
            }
        }

        public bool directModeEmergency
        {
            get { return (bool)GetValue(directModeEmergencyProperty); }
            set
            {
                SetValue(directModeEmergencyProperty, value);
                onPropertyChanged("directModeEmergency", value);
            }
        }

        public bool cassettePresent
        {
            get { return (bool)GetValue(cassettePresentProperty); }
            set
            {
                SetValue(cassettePresentProperty, value);
                onPropertyChanged("cassettePresent", value);
            }
        }

        /// <summary>
        /// The unboxing casts need the stored value to be exactly UInt16. A boxed int would throw
        /// InvalidCastException.
        /// </summary>
        public UInt16 currentCassetteCut
        {
            get { return (UInt16)GetValue(currentCassetteCutProperty); }
            set { SetValue(currentCassetteCutProperty, value); onPropertyChanged("currentCassetteCut", value); }
        }

        public UInt16 selectedNbCuts
        {
            get { return (UInt16)GetValue(selectedNbCutsProperty); }
            set { SetValue(selectedNbCutsProperty, value); onPropertyChanged("selectedNbCuts", value); }
        }

        /// <summary>
        /// Null is a valid value here. It is logged as nothing after the equals sign, e.g.
        /// "myImagerType=".
        /// </summary>
        public Nullable<int> myImagerType
        {
            get { return (Nullable<int>)GetValue(myImagerTypeProperty); }
            set { SetValue(myImagerTypeProperty, value); onPropertyChanged("myImagerType", value); }
        }

        public bool lockScopyXR
        {
            get { return (bool)GetValue(lockScopyXRProperty); }
            set { SetValue(lockScopyXRProperty, value); onPropertyChanged("lockScopyXR", value); }
        }

        public bool BELVEVEX_MAGLocked
        {
            get { return (bool)GetValue(BELVEVEX_MAGLockedProperty); }
            set { SetValue(BELVEVEX_MAGLockedProperty, value); onPropertyChanged("BELVEVEX_MAGLocked", value); }
        }

        public bool graphyXR
        {
            get { return (bool)GetValue(graphyXRProperty); }
            set { SetValue(graphyXRProperty, value); onPropertyChanged("graphyXR", value); }
        }

        public bool tableReady
        {
            get { return (bool)GetValue(tableReadyProperty); }
            // Notification and trace come before APR mode selection is re-evaluated with the new
            // table state.
            set { SetValue(tableReadyProperty, value); onPropertyChanged("tableReady", value); setCorrectAPRSelectionEnabled(); }
        }

        public bool isDAPEnabled
        {
            get { return (bool)GetValue(isDAPEnabledProperty); }
            set { SetValue(isDAPEnabledProperty, value); onPropertyChanged("isDAPEnabled", value); }
        }

        public bool IrisEnabled
        {
            get { return (bool)GetValue(IrisEnabledProperty); }
            set { SetValue(IrisEnabledProperty, value); onPropertyChanged("IrisEnabled", value); }
        }

        public int APRFrameStatus
        {
            get { return (int)GetValue(APRFrameStatusProperty); }
            // The copy must be written before setCorrectAPRSelectionEnabled, which reads the copy
            // rather than this property. It is read back from the dependency property, so it holds
            // the stored value.
            set { SetValue(APRFrameStatusProperty, value); onPropertyChanged("APRFrameStatus", value); APRFrameStatusCopy = APRFrameStatus; setCorrectAPRSelectionEnabled(); }
        }
        /// <summary>
        /// Starts at 0, so APR mode selection stays disabled until APRFrameStatus is first set to
        /// 1.
        /// </summary>
        private int APRFrameStatusCopy;

        /// <summary>
        /// The availability and visibility sets raise no PropertyChanged and write no trace. If the
        /// same instance is assigned again after being changed in place, the dependency property
        /// sees no change, so bindings are not refreshed.
        /// </summary>
        public HashSet<string> PPSAvailability
        {
            get { return (HashSet<string>)GetValue(PPSAvailabilityProperty); }
            set { SetValue(PPSAvailabilityProperty, value); }
        }

        public HashSet<string> MasAvailability
        {
            get { return (HashSet<string>)GetValue(MasAvailabilityProperty); }
            set { SetValue(MasAvailabilityProperty, value); }
        }

        public HashSet<string> FKvAvailability
        {
            get { return (HashSet<string>)GetValue(FKvAvailabilityProperty); }
            set { SetValue(FKvAvailabilityProperty, value); }
        }

        public HashSet<string> MaAvailability
        {
            get { return (HashSet<string>)GetValue(MaAvailabilityProperty); }
            set { SetValue(MaAvailabilityProperty, value); }
        }

        public HashSet<string> FMaAvailability
        {
            get { return (HashSet<string>)GetValue(FMaAvailabilityProperty); }
            set
            {
                SetValue(FMaAvailabilityProperty, value);
                // This is the only availability set that is traced. It is logged through
                // PlatinumTools.toString rather than as the set object.
                onPropertyChanged("FMaAvailability", PlatinumTools.toString(value));
            }
        }

        public HashSet<string> ABSCurveAvailability
        {
            get { return (HashSet<string>)GetValue(ABSCurveAvailabilityProperty); }
            set { SetValue(ABSCurveAvailabilityProperty, value); }
        }

        public HashSet<string> MsAvailability
        {
            get { return (HashSet<string>)GetValue(MsAvailabilityProperty); }
            set { SetValue(MsAvailabilityProperty, value); }
        }

        public HashSet<string> OdAvailability
        {
            get { return (HashSet<string>)GetValue(OdAvailabilityProperty); }
            set { SetValue(OdAvailabilityProperty, value); }
        }

        public HashSet<string> OdVisibility
        {
            get { return (HashSet<string>)GetValue(OdVisibilityProperty); }
            set { SetValue(OdVisibilityProperty, value); }
        }

        public HashSet<string> MaVisibility
        {
            get { return (HashSet<string>)GetValue(MaVisibilityProperty); }
            set { SetValue(MaVisibilityProperty, value); }
        }

        public HashSet<string> MsMasVisibility
        {
            get { return (HashSet<string>)GetValue(MsMasVisibilityProperty); }
            set { SetValue(MsMasVisibilityProperty, value); }
        }
    }
}
