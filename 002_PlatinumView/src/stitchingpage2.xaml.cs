/*
 * Prepares and runs a multi-step stitching exam. From the step count, TOD, detector length, offset
 * and focal position it computes a column start position and a series of tube angles, lists one
 * entry per step in myScroll, and moves the table and loads generator protocols step by step.
 * Events from TableService, GeneratorService and CorrespondanceTables are queued on the page's
 * dispatcher, ignored unless tableInStitching is true, and passed to myProcessManager as numbered
 * answers. Queued PlatinumProcess steps read those answers with getAnswer and declare what to wait
 * for next. The private myState number sets what the table permits and what the instruction label
 * shows. resetAll and cancelExam bring the page back to its idle layout, and loadStitchingAPR lets
 * a stored procedure or a BELVEVEX mode impose steps, direction and TOD.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour StitchingPage.xaml
    /// </summary>
    public partial class StitchingPage2 : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency properties behind the page's bound values. Each CLR wrapper below also raises
        /// PropertyChanged and writes a UI trace through onPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(string), typeof(StitchingPage2));
        public static readonly DependencyProperty TODProperty = DependencyProperty.Register("TOD", typeof(double), typeof(StitchingPage2));
        public string openedPopup
        {
            get
            {
                return (string)GetValue(openedPopupProperty);
            }
            set
            {
                // A WPF binding that writes one of these properties calls SetValue directly and
                // skips the wrapper. The notification and any extra work in a setter therefore run
                // only when code assigns through the wrapper.
                SetValue(openedPopupProperty, value);
                onPropertyChanged("openedPopup", value);
            }
        }
        /// <summary>
        /// Every formula in the page uses TOD * 10, which puts it on the same scale as the focal
        /// position and settings.distanceST.
        /// </summary>
        public double TOD
        {
            get
            {
                return (double)GetValue(TODProperty);
            }
            set
            {
                SetValue(TODProperty, value);
                onPropertyChanged("TOD", value);
            }
        }
        public static readonly DependencyProperty NbStepsProperty = DependencyProperty.Register("NbSteps", typeof(ushort), typeof(StitchingPage2));
        public static readonly DependencyProperty TeteVersPiedsProperty = DependencyProperty.Register("TeteVersPieds", typeof(bool), typeof(StitchingPage2));
        public static readonly DependencyProperty configurationSalleTiltNegatifProperty = DependencyProperty.Register("configurationSalleTiltNegatif", typeof(bool), typeof(StitchingPage2));
        public ushort NbSteps
        {
            get
            {
                return (ushort)GetValue(NbStepsProperty);
            }
            set
            {
                SetValue(NbStepsProperty, value);
                onPropertyChanged("NbSteps", value);
                // Keeps distancesField.Current equal to the step count, because stepDecrease and
                // stepIncrease check that field. It also means the setter can only run after
                // InitializeComponent has created distancesField.
                distancesField.Current = (double)NbSteps;
            }
        }
        /// <summary>
        /// Together with settings.InvertColumn, this flag picks the side the column moves to for
        /// the first step and the sign of the first tube angle.
        /// </summary>
        public bool TeteVersPieds
        {
            get
            {
                return (bool)GetValue(TeteVersPiedsProperty);
            }
            set
            {
                SetValue(TeteVersPiedsProperty, value);
                onPropertyChanged("TeteVersPieds", value);
            }
        }
        /// <summary>
        /// Copied from settings.InvertColumn by synchrone_Settings, which also uses it to swap the
        /// head and feet images.
        /// </summary>
        public bool configurationSalleTiltNegatif
        {
            get
            {
                return (bool)GetValue(configurationSalleTiltNegatifProperty);
            }
            set
            {
                SetValue(configurationSalleTiltNegatifProperty, value);
                onPropertyChanged("configurationSalleTiltNegatif", value);
            }
        }
        /// <summary>
        /// Generator protocols of a loaded stored procedure, one per step and in step order. When
        /// it is null, calculateStitchingProcedure builds table-only APRPresentation steps instead
        /// of TotalAPR steps.
        /// </summary>
        public static readonly DependencyProperty myStitchingAPRProperty = DependencyProperty.Register("myStitchingAPR", typeof(Protocols),typeof(StitchingPage2));
        public Protocols myStitchingAPR
        {
            get
            {
                return (Protocols)GetValue(myStitchingAPRProperty);
            }
            set
            {
                SetValue(myStitchingAPRProperty, value);
                onPropertyChanged("myStitchingAPR", value);
            }
        }

        private App myApp = (App)Application.Current;
        /// <summary>
        /// Replaced by synchrone_BDDConnection. The constructor's call to it hands this first
        /// object to closeDatabaseConnection before asking for a new connection.
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();
        private Window1 myMainWindow;
        private Main myInterface;
        /// <summary>
        /// The page's top-level process. resetAll, the alignment sequence and the stitching run all
        /// queue their steps on it, and it is registered with myProcessManager, which every event
        /// handler reports answers to.
        /// </summary>
        private PlatinumProcess mainProcess = new PlatinumProcess(true);
        private PlatinumProcessManager myProcessManager = new PlatinumProcessManager();
        /// <summary>
        /// Copy of the latest cassette information received during stitching. After the first
        /// step's exposure, its cassetteXSize can become requiredCassetteXSize.
        /// </summary>
        private CassetteInformation lastCassetteInfo;
        /// <summary>
        /// When set, cassetteInformationReceived allows stitching exposures only while the inserted
        /// cassette reports this X size. Null imposes no size check.
        /// </summary>
        private ushort? requiredCassetteXSize = null;

        /// <summary>
        /// Values imposed by loadStitchingAPR. resetVisuals sets all three back to null.
        /// </summary>
        private ushort? OverloadedNbSteps = null;
        private bool? OverloadedTeteVersPieds = null;
        private double? OverloadedTOD = null;
        /// <summary>
        /// Column position saved when a run is launched. setStitchingVerticalAlignment sends the
        /// column back there, and cancelExam clears it so later alignments do not target a column.
        /// </summary>
        AxisPositions lastColumnPosition;

        /// <summary>
        /// Pedal states, tracked only while tableInStitching is true. lockPrepWidgets disables the
        /// step grid while either one is pressed.
        /// </summary>
        private bool scopyCurrentlyPressed = false;
        private bool prepCurrentlyPressed = false;
        private TableService myTableManager = TableService.Instance;
        private GeneratorService myGeneratorManager = GeneratorService.Instance;
        private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
        /// <summary>
        /// True while the mover reports the stitching status. Every hardware event handler below
        /// does nothing while it is false.
        /// </summary>
        private bool tableInStitching = false;
        /// <summary>
        /// Result of the last sendGivenPosition call. True means a generator protocol was restored,
        /// so the step must also wait for the generator's answer.
        /// </summary>
        private bool protocolLoading = false;
        /// <summary>
        /// Stack index of the step picked in myScroll. The manual-selection branch of the stitching
        /// process loads the step with this index.
        /// </summary>
        private uint manuallySelectedStep;
        /// <summary>
        /// Set when a run is built and cleared by the run's completion callback.
        /// </summary>
        public bool isStitchingRunning = false;
        private bool? previousFocalWarningState = null;
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// Page stage as a number. The values set in this page are: 0 when idle or reset; 10 when a
        /// run is built and whenever the next awaited answer is STITCHING_USER_VALIDATION; 4 and 7
        /// while a step is being positioned; 8 after a table or generator failure.
        /// </summary>
        private int _state;
        private int myState
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | myState=" + value);
                // Every assignment pushes permissions to the table at once: preparations only in 4
                // or 7, exposures only in 7, and move simulation on prep only in 4 or 10. Example:
                // going from 4 to 7 keeps preparations allowed and turns exposures on; going to 0
                // turns all three off.
                myTableManager.allowStitchingPreparations(value == 4 || value==7);
                myTableManager.allowExposures(value == 7);
                myTableManager.allowMoveSimulationWhenPrepPressed(value == 10 || value == 4);
                if (value == 10 || value == 4 || value == 7)
                {
                    setTextBlockContent(instructionsLabel, myApp.myLanguageSettings.traductions.tomoRADNeeded);
                }
                else
                {
                    setTextBlockContent(instructionsLabel, "");
                }
                // myState reads _state, which is already updated above. State 8 is therefore the
                // only state in which a step can be picked by hand.
                myScroll.IsEnabled = (myState == 8);
            }
        }
        private int myCurrentStep = 0;
        /// <summary>
        /// Overlap between consecutive steps, in the detector length unit. resetVisuals, which the
        /// constructor runs, replaces the 40 with settings.offset.
        /// </summary>
        private ushort myOffset = 40;
        /// <summary>
        /// Table positions captured when the run is computed. The first column position and the
        /// focal length are taken from it.
        /// </summary>
        private TablePositions myStartPosition = null;
        private Axis myAxis;
        private BitmapImage pieds;
        private BitmapImage tete;
        private double _actualColumnPosition;
        /// <summary>
        /// Set from tableAxisMoved while stitching. The setter recomputes the start-button colour
        /// and the displayed coverage each time.
        /// </summary>
        private double actualColumnPosition
        {
            get
            {
                return _actualColumnPosition;
            }
            set
            {
                _actualColumnPosition = value;
                // The button colour depends on this column value, so it is refreshed before the
                // coverage is computed.
                refreshIsExtracourse();
                SquareField detectorSize = myTableManager.getDetectorSize();
                double detectorX = detectorSize.longitudinalSize / detectorSize.unit.myMultiplyFactor;
                // Total length covered by all steps, minus one overlap for each joint. Example:
                // detector 430, NbSteps 3 and offset 40 give 1290 - 80 = 1210.
                double totalImageSize = Convert.ToDouble(detectorX * NbSteps - (NbSteps - 1) * myApp.settings.offset);
                AxisPositions actualFocalPosition = myTableManager.getCurrentTablePositions().focal;
                double focal = Convert.ToDouble(actualFocalPosition.axisPosition / actualFocalPosition.unit.myMultiplyFactor);
                if (TOD >= 0 && TOD < focal)
                {
                    // The coverage is scaled by (focal - TOD - distanceST) / focal, the TOD in
                    // centimetres taken × 10, and shown divided by 10. Example: focal 1800, TOD 20,
                    // distanceST 50 and length 1210 give half 521.0, coverage 1042 and a display of 104.
                    double halfCoverage = Convert.ToDouble((focal - ((TOD * 10) + myApp.settings.distanceST)) * (totalImageSize / 2) / focal);
                    uint coverage = Convert.ToUInt32(2 * halfCoverage);
                    // Dividing by 10d keeps the fraction. Math.Round then rounds to the nearest
                    // whole number, with halves going to the even value.
                    stepsValue.Content = Math.Round(Convert.ToDouble(coverage / 10d));
                }
            }
        }

        //Delegate
        private delegate void Refresh();
        public delegate void StartStitchingAPRExamHandler(object sender, ObjectEventArgs<Procedure> e);
        public delegate void StitchingFocalWarningHandler(object sender, BoolEventArgs e);
        public delegate void DisplayGridInformationHandler(object sender, BoolEventArgs e);

        //Events
        public event StartStitchingAPRExamHandler StartStitchingAPRExam;
        /// <summary>
        /// Raised with true when the focal position drops below 1790 and with false when stitching
        /// ends. During moves it is raised only when the state changes.
        /// </summary>
        public event StitchingFocalWarningHandler StitchingFocalWarning;
        /// <summary>
        /// Raised with the grid presence of each generator protocol that is loaded for a step.
        /// </summary>
        public event DisplayGridInformationHandler DisplayGridInformation;
        public event PropertyChangedEventHandler PropertyChanged;

        public StitchingPage2(Window1 mainWindow)
        {
            // The page cannot work without the main window, because it needs its interface for the
            // stitching restrictions.
            if (mainWindow == null)
            {
                throw new Exception("The stitching page can't find the main window");
            }
            myMainWindow = mainWindow;
            myInterface = myMainWindow.getInterface();
            myAxis = TableService.getAxis();

            // Registers mainProcess with the manager that every event handler below reports its
            // answers to.
            myProcessManager.Add(mainProcess);

            InitializeComponent();

            // The DataContext assignments must follow InitializeComponent, which creates these
            // elements.
            myScroll.DataContext = this;
            todField.DataContext = this;
            distancesField.DataContext = this;
            feetHeadButton.DataContext = this;

            proceduresList.ItemSelected += new PlatinumScroll.ItemSelectedHandler(procedureSelected);

            // Assigned after InitializeComponent because the NbSteps setter writes
            // distancesField.Current.
            NbSteps = 3;

            // Hardware handlers are attached before resetVisuals runs. Each one queues its work on
            // the dispatcher and acts only while tableInStitching is true.
            myTableManager.CassetteInformationReceived += new TableService.CassetteInformationReceivedHandler(cassetteInformationReceived);
            myTableManager.TableAxisMoved += new TableService.tableAxisMovedHandler(tableAxisMoved);
            myTableManager.TableAPRSucceeded += new TableService.TableAPRSucceededHandler(APRSucceeded);
            myTableManager.TableAPRCancelled += new TableService.TableAPRCancelledHandler(APRCancelled);
            myTableManager.TableAckReceived += new TableService.TableAckReceivedHandler(ackReceived);
            myTableManager.PrepPressed += new TableService.PrepPressedHandler(prepPressed);
            myTableManager.ScopyPressed += new TableService.ScopyPressedHandler(scopyPressed);
            myTableManager.BELVEVEXIsReadyForNextStitchingStep += new TableService.BELVEVEXIsReadyForNextStitchingStepHandler(BELVEVEXIsReadyForNextStitchingStep);
            myTableManager.ProcessInterruption += new TableService.ProcessInterruptionHandler(resetProcess);
            myTableManager.MoverStatusReceived += new TableService.MoverStatusReceivedHandler(tableStatusChanged);
            myGeneratorManager.XRaysEnded += new GeneratorService.XRaysEndedHandler(XRDone);

            myCorrespondanceTables.APRLoaded += new CorrespondanceTables.APRLoadedHandler(generatorAPRLoaded);

            myScroll.ItemSelected += new PlatinumScroll.ItemSelectedHandler(aprManuallySelected);

            // Loads TOD, direction and offset from settings, shows the idle layout and sets
            // myState to 0.
            resetVisuals();

            // Initial stitching flag, read from the current mover status. tableStatusChanged keeps
            // it up to date after this.
            tableInStitching = (myTableManager.currentMoverStatus == 6);

            // Both images must be loaded before synchrone_Settings, which assigns them to
            // leftImage and rightImage.
            pieds = (BitmapImage)FindResource("feetImage");
            tete = (BitmapImage)FindResource("headImage");

            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
            // Applies the current database and settings state once. The App event handlers above
            // repeat the same calls on later changes.
            synchrone_BDDConnection();
            synchrone_Settings();
        }

        /// <summary>
        /// When no handler is attached, both the event and its trace line are skipped.
        /// </summary>
        private void onPropertyChanged(string name, object value)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | " + name + "=" + value);
            }
        }

        #region GestionWidesPropertyCHanged
        /// <summary>
        /// Database events may be raised on another thread. The refresh is therefore queued on the
        /// page's dispatcher and runs asynchronously.
        /// </summary>
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            //On applique le traitement à l'ensemble des widgets dont l'affichage dépend du paramétrage de la connection BDD
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        synchrone_BDDConnection();
                    }));
        }
        /// <summary>
        /// Reopens the page's connection and updates the widgets that depend on it. The patient
        /// selector is filled again in both branches, from whichever connection myConn holds at
        /// that point.
        /// </summary>
        private void synchrone_BDDConnection()
        {
            //On applique le traitement à l'ensemble des widgets dont l'affichage dépend du paramétrage de la connection BDD
            if (myConn != null)
            {
                // The previous connection is given to closeDatabaseConnection before a new one is
                // requested.
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
            if (myApp.isDatabaseFound())
            {
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
                // Once connected, the procedures button follows the database content.
                synchrone_BDDContent();
            }
            else
            {
                aprDisplayButton.Visibility = Visibility.Collapsed;
            }
            patientSelector.connectToDB(PlatinumIDs.PatientTypes.getDBResources(myConn.getPatientTypes()));
        }
        private void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            //On applique le traitement à l'ensemble des widgets dont l'affichage dépend du paramétrage de la connection BDD
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        synchrone_BDDContent();
                    }));
        }
        /// <summary>
        /// Shows the procedures button only when at least one stitching procedure exists. An empty
        /// list collapses it.
        /// </summary>
        private void synchrone_BDDContent()
        {
            if (myConn.getStitchingProcedures(false).Count() > 0)
            {
                aprDisplayButton.Visibility = Visibility.Visible;
            }
            else
            {
                aprDisplayButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Settings changes are run through PlatinumTools.UIThreadExecution, so the widget updates
        /// happen on the UI thread.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            //On applique le traitement à l'ensemble des widgets dont l'affichage dépend du paramétrage des settings
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        synchrone_Settings();
                    }));
        }
        /// <summary>
        /// Applies the language, the head and feet orientation images and, on SURROUND machines, a
        /// cassette state request.
        /// </summary>
        private void synchrone_Settings()
        {
            //Mise à jour du langage
            updateUILang();

            //Flèches d'aide orientation
            configurationSalleTiltNegatif = Convert.ToBoolean(myApp.settings.InvertColumn);
            // With an inverted column the feet image is on the left and the head image on the
            // right. Otherwise they are the other way round.
            if (configurationSalleTiltNegatif)
            {
                leftImage.Source = pieds;
                rightImage.Source = tete;
            }
            else
            {
                leftImage.Source = tete;
                rightImage.Source = pieds;
            }

            //Refresh sur l'ensemble des signaux de sécurité si la machine Compact est sélectionnée
            if (Convert.ToUInt16(myApp.settings.MachineType) == (ushort)TableService_Sdk.MachineType.Type.SURROUND)
            {
                myTableManager.askForCassetteInformation();
            }
        }
        #endregion



        /// <summary>
        /// Only a stored procedure with more than one image, or a BELVEVEX mode with more than one step,
        /// overrides the page values. The stored flag is feet-to-head, so it is inverted into
        /// TeteVersPieds. The BELVEVEX TOD is converted to centimetres, the unit TOD is held in.
        /// </summary>
        public void loadStitchingAPR(IStitchingParameters ens)
        {
            // The concrete type of ens picks the branch. Any other type overrides nothing and only
            // brings the exam grid back.
            Procedure o = ens as Procedure;
            BELVEVEXStitching cmts = ens as BELVEVEXStitching;

            if (o != null)
            {
                //Le stitching doit être paramétré à partir d'un protocole BDD
                Protocols proto = o.myProtocols;
                int nbPix = proto.Count();
                if (nbPix > 1)
                {
                    OverloadedNbSteps = Convert.ToUInt16(nbPix);
                    NbSteps = Convert.ToUInt16(nbPix);
                    myStitchingAPR = proto;
                    OverloadedTeteVersPieds = !Convert.ToBoolean(o.stitchingFromFeetToHead);
                    TeteVersPieds = Convert.ToBoolean(OverloadedTeteVersPieds);
                }
            }
            else if (cmts != null)
            {
                //Le stitching doit être paramétré à partir d'un mode direct BELVEVEX
                myStitchingAPR = null;
                // A null numberSteps makes the lifted comparison with 1 false, so the branch is
                // skipped, as it is for zero or one step.
                if (cmts.numberSteps > 1 && cmts.numberSteps!=null)
                {
                    OverloadedNbSteps = Convert.ToUInt16(cmts.numberSteps);
                    NbSteps = Convert.ToUInt16(cmts.numberSteps);
                    OverloadedTeteVersPieds = !Convert.ToBoolean(cmts.fromFeetToHead);
                    TeteVersPieds = Convert.ToBoolean(OverloadedTeteVersPieds);
                    OverloadedTOD = PlatinumTools.ConvertToUnit(cmts.TOD, Units.Instance.cm);
                    TOD = Convert.ToDouble(OverloadedTOD);
                }
            }

            // Always returns from the procedures list to the exam grid, whether or not any value
            // was overridden.
            displayBodyParts_Click(this, new RoutedEventArgs());
        }

        private void patientChangeQuery(object sender, RoutedEventArgs e)
        {
            // The routed event is expected to carry a StringEventArgs holding the patient id to
            // select.
            StringEventArgs ev = e as StringEventArgs;
            string param = ev.myParam;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | patientChangeQuery(" + param + ")");
            patientSelector.selectById(param);
        }

        /// <summary>
        /// The tube counts as vertical when its angle, in its own unit, lies within ±0.1. Example:
        /// 0.05 passes and 0.2 fails.
        /// </summary>
        private bool isTubeVertical()
        {
            TablePositions tp = myTableManager.getCurrentTablePositions();
            return ((tp.tube.axisPosition / tp.tube.unit.myMultiplyFactor <= 0.1) && (tp.tube.axisPosition / tp.tube.unit.myMultiplyFactor >= -0.1));
        }

        /// <summary>
        /// Sets calculateProcedureButton's colour to show whether a run could start from the
        /// current column. It repeats calculateStitchingProcedure's first-position calculation and
        /// checks that the covered length fits the flat-panel calibration limits. The colour is the
        /// button's only state, and calculateStitchingProcedure reads it back. A missing distanceST
        /// or any exception turns the button gray.
        /// </summary>
        private void refreshIsExtracourse()
        {
            try
            {
                if (myApp.settings.distanceST != null)
                {
                    // A tilted tube turns the button into a request to put the tube at 0°, and the
                    // button stays selectable.
                    if (!isTubeVertical())
                    {
                        calculateProcedureButton.Content = myApp.myLanguageSettings.traductions.tubeZeroDegrees.ToUpper();
                        calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "textButtonSelectionDynamic");
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | calculateProcedureButton enabled (tube != 0°)");
                    }
                    else
                    {
                        calculateProcedureButton.Content = myApp.myLanguageSettings.traductions.stitchingStartPositionButton.ToUpper();

                        ushort distanceST = Convert.ToUInt16(myApp.settings.distanceST);

                        double actualPosition = Convert.ToDouble(actualColumnPosition);
                        SquareField detectorSize = myTableManager.getDetectorSize();
                        double detectorX = detectorSize.longitudinalSize / detectorSize.unit.myMultiplyFactor;
                        ushort effectiveStepsSize = Convert.ToUInt16(detectorX);
                        // toCompare is half the distance between the centres of the first and last
                        // steps. Example: detector 430, NbSteps 3 and offset 40 give 1290, then
                        // 1210, a numerator of 780 and toCompare 390, which equals 2 × (430 - 40)
                        // / 2.
                        int totalImageSize = NbSteps * effectiveStepsSize;
                        int effectiveTotalImageSize = totalImageSize - myOffset * (NbSteps - 1);
                        int numerator = effectiveTotalImageSize - effectiveStepsSize;
                        double toCompare = Convert.ToDouble(numerator) / 2;
                        AxisPositions actualFocalPosition = myTableManager.getCurrentTablePositions().focal;
                        double focal = Convert.ToDouble(actualFocalPosition.axisPosition / actualFocalPosition.unit.myMultiplyFactor);

                        double distanceST_plus_tod = ((TOD * 10) + distanceST);
                        // The half distance is scaled by (focal - TOD*10 - distanceST) / focal.
                        // Example: focal 1800, TOD 20 and distanceST 50 give 390 × 1550 / 1800 ≈
                        // 335.8.
                        double parenthesis = toCompare * ((focal - distanceST_plus_tod) / focal);
                        double newColumnPos = 0;
                        bool tiltNegatif = Convert.ToBoolean(myApp.settings.InvertColumn);
                        // With InvertColumn false, TeteVersPieds false subtracts the scaled
                        // distance and true adds it. InvertColumn true swaps the two cases.
                        if (!tiltNegatif)
                        {
                            if (!TeteVersPieds)
                            {
                                newColumnPos = actualPosition - parenthesis;
                            }
                            else
                            {
                                newColumnPos = actualPosition + parenthesis;
                            }
                        }
                        else
                        {
                            if (TeteVersPieds)
                            {
                                newColumnPos = actualPosition - parenthesis;
                            }
                            else
                            {
                                newColumnPos = actualPosition + parenthesis;
                            }
                        }

                        //Vérification que le positionnement "θ+offset" est possible avec les limites de la colonne.
                        UnitValue generalMinPos = new UnitValue(myTableManager.getTableCalibration().flatPanelCalibration.minPosition);
                        double minUnitPosition = generalMinPos.axisPosition / generalMinPos.unit.myMultiplyFactor;
                        UnitValue generalMaxPos = new UnitValue(myTableManager.getTableCalibration().flatPanelCalibration.maxPosition);
                        double maxUnitPosition = generalMaxPos.axisPosition / generalMaxPos.unit.myMultiplyFactor;
                        double newColPosMinusHalfImage = newColumnPos - toCompare;
                        double newColPosPlusHalfImage = newColumnPos + toCompare;
                        // The half distance must fit on both sides of the new position. Example: a
                        // new position of 500 with toCompare 390 needs a minimum of at most 110
                        // and a maximum of at least 890.
                        if (newColPosMinusHalfImage < minUnitPosition || newColPosPlusHalfImage > maxUnitPosition)
                        {
                            calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | calculateProcedureButton disabled");
                        }
                        else
                        {
                            calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "textButtonSelectionDynamic");
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | calculateProcedureButton enabled");
                        }
                    }
                }
                else
                {
                    myLogs.addLogEntry("Unable to retrieve distanceST setting! Unable to start stitching...", EventTypes.error);
                    calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading positions, the detector size or the calibration leaves
                // the button gray, which blocks the next click.
                myLogs.addLogEntry("Unable to refresh extracourse stitching test - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");
            }
        }

        /// <summary>
        /// Only refreshes the texts. The start-position button text is set by refreshIsExtracourse.
        /// </summary>
        private void updateUILang()
        {
            //Maj des textes
            startNewButton.Content = myApp.myLanguageSettings.traductions.stitchingStartNewButton;
            stepsTitle.Content = myApp.myLanguageSettings.traductions.stitchingNumberSteps;
            patientSelector.myCaption.Text = myApp.myLanguageSettings.traductions.patientSelector;
            //View procedures
            stitchProcLabel.Content = myApp.myLanguageSettings.traductions.stitchingProcedures.ToUpper();
            backToBodyPartsLabel.Text = myApp.myLanguageSettings.traductions.backButton;
        }

        /// <summary>
        /// The step grid is usable only while neither the scopy nor the prep pedal is pressed.
        /// </summary>
        private void lockPrepWidgets()
        {
            bool activationState = ((!scopyCurrentlyPressed) && (!prepCurrentlyPressed));
            myScrollGrid.IsEnabled = activationState;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | myScrollGrid.IsEnabled=" + activationState);
        }

        private void prepPressed(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        // Only a change of the prep state during stitching counts. Releasing it
                        // (false) reports STITCHING_USER_VALIDATION to the process before the flag
                        // is stored; a repeated event with the same value does nothing.
                        if (tableInStitching && prepCurrentlyPressed != e.myParam)
                        {
                            if (!e.myParam) myProcessManager.newAnswerReceived((int)TableAnswers.STITCHING_USER_VALIDATION, true);
                            prepCurrentlyPressed = e.myParam;
                            lockPrepWidgets();
                        }
                    }));
        }

        private void scopyPressed(object sender, BoolEventArgs e)
        {
            // Unlike prep, scopy only updates the widget lock and sends no answer to the process.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            scopyCurrentlyPressed = e.myParam;
                            lockPrepWidgets();
                        }
                    }));
        }

        /// <summary>
        /// Every status and instruction text goes through here so that the change is also traced.
        /// </summary>
        private static void setTextBlockContent(TextBlock display, string message)
        {
            display.Text = message;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | " + display.Name + ".Text = " + display.Text);
        }

        /// <summary>
        /// Returns the page to its idle layout and reloads the exam defaults from settings,
        /// discarding any loaded procedure or BELVEVEX override.
        /// </summary>
        private void resetVisuals()
        {
            OverloadedNbSteps = null;
            OverloadedTeteVersPieds = null;
            OverloadedTOD = null;
            myStitchingAPR = null;
            
            TeteVersPieds = !Convert.ToBoolean(myApp.settings.FromFeetToHead);
            // defaultTOD is divided by 10 and rounded to a whole number by Convert.ToUInt16, to
            // the nearest value with halves going to even. Example: 205 gives 20.5, stored as 20.
            TOD = Convert.ToUInt16(myApp.settings.defaultTOD / 10d);
            // UpdateTarget makes todField show the new TOD, read from the source.
            BindingExpression be = todField.GetBindingExpression(TextBox.TextProperty);
            be.UpdateTarget();
            myOffset = Convert.ToUInt16(myApp.settings.offset);

            myCurrentStep = 0;
            myStartPosition = null;
            proceduresGrid.Visibility = Visibility.Hidden;
            examGrid.Visibility = Visibility.Visible;
            cancelButton.Visibility = Visibility.Collapsed;
            cancelProcedureButton.Visibility = Visibility.Visible;
            setTextBlockContent(statusLabel, "");
            calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");
            myScrollGrid.Visibility = Visibility.Collapsed;
            mainGrid.Visibility = Visibility.Visible;
            // Set last, so the setter's table permissions and empty instruction text match the
            // reset layout.
            myState = 0;
        }

        /// <summary>
        /// Public entry point for starting over. It runs the same sequence as the new-exam button.
        /// </summary>
        public void newExam()
        {
            resetAll();
        }

        /// <summary>
        /// Ends any running process and restores the idle layout. Setting myState to 0 turns
        /// preparations and exposures off, so the next lines allow them again and lift the
        /// interface restrictions. Clearing lastColumnPosition makes the next alignment call
        /// setVerticalAlignment without a column target.
        /// </summary>
        public void cancelExam()
        {
            myProcessManager.endOfProcess(true);

            resetVisuals();
            myTableManager.allowStitchingPreparations(true);
            myTableManager.allowExposures(true);
            myTableManager.allowMoveSimulationWhenPrepPressed(false);
            myInterface.setStitchingRestrictions(false);
            lastColumnPosition = null;
        }

        /// <summary>
        /// Ends any running process, restores the idle layout and queues the table setup: an
        /// optional tube alignment, the collimator's long position, the movement restrictions and,
        /// on SURROUND cassette machines, sending the cassette out. Unlike cancelExam it keeps
        /// lastColumnPosition, so the alignment returns the column to where the last run started.
        /// </summary>
        private void resetAll()
        {
            myProcessManager.endOfProcess(true);

            resetVisuals();
            calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");

            //Filling main process
            Queue<PlatinumProcess.Execute> mainQueue = new Queue<PlatinumProcess.Execute>();

            // The alignment step is queued only when it is needed. When it is skipped, the next
            // step finds no STITCHING_APR_FAILED answer and shows no error.
            if (!isTubeVertical() || !myTableManager.areAxisAligned())
            {
                mainQueue.Enqueue(() => 
                {
                    mainProcess.resetPossibleAnswers();
                    mainProcess.addPossibleAnswer((int)TableAnswers.STITCHING_APR_FAILED);
                    mainProcess.addPossibleAnswer((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                    setStitchingVerticalAlignment();
                });
            }

            mainQueue.Enqueue(() =>
            {
                if (mainProcess.getAnswer((int)TableAnswers.STITCHING_APR_FAILED))
                {
                    setTextBlockContent(statusLabel, myApp.myLanguageSettings.traductions.stitchingIncorrectTubePosition);
                }
                mainProcess.resetPossibleAnswers();
                mainProcess.addPossibleAnswer((int)TableAnswers.ACKNOWLEDGE);
                mainProcess.addPossibleAnswer((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR);
                // Waits for ACKNOWLEDGE or STITCHING_INCORRECT_COLLIMATOR, with a 1000 timeout
                // started before the command is sent.
                mainProcess.startProcessTimeout(1000);
                myTableManager.setCollimatorMaxLongPosition();
            });

            mainQueue.Enqueue(() =>
            {
                // Each following step first stops the timeout started by the previous one, then
                // reads that step's answer.
                mainProcess.resetProcessTimer();
                if (mainProcess.getAnswer((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR))
                {
                    myLogs.addLogEntry("Unable to set in automatic collimator mode (stitching init process)", EventTypes.error);
                }
                mainProcess.resetPossibleAnswers();
                mainProcess.addPossibleAnswer((int)TableAnswers.ACKNOWLEDGE);
                mainProcess.addPossibleAnswer((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR);
                myInterface.setStitchingRestrictions(true);
                mainProcess.startProcessTimeout(1000);
                // Only tube, column-longitudinal and compression movements are blocked here. A
                // launched run blocks every axis.
                MovementsForbidden mf = new MovementsForbidden();
                mf.tubeForbidden = true;
                mf.colLongForbidden = true;
                mf.compressionForbidden = true;
                myTableManager.forbidTableMovements(mf);
            });

            mainQueue.Enqueue(() =>
            {
                mainProcess.resetProcessTimer();
                if (mainProcess.getAnswer((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR))
                {
                    myLogs.addLogEntry("Unable to set in automatic collimator mode (stitching init process)", EventTypes.error);
                }
                if (Convert.ToUInt16(myApp.settings.MachineType) == (ushort)TableService_Sdk.MachineType.Type.SURROUND && myTableManager.currentImagerType ==(ushort)TableService.detectorTypeEnum.WITH_CASSETTE)
                {
                    myTableManager.sendSFDInformation(null, (ushort)BELVEVEXProtocol.CassettePositionValues.Out, null);
                }
                mainProcess.endOfProcess();
            });

            // The completion callback is empty, so nothing extra happens when this sequence ends
            // or is cancelled.
            mainProcess.executeCompositeCommands(mainQueue, "resetAll (StitchingPage)", (bool cancelled) => { });
        }

        /// <summary>
        /// Nothing is sent when the tube is vertical, the axes are aligned and the column has not
        /// moved. Otherwise the tube is realigned, returning to the last stitching column when one
        /// is known.
        /// </summary>
        private void setStitchingVerticalAlignment()
        {
            // Setting state 0 first withdraws the table permissions while the tube moves.
            myState = 0;
            // Both callers queue this only when the tube is tilted or the axes are misaligned. One
            // branch is then always taken: the first when lastColumnPosition is null, the second
            // otherwise, through its tube and axes clause.
            TablePositions tp = myTableManager.getCurrentTablePositions();
            //Cas particulier du mode Collimator automatique, où l'axe de la colonne peut ne pas bouger (colonne = 0 alors que le tube est à 90°).
            //Il faut donc que l'appel retour ne prenne dans ce cas pas le critère colonne (comme après manipulation dans la page)
            if ((isTubeVertical() == false || !myTableManager.areAxisAligned()) && lastColumnPosition == null)
            {//Tube pas vertical ou axes pas alignés, dernière position colonne inconnue --> aligne axes + retour position colonne (null)
                 myTableManager.setVerticalAlignment();
            }
            else if ((lastColumnPosition != null && tp.Column.axisPosition != lastColumnPosition.axisPosition) ||
                (lastColumnPosition != null && (isTubeVertical() == false || !myTableManager.areAxisAligned()))) //Rétablit la dernière position colonne, si critère position colonne utilisé
            {//Dernière position colonne connue, ce critère est utilsé uniquement pour le retour à la dernière position (colonne déplacée, tube pas vertical ou axes pas alignés)
                myTableManager.setVerticalAlignment(lastColumnPosition);
            }
        }

        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            // Positions are requested while the page is loaded and stopped on unload, which also
            // ends any running process.
            myTableManager.forceSendingPositions(true);
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            myTableManager.forceSendingPositions(false);
            myProcessManager.endOfProcess(true);
        }

        private void tableStatusChanged(object sender, IntEventArgs e)
        {
            // Runs synchronously on the dispatcher. The test uses the previous tableInStitching
            // value, so cancelExam runs only when the status leaves stitching; the flag is updated
            // afterwards.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching && e.myParam != BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus)
                        {
                            // Storing false means that a later focal check raises the warning
                            // again only when it turns true.
                            previousFocalWarningState = false;
                            //Bouchon pour affichage de l'icone sur le bus
                            if (StitchingFocalWarning != null)
                            {
                                StitchingFocalWarning(this, new BoolEventArgs(false));
                            }
                            cancelExam();
                        }
                        tableInStitching = (e.myParam == BELVEVEXProtocol.SetMoVerStatus.MoVerStitchingStatus);
                    }));
        }

        /// <summary>
        /// A table interruption ends the running process, but only while stitching.
        /// </summary>
        private void resetProcess(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            myProcessManager.endOfProcess(true);
                        }
                    }));
        }

        private void BELVEVEXIsReadyForNextStitchingStep(object sender, EventArgs e)
        {
            // STITCHING_RTC_BEGINS is one of the answers the stitching process waits for after
            // loading a table-only step beyond the first.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            myProcessManager.newAnswerReceived((int)TableAnswers.STITCHING_RTC_BEGINS, true);
                        }
                    }));
        }

        private void cassetteInformationReceived(object sender, ObjectEventArgs<CassetteInformation> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        // The handler reads the table's current cassette information, not the
                        // event argument. With requiredCassetteXSize null the exposure permission
                        // is left as it is; otherwise it follows the size match. Example: required
                        // 35 with 43 inserted blocks exposures, and 35 inserted allows them.
                        if (tableInStitching)
                        {
                            if (cassetteInserted())
                            {
                                if (requiredCassetteXSize != null &&
                                    requiredCassetteXSize != myTableManager.myCassetteInformation.cassetteXSize)
                                {
                                    myTableManager.stitchingCassetteExposuresAllowed(false);
                                }
                                else if (requiredCassetteXSize != null &&
                                    requiredCassetteXSize == myTableManager.myCassetteInformation.cassetteXSize)
                                {
                                    myTableManager.stitchingCassetteExposuresAllowed(true);
                                }
                                // This copy feeds the first-step size capture in the stitching
                                // process.
                                lastCassetteInfo = new CassetteInformation(myTableManager.myCassetteInformation);
                            }
                        }
                    }));
        }

        private void ackReceived(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            myProcessManager.newAnswerReceived((int)TableAnswers.ACKNOWLEDGE, true);
                        }
                    }));
        }

        private void APRCancelled(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            // A cancelled table APR is reported in the same way as a failed one.
                            myProcessManager.newAnswerReceived((int)TableAnswers.STITCHING_APR_FAILED, true);
                        }
                    }));
        }

        private void APRSucceeded(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {                           
                            if (e.myParam)
                            {
                                myProcessManager.newAnswerReceived((int)TableAnswers.STITCHING_APR_SUCCEEDED, true);
                            }
                            else
                            {
                                myProcessManager.newAnswerReceived((int)TableAnswers.STITCHING_APR_FAILED, true);
                            }
                        }
                    }));
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | cancelButton_Click");
            // Only Yes resets the page. No leaves the run going.
            ErrorWindow confirm = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, myApp.myLanguageSettings.traductions.stitchingCancelValidation, myApp.myLanguageSettings.traductions.stitchingCancelValidationTitle, ErrorWindow.PopupKinds.Modal);
            confirm.ResultAvailable += new ErrorWindow.ResultAvailableHandler(
                (object win, IntEventArgs result) =>
                {
                    if (result.myParam == ErrorWindow.Results.Yes)
                    {
                        resetAll();
                    }
                });
            PopupWindowsManager.Instance.displayWindow(confirm);
        }

        private void newExamButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | newExamButton_Click");
            resetAll();
        }

        public void XRDone(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            // End of X-rays for a step. The stitching process then records the
                            // cassette size if needed and waits for user validation.
                            myProcessManager.newAnswerReceived((int)GeneratorAnswers.STITCHING_XB_ENDED, true);
                        }
                    }));
        }

        private void generatorAPRLoaded(object sender, BoolEventArgs e)
        {
            // The generator's protocol load result becomes the success or failure answer awaited
            // after a protocol step is loaded.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            if (e.myParam)
                            {
                                myProcessManager.newAnswerReceived((int)GeneratorAnswers.STITCHING_APR_SUCCESS, true);
                            }
                            else
                            {
                                myProcessManager.newAnswerReceived((int)GeneratorAnswers.STITCHING_APR_FAILED, true);
                            }
                        }
                    }));
        }

        /// <summary>
        /// Loads the step held in o and selects it in myScroll. myCurrentStep takes the step's
        /// stack index. Returns true only for a TotalAPR step whose generator protocol has a
        /// setting for the selected patient type, and only while the generator is connected.
        /// APRPresentation steps and unmatched TotalAPR steps return false.
        /// </summary>
        private bool sendGivenPosition(ScrollObject o)
        {
            bool genesLoaded = false;
            myCurrentStep = Convert.ToInt32(o.myStackIndex);
            if (o.myObject is APRPresentation)
            {
                //After the scroll loading, an object is selected --> APR Pallier Management

                APRPresentation pres = o.myObject as APRPresentation;
                // A table-only step. The nulls leave the image flips, filter and grid unset.
                AxisPositions[] apr = pres.myAPR.ToArray();
                //Display loaded step
                myTableManager.setTableAPR(apr, null, null, null, null, false);
                myScroll.selectItem(o);
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | myScroll.selectItem(myCurrentStep=" + myCurrentStep + ", displayName=" + pres.displayName + ")");
            }
            else if (o.myObject is TotalAPR)
            {
                //After the scroll loading, an object is selected --> APR Total Management

                TotalAPR i = o.myObject as TotalAPR;
                AxisPositions[] table = i.table.ToArray();
                HashSet<APRProtocol> generators = myConn.getProtocolSettings(i.gene);
                //Maybe null
                GeneratorAPR aprKv = null;
                // When several settings match the selected patient type, the last one found is
                // kept.
                foreach (APRProtocol aprP in generators)
                {
                    foreach (APR genApr in aprP.settings)
                    {
                        if (patientSelector.Selection.myId.Equals(genApr.patientType))
                        {
                            aprKv = new GeneratorAPR(genApr, i.gene.myContext);
                        }
                    }
                }
                // No setting for the selected patient type: the step only moves the table, as an
                // APR step does, and no generator protocol is loaded.
                if (aprKv == null)
                {
                    myTableManager.setTableAPR(table, null, null, null, null, false);
                    myScroll.selectItem(o);
                    return genesLoaded;
                }
                aprKv.mag = myConn.nominalMagID;
                aprKv.tableAPRid = null;
                //Display loaded step
                myScroll.selectItem(o);
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | View | myScroll.selectItem(myCurrentStep=" + myCurrentStep + ", protocolID=" + i.gene.myId + ")");
                //Affichage/Masquage de la grille anti-diffusion
                if (DisplayGridInformation != null)
                {
                    DisplayGridInformation(this, new BoolEventArgs(aprKv.gridPresence));
                }
                // The protocol is restored only when the generator is connected. Otherwise
                // genesLoaded stays false, and the process then waits only for table answers.
                if (myGeneratorManager.isConnected())
                {
                    myCorrespondanceTables.restoreAPR(aprKv, aprKv.myContext);
                    genesLoaded = true;
                }
                // For a TotalAPR step, the table move is sent only when the table process
                // connection is initiated. It then carries the matched setting's flips, filter and
                // grid.
                if (myTableManager.isProcessConnectionInitiated())
                {
                    //Gestion miroir
                    ImageFlips imageFlip = PlatinumDataConnection.getImageFlips(aprKv.patientPosition);
                    myTableManager.setTableAPR(table, imageFlip.horizontalInversion, imageFlip.verticalInversion,Convert.ToInt32(aprKv.collimatorFilter), aprKv.gridPresence, false);
                }
            }
            return genesLoaded;
        }

        /// <summary>
        /// Machines other than SURROUND always report a cassette. On SURROUND the cassette must be
        /// present, in a position other than None or Out, and have a known X size. Any null field
        /// gives false.
        /// </summary>
        private bool cassetteInserted()
        {
            bool cassettePresent = true;
            if (Convert.ToUInt16(myApp.settings.MachineType) == (ushort)TableService_Sdk.MachineType.Type.SURROUND)
            {
                cassettePresent = false;
                if (myTableManager.myCassetteInformation != null && myTableManager.myCassetteInformation.cassettePresent != null)
                {
                    if ((((bool)myTableManager.myCassetteInformation.cassettePresent) == true) &&
                        myTableManager.myCassetteInformation.cassettePosition != null &&
                        myTableManager.myCassetteInformation.cassettePosition != (int)BELVEVEXProtocol.CassettePositionValues.None &&
                        myTableManager.myCassetteInformation.cassettePosition != (int)BELVEVEXProtocol.CassettePositionValues.Out &&
                        myTableManager.myCassetteInformation.cassetteXSize != null)
                    {
                        cassettePresent = true;
                    }
                }
            }
            return cassettePresent;
        }

        /// <summary>
        /// Machines other than Platinum always report a detector. A Platinum needs a present
        /// detector that is neither at None nor Ejected.
        /// </summary>
        private bool detectorInserted()
        {
            bool detectorPresent = true;
            if (Convert.ToUInt16(myApp.settings.MachineType) == (ushort)TableService_Sdk.MachineType.Type.LITE)
            {
                detectorPresent = false;
                if (myTableManager.getDetectorInformation() != null && myTableManager.getDetectorInformation().presence != null)
                {
                    if (((bool)myTableManager.getDetectorInformation().presence) == true &&
                        myTableManager.getDetectorInformation().position != null &&
                        myTableManager.getDetectorInformation().position != (int)BELVEVEXProtocol.DetectorPositionData.None &&
                        myTableManager.getDetectorInformation().position != (int)BELVEVEXProtocol.DetectorPositionData.Ejected)
                    {
                        detectorPresent = true;
                    }
                }
            }
            return detectorPresent;
        }

        private void tableAxisMoved(object sender, HashSetArgs<AxisPositions> pos)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Refresh(
                    () =>
                    {
                        if (tableInStitching)
                        {
                            TablePositions tp = myTableManager.getCurrentTablePositions();
                            double actualFocalPosition = tp.focal.axisPosition / tp.focal.unit.myMultiplyFactor;
                            // Setting this property runs refreshIsExtracourse and updates the
                            // coverage display.
                            actualColumnPosition = tp.Column.axisPosition / tp.Column.unit.myMultiplyFactor;
                            // The warning event fires only when this result changes, and always on
                            // the first move after previousFocalWarningState has been reset to
                            // null.
                            bool displayWarningSignal = (actualFocalPosition < 1790);
                            if (previousFocalWarningState == null || previousFocalWarningState != displayWarningSignal)
                            {
                                previousFocalWarningState = displayWarningSignal;
                                //Bouchon pour affichage de l'icone sur le bus
                                if (StitchingFocalWarning != null)
                                {
                                    StitchingFocalWarning(this, new BoolEventArgs(displayWarningSignal));
                                }
                            }
                        }
                    }));
        }

        /// <summary>
        /// Runs from myScroll, which is enabled only in state 8. The stored index is read by the
        /// manual-selection branch of the stitching process.
        /// </summary>
        private void aprManuallySelected(object sender, ObjectEventArgs<ScrollObject> e)
        {
            manuallySelectedStep = e.myParam.myStackIndex;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | aprManuallySelected(" + manuallySelectedStep + ")");
            setTextBlockContent(instructionsLabel, myApp.myLanguageSettings.traductions.tomoRADNeeded);
            myProcessManager.newAnswerReceived((int)TableAnswers.STITCHING_PALLIER_MANUALLY_SELECTED, true);
        }

        /// <summary>
        /// Opens the fill window modally on the clicked field. The sender must be a TextBox.
        /// </summary>
        private void fieldClicked(object sender, MouseButtonEventArgs e)
        {
            TextBox t = (TextBox)sender;
            TextBoxFillWindow tbfw = new TextBoxFillWindow(t, true, false);
            tbfw.ShowDialog();
        }

        private void flowDirectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handler for calculateProcedureButton. A gray button refuses with a message. Otherwise
        /// the cassette and detector are checked. A tilted tube or misaligned axes first run an
        /// alignment sequence and leave the button selectable for a second click. With the tube
        /// ready, the handler computes the first column position and the tube angles, fills
        /// myScroll and launches mainProcess, whose inner process runs the steps.
        /// </summary>
        private void calculateStitchingProcedure(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | calculateStitchingProcedure");
            SolidColorBrush initialBrush = (SolidColorBrush)calculateProcedureButton.Background;
            SolidColorBrush finalBrush = (SolidColorBrush)Application.Current.FindResource("grayColorDynamic");
            // Equals on a brush compares references. This matches when the background was set from
            // the same grayColorDynamic resource by SetResourceReference.
            if (initialBrush.Equals(finalBrush))
            {
                setTextBlockContent(statusLabel, myApp.myLanguageSettings.traductions.stitchingEndPositionButton);
            }
            else
            {
                TablePositions tp = myTableManager.getCurrentTablePositions();

                if (cassetteInserted())
                {
                    if (detectorInserted())
                    {
                        if (!isTubeVertical() || !myTableManager.areAxisAligned())
                        {
                            //Filling main process
                            Queue<PlatinumProcess.Execute> mainQueue = new Queue<PlatinumProcess.Execute>();

                            mainQueue.Enqueue(() =>
                            {
                                mainProcess.resetPossibleAnswers();
                                mainProcess.addPossibleAnswer((int)TableAnswers.STITCHING_APR_FAILED);
                                mainProcess.addPossibleAnswer((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                                setStitchingVerticalAlignment();
                            });
                            mainQueue.Enqueue(() =>
                            {
                                if (mainProcess.getAnswer((int)TableAnswers.STITCHING_APR_FAILED))
                                {
                                    setTextBlockContent(statusLabel, myApp.myLanguageSettings.traductions.stitchingIncorrectTubePosition);
                                }
                                else
                                {
                                    setTextBlockContent(statusLabel, "");
                                }
                                myState = 0;
                                calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "textButtonSelectionDynamic");
                                mainProcess.endOfProcess();
                            });

                            mainProcess.executeCompositeCommands(mainQueue, "calculateStitchingProcedure (StitchingPage - alignement 0)", (bool cancelled) => { });
                        }
                        else
                        {
                            myState = 10;
                            setTextBlockContent(statusLabel, "");
                            myStartPosition = tp;
                            cancelButton.Visibility = Visibility.Visible;
                            myInterface.setStitchingRestrictions(true);
                            // State 10, the interface restrictions, the cancel button and
                            // isStitchingRunning are set before the parameter checks below. The
                            // catch block only writes the message to the two labels.
                            isStitchingRunning = true;
                            try
                            {
                                BindingExpression be = todField.GetBindingExpression(TextBox.TextProperty);
                                // A validation error on the TOD binding skips the whole
                                // calculation without any message.
                                if (!be.HasError)
                                {
                                    //Calcul pour la première position du stitching
                                    double currentPosition = myStartPosition.Column.axisPosition / myStartPosition.Column.unit.myMultiplyFactor;
                                    double actualFocalPosition = myStartPosition.focal.axisPosition / myStartPosition.focal.unit.myMultiplyFactor;
                                    // Checks in order: zero steps, one step, TOD*10 reaching the
                                    // focal position, then a missing distanceST, each throwing a
                                    // translated message. Example: with focal 1800, a TOD of 180
                                    // or more is refused, because 180 × 10 reaches 1800.
                                    if (NbSteps == 0)
                                    {
                                        throw new Exception(myApp.myLanguageSettings.traductions.stitchingStepsMissingError);
                                    }
                                    else if (NbSteps == 1)
                                    {
                                        throw new Exception(myApp.myLanguageSettings.traductions.stitchingOneStepException);
                                    }
                                    else if (((TOD * 10)) >= actualFocalPosition)
                                    {
                                        throw new Exception(myApp.myLanguageSettings.traductions.TODError1);
                                    }
                                    else if (myApp.settings.distanceST != null)
                                    {
                                        ushort distanceST = Convert.ToUInt16(myApp.settings.distanceST);
                                        SquareField detectorSize = myTableManager.getDetectorSize();
                                        double detectorX = detectorSize.longitudinalSize / detectorSize.unit.myMultiplyFactor;
                                        ushort effectiveStepsSize = Convert.ToUInt16(detectorX);
                                        int totalImageSize = NbSteps * effectiveStepsSize;
                                        int effectiveTotalImageSize = totalImageSize - myOffset * (NbSteps - 1);
                                        int numerator = effectiveTotalImageSize - effectiveStepsSize;
                                        double toCompare = Convert.ToDouble(numerator) / 2;
                                        double focal = Convert.ToDouble(actualFocalPosition);
                                        // Convert.ToInt32 rounds the sum to a whole number before
                                        // the scaling.
                                        int distanceST_plus_tod = Convert.ToInt32((TOD * 10) + distanceST);
                                        double parenthesis = toCompare * (((focal - distanceST_plus_tod) / focal));
                                        double firstColumnPos = 0;
                                        // signMinus records that the column moved to the positive
                                        // side. The tube angles then start negative and count
                                        // upward.
                                        bool signMinus = false;
                                        bool tiltNegatif = Convert.ToBoolean(myApp.settings.InvertColumn);
                                        if (!tiltNegatif)
                                        {
                                            if (!TeteVersPieds)
                                            {
                                                firstColumnPos = currentPosition - parenthesis;
                                            }
                                            else
                                            {
                                                firstColumnPos = currentPosition + parenthesis;
                                                signMinus = true;
                                            }
                                        }
                                        else
                                        {
                                            if (TeteVersPieds)
                                            {
                                                firstColumnPos = currentPosition - parenthesis;
                                            }
                                            else
                                            {
                                                firstColumnPos = currentPosition + parenthesis;
                                                signMinus = true;
                                            }
                                        }

                                        //Calcul de la position théorique de la dernière position angulaire pour comparer le reliquat
                                        double cotan = toCompare / focal;
                                        // Half the angle the tube sweeps is atan(toCompare /
                                        // focal), in degrees. Example: toCompare 390 and focal
                                        // 1800 give about 12.2°, so aprMaxPosition is about 24.5°,
                                        // and with 3 steps finalStep is about 12.2°.
                                        double atan = PlatinumTools.radiansToDegrees(Math.Atan(cotan));
                                        double aprMaxPosition = atan * 2;
                                        // NbSteps is at least 2 here, so the divisor is never
                                        // zero.
                                        double finalStep = aprMaxPosition / Convert.ToDouble(NbSteps-1);

                                        //Vérification que le positionnement "θ+offset" est possible avec les limites de la colonne.
                                        UnitValue generalMinPos = new UnitValue(myTableManager.getTableCalibration().flatPanelCalibration.minPosition);
                                        double minUnitPosition = generalMinPos.axisPosition / generalMinPos.unit.myMultiplyFactor;
                                        UnitValue generalMaxPos = new UnitValue(myTableManager.getTableCalibration().flatPanelCalibration.maxPosition);
                                        double maxUnitPosition = generalMaxPos.axisPosition / generalMaxPos.unit.myMultiplyFactor;
                                        double firstColPosMinusHalfImage = firstColumnPos - toCompare;
                                        double firstColPosPlusHalfImage = firstColumnPos + toCompare;
                                        // The same limit test as refreshIsExtracourse, applied to
                                        // the first position. It throws TODError2 instead of only
                                        // colouring the button.
                                        if (firstColPosMinusHalfImage < minUnitPosition || firstColPosPlusHalfImage > maxUnitPosition)
                                        {
                                            throw new Exception(myApp.myLanguageSettings.traductions.TODError2);
                                        }

                                        //Génération du protocole APR
                                        AxisPositions columnPosition = new AxisPositions(firstColumnPos, Units.Instance.mm, myAxis.column);
                                        // The first tube angle is half the sweep, with its sign
                                        // set by signMinus. Example: 3 steps starting at about
                                        // +12.2° give +12.2°, 0° and -12.2°.
                                        double numberOfPositions = aprMaxPosition / 2;
                                        if (signMinus)
                                        {
                                            numberOfPositions = -numberOfPositions;
                                        }
                                        int iterator = 1;
                                        ObservableCollection<ScrollObject> input = new ObservableCollection<ScrollObject>();
                                        // Runs NbSteps times. Only the first iteration adds the
                                        // column position, so later steps move only the tube.
                                        // iterator numbers the steps from 1 and becomes each
                                        // ScrollObject's stack index, which sendGivenPosition
                                        // turns into myCurrentStep.
                                        for (int i = NbSteps; i > 0; i--)
                                        {
                                            HashSet<AxisPositions> ens = new HashSet<AxisPositions>();
                                            if (NbSteps == i)
                                            {
                                                ens.Add(columnPosition);
                                            }
                                            AxisPositions tubePosition = new AxisPositions(numberOfPositions, Units.Instance.degrees, myAxis.tube);
                                            ens.Add(tubePosition);
                                            if (myStitchingAPR != null)
                                            {
                                                TotalAPR aux = new TotalAPR();
                                                aux.table = ens;
                                                // Step n takes the n-th entry of myStitchingAPR.
                                                // feetHeadButton_Click reverses that order when the
                                                // direction changes.
                                                aux.gene = myStitchingAPR.ElementAt(iterator - 1);
                                                ScrollObject sc = new ScrollObject(aux, Convert.ToUInt32(iterator), true);
                                                input.Add(sc);
                                            }
                                            else
                                            {
                                                APRPresentation aux = new APRPresentation(ens, "Step " + iterator);
                                                ScrollObject sc = new ScrollObject(aux, Convert.ToUInt32(iterator), true);
                                                input.Add(sc);
                                            }
                                            if (signMinus)
                                            {
                                                numberOfPositions += finalStep;
                                            }
                                            else
                                            {
                                                numberOfPositions -= finalStep;
                                            }
                                            iterator++;
                                        }
                                        myScroll.Collection = input;
                                        myScrollGrid.Visibility = Visibility.Visible;
                                        mainGrid.Visibility = Visibility.Collapsed;
                                        startNewButton.Visibility = Visibility.Collapsed;

                                        //Filling main process
                                        Queue<PlatinumProcess.Execute> mainQueue = new Queue<PlatinumProcess.Execute>();

                                        // The first queued step starts the run on the table,
                                        // resets the step counter so the inner process loads step
                                        // 1, blocks every axis and waits for ACKNOWLEDGE.
                                        mainQueue.Enqueue(() =>
                                        {
                                            startNewButton.Visibility = Visibility.Collapsed;
                                            cancelProcedureButton.Visibility = Visibility.Visible;
                                            // The column position at launch is copied, so
                                            // setStitchingVerticalAlignment can send the column
                                            // back there later.
                                            lastColumnPosition = new AxisPositions(myTableManager.getCurrentTablePositions().Column);
                                            myTableManager.stitchingBegins();
                                            myCurrentStep = 0;
                                            mainProcess.resetPossibleAnswers();
                                            mainProcess.addPossibleAnswer((int)TableAnswers.ACKNOWLEDGE);
                                            MovementsForbidden mf = new MovementsForbidden();
                                            mf.tubeForbidden = true;
                                            mf.colLongForbidden = true;
                                            mf.colCrossForbidden = true;
                                            mf.irisForbidden = true;
                                            mf.lifterForbidden = true;
                                            mf.columnForbidden = true;
                                            mf.longPanelForbidden = true;
                                            mf.focalForbidden = true;
                                            mf.tiltingForbidden = true;
                                            mf.transPanelForbidden = true;
                                            mf.detEjectForbidden = true;
                                            mf.detRotateForbidden = true;
                                            mf.compressionForbidden = true;
                                            myTableManager.forbidTableMovements(mf);
                                        });

                                        //Error handling process
                                        mainQueue.Enqueue(() =>
                                        {
                                            // The steps run as an inner process under mainProcess.
                                            // The queued step after it ends mainProcess.
                                            PlatinumProcess inner = new PlatinumProcess(true);
                                            Queue<PlatinumProcess.Execute> innerQueue = getErrorHandlingProcess(inner);
                                            myProcessManager.executeInnerProcess(innerQueue, inner, "calculateStitchingProcedure inner process", mainProcess, true, inner.getEndProcess());
                                        });

                                        mainQueue.Enqueue(() =>
                                        {
                                            mainProcess.endOfProcess();
                                        });

                                        //Launching main process
                                        mainProcess.executeCompositeCommands(mainQueue, "calculateStitchingProcedure (Stitching Page)", (bool cancelled) => 
                                            {
                                                // Runs when the run ends or is cancelled. The
                                                // cancelled flag is not read, so both cases reset
                                                // the preset, the state, the cassette size rule and
                                                // the buttons in the same way.
                                                myTableManager.cancelTablePreset();
                                                myState = 0;
                                                myCurrentStep = 0;
                                                requiredCassetteXSize = null;
                                                myTableManager.stitchingCassetteExposuresAllowed(true);
                                                myScroll.Selection = null;
                                                cancelProcedureButton.Visibility = Visibility.Collapsed;
                                                startNewButton.Visibility = Visibility.Visible;
                                                isStitchingRunning = false;
                                            });
                                    }
                                    else
                                    {
                                        throw new Exception(myApp.myLanguageSettings.traductions.stitchingGenericException);
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                // Validation failures are shown both as status and as instruction.
                                setTextBlockContent(statusLabel, exc.Message);
                                setTextBlockContent(instructionsLabel, exc.Message);
                            }
                        }
                    }
                    else
                    {
                        setTextBlockContent(statusLabel, myApp.myLanguageSettings.traductions.stitchingIncorrectDetectorPosition);
                        myState = 0;
                        calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "textButtonSelectionDynamic");
                    }
                }
                else
                {
                    setTextBlockContent(statusLabel, myApp.myLanguageSettings.traductions.stitchingIncorrectCassettePosition);
                    myState = 0;
                    calculateProcedureButton.SetResourceReference(Button.BackgroundProperty, "textButtonSelectionDynamic");
                }
            }
        }

        /// <summary>
        /// Builds the single queued step of the stitching inner process. That step dispatches on
        /// the answers received. Failures come first, then a manual step choice, then the
        /// step-ready answer sets (state 7, wait for the end of X-rays), then the end of X-rays
        /// (state 10, wait for validation), then RTC or collimator answers (state 4), and last the
        /// user validation or the first pass, which loads the next step. Each branch clears what it
        /// has read and declares the answers to wait for next.
        /// </summary>
        private Queue<PlatinumProcess.Execute> getErrorHandlingProcess(PlatinumProcess toUse)
        {
            Queue<PlatinumProcess.Execute> innerProcessQueue = new Queue<PlatinumProcess.Execute>();
            innerProcessQueue.Enqueue(() =>
            {
                //Ensembles de réponses marquant la fin du positionnement d'une étape
                HashSet<int> tableReadyWithCollimator = new HashSet<int>();
                // Each set groups answers that together mean a step is in place, and getAnswer
                // receives the whole set.
                tableReadyWithCollimator.Add((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR);
                tableReadyWithCollimator.Add((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                HashSet<int> allReady = new HashSet<int>();
                allReady.Add((int)GeneratorAnswers.STITCHING_APR_SUCCESS);
                allReady.Add((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                allReady.Add((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR);
                HashSet<int> aprReady = new HashSet<int>();
                aprReady.Add((int)GeneratorAnswers.STITCHING_APR_SUCCESS);
                aprReady.Add((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                HashSet<int> geneReadyWithCollimator = new HashSet<int>();
                geneReadyWithCollimator.Add((int)GeneratorAnswers.STITCHING_APR_SUCCESS);
                geneReadyWithCollimator.Add((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR);
                HashSet<int> rtcReady = new HashSet<int>();
                rtcReady.Add((int)TableAnswers.STITCHING_RTC_BEGINS);
                rtcReady.Add((int)TableAnswers.STITCHING_APR_SUCCEEDED);

                //Echec mouvement, étape courante
                if (toUse.getAnswer((int)TableAnswers.STITCHING_APR_FAILED))
                {
                    // A table failure switches to state 8, which enables myScroll, and then waits
                    // only for a step picked by hand.
                    toUse.resetGetAnswers();
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer((int)TableAnswers.STITCHING_PALLIER_MANUALLY_SELECTED);
                    myState = 8;
                    setTextBlockContent(instructionsLabel, "ET95 : " + myApp.myLanguageSettings.traductions.positionNotReachedTableError + " - " + myApp.myLanguageSettings.traductions.stitchingManualStep);
                }
                else if (toUse.getAnswer((int)GeneratorAnswers.STITCHING_APR_FAILED))
                {
                    toUse.resetGetAnswers();
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer((int)TableAnswers.STITCHING_PALLIER_MANUALLY_SELECTED);
                    myState = 8;
                    // A generator failure also cancels the table preset before waiting for a step
                    // picked by hand.
                    myTableManager.cancelTablePreset();
                    setTextBlockContent(instructionsLabel, myApp.myLanguageSettings.traductions.geneProtocolFailure + " - " + myApp.myLanguageSettings.traductions.stitchingManualStep);
                }
                else if (toUse.getAnswer((int)TableAnswers.STITCHING_PALLIER_MANUALLY_SELECTED))
                {
                    toUse.resetGetAnswers();
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer((int)TableAnswers.STITCHING_PALLIER_MANUALLY_SELECTED);
                    // Loads the step picked by hand. The answers then awaited depend on whether a
                    // generator protocol came with it.
                    ScrollObject obj = myScroll.getScrollObjectById(Convert.ToInt32(manuallySelectedStep));
                    protocolLoading = sendGivenPosition(obj);
                    if (protocolLoading)
                    {
                        toUse.addPossibleAnswer(aprReady);
                    }
                    else
                    {
                        toUse.addPossibleAnswer((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                    }
                    myState = 0;
                }
                //Etape positionnée --> exposition autorisée
                else if (toUse.getAnswer(allReady) ||
                    toUse.getAnswer(aprReady) ||
                    toUse.getAnswer(rtcReady) ||
                    toUse.getAnswer(tableReadyWithCollimator) ||
                    toUse.getAnswer((int)TableAnswers.STITCHING_APR_SUCCEEDED) && 
                    !protocolLoading)
                {
                    // In the condition above, && binds tighter than ||. !protocolLoading therefore
                    // only limits the bare STITCHING_APR_SUCCEEDED test, and any of the four sets
                    // enters this branch regardless.
                    toUse.resetProcessTimer();
                    toUse.resetGetAnswers();
                    toUse.resetPossibleAnswers();
                    // Once the step is in place, the only answer awaited is the end of X-rays, and
                    // state 7 allows exposures.
                    toUse.addPossibleAnswer((int)GeneratorAnswers.STITCHING_XB_ENDED);
                    myState = 7;
                }

                //Step OK --> chargement suivant
                else if (toUse.getAnswer((int)GeneratorAnswers.STITCHING_XB_ENDED))
                {
                    if (Convert.ToUInt16(myApp.settings.MachineType) != (ushort)TableService_Sdk.MachineType.Type.NORLENEX)
                    {
                        // After the first step's exposure, on a machine other than NORLENEX whose
                        // imager is not DR, the cassette X size seen at that moment becomes
                        // required for the later steps.
                        if (myTableManager.currentImagerType != (ushort)TableService.detectorTypeEnum.DR && lastCassetteInfo != null && lastCassetteInfo.cassetteXSize != null && myCurrentStep == 1)
                        {
                            requiredCassetteXSize = lastCassetteInfo.cassetteXSize;
                        }
                    }

                    toUse.resetGetAnswers();
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer((int)TableAnswers.STITCHING_USER_VALIDATION);
                    myState = 10;
                }
                else if (toUse.getAnswer((int)TableAnswers.STITCHING_RTC_BEGINS) || toUse.getAnswer((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR) || toUse.getAnswer(geneReadyWithCollimator))
                {
                    // RTC or collimator answers alone only stop the timeout and set state 4. The
                    // awaited answers stay as they were.
                    toUse.resetProcessTimer();
                    myState = 4;
                }
                else if (toUse.getAnswer((int)TableAnswers.STITCHING_USER_VALIDATION) || myCurrentStep == 0)
                {
                    // myCurrentStep being 0 lets the first pass of a run load step 1 without any
                    // validation.
                    int nbSteps = myScroll.Collection.Count;
                    // myCurrentStep is the 1-based index of the last loaded step. With 3 steps,
                    // validations after steps 1 and 2 load the next step, and a validation after
                    // step 3 ends the process.
                    if (myCurrentStep < nbSteps)
                    {                        
                        toUse.resetGetAnswers();
                        toUse.resetPossibleAnswers();
                        toUse.addPossibleAnswer((int)TableAnswers.STITCHING_APR_FAILED);

                        ScrollObject nextScrollStep = myScroll.getScrollObjectById(myCurrentStep + 1);
                        protocolLoading = sendGivenPosition(nextScrollStep);
                        if (protocolLoading)
                        {
                            toUse.addPossibleAnswer((int)GeneratorAnswers.STITCHING_APR_FAILED);
                            // myCurrentStep now holds the step just loaded. Step 1 waits for the
                            // table and generator APR answers without a timeout. Later steps also
                            // accept collimator combinations and start the StitchingTimer timeout.
                            if (myCurrentStep <= 1)
                            {
                                toUse.addPossibleAnswer(aprReady);
                            }
                            else
                            {
                                toUse.addPossibleAnswer(geneReadyWithCollimator);
                                toUse.addPossibleAnswer(allReady);
                                uint processTime = Convert.ToUInt32(myApp.settings.StitchingTimer);
                                toUse.startProcessTimeout(processTime);
                            }
                        }
                        else
                        {
                            // A table-only first step sets state 4 at once and waits for
                            // STITCHING_APR_SUCCEEDED. Later steps wait for RTC or collimator
                            // answers under the timeout.
                            if (myCurrentStep <= 1)
                            {
                                toUse.addPossibleAnswer((int)TableAnswers.STITCHING_APR_SUCCEEDED);
                                myState = 4;
                            }
                            else
                            {
                                toUse.addPossibleAnswer((int)TableAnswers.STITCHING_INCORRECT_COLLIMATOR);
                                toUse.addPossibleAnswer(tableReadyWithCollimator);
                                toUse.addPossibleAnswer((int)TableAnswers.STITCHING_RTC_BEGINS);
                                toUse.addPossibleAnswer(rtcReady);
                                uint processTime = Convert.ToUInt32(myApp.settings.StitchingTimer);
                                toUse.startProcessTimeout(processTime);
                            }
                        }
                    }
                    else
                    {
                        toUse.endOfProcess(false);
                    }
                }
            });
            // Assigned while the queue is built, before the inner process is started by its
            // caller.
            toUse.nextProcessEnd = new PlatinumProcess.BoolExecute((bool cancelled) => 
            {
                System.Console.WriteLine("End of stitching subprocess");
            });
            return innerProcessQueue;
        }

        /// <summary>
        /// distancesField.Current is kept equal to NbSteps by its setter, so checking it bounds the
        /// count.
        /// </summary>
        private void stepDecrease(object sender , RoutedEventArgs e)
        {
            //Steps from 2 to 5
            if (distancesField.Current > 2)
            {
                NbSteps -= 1;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | stepDecrease(" + NbSteps + ")");
            }
        }

        private void stepIncrease(object sender, RoutedEventArgs e)
        {
            //Steps from 2 to 5
            if (distancesField.Current < 5)
            {
                NbSteps += 1;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | stepIncrease(" + NbSteps + ")");
            }
        }

        /// <summary>
        /// Flips the direction. A loaded protocol list is reversed so that step n still takes the
        /// n-th entry. Example: [A, B, C] becomes [C, B, A].
        /// </summary>
        private void feetHeadButton_Click(object sender, RoutedEventArgs e)
        {
            TeteVersPieds = !TeteVersPieds;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | feetHeadButton_Click(TeteVersPieds=" + TeteVersPieds + ")");
            if (myStitchingAPR != null)
            {
                //Inverser l'ordre des APR
                Protocols newOrder = new Protocols();
                for (int i = myStitchingAPR.Count() - 1; i >= 0; i--)
                {
                    newOrder.Add(myStitchingAPR.ElementAt(i));
                }
                myStitchingAPR = newOrder;
            }
            
        }

        /// <summary>
        /// The list is shown only when the database has at least one stitching procedure. Otherwise
        /// the click does nothing.
        /// </summary>
        private void stitchingProceduresDisplay(object sender, RoutedEventArgs e)
        {
            Procedures protocols = myConn.getStitchingProcedures(false);
            if (protocols.Count() > 0)
            {
                proceduresList.fill(protocols);
                proceduresGrid.Visibility = Visibility.Visible;
                examGrid.Visibility = Visibility.Hidden;
            }
        }

        private void displayBodyParts_Click(object sender, RoutedEventArgs e)
        {
            proceduresGrid.Visibility = Visibility.Hidden;
            examGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A settings.defaultPatient of "NONE" means no default patient is applied. Listeners of
        /// StartStitchingAPRExam receive the chosen Procedure.
        /// </summary>
        private void procedureSelected(object sender, ObjectEventArgs<ScrollObject> e)
        {
            ScrollObject obj = e.myParam;
            // The cast assumes that the list holds Procedure objects, because s is used without a
            // null check.
            Procedure s = obj.myObject as Procedure;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | StitchingPage | Control | procedureSelected(" + s.myId + ")");
            proceduresList.selectItem(obj);
            if (!myApp.settings.defaultPatient.Equals("NONE"))
            {
                patientSelector.selectById(myApp.settings.defaultPatient);
            }

            //APR Launching
            if (StartStitchingAPRExam != null)
            {
                StartStitchingAPRExam(this, new ObjectEventArgs<Procedure>(s));
            }
        }
    }
}
