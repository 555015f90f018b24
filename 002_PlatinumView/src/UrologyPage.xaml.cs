/*
 * Drives a WPF page for urology exams. Its core is two pairs of toggles: column left or right, and
 * table seated or standing. They drive an animated drawing of the table, choose a urology table
 * preset and let the user pick a urology protocol from the database. Application events for
 * settings, database content and database connection are queued onto the UI thread, where they
 * refresh the captions, the patient types and the protocol-list button. When a protocol is loaded,
 * the page stores it, which shows the patient selector. It then looks up the APR settings for the
 * selected patient type, fills in a table preset id from the toggles if none is set, and raises
 * RestoreAPR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media.Effects;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour UrologyPage.xaml
    /// </summary>
    public partial class UrologyPage : Page, INotifyPropertyChanged
    {

        /// <summary>
        /// Raised by protocolSelected with the chosen protocol, but only when that protocol's
        /// context has tableMode 5 and a handler is attached.
        /// </summary>
        public event RestoreUrologyAPRHandler RestoreUrologyAPR;
        /// <summary>
        /// Raised by patientCorpulenceSelected with the matched GeneratorAPR; the sender passed is
        /// the integer 0, not the page.
        /// </summary>
        public event RestoreAPRHandler RestoreAPR;

        private Protocol _myLastUrologyProtocol;
        /// <summary>
        /// The setter ties the patient selector's visibility to this value: hidden while it is
        /// null, visible once a protocol is stored. Assign through the property, not the field, or
        /// the selector will not follow.
        /// </summary>
        private Protocol myLastUrologyProtocol
        {
            get { return _myLastUrologyProtocol; }
            set
            {
                _myLastUrologyProtocol = value;
                if (value == null)
                {
                    patientSelector.Visibility = Visibility.Hidden;
                }
                else
                {
                    patientSelector.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Parameterless delegate used only to wrap the anonymous methods handed to the dispatcher
        /// helpers below.
        /// </summary>
        private delegate void Refresh();

        private App myApp = (App)Application.Current;
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// Connection used before the database is checked; synchrone_BDDConnection closes it
        /// through DatabaseManager and, when a database is found, replaces it with one from the
        /// manager.
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();

        #region Interfaces globales
        public delegate void RestoreUrologyAPRHandler(object sender, ObjectEventArgs<Protocol> e);
        public delegate void RestoreAPRHandler(object sender, ObjectEventArgs<GeneratorAPR> e);
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged and writes a timestamped UI trace of name=value; both happen only
        /// when at least one handler is subscribed, and value is used only in the trace.
        /// </summary>
        private void onPropertyChanged(String name, Object value)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | View | " + name + "=" + value);         
            }
        }

        /// <summary>
        /// CLR wrapper over openedPopupProperty; only writes through this setter notify and trace,
        /// while SetValue calls made directly, as bindings do, bypass it.
        /// </summary>
        public String openedPopup
        {
            get { return (String)GetValue(openedPopupProperty); }
            set
            {
                SetValue(openedPopupProperty, value);
                onPropertyChanged("openedPopup", value);
            }
        }

        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(String), typeof(UrologyPage));
        #endregion


        /// <summary>
        /// Subscribes to application events, shows the main grid, applies language, then connects
        /// and reads content, and finally clears the stored protocol so the patient selector starts
        /// hidden.
        /// </summary>
        public UrologyPage()
        {
            InitializeComponent();

            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
            myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);

            protocolsGrid.Visibility = Visibility.Hidden;
            mainGrid.Visibility = Visibility.Visible;

            // Language goes first; the connection step may replace myConn, and the protocol count
            // below is read from whichever connection results.
            this.synchrone_Settings();
            this.synchrone_BDDConnection();
            
            if (myConn.getUrologyProtocols().Count() > 0)
            {
                aprDisplayButton.Visibility = Visibility.Visible;
            }
            else
            {
                aprDisplayButton.Visibility = Visibility.Hidden;
            }
            // Goes through the property setter, so this hides patientSelector until
            // loadUrologyProtocol stores a protocol.
            myLastUrologyProtocol = null;
        }

        //----------------------
        //---WIDGET DEPENDANCE--
        //----------------------

        void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            // Queues the reconnection on this page's dispatcher at Normal priority, so control
            // updates never run on the thread that raised the event.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(
                delegate()
                {
                    this.synchrone_BDDConnection();
                }));
        }

        public void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            // Content changes are routed through PlatinumTools.UIThreadExecution with the same
            // priority, then reload patient types and the button state.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(
                delegate()
                {
                    this.synchrone_BDDContent();
                }));
        }

        void widgetsDependance_Settings(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(
                                    delegate()
                                    {
                                        this.synchrone_Settings();
                                    }));
        }
        #region synchrone

        /// <summary>
        /// Settings changes currently only affect the displayed language.
        /// </summary>
        void synchrone_Settings()
        {
            this.updateUILang();
        }

        private void updateUILang()
        {
            // Captions come from the current language table; the preset button and protocol label
            // are shown upper-cased.
            loadTablePreset.Content = myApp.myLanguageSettings.traductions.loadUROPreset.ToUpper();
            patientSelector.myCaption.Text = myApp.myLanguageSettings.traductions.patientSelector;
            uroProtoLabel.Content = myApp.myLanguageSettings.traductions.uroProtocols.ToUpper();
        }
        
        /// <summary>
        /// Any exception here is logged as an error and swallowed, so a failed query leaves the
        /// patient list and button visibility as they were.
        /// </summary>
        void synchrone_BDDContent()
        {
            try
            {
                // The patient selector is reloaded from the database's patient types, so its ids
                // are what patientCorpulenceSelected later compares against APR patient types.
                patientSelector.connectToDB(PlatinumIDs.PatientTypes.getDBResources(myConn.getPatientTypes()));
                
                // The protocol-list button is shown only when at least one urology protocol
                // exists, e.g. a count of 0 hides it.
                if (myConn.getUrologyProtocols().Count() > 0)
                {
                    aprDisplayButton.Visibility = Visibility.Visible;
                }
                else
                {
                    aprDisplayButton.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to handle BDD update (urology page) - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// Always closes the current connection first; when no database is found it only hides the
        /// protocol-list button and does not reload content.
        /// </summary>
        void synchrone_BDDConnection()
        {
            if (myConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }

            if (myApp.isDatabaseFound())
            {
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
                this.synchrone_BDDContent();
            }
            else
            {
                aprDisplayButton.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region événements

        private void pageLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {            
        }

        #endregion

        #region table

        /// <summary>
        /// Resets the toggles from settings, e.g. DefaultUROLeft true and DefaultUROSeated false
        /// checks columnLeft and tableStanding. It then snaps the drawing into place without
        /// animation and tells TableService to forbid table movements.
        /// </summary>
        public void newExam()
        {
            columnRight.IsChecked = !Convert.ToBoolean(myApp.settings.DefaultUROLeft);
            columnLeft.IsChecked = Convert.ToBoolean(myApp.settings.DefaultUROLeft);
            tableSitting.IsChecked = Convert.ToBoolean(myApp.settings.DefaultUROSeated);
            tableStanding.IsChecked = !Convert.ToBoolean(myApp.settings.DefaultUROSeated);

            this.fitTableDesign(true);
            // A freshly constructed MovementsForbidden is passed as is, with no fields set here.
            MovementsForbidden myMovementsForbidden = new MovementsForbidden();
            TableService.Instance.forbidTableMovements(myMovementsForbidden);
        }

        #endregion

        /// <summary>
        /// Returns from the protocol list to the main view, applies the default patient unless the
        /// setting is "NONE", then stores the protocol and resolves its APR.
        /// </summary>
        public void loadUrologyProtocol(Protocol p)
        {
            protocolsGrid.Visibility = System.Windows.Visibility.Hidden;
            mainGrid.Visibility = Visibility.Visible;

            if(!myApp.settings.defaultPatient.Equals("NONE"))
            {
                patientSelector.selectById(myApp.settings.defaultPatient);
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | View | patientSelector.selectById(" + myApp.settings.defaultPatient + ")");
            }

            // Must precede patientCorpulenceSelected, which reads the stored protocol; the
            // assignment also makes the patient selector visible.
            myLastUrologyProtocol = p;
            patientCorpulenceSelected();
        }

        #region protocols

        private void patientChangeQuery(object sender, RoutedEventArgs e)
        {
            // Expects the routed event to be a StringEventArgs carrying the chosen patient id; the
            // id is selected and the APR for the current protocol is looked up again.
            StringEventArgs args = e as StringEventArgs;
            String corpulence = args.myParam;
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | patientChangeQuery(" + corpulence + ")");

            patientSelector.selectById(corpulence);

            patientCorpulenceSelected();
        }

        /// <summary>
        /// Only runs when the connection reports isConnected. It scans every APR of every
        /// APRProtocol of the stored protocol for the selected patient type, and raises RestoreAPR
        /// only if a match was built.
        /// </summary>
        private void patientCorpulenceSelected()
        {
            if (myConn.isConnected)
            {
                HashSet<APRProtocol> mySettings = myConn.getProtocolSettings(myLastUrologyProtocol);

                GeneratorAPR myAPR = null;

                // A later match overwrites an earlier one, so the last matching APR in enumeration
                // order wins; the HashSet gives no defined order among duplicates.
                foreach (APRProtocol apr in mySettings)
                {
                    foreach (APR thisAPR in apr.settings)
                    {
                        if (patientSelector.Selection.myId.Equals(thisAPR.patientType))
                        {
                            myAPR = new GeneratorAPR(thisAPR, myLastUrologyProtocol.myContext);
                        }
                    }
                }

                if (myAPR != null)
                {
                    // A preset id already set on the APR is kept; only an empty or null one is
                    // chosen from the toggles. For example, left checked and seated unchecked
                    // selects UROStandingLeftPreset, turned into a string by concatenating with
                    // "".
                    if (String.IsNullOrEmpty(myAPR.tableAPRid))
                    {
                        if (Convert.ToBoolean(columnLeft.IsChecked)
                            && Convert.ToBoolean(tableSitting.IsChecked))
                        {
                            myAPR.tableAPRid = "" + myApp.settings.UROSeatedLeftPreset;
                        }
                        else if (Convert.ToBoolean(columnLeft.IsChecked)
                            && !Convert.ToBoolean(tableSitting.IsChecked))
                        {
                            myAPR.tableAPRid = "" + myApp.settings.UROStandingLeftPreset;
                        }
                        else if (!Convert.ToBoolean(columnLeft.IsChecked)
                            && Convert.ToBoolean(tableSitting.IsChecked))
                        {
                            myAPR.tableAPRid = "" + myApp.settings.UROSeatedRightPreset;
                        }
                        else if (!Convert.ToBoolean(columnLeft.IsChecked)
                            && !Convert.ToBoolean(tableSitting.IsChecked))
                        {
                            myAPR.tableAPRid = "" + myApp.settings.UROStandingRightPreset;
                        }
                    }

                    if (RestoreAPR != null)
                    {
                        RestoreAPR(0, new ObjectEventArgs<GeneratorAPR>(myAPR));
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the protocol list and returns to the main view without selecting anything.
        /// </summary>
        private void displayBodyParts_Click(object sender, RoutedEventArgs e)
        {
            protocolsGrid.Visibility = System.Windows.Visibility.Hidden;
            mainGrid.Visibility = Visibility.Visible;
        }

        private void protocolSelected(object sender, ObjectEventArgs<ScrollObject> e)
        {
            // Writes the clicked item into the list's selection and reads it back, so a null
            // selection stops here.
            protocolsList.Selection = e.myParam;
            ScrollObject selectedRess = protocolsList.Selection;
            if (selectedRess != null)
            {
                Protocol myProtocol = selectedRess.myObject as Protocol;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | protocolSelected(" + myProtocol.myId + ")");

                // Protocols whose context tableMode is not 5 are ignored here, with no event
                // raised.
                if (myProtocol.myContext.tableMode == 5 && RestoreUrologyAPR != null)
                {
                    RestoreUrologyAPR(this, new ObjectEventArgs<Protocol>(myProtocol));
                }
            }
        }

        #endregion

        /// <summary>
        /// Opens a modal on-screen keyboard window for the clicked TextBox; ShowDialog blocks this
        /// handler until the window closes.
        /// </summary>
        private void fieldClicked(object sender, MouseButtonEventArgs e)
        {
            TextBox field = (TextBox)sender;

            TextBoxFillWindow keyboard = new TextBoxFillWindow(field, true, false);
            keyboard.ShowDialog();
        }
        
        #region Tableau de positionnement

        /// <summary>
        /// Makes each toggle pair behave like radio buttons. Clicking the unchecked one checks it,
        /// unchecks its opposite and redraws with animation; clicking the checked one changes
        /// nothing. The mouse-down is always marked handled so the ToggleButton never toggles
        /// itself and cannot be unchecked by a click.
        /// </summary>
        private void exclusiveCheckedButtons(ToggleButton clicked, ToggleButton opposite, MouseButtonEventArgs e)
        {
            if (!Convert.ToBoolean(clicked.IsChecked))
            {
                opposite.IsChecked = false;
                clicked.IsChecked = true;

                this.fitTableDesign(false);
            }
            e.Handled = true;
        }

        private void columnLeft_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | columnLeft_PreviewMouseLeftButtonDown");
            exclusiveCheckedButtons(columnLeft, columnRight, e);
        }

        private void columnRight_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | columnRight_PreviewMouseLeftButtonDown");
            exclusiveCheckedButtons(columnRight, columnLeft, e);
        }

        private void tableStanding_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | tableStanding_PreviewMouseLeftButtonDown");
            exclusiveCheckedButtons(tableStanding, tableSitting, e);
        }

        private void tableSitting_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | tableSitting_PreviewMouseLeftButtonDown");
            exclusiveCheckedButtons(tableSitting, tableStanding, e);
        }

        /// <summary>
        /// Sends the current side and posture to TableService; a null IsChecked converts to false,
        /// which counts as right column and standing.
        /// </summary>
        private void loadTablePreset_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | UrologyPage | Control | loadTablePreset_Click(columnLeft.IsChecked=" + columnLeft.IsChecked + ", tableSitting.IsChecked=" + tableSitting.IsChecked + ")");
            TableService.Instance.loadUROPreset(Convert.ToBoolean(columnLeft.IsChecked), Convert.ToBoolean(tableSitting.IsChecked));              
        }

        /// <summary>
        /// Positions the table drawing from the toggles: column position, pivot, top offset,
        /// rotation and the horizontal line's Y. It animates over one second with a cubic
        /// ease-in-out when animations are enabled and not disabled by the caller, otherwise it
        /// sets the values at once. Errors are logged, not thrown.
        /// </summary>
        private void fitTableDesign(bool disableAnimations)
        {
            try
            {
                if (Convert.ToBoolean(myApp.settings.ShowAnimations) && !disableAnimations)
                {
                    Storyboard myStory = new Storyboard();

                    CubicEase easing = new CubicEase();
                    easing.EasingMode = EasingMode.EaseInOut;

                    DoubleAnimation posXAnimation;
                    DoubleAnimation posYAnimation;
                    DoubleAnimation posY1Animation;
                    DoubleAnimation posY2Animation;
                    DoubleAnimation rotateAnimation;
                    DoubleAnimation pivotAnimation;

                    // Right column targets position 240 and pivot 260; left targets position 10
                    // and pivot -45.
                    if (Convert.ToBoolean(columnRight.IsChecked))
                    {
                        posXAnimation = new DoubleAnimation(240.0d, new Duration(new TimeSpan(0, 0, 1)));
                        pivotAnimation = new DoubleAnimation(260.0, new Duration(new TimeSpan(0, 0, 1)));
                    }
                    else
                    {
                        posXAnimation = new DoubleAnimation(10.0d, new Duration(new TimeSpan(0, 0, 1)));
                        pivotAnimation = new DoubleAnimation(-45.0, new Duration(new TimeSpan(0, 0, 1)));
                    }

                    // Standing tilts by 20 degrees, top 40 and line at 220; seated tilts by 10
                    // degrees, top 55 and line at 260. The angle is negative on the right side and
                    // positive on the left.
                    if (Convert.ToBoolean(tableStanding.IsChecked))
                    {
                        if (Convert.ToBoolean(columnRight.IsChecked))
                        {
                            rotateAnimation = new DoubleAnimation(-20, new Duration(new TimeSpan(0, 0, 1)));
                        }
                        else
                        {
                            rotateAnimation = new DoubleAnimation(20, new Duration(new TimeSpan(0, 0, 1)));
                        }

                        posYAnimation = new DoubleAnimation(40d, new Duration(new TimeSpan(0, 0, 1)));
                        posY1Animation = new DoubleAnimation(220, new Duration(new TimeSpan(0, 0, 1)));
                        posY2Animation = new DoubleAnimation(220, new Duration(new TimeSpan(0, 0, 1)));
                    }
                    else
                    {
                        if (Convert.ToBoolean(columnRight.IsChecked))
                        {
                            rotateAnimation = new DoubleAnimation(-10, new Duration(new TimeSpan(0, 0, 1)));
                        }
                        else
                        {
                            rotateAnimation = new DoubleAnimation(10, new Duration(new TimeSpan(0, 0, 1)));
                        }
                        posYAnimation = new DoubleAnimation(55d, new Duration(new TimeSpan(0, 0, 1)));
                        posY1Animation = new DoubleAnimation(260, new Duration(new TimeSpan(0, 0, 1)));
                        posY2Animation = new DoubleAnimation(260, new Duration(new TimeSpan(0, 0, 1)));

                    }

                    posXAnimation.EasingFunction = easing;
                    posYAnimation.EasingFunction = easing;
                    posY1Animation.EasingFunction = easing;
                    posY2Animation.EasingFunction = easing;
                    rotateAnimation.EasingFunction = easing;
                    pivotAnimation.EasingFunction = easing;

                    // Targets are given by element name and resolved in the name scope of mainGrid
                    // when the storyboard begins.
                    Storyboard.SetTargetName(posXAnimation, tableWidget.Name);
                    Storyboard.SetTargetProperty(posXAnimation, new PropertyPath(TubeColumnPanel.ColumnPositionProperty));

                    Storyboard.SetTargetName(posYAnimation, tableWidget.Name);
                    Storyboard.SetTargetProperty(posYAnimation, new PropertyPath("(Canvas.Top)"));

                    Storyboard.SetTargetName(posY1Animation, horizontal.Name);
                    Storyboard.SetTargetProperty(posY1Animation, new PropertyPath(Line.Y1Property));

                    Storyboard.SetTargetName(posY2Animation, horizontal.Name);
                    Storyboard.SetTargetProperty(posY2Animation, new PropertyPath(Line.Y2Property));

                    Storyboard.SetTargetName(rotateAnimation, tableWidget.Name);
                    // Animates the Angle of whatever RotateTransform is currently set as
                    // tableWidget's RenderTransform.
                    Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));

                    Storyboard.SetTargetName(pivotAnimation, tableWidget.Name);
                    Storyboard.SetTargetProperty(pivotAnimation, new PropertyPath(TubeColumnPanel.PivotPositionProperty));

                    myStory.Children.Add(posXAnimation);
                    myStory.Children.Add(posYAnimation);
                    myStory.Children.Add(rotateAnimation);
                    myStory.Children.Add(posY1Animation);
                    myStory.Children.Add(posY2Animation);
                    myStory.Children.Add(pivotAnimation);

                    // Beginning on mainGrid supplies the name scope used to find tableWidget and
                    // horizontal.
                    myStory.Begin(mainGrid);
                }
                else
                {
                    // Removes any running animation from these properties first; otherwise the
                    // animated value would keep overriding the values set below.
                    tableWidget.BeginAnimation(TubeColumnPanel.ColumnPositionProperty, null);
                    tableWidget.BeginAnimation(TubeColumnPanel.PivotPositionProperty, null);
                    tableWidget.BeginAnimation(Canvas.TopProperty, null);
                    horizontal.BeginAnimation(Line.Y1Property, null);
                    horizontal.BeginAnimation(Line.Y2Property, null);
                    // SetCurrentValue changes the value without replacing any binding or local
                    // value source on the property.
                    if (Convert.ToBoolean(columnRight.IsChecked))
                    {
                        tableWidget.SetCurrentValue(TubeColumnPanel.ColumnPositionProperty, 240.0);
                        tableWidget.SetCurrentValue(TubeColumnPanel.PivotPositionProperty, 260.0);
                    }
                    else
                    {
                        tableWidget.SetCurrentValue(TubeColumnPanel.ColumnPositionProperty, 10.0);
                        tableWidget.SetCurrentValue(TubeColumnPanel.PivotPositionProperty, -45.0);
                    }

                    if (Convert.ToBoolean(tableStanding.IsChecked))
                    {

                        if (Convert.ToBoolean(columnRight.IsChecked))
                        {
                            // Rotation is applied by replacing RenderTransform with a new
                            // RotateTransform, which also drops any earlier animation on the old
                            // transform's angle.
                            tableWidget.RenderTransform = new RotateTransform(-20);
                        }
                        else
                        {
                            tableWidget.RenderTransform = new RotateTransform(20);
                        }

                        tableWidget.SetCurrentValue(Canvas.TopProperty, 40d);
                        horizontal.SetCurrentValue(Line.Y1Property, 220d);
                        horizontal.SetCurrentValue(Line.Y2Property, 220d);
                    }
                    else
                    {
                        if (Convert.ToBoolean(columnRight.IsChecked))
                        {
                            tableWidget.RenderTransform = new RotateTransform(-10);
                        }
                        else
                        {
                            tableWidget.RenderTransform = new RotateTransform(10);
                        }

                        tableWidget.SetCurrentValue(Canvas.TopProperty, 55d);
                        horizontal.SetCurrentValue(Line.Y1Property, 260d);
                        horizontal.SetCurrentValue(Line.Y2Property, 260d);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while building or applying the layout is logged as an error, leaving
                // the drawing in its previous state.
                myLogs.addLogEntry("Unable to draw urology table - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        #endregion

        /// <summary>
        /// Swaps to the protocol list only when connected and at least one urology protocol exists;
        /// otherwise the click does nothing.
        /// </summary>
        private void aprDisplayButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (myConn.isConnected)
            {
                Protocols myProtocols = myConn.getUrologyProtocols();
                if (myProtocols.Count() > 0)
                {
                    protocolsList.fill(myProtocols);
                    protocolsGrid.Visibility = Visibility.Visible;
                    mainGrid.Visibility = Visibility.Hidden;
                }
            }
        }

    }
    
}
