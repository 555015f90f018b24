/*
 * Lets the operator narrow the exam choice from body parts to a procedure and then to a protocol,
 * and raises the APR settings for that choice through this page's Restore*, StartStitchingAPRExam
 * and popup events. Body-part buttons fill selectedBodyParts, and displayBodyParts turns that set
 * into a procedure list that begins with two pseudo-procedures (-1 for all protocols, -2 for
 * protocols without a procedure). procedureSelected fills the protocol list, protocolSelected
 * routes on the protocol's tableMode, and loadCurrentProtocol picks the setting that matches the
 * selected patient type. All queries go through myConn, which is replaced whenever the App reports
 * the database was found. The integer myState links a loaded protocol to the generator's X-ray end
 * and the table's prep button, so the next protocol can load automatically. Service and App events
 * are subscribed in the constructor; prep, scopy and X-ray events are subscribed only between the
 * Loaded and Unloaded events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Timers;

namespace PlatinumView
{
    public partial class APRSelectionPage : Page, INotifyPropertyChanged, IDisposable
    {
        #region Events
        /// <summary>
        /// Forwarded from popupOpened with the same routed arguments, after openedPopup has been
        /// set.
        /// </summary>
        public event RoutedEventHandler popupOpens;
        public event RoutedEventHandler popupCloses;
        /// <summary>
        /// Raised from procedureSelected instead of filling the protocol list when the chosen
        /// procedure has a stitchingContext.
        /// </summary>
        public delegate void StartStitchingAPRExamHandler(object sender, ObjectEventArgs<Procedure> e);
        public event StartStitchingAPRExamHandler StartStitchingAPRExam;
        /// <summary>
        /// Carries the generator APR built for the current patient type; the sender is the integer
        /// 0 from loadCurrentProtocol and 3 from restoreWSProtocol, not this page.
        /// </summary>
        public delegate void RestoreAPRHandler(object sender, ObjectEventArgs<GeneratorAPR> e);
        public event RestoreAPRHandler RestoreAPR;        
        /// <summary>
        /// Raised for protocols whose context tableMode is 3 or 6, carrying the protocol rather
        /// than a single APR.
        /// </summary>
        public delegate void RestoreTomographyAPRHandler(object sender, ObjectEventArgs<Protocol> e);
        public event RestoreTomographyAPRHandler RestoreTomographyAPR;
        /// <summary>
        /// Raised for protocols whose context tableMode is 5.
        /// </summary>
        public delegate void RestoreUrologyAPRHandler(object sender, ObjectEventArgs<Protocol> e);
        public event RestoreUrologyAPRHandler RestoreUrologyAPR;
        /// <summary>
        /// Raised by a click on a stored table position; the sender is the integer 0.
        /// </summary>
        public delegate void RestoreTableAPRHandler(object sender, ObjectEventArgs<TableConfiguration> e);
        public event RestoreTableAPRHandler RestoreTableAPR;
        #endregion
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Shared by every property setter below, so both bindings and INotifyPropertyChanged
        /// listeners are told of a change.
        /// </summary>
        private void onPropertyChanged(string name, object value)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The trace line is written only when something subscribes to PropertyChanged;
                // with no subscriber nothing is raised and nothing is logged.
                handler(this, new PropertyChangedEventArgs(name));
                // Logs the value as passed by the setter, for example currentProcedureName=THORAX
                // after upper-casing.
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | " + name + "=" + value);
            }
        }

        // Common variables in classes
        private PlatinumDataConnection myConn = new PlatinumDataConnection();
        /// <summary>
        /// Cast once; App settings, language texts and database events are all read through this
        /// reference.
        /// </summary>
        private App myApp = (App)Application.Current;
        /// <summary>
        /// Together with generatorPresetOK, decides the colour of the selected protocol in
        /// updateProtocolColor; both start true so the normal colour shows first.
        /// </summary>
        private bool tablePresetOK = true;
        private bool generatorPresetOK = true;
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// GeneratorService and TableService are process-wide singletons, so handlers added to them
        /// stay attached to this page instance.
        /// </summary>
        private GeneratorService myGeneratorService = GeneratorService.Instance;
        private TableService myTableService = TableService.Instance;
        private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
        /// <summary>
        /// Upper-case body-part keys (ABDOMEN, ARMS, CRANE, LEGS, PELVIS, SPINE, THORAX); its
        /// SetModified event drives bodyPartsCollectionModified.
        /// </summary>
        private PlatinumHashSet<string> selectedBodyParts = new PlatinumHashSet<string>();
        public static readonly DependencyProperty currentProcedureNameProperty = DependencyProperty.Register("currentProcedureName", typeof(string), typeof(APRSelectionPage));
        /// <summary>
        /// Defaults to true so the page starts with scopy and prep considered released before any
        /// table event arrives; the other properties start at null or false.
        /// </summary>
        public static readonly DependencyProperty scopyCurrentlyReleasedProperty = DependencyProperty.Register("scopyCurrentlyReleased", typeof(bool), typeof(APRSelectionPage), new PropertyMetadata(true));
        public static readonly DependencyProperty prepCurrentlyReleasedProperty = DependencyProperty.Register("prepCurrentlyReleased", typeof(bool), typeof(APRSelectionPage), new PropertyMetadata(true));
        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(string), typeof(APRSelectionPage));
        public static readonly DependencyProperty tableReadyProperty = DependencyProperty.Register("tableReady", typeof(bool), typeof(APRSelectionPage));
        public static readonly DependencyProperty isDatabaseConnectedProperty = DependencyProperty.Register("isDatabaseConnected", typeof(bool), typeof(APRSelectionPage));
        public static readonly DependencyProperty suspensionNotUsedProperty = DependencyProperty.Register("suspensionNotUsed", typeof(bool), typeof(APRSelectionPage));
        public string currentProcedureName
        {
            get { return (string)GetValue(currentProcedureNameProperty); }
            // Stores and reports the upper-case form, so "Thorax, Spine" is held as "THORAX,
            // SPINE".
            set { SetValue(currentProcedureNameProperty, value.ToUpper()); onPropertyChanged("currentProcedureName", value.ToUpper()); }
        }
        public bool scopyCurrentlyReleased
        {
            get { return (bool)GetValue(scopyCurrentlyReleasedProperty); }
            set { SetValue(scopyCurrentlyReleasedProperty, value); onPropertyChanged("scopyCurrentlyReleased", value); }
        }
        public bool prepCurrentlyReleased
        {
            get { return (bool)GetValue(prepCurrentlyReleasedProperty); }
            set { SetValue(prepCurrentlyReleasedProperty, value); onPropertyChanged("prepCurrentlyReleased", value); }
        }
        public string openedPopup
        {
            get { return (string)GetValue(openedPopupProperty); }
            set { SetValue(openedPopupProperty, value); onPropertyChanged("openedPopup", value); }
        }
        public bool tableReady
        {
            get { return (bool)GetValue(tableReadyProperty); }
            set { SetValue(tableReadyProperty, value); onPropertyChanged("tableReady", value); }
        }
        public bool isDatabaseConnected
        {
            get { return (bool)GetValue(isDatabaseConnectedProperty); }
            set { SetValue(isDatabaseConnectedProperty, value); onPropertyChanged("isDatabaseConnected", value); }
        }
        public bool suspensionNotUsed
        {
            get { return (bool)GetValue(suspensionNotUsedProperty); }
            set { SetValue(suspensionNotUsedProperty, value); onPropertyChanged("suspensionNotUsed", value); }
        }
        /// <summary>
        /// True only in body-parts selection mode 2, where each button toggles a part in a
        /// multi-selection instead of opening the procedure list at once.
        /// </summary>
        private bool bodyPartListSelected;
        /// <summary>
        /// Holds a patient type id; restoreWSProtocol expects one of BABY, THIN, NORMAL or FAT.
        /// </summary>
        public string currentPatientType;
        /// <summary>
        /// 0 is idle, 5 means a table position was requested, 7 means a protocol was loaded and 1
        /// means X-rays ended while one was loaded; prepPressed, XREnded and positionReached move
        /// between them.
        /// </summary>
        private int myState;
        #endregion
        #region Init
        public APRSelectionPage()
        {
            // Any exception is logged and the remaining steps are skipped, so the page can be left
            // without some subscriptions or without a database connection.
            try
            {
                // Initializing page
                InitializeComponent();

                // Building result list
                proceduresList.DataContext = this;
                // Both lists use this page as DataContext and call back here on selection, which
                // is where the procedure to protocol to APR chain starts.
                proceduresList.ItemSelected += new PlatinumScroll.ItemSelectedHandler(procedureSelected);                
                protocolsList.DataContext = this;
                protocolsList.ItemSelected += new PlatinumScroll.ItemSelectedHandler(protocolSelected);

                // Generator setting
                suspensionNotUsed = !myTableService.suspensionUsed;
                // CorrespondanceTables reports whether the current generator settings equal the
                // APR; the answer can arrive off the UI thread, so the handler marshals through
                // the dispatcher.
                myCorrespondanceTables.CurrentSettingsSameAsGeneAPR += new CorrespondanceTables.CurrentSettingsSameAsGeneAPRHandler(generatorPresetSucceeded);
                // Goes through the setter, so an empty, upper-cased name is raised and traced at
                // startup.
                currentProcedureName = "";
                
                // Event manager for body parts dock content
                selectedBodyParts.SetModified += new PlatinumHashSet<string>.SetModifiedHandler(bodyPartsCollectionModified);

                // Event manager for dependance
                myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
                // DatabaseFound replaces the connection; DatabaseContentChanged only rebuilds the
                // display with the same connection.
                myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
                myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
                // Table
                myTableService.SocketConnexionEstablished += new TableService.socketConnexionEstablishedHandler(tableAvailable);
                // A failed socket and a socket still opening both count as table not ready.
                myTableService.SocketConnexionFailed += new TableService.socketConnexionFailedHandler(tableNotAvailable);
                myTableService.SocketIsOpening += new TableService.SocketIsOpeningHandler(tableNotAvailable);
                myTableService.TablePositionReached += new TableService.tablePositionReachedHandler(positionReached);
                // A table error ends a position request the same way as reaching the position, so
                // myState never stays at 5 after either event.
                myTableService.TableError += new TableService.TableErrorHandler(positionReached);
                myTableService.DirectModeInputActivated += new TableService.DirectModeInputActivatedHandler(directModeInputReceived);
                myTableService.RestoreWSProtocol += new TableService.RestoreWSProtocolHandler(restoreWSProtocol);


                // Initializing information displayed from last session memory
                if (!myApp.settings.defaultPatient.Equals("NONE"))
                {
                    // Applied before synchrone_BDDConnection, which then refills patientSelector
                    // and overwrites currentPatientType with the selector's selection.
                    selectPatientType(myApp.settings.defaultPatient);
                }

                // Synchronize content with set of data
                synchrone_BDDConnection();
                // Must run after InitializeComponent, since it writes to named controls.
                synchrone_Settings();
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to initialize APRSelection page - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }
        /// <summary>
        /// Rebuilds the body part, procedure and protocol selection for a protocol requested by the
        /// table service, then raises the matching restore event, all on the UI thread.
        /// </summary>
        private void restoreWSProtocol(object sender, ObjectEventArgs<RequiredProtocol> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (Refresh)delegate
            {
                byte patientIDinSettings;
                // A patientType of 0 means "use the page's current patient type", mapped to the
                // numbering 1 BABY, 2 THIN, 3 NORMAL, 4 FAT; any other current type throws inside
                // the dispatched delegate.
                if (e.myParam.patientType == 0)
                {
                    if (currentPatientType.Equals("BABY"))
                    {
                        patientIDinSettings = 1;
                    }
                    else if (currentPatientType.Equals("THIN"))
                    {
                        patientIDinSettings = 2;
                    }
                    else if (currentPatientType.Equals("NORMAL"))
                    {
                        patientIDinSettings = 3;
                    }
                    else if (currentPatientType.Equals("FAT"))
                    {
                        patientIDinSettings = 4;
                    }
                    else
                        throw new System.Exception("Unknown patient type!");
                }
                else
                    patientIDinSettings = e.myParam.patientType;
                // Only the first APRProtocol of the returned set is used.
                HashSet<APRProtocol> apr = myConn.getProtocolSettings(e.myParam.protocol);
                foreach (APR setting in apr.First().settings)
                {
                    // A request with patientType 3 matches only settings whose patientType is
                    // NORMAL; if nothing matches, no selection changes and no event is raised.
                    if ((setting.patientType.Equals("BABY") && patientIDinSettings == 1)
                        || (setting.patientType.Equals("THIN") && patientIDinSettings == 2)
                        || (setting.patientType.Equals("NORMAL") && patientIDinSettings == 3)
                        || (setting.patientType.Equals("FAT") && patientIDinSettings == 4))
                    {
                        GeneratorAPR aGene = new GeneratorAPR(setting, e.myParam.protocol.myContext);
                        // With BypassCMTAPR true, the table APR link is cleared so listeners
                        // receive generator settings without a table position.
                        if (!string.IsNullOrEmpty(aGene.tableAPRid) && Convert.ToBoolean(myApp.settings.BypassCMTAPR))
                        {
                            aGene.tableAPRid = null;
                        }

                        HashSet<string> bodyPartSet = new HashSet<string>();
                        Procedures procedures = myConn.getProceduresByProtocolID(e.myParam.protocol.myId);
                        // When the protocol belongs to procedures, the first one supplies the body
                        // part and is selected; displayBodyParts refills both lists and preselects
                        // -2, so the procedure's own protocols are reloaded afterwards.
                        if (procedures.Count() > 0) {
                            Procedure proc = procedures.First();
                            bodyPartSet.Add(proc.myBodyPart);
                            selectedBodyParts.Clear();
                            selectedBodyParts.Add(proc.myBodyPart);
                            displayBodyParts(bodyPartSet);
                            foreach (ScrollObject aSO in proceduresList.Collection)
                            {
                                Procedure aProc = (Procedure)aSO.myObject;
                                if (aProc.myId == proc.myId)
                                {
                                    proceduresList.selectItem(aSO);
                                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | proceduresList.selectItem(" + aProc.myId + ")");
                                }
                            }
                            Protocols protocols = myConn.getProtocols(proc);
                            protocolsList.fill(protocols);
                        }
                        else
                        {
                            // For a protocol that belongs to no procedure, the protocol's own body
                            // part is used, and the orphan protocol list that displayBodyParts
                            // fills is left in place.
                            bodyPartSet.Add(e.myParam.protocol.myBodyPart);
                            selectedBodyParts.Clear();
                            selectedBodyParts.Add(e.myParam.protocol.myBodyPart);
                            displayBodyParts(bodyPartSet);
                        }
                        // The protocol is looked up by id in whichever list was filled above; if
                        // it is absent, no restore event is raised.
                        foreach(ScrollObject aSO in protocolsList.Collection)
                        {
                            Protocol aProt;
                            aProt = aSO.myObject as Protocol;
                            if (aProt.myId == e.myParam.protocol.myId)
                            {
                                protocolsList.selectItem(aSO, true);
                                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | protocolsList.selectItem(" + aProt.myId + ")");
                                // Same tableMode split as protocolSelected: modes 3 and 6 go to
                                // tomography, every other mode, 5 included, gets the generator
                                // APR.
                                if ((e.myParam.protocol.myContext.tableMode != 3) && (e.myParam.protocol.myContext.tableMode != 6))
                                {
                                    if (RestoreAPR != null)
                                    {
                                        RestoreAPR(3, new ObjectEventArgs<GeneratorAPR>(aGene));
                                    }
                                }
                                else
                                {
                                    if (RestoreTomographyAPR != null)
                                    {
                                        RestoreTomographyAPR(this, new ObjectEventArgs<Protocol>(e.myParam.protocol));
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Marshalled to the UI thread because suspensionNotUsed is a dependency property;
        /// direct-mode input being active means suspension is in use.
        /// </summary>
        public void directModeInputReceived(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            (Refresh)delegate
            {
                suspensionNotUsed = !e.myParam;
            });
        }
        /// <summary>
        /// Sets tableReady on the UI thread, at Background priority, when the table socket is
        /// connected.
        /// </summary>
        private void tableAvailable(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            (Refresh)delegate
            {
                tableReady = true;
            });
        }
        private void tableNotAvailable(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            (Refresh)delegate
            {
                tableReady = false;
            });
        }
        /// <summary>
        /// Clears only the table-request state 5; a pending protocol state (7 or 1) is left alone.
        /// </summary>
        private void positionReached(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send,
            (Refresh)delegate
            {
                if (myState == 5)
                    myState = 0;
            });
        }
        /// <summary>
        /// Requests a stored table position by id; myState 5 stays until positionReached sees the
        /// position reached or a table error.
        /// </summary>
        private void customizedPositionButtonClicked(object sender, RoutedEventArgs e)
        {
            StringEventArgs eventArgs = e as StringEventArgs;
            string configID = eventArgs.myParam;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | Control | customizedPositionButtonClicked(" + configID + ")");
            myState = 5;
            TableConfiguration position = myConn.getTableAPRByID(configID);
            if (RestoreTableAPR != null)
                RestoreTableAPR(0, new ObjectEventArgs<TableConfiguration>(position));
            // Highlights the clicked position once the event has been raised.
            positionsSelector.selectById(configID);
        }
        #endregion
        #region Dock APR sandbox
        /// <summary>
        /// Applies only in multi-selection mode: the "display procedures" panel is shown once at
        /// least one part is chosen and hidden again when the set becomes empty.
        /// </summary>
        private void bodyPartsCollectionModified(object sender, EventArgs e)
        {
            if (bodyPartListSelected)
            {
                if (selectedBodyParts.Count() == 0)
                {
                    displayProceduresPanel.Visibility = Visibility.Hidden;
                }
                else
                {
                    displayProceduresPanel.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Stores the id and highlights it in patientSelector; it does not reload any APR by
        /// itself.
        /// </summary>
        private void selectPatientType(string type)
        {
            currentPatientType = type;
            patientSelector.selectById(currentPatientType);
        }
        private void patientChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs eventArgs = e as StringEventArgs;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | Control | patientChangeQuery(" + eventArgs.myParam + ")");
            selectPatientType(eventArgs.myParam);
            // Reloads the selected protocol so the APR for the new patient type is raised; with no
            // selected protocol nothing happens.
            loadCurrentProtocol();
        }
        /// <summary>
        /// Builds the protocol list for the "all" pseudo-procedure by starting with the orphan
        /// protocols and adding each visible protocol of each visible procedure whose id is not
        /// already present. Example: orphans {4}, procedure A {4, 7}, procedure B {7, 9} gives {4,
        /// 7, 9}.
        /// </summary>
        private Protocols getAllProtocols(PlatinumHashSet<string> bparts)
        {
            Protocols res = myConn.getVisibleOrphaneProtocolsByBodyParts(bparts);
            foreach (Procedure proc in myConn.getVisibleProceduresByBodyParts(bparts, true))
            {
                foreach (Protocol prot in myConn.getVisibleProtocols(proc))
                {
                    bool dprot = true;
                    // Linear scan by myId for each candidate, so duplicates are found by id rather
                    // than by object identity.
                    foreach (Protocol xprot in res)
                    {
                        if (xprot.myId == prot.myId)
                        {
                            dprot = false;
                        }
                    }
                    if (dprot)
                    {
                        res.Add(prot);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Handles a click on a procedure: stitching procedures are handed off through
        /// StartStitchingAPRExam, others fill the protocol list and, with auto-progress, load its
        /// first protocol.
        /// </summary>
        private void procedureSelected(object sender, ObjectEventArgs<ScrollObject> e)
        {
            try
            {
                ScrollObject so = e.myParam;
                Procedure myProcedure = so.myObject as Procedure;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | Control | procedureSelected(" + myProcedure.myId + ")");
                proceduresList.selectItem(so);
                // The default patient type is reapplied on every procedure choice, overriding a
                // manual change made before.
                if (!myApp.settings.defaultPatient.Equals("NONE"))
                {
                    selectPatientType(myApp.settings.defaultPatient);
                }
                if (myProcedure.stitchingContext != null)
                {
                    if (StartStitchingAPRExam != null)
                        StartStitchingAPRExam(this, new ObjectEventArgs<Procedure>(myProcedure));
                }
                else
                {
                    // Marks a protocol as pending before the list is filled, so the next prep
                    // release can advance through loadNextProtocol.
                    myState = 7;
                    Protocols protocols;
                    // -1 and -2 are the pseudo-procedures that displayBodyParts adds: all
                    // protocols for the selected parts, or only those without a procedure.
                    if (myProcedure.myId == -1)
                    {
                        protocols = getAllProtocols(selectedBodyParts);
                    }
                    else if (myProcedure.myId == -2)
                    {
                        protocols = myConn.getVisibleOrphaneProtocolsByBodyParts(selectedBodyParts);
                    }
                    else
                    {
                        protocols = myConn.getVisibleProtocols(myProcedure);
                    }
                    protocolsList.fill(protocols);
                    // With auto-progress, the first protocol is selected and its APR raised
                    // straight away; an empty list selects nothing.
                    if (Convert.ToBoolean(myApp.settings.protocolsAutoProgress))
                    {
                        if (protocolsList.Collection.Count() > 0)
                        {
                            ScrollObject aSO = protocolsList.Collection.ElementAt(0);
                            if (aSO != null)
                            {
                                protocolSelected(this, new ObjectEventArgs<ScrollObject>(aSO));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to display current procedure - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }
        /// <summary>
        /// Raises RestoreAPR for the selected protocol's setting that matches the patient type
        /// highlighted in patientSelector.
        /// </summary>
        private void loadCurrentProtocol()
        {
            try
            {
                ScrollObject aSO = protocolsList.Selection;
                if (aSO != null)
                {
                    Protocol myProtocol = aSO.myObject as Protocol;
                    protocolsList.selectItem(aSO);
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | protocolsList.selectItem(" + myProtocol.myId + ")");
                    HashSet<APRProtocol> apr = myConn.getProtocolSettings(myProtocol);
                    GeneratorAPR res = null;
                    // Every setting of every APRProtocol is checked and a later match replaces an
                    // earlier one, so the last matching setting is the one raised.
                    foreach (APRProtocol aprp in apr)
                    {
                        foreach (APR aAPR in aprp.settings)
                        {
                            if (patientSelector.Selection.myId.Equals(aAPR.patientType))
                            {
                                res = new GeneratorAPR(aAPR, myProtocol.myContext);
                            }
                        }
                    }
                    if (res != null)
                    {
                        if (RestoreAPR != null)
                            RestoreAPR(0, new ObjectEventArgs<GeneratorAPR>(res));
                    }
                    else
                    {
                        // Reached when the protocol has no setting for the selected patient type;
                        // nothing is raised in that case.
                        myLogs.addLogEntry("Could not retrieve correct APR regarding current selected patient type", 1);
                    }
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to display current protocol - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }
        private void protocolSelected(object sender, ObjectEventArgs<ScrollObject> e)
        {
            // Selection is set and read back, so the rest works from whatever the list accepted.
            protocolsList.Selection = e.myParam;
            ScrollObject aSO = protocolsList.Selection;
            if (aSO != null)
            {
                Protocol myProtocol = aSO.myObject as Protocol;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | Control | protocolSelected(" + myProtocol.myId + ")");
                if (myProtocol.myContext.tableMode == 3 || myProtocol.myContext.tableMode == 6)
                {
                    // Tomo clinic mode or tomo-dedicated mode
                    try
                    {
                        // Only the tomography call has its own catch; an exception from a urology
                        // listener reaches the caller.
                        if (RestoreTomographyAPR != null)
                            RestoreTomographyAPR(this, new ObjectEventArgs<Protocol>(myProtocol));
                    }
                    catch (Exception ex)
                    {
                        myLogs.addLogEntry("Unable to display current tomography protocol - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                    }
                }
                else if (myProtocol.myContext.tableMode == 5)
                {
                    // Urology mode
                    if (RestoreUrologyAPR != null)
                        RestoreUrologyAPR(this, new ObjectEventArgs<Protocol>(myProtocol));
                }
                else
                {
                    // This case applies in standard workflow & scanography mode that uses AEC protocols
                    loadCurrentProtocol();
                }
            }
        }
        /// <summary>
        /// Updates the colour at once without a dispatcher hop, so callers must already be on the
        /// UI thread.
        /// </summary>
        public void tablePresetSucceeded(bool success)
        {
            tablePresetOK = success;
            updateProtocolColor();
        }
        /// <summary>
        /// Body parts, procedures and protocols can be chosen only while the main page allows it
        /// (this page shown and the table ready).
        /// </summary>
        public void setModeSelectionEnabled(bool enabled)
        {
            // Disabling the frame also disables every control inside it.
            normalFrame.IsEnabled = enabled;
        }
        public void generatorPresetSucceeded(bool success)
        {
            // Routes through the dispatched overload, so this may be called from any thread.
            generatorPresetSucceeded(this, new BoolEventArgs(success));
        }
        private void generatorPresetSucceeded(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            (Refresh)delegate
            {
                generatorPresetOK = e.myParam;
                updateProtocolColor();
            });
        }
        private void updateProtocolColor()
        {
            // The normal selection colour is used only when both presets succeeded; either failure
            // shows modifiedAPRColor on the selected protocol.
            if (generatorPresetOK && tablePresetOK)
            {
                protocolsList.SetResourceReference(PlatinumScroll.SelectedItemBackgroundProperty, "scrollSelectionDynamic");
            }
            else
            {
                protocolsList.SetResourceReference(PlatinumScroll.SelectedItemBackgroundProperty, "modifiedAPRColor");
            }
        }
        private void updateUILang()
        {
            // Captions come from the current language settings, and the positions caption is
            // upper-cased.
            patientSelector.myCaption.Text = myApp.myLanguageSettings.traductions.patientSelector;
            backToBodyPartsLabel.Text = myApp.myLanguageSettings.traductions.bodyPartSelection;
            displayProceduresLabel.Text = myApp.myLanguageSettings.traductions.displayProcedures; 
            positionsSelector.myCaption.Text = myApp.myLanguageSettings.traductions.positionsGroupBox.ToUpper();
            proceduresEntitledLabel.Content = " :";            
        }
        private void bodyPart_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        private void bodyPart_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Moves a pending protocol (7) to "exposed" (1), so the next prep release loads the
        /// following protocol.
        /// </summary>
        private void XREnded(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send,
            (Refresh)delegate
            {
                if (myState == 7)
                    myState = 1;
            });
        }
        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches prep, scopy and X-ray handlers and returns to the body-part view each time
            // the page leaves the screen.
            subscribeTempEvents(false);
            resetDisplay();
        }
        private void prepPressed(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (Refresh)delegate
            {
                // The event value is true while prep is pressed; the release (false) is what may
                // advance the protocol.
                prepCurrentlyReleased = !e.myParam;
                if (!e.myParam)
                {
                    if (myState == 7)
                    {
                        // With a protocol pending and no generator connection, the release
                        // advances at once because no X-ray end will arrive to set state 1.
                        if (!myGeneratorService.isConnected())
                        {
                            loadNextProtocol();
                        }
                    }
                    else if (myState == 1)
                    {
                        loadNextProtocol();
                    }
                }
            });
        }
        private void scopyPressed(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            (Refresh)delegate
            {
                scopyCurrentlyReleased = !e.myParam;
            });
        }
        /// <summary>
        /// Resets myState to 0 and, when auto-progress is on, selects the protocol after the
        /// current one. Example: selection myStackIndex 2 in a list of 4 gives nextSOIndex 3, 3
        /// &lt;= 4, so ElementAt(2) is selected and myState returns to 7; at the last index the
        /// check fails and myState stays 0.
        /// </summary>
        private void loadNextProtocol()
        {
            myState = 0;
            if (Convert.ToBoolean(myApp.settings.protocolsAutoProgress))
            {
                ScrollObject aSO = protocolsList.Selection;
                if (aSO != null)
                {
                    uint nextSOIndex = aSO.myStackIndex + 1;
                    if (nextSOIndex <= protocolsList.Collection.Count())
                    {
                        myState = 7;
                        int nextSOIndexAsInt = Convert.ToInt32(nextSOIndex);
                        protocolSelected(this, new ObjectEventArgs<ScrollObject>(protocolsList.Collection.ElementAt(nextSOIndexAsInt - 1)));
                    }
                }
            }
        }
        /// <summary>
        /// Parameterless delegate type that the anonymous methods are cast to, because
        /// Dispatcher.BeginInvoke and UIThreadExecution take a Delegate.
        /// </summary>
        private delegate void Refresh();

        #region Dependancies management
        private void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            // Hands the rebuild to PlatinumTools.UIThreadExecution with Normal priority, as the
            // other App event handlers do.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal,
            (Refresh)delegate
            {
                synchrone_BDDContent();
            });
        }
        /// <summary>
        /// Returns the page to the body-part view and rebuilds the table-position buttons from the
        /// visible table APRs, keyed by id with their icon resource.
        /// </summary>
        private void synchrone_BDDContent()
        {
            try
            {
                // Resetting display
                resetDisplay();

                // Updating site ares selector
                StringResources temp = new StringResources();
                foreach (TableConfiguration tabConf in myConn.getVisibleTableAPR())
                {
                    StringResource strRes = new StringResource(tabConf.id, tabConf.resourceIcon);
                    temp.Add(strRes);
                }
                // With no visible table APR the selector is collapsed and keeps no layout space.
                if (temp.Count() > 0)
                {
                    positionsSelector.Visibility = Visibility.Visible;
                    positionsSelector.connectToDB(temp);
                }
                else
                {
                    positionsSelector.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to handle BDD update (apr selecion page) - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal,
            (Refresh)delegate
            {
                synchrone_Settings();
            });
        }
        /// <summary>
        /// Applies language texts and shows the patient selector only when APR is enabled; Hidden
        /// keeps its layout space.
        /// </summary>
        private void synchrone_Settings()
        {
            // Updating text
            updateUILang();
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                patientSelector.Visibility = Visibility.Visible;
            }
            else
            {
                patientSelector.Visibility = Visibility.Hidden;
            }
        }
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal,
            (Refresh)delegate
            {
                synchrone_BDDConnection();
            });
        }
        /// <summary>
        /// Closes the current connection through DatabaseManager before asking for a new one;
        /// without a database the page is reset and positions are hidden.
        /// </summary>
        private void synchrone_BDDConnection()
        {
            if (myConn != null)
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            if (myApp.isDatabaseFound())
            {
                // Connecting to database
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
                synchrone_BDDContent();
                isDatabaseConnected = true;
            }
            else
            {
                // Setting general stuff
                resetDisplay();
                isDatabaseConnected = false;
                positionsSelector.Visibility = Visibility.Collapsed;
            }

            // Initializing BDD dependance widgets
            patientSelector.connectToDB(PlatinumIDs.PatientTypes.getDBResources(myConn.getPatientTypes()));
            currentPatientType = patientSelector.Selection.myId;
        }
        #endregion
        /// <summary>
        /// Subscribes or detaches the handlers needed only while the page is shown.
        /// </summary>
        private void subscribeTempEvents(bool subscribe)
        {
            if (subscribe)
            {
                myGeneratorService.XRaysEnded += new GeneratorService.XRaysEndedHandler(XREnded);
                myTableService.PrepPressed += new TableService.PrepPressedHandler(prepPressed);
                myTableService.ScopyPressed += new TableService.ScopyPressedHandler(scopyPressed);
            }
            else
            {
                // Removing a new delegate for the same method and target detaches the earlier
                // subscription, because delegates compare by method and target.
                myGeneratorService.XRaysEnded -= new GeneratorService.XRaysEndedHandler(XREnded);
                myTableService.PrepPressed -= new TableService.PrepPressedHandler(prepPressed);
                myTableService.ScopyPressed -= new TableService.ScopyPressedHandler(scopyPressed);
            }
        }
        /// <summary>
        /// Subscribes the visible-only events and applies bodyPartsSelectionMode: 0 shows the
        /// combined body-part buttons, 1 hides them, 2 hides them and turns on multi-selection. Any
        /// other value leaves visibility and bodyPartListSelected as they were.
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            subscribeTempEvents(true);
            ushort mode = Convert.ToUInt16(myApp.settings.bodyPartsSelectionMode);
            if (mode == 0)
            {
                abdomenAndSpineButton.Visibility = Visibility.Visible;
                thoraxAndSpineButton.Visibility = Visibility.Visible;
                craneAndSpineButton.Visibility = Visibility.Visible;
                pelvisAndSpineButton.Visibility = Visibility.Visible;
                bodyPartListSelected = false;
            }
            else if (mode == 1)
            {
                abdomenAndSpineButton.Visibility = Visibility.Collapsed;
                thoraxAndSpineButton.Visibility = Visibility.Collapsed;
                craneAndSpineButton.Visibility = Visibility.Collapsed;
                pelvisAndSpineButton.Visibility = Visibility.Collapsed;
                bodyPartListSelected = false;
            }
            else if (mode == 2)
            {
                abdomenAndSpineButton.Visibility = Visibility.Collapsed;
                thoraxAndSpineButton.Visibility = Visibility.Collapsed;
                craneAndSpineButton.Visibility = Visibility.Collapsed;
                pelvisAndSpineButton.Visibility = Visibility.Collapsed;
                bodyPartListSelected = true;
            }
        }
        /// <summary>
        /// In multi-selection mode, opens the procedure list for all parts chosen so far.
        /// </summary>
        private void displayProcedures_Click(object sender, RoutedEventArgs e)
        {
            displayBodyParts(selectedBodyParts);
            displayProceduresPanel.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Builds the displayed name as a comma-separated list: "Thorax" then "Spine" gives
        /// "THORAX, SPINE", since the setter upper-cases each step.
        /// </summary>
        private void updateProceduresSet(string trad)
        {
            if (string.IsNullOrEmpty(currentProcedureName))
            {
                currentProcedureName = trad;
            }
            else
            {
                currentProcedureName += ", " + trad;
            }
        }
        /// <summary>
        /// All single-part buttons follow this pattern and do nothing when APR is disabled.
        /// </summary>
        private void craneButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    // In multi-selection mode the button's current background tells whether the
                    // part is selected; a click toggles the part and the colour together.
                    if (craneButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("CRANE");
                        craneButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("CRANE");
                        craneButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    // In single-click mode the set is replaced by this one part and the procedure
                    // list opens at once.
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("CRANE");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }
        /// <summary>
        /// Shows the procedure list for a set of body parts: it builds the displayed name, fills
        /// proceduresList and protocolsList, and preselects the -2 pseudo-procedure.
        /// </summary>
        private void displayBodyParts(HashSet<string> bodyParts)
        {
            currentProcedureName = "";
            // Names are added in the set's enumeration order; a key outside the seven known parts
            // adds nothing to the name.
            foreach (string bodyPart in bodyParts)
            {
                if (bodyPart.Equals("ABDOMEN"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.abdomen);
                }
                else if (bodyPart.Equals("ARMS"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.arms);
                }
                else if (bodyPart.Equals("CRANE"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.crane);
                }
                else if (bodyPart.Equals("LEGS"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.legs);
                }
                else if (bodyPart.Equals("PELVIS"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.pelvis);
                }
                else if (bodyPart.Equals("SPINE"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.spine);
                }
                else if (bodyPart.Equals("THORAX"))
                {
                    updateProceduresSet(myApp.myLanguageSettings.traductions.thorax);
                }
            }

            // Displaying result list
            Procedures res = myConn.getVisibleProceduresByBodyParts(bodyParts, true);
            Protocols protNoProc = myConn.getVisibleOrphaneProtocolsByBodyParts(bodyParts);
            // The two pseudo-procedures always head the list, before any database procedure.
            Procedure tempProcedure = new Procedure(-1, "", myApp.myLanguageSettings.traductions.allProcedure, null, null, null);
            Procedure tempProcedureNoProc = new Procedure(-2, "", myApp.myLanguageSettings.traductions.orphanProcedure, null, null, null);
            Procedures final = new Procedures();
            final.Add(tempProcedure);
            final.Add(tempProcedureNoProc);
            foreach (Procedure aPr in res)
            {
                bool add = true;
                // A stitching procedure is listed only when it has more than one protocol.
                if (aPr.stitchingContext != null)
                {
                    add = aPr.myProtocols.Count() > 1;
                }
                if (add)
                {
                    final.Add(aPr);
                }
            }
            proceduresList.fill(final);
            // The protocol list starts with the orphan protocols, to match the -2 entry selected
            // just below.
            protocolsList.fill(protNoProc);
            foreach (ScrollObject aSO in proceduresList.Collection)
            {
                Procedure aProc = (Procedure)aSO.myObject;
                if (aProc.myId == -2)
                {
                    proceduresList.selectItem(aSO);
                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | proceduresList.selectItem(" + aProc.myId + ")");
                }
            }            
            // Reapplies the default patient type each time a new set of body parts is shown.
            if (!myApp.settings.defaultPatient.Equals("NONE"))
            {
                selectPatientType(myApp.settings.defaultPatient);
            }
            hideBodyShape();
        }
        /// <summary>
        /// Switches from the body-part view to the procedure and protocol lists.
        /// </summary>
        private void hideBodyShape()
        {
            positionsGrid.Visibility = Visibility.Hidden;
            displayProceduresPanel.Visibility = Visibility.Hidden;
            proceduresListGrid.Visibility = Visibility.Visible;
            bodyPartsGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Returns to the body-part view with no parts selected, myState 0 and an empty protocol
        /// list; proceduresList keeps its items but is collapsed.
        /// </summary>
        public void resetDisplay()
        {
            myState = 0;
            proceduresListGrid.Visibility = Visibility.Collapsed;
            bodyPartsGrid.Visibility = Visibility.Visible;
            positionsGrid.Visibility = Visibility.Visible;
            selectedBodyParts.Clear();
            // In multi-selection mode every part button also goes back to the unselected colour
            // and the displayed name is cleared.
            if (bodyPartListSelected)
            {
                displayProceduresPanel.Visibility = Visibility.Visible;
                selectedBodyParts.Clear();
                currentProcedureName = "";
                legsButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                armButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                craneButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                thoraxButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                abdomenButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                pelvisButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                spineButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
            }
            else
            {
                displayProceduresPanel.Visibility = Visibility.Hidden;
            }
            // A new empty collection replaces the old one rather than clearing it.
            protocolsList.Collection = new ObservableCollection<ScrollObject>();
        }
        /// <summary>
        /// Same toggle or replace pattern as craneButton_Click, for SPINE.
        /// </summary>
        private void spineButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    if (spineButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("SPINE");
                        spineButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("SPINE");
                        spineButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("SPINE");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }
        /// <summary>
        /// Same toggle or replace pattern as craneButton_Click, for THORAX.
        /// </summary>
        private void thoraxButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    if (thoraxButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("THORAX");
                        thoraxButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("THORAX");
                        thoraxButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("THORAX");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }
        /// <summary>
        /// Same toggle or replace pattern as craneButton_Click, for ARMS.
        /// </summary>
        private void armButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    if (armButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("ARMS");
                        armButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("ARMS");
                        armButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("ARMS");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }
        /// <summary>
        /// Same toggle or replace pattern as craneButton_Click, for ABDOMEN.
        /// </summary>
        private void abdomenButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    if (abdomenButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("ABDOMEN");
                        abdomenButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("ABDOMEN");
                        abdomenButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("ABDOMEN");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }        
        /// <summary>
        /// Same toggle or replace pattern as craneButton_Click, for PELVIS.
        /// </summary>
        private void pelvisButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    if (pelvisButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("PELVIS");
                        pelvisButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("PELVIS");
                        pelvisButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("PELVIS");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }        
        /// <summary>
        /// Same toggle or replace pattern as craneButton_Click, for LEGS.
        /// </summary>
        private void legsButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                if (bodyPartListSelected)
                {
                    if (legsButton.Background.Equals((SolidColorBrush)(Application.Current.FindResource("orangeBodyColor"))))
                    {
                        selectedBodyParts.Remove("LEGS");
                        legsButton.SetResourceReference(Button.BackgroundProperty, "purpleLightBodyColorDynamic");
                    }
                    else
                    {
                        selectedBodyParts.Add("LEGS");
                        legsButton.SetResourceReference(Button.BackgroundProperty, "orangeBodyColor");
                    }
                }
                else
                {
                    selectedBodyParts.Clear();
                    selectedBodyParts.Add("LEGS");
                    displayBodyParts(selectedBodyParts);
                }
            }
        }
        /// <summary>
        /// Combined buttons always replace the set with two parts and open the list, whatever the
        /// selection mode.
        /// </summary>
        private void pelvisAndSpineButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                selectedBodyParts.Clear();
                selectedBodyParts.Add("PELVIS");
                selectedBodyParts.Add("SPINE");
                displayBodyParts(selectedBodyParts);
            }
        }
        /// <summary>
        /// Replaces the set with ABDOMEN and SPINE and opens their procedure list when APR is
        /// enabled.
        /// </summary>
        private void abdomenAndSpineButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                selectedBodyParts.Clear();
                selectedBodyParts.Add("ABDOMEN");
                selectedBodyParts.Add("SPINE");
                displayBodyParts(selectedBodyParts);
            }
        }        
        /// <summary>
        /// Replaces the set with THORAX and SPINE and opens their procedure list when APR is
        /// enabled.
        /// </summary>
        private void thoraxAndSpineButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                selectedBodyParts.Clear();
                selectedBodyParts.Add("THORAX");
                selectedBodyParts.Add("SPINE");
                displayBodyParts(selectedBodyParts);
            }
        }        
        /// <summary>
        /// Replaces the set with CRANE and SPINE and opens their procedure list when APR is
        /// enabled.
        /// </summary>
        private void craneAndSpineButton_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToBoolean(myApp.settings.aprEnabled))
            {
                selectedBodyParts.Clear();
                selectedBodyParts.Add("CRANE");
                selectedBodyParts.Add("SPINE");
                displayBodyParts(selectedBodyParts);
            }
        }
        /// <summary>
        /// Records which popup is open, taken from the StringEventArgs parameter, and forwards the
        /// same routed arguments to popupOpens.
        /// </summary>
        private void popupOpened(object sender, RoutedEventArgs e)
        {
            StringEventArgs eventArgs = e as StringEventArgs;
            openedPopup = eventArgs.myParam;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | popupOpened(" + openedPopup + ")");
            if (popupOpens != null)
                popupOpens(this, e);
        }
        /// <summary>
        /// Clears the open popup name and forwards the same routed arguments to popupCloses.
        /// </summary>
        private void popupClosed(object sender, RoutedEventArgs e)
        {
            openedPopup = null;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | APRSelectionPage | View | popupClosed");
            if (popupCloses != null)
                popupCloses(this, e);
        }

        #endregion
        /// <summary>
        /// Returns from the lists to the body-part view.
        /// </summary>
        private void displayBodyParts_Click(object sender, RoutedEventArgs e)
        {
            resetDisplay();
        }
        #region Destroying page
        /// <summary>
        /// Only an explicit Dispose releases the database connection; the finalizer passes false
        /// and touches nothing, and any failure is logged rather than thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (myConn != null)
                    {
                        myConn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logs.Instance.addLogEntry("Unable to dispose (APRSelectionPage) - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is skipped once the connection has been released.
            GC.SuppressFinalize(this);
        }

        ~APRSelectionPage()
        {
            Dispose(false);
        }
        #endregion
    }
}
