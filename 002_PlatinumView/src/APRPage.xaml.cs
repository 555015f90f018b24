/*
 * Editor page for stored protocols, each holding one generator setting set per patient size, that
 * lets a user list, create, copy, edit, delete and batch-test them against the generator. Database
 * rows reach the widgets through the synchrone_* methods; the constructor calls them once, and App
 * and CorrespondanceTables events re-run them on the dispatcher through the widgetsDependance_*
 * handlers. While a protocol is edited, the widgets show one size at a time. saveAPR copies them
 * into myProtocol.settings before the size changes, and saveEditButton_Clicked validates every
 * size before writing myProtocol through myConn. Generator feedback arrives as update events that
 * refill the widgets and set the three received flags that validation requires, and the protocol
 * test walks every stored size, advancing each time the generator reports an APR load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for APRPage.xaml
    /// Class that allows the user to interact with APR database records, linked with their associated graphical interface (APRPage)
    /// It permits to create new records, edit existing ones, extend a size's settings to all the other sizes and make some tests on them.
    /// </summary>
    public partial class APRPage : Page, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindow">Reference to the application's main window, to provide changes in user interface</param>
        public APRPage(Window1 mainWindow)
        {
            // Everything runs inside one try, so a failure during construction is logged rather
            // than thrown to the caller; the page then exists but may be only partly wired to its
            // services and events.
            try
            {
                // The throw below is caught by the catch at the end of the constructor, so a null
                // window only produces a log entry and leaves every later step in this block
                // undone.
                if (mainWindow == null)
                {
                    throw new Exception("The CommunicationTests page can't find the main window");
                }
                this.myMainWindow = mainWindow;
                // myInterface must be set before restoreWidgetsVisibility reads the widget
                // availability sets from it further down.
                this.myInterface = this.myMainWindow.getInterface();
                // Builds the controls declared in markup; every widget used after this point,
                // including those touched by the event handlers, exists only once this call
                // returns.
                InitializeComponent();

                // Two handlers on DatabaseContentChanged: one rebuilds the protocol list and table
                // APR choices, the other re-filters detectors and workstations. Both queue their
                // work on the UI thread before touching widgets.
                myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
                myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent_CorrespondanceTables);

                // SettingsChanged refreshes the collimator filter choices and the four translated
                // combo boxes; DatabaseFound reopens the connection and also refreshes the filter
                // choices.
                myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings_BDDConnection);
                myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);

                myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependence_BDDConnection);
                myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_Settings_BDDConnection);

                // SelectablesUpdated reconnects each generator selector with the current
                // selectables and re-filters detectors and workstations by the same correspondence
                // tables.
                myCorrespondanceTables.SelectablesUpdated += new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_correspondanceTables);
                myCorrespondanceTables.SelectablesUpdated += new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_BDDContent_CorrespondanceTables);
                
                restoreWidgetsVisibility();
                // Sets the workstation selector's DataContext to the page itself, so its bindings
                // resolve against the page's own properties.
                workstationSelector.DataContext = this;
                ActiveButtonsColor = (SolidColorBrush)Application.Current.FindResource("glassButtonActiveColor");

                // Scan angle and scan time lists are built here only when the table connection is
                // already initiated; otherwise they stay null until
                // tableHardwareCommunicationEstablished builds them.
                if (myTableManager.isProcessConnectionInitiated())
                {
                    initializeTomographySettings();
                }
                // The page starts in the non-tomography layout; updateModeDisplay switches it once
                // a workstation with a tomography or tomosynthesis mode is chosen.
                tomoHide1.Visibility = Visibility.Visible;
                tomoHide2.Visibility = Visibility.Visible;
                tomoSpecific.Visibility = Visibility.Collapsed;
                fluoroGroupBox.Header = "Fluoroscopy";

                //reset UI errors when getting focus
                setErrorResets(settingsStack);
                // Hooks both panel trees so that focusing any input control clears the error
                // backgrounds and status text left by the last validation.
                setErrorResets(protocolStack);

                //fill the first protocol structure, considering title, laterality and bodypart belonging to will be filled after
                myProtocol = new APRProtocol();
                // Creates one empty APR per patient type held by patientSelector at this moment;
                // setMode rebuilds the structure again whenever a new or modified protocol is
                // started.
                initProtocolsStructure();

                // Display mode hides the edit panels and shows the protocol list with its buttons.
                setMode((int)SAVE_MODE.APR_DISPLAY_MODE);

                // These buttons stay hidden until protocolListClicked finds a selection in the
                // protocol list.
                deleteCancelButton.Visibility = Visibility.Collapsed;
                saveEditButton.Visibility = Visibility.Collapsed;
                aecSelector.postMasPanel.Visibility = Visibility.Collapsed;

                lockScopyXR = false;
                isScopyActive = true;
                // Generator state is tracked through the connection events plus an initial
                // isConnected poll, so generatorReady is correct even if the connection came up
                // before this page was built.
                myGeneratorManager.GeneratorHardwareCommunicationsEstablished += new GeneratorService.GeneratorHardwareCommunicationsEstablishedHandler(generatorHardwareCommunicationsEstablished);
                myGeneratorManager.GeneratorHardwareCommunicationsFailed += new GeneratorService.GeneratorHardwareCommunicationsFailedHandler(generatorHardwareCommunicationsFailed);
                generatorReady = myGeneratorManager.isConnected();

                // The table connection is tracked the same way, feeding tableReady, which
                // checkWellFilled tests for tomography workstations.
                myTableManager.SocketConnexionEstablished += new TableService.socketConnexionEstablishedHandler(tableHardwareCommunicationEstablished);
                myTableManager.SocketConnexionFailed += new TableService.socketConnexionFailedHandler(tableHardwareCommunicationFailed);
                tableReady = myTableManager.isProcessConnectionInitiated();
                // The other console forbids (or allows again) the MAG buttons
                OtherConsoleManager.Instance.forbiddenMAGEvent += new OtherConsoleManager.forbiddenMAGEventHandler(lockMAG);
                // The database is connected last, once every handler and flag is in place, and
                // then the generator selectables are loaded into the selectors.
                synchrone_BDDConnection();
                synchrone_correspondanceTables();
            }
            catch (Exception e)
            {
                // Any exception from the steps above ends up here, with the full message chain
                // written to the log.
                myLogs.addLogEntry("APR page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e),
                    EventTypes.error);
            }
        }

        /// <summary>
        /// Every status message goes through here, so each change of a TextBlock is also written to
        /// the UI trace with a millisecond timestamp, the page name and the control name.
        /// </summary>
        private static void setTextBlockContent(TextBlock display, String message)
        {
            display.Text = message;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") +
                " | " + typeof(APRPage).Name + " | View | " + display.Name + ".Text = " + display.Text);
        }

        /// <summary>
        /// Rebuilds the scan angle and scan time lists and resets tomography values to their
        /// starting point: a step interval of 10, one slice, and each list's current element. Scan
        /// times depend on the current angle, TomoFocal times ten and TOD; with the default
        /// TomoFocal of 115 the call receives 1150. The angle widget is disabled when at most one
        /// angle exists.
        /// </summary>
        private void initializeTomographySettings()
        {
            TOD = Convert.ToUInt16(myApp.settings.defaultTomoTOD);
            scanAngles = PlatinumTools.getScanAngles();
            // Convert.ToUInt16 throws OverflowException when TomoFocal exceeds 6553, since 6554
            // times 10 is above 65535; TOD is a double and is rounded to the nearest integer with
            // ties to even, so 100.5 becomes 100 and 101.5 becomes 102.
            scanTimes = PlatinumTools.getScanTimes(scanAngles.getCurrent(), Convert.ToUInt16(TomoFocal * 10), Convert.ToUInt16(TOD));

            // The StepInterval and NbSlices setters also push the values into intervalField and
            // sliceField, and NbSlices = 1 disables the interval widget.
            StepInterval = 10;
            NbSlices = 1;
            // ScanSpeed is set before ScanAngle; the ScanAngle setter then rebuilds scanTimes for
            // that angle and calls scanTimesUpdated, which keeps ScanSpeed only if the rebuilt
            // list still contains it.
            ScanSpeed = scanTimes.getCurrent();
            ScanAngle = scanAngles.getCurrent();
            if (scanAngles.Count() <= 1)
            {
                scanAngle.Active = false;
            }
            else
            {
                scanAngle.Active = true;
            }
        }

        /// <summary>
        /// Reopens this page's database connection and then refreshes everything derived from it,
        /// in this order: collimator filters, protocol list and table APRs, detectors and
        /// workstations, translated combos, and patient types. When the database is not found
        /// nothing is refreshed and widgets keep their previous content.
        /// </summary>
        private void synchrone_BDDConnection()
        {
            //close this thread's existing database connection (if there is one)
            if (myConn != null)
            {
                // Closing before reopening keeps this page at one open connection of its own when
                // DatabaseFound fires more than once.
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }

            //if the database is installed
            if (myApp.isDatabaseFound())
            {
                //instanciate a database connection dedicated to this page's thread
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);

                synchrone_Settings_BDDConnection();
                synchrone_BDDContent();
                synchrone_BDDContent_CorrespondanceTables();

                updateComboBoxes();
                // The patient selector is connected last and set to the normal patient type, whose
                // collection initProtocolsStructure and displayPatient later iterate.
                patientSelector.connectToDB(PlatinumIDs.PatientTypes.getDBResources(myConn.getPatientTypes()));
                patientSelector.selectById(PlatinumIDs.PatientTypes.normal);
            }
        }

        /// <summary>
        /// Used by update function to update a WPF combobox without loosing the current selection
        /// </summary>
        /// <typeparam name="T">Future combo box items content's type. Can be a string object or a custom type enclosed in a string</typeparam>
        /// <param name="lastSelection">Last locally known user selection</param>
        /// <param name="combo">Combobox reference to update</param>
        private static void reselectPreviousComboBoxItem<T>(object lastSelection, ComboBox combo)
        {
            // Matches by AttachedObject value rather than by item reference, because the combo has
            // just been refilled with new item objects; the first equal item wins. A null previous
            // selection, or one no longer offered, leaves the combo's selection untouched, and the
            // previous item must be a PlatinumComboBoxItem<T> or the cast throws.
            if (lastSelection != null)
            {
                PlatinumComboBoxItem<T> p_lastSelection = (PlatinumComboBoxItem<T>)lastSelection;
                foreach (PlatinumComboBoxItem<T> item in combo.Items)
                {
                    if (p_lastSelection.AttachedObject.Equals(item.AttachedObject))
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Refills the body part, patient position, view position and laterality combos from the
        /// database; each item carries the raw database string as AttachedObject and a translated
        /// caption as Content. Each previous selection is saved before Clear and restored by value
        /// afterwards, e.g. a selected 'AP' that still exists is reselected under its new item.
        /// </summary>
        private void updateComboBoxes()
        {
            object lastSelection = bodyPartCombo.SelectedItem;
            bodyPartCombo.Items.Clear();
            PlatinumComboBoxItem<string> comboItem;
            foreach (String bodyPart in myConn.getBodyParts())
            {
                comboItem = new PlatinumComboBoxItem<string>();
                comboItem.AttachedObject = bodyPart;
                comboItem.Content = myApp.myLanguageSettings.getBodyPartTranslation(bodyPart);
                bodyPartCombo.Items.Add(comboItem);
            }
            reselectPreviousComboBoxItem<string>(lastSelection, bodyPartCombo);

            lastSelection = patientPositionCombo.SelectedItem;
            patientPositionCombo.Items.Clear();
            foreach (String patientPos in myConn.getPatientPositions())
            {
                comboItem = new PlatinumComboBoxItem<string>();
                comboItem.AttachedObject = patientPos;
                comboItem.Content = myApp.myLanguageSettings.getPatientPositionTraduction(patientPos);
                patientPositionCombo.Items.Add(comboItem);
            }
            reselectPreviousComboBoxItem<string>(lastSelection, patientPositionCombo);

            lastSelection = viewPositionCombo.SelectedItem;
            viewPositionCombo.Items.Clear();
            foreach (String viewPos in myConn.getViewPosition())
            {
                comboItem = new PlatinumComboBoxItem<string>();
                comboItem.AttachedObject = viewPos;
                comboItem.Content = myApp.myLanguageSettings.getViewPositionTraduction(viewPos);
                viewPositionCombo.Items.Add(comboItem);
            }
            reselectPreviousComboBoxItem<string>(lastSelection, viewPositionCombo);

            lastSelection = lateralityCombo.SelectedItem;
            lateralityCombo.Items.Clear();
            foreach (String lat in myConn.getLateralities())
            {
                comboItem = new PlatinumComboBoxItem<string>();
                comboItem.AttachedObject = lat;
                comboItem.Content = myApp.myLanguageSettings.getLateralityTraduction(lat);
                lateralityCombo.Items.Add(comboItem);
            }
            reselectPreviousComboBoxItem<string>(lastSelection, lateralityCombo); 
            // When the table connection is up the tomography values are also reset here, so a
            // settings change puts the scan values shown on screen back to their starting point.
            if (myTableManager.isProcessConnectionInitiated())
            {
                initializeTomographySettings();
            }
        }

        private void widgetsDependence_BDDConnection(object sender, EventArgs e)
        {
            // The event may arrive on another thread; BeginInvoke queues the refresh on the page's
            // dispatcher, which owns the controls and the dependency properties they touch.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate()
            {
                synchrone_BDDConnection();
            });
        }
        private void lockGraphyParameters(object sender, BoolEventArgs e)
        {
            // Send is the highest dispatcher priority, so lock changes from the table service are
            // applied ahead of other queued UI work. The value is written only when it differs
            // because each of these setters raises PropertyChanged on every assignment.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate()
            {
                if (this.graphyXR != e.myParam)
                {
                    this.graphyXR = e.myParam;
                }
            });
        }
        private void lockScopyParameters(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate()
            {
                if (this.lockScopyXR != e.myParam)
                {
                    this.lockScopyXR = e.myParam;
                }
            });
        }
        private void lockMAG(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate()
            {
                // Same pattern for the MAG lock raised by OtherConsoleManager, stored in
                // BELVEVEX_MAGLocked.
                if (this.BELVEVEX_MAGLocked != e.myParam)
                {
                    this.BELVEVEX_MAGLocked = e.myParam;
                }
            });
        }
        private void collimatorFilterChangeQuery(object sender, RoutedEventArgs e)
        {
            // The id is round-tripped through Int32, so a padded form is normalised before lookup,
            // e.g. '02' becomes 2 and '2' is selected. A non-numeric id throws FormatException,
            // and arguments that are not StringEventArgs give a null event_args.
            StringEventArgs event_args = e as StringEventArgs;
            Int32 newFilter = Convert.ToInt32(event_args.myParam);
            collimatorFilterSelector.selectById("" + newFilter);
        }
        /// <summary>
        /// Reconciles ScanSpeed with a freshly built scanTimes list. If the current speed is still
        /// offered, the list cursor is walked forward until it sits on that value; otherwise the
        /// list's current element becomes the speed. The speed widget is disabled when fewer than
        /// two times exist.
        /// </summary>
        private void scanTimesUpdated()
        {
            if (scanTimes.Count() >= 1)
            {
                if (!scanTimes.Contains(ScanSpeed))
                {
                    ScanSpeed = scanTimes.getCurrent();
                }
                else
                {
                    while (scanTimes.getCurrent() != ScanSpeed) scanTimes.moveNext();
                    ScanSpeed = scanTimes.getCurrent();
                }
                if (scanTimes.Count() < 2)
                {
                    scanSpeed.Active = false;
                }
                else
                {
                    scanSpeed.Active = true;
                }
            }
            else if (scanAngles != null)
            {
                // With no time available for this angle, the angle steps back one; the ScanAngle
                // setter rebuilds scanTimes for the smaller angle and calls this method again,
                // repeating until some angle yields times or movePrevious reports no earlier
                // angle.
                if (scanAngles.movePrevious()) ScanAngle = scanAngles.getCurrent();
            }
        }
        /// <summary>
        /// Walks a panel tree recursively and attaches resetErrors to GotFocus on every input-type
        /// control: text boxes, combos, buttons, toggles and the custom selectors and fields.
        /// Nested panels are descended directly, while a GroupBox is descended only when its
        /// Content is itself a Panel, so controls wrapped any other way get no handler.
        /// </summary>
        private void setErrorResets(Panel basePanel)
        {
            foreach (UIElement uielem in basePanel.Children)
            {
                if (uielem is TextBox || uielem is ComboBox || uielem is Button || uielem is System.Windows.Controls.Primitives.ToggleButton ||
                    uielem is PopupDBSelector || uielem is ExposureModeSelector || uielem is ValueField || uielem is DBResourceSelector || uielem is PopupWorkstationSelector)
                {
                    uielem.GotFocus += new RoutedEventHandler(resetErrors);
                }
                else
                {
                    Panel pan = uielem as Panel;
                    if (pan != null)
                    {
                        setErrorResets(pan);
                    }
                    else
                    {
                        GroupBox box = uielem as GroupBox;
                        if (box != null)
                        {
                            Panel panbox = box.Content as Panel;
                            if (panbox != null)
                            {
                                setErrorResets(panbox);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds or removes the generator and table handlers that matter only while the page is
        /// shown. Removing with a new delegate instance works because delegate removal compares
        /// target and method, not identity. pageLoaded and pageUnloaded call it with true and
        /// false, and each extra add without a removal would run a handler one more time per event.
        /// </summary>
        private void subscribeTempEvents(Boolean subscribe)
        {
            if (subscribe) // subsribe
            {
                myCorrespondanceTables.SystemParametersUpdated += new CorrespondanceTables.SystemParametersUpdatedHandler(systemUpdatesReceived);
                myCorrespondanceTables.RadioParametersUpdated += new CorrespondanceTables.RadioParametersUpdatedHandler(radioUpdatesReceived);
                myCorrespondanceTables.FluoroParametersUpdated += new CorrespondanceTables.FluoroParametersUpdatedHandler(fluoroUpdatesReceived);
                myCorrespondanceTables.APRLoaded += new CorrespondanceTables.APRLoadedHandler(generatorAPRLoaded);
                myTableManager.PrepPressed += new TableService.PrepPressedHandler(lockGraphyParameters);
                myTableManager.ScopyPressed += new TableService.ScopyPressedHandler(lockScopyParameters);
            }
            else // unsubscribe
            {
                myCorrespondanceTables.SystemParametersUpdated -= new CorrespondanceTables.SystemParametersUpdatedHandler(systemUpdatesReceived);
                myCorrespondanceTables.RadioParametersUpdated -= new CorrespondanceTables.RadioParametersUpdatedHandler(radioUpdatesReceived);
                myCorrespondanceTables.FluoroParametersUpdated -= new CorrespondanceTables.FluoroParametersUpdatedHandler(fluoroUpdatesReceived);
                myCorrespondanceTables.APRLoaded -= new CorrespondanceTables.APRLoadedHandler(generatorAPRLoaded);
                myTableManager.PrepPressed -= new TableService.PrepPressedHandler(lockGraphyParameters);
                myTableManager.ScopyPressed -= new TableService.ScopyPressedHandler(lockScopyParameters);
            }
        }
        /// <summary>
        /// Attaches the temporary handlers first, then, when the generator is ready, asks
        /// CorrespondanceTables to raise its current selectables again so the selectors are
        /// refreshed.
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            subscribeTempEvents(true);
            if (generatorReady)
            {
                myCorrespondanceTables.raiseCurrentSelectablesEvent();
            }
            // testGrid is hidden when currentUserIdentification is 0 and shown for any other
            // value.
            if (myApp.currentUserIdentification == 0)
            {
                testGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                testGrid.Visibility = Visibility.Visible;
            }
        }
        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            subscribeTempEvents(false);
        }
        /// <summary>
        /// Updates displayed radiography panels on the UI
        /// </summary>
        private void restoreWidgetsVisibility()
        {
            // search information concerning what radiography panels should be displayed on the UI.
            AvailabilityParameters availability = myInterface.getWidgetsVisibility();
            // Each availability set replaces the page's dependency property wholesale; this runs
            // from the constructor with the sets the main window's interface reports.
            ABSCurveAvailability = availability.ABSCurveAvailability;
            FKvAvailability = availability.FKvAvailability;
            FMaAvailability = availability.FMaAvailability;
            MaAvailability = availability.MaAvailability;
            MasAvailability = availability.MasAvailability;
            MaVisibility = availability.MaVisibility;
            MsAvailability = availability.MsAvailability;
            MsMasVisibility = availability.MsMasVisibility;
            OdAvailability = availability.OdAvailability;
            OdVisibility = availability.OdVisibility;
            PPSAvailability = availability.PPSAvailability;
        }
        /// <summary>
        /// Updates the display on the UI regarding database's content: every apr stored are shown on the display
        /// </summary>
        private void synchrone_BDDContent()
        {
            try
            {
                // Items are built before the list is cleared, so an exception during the database
                // query leaves the previous list on screen and goes to the catch below.
                HashSet<PlatinumListBoxItem> l = new HashSet<PlatinumListBoxItem>();
                PlatinumListBoxItem comboItem;
                foreach (APRProtocol protocol in myConn.getAllProtocolsSettings())
                {
                    comboItem = new PlatinumListBoxItem();
                    comboItem.Style = (Style)Application.Current.FindResource("platinumListBoxItem");
                    comboItem.AttachedObject = protocol;
                    // Each row shows 'id : englishName', for example '12 : Chest', and keeps the
                    // whole protocol as AttachedObject for later loading, deletion and testing.
                    comboItem.Content = protocol.id + " : " + protocol.englishName;
                    l.Add(comboItem);
                }
                protocolsList.Items.Clear();
                foreach (PlatinumListBoxItem p in l)
                {
                    protocolsList.Items.Add(p);
                }
                // Called with null event args to recompute the list buttons, since Clear dropped
                // any selected item.
                protocolListClicked(this, null);
                updateTableAPR();
                // Returns the page to display mode, which hides the edit panels even when a
                // protocol was being edited.
                setMode((int)SAVE_MODE.APR_DISPLAY_MODE);
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("APR editor cannot connect widgets - " + PlatinumTools.getEntireExceptionMessage(e),
                    EventTypes.error);
            }
        }

        private void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            // Database content changes are queued onto the UI thread at Normal priority before the
            // protocol list is rebuilt.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)delegate()
            {
                synchrone_BDDContent();
            });
        }

        /// <summary>
        /// Builds a fresh 'None' entry on each call; every comparison elsewhere uses its
        /// AttachedObject "-1" rather than the instance.
        /// </summary>
        private static PlatinumComboBoxItem<String> getNoTableAPR()
        {
            return new PlatinumComboBoxItem<String>() { AttachedObject = "-1", Content = "None" };
        }
        /// <summary>
        /// Updates the Table APR combobox display regarding database settings.
        /// </summary>
        private void updateTableAPR()
        {
            // The previous choice is captured before Clear; 'None' is always added first, so the
            // combo is never empty even when no workstation is resolved.
            object lastSelection = relatedTableAPR.SelectedItem;
            relatedTableAPR.Items.Clear();
            relatedTableAPR.Items.Add(getNoTableAPR());
            // Reads the workstation currently chosen in the selector, not myProtocol.examContext,
            // so the list follows the widget.
            WorkstationID wsID = workstationSelector.Selection.myId;
            Workstation ws = myConn.getWorkstationByID(wsID);
            if (ws != null)
            {
                foreach (TableConfiguration tblApr in myConn.getAllTableAPR())
                {
                    // Direct-mode table configurations are offered only to workstations whose
                    // tableMode is 1, and non-direct ones only to workstations with any other
                    // tableMode.
                    if ((tblApr.directMode && ws.myID.tableMode == 1) || (!tblApr.directMode && ws.myID.tableMode != 1)) // Check for Table mode
                    {
                        // For tomography and tomosynthesis workstations a configuration is kept
                        // only when its tube has a value equal to 0; a configuration without a
                        // tube value is skipped.
                        if (ws.myID.tableMode == PlatinumIDs.PlatinumModes.Tomography || ws.myID.tableMode == PlatinumIDs.PlatinumModes.Tomosynthesis)
                        {
                            if (!(tblApr.tube.HasValue && tblApr.tube == 0))
                            {
                                continue;
                            }
                        }
                        PlatinumComboBoxItem<String> comboItem = new PlatinumComboBoxItem<String>();
                        comboItem.AttachedObject = tblApr.id;
                        comboItem.Content = tblApr.englishName;
                        relatedTableAPR.Items.Add(comboItem);
                    }
                }
            }
            // 'None' is selected first and the previous choice then overrides it if it survived
            // the filter; a configuration dropped by a workstation change therefore falls back to
            // 'None'.
            comboBoxSelection(relatedTableAPR, getNoTableAPR().AttachedObject);
            reselectPreviousComboBoxItem<String>(lastSelection, relatedTableAPR);
        }

        /// <summary>
        /// Discards every size's settings and creates one APR per patient type offered by
        /// patientSelector, in the selector's order. Only patientType is set, and
        /// noSettingSavedYet, checkAllSizes and displayPatient tell unfilled sizes apart by the
        /// null exposureTechnique, viewPosition and patientPosition fields.
        /// </summary>
        private void initProtocolsStructure()
        {
            myProtocol.settings.Clear();
            foreach (StringResource resource in patientSelector.Collection)
            {
                APR apr = new APR();
                apr.patientType = resource.myId;
                myProtocol.settings.Add(apr);
            }
        }

        private void fillAPRWithSettings(APR name, out APR ret)
        {
            name.ABS = absSelector.Selection.myId;
            name.leftAECEnabled = aecSelector.LeftAECSelected;
            name.rightAECEnabled = aecSelector.RightAECSelected;
            name.centerAECEnabled = aecSelector.CenterAECSelected;
            name.curveABS = absCurveSelector.Selection.myId;
            name.curveRAD = transferCurveSelector.Selection.myId;
            name.doseLevel = doseLevelSelector.Selection.myId;
            name.exposureTechnique = exposureSelector.Selection;
            name.filmScreen = filmsSelector.Selection.myId;
            name.opacityDensity = Convert.ToDouble(odField.Current);
            name.fKv = Convert.ToDouble(scopyKv.Current);
            name.fMa = Convert.ToDouble(scopyMa.Current);
            name.focalSpot = focusSelector.Selection.myId;
            name.kV = Convert.ToDouble(kVField.Current);
            name.mA = Convert.ToDouble(mAField.Current);
            name.mag = magnificationSelector.Selection.myId;
            name.mas = Convert.ToDouble(mASField.Current);
            name.mode = pulseSelector.Selection.myId;
            name.ms = Convert.ToDouble(mSField.Current);
            name.PPS = Convert.ToDouble(scopyPPS.Current);
            name.collimatorFilter = collimatorFilterSelector.Selection.myId;
            // Convert.ToBoolean turns a null IsChecked into false, so an indeterminate toggle is
            // stored as off.
            name.collimatorAutomaticMode = Convert.ToBoolean(collimatorModeButton.IsChecked);
            // The 'None' entry is stored as a null tableAPRid rather than "-1"; displayPatient
            // maps a null or empty id back to 'None'.
            PlatinumComboBoxItem<String> item = (PlatinumComboBoxItem<String>)relatedTableAPR.SelectedItem;
            if (!item.AttachedObject.Equals(getNoTableAPR().AttachedObject))
            {
                name.tableAPRid = item.AttachedObject;
            }
            else
            {
                name.tableAPRid = null;
            }
            PlatinumComboBoxItem<String> it = (PlatinumComboBoxItem<String>)patientPositionCombo.SelectedItem;
            name.patientPosition = it.AttachedObject;
            String txt = "";
            if (!txt.Equals(this.positionDetailsInstructions))
            {
                name.patientPositionDetails = txt;
            }
            PlatinumComboBoxItem<String> itt = (PlatinumComboBoxItem<String>)viewPositionCombo.SelectedItem;
            name.viewPosition = itt.AttachedObject;
            name.gridPresence = Convert.ToBoolean(gridPresentButton.IsChecked);
            name.collimatorXAperture = this.CollimatorX;
            name.collimatorYAperture = this.CollimatorY;
            // The iris aperture is stored as text; a null CollimatorIris concatenates to an empty
            // string, which displayPatient turns back into null.
            name.collimatorIrisAperture = "" + this.CollimatorIris;
            name.scanInterval = new UnitValue(this.StepInterval, Units.Instance.mm);
            name.scanAngle = new UnitValue(this.ScanAngle, Units.Instance.degrees);
            // ScanSpeed is persisted as scanLength in seconds, while NbSlices is stored as a plain
            // count.
            name.scanLength = new UnitValue(this.ScanSpeed, Units.Instance.s);
            name.nbScans = this.NbSlices;
            name.initialTOD = new UnitValue(this.TOD, Units.Instance.mm);
            name.tomofocal = new UnitValue(this.TomoFocal, Units.Instance.cm);
            ret = name;
        }

        /// <summary>
        /// True when no size other than patientToExclude has an exposure technique yet. Example:
        /// sizes A, B and C with only A filled; excluding A returns true, excluding B returns false
        /// because A is filled.
        /// </summary>
        private Boolean noSettingSavedYet(String patientToExclude)
        {
            foreach (APR apr in myProtocol.settings)
            {
                if (!apr.patientType.Equals(patientToExclude) && apr.exposureTechnique != null) return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the shown widgets, then stores them for patientID. When propagateIfPossible is
        /// set and no other size holds settings yet, saveAsDefault copies the widgets into every
        /// size, so the first size filled seeds the others; otherwise only the entry with that
        /// patient type is overwritten. Returns false without storing anything when validation
        /// fails.
        /// </summary>
        private Boolean saveAPR(String patientID, Boolean propagateIfPossible)
        {
            if (checkWellFilled())
            {
                if (noSettingSavedYet(patientID) && propagateIfPossible)
                {
                    saveAsDefault();
                }
                else
                {
                    foreach (APR apr in myProtocol.settings)
                    {
                        if (apr.patientType.Equals(patientID))
                        {
                            // A fresh APR is filled from the widgets and merged into the matching
                            // entry, so only that patient type's stored settings change.
                            APR natanael = new APR();
                            fillAPRWithSettings(natanael, out natanael);
                            apr.fill(natanael);
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the detector and workstation selectors from the database, keeping only choices
        /// the correspondence tables allow. An imager is offered when it has at least one
        /// workstation and at least one of those is selectable; the selected detector's
        /// workstations are then loaded and the layout adjusted for the selected one. Nothing
        /// happens until the correspondence tables are complete.
        /// </summary>
        private void synchrone_BDDContent_CorrespondanceTables()
        {
            try
            {
                //Get states of user selection
                if (myCorrespondanceTables.isComplete())
                {
                    ObservableCollection<String> validImagers = new ObservableCollection<String>();
                    foreach (String imager in myConn.getImagers())
                    {
                        Int32 id = PlatinumIDs.PlatinumImagers.getImager(imager);
                        Workstations workstationOf = myConn.getWorkstationsByImager(id, false);

                        if (workstationOf.Count() > 0)
                        {
                            HashSet<WorkstationID> validWorkstation = myCorrespondanceTables.getSelectableWS(workstationOf);
                            if (validWorkstation.Count() > 0)
                            {
                                validImagers.Add(imager);
                            }
                        }
                    }
                    // With no valid imager the detector selector keeps the resources it had
                    // before.
                    if (validImagers.Count() > 0)
                    {
                        StringResources imagersCollection = PlatinumIDs.PlatinumImagers.getDBResources(validImagers);
                        detectorSelector.connectToDB(imagersCollection);
                    }
                    if (this.myCorrespondanceTables.isComplete() && myConn != null && detectorSelector.Selection != null)
                    {
                        Workstations workstationOfImager = myConn.getWorkstationsByImager(Convert.ToInt32(detectorSelector.Selection.myId), false);
                        workstationSelector.connectToDB(workstationOfImager, myCorrespondanceTables.getSelectableWS(workstationOfImager));
                        Workstation selectedWS = myConn.getWorkstationByID(workstationSelector.Selection.myId);
                        if (selectedWS != null)
                        {
                            // Passing null as the old mode makes updateModeDisplay rebuild the
                            // table APR list unconditionally.
                            updateModeDisplay(selectedWS.myID.tableMode, null);
                        }
                    }
                    else
                    {
                        myLogs.addLogEntry("Cannot connect widgets if Correspondance tables are not filled!",
                            EventTypes.error);
                    }
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to handle BDD update (apr page) - " +
                    PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        private void widgetsDependance_BDDContent_CorrespondanceTables(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)delegate()
            {
                synchrone_BDDContent_CorrespondanceTables();
            });
        }
        private void widgetsDependance_correspondanceTables(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)delegate()
            {
                synchrone_correspondanceTables();
            });
        }
        /// <summary>
        /// Reconnects each generator-parameter selector to its full database resource list together
        /// with the subset currently selectable on the generator. The curve list feeds two
        /// selectors, transfer curve and ABS curve, each with its own selectable subset.
        /// </summary>
        private void synchrone_correspondanceTables()
        {
            GeneratorSelectables choices = this.myCorrespondanceTables.getCurrentSelectables();
            filmsSelector.connectToDB(PlatinumIDs.FilmScreens.getDBResources(myConn.getFilmScreens()), choices.filmScreensSelectables);
            exposureSelector.connectToDB(myConn.getExposureTechniques(), choices.exposureTechniqueSelectables);
            focusSelector.connectToDB(PlatinumIDs.FocalSpots.getDBResources(myConn.getFocalSpots()), choices.focalSpotsSelectables);
            magnificationSelector.connectToDB(PlatinumIDs.Magnifications.getDBResources(myConn.getMagnifications()), choices.magSelectables);
            pulseSelector.connectToDB(PlatinumIDs.ScopyModes.getDBResources(myConn.getScopyModes()), choices.scopyModesSelectables);
            absSelector.connectToDB(PlatinumIDs.ScopyABS.getDBResources(myConn.getABS()), choices.absSelectables);
            transferCurveSelector.connectToDB(PlatinumIDs.Curves.getDBResources(myConn.getCurves()), choices.toRadCurveSelectables);
            doseLevelSelector.connectToDB(PlatinumIDs.Doses.getDBResources(myConn.getDoseLevels()), choices.doseLevelSelectables);
            absCurveSelector.connectToDB(PlatinumIDs.Curves.getDBResources(myConn.getCurves()), choices.absCurveSelectables);
            // Compared first because the isScopyActive setter raises PropertyChanged on every
            // assignment.
            if(this.isScopyActive != choices.scopyActive)
            {
                this.isScopyActive = choices.scopyActive;
            }
        }
        private void widgetsDependance_Settings_BDDConnection(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)delegate()
            {
                synchrone_Settings_BDDConnection();
            });
        }
        /// <summary>
        /// Filter choices combine the database list with a selectable subset derived from the
        /// application settings, so this runs on SettingsChanged as well as DatabaseFound.
        /// </summary>
        private void synchrone_Settings_BDDConnection()
        {
            HashSet<String> filters = PlatinumTools.getCollimatorFiltersSelectables(this.myApp.settings);
            collimatorFilterSelector.connectToDB((StringResources)PlatinumIDs.CollimatorFilters.getFilterResources(myConn.getCollimatorFilters()),
                filters);
        }
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, (Refresh)delegate()
            {
                synchrone_Settings();
            });
        }
        private void synchrone_Settings()
        {
            // A settings change only needs the translated combo captions rebuilt here.
            updateComboBoxes();
        }

        /// <summary>
        /// Switching sizes first stores the shown widgets into the current size, with propagation
        /// allowed, and then displays the new size. If the shown settings do not validate the user
        /// is asked: Yes shows the new size without storing the shown values, No reselects the
        /// current size and puts a request in front of the status text.
        /// </summary>
        private void patientChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs args = e as StringEventArgs;
            String newPatient = args.myParam;
            String currentPatient = patientSelector.Selection.myId;
            if (saveAPR(currentPatient, true))
            {
                displayPatient(newPatient);
            }
            else
            {
                ErrorWindow win = new ErrorWindow(ErrorWindow.Buttons.YesNo,
                ErrorWindow.Icons.Attention, "Current patient type settings are not complete. Changing patient type will cancel each current patient type settings. Do you want to continue ?", "Current patient type settings", 5);
                // The callback runs later, when the popup is answered; newPatient and
                // currentPatient are captured by the closure at the moment of the request.
                win.ResultAvailable += delegate(Object p_win, IntEventArgs result)
                {
                    if (result.myParam == ErrorWindow.Results.Yes)
                    {
                        displayPatient(newPatient);
                    }
                    else
                    {
                        patientSelector.selectById(currentPatient);
                        setTextBlockContent(resultLabel, "Please first fill correctly this patient type settings" + this.resultLabel.Text);
                    }
                };
                PopupWindowsManager.Instance.displayWindow(win);
            }
        }
        /// <summary>
        /// Loads one size's stored settings into the widgets. A size counts as filled when
        /// patientPosition is set: collimator, filter, grid, positions and table APR are restored,
        /// generator parameters are sent back through restoreAPR when connected, and tomography
        /// values are restored for tomography or tomosynthesis contexts with a slice count. An
        /// unfilled size only clears the three position combos.
        /// </summary>
        private void displayPatient(String patientId)
        {
            try
            {
                // Error highlights and the status text from the previous size are cleared first.
                fillAllBackgroundsWithWhite();
                if (myCorrespondanceTables != null)
                {
                    foreach (APR settings in myProtocol.settings)
                    {
                        if (settings.patientType.Equals(patientId))
                        {
                            if (settings.patientPosition != null)
                            {
                                CollimatorX = Convert.ToUInt16(settings.collimatorXAperture);
                                CollimatorY = Convert.ToUInt16(settings.collimatorYAperture);
                                // An empty or null iris string becomes a null CollimatorIris,
                                // matching how fillAPRWithSettings writes it.
                                if (!String.IsNullOrEmpty(settings.collimatorIrisAperture))
                                    CollimatorIris = Convert.ToUInt16(settings.collimatorIrisAperture);
                                else CollimatorIris = null;
                                collimatorFilterSelector.selectById(settings.collimatorFilter);
                                collimatorModeButton.IsChecked = settings.collimatorAutomaticMode;
                                gridPresentButton.IsChecked = settings.gridPresence;
                                comboBoxSelection(viewPositionCombo, settings.viewPosition);
                                comboBoxSelection(patientPositionCombo, settings.patientPosition);
                                if (String.IsNullOrEmpty(settings.tableAPRid))
                                {
                                    comboBoxSelection(relatedTableAPR, getNoTableAPR().AttachedObject);
                                }
                                else
                                {
                                    comboBoxSelection(relatedTableAPR, settings.tableAPRid);
                                }
                                // Generator values are not written into the widgets here; the kV,
                                // mA and fluoro fields change only when restoreAPR leads to radio
                                // and fluoro updates, so without a connection they keep what they
                                // showed.
                                if (myGeneratorManager.isConnected())
                                {
                                    myCorrespondanceTables.restoreAPR(settings, myProtocol.examContext);
                                }
                                if ((myProtocol.examContext.tableMode == PlatinumIDs.PlatinumModes.Tomography ||
                                    myProtocol.examContext.tableMode == PlatinumIDs.PlatinumModes.Tomosynthesis) && settings.nbScans.HasValue)
                                {
                                    // Each stored UnitValue is converted with ConvertToUnit into
                                    // the same units fillAPRWithSettings wrote before narrowing to
                                    // the widget's type.
                                    StepInterval = Convert.ToUInt16(PlatinumTools.ConvertToUnit(settings.scanInterval, Units.Instance.mm));
                                    // Setting ScanAngle rebuilds scanTimes, so ScanSpeed is
                                    // assigned after it to select within the list for the restored
                                    // angle.
                                    ScanAngle = Convert.ToUInt16(PlatinumTools.ConvertToUnit(settings.scanAngle, Units.Instance.degrees));
                                    this.ScanSpeed = PlatinumTools.ConvertToUnit(settings.scanLength, Units.Instance.s, 1);
                                    this.NbSlices = Convert.ToUInt16(settings.nbScans);
                                    this.TOD = PlatinumTools.ConvertToUnit(settings.initialTOD, Units.Instance.mm);
                                    this.TomoFocal = Convert.ToUInt32(PlatinumTools.ConvertToUnit(settings.tomofocal, Units.Instance.cm));
                                }
                            }
                            else 
                            {
                                viewPositionCombo.SelectedIndex = -1;
                                patientPositionCombo.SelectedIndex = -1;
                                relatedTableAPR.SelectedIndex = -1;
                            }
                            // The selector is set last so it names the size now shown, even when
                            // the change came from code.
                            patientSelector.selectById(patientId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to display this patient size!" + 
                    PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                // Falls back to the size still selected in the selector so the widgets show
                // consistent values; the status message still names the size that failed.
                if (patientSelector.Selection !=  null && !patientSelector.Selection.myId.Equals(patientId))
                    displayPatient(patientSelector.Selection.myId);
                setTextBlockContent(resultLabel, "Unable to display " + patientId + " patient size!");
            }
        }

        /// <summary>
        /// Selects the item whose AttachedObject equals toSelect; with no break, the last equal
        /// item wins. A null toSelect or no match leaves the selection unchanged, and every item
        /// must be a PlatinumComboBoxItem&lt;T&gt; for the loop cast to succeed.
        /// </summary>
        private static void comboBoxSelection<T>(ComboBox combo, T toSelect)
        {
            if (toSelect != null)
            {
                foreach (PlatinumComboBoxItem<T> item in combo.Items)
                {
                    T attached = item.AttachedObject;
                    if (attached.Equals(toSelect))
                    {
                        combo.SelectedItem = item;
                    }
                }
            }
        }

        private void increaseKv(object sender, RoutedEventArgs e)
        {
            // The kV, fluoro kV, mA, fluoro mA, mAs and ms buttons only forward to
            // CorrespondanceTables, passing true for the double-step buttons and false for single
            // steps. The shown values change only through the radio and fluoro update handlers.
            this.myCorrespondanceTables.increaseKv(false);
        }
        private void doubleIncreaseKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseKv(true);
        }

        private void decreaseKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseKv(false);
        }
        private void doubleDecreaseKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseKv(true);
        }

        private void increaseFKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseFKv(false);
        }
        private void doubleIncreaseFKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseFKv(true);
        }

        private void decreaseFKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseFKv(false);
        }
        private void doubleDecreaseFKv(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseFKv(true);
        }

        private void increaseMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseMa(false);
        }
        private void doubleIncreaseMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseMa(true);
        }

        private void decreaseMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseMa(false);
        }
        private void doubleDecreaseMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseMa(true);
        }

        private void increaseFMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseFMa(false);
        }
        private void doubleIncreaseFMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseFMa(true);
        }
        private void decreaseFMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseFMa(false);
        }
        private void doubleDecreaseFMa(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseFMa(true);
        }

        private void increaseMas(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseMas(false);
        }
        private void doubleIncreaseMas(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseMas(true);
        }

        private void decreaseMas(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseMas(false);
        }
        private void doubleDecreaseMas(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseMas(true);
        }

        private void increaseMs(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseMs(false);
        }
        private void doubleIncreaseMs(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.increaseMs(true);
        }

        private void decreaseMs(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseMs(false);
        }
        private void doubleDecreaseMs(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseMs(true);
        }

        private void increaseOD(object sender, RoutedEventArgs e)
        {
            // The OD buttons pass the density currently shown in odField instead of a step flag.
            this.myCorrespondanceTables.increaseOD(Convert.ToDouble(odField.Current));
        }
        private void decreaseOD(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreaseOD(Convert.ToDouble(odField.Current));
        }
        private void doubleDecreaseOD(object sender, RoutedEventArgs e)
        {
        }
        private void doubleIncreaseOD(object sender, RoutedEventArgs e)
        {
        }

        private void increasePPS(object sender, RoutedEventArgs e)
        {
            // PPS steps take no argument and have no double-step variant with an effect.
            this.myCorrespondanceTables.increasePPS();
        }
        private void decreasePPS(object sender, RoutedEventArgs e)
        {
            this.myCorrespondanceTables.decreasePPS();
        }
        private void doubleDecreasePPS(object sender, RoutedEventArgs e)
        {
        }
        private void doubleIncreasePPS(object sender, RoutedEventArgs e)
        {
        }

        private void fluoroDoseChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            // Selector change requests are forwarded as received; the selectors are set again from
            // the update handlers when the correspondence tables report new values.
            myCorrespondanceTables.fluoroDoseChangeQuery(receivedInfo);
        }

        private void exposureTechniqueChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.exposureTechniqueChangeQuery(receivedInfo);
        }

        public void detectorChangeQuery(object sender, RoutedEventArgs e)
        {
            // Selects the detector, reloads the workstation selector with that imager's
            // workstations filtered by the correspondence tables, and adjusts the layout for the
            // selected workstation with no old mode, which rebuilds the table APR list. A
            // non-numeric detector id makes Convert.ToInt32 throw.
            StringEventArgs args = e as StringEventArgs;
            detectorSelector.selectById(args.myParam);
            Workstations workstationOfImager = myConn.getWorkstationsByImager(Convert.ToInt32(args.myParam), false);
            workstationSelector.connectToDB(workstationOfImager, myCorrespondanceTables.getSelectableWS(workstationOfImager));
            Workstation selectedWS = myConn.getWorkstationByID(workstationSelector.Selection.myId);
            if (selectedWS != null)
            {
                updateModeDisplay(selectedWS.myID.tableMode, null);
            }
        }

        public void workstationChangeQuery(object sender, RoutedEventArgs e)
        {
            // Compares the requested workstation with the one resolved from
            // myProtocol.examContext. A different generator workstation id needs confirmation,
            // because accepting resets every size through initProtocolsStructure; otherwise the
            // switch is applied at once.
            ObjectEventArgs<WorkstationID> args = e as ObjectEventArgs<WorkstationID>;
            Workstation oldWS = null;
            if (myProtocol != null && myProtocol.examContext != null)
            {
                oldWS = myConn.getWorkstationByID(myProtocol.examContext);
            }
            // Confirmation is asked only when an exam context resolves to a workstation whose
            // geneID differs; a new protocol with no exam context goes straight to the other
            // branch.
            if (oldWS != null && oldWS.myID.geneID != args.myParam.geneID)
            {
                // Requires user confirmation to switch to new workstation
                ErrorWindow win = new ErrorWindow(ErrorWindow.Buttons.YesNo,
                ErrorWindow.Icons.Attention, "Changing to this protocol workstation will reset all your protocol settings. Do you want to continue?", "Workstation selection", 5);
                win.ResultAvailable += delegate(Object p_win, IntEventArgs result)
                {
                    if (result.myParam == ErrorWindow.Results.Yes)
                    {
                        myCorrespondanceTables.workstationChangeQuery(Convert.ToByte(args.myParam.geneID));
                        workstationSelector.selectById(args.myParam);
                        this.myProtocol.examContext = new ImagerExamID(args.myParam, Convert.ToInt32(detectorSelector.Selection.myId));
                        updateModeDisplay(args.myParam.tableMode, oldWS.myID.tableMode);
                        initProtocolsStructure();
                    }
                    else
                    {
                        // On No the selector is set again to its own current selection.
                        WorkstationID newWs = workstationSelector.Selection.myId;
                        workstationSelector.selectById(newWs);
                    }
                };
                PopupWindowsManager.Instance.displayWindow(win);
            }
            else // Simple User interaction on available workstations
            {
                Byte newWS = Convert.ToByte(args.myParam.geneID);
                // The generator is asked to switch only when the id differs from the workstation
                // in the last system parameters, so reselecting the active workstation sends
                // nothing. Convert.ToByte throws OverflowException for a geneID above 255.
                if (newWS != Convert.ToByte(CorrespondanceTables.Instance.lastSystemParameters.Workstation))
                {
                    myCorrespondanceTables.workstationChangeQuery(newWS);
                }
                workstationSelector.selectById(args.myParam);
                // The detector selection is read here, so a detector must be chosen for
                // Convert.ToInt32 to succeed.
                this.myProtocol.examContext = new ImagerExamID(args.myParam, Convert.ToInt32(detectorSelector.Selection.myId));
                if (oldWS != null)
                {
                    updateModeDisplay(args.myParam.tableMode, oldWS.myID.tableMode);
                }
                else
                {
                    updateModeDisplay(args.myParam.tableMode, null);
                }
            }
        }
        private void speedDecrease(object sender, RoutedEventArgs e)
        {
            // Speed and angle buttons move the list cursor and copy the value only when the move
            // succeeded, so at either end of a list nothing changes.
            if (this.scanTimes.movePrevious())
            {
                this.ScanSpeed = this.scanTimes.getCurrent();
            }
        }

        private void speedIncrease(object sender, RoutedEventArgs e)
        {
            if (this.scanTimes.moveNext())
            {
                this.ScanSpeed = this.scanTimes.getCurrent();
            }
        }
        private void intervalIncrease(object sender, RoutedEventArgs e)
        {
            // The step interval stays within 1 to 200; the fast buttons step by 2 only if the
            // result stays inside, so from 199 a fast increase does nothing while a single
            // increase reaches 200.
            if (this.StepInterval < 200) this.StepInterval += 1;
        }

        private void intervalDecrease(object sender, RoutedEventArgs e)
        {
            if (this.StepInterval > 1) this.StepInterval -= 1;
        }
        private void intervalFastIncrease(object sender, RoutedEventArgs e)
        {
            if (this.StepInterval + 2 <= 200) this.StepInterval += 2;
        }

        private void intervalFastDecrease(object sender, RoutedEventArgs e)
        {
            if (this.StepInterval - 2 >= 1) this.StepInterval -= 2;
        }


        private void sliceIncrease(object sender, RoutedEventArgs e)
        {

            // The slice count is capped at 10; this increment is queued on the dispatcher at
            // Normal priority, while sliceDecrease applies at once.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate()
            {
                if (this.NbSlices < 10)
                {
                    this.NbSlices += 1;
                }
            });
        }

        private void sliceDecrease(object sender, RoutedEventArgs e)
        {
            // At least one slice always remains.
            if (this.NbSlices > 1)
            {
                this.NbSlices -= 1;
            }
        }

        private void angleIncrease(object sender, RoutedEventArgs e)
        {
            if (this.scanAngles.moveNext())
            {
                this.ScanAngle = this.scanAngles.getCurrent();
            }
        }

        private void angleDecrease(object sender, RoutedEventArgs e)
        {
            if (this.scanAngles.movePrevious())
            {
                this.ScanAngle = this.scanAngles.getCurrent();
            }
        }

        private void updateModeDisplay(Int32 WSNewMode, Int32? WSOldMode)
        {
            // Switches the layout by the new workstation mode: tomography shows tomoSpecific and
            // tomosynthesisHide, tomosynthesis shows tomoSpecific but collapses tomosynthesisHide,
            // and any other mode restores the fluoroscopy layout. The group box header names the
            // mode in each case.
            if (WSNewMode == PlatinumIDs.PlatinumModes.Tomography)
            {
                this.tomoHide1.Visibility = Visibility.Collapsed;
                this.tomoHide2.Visibility = Visibility.Collapsed;
                this.tomoSpecific.Visibility = Visibility.Visible;
                this.tomosynthesisHide.Visibility = Visibility.Visible;
                this.fluoroGroupBox.Header = "Tomography";
            }
            else if (WSNewMode == PlatinumIDs.PlatinumModes.Tomosynthesis)
            {
                this.tomoHide1.Visibility = Visibility.Collapsed;
                this.tomoHide2.Visibility = Visibility.Collapsed;
                this.tomoSpecific.Visibility = Visibility.Visible;
                this.tomosynthesisHide.Visibility = Visibility.Collapsed;
                this.fluoroGroupBox.Header = "Tomosynthesis";
            }
            else //WS_RADIO or WS_RADIOSCOPIC
            {
                this.tomoHide1.Visibility = Visibility.Visible;
                this.tomoHide2.Visibility = Visibility.Visible;
                this.tomoSpecific.Visibility = Visibility.Collapsed;
                this.fluoroGroupBox.Header = "Fluoroscopy";
            }

            // Rebuilds the table APR list when a mode change can alter which configurations
            // updateTableAPR keeps. With no old mode it always rebuilds; a move between mode 1 and
            // any other mode also rebuilds, because the directMode filter flips.
            if (!WSOldMode.HasValue ||
                (WSNewMode == 1) != (WSOldMode == 1)
                || (WSNewMode != PlatinumIDs.PlatinumModes.Tomography && WSNewMode != PlatinumIDs.PlatinumModes.Tomosynthesis) &&
                WSOldMode == PlatinumIDs.PlatinumModes.Tomography
                || WSOldMode == PlatinumIDs.PlatinumModes.Tomosynthesis
                || (WSNewMode == PlatinumIDs.PlatinumModes.Tomography || WSNewMode == PlatinumIDs.PlatinumModes.Tomosynthesis) &&
                (WSOldMode != PlatinumIDs.PlatinumModes.Tomography && WSOldMode != PlatinumIDs.PlatinumModes.Tomosynthesis))
            {
                this.updateTableAPR();
            }
        }

        private void absCurveChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.absCurveChangeQuery(receivedInfo);
        }

        private void fluoroToRadCurveChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.fluoroToRadCurveChangeQuery(receivedInfo);
        }

        private void filmScreenChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.filmScreenChangeQuery(receivedInfo);
        }

        private void focalSpotChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.focalSpotChangeQuery(receivedInfo);
        }
        private void AECFieldsChangeQuery(object sender, RoutedEventArgs e)
        {
            // AEC field requests carry AECEventArgs rather than a string id.
            AECEventArgs receivedInfo = e as AECEventArgs;
            myCorrespondanceTables.AECFieldsChangeQuery(receivedInfo);
        }

        private void magnificationChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.magnificationChangeQuery(receivedInfo);
        }

        private void absChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.absChangeQuery(receivedInfo);
        }

        private void pulseChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs receivedInfo = e as StringEventArgs;
            myCorrespondanceTables.pulseChangeQuery(receivedInfo);
        }

        private void lockChangeQuery(object sender, RoutedEventArgs e)
        {
            // Lock requests carry a Boolean rather than a string id.
            BoolEventArgs receivedInfo = e as BoolEventArgs;
            myCorrespondanceTables.lockChangeQuery(receivedInfo);
        }

        private void radioUpdatesReceived(object sender, ObjectEventArgs<RadioSettingsUpdates> updates)
        {
            // Writes the generator's radiography values into the widgets on the UI thread at Send
            // priority. AEC field toggles change only when the update carries an AEC selection.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate()
            {
                RadioSettingsUpdates radiosettings = updates.myParam;

                this.kVField.Current = radiosettings.kVp;
                this.mAField.Current = radiosettings.mA;
                this.mSField.Current = radiosettings.ms;
                this.mASField.Current = radiosettings.mAs;
                this.odField.Current = radiosettings.AECDensity;
                this.exposureSelector.selectById(radiosettings.ExposureTechnic);
                this.focusSelector.selectById(radiosettings.FocusSelection);
                this.lockSelector.Selection = radiosettings.AECLock;
                this.filmsSelector.selectById(radiosettings.AECFilmscreen);
                if (radiosettings.AECFieldSelection != null)
                {
                    AECFields fields = radiosettings.AECFieldSelection;
                    this.aecSelector.LeftAECSelected = fields.leftAEC;
                    this.aecSelector.RightAECSelected = fields.rightAEC;
                    this.aecSelector.CenterAECSelected = fields.centerAEC;
                }
                // radioReceived, fluoroReceived and systemReceived must all be true before
                // checkIfAllReceived lets checkWellFilled or checkAllSizes succeed.
                this.radioReceived = true;
            });
        }
        private void systemUpdatesReceived(object sender, ObjectEventArgs<SystemSettingsUpdates> updates)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate()
            {
                // System updates are not displayed; only their arrival is recorded.
                this.systemReceived = true;
            });
        }
        private void fluoroUpdatesReceived(object sender, ObjectEventArgs<FluoroSettingsUpdates> updates)
        {
            // Fluoro updates run at Normal priority, after any Send-priority radio and lock
            // updates already queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate()
            {
                FluoroSettingsUpdates fluoroSettings = updates.myParam;
                this.pulseSelector.selectById(fluoroSettings.Mode);
                this.absSelector.selectById(fluoroSettings.ABS);
                this.magnificationSelector.selectById(fluoroSettings.Magnification);
                this.scopyPPS.Current = fluoroSettings.PPS;
                this.scopyKv.Current = fluoroSettings.kVp;
                this.scopyMa.Current = fluoroSettings.mA;
                this.absCurveSelector.selectById(fluoroSettings.ABSCurve);
                this.transferCurveSelector.selectById(fluoroSettings.FluoroToRadkVCurveTransfert);
                this.doseLevelSelector.selectById(fluoroSettings.DoseLevel);
                this.fluoroReceived = true;
            });
        }

        private void addAPRButton_Click(object sender, RoutedEventArgs e)
        {
            // New mode starts from blank fields and empty detector and workstation selections.
            setMode((int)SAVE_MODE.NEW_APR_MODE);
        }
        private void addAPRButtonUsingExisting_Click(object sender, RoutedEventArgs e)
        {
            // The copy mode keeps the fields, and the selected protocol is then loaded as the
            // starting point for a new one.
            setMode((int)SAVE_MODE.NEW_ADVANCED_APR_MODE);
            loadSelectedProtocolStructure();
        }

        /// <summary>
        /// Used to load a selected protocol from DB into the edition panels (mode transition to edition mode)
        /// </summary>
        private void loadSelectedProtocolStructure()
        {
            // Only a single selection is loaded; with none or several selected nothing changes.
            if (protocolsList.SelectedItems != null && protocolsList.SelectedItems.Count == 1)
            {
                PlatinumListBoxItem it = (PlatinumListBoxItem)protocolsList.SelectedItem;
                // The edited protocol is built through APRProtocol's constructor from the list
                // item's protocol, and the normal size is shown first.
                myProtocol = new APRProtocol((APRProtocol)it.AttachedObject);
                displayPatient(PlatinumIDs.PatientTypes.normal);
                APRName.Text = myProtocol.englishName;
                protocolIDLabel.Text = myProtocol.id + "";
                comboBoxSelection(lateralityCombo, myProtocol.laterality);
                comboBoxSelection(bodyPartCombo, myProtocol.bodyPartIdBelongsTo);
                bodyPartCombo.Visibility = Visibility.Visible;
                bodyPartLabel.Visibility = Visibility.Visible;
                // The previous workstation is captured before the selectors are reloaded so
                // updateModeDisplay can compare old and new modes; a geneID of 0 is treated as
                // having no previous workstation.
                WorkstationID oldWSID = this.workstationSelector.Selection.myId;
                this.detectorSelector.selectById(myProtocol.examContext.myImager + "");
                Workstations workstationOfImager = myConn.getWorkstationsByImager(myProtocol.examContext.myImager, false);
                workstationSelector.connectToDB(workstationOfImager, myCorrespondanceTables.getSelectableWS(workstationOfImager));
                this.workstationSelector.selectById(myProtocol.examContext);
                Workstation selectedWS = myConn.getWorkstationByID(workstationSelector.Selection.myId);
                if (selectedWS != null)
                {
                    if (oldWSID.geneID == 0)
                    {
                        updateModeDisplay(myProtocol.examContext.tableMode, null);
                    }
                    else
                    {
                        updateModeDisplay(myProtocol.examContext.tableMode, oldWSID.tableMode);
                    }
                }
            }
        }

        private void saveEditButton_Clicked(object sender, RoutedEventArgs e)
        {
            // One button serves as Save in the new and modify modes and as Edit in the display and
            // selected modes. Saving stores the shown size without propagation, then validates
            // every size; && short-circuits, so checkAllSizes runs only once the shown size is
            // valid. New protocols are added, modified ones updated, and the list is reloaded.
            if (myMode == (int)SAVE_MODE.NEW_APR_MODE || myMode == (int)SAVE_MODE.NEW_ADVANCED_APR_MODE)
            {
                String p_patient = patientSelector.Selection.myId;
                // Check APRs of the current patient type
                if (saveAPR(p_patient, false) && checkAllSizes())
                {
                    fillProtocolGenericSettings();
                    try
                    {
                        myConn.addProtocol(myProtocol);
                        reloadAfterSaved();
                    }
                    catch (Exception ee)
                    {
                        setTextBlockContent(resultLabel, "Failed to save protocol - " + ee.Message);
                        myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ee), EventTypes.error);
                    }
                }
            }
            else if (myMode == (int)SAVE_MODE.APR_DISPLAY_MODE || myMode == (int)SAVE_MODE.APR_SELECTED_MODE)
            {
                // setMode blanks the fields and creates a fresh myProtocol for modify mode, so the
                // selected protocol is loaded after it, not before.
                setMode((int)SAVE_MODE.APR_MODIFY_MODE);
                loadSelectedProtocolStructure();
            }
            else if (myMode == (int)SAVE_MODE.APR_MODIFY_MODE)
            {
                String p_patient = patientSelector.Selection.myId;
                // Check APRs of the current patient type
                if (saveAPR(p_patient, false) && checkAllSizes())
                {
                    fillProtocolGenericSettings();
                    try
                    {
                        myConn.updateProtocol(myProtocol);
                        reloadAfterSaved();
                    }
                    catch (Exception ee)
                    {
                        setTextBlockContent(resultLabel, "Failed to update protocol - " + ee.Message);
                        myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ee), EventTypes.error);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the protocol list the same way synchrone_BDDContent does, hides the edit and
        /// delete buttons, returns to display mode and asks the application to reload the database.
        /// </summary>
        private void reloadAfterSaved()
        {
            HashSet<PlatinumListBoxItem> l = new HashSet<PlatinumListBoxItem>();
            PlatinumListBoxItem comboItem;
            foreach (APRProtocol protocol in myConn.getAllProtocolsSettings())
            {
                comboItem = new PlatinumListBoxItem();
                comboItem.Style = (Style)Application.Current.FindResource("platinumListBoxItem");
                comboItem.AttachedObject = protocol;
                comboItem.Content = protocol.id + " : " + protocol.englishName;
                l.Add(comboItem);
            }
            protocolsList.Items.Clear();
            foreach (PlatinumListBoxItem p in l)
            {
                protocolsList.Items.Add(p);
            }
            saveEditButton.Visibility = Visibility.Collapsed;
            deleteCancelButton.Visibility = Visibility.Collapsed;
            setMode((int)SAVE_MODE.APR_DISPLAY_MODE);
            myApp.reloadDatabase(false, false);
        }

        /// <summary>
        /// Validates the whole protocol before it is written. The generator must be ready with all
        /// three update kinds received, and both workstation and detector chosen. When that passes,
        /// every size without a viewPosition fails: the shown size is re-validated to highlight its
        /// widgets, while another size highlights the patient selector and is named in the message.
        /// Name, body part and laterality are checked in every case.
        /// </summary>
        private Boolean checkAllSizes()
        {
            Boolean ret = true;
            fillAllBackgroundsWithWhite();
            restartErrorBrush();
            if (!generatorReady || workstationSelector.Selection.myId.Equals(PopupWorkstationSelector.getEmptySelectionID()) || detectorSelector.Selection.myId.Equals(PopupDBSelector.getEmptySelectionID()) || !checkIfAllReceived())
            {
                ret = false;
                radioGroupBox.Background = errorBrush;
                fluoroGroupBox.Background = errorBrush;
                workstationSelector.Background = errorBrush;
                detectorSelector.Background = errorBrush;
                setTextBlockContent(resultLabel, "Please configure detector, workstation and generator settings before saving a protocol.");
            }
            else
            {
                foreach (APR patient in myProtocol.settings)
                {
                    if (patient.viewPosition == null)
                    {
                        ret = false;
                        if (this.patientSelector.Selection.myId.Equals(patient.patientType))
                        {
                            // checkWellFilled clears all backgrounds first, which is why it runs
                            // before the name, body part and laterality highlights below.
                            checkWellFilled();
                        }
                        else
                        {
                            this.patientSelector.Background = this.errorBrush;
                            setTextBlockContent(resultLabel, "Please correctly fill '" + patient.patientType + "' patient size settings, or click 'Apply to all sizes' button");
                        }
                    }
                }
            }
            if (String.IsNullOrEmpty(APRName.Text))
            {
                APRName.Background = errorBrush;
                ret = false;
            }
            if (bodyPartCombo.SelectedItem == null)
            {
                bodyPartCombo.Background = errorBrush;
                ret = false;
            }
            if (lateralityCombo.SelectedItem == null)
            {
                lateralityCombo.Background = errorBrush;
                ret = false;
            }
            // Failures start the error animation on errorBrush only when animations are enabled in
            // the settings; otherwise the static red brush stays.
            if (!ret && Convert.ToBoolean(myApp.settings.ShowAnimations))
            {
                myErrorAnimations.beginAnimation(errorBrush);
            }
            return ret;
        }

        private void fillProtocolGenericSettings()
        {
            // Copies name, laterality, body part and exam context from the widgets into myProtocol
            // just before it is written. Laterality is dereferenced directly because checkAllSizes
            // rejected a missing one; a missing body part becomes null.
            myProtocol.englishName = APRName.Text;
            PlatinumComboBoxItem<String> comboLateralityItem = (PlatinumComboBoxItem<String>)lateralityCombo.SelectedItem;
            myProtocol.laterality = comboLateralityItem.AttachedObject;
            PlatinumComboBoxItem<String> comboBodyPartsItem = (PlatinumComboBoxItem<String>)bodyPartCombo.SelectedItem;
            if (comboBodyPartsItem != null)
            {
                myProtocol.bodyPartIdBelongsTo = comboBodyPartsItem.AttachedObject;
            }
            else
            {
                myProtocol.bodyPartIdBelongsTo = null;
            }
            myProtocol.examContext = new ImagerExamID(workstationSelector.Selection.myId, Convert.ToInt32(detectorSelector.Selection.myId));
        }

        private Boolean checkIfFilled(String patientID)
        {
            // True as soon as any stored setting has this patient type, whether or not that size
            // has been filled.
            if (myProtocol != null && myProtocol.settings != null)
            {
                foreach (APR apr in myProtocol.settings)
                {
                    if (apr.patientType.Equals(patientID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Reset all errors displayed on the manipulated panel
        /// </summary>
        private void fillAllBackgroundsWithWhite()
        {
            // One new white brush is shared by every cleared control, and the status text is
            // emptied too.
            SolidColorBrush clear = new SolidColorBrush(Colors.White);
            radioGroupBox.Background = clear;
            fluoroGroupBox.Background = clear;
            workstationSelector.Background = clear;

            APRName.Background = clear;
            viewPositionCombo.Background = clear;
            lateralityCombo.Background = clear;
            patientPositionCombo.Background = clear;
            bodyPartCombo.Background = clear;
            patientSelector.Background = clear;
            relatedTableAPR.Background = clear;

            detectorSelector.Background = clear;

            tomoSpecific.Background = clear;

            setTextBlockContent(resultLabel, "");
        }

        private void resetErrors(object sender, RoutedEventArgs e)
        {
            fillAllBackgroundsWithWhite();
        }

        public Boolean checkIfAllReceived()
        {
            // True only once radio, fluoro and system updates have each been received at least
            // once.
            Boolean ret = false;
            if (this.radioReceived && fluoroReceived && systemReceived)
            {
                ret = true;
            }
            return ret;
        }

        private void restartErrorBrush()
        {
            // Picks the brush validation paints failures with: with animations on, a new white
            // brush from ErrorAnimation that beginAnimation later animates, so every control
            // painted with it changes together; otherwise the static redErrors resource.
            if (Convert.ToBoolean(myApp.settings.ShowAnimations))
            {
                this.errorBrush = ErrorAnimation.getWhiteBrush();
            }
            else
            {
                this.errorBrush = (SolidColorBrush)Application.Current.FindResource("redErrors");
            }
        }
        private Boolean checkWellFilled()
        {
            // Validates only the size currently shown. It needs a ready generator with all updates
            // received, selected view position, patient position and table APR, and collimator
            // text fields whose bindings report no validation error. Tomography and tomosynthesis
            // workstations also need a ready table and valid focal and TOD fields. Highlights are
            // cleared and repainted on every call.
            Boolean ret = true;
            fillAllBackgroundsWithWhite();
            restartErrorBrush();
            if (!generatorReady || !checkIfAllReceived())
            {
                ret = false;
                radioGroupBox.Background = this.errorBrush;
                fluoroGroupBox.Background = this.errorBrush;
                workstationSelector.Background = this.errorBrush;
            }
            if (viewPositionCombo.SelectedItem == null)
            {
                viewPositionCombo.Background = this.errorBrush;
                ret = false;
            }
            if (patientPositionCombo.SelectedItem == null)
            {
                patientPositionCombo.Background = this.errorBrush;
                ret = false;
            }
            if (relatedTableAPR.SelectedItem == null)
            {
                relatedTableAPR.Background = this.errorBrush;
                ret = false;
            }
            // HasError reflects the binding's validation of the text typed into the field, so an
            // entry the binding rejects fails validation here.
            if (collimatorXField.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                ret = false;
            }
            if (collimatorYField.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                ret = false;
            }
            if (collimatorIrisField.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                ret = false;
            }
            if (workstationSelector.Selection.myId.tableMode == PlatinumIDs.PlatinumModes.Tomography || workstationSelector.Selection.myId.tableMode == PlatinumIDs.PlatinumModes.Tomosynthesis)
            {
                if (!tableReady)
                {
                    tomoSpecific.Background = this.errorBrush;
                    ret = false;
                }
                else
                {
                    if (focalField.GetBindingExpression(TextBox.TextProperty).HasError)
                    {
                        ret = false;
                    }
                    if (todField.GetBindingExpression(TextBox.TextProperty).HasError)
                    {
                        ret = false;
                    }
                }
            }
            if (!ret && Convert.ToBoolean(myApp.settings.ShowAnimations))
            {
                myErrorAnimations.beginAnimation(errorBrush);
            }
            return ret;
        }

        private void deleteCancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Acts as Cancel in the edit modes, returning to selected mode, and as Delete in the
            // display and selected modes. The selected protocols are gathered before the
            // confirmation opens, so changing the selection meanwhile does not change what gets
            // deleted. The prompt gains a warning when any of them belongs to a procedure.
            if (myMode == (int)SAVE_MODE.NEW_APR_MODE || myMode == (int)SAVE_MODE.APR_MODIFY_MODE || myMode == (int)SAVE_MODE.NEW_ADVANCED_APR_MODE)
            {
                setMode((int)SAVE_MODE.APR_SELECTED_MODE);
            }
            else if (myMode == (int)SAVE_MODE.APR_SELECTED_MODE || myMode == (int)SAVE_MODE.APR_DISPLAY_MODE)
            {
                if (protocolsList.SelectedItems.Count >= 1)
                {
                    LinkedList<APRProtocol> pList = new LinkedList<APRProtocol>();
                    Boolean belongsToSomething = false;
                    String message = "Are you sure that you want to delete these protocols?";
                    foreach (PlatinumListBoxItem l in protocolsList.SelectedItems)
                    {
                        APRProtocol protocol = new APRProtocol((APRProtocol)l.AttachedObject);
                        if (myConn.belongsToAProcedure(protocol.id))
                        {
                            belongsToSomething = true;
                        }
                        pList.AddLast(protocol);
                    }
                    if (belongsToSomething)
                    {
                        message = "Some of these protocols are included in some procedures - " + message;
                    }
                    ErrorWindow win = new ErrorWindow(ErrorWindow.Buttons.YesNo,
                    ErrorWindow.Icons.Attention, message, "Record modification", 5);
                    win.ResultAvailable += delegate(Object p_win, IntEventArgs result)
                    {
                        if (result.myParam == ErrorWindow.Results.Yes)
                        {
                            try
                            {
                                // Deletion stops at the first failing protocol; those deleted
                                // before it stay deleted and the list is not reloaded.
                                foreach (APRProtocol prot in pList)
                                {
                                    myConn.deleteProtocol(prot);
                                }
                                reloadAfterSaved();
                            }
                            catch (Exception ee)
                            {
                                setTextBlockContent(resultLabel, "Failed to delete protocol");
                                myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ee), EventTypes.error);
                            }
                        }
                    };
                    PopupWindowsManager.Instance.displayWindow(win);
                }
            }
        }

        private void blankAllFields()
        {
            // Resets protocol-level and per-size widgets to fixed starting values: normal patient,
            // view 'AP', patient position 'HFS', no table APR, laterality 'U', collimator 43 by 43
            // with iris 68, grid and automatic collimator mode on. A value not present in its
            // combo leaves that combo unchanged.
            bodyPartCombo.SelectedIndex = -1;
            APRName.Text = "";
            protocolIDLabel.Text = "";
            patientSelector.selectById("NORMAL");
            comboBoxSelection(viewPositionCombo, "AP");
            comboBoxSelection(patientPositionCombo, "HFS");
            comboBoxSelection(relatedTableAPR, getNoTableAPR().AttachedObject);
            comboBoxSelection(lateralityCombo, "U");
            this.CollimatorX = 43;
            this.CollimatorY = 43;
            this.CollimatorIris = 68;
            this.gridPresentButton.IsChecked = true;
            this.collimatorModeButton.IsChecked = true;
        }
        private void setMode(Int32 mode)
        {
            // Stores the mode and sets panel and button visibility for it. New and modify modes
            // blank the fields and start a fresh myProtocol, and new mode also empties detector
            // and workstation; the copy mode keeps the fields as they are. Display and selected
            // modes hide the editor and let protocolListClicked decide the list buttons. Any other
            // value only updates myMode.
            myMode = mode;
            BitmapImage saveImage = (BitmapImage)Application.Current.FindResource("saveImage");
            BitmapImage cancelImage = (BitmapImage)Application.Current.FindResource("cancelImage");

            if (mode == (int)SAVE_MODE.NEW_ADVANCED_APR_MODE)
            {
                settingsGroupBox.Visibility = Visibility.Visible;
                protocolGroupBox.Visibility = Visibility.Visible;
                saveEditButton.Visibility = Visibility.Visible;
                deleteCancelButton.Visibility = Visibility.Visible;
                backButton.Visibility = Visibility.Visible;
                saveEditImage.Source = saveImage;
                deleteCancelImage.Source = cancelImage;
                protocolsGrid.Visibility = Visibility.Hidden;
                addAPRButton.Visibility = Visibility.Collapsed;
                addAPRButtonUsingExisting.Visibility = Visibility.Collapsed;
                testAllProtocolsButton.Visibility = Visibility.Hidden;
                fillAllBackgroundsWithWhite();
            }
            else if (mode == (int)SAVE_MODE.NEW_APR_MODE || mode == (int)SAVE_MODE.APR_MODIFY_MODE)
            {
                settingsGroupBox.Visibility = Visibility.Visible;
                protocolGroupBox.Visibility = Visibility.Visible;
                saveEditButton.Visibility = Visibility.Visible;
                deleteCancelButton.Visibility = Visibility.Visible;
                backButton.Visibility = Visibility.Visible;
                saveEditImage.Source = saveImage;
                deleteCancelImage.Source = cancelImage;
                protocolsGrid.Visibility = Visibility.Hidden;
                addAPRButton.Visibility = Visibility.Collapsed;
                addAPRButtonUsingExisting.Visibility = Visibility.Collapsed;
                testAllProtocolsButton.Visibility = Visibility.Hidden;
                blankAllFields();
                if (mode == (int)SAVE_MODE.NEW_APR_MODE)
                {
                    workstationSelector.setEmptySelection();
                    detectorSelector.setEmptySelection();
                }
                fillAllBackgroundsWithWhite();
                myProtocol = new APRProtocol();
                initProtocolsStructure();
            }
            else if (mode == (int)SAVE_MODE.APR_SELECTED_MODE || mode == (int)SAVE_MODE.APR_DISPLAY_MODE)
            {
                settingsGroupBox.Visibility = Visibility.Hidden;
                protocolGroupBox.Visibility = Visibility.Hidden;
                addAPRButton.Visibility = Visibility.Visible;
                backButton.Visibility = Visibility.Visible;
                protocolsGrid.Visibility = Visibility.Visible;
                setTextBlockContent(resultLabel, "");
                testAllProtocolsButton.Visibility = Visibility.Visible;
                this.protocolListClicked(this, null);
            }
        }

        private void testAllProtocols(object sender, RoutedEventArgs e)
        {
            // Runs only with a connected generator and the user's consent. It flattens every
            // stored protocol into one entry per size, disables the parameter grid, detaches the
            // update handlers so loaded test values reach neither widgets nor selectors, puts the
            // generator service into test mode and starts at index 0. Each generatorAPRLoaded
            // event then records a result and advances.
            try
            {
                if (myGeneratorManager.isConnected())
                {
                    ErrorWindow win = new ErrorWindow(ErrorWindow.Buttons.YesNo,
                    ErrorWindow.Icons.Attention, "Please close all generator client software before running this test. Do you want to continue ?", "Protocols sanity test", 5);
                    win.ResultAvailable += 
                        delegate(Object p_win, IntEventArgs result)
                    {
                        if (result.myParam == ErrorWindow.Results.Yes)
                        {
                            myLogs.addLogEntry("Running generator protocols test", EventTypes.information);
                            myProtocolsList = new LinkedList<TestAPR>();
                            foreach (APRProtocol proto in myConn.getAllProtocolsSettings())
                            {
                                foreach (APR geneApr in proto.settings)
                                {
                                    TestAPR apr = new TestAPR();
                                    apr.geneAPR = geneApr;
                                    apr.protocol = proto;
                                    myProtocolsList.AddLast(apr);
                                }
                            }
                            setTextBlockContent(resultLabel, "Testing protocols compatiblity, please wait... this should take less than 5mn.");
                            geneAPRGrid.IsEnabled = false;
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | " + typeof(APRPage).Name + " | View | " + "geneAPRGrid.IsEnabled = false");
                            myCorrespondanceTables.SystemParametersUpdated -= new CorrespondanceTables.SystemParametersUpdatedHandler(systemUpdatesReceived);
                            myCorrespondanceTables.RadioParametersUpdated -= new CorrespondanceTables.RadioParametersUpdatedHandler(radioUpdatesReceived);
                            myCorrespondanceTables.FluoroParametersUpdated -= new CorrespondanceTables.FluoroParametersUpdatedHandler(fluoroUpdatesReceived);
                            myCorrespondanceTables.SelectablesUpdated -= new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_BDDContent_CorrespondanceTables);
                            myCorrespondanceTables.SelectablesUpdated -= new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_correspondanceTables);
                            protocolsTestIndex = 0;
                            myGeneratorManager.setTestMode(true);
                            testCurrentProtocol();
                        }
                    };
                    PopupWindowsManager.Instance.displayWindow(win);
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to end test - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                testEnded();
            }
        }

        private void testCurrentProtocol()
        {
            // Sends the entry at protocolsTestIndex to the generator, or ends the test once the
            // index reaches the count. Example: two protocols with three sizes each give six
            // entries, indexes 0 to 5, and index 6 ends the test.
            if (myProtocolsList.Count > protocolsTestIndex)
            {
                // ElementAt walks the linked list from its head on each call to reach the entry.
                TestAPR apr = myProtocolsList.ElementAt(protocolsTestIndex);
                myLogs.writeProtocolsTestResult("Testing " + apr.protocol.englishName + " - " + apr.geneAPR.patientType);
                myCorrespondanceTables.restoreAPR(apr.geneAPR, apr.protocol.examContext);
            }
            else
            {
                myLogs.addLogEntry("Test ended succesfully", EventTypes.information);
                testEnded();
            }
        }
        private void testEnded()
        {
            // Reattaches the handlers testAllProtocols removed, re-raises the selectables when the
            // generator is ready so the selectors catch up, resets the index, re-enables the grid
            // and takes the generator service out of test mode.
            myCorrespondanceTables.SystemParametersUpdated += new CorrespondanceTables.SystemParametersUpdatedHandler(systemUpdatesReceived);
            myCorrespondanceTables.RadioParametersUpdated += new CorrespondanceTables.RadioParametersUpdatedHandler(radioUpdatesReceived);
            myCorrespondanceTables.FluoroParametersUpdated += new CorrespondanceTables.FluoroParametersUpdatedHandler(fluoroUpdatesReceived);
            myCorrespondanceTables.SelectablesUpdated += new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_correspondanceTables);
            myCorrespondanceTables.SelectablesUpdated += new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_BDDContent_CorrespondanceTables);
            if (generatorReady)
            {
                myCorrespondanceTables.raiseCurrentSelectablesEvent();
            }
            protocolsTestIndex = 0;
            geneAPRGrid.IsEnabled = true;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | " + typeof(APRPage).Name + " | View | " + "geneAPRGrid.IsEnabled = true");
            myGeneratorManager.setTestMode(false);
            setTextBlockContent(resultLabel, "");
        }

        private void generatorHardwareCommunicationsEstablished(object sender, EventArgs e)
        {
            // Render priority; only the flag changes here, and checkWellFilled and checkAllSizes
            // test it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Refresh)delegate()
            {
                
                generatorReady = true;
                
            });
        }

        private void tableHardwareCommunicationEstablished(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Refresh)delegate()
            {
                // The tomography lists are rebuilt before tableReady is set, within the same
                // queued call.
                initializeTomographySettings();
                tableReady = true;
            });
        }

        private void generatorAPRLoaded(object sender, BoolEventArgs e)
        {
            // Acts only while the generator service is running the protocol test. A false argument
            // counts as a failed load; a true one fails when the correspondence tables report that
            // the last comparison did not succeed. Background priority lets other queued UI work
            // run first.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Refresh)delegate()
            {
                if (myGeneratorManager.runningProtocolsTest)
                {
                    try
                    {
                        if ((Boolean)e.myParam == false)
                        {
                            testResultFailed(true);
                        }
                        else
                        {
                            Boolean hasFailed = !myCorrespondanceTables.lastAPRComparisonSucceeded;
                            testResultFailed(hasFailed);
                        }
                    }
                    catch (Exception ex)
                    {
                        myLogs.addLogEntry("Unable to end test - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                        testEnded();
                    }
                }
            });
        }
        private void testResultFailed(Boolean failed)
        {
            // Colors every list row of the tested protocol: a failure paints modifiedAPRColor, a
            // success paints orangeBodyColor unless the row already holds the failure color, so
            // one failing size keeps the protocol marked even when later sizes pass. Then it
            // advances to the next entry.
            TestAPR apr = myProtocolsList.ElementAt(protocolsTestIndex);
            APRProtocol protocol;
            foreach (PlatinumListBoxItem item in protocolsList.Items)
            {
                protocol = (APRProtocol)item.AttachedObject;
                if (protocol.id == apr.protocol.id)
                {
                    if (failed)
                    {
                        item.Background = (SolidColorBrush)Application.Current.FindResource("modifiedAPRColor");
                    }
                    else if (!item.Background.Equals((SolidColorBrush)Application.Current.FindResource("modifiedAPRColor")))
                    {
                        item.Background = (SolidColorBrush)Application.Current.FindResource("orangeBodyColor");
                    }
                }
            }
            protocolsTestIndex++;
            testCurrentProtocol();
        }

        private void generatorHardwareCommunicationsFailed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Refresh)delegate()
            {
                // Losing the connection clears the readiness flag on the UI thread, which makes
                // validation fail until it is re-established.
                generatorReady = false;
            });
        }

        private void tableHardwareCommunicationFailed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Refresh)delegate()
            {
                // Losing the table connection clears tableReady, which makes tomography validation
                // fail.
                tableReady = false;
            });
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            this.myMainWindow.ShowAdminFrame();
        }
        private void protocolListClicked(object sender, MouseButtonEventArgs e)
        {
            // Also called with null arguments after list and mode changes. One selected protocol
            // enables edit, delete and copy; several enable only delete; none hides all three. The
            // images are reset to edit and delete because setMode shows save and cancel images in
            // the edit modes.
            if (protocolsList.SelectedItems != null)
            {
                if (protocolsList.SelectedItems.Count == 1)
                {
                    deleteCancelButton.Visibility = Visibility.Visible;
                    saveEditButton.Visibility = Visibility.Visible;
                    addAPRButtonUsingExisting.Visibility = Visibility.Visible;
                }
                else if (protocolsList.SelectedItems.Count > 1)
                {
                    deleteCancelButton.Visibility = Visibility.Visible;
                    saveEditButton.Visibility = Visibility.Collapsed;
                    addAPRButtonUsingExisting.Visibility = Visibility.Collapsed;
                }
                else if (protocolsList.SelectedItems.Count == 0)
                {
                    deleteCancelButton.Visibility = Visibility.Collapsed;
                    saveEditButton.Visibility = Visibility.Collapsed;
                    addAPRButtonUsingExisting.Visibility = Visibility.Collapsed;
                }
                BitmapImage editImage = (BitmapImage)Application.Current.FindResource("editImage");
                BitmapImage deleteImage = (BitmapImage)Application.Current.FindResource("errorImage");
                saveEditImage.Source = editImage;
                deleteCancelImage.Source = deleteImage;
            }
        }

        private void applyToAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the shown size to every size only when it validates.
            if (this.checkWellFilled())
            {
                saveAsDefault();
            }
            else
            {
                setTextBlockContent(resultLabel, "Could not apply incorrect settings to all sizes! - " + resultLabel.Text);
            }
        }
        private void popupOpened(object sender, RoutedEventArgs e)
        {
            StringEventArgs args = e as StringEventArgs;
            // Records which popup is open, by the id in the event, in the openedPopup dependency
            // property; popupClosed clears it.
            this.openedPopup = args.myParam;
        }
        private void popupClosed(object sender, RoutedEventArgs e)
        {
            this.openedPopup = null;
        }
        /// <summary>
        /// Fills all sizes with the same parameters
        /// </summary>
        private void saveAsDefault()
        {
            try
            {
                // Widgets are read once into a single APR and merged into every size through fill;
                // the exam context is set from the selected workstation and detector at the same
                // time, and displayPatient uses it for tomography restores. An exception after the
                // loop, such as a missing detector selection, leaves the sizes already updated.
                APR anatole = new APR();
                fillAPRWithSettings(anatole, out anatole);
                foreach (APR tom in myProtocol.settings)
                {
                    tom.fill(anatole);
                }
                myProtocol.examContext = new ImagerExamID(workstationSelector.Selection.myId, Convert.ToInt32(detectorSelector.Selection.myId));
                setTextBlockContent(resultLabel, "Settings successfully extended to all patient sizes.");
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to extend settings to all patient sizes - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                setTextBlockContent(resultLabel, "Unable to extend settings to all patient sizes!");
            }
        }
        private void textBoxClicked(object sender, MouseButtonEventArgs e)
        {
            TextBox box = (TextBox)sender;
            // Opens a modal fill window for the clicked text box; ShowDialog blocks until it
            // closes. settingsTextBoxClicked passes true instead of false as the third argument.
            TextBoxFillWindow fwin = new TextBoxFillWindow(box, false, false);
            fwin.ShowDialog();
        }

        private void tableAPRDisplay_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowTableAPRFrame(true);
        }
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            TextBox box = (TextBox)sender;
            TextBoxFillWindow fwin = new TextBoxFillWindow(box, false, true);
            fwin.ShowDialog();
        }

        private void procedureAPRDisplay_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowProcedureAPRFrame();
        }

        private void todField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scan times depend on TOD and TomoFocal, so editing either field rebuilds them, but
            // only while the field's binding reports no validation error.
            if (!todField.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                scanTimes = PlatinumTools.getScanTimes(ScanAngle, Convert.ToUInt16(TomoFocal * 10), Convert.ToUInt16(TOD));
                scanTimesUpdated();
            }
        }

        private void focalField_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!focalField.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                scanTimes = PlatinumTools.getScanTimes(ScanAngle, Convert.ToUInt16(TomoFocal * 10), Convert.ToUInt16(TOD));
                scanTimesUpdated();
            }
        }
        /**************************** DEPENDANCE PROPERTY implementation **************************/
        /********* SCAN ANGLE *********/
        public static readonly DependencyProperty ScanAngleProperty =
            DependencyProperty.Register("ScanAngle", typeof(UInt16), typeof(APRPage));
        /// <summary>
        /// Stores the angle, then moves the scanAngles cursor to it. Only when selectElement
        /// succeeds are the angle widget and scanTimes updated for that angle; e.g. with angles 20
        /// and 40 in the list, setting 40 rebuilds times for 40 while 30 changes only the stored
        /// value. scanAngles must be built before any assignment.
        /// </summary>
        public UInt16 ScanAngle
        {
            get { return (UInt16)GetValue(ScanAngleProperty); }
            set
            {
                SetValue(ScanAngleProperty, value);
                onPropertyChanged("ScanAngle");
                if (this.scanAngles.selectElement(value))
                {
                    this.scanAngle.Current = value;
                    this.scanTimes = PlatinumTools.getScanTimes(value, Convert.ToUInt16(TomoFocal * 10), Convert.ToUInt16(TOD));
                    scanTimesUpdated();
                }
            }
        }
        /********* SCAN SPEED *********/
        public static readonly DependencyProperty ScanSpeedProperty =
            DependencyProperty.Register("ScanSpeed", typeof(double), typeof(APRPage));
        /// <summary>
        /// Same pattern for scan times: the speed widget follows only when selectElement succeeds
        /// on scanTimes.
        /// </summary>
        public double ScanSpeed
        {
            get { return (Double)(GetValue(ScanSpeedProperty)); }
            set
            {
                SetValue(ScanSpeedProperty, value);
                onPropertyChanged("ScanSpeed");
                if (scanTimes.selectElement(value))
                {
                    scanSpeed.Current = value;
                }
            }
        }
        /********* openedPopup *********/
        public static readonly DependencyProperty openedPopupProperty =
            DependencyProperty.Register("openedPopup", typeof(String), typeof(APRPage));
        public String openedPopup
        {
            get { return (String)(GetValue(openedPopupProperty)); }
            set
            {
                this.SetValue(openedPopupProperty, value);
                onPropertyChanged("openedPopup");
            }
        }
        /********* NBSLICES *********/
        public static readonly DependencyProperty NbSlicesProperty =
            DependencyProperty.Register("NbSlices", typeof(UInt16), typeof(APRPage));
        /// <summary>
        /// Each assignment updates sliceField and disables intervalField when the count is 1.
        /// </summary>
        public UInt16 NbSlices
        {
            get { return (UInt16)GetValue(NbSlicesProperty); }
            set
            {
                SetValue(NbSlicesProperty, value);
                onPropertyChanged("NbSlices");
                if (NbSlices == 1)
                {
                    this.intervalField.Active = false;
                }
                else
                {
                    this.intervalField.Active = true;
                }
                this.sliceField.Current = NbSlices;
            }
        }
        /********* TOD *********/
        public static readonly DependencyProperty TODProperty =
            DependencyProperty.Register("TOD", typeof(double), typeof(APRPage));
        public double TOD
        {
            get { return (double)GetValue(TODProperty); }
            set
            {
                SetValue(TODProperty, value);
                onPropertyChanged("TOD");
            }
        }
        /********* tomoFocal *********/
        public static readonly DependencyProperty TomoFocalProperty =
            DependencyProperty.Register("TomoFocal", typeof(uint), typeof(APRPage), new PropertyMetadata(Convert.ToUInt32(115)));
        /// <summary>
        /// Defaults to 115, so scan times are requested with 1150 until the focal value is edited.
        /// </summary>
        public uint TomoFocal
        {
            get { return (uint)GetValue(TomoFocalProperty); }
            set
            {
                SetValue(TomoFocalProperty, value);
                onPropertyChanged("TomoFocal");
            }
        }
        /********* STEP INTERVAL *********/
        public static readonly DependencyProperty StepIntervalProperty =
            DependencyProperty.Register("StepInterval", typeof(UInt16), typeof(APRPage));
        /// <summary>
        /// Each assignment mirrors the interval into intervalField.
        /// </summary>
        public UInt16 StepInterval
        {
            get { return (UInt16)GetValue(StepIntervalProperty); }
            set
            {
                SetValue(StepIntervalProperty, value);
                onPropertyChanged("StepInterval");
                intervalField.Current = StepInterval;
            }
        }
        /********* GENERATOR READY (for color updates) *********/
        public static readonly DependencyProperty generatorReadyProperty =
            DependencyProperty.Register("generatorReady", typeof(Boolean), typeof(APRPage));
        /// <summary>
        /// Set on the UI thread from the generator connection events and from the constructor's
        /// initial poll.
        /// </summary>
        public Boolean generatorReady
        {
            get { return (Boolean)GetValue(generatorReadyProperty); }
            set
            {
                SetValue(generatorReadyProperty, value);
                onPropertyChanged("generatorReady");
            }
        }
        /********* TABLE READY (for color updates) *********/
        public static readonly DependencyProperty tableReadyProperty =
            DependencyProperty.Register("tableReady", typeof(Boolean), typeof(APRPage));
        public Boolean tableReady
        {
            get { return (Boolean)GetValue(tableReadyProperty); }
            set
            {
                SetValue(tableReadyProperty, value);
                onPropertyChanged("tableReady");
            }
        }
        /********* IS SCOPY ACTIVE (for color updates) *********/
        public static readonly DependencyProperty isScopyActiveProperty =
            DependencyProperty.Register("isScopyActive", typeof(Boolean), typeof(APRPage));
        public Boolean isScopyActive
        {
            get { return (Boolean)GetValue(isScopyActiveProperty); }
            set
            {
                SetValue(isScopyActiveProperty, value);
                onPropertyChanged("isScopyActive");
            }
        }
        /********* LOCK SCOPY (changes color if true) *********/
        public static readonly DependencyProperty lockScopyXRProperty =
            DependencyProperty.Register("lockScopyXR", typeof(Boolean), typeof(APRPage));
        public Boolean lockScopyXR
        {
            get { return (Boolean)GetValue(lockScopyXRProperty); }
            set
            {
                SetValue(lockScopyXRProperty, value);
                onPropertyChanged("lockScopyXR");
            }
        }
        /********* LOCK MAG (changes color if true) *********/
        public static readonly DependencyProperty BELVEVEX_MAGLockedProperty =
            DependencyProperty.Register("BELVEVEX_MAGLocked", typeof(Boolean), typeof(APRPage));
        public Boolean BELVEVEX_MAGLocked
        {
            get { return (Boolean)GetValue(BELVEVEX_MAGLockedProperty); }
            set
            {
                SetValue(BELVEVEX_MAGLockedProperty, value);
                onPropertyChanged("BELVEVEX_MAGLocked");
            }
        }
        /********* LOCK GRAPHY (changes color if true) *********/
        public static readonly DependencyProperty graphyXRProperty =
            DependencyProperty.Register("graphyXR", typeof(Boolean), typeof(APRPage));
        public Boolean graphyXR
        {
            get { return (Boolean)GetValue(graphyXRProperty); }
            set
            {
                SetValue(graphyXRProperty, value);
                onPropertyChanged("graphyXR");
            }
        }

        /*********Widgets on/off depending on database availability info *********/
        public static readonly DependencyProperty ActiveButtonsColorProperty =
            DependencyProperty.Register("ActiveButtonsColor", typeof(Brush), typeof(APRPage));
        /// <summary>
        /// Holds the brush from glassButtonActiveColor, set once in the constructor.
        /// </summary>
        public Brush ActiveButtonsColor
        {
            get { return (Brush)GetValue(ActiveButtonsColorProperty); }
            set { SetValue(ActiveButtonsColorProperty, value); }
        }
        /********* PAEP PULSE AVAILABLE*********/
        public static readonly DependencyProperty PPSAvailabilityProperty =
            DependencyProperty.Register("PPSAvailability", typeof(HashSet<String>), typeof(APRPage));
        /// <summary>
        /// The availability and visibility sets are replaced only by restoreWidgetsVisibility and
        /// raise no PropertyChanged, relying on dependency-property change notification alone.
        /// </summary>
        public HashSet<String> PPSAvailability
        {
            get { return (HashSet<String>)GetValue(PPSAvailabilityProperty); }
            set { SetValue(PPSAvailabilityProperty, value); }
        }
        /********* FLUORO MAS AVAILABLE*********/
        public static readonly DependencyProperty MasAvailabilityProperty =
            DependencyProperty.Register("MasAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> MasAvailability
        {
            get { return (HashSet<String>)GetValue(MasAvailabilityProperty); }
            set { SetValue(MasAvailabilityProperty, value); }
        }
        /********* FLUORO KV AVAILABLE*********/
        public static readonly DependencyProperty FKvAvailabilityProperty =
            DependencyProperty.Register("FKvAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> FKvAvailability
        {
            get { return (HashSet<String>)GetValue(FKvAvailabilityProperty); }
            set { SetValue(FKvAvailabilityProperty, value); }
        }
        /********* RADIO MA AVAILABILITY *********/
        public static readonly DependencyProperty MaAvailabilityProperty =
            DependencyProperty.Register("MaAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> MaAvailability
        {
            get { return (HashSet<String>)GetValue(MaAvailabilityProperty); }
            set { SetValue(MaAvailabilityProperty, value); }
        }
        /********* RADIO FMA AVAILABILITY *********/
        public static readonly DependencyProperty FMaAvailabilityProperty =
            DependencyProperty.Register("FMaAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> FMaAvailability
        {
            get { return (HashSet<String>)GetValue(FMaAvailabilityProperty); }
            set { SetValue(FMaAvailabilityProperty, value); }
        }
        /********* ABS CURVE AVAILABLE*********/
        public static readonly DependencyProperty ABSCurveAvailabilityProperty =
            DependencyProperty.Register("ABSCurveAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> ABSCurveAvailability
        {
            get { return (HashSet<String>)GetValue(ABSCurveAvailabilityProperty); }
            set { SetValue(ABSCurveAvailabilityProperty, value); }
        }
        /********* RADIO MS AVAILABILITY *********/
        public static readonly DependencyProperty MsAvailabilityProperty =
            DependencyProperty.Register("MsAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> MsAvailability
        {
            get { return (HashSet<String>)GetValue(MsAvailabilityProperty); }
            set { SetValue(MsAvailabilityProperty, value); }
        }
        /********* RADIO OD AVAILABILITY *********/
        public static readonly DependencyProperty OdAvailabilityProperty =
            DependencyProperty.Register("OdAvailability", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> OdAvailability
        {
            get { return (HashSet<String>)GetValue(OdAvailabilityProperty); }
            set { SetValue(OdAvailabilityProperty, value); }
        }
        /********* RADIO OD VISIBILITY *********/
        public static readonly DependencyProperty OdVisibilityProperty =
            DependencyProperty.Register("OdVisibility", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> OdVisibility
        {
            get { return (HashSet<String>)GetValue(OdVisibilityProperty); }
            set { SetValue(OdVisibilityProperty, value); }
        }
        /********* RADIO MA VISIBILITY *********/
        public static readonly DependencyProperty MaVisibilityProperty =
            DependencyProperty.Register("MaVisibility", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> MaVisibility
        {
            get { return (HashSet<String>)GetValue(MaVisibilityProperty); }
            set { SetValue(MaVisibilityProperty, value); }
        }
        /********* RADIO MS/MAS VISIBILITY *********/
        public static readonly DependencyProperty MsMasVisibilityProperty =
            DependencyProperty.Register("MsMasVisibility", typeof(HashSet<String>), typeof(APRPage));
        public HashSet<String> MsMasVisibility
        {
            get { return (HashSet<String>)GetValue(MsMasVisibilityProperty); }
            set { SetValue(MsMasVisibilityProperty, value); }
        }
        /********* COLLIMARTOR X  *********/
        public static readonly DependencyProperty CollimatorXProperty =
            DependencyProperty.Register("CollimatorX", typeof(UInt16), typeof(APRPage));
        /// <summary>
        /// After notifying, the text box binding is forced to re-read the value, so assignments
        /// from blankAllFields and displayPatient show up in the field.
        /// </summary>
        public UInt16 CollimatorX
        {
            get { return (UInt16)GetValue(CollimatorXProperty); }
            set
            {
                SetValue(CollimatorXProperty, value);
                onPropertyChanged("CollimatorX", this.collimatorXField);
            }
        }
        /********* COLLIMARTOR Y  *********/
        public static readonly DependencyProperty CollimatorYProperty =
            DependencyProperty.Register("CollimatorY", typeof(UInt16), typeof(APRPage));
        public UInt16 CollimatorY
        {
            get { return (UInt16)GetValue(CollimatorYProperty); }
            set
            {
                SetValue(CollimatorYProperty, value);
                onPropertyChanged("CollimatorY", this.collimatorYField);
            }
        }
        /********* COLLIMARTOR Iris  *********/
        public static readonly DependencyProperty CollimatorIrisProperty =
            DependencyProperty.Register("CollimatorIris", typeof(UInt16?), typeof(APRPage));
        public UInt16? CollimatorIris
        {
            get { return (UInt16?)GetValue(CollimatorIrisProperty); }
            set
            {
                SetValue(CollimatorIrisProperty, value);
                onPropertyChanged("CollimatorIris", this.collimatorIrisField);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(String name, TextBox toUpdate)
        {
            // UpdateTarget makes the binding read the source again right away, in addition to the
            // PropertyChanged notification.
            this.onPropertyChanged(name);
            toUpdate.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }
        private void onPropertyChanged(String name)
        {
            // Copying the handler to a local keeps the null check and the call on the same
            // delegate even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Used to provide messages animations depending on user settings
        /// </summary>
        private ErrorAnimation myErrorAnimations = new ErrorAnimation(System.Windows.Media.Animation.RepeatBehavior.Forever, true, 2000, "#00FF0000");

        /// <summary>
        /// Generator protocols remote service access
        /// </summary>
        private GeneratorService myGeneratorManager = GeneratorService.Instance;
        /// <summary>
        /// Table protocols remote service access
        /// </summary>
        private TableService myTableManager = TableService.Instance;
        /// <summary>
        /// User required connection to access to database for this page's thread
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();
        /// <summary>
        /// Provides tables correspondances for display
        /// </summary>
        private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
        /// <summary>
        /// Allows this page to write logs to the logging interface and to log file
        /// </summary>
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// App (current user) connection reference
        /// </summary>
        private App myApp = (App)App.Current;
        /// <summary>
        /// Current displayed UI
        /// </summary>
        private int myMode = -1;
        /// <summary>
        /// The editor's modes held in myMode (-1 before the first setMode)
        /// </summary>
        private enum SAVE_MODE { APR_DISPLAY_MODE, APR_SELECTED_MODE, NEW_APR_MODE, NEW_ADVANCED_APR_MODE, APR_MODIFY_MODE }
        /// <summary>
        /// APR processor reference for switch mode (to go back to main screen)
        /// </summary>
        private Window1 myMainWindow;
        /// <summary>
        /// Linked list used to test apr (compatibility test regarding parameters)
        /// </summary>
        private LinkedList<TestAPR> myProtocolsList = new LinkedList<TestAPR>();
        /// <summary>
        /// Structure continaing loaded APR and/or APR to save into database
        /// </summary>
        private APRProtocol myProtocol = new APRProtocol();

        /// <summary>
        /// Text to fill by default in the TextBox "Details" displayed when the user selects "Choose a position". 
        /// It is used to check that the TextBox has not been filled and so it won't be written into the generator instructions.
        /// </summary>
        private String positionDetailsInstructions = "You can write details about the position here";
        /// <summary>
        /// UI Animations color structure (only red when animations are disabled)
        /// </summary>
        private SolidColorBrush errorBrush = ErrorAnimation.getWhiteBrush();

        /// <summary>
        /// Set in the constructor from the main window; restoreWidgetsVisibility reads the widget
        /// availability from it.
        /// </summary>
        private Main myInterface;
        /// <summary>
        /// Stores all user available scanAngles (depends on tableconfig in BDD)
        /// </summary>
        private PlatinumLinkedList<UInt16> scanAngles;
        /// <summary>
        /// Stores user availables scanTimes regarding the combinaison scanAngle/FocalTMO/TOD (tableconfig in database)
        /// </summary>
        private PlatinumLinkedList<double> scanTimes;

        /// <summary>
        /// Each flag is set by its update handler; checkIfAllReceived needs all three.
        /// </summary>
        private Boolean fluoroReceived = false;
        private Boolean radioReceived = false;
        private Boolean systemReceived = false;
        /// <summary>
        /// Position in myProtocolsList of the entry under test, reset to 0 when a test starts and
        /// when it ends.
        /// </summary>
        private int protocolsTestIndex = 0;
        /// <summary>
        /// Parameterless delegate type the anonymous methods are cast to, because
        /// Dispatcher.BeginInvoke takes a Delegate and an anonymous method needs a concrete
        /// delegate type.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Ensure unloaded object resources freeing
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(Boolean disposing)
        {
            // disposing is true only through Dispose(); the finalizer passes false so the
            // connection, a managed object, is not touched during finalization. Errors are logged
            // rather than thrown.
            try
            {
                if (disposing && myConn != null)
                {
                    myConn.Dispose();
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (" + typeof(APRPage).Name + ") - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }
        /// <summary>
        /// Disposes of the resources used by this class
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once resources are released the finalizer is no longer needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~APRPage()
        {
            // Runs only if Dispose was never called and touches no managed resources.
            Dispose(false);
        }
    }
}
