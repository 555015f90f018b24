/*
 * Runs a WPF page that puts the table into calibration mode, shows one calibration grid at a time,
 * and sends edited parameters back through the TableService singleton. On load it subscribes to
 * position, ADC and parameter events. When the link is up, a PlatinumProcess composite command
 * requests calibration mode and then selects the axis whose positions are streamed. Replies arrive
 * on TableService handlers and are queued on the dispatcher; they fill the grids, flip
 * tableInCalibrationMode and re-enable the page. Radio buttons choose the visible grid and the
 * streamed axis, and the set button sends the shown grid's calibration. Two dependency properties
 * cascade: a failed link clears calibration mode, which turns the mover status button red and
 * enables it for retries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Timers;
using System.ComponentModel;
using System.Windows.Markup;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for calibration.xaml
    /// </summary>
    public partial class Calibration : System.Windows.Controls.Page,INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Event intended to contain a method that will execute
        /// when the property of the present object is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method called when a property of the present object is changed.
        /// </summary>
        /// <param name="name">The name of the property that changed</param>
        /// <param name="value">The new value of the property</param> 

        private void onPropertyChanged(string name, Object value)
        {
            // Both the notification and the UI trace happen only when something is subscribed, so
            // a change with no listener is not logged either. The value is used only for the trace
            // text, where concatenation turns a null value into nothing after the equals sign.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff")+" | Calibration | View | "+name+"=" + value);
            }
        }

        /// <summary>
        /// Backed by SelectedButtonProperty. The trace and notification run only when the value is
        /// set through this CLR setter, because WPF bindings and XAML write the dependency property
        /// directly with SetValue. PartSelected sets it to the checked radio button, whose
        /// AssociatedGrid then decides which grid stays visible.
        /// </summary>
        public PlatinumRadioButton SelectedButton
        {
            get
            {
                return (PlatinumRadioButton)GetValue(SelectedButtonProperty);
            }
            set
            {
                SetValue(SelectedButtonProperty, value);
                onPropertyChanged("SelectedButton", value);
            }
        }

        /// <summary>
        /// Starts true from its metadata, so the page treats the table link as down until
        /// calibrationPageLoaded or socketEstablished clears it. socketClosed sets it back to true.
        /// closeButton_Click and moverStatusButton_Click read it to decide whether to talk to the
        /// table.
        /// </summary>
        public bool myComAccessFailed
        {
            get
            {
                return (bool)GetValue(myComAccessFailedProperty);
            }
            set
            {
                SetValue(myComAccessFailedProperty, value);
                onPropertyChanged("myComAccessFailed", value);

                // Setting false does not restore calibration mode; tableInCalibrationMode becomes
                // true only when a parameters reply reaches calibrationParametersReceived.
                if (value)//If communaction has failed, we have no doubt the table is not in calibration mode
                {
                    tableInCalibrationMode = false;
                }
            }
        }

        /// <summary>
        /// Drives the mover status button: true disables it and paints it with the
        /// greenColorDynamic resource, false enables it and paints it with redColor so
        /// moverStatusButton_Click can retry. FindResource throws if a key is missing, and the cast
        /// throws if the resource is not a SolidColorBrush.
        /// </summary>
        public bool tableInCalibrationMode
        {
            get
            {
                return (bool)GetValue(tableInCalibrationModeProperty);
            }
            set
            {
                SetValue(tableInCalibrationModeProperty, value);
                onPropertyChanged("tableInCalibrationMode", value);

                if (value)
                {
                    moverStatusButton.IsEnabled=false;
                    moverStatusButton.Background = (SolidColorBrush)Application.Current.FindResource("greenColorDynamic");
                }
                else
                {
                    moverStatusButton.IsEnabled = true;
                    moverStatusButton.Background = (SolidColorBrush)Application.Current.FindResource("redColor");
                }
            }
        }

        /// <summary>
        /// Registered without metadata, so SelectedButton is null until a radio button is picked.
        /// </summary>
        public static readonly DependencyProperty SelectedButtonProperty = DependencyProperty.Register("SelectedButton", typeof(PlatinumRadioButton), typeof(Calibration));

        /// <summary>
        /// Default true: the page starts out treating the table link as down.
        /// </summary>
        public static readonly DependencyProperty myComAccessFailedProperty = DependencyProperty.Register("myComAccessFailed", typeof(bool), typeof(Calibration),new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Default false. A default value never passes through the CLR setter, so moverStatusButton
        /// keeps its XAML appearance until this property is first assigned in code.
        /// </summary>
        public static readonly DependencyProperty tableInCalibrationModeProperty = DependencyProperty.Register("tableInCalibrationMode", typeof(bool), typeof(Calibration), new FrameworkPropertyMetadata(false));

        
        /*------------------------------------------*/
        /*--Instanciations of needed objects--------*/
        /*------------------------------------------*/

        //The HashSet containing ALL the gridsof the page
        public HashSet<UserControl> myGrids = new HashSet<UserControl>();

        //Will hold the name of the calibration grid about which we are currently displaying informations (the one before calling retrieveCalibration())
        private String currentParametersDisplayed = "";

        //Reference to the tableManager singleton
        private TableService myTableManager = TableService.Instance;

        //Reference to the logs singleton
        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// Main window handed to the constructor; closeThePage uses it to return to the admin
        /// frame.
        /// </summary>
        private Window1 myMainWindow;

        /// <summary>
        /// Sequences multi-step requests: a step registers the answer codes expected from the
        /// table, and the handlers below report answers with newAnswerReceived.
        /// calibrationPageLoaded and closeButton_Click share this one instance, and Dispose
        /// releases it.
        /// </summary>
        private PlatinumProcess myMainProcess = new PlatinumProcess(true);
        
      

        /*---------------------------------------------------------------*/
     
        public Calibration(Window1 mainWindow)
        {
            // Each grid is added to myGrids, and its Name is copied into the matching radio
            // button's AssociatedGrid, so PartSelected and setButton_Click can find a grid from a
            // button by name alone. A null main window throws into the catch below, which only
            // logs; the page object still exists, but none of the wiring after the failing step is
            // done.
            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("The TableCalibration page can't find the main window");
                }
                
                myMainWindow = mainWindow;

                InitializeComponent();

                // These connection events are hooked once here and are not removed anywhere in
                // this class, unlike the ones hooked in calibrationPageLoaded. A failed connection
                // and a socket that is opening are both handled by socketClosed as a lost link.
                myTableManager.SocketConnexionEstablished += new TableService.socketConnexionEstablishedHandler(socketEstablished);
                myTableManager.SocketConnexionFailed += new TableService.socketConnexionFailedHandler(socketClosed);
                myTableManager.SocketIsOpening += new TableService.SocketIsOpeningHandler(socketClosed);

                //Addition of all the UserControl to our HashSet
                myGrids.Add(lifterCalibration);
                LifterButton.AssociatedGrid = lifterCalibration.Name;
                // Center-value requests from the lifter, column, tilting, tube, flat panel and
                // panelHF grids all go to recordCenterValue, which tells them apart by sender.
                lifterCalibration.CenterValueRecorded += new LifterCalibrationGrid.CenterValueRecordedHandler(recordCenterValue);

                myGrids.Add(columnCalibration);
                ColumnButton.AssociatedGrid = columnCalibration.Name;
                // Column values are treated as a distance, while tilting and tube values are
                // angles. The bounds given to setLimitsRules differ per grid: ±1000 for the
                // column, ±90 for tilting, ±180 for the tube and ±900 for the flat panel.
                columnCalibration.setUnitCathegory(AngleCalibrationGrid.UnitCathegory.distance);

                columnCalibration.setLimitsRules(-1000, 1000, null, -1000, 1000);
                // The direction flag is set false only for the column; tilting and tube set it
                // true, and the other grids keep whatever their own code starts with.
                columnCalibration.adjustRightIncreasesTheValue = false;
                columnCalibration.CenterValueRecorded += new AngleCalibrationGrid.CenterValueRecordedHandler(recordCenterValue);



                myGrids.Add(tiltingCalibration);
                TiltingButton.AssociatedGrid = tiltingCalibration.Name;
                tiltingCalibration.setUnitCathegory(AngleCalibrationGrid.UnitCathegory.angle);

                tiltingCalibration.setLimitsRules(-90, 90, null, -90, 90);    
                tiltingCalibration.adjustRightIncreasesTheValue = true;
                tiltingCalibration.CenterValueRecorded += new AngleCalibrationGrid.CenterValueRecordedHandler(recordCenterValue);
                

                myGrids.Add(tubeCalibration);
                TubeButton.AssociatedGrid = tubeCalibration.Name;
                tubeCalibration.setUnitCathegory(AngleCalibrationGrid.UnitCathegory.angle);

                tubeCalibration.setLimitsRules(-180, 180, null, -180, 180);
                tubeCalibration.adjustRightIncreasesTheValue = true;
                tubeCalibration.CenterValueRecorded += new AngleCalibrationGrid.CenterValueRecordedHandler(recordCenterValue);


                myGrids.Add(flatPanelCalibration);
                FlatPanelButton.AssociatedGrid = flatPanelCalibration.Name;

                flatPanelCalibration.setLimitsRules(-900, 900, null, -900, 900);
                flatPanelCalibration.CenterValueRecorded += new FlatPanelCalibrationGrid.CenterValueRecordedHandler(recordCenterValue);



                myGrids.Add(panelHFCalibration);
                PanelHFButton.AssociatedGrid = panelHFCalibration.Name;
                panelHFCalibration.CenterValueRecorded += new LongitudinalPanelCalibrationGrid.CenterValueRecordedHandler(recordCenterValue);
                

                // SID, PanelIO, compression, carriage, the two various grids and LED raise no
                // center-value event here; they are only shown, fed positions and read back
                // through getCalibration.
                myGrids.Add(SIDCalibration);
                SIDButton.AssociatedGrid = SIDCalibration.Name;
                

                myGrids.Add(PanelIOCalibration);
                PanelIOButton.AssociatedGrid = PanelIOCalibration.Name;

                myGrids.Add(CollimatorCalibration);
                CollimatorButton.AssociatedGrid = CollimatorCalibration.Name;
                // Collimator settings do not go through setButton_Click. The grid raises two
                // events of its own: one for the filter and iris options, and one for offsets and
                // speeds.
                CollimatorCalibration.RecordCollimatorOptions += new CollimatorCalibrationGrid.RecordCollimatorOptionsHandler(recordCollimatorOptions);
                CollimatorCalibration.RecordCollimatorOffsetsSpeeds += new CollimatorCalibrationGrid.RecordCollimatorOffsetsSpeedsHandler(recordCollimatorOffsetsSpeeds);

                myGrids.Add(CompressionCalibration);
                CompressionButton.AssociatedGrid = CompressionCalibration.Name;

                myGrids.Add(CarriageCalibration);
                CarriageButton.AssociatedGrid = CarriageCalibration.Name;

                myGrids.Add(VariousCalibration);
                VariousButton.AssociatedGrid = VariousCalibration.Name;

                myGrids.Add(VariousCalibration2);
                Various2Button.AssociatedGrid = VariousCalibration2.Name;
                
                myGrids.Add(LEDCalibration);
                LEDButton.AssociatedGrid = LEDCalibration.Name;

                // Selects the lifter button as the initial choice. This runs after every
                // AssociatedGrid has been set, so any selection handler it triggers can already
                // match names.
                LifterButton.IsChecked = true;
            }/*End of try*/
            catch (Exception e)
            {
                // The exception is logged with its full message and not rethrown, so the caller
                // never sees a failed construction.
                myLogs.addLogEntry("Table calibration page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }/*End of catch*/
        }
     
        /// <summary>
        /// Undoes the subscriptions made in calibrationPageLoaded. Using -= with a fresh delegate
        /// works because delegates compare equal when they point at the same method on the same
        /// object. The socket handlers attached in the constructor stay in place.
        /// </summary>
        private void calibrationPageUnloaded(object sender, RoutedEventArgs e)
        {
            myTableManager.TableAxisMoved -= new TableService.tableAxisMovedHandler(tableAxisMoved);
            myTableManager.ADCValuesReceived -= new TableService.ADCValuesReceivedHandler(ADCReceived);
            myTableManager.UnsetCalibrationMode -= new TableService.UnsetCalibrationModeHandler(calibrationModeUnset);
            myTableManager.CalibrationParametersSet -= new TableService.calibrationParametersSetHandler(calibrationParametersSet);
            myTableManager.CurrentCalibrationParameters -= new TableService.currentCalibrationParametersHandler(calibrationParametersReceived);


            // Reverses the forceSendingPositions(true) sent on load.
            myTableManager.forceSendingPositions(false);
        }
      
        /// <summary>
        /// Runs on every load, so these handlers are added on each load and removed on each unload.
        /// The link state is read first. When the link is up, a two-step composite command asks for
        /// calibration mode and then points position streaming at the axis of the grid now visible.
        /// </summary>
        private void calibrationPageLoaded(object sender, RoutedEventArgs e)
        {
            myTableManager.TableAxisMoved += new TableService.tableAxisMovedHandler(tableAxisMoved);
            myTableManager.UnsetCalibrationMode += new TableService.UnsetCalibrationModeHandler(calibrationModeUnset);
            myTableManager.CalibrationParametersSet += new TableService.calibrationParametersSetHandler(calibrationParametersSet);
            myTableManager.CurrentCalibrationParameters += new TableService.currentCalibrationParametersHandler(calibrationParametersReceived);
            myTableManager.ADCValuesReceived += new TableService.ADCValuesReceivedHandler(ADCReceived);

            myTableManager.forceSendingPositions(true);
            
            // Setting myComAccessFailed to true here also clears tableInCalibrationMode through
            // its setter.
            myComAccessFailed = !myTableManager.isProcessConnectionInitiated();
            if (!myComAccessFailed)
            { 
                Queue<PlatinumProcess.Execute> lCompositeCommand = new Queue<PlatinumProcess.Execute>();
                lCompositeCommand.Enqueue(delegate
                {
                    // Step one registers GET_CALIBRATION_PARAMETERS as the expected answer before
                    // the mode request is sent. calibrationParametersReceived reports that same
                    // code when the parameters arrive.
                    myMainProcess.resetPossibleAnswers();
                    myMainProcess.addPossibleAnswer(PlatinumProcess.GET_CALIBRATION_PARAMETERS);

                    myTableManager.setCalibrationMode(true);
                });
                lCompositeCommand.Enqueue(delegate
                {
                    // Step two takes the axis from whichever grid is visible, using the same codes
                    // as PartSelected: panelHF 0, PanelIO 1, lifter 2, tilting 3, column 4, tube
                    // 5, SID 6, flat panel 7. Compression and the remaining grids have no branch
                    // here, so with one of them visible no axis is set.
                    foreach (UserControl lCalibrationGrid in myGrids)
                    {
                        if (lCalibrationGrid.IsVisible)
                        {
                            if (lCalibrationGrid.Name.Equals(lifterCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(2);
                            }
                            else if (lCalibrationGrid.Name.Equals(tubeCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(5);
                            }
                            else if (lCalibrationGrid.Name.Equals(columnCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(4);
                            }
                            else if (lCalibrationGrid.Name.Equals(tiltingCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(3);
                            }
                            else if (lCalibrationGrid.Name.Equals(flatPanelCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(7);
                            }
                            else if (lCalibrationGrid.Name.Equals(panelHFCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(0);
                            }
                            else if (lCalibrationGrid.Name.Equals(SIDCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(6);
                            }
                            else if (lCalibrationGrid.Name.Equals(PanelIOCalibration.Name))
                            {
                                myTableManager.setCalibratedAxis(1);
                            }
                        }
                    }
                    myMainProcess.endOfProcess();

                });
                // The completion callback ignores the cancelled flag, so nothing extra happens if
                // the command is cancelled.
                myMainProcess.executeCompositeCommands(lCompositeCommand, "calibrationPageLoaded", delegate(bool cancelled) { });
            }
        }
        /*-- Event through which we know that the button selection changed, and triggers all the consequences needed -- */
       
        private void PartSelected(object sender, RoutedEventArgs e)
        {
            // The as cast yields null for any sender that is not a PlatinumRadioButton, and such
            // events are ignored. The button's AssociatedGrid drives everything below: it becomes
            // currentParametersDisplayed for setButton_Click, picks the streamed axis and chooses
            // the one grid to show.
            PlatinumRadioButton senderButton = sender as PlatinumRadioButton;

            if (senderButton != null)
            {
                if (senderButton.Name != null)
                {
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | PartSelected(" + senderButton.Name + ")");
                }

                SelectedButton = senderButton;
                currentParametersDisplayed = senderButton.AssociatedGrid;
                // The record panel is shown for every choice except the collimator, whose branch
                // hides it again below because that grid saves through its own events.
                globalRecordPanel.Visibility = Visibility.Visible;
                
                //Setting the good axis to send positions
                if (senderButton.AssociatedGrid.Equals(lifterCalibration.Name))
                {
                    // Axis codes match the IHMhCode values in tableAxisMoved and
                    // recordCenterValue; for example, choosing the tube sends 5, and tube
                    // positions then arrive with IHMhCode 5. Carriage, the two various grids and
                    // LED have no branch, so the axis set last stays in effect.
                    myTableManager.setCalibratedAxis(2);
                }
                else if (senderButton.AssociatedGrid.Equals(tubeCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(5);
                }
                else if (senderButton.AssociatedGrid.Equals(columnCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(4);
                }
                else if (senderButton.AssociatedGrid.Equals(tiltingCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(3);
                }
                else if (senderButton.AssociatedGrid.Equals(flatPanelCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(7);
                }
                else if (senderButton.AssociatedGrid.Equals(panelHFCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(0);
                }
                else if (senderButton.AssociatedGrid.Equals(SIDCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(6);
                }
                else if (senderButton.AssociatedGrid.Equals(PanelIOCalibration.Name))
                {
                    myTableManager.setCalibratedAxis(1);
                }
                else if (senderButton.AssociatedGrid.Equals(CollimatorCalibration.Name))
                {
                    globalRecordPanel.Visibility = Visibility.Hidden;
                }
                else if (senderButton.AssociatedGrid.Equals(CompressionCalibration.Name))
                {
                    // Compression gets axis 8 here, but the load-time loop in
                    // calibrationPageLoaded has no compression branch.
                    myTableManager.setCalibratedAxis(8);
                }
                
                // Only the grid whose Name equals the button's AssociatedGrid is shown. Hidden,
                // rather than Collapsed, keeps each grid's layout space.
                foreach (UserControl lItem in myGrids)
                { 
                    if (lItem.Name.Equals(SelectedButton.AssociatedGrid))
                    {
                        lItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        lItem.Visibility = Visibility.Hidden;
                    }                
                }
            }
        }


        /// <summary>
        /// Maps the grid that raised the event to its axis code and forwards the value carried in
        /// e.myParam. The codes are those of PartSelected: flat panel 7, panelHF 0, tilting 3,
        /// lifter 2, column 4, tube 5. A sender that matches no branch is ignored.
        /// </summary>
        private void recordCenterValue(Object sender, ObjectEventArgs<UnitValue> e)
        {
            if (sender.Equals(flatPanelCalibration))
            {
                myTableManager.setCalibrationCenterValue(7, e.myParam);
            }
            else if (sender.Equals(panelHFCalibration))
            {
                myTableManager.setCalibrationCenterValue(0, e.myParam);
            }
            else if (sender.Equals(tiltingCalibration))
            {
                myTableManager.setCalibrationCenterValue(3, e.myParam);
            }
            else if (sender.Equals(lifterCalibration))
            {
                myTableManager.setCalibrationCenterValue(2, e.myParam);
            }
            else if (sender.Equals(columnCalibration))
            {
                myTableManager.setCalibrationCenterValue(4, e.myParam);
            }
            else if (sender.Equals(tubeCalibration))
            {
                myTableManager.setCalibrationCenterValue(5, e.myParam);
            }
        }

        /// <summary>
        /// Sends only the filter and iris switches: a new calibration object is built and just
        /// those two flags are copied from the grid. After new, CollimatorCalibration names the
        /// type, because that position looks only for types; in the expressions it names the grid
        /// field.
        /// </summary>
        private void recordCollimatorOptions(Object sender, EventArgs e)
        {
            CollimatorCalibration lCalibration = new CollimatorCalibration();
            lCalibration.FiltersEnabled = CollimatorCalibration.FiltersEnabled;
            lCalibration.IrisEnabled = CollimatorCalibration.IrisEnabled;

            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | recordCollimatorOptions");
            
            myTableManager.setCollimatorCalibrationOptions(lCalibration);
        }

        private void recordCollimatorOffsetsSpeeds(Object sender, EventArgs e)
        {
            CollimatorCalibration lCalibration;
            // Offsets are sent in centimetres and speeds in millimetres per second, whatever the
            // grid displays. getCalibration refuses values its boxes rejected.
            try
            {
                lCalibration = CollimatorCalibration.getCalibration();
            }
            catch (Exception)
            {
                // A value that getCalibration rejects ends the handler with this feedback text
                // only: nothing is logged and nothing is sent.
                feedback.Text = "Calibration parameters write FAILED!";
                return;
            }

            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | recordCollimatorOffsetsSpeeds");
            myTableManager.setCollimatorCalibrationOffsetsSpeeds(lCalibration);
        }

        //Click method for the close button
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {

            // When the link is up, the table is first taken out of calibration mode, and the page
            // closes only in the composite command's second step. When the link is down, the page
            // closes at once.
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | closeButton_Click");
            
            
            if (!myComAccessFailed) // No need to stop the aquisition and change the table state if the table is not connected
            { 
                Queue<PlatinumProcess.Execute> lCompositeCommand = new Queue<PlatinumProcess.Execute>();
                lCompositeCommand.Enqueue(delegate
                {
                    // Answer codes 31 and 12 are registered before the request is sent;
                    // calibrationModeUnset reports 31. Disabling the page blocks further clicks
                    // until closeThePage re-enables it.
                    myMainProcess.resetPossibleAnswers();
                    myMainProcess.addPossibleAnswer(31);  
                    myMainProcess.addPossibleAnswer(12);

                    myMainProcess.startProcessTimeout(3000);
                    this.IsEnabled = false;

                    myTableManager.setCalibrationMode(false);

                });
                lCompositeCommand.Enqueue(delegate
                {
                    // Stops the timeout started in step one before ending the command and leaving
                    // the page.
                    myMainProcess.resetProcessTimer();
                    myMainProcess.endOfProcess();
                    closeThePage();
                });
                myMainProcess.executeCompositeCommands(lCompositeCommand, "closeButton_Click (calibration Page)", delegate(bool cancelled) { });
            }
            else
            {
                closeThePage();
            }
        }


        private void setButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Chooses by the grid last picked in PartSelected, which is not necessarily the
                // grid currently visible. The second argument of setAxisCalibration uses its own
                // numbering, separate from the axis codes: tilting is 1 here but 3 in
                // setCalibratedAxis, and the lifter is 3 here but 2 there.
                if (currentParametersDisplayed.Equals(tubeCalibration.Name))
                {
                    BrushlessCalibration lCalibration = tubeCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 2);
                }
                else if (currentParametersDisplayed.Equals(lifterCalibration.Name))
                {
                    BrushlessLifterCalibration lCalibration = lifterCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 3);
                }
                else if (currentParametersDisplayed.Equals(tiltingCalibration.Name))
                {
                    BrushlessCalibration lCalibration = tiltingCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 1);
                }
                else if (currentParametersDisplayed.Equals(columnCalibration.Name))
                {
                    BrushlessCalibration lCalibration = columnCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 4);
                }
                else if (currentParametersDisplayed.Equals(flatPanelCalibration.Name))
                {
                    BrushlessCalibration lCalibration = flatPanelCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 5);
                }
                else if (currentParametersDisplayed.Equals(panelHFCalibration.Name))
                {
                    LongitudinalPanelCalibration lCalibration = panelHFCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 6);
                }
                else if (currentParametersDisplayed.Equals(PanelIOCalibration.Name))
                {
                    TransversalPanelCalibration lCalibration = PanelIOCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 8);
                }
                else if (currentParametersDisplayed.Equals(SIDCalibration.Name))
                {
                    FocalCalibration lCalibration = SIDCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 7);
                }
                else if (currentParametersDisplayed.Equals(VariousCalibration.Name))
                {
                    // As in recordCollimatorOptions, VariousCalibration is the type in the
                    // declaration and the grid field in the call; the same holds for the branches
                    // that follow.
                    VariousCalibration lCalibration = VariousCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 12);
                }
                else if (currentParametersDisplayed.Equals(VariousCalibration2.Name))
                {
                    VariousCalibration2 lCalibration = VariousCalibration2.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 15);
                }
                else if (currentParametersDisplayed.Equals(CarriageCalibration.Name))
                {
                    // The carriage grid produces an SFDCalibration, which is sent under code 13;
                    // the same part is filled from the SFDCalibration member of TableCalibration
                    // on receipt.
                    SFDCalibration lCalibration = CarriageCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 13);
                }
                else if (currentParametersDisplayed.Equals(CompressionCalibration.Name))
                {
                    CompressionCalibration lCalibration = CompressionCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 14);
                }
                else if (currentParametersDisplayed.Equals(LEDCalibration.Name))
                {
                    LEDCalibration lCalibration = LEDCalibration.getCalibration();
                    myTableManager.setAxisCalibration(lCalibration, 16);
                }

                // Disables the whole page until calibrationParametersSet re-enables it on the
                // table's reply, or socketClosed does when the link is lost. If getCalibration or
                // the send throws, this line is skipped and the page stays enabled. A selection
                // that matches no branch still disables the page.
                IsEnabled = false;
            }
            catch (Exception lException)
            {
                // Failures from getCalibration and from the send both end up here. The user sees a
                // short message, and the full exception text goes to the log.
                feedback.Text = "Calibration parameters write FAILED!";
                myLogs.addLogEntry("Unable to send modified calibration - " + PlatinumTools.getEntireExceptionMessage(lException), EventTypes.error);
            }
        }
       
        private void closeThePage()
        {
            // Restores IsEnabled, which closeButton_Click set to false while leaving calibration
            // mode, then hands control to the main window's admin frame.
            IsEnabled = true;

            myMainWindow.ShowAdminFrame();
        }

        /*---------------------------------------------------------*/
        /*-------------- Methods to be executed upon callbacks----*/
        /*--------------------------------------------------------*/
        private delegate void Refresh();
        /// <summary>
        /// Refresh is a parameterless delegate type. An anonymous method has no type of its own, so
        /// each one is cast to Refresh to be passed to Dispatcher.BeginInvoke. BeginInvoke queues
        /// the work on the page's dispatcher thread, which owns the controls and dependency
        /// properties, and returns at once. This handler ignores the event's bool: it clears
        /// calibration mode and reports answer 31, the code closeButton_Click registered.
        /// </summary>
        public void calibrationModeUnset(Object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                tableInCalibrationMode = false;
                                myMainProcess.newAnswerReceived(31,true);
                                
                            });
        }

        /// <summary>
        /// Fills every grid from the matching part of the received TableCalibration. It then takes
        /// the reply as proof that the table is in calibration mode, which is the only place
        /// tableInCalibrationMode is set true. Finally it reports GET_CALIBRATION_PARAMETERS to
        /// myMainProcess.
        /// </summary>
        public void calibrationParametersReceived(Object sender, ObjectEventArgs<TableCalibration> e)
        {

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                try
                                {
                                    TableCalibration lCalibration = e.myParam;
                                    tubeCalibration.setCalibration(lCalibration.tubeCalibration);
                                    tiltingCalibration.setCalibration(lCalibration.tiltingCalibration);
                                    lifterCalibration.setCalibration(lCalibration.lifterCalibration);
                                    panelHFCalibration.setCalibration(lCalibration.panelHFCalibration);
                                    flatPanelCalibration.setCalibration(lCalibration.flatPanelCalibration);
                                    columnCalibration.setCalibration(lCalibration.columnCalibration);
                                    SIDCalibration.setCalibration(lCalibration.sidCalibration);
                                    PanelIOCalibration.setCalibration(lCalibration.panelIOCalibration);
                                    CollimatorCalibration.setCalibration(lCalibration.collimatorCalibration);
                                    VariousCalibration.setCalibration(lCalibration.variousCalibration);
                                    VariousCalibration2.setCalibration(lCalibration.variousCalibration2);
                                    CarriageCalibration.setCalibration(lCalibration.SFDCalibration);
                                    CompressionCalibration.setCalibration(lCalibration.compressionCalibration);
                                    LEDCalibration.setCalibration(lCalibration.LEDCalibration);

                                    tableInCalibrationMode = true;
                                    myMainProcess.newAnswerReceived(PlatinumProcess.GET_CALIBRATION_PARAMETERS, true);
                                
                                }
                                catch (Exception lException)
                                {
                                    // If any setCalibration throws, or the TableCalibration is
                                    // null, grids filled before the failure keep their new values
                                    // and later ones keep their old values. In that case no answer
                                    // is reported to myMainProcess.
                                    tableInCalibrationMode = false;
                                    feedback.Text = "Unable to display calibration parameters!";
                                    myLogs.addLogEntry("Unable to display calibration parameters! - " + PlatinumTools.getEntireExceptionMessage(lException), EventTypes.error);
                                }
                            });
        }

       
        /// <summary>
        /// Reply to setButton_Click: re-enables the page that the send disabled and shows success
        /// or failure according to the bool.
        /// </summary>
        public void calibrationParametersSet(Object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                IsEnabled = true;
                                if (e.myParam)
                                {
                                    feedback.Text = "Calibration parameters successfully written!";                                  
                                }
                                else
                                {
                                    feedback.Text = "Calibration parameters write failed!";
                                }
                            });
        }

        

        /// <summary>
        /// On (re)connection the link is marked up. If the page is loaded and the table is not
        /// already in calibration mode, the mode request is sent again directly, without
        /// registering expected answers in myMainProcess as calibrationPageLoaded does.
        /// </summary>
        public void socketEstablished(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                myComAccessFailed = false;

                                if (IsLoaded && !tableInCalibrationMode)
                                {
                                    myTableManager.setCalibrationMode(true);
                                }
                            });
        }

        /// <summary>
        /// Handles both a failed connection and a socket that is opening. Setting myComAccessFailed
        /// to true also clears tableInCalibrationMode through its setter, which turns the mover
        /// button red and enabled.
        /// </summary>
        public void socketClosed(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                //We are not anymore in calibration mode
                                myComAccessFailed = true;
                                // No reply can arrive on a lost link, so the page is usable again.
                                IsEnabled = true;
                            });
        }



        /// <summary>
        /// Routes ADC values by IHMhCode: 8 goes to the compression position, 12 to the compression
        /// force, 6 to SID and 1 to PanelIO. Other codes are ignored. Codes 8, 6 and 1 also arrive
        /// through tableAxisMoved, which feeds the same grids through setCurrentValue instead.
        /// </summary>
        public void ADCReceived(Object sender, HashSetArgs<AxisPositions> tab)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                HashSet<AxisPositions> lTab = tab.myParam;
                                foreach (AxisPositions lItem in lTab)
                                {
                                    if (lItem.IHMhCode == 8)
                                    {
                                        CompressionCalibration.setCurrentPositionValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 12)
                                    {
                                        CompressionCalibration.setCurrentForceValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 6)
                                    {
                                        SIDCalibration.setCurrentADCValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 1)
                                    {
                                        PanelIOCalibration.setCurrentADCValue(lItem);
                                    }
                                }
                            });
        }


        /// <summary>
        /// Routes each position to its grid by IHMhCode, using the codes of setCalibratedAxis: 0
        /// panelHF, 1 PanelIO, 2 lifter, 3 tilting, 4 column, 5 tube, 6 SID, 7 flat panel, 8
        /// compression. Unknown codes are skipped. Every matching grid is updated, visible or not.
        /// </summary>
        public void tableAxisMoved(Object sender, HashSetArgs<AxisPositions> tab)
        {

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (Refresh)delegate()
                            {
                                HashSet<AxisPositions> lTab = tab.myParam;

                                foreach (AxisPositions lItem in lTab)
                                {
                                    if (lItem.IHMhCode == 1)
                                    {
                                        PanelIOCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 0)
                                    {
                                        panelHFCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 4)
                                    {
                                        columnCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 2)
                                    {
                                        lifterCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 7)
                                    {
                                        flatPanelCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 6)
                                    {
                                        SIDCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 3)
                                    {
                                        tiltingCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 5)
                                    {
                                        tubeCalibration.setCurrentValue(lItem);
                                    }
                                    else if (lItem.IHMhCode == 8)
                                    {
                                        CompressionCalibration.setCurrentValue(lItem);
                                    }
                                    
                                }
                            });
        }
        
        
        #region Methods and variables related to the statuts and error bar
        /// <summary>
        /// The button is enabled only while tableInCalibrationMode is false, so a click retries the
        /// mode request. With the link down, only the trace is written.
        /// </summary>
        private void moverStatusButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | Calibration | Control | Retrying calibration mode switch");
            
            if (!myComAccessFailed)
            {
                myTableManager.setCalibrationMode(true);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// disposing is true only when called from Dispose(), and only then is the PlatinumProcess
        /// released. The finalizer path releases nothing, as other managed objects may already have
        /// been finalized. Any exception is logged, not thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (myMainProcess != null)
                    {
                        myMainProcess.Dispose();
                    }
                }

            }//End of try
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (Calibration) - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }//End of catch
        }


        // Use C# destructor syntax for finalization code.
        ~Calibration() {
            // Simply call Dispose(false).
            Dispose(false);
        }


        /// <summary>
        /// After releasing, GC.SuppressFinalize stops the finalizer from later running
        /// Dispose(false) on this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
