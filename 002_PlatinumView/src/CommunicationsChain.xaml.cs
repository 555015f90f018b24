/*
 * Shows the state of the generator, joystick, table socket, BELVEVEX workstation socket and
 * database links, and lets the user reopen, restart or close them. The constructor subscribes to
 * events of the TableService, GeneratorService and Joysticks singletons. Each handler posts a
 * dispatcher call that assigns a code to one property: 0 for OK, 1 for failed, 2 for in progress.
 * Each property setter then posts again, at Render priority, a callback that updates the matching
 * button, stores the value, runs updateError (which raises CommunicationsInError) and raises
 * PropertyChanged with a UI trace. Because storing is deferred, a getter read right after an
 * assignment still returns the previous value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using System.Windows.Threading;

namespace PlatinumView
{
    public partial class CommunicationsChain : Page, ICloneable, INotifyPropertyChanged
    {
        #region ATTRIBUTES AND EVENTS

        /// <summary>
        /// Raised after every state change. It carries true when at least one of the generator,
        /// joystick, table or database links is not OK, or the workstation link failed, so the host
        /// can flag this page.
        /// </summary>
        public delegate void CommunicationsInErrorHandler(object sender, BoolEventArgs e);
        public event CommunicationsInErrorHandler CommunicationsInError;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged and then writes a trace line in the form "HH:mm:ss.fff |
        /// CommunicationsChain | View | GeneratorComConnexion=1". Both steps happen only when
        /// PropertyChanged has a subscriber, so with no listener the change is not traced either.
        /// </summary>
        private void onPropertyChanged(string name, object value)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | View | " + name + "=" + value);
            }
        }

        /// <summary>
        /// The owning window, checked for null and set once in the constructor; backButton_Click
        /// and SGBDReconnect call it.
        /// </summary>
        private Window1 myMainWindow;

        #endregion
        //===============================================================================
        #region CONNEXION STATE PROPERTIES
        /// <summary>
        /// 0 = connexion OK; 1 = échec connexion; 2 = cnx en cours
        /// </summary>
        private delegate void Refresh();
        /// <summary>
        /// Registered without metadata, so the code is null until first assigned. The constructor
        /// does not assign it, so it stays null, and counts as an error in updateError, until the
        /// generator service raises one of its events.
        /// </summary>
        public static readonly DependencyProperty GeneratorComConnexionProperty =
            DependencyProperty.Register("GeneratorComConnexion",
            typeof(Nullable<int>), typeof(CommunicationsChain));

        /// <summary>
        /// The setter writes nothing at once: it posts a Render-priority callback, which runs after
        /// pending Normal-priority work, and the getter keeps returning the old code until then.
        /// For example, when geneOpening assigns 2, the callback later disables generatorButton,
        /// stores 2 and raises CommunicationsInError with true.
        /// </summary>
        public Nullable<int> GeneratorComConnexion
        {
            get { return (Nullable<int>)GetValue(GeneratorComConnexionProperty); }
            set
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(() =>
                {
                    // In a lifted comparison null == 2 is false, so a null code enables the button
                    // just as 0 or 1 does; only an in-progress link blocks a new click.
                    if ((value == 2) && (value.HasValue))
                    {
                        generatorButton.IsEnabled = false;
                    }
                    else
                    {
                        generatorButton.IsEnabled = true;
                    }

                    // property value update and event raising here...
                    SetValue(GeneratorComConnexionProperty, value);

                    // Runs after the value is stored because updateError reads every property
                    // through its getter; run before SetValue, it would judge the old generator
                    // code.
                    updateError();

                    this.onPropertyChanged("GeneratorComConnexion", value);
                }));
            }
        }

        /// <summary>
        /// 0 = connexion OK; 1 = échec connexion; 2 = cnx en cours
        /// </summary>
        public static readonly DependencyProperty joysticksComConnexionProperty =
            DependencyProperty.Register("joysticksComConnexion",
            typeof(Nullable<int>), typeof(CommunicationsChain));
        /// <summary>
        /// Follows the same deferred pattern as GeneratorComConnexion and drives joyComButton; it
        /// is also null until the Joysticks service raises its first event.
        /// </summary>
        public Nullable<int> joysticksComConnexion
        {
            get { return (Nullable<int>)GetValue(joysticksComConnexionProperty); }
            set
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(() =>
                {

                    if ((value == 2) && (value.HasValue))
                    {
                        joyComButton.IsEnabled = false;
                    }
                    else
                    {
                        joyComButton.IsEnabled = true;
                    }

                    // property value update and event raising here...
                    SetValue(joysticksComConnexionProperty, value);

                    // Stored before updateError for the same reason, and CommunicationsInError
                    // subscribers are notified before PropertyChanged listeners.
                    updateError();
                    this.onPropertyChanged("joysticksComConnexion", value);

                }));
            }
        }

        /// <summary>
        /// Holds the three-state table socket code, not a flag. The constructor starts it at 2,
        /// which keeps SocketConnexionButton disabled until the table service reports.
        /// </summary>
        public static readonly DependencyProperty tableSocketConnexionFailedProperty =
            DependencyProperty.Register("tableSocketConnexionFailed",
            typeof(Nullable<int>), typeof(CommunicationsChain));

        public Nullable<int> tableSocketConnexionFailed
        {
            get { return (Nullable<int>)GetValue(tableSocketConnexionFailedProperty); }
            set
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(() =>
                {

                    if ((value == 2) && (value.HasValue))
                    {
                        SocketConnexionButton.IsEnabled = false;
                    }
                    else
                    {
                        SocketConnexionButton.IsEnabled = true;
                    }

                    // property value update and event raising here...
                    SetValue(tableSocketConnexionFailedProperty, value);

                    updateError();
                    this.onPropertyChanged("tableSocketConnexionFailed", value);


                }));
            }
        }

        public static readonly DependencyProperty BELVEVEXSocketConnexionFailedProperty =
            DependencyProperty.Register("BELVEVEXSocketConnexionFailed",
            typeof(Nullable<int>), typeof(CommunicationsChain));

        /// <summary>
        /// Stored, traced and reported through updateError like the other codes (there only 1, a
        /// failed link, counts: with no workstation, workstationType 0, it stays at 2).
        /// </summary>
        public Nullable<int> BELVEVEXSocketConnexionFailed
        {
            get { return (Nullable<int>)GetValue(BELVEVEXSocketConnexionFailedProperty); }
            set
            {
                // Unlike the other codes, no button is enabled or disabled here;
                // BELVEVEXConnexionButton_Click branches on the code itself.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(() =>
                {
                    // property value update and event raising here...
                    SetValue(BELVEVEXSocketConnexionFailedProperty, value);

                    updateError();
                    this.onPropertyChanged("BELVEVEXSocketConnexionFailed", value);


                }));
            }
        }


        /// <summary>
        /// A nullable bool instead of a code: true means the database was not found, as set from
        /// isDatabaseFound in pageLoaded and reconnectSlaveDatabase.
        /// </summary>
        public static readonly DependencyProperty SGBDConnexionFailedProperty =
            DependencyProperty.Register("SGBDConnexionFailed",
            typeof(Nullable<bool>), typeof(CommunicationsChain));
        
        public Nullable<bool> SGBDConnexionFailed
        {
            get { return (Nullable<bool>)GetValue(SGBDConnexionFailedProperty); }
            set
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(() =>
                {
                    // property value update and event raising here...
                    SetValue(SGBDConnexionFailedProperty, value);

                    updateError();
                    this.onPropertyChanged("SGBDConnexionFailed", value);
                    
                    // Unlike the other buttons, this one is set after the events.
                    // Convert.ToBoolean turns a boxed null into false, so the button is enabled
                    // only for true together with multiconsoleMode 2. For example, true with mode
                    // 1, or false with any mode, leaves it disabled.
                    sgbdButton.IsEnabled = (Convert.ToBoolean(value) && myApp.settings.multiconsoleMode == 2);
                }));
            }
        }
        #endregion
        //===============================================================================
        #region OBJECT INSTANTIATION

        private App myApp = (App)System.Windows.Application.Current;
        /// <summary>
        /// Field initializers run before the constructor body, so these singleton references are
        /// ready when the constructor subscribes to their events.
        /// </summary>
        private TableService myTableManager = TableService.Instance;
        private GeneratorService myGeneratorManager = GeneratorService.Instance;
        private Joysticks myJoysticksManager = Joysticks.Instance;
        private Logs myLogs = Logs.Instance;

        #endregion
        //===============================================================================

        public CommunicationsChain(Window1 mainWindow)
        {
            // Any failure below, including the null-window check, is rethrown as a new Exception
            // whose message includes the original one through getEntireExceptionMessage; the
            // original is not attached as InnerException.
            try
            {

                if (mainWindow == null)
                {
                    throw (new Exception("The Settings page can't find the main window"));
                }

                this.myMainWindow = mainWindow;

                // Creates the named controls that the code below and the queued setter callbacks
                // use, so it must run before them.
                InitializeComponent();

                // && binds before ||. The BELVEVEX link starts in progress for workstationType 0, for
                // type 1 when the BELVEVEX hardware connection is not initiated, and for type 3 when
                // the WS connection is not initiated. Every other case starts as OK.
                if(!myTableManager.isBELVEVEXHardwareConnectionInitiated() && myApp.settings.workstationType == 1
                     || !myTableManager.isWSConnectionInitiated() && myApp.settings.workstationType == 3 
                     || myApp.settings.workstationType == 0)
                {
                    this.BELVEVEXSocketConnexionFailed = 2;
                }else{
                    this.BELVEVEXSocketConnexionFailed = 0;
                }
                
                // In multiconsoleMode 2 the shutdown button is disabled and given a white
                // background; this is also the only mode in which the SGBDConnexionFailed setter
                // enables sgbdButton.
                if (myApp.settings.multiconsoleMode == 2)
                {
                    PlatinumViewButton.IsEnabled = false;
                    Logs.Instance.writeUITrace((DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | View | PlatinumViewButton.IsEnabled = false"));
                    PlatinumViewButton.Background = new SolidColorBrush(Colors.White);
                }

                // Starting states: the database counts as not failed until pageLoaded checks it,
                // and the table link is in progress, while the generator and joystick codes stay
                // null. Each assignment is queued, so updateError runs later, once per assignment.
                this.SGBDConnexionFailed = false;
                this.tableSocketConnexionFailed = 2;

                // Each settings change re-runs synchrone_Settings, which re-applies the translated
                // button text.
                myApp.SettingsChanged += new App.SettingsChangedHandler(this.widgetsDependance_Settings);

                // Each link maps its three events onto its code: opening gives 2, established
                // gives 0 and failed gives 1. The BELVEVEX, generator and joystick subscriptions
                // below use the same mapping.
                myTableManager.SocketIsOpening += new TableService.SocketIsOpeningHandler(this.socketOpening);
                myTableManager.SocketConnexionEstablished += new TableService.socketConnexionEstablishedHandler(this.socketEstablished);
                myTableManager.SocketConnexionFailed += new TableService.socketConnexionFailedHandler(this.socketFailed);

                myTableManager.BELVEVEXSocketIsOpening += new TableService.BELVEVEXSocketIsOpeningHandler(this.BELVEVEXOpening);
                myTableManager.BELVEVEXSocketConnexionEstablished += new TableService.BELVEVEXSocketConnexionEstablishedHandler(this.BELVEVEXEstablished);
                myTableManager.BELVEVEXSocketConnexionFailedEvent += new TableService.BELVEVEXSocketConnexionFailedHandler(this.BELVEVEXFailed);

                myGeneratorManager.GeneratorHardwareCommunicationsEstablished += new GeneratorService.GeneratorHardwareCommunicationsEstablishedHandler(this.geneEstablished);
                myGeneratorManager.GeneratorHardwareCommunicationsFailed += new GeneratorService.GeneratorHardwareCommunicationsFailedHandler(this.geneFailed);
                myGeneratorManager.GeneratorHardwareCommunicationsOpening += new GeneratorService.GeneratorHardwareCommunicationsOpeningHandler(this.geneOpening);

                myJoysticksManager.JoysticksHardwareCommunicationsFailed += new Joysticks.joysticksHardwareCommunicationsFailedHandler(this.joysticksFailed);
                myJoysticksManager.JoysticksHardwareCommunicationsEstablished += new Joysticks.joysticksHardwareCommunicationsEstablishedHandler(this.joysticksEstablished);
                myJoysticksManager.JoysticksConnecting += new Joysticks.JoysticksConnectingHandler(this.joysticksConnecting);

                // Applies the current language once at construction; later changes arrive through
                // SettingsChanged.
                synchrone_Settings();
            }
            catch (Exception f)
            {
                throw (new Exception("Unable to initialize CommunicationsChain!" + PlatinumTools.getEntireExceptionMessage(f)));
            }
        }

        /// <summary>
        /// Hands synchrone_Settings to PlatinumTools.UIThreadExecution at Normal priority instead
        /// of calling it directly in the context that raised the event.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            {
                synchrone_Settings();
            }));
        }

        /// <summary>
        /// cette méthode synchronise les paramètres système et les paramètres de l'UI de la page actuelle!
        /// </summary>
        private void synchrone_Settings()
        {
            this.updateUILang();
        }

        /// <summary>
        /// Sets the database flag to the inverse of isDatabaseFound through a Normal-priority
        /// dispatcher call; the setter then posts its own Render-priority update.
        /// </summary>
        private void reconnectSlaveDatabase(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
                {
                    this.SGBDConnexionFailed = (!this.myApp.isDatabaseFound());
                }));
        }

        /// <summary>
        /// Every state handler below posts at Normal priority, and the setter posts again at Render
        /// priority, which WPF runs after Normal work. Calls of the same priority run in posting
        /// order, so if opening and then established are raised back to back, the codes are stored
        /// as 2 and then 0, and the table ends at 0.
        /// </summary>
        private void socketOpening(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.tableSocketConnexionFailed = 2;
            }));
        }

        private void BELVEVEXOpening(object sender, EventArgs e) 
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.BELVEVEXSocketConnexionFailed = 2;
            }));
        }

        private void socketEstablished(object sender , EventArgs e){

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.tableSocketConnexionFailed = 0;
            }));
        }

        private void BELVEVEXEstablished(object sender, EventArgs e) 
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.BELVEVEXSocketConnexionFailed = 0;
            }));
        }

        private void socketFailed(object sender , EventArgs e){
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.tableSocketConnexionFailed = 1;
            }));
        }

        private void BELVEVEXFailed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.BELVEVEXSocketConnexionFailed = 1;
            }));
        }

        /// <summary>
        /// Generator events map as established 0, failed 1 and opening 2; these three handlers are
        /// the only places in this class that assign GeneratorComConnexion.
        /// </summary>
        private void geneEstablished(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                    this.GeneratorComConnexion = 0;
            }));
        }

        private void geneFailed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.GeneratorComConnexion = 1;
            }));
        }

        private void geneOpening(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.GeneratorComConnexion = 2;
            }));
        }

        /// <summary>
        /// Joystick events map the same way, and as with the generator, nothing else in this class
        /// assigns this code.
        /// </summary>
        private void joysticksFailed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.joysticksComConnexion = 1;
            }));
        }

        private void joysticksEstablished(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.joysticksComConnexion = 0;
            }));
        }

        private void joysticksConnecting(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
            {
                this.joysticksComConnexion = 2;
            }));
        }
        //===============================================================================
        #region UI UPDATE
        private void updateUILang()
        {
            // Only the force-close button's text is translated here, read from the current
            // language settings on each call.
            this.forceTotalCloseButton.Content = this.myApp.myLanguageSettings.traductions.closeAllButton;
        }

        /// <summary>
        /// Raises CommunicationsInError with true when the generator, joystick or table code is
        /// not 0 (null included), the database flag is true or the workstation code is 1 (failed
        /// link); with false otherwise.
        /// </summary>
        private void updateError()
        {
            // Starts false and is set by any failing check; no check clears it, so one bad link is
            // enough to report an error.
            Boolean isOneConnexionOnError = false;

            // A lifted != with null is true, so the first test already covers null. Codes null, 1
            // and 2 set the flag, and only 0 leaves it.
            if ((GeneratorComConnexion != 0) || (GeneratorComConnexion == null))
            {
                isOneConnexionOnError = true;
            }

            if ((joysticksComConnexion != 0) || (joysticksComConnexion == null))
            {
                isOneConnexionOnError = true;
            }

            if ((tableSocketConnexionFailed != 0) || (tableSocketConnexionFailed == null))
            {
                isOneConnexionOnError = true;
            }

            // Comparing a Nullable<bool> with true means that both null and false leave the flag
            // unchanged.
            if (SGBDConnexionFailed == true)
            {
                isOneConnexionOnError = true;
            }

            // Only a failed workstation link counts: 2 is also the state of a console without a
            // workstation (workstationType 0).
            if (BELVEVEXSocketConnexionFailed == 1)
            {
                isOneConnexionOnError = true;
            }

            // Raised on every property update even when the result has not changed; two successive
            // assignments of 2 to the table code give two events, each carrying true.
            if (CommunicationsInError != null)
            {
                CommunicationsInError(this, new BoolEventArgs(isOneConnexionOnError));
            }

        }
        #endregion
        //===============================================================================
        #region BUTTON CLICK
        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands navigation back to the owning window's main frame.
            myMainWindow.ShowMainFrame();
        }

        #endregion
        //===============================================================================
        #region CLONEABLE INTERFACE IMPLEMENTATION
        public Object Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares this page's references,
            // such as the main window and the service singletons.
            CommunicationsChain mySelf = (CommunicationsChain)this.MemberwiseClone();
            return mySelf;
        }

        #endregion
        //===============================================================================

        private void joyComButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | joyComButton_Click");
            // Code 1 reopens the joystick port at once. Any other code (0 or null, since 2
            // disables the button) first asks for confirmation and restarts communications only
            // when the window reports 2.
            if (joysticksComConnexion == 1)
            {
                myJoysticksManager.openPort();
            }
            else
            {
                ErrorWindow val1 = new ErrorWindow(2, 0, myApp.myLanguageSettings.traductions.restartJoysticksValidation, myApp.myLanguageSettings.traductions.restartValidationTitle,5);
                val1.ResultAvailable += (object win, IntEventArgs result)=>{
                    if(result.myParam == 2)
                    {
                        myJoysticksManager.restartCommunications();
                    }
                };
                PopupWindowsManager.Instance.displayWindow(val1);
            }
        }

        /// <summary>
        /// Logs only when the worker completed with an error, at level 1 with the full exception
        /// message; a clean completion logs nothing.
        /// </summary>
        private void restartingThreadEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.myLogs.addLogEntry("Restarting joysticks hard com thread ended with errors - " + PlatinumTools.getEntireExceptionMessage(e.Error), 1);
            }
        }

        private void generatorButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | generatorButton_Click");
            // A failed generator link is reinitialized directly; otherwise the confirmed path
            // calls restartCommunications.
            if (GeneratorComConnexion == 1)
            {
                this.myGeneratorManager.InitializeGeneratorServiceConnexion();
            }
            else
            {
                ErrorWindow val1 = new ErrorWindow(2, 0, myApp.myLanguageSettings.traductions.restartGeneValidation, myApp.myLanguageSettings.traductions.restartValidationTitle,5);
                val1.ResultAvailable += (object win, IntEventArgs result)=>{
                    if(result.myParam == 2)
                    {
                        myGeneratorManager.restartCommunications();
                    }
                };
                PopupWindowsManager.Instance.displayWindow(val1);
            }
        }

        private void SocketConnexionButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | SocketConnexionButton_Click");
            // The same rule applies to the table socket: code 1 calls openCommunications, and any
            // other code restarts after confirmation.
            if (tableSocketConnexionFailed == 1)
            {
                myTableManager.openCommunications();
            }
            else
            {
                ErrorWindow val1 = new ErrorWindow(2, 0, myApp.myLanguageSettings.traductions.restartTableValidation, myApp.myLanguageSettings.traductions.restartValidationTitle,5);
                val1.ResultAvailable += (object win, IntEventArgs result)=>{
                    if(result.myParam == 2)
                    {
                        myTableManager.restartCommunications();
                    }
                };
                PopupWindowsManager.Instance.displayWindow(val1);
            }
        }

        private void BELVEVEXConnexionButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | BELVEVEXConnexionButton_Click");
            // As with the table: a failed workstation link is reopened directly, and any other
            // state asks first; on confirmation the BELVEVEX socket is closed and restarted, for
            // workstationType 1 only (closeBELVEVEXCommunications does nothing for other types).
            if (BELVEVEXSocketConnexionFailed == 1)
            {
                myTableManager.openWorkstationCommunications();
            }
            else
            {
                ErrorWindow val1 = new ErrorWindow(2, 0, myApp.myLanguageSettings.traductions.restartBELVEVEXValidation, myApp.myLanguageSettings.traductions.restartValidationTitle,5);
                val1.ResultAvailable += (object win, IntEventArgs result)=>{
                    if(result.myParam == 2)
                    {
                        myTableManager.closeBELVEVEXCommunications();
                    }
                };
                PopupWindowsManager.Instance.displayWindow(val1);
            }
        }

        private void closeAllUpdateUI(object sender, MouseButtonEventArgs e)
        {

        }

        private void forceTotalCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | forceTotalCloseButton_Click");
            // Closes the joystick port, then the table and generator communications. The BELVEVEX
            // socket and the database are not touched, and the displayed codes change only when
            // the services raise their events.
            this.myJoysticksManager.closeCOM();
            this.myTableManager.closeCommunications();
            this.myGeneratorManager.closeCommunications();
        }

        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded event, so the database flag is recomputed every time the page is
            // shown, replacing the false set in the constructor.
            this.SGBDConnexionFailed = (!myApp.isDatabaseFound());
        }

        private void SGBDReconnect(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | SGBDReconnect clicked");
            // The main window does the reconnection itself. This page's flag is refreshed on its
            // next Loaded event or through reconnectSlaveDatabase.
            myMainWindow.reconnectSlaveDatabase();
        }

        private void PlatinumViewButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CommunicationsChain | Control | PlatinumViewButton_Click");
            // Asks for confirmation first; only a result of 2 runs the Windows shutdown command
            // with /s /t 0, which shuts the machine down with no delay.
            ErrorWindow val1 = new ErrorWindow(2, 0, myApp.myLanguageSettings.traductions.restartAllValidation, myApp.myLanguageSettings.traductions.Information, 5);
            val1.ResultAvailable += (object win, IntEventArgs result) =>
            {
                if (result.myParam == 2)
                {
                    try
                    {
                        Process.Start("ShutDown", "/s /t 0");
                    }
                    catch (Exception ex)
                    {
                        // A failed process start is logged at level 1 and not rethrown, so the
                        // console simply stays up.
                        this.myLogs.addLogEntry("Could not shutdown console - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
                    }
                }
            };
            PopupWindowsManager.Instance.displayWindow(val1);
        }
    }
    //===============================================================================
}
