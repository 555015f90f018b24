/*
 * Debug page for driving a generator simulator and a joystick service by hand. The constructor
 * fills the page's combo boxes with labelled items, each carrying a value. The click, check and
 * selection handlers forward the selected value or the typed text to the GeneratorService and
 * GeneratorSimulator singletons. The page also subscribes to two service events that refresh the
 * beep duration and COM port text on the UI thread. unsubscribeEvents must be called to detach the
 * page from those long-lived services.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour DebugGene.xaml
    /// </summary>
    public partial class DebugGene : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the CLR wrappers of numero_error and numero_errorL alongside the dependency
        /// property change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies nothing and does nothing when no handler is attached; otherwise it notifies with
        /// the given property name.
        /// </summary>
        void onPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                     PropertyChanged(this, new PropertyChangedEventArgs(name));
           }

        /// <summary>
        /// Error number appended to "ER" by SetErrorStatus_Click. With the default "200" that sends
        /// "ER200". A WPF binding writes through SetValue directly, so the setter below runs only
        /// when code assigns the property.
        /// </summary>
        public String numero_error
        {
            get { return (String)GetValue(numero_errorProperty); }
            // SetValue runs before the notification, so a listener reading the property sees the
            // new value.
            set { SetValue(numero_errorProperty, value); onPropertyChanged("numero_error");}

        }
       
        /// <summary>
        /// Registered with Default_ValueER as its metadata default. Referencing the constant before
        /// its declaration is valid because constants are not field-initialized at run time.
        /// </summary>
        public static readonly DependencyProperty numero_errorProperty =
            DependencyProperty.Register("numero_error",
                                        typeof(String),
                                        typeof(DebugGene),
                                        new UIPropertyMetadata(Default_ValueER));
        /// <summary>
        /// Backing property for numero_errorL, defaulting to "044", which makes LE_clicked send
        /// "EL044" until the user types something else.
        /// </summary>
        public static readonly DependencyProperty numero_errorLProperty =
            DependencyProperty.Register("numero_errorL",
                                        typeof(String),
                                        typeof(DebugGene),
                                        new UIPropertyMetadata(Default_ValueEL));

        public String numero_errorL
        {
            get { return (String)GetValue(numero_errorLProperty); }
            set { SetValue(numero_errorLProperty, value); onPropertyChanged("numero_errorL");}

        }

        /// <summary>
        /// Used only to read settings.GeneratorType in FluoroWarningButton_Click.
        /// </summary>
        App myApp = (App)App.Current;

        GeneratorService myGeneratorSimulator = GeneratorService.Instance;
        Joysticks myJoysticksService = Joysticks.Instance;


        /// <summary>
        /// Defaults shown in the error boxes before the user edits them: EL for numero_errorL, ER
        /// for numero_error.
        /// </summary>
        private const String Default_ValueEL = "044";
        private const String Default_ValueER = "200";


        /// <summary>
        /// Environment.TickCount captured when buzzing starts, later subtracted from the tick count
        /// at buzz end.
        /// </summary>
        private int beepStart;
        /// <summary>
        /// The event subscriptions must come after InitializeComponent, because their handlers
        /// touch beepButton, beepDuration and comPort.
        /// </summary>
        public DebugGene()
        {
            InitializeComponent();
            // The error code boxes bind to numero_error / numero_errorL of this page.
            this.DataContext = this;

            // The singleton services keep a reference to this page through these handlers until
            // unsubscribeEvents is called when the window holding the page closes.
            this.myJoysticksService.BuzzingQuery += new Joysticks.BuzzingQueryHandler(isBuzzing);

            this.myGeneratorSimulator.COMPortChanged += new GeneratorService.COMPortChangedHandler(comPortChanged);
            // we need to fill the comboboxes

            HashSet<PlatinumComboBoxItem<Int32>> myWorkstationsChoices = new HashSet<PlatinumComboBoxItem<Int32>>();

            // One item instance is reused as a variable but re-created before each Add, so every
            // set entry is a distinct object with its own AttachedObject and Content.
            PlatinumComboBoxItem<Int32> myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject = 1;
            myPlatinumComboBoxItem.Content = "WS1";

            myWorkstationsChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject = 2;
            myPlatinumComboBoxItem.Content = "WS2";

            myWorkstationsChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject = 3;
            myPlatinumComboBoxItem.Content = "WS3";

            myWorkstationsChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject = 4;
            myPlatinumComboBoxItem.Content = "WS4";

            myWorkstationsChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject = 5;
            myPlatinumComboBoxItem.Content = "WS5";

            myWorkstationsChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject = 6;
            myPlatinumComboBoxItem.Content = "WS6";

            myWorkstationsChoices.Add(myPlatinumComboBoxItem);

            // The combo box receives items in the set's enumeration order, which HashSet does not
            // promise to match insertion order.
            foreach (PlatinumComboBoxItem<Int32> myWS in myWorkstationsChoices)
            {
                this.workstationsComboBox.Items.Add(myWS);
            }

            
            // AttachedObject is the value handed to setDAPTestResult: 2 for "In progress", 1 for
            // "Passed", 0 for "Failed".
            HashSet<PlatinumComboBoxItem<Int32>> myDAPTestChoices = new HashSet<PlatinumComboBoxItem<Int32>>();

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject =  2 ;
            myPlatinumComboBoxItem.Content = "In progress";

            myDAPTestChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject =  1;
            myPlatinumComboBoxItem.Content = "Passed";

            myDAPTestChoices.Add(myPlatinumComboBoxItem);

            myPlatinumComboBoxItem = new PlatinumComboBoxItem<Int32>();

            myPlatinumComboBoxItem.AttachedObject =  0 ;
            myPlatinumComboBoxItem.Content = "Failed";

            myDAPTestChoices.Add(myPlatinumComboBoxItem);

            foreach (PlatinumComboBoxItem<Int32> myTest in myDAPTestChoices)
            {
                this.DAPTestComboBox.Items.Add(myTest);
            }
            
            // Boolean items: AttachedObject true or false is passed straight to setDAPStatus and,
            // for the next set, to isMasterCOMPort.
            HashSet<PlatinumComboBoxItem<bool>> myDAPStatusChoices = new HashSet<PlatinumComboBoxItem<bool>>();

            PlatinumComboBoxItem<bool> myPlatinumComboBoxBoolItem = new PlatinumComboBoxItem<bool>();

            myPlatinumComboBoxBoolItem.AttachedObject = true;
            myPlatinumComboBoxBoolItem.Content = "Enabled";

            myDAPStatusChoices.Add(myPlatinumComboBoxBoolItem);

            myPlatinumComboBoxBoolItem = new PlatinumComboBoxItem<bool>();

            myPlatinumComboBoxBoolItem.AttachedObject = false;
            myPlatinumComboBoxBoolItem.Content = "Disabled";

            myDAPStatusChoices.Add(myPlatinumComboBoxBoolItem);

            foreach (PlatinumComboBoxItem<bool> myStatus in myDAPStatusChoices)
            {
                this.DAPStatusComboBox.Items.Add(myStatus);
            }

            HashSet<PlatinumComboBoxItem<bool>> masterChoices = new HashSet<PlatinumComboBoxItem<bool>>();

            myPlatinumComboBoxBoolItem = new PlatinumComboBoxItem<bool>();

            myPlatinumComboBoxBoolItem.AttachedObject = true;
            myPlatinumComboBoxBoolItem.Content = "Yes";

            masterChoices.Add(myPlatinumComboBoxBoolItem);

            myPlatinumComboBoxBoolItem = new PlatinumComboBoxItem<bool>();

            myPlatinumComboBoxBoolItem.AttachedObject = false;
            myPlatinumComboBoxBoolItem.Content = "No";

            masterChoices.Add(myPlatinumComboBoxBoolItem);

            foreach (PlatinumComboBoxItem<bool> myStatus in masterChoices)
            {
                this.MasterComboBox.Items.Add(myStatus);
            }

            // Each item pairs a state label with the byte later passed to setStatus, for example
            // "Init" with 1 and "Calibration" with 8.
            HashSet<PlatinumComboBoxItem<byte>> myGeneratorStates = new HashSet<PlatinumComboBoxItem<byte>>();

           
            PlatinumComboBoxItem<byte> myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 8;
            myPlatinumComboBoxGeneItem.Content = "Calibration";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 5;
            myPlatinumComboBoxGeneItem.Content = "Continuous radioscopy";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 9;
            myPlatinumComboBoxGeneItem.Content = "Error";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 7;
            myPlatinumComboBoxGeneItem.Content = "High level radioscopy";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 1;
            myPlatinumComboBoxGeneItem.Content = "Init";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 3;
            myPlatinumComboBoxGeneItem.Content = "Prepping";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 6;
            myPlatinumComboBoxGeneItem.Content = "Pulsed radioscopy";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 4;
            myPlatinumComboBoxGeneItem.Content = "Radiography";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            myPlatinumComboBoxGeneItem = new PlatinumComboBoxItem<byte>();

            myPlatinumComboBoxGeneItem.AttachedObject = 2;
            myPlatinumComboBoxGeneItem.Content = "standby";

            myGeneratorStates.Add(myPlatinumComboBoxGeneItem);

            foreach (PlatinumComboBoxItem<byte> myState in myGeneratorStates)
            {
                this.statusComboBox.Items.Add(myState);
            }

            HashSet<PlatinumComboBoxItem<string>> myDetectorGeneSimulator = new HashSet<PlatinumComboBoxItem<string>>();


            // The attached strings are sent verbatim by detectorSendsARO. "ARO" + 1 concatenates
            // to "ARO1" and "ARO" + 0 to "ARO0", next to the query "ARO?".
            PlatinumComboBoxItem<string> rotatePlatinumComboBoxGeneItem = new PlatinumComboBoxItem<string>();

            rotatePlatinumComboBoxGeneItem.AttachedObject = "ARO?";
            rotatePlatinumComboBoxGeneItem.Content = "Orientation query";

            myDetectorGeneSimulator.Add(rotatePlatinumComboBoxGeneItem);

            rotatePlatinumComboBoxGeneItem = new PlatinumComboBoxItem<string>();

            rotatePlatinumComboBoxGeneItem.AttachedObject = "ARO" + 1;
            rotatePlatinumComboBoxGeneItem.Content = "Set landscape";

            myDetectorGeneSimulator.Add(rotatePlatinumComboBoxGeneItem);

            rotatePlatinumComboBoxGeneItem = new PlatinumComboBoxItem<string>();

            rotatePlatinumComboBoxGeneItem.AttachedObject = "ARO" + 0;
            rotatePlatinumComboBoxGeneItem.Content = "Set portrait";

            myDetectorGeneSimulator.Add(rotatePlatinumComboBoxGeneItem);



            foreach (PlatinumComboBoxItem<string> myState in myDetectorGeneSimulator)
            {
                this.rotateGeneComboBox.Items.Add(myState);
            }
            
            // The exposure button starts disabled and is only enabled while the prep toggle is
            // checked.
            this.graphyButton.IsEnabled = false;

        }

        /// <summary>
        /// Removal with fresh delegate instances works because delegate equality compares target
        /// and method. Without this call the singletons keep the page alive and keep invoking its
        /// handlers.
        /// </summary>
        public void unsubscribeEvents()
        {
            this.myJoysticksService.BuzzingQuery -= new Joysticks.BuzzingQueryHandler(isBuzzing);
            this.myGeneratorSimulator.COMPortChanged -= new GeneratorService.COMPortChangedHandler(comPortChanged);
        }

        /// <summary>
        /// Handles the joystick BuzzingQuery event. true marks the start of a beep and false shows
        /// how long it lasted.
        /// </summary>
        private void isBuzzing(object o, BoolEventArgs e)
        {
            // BeginInvoke queues the update on the page's dispatcher, where WPF controls may be
            // touched, and returns without waiting for it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() =>
           {
               if (e.myParam == true)
               {
                   this.beepStart = Environment.TickCount;
               }
               else
               {
                   // Elapsed milliseconds since the last true event. For example, a start at 10000
                   // and an end at 10350 shows "350". If no start was recorded, beepStart is still
                   // 0 and the raw tick count appears.
                   this.beepDuration.Text = "" + (Environment.TickCount - this.beepStart);
               }
               // The beep button is enabled only while a beep is in progress.
               this.beepButton.IsEnabled =  e.myParam;
               
           }));
        }


        /// <summary>
        /// Parameterless delegate type used to wrap the lambdas passed to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void Refresh();

        private void comPortChanged(object o, IntEventArgs e)
        {
             // Background priority lets this text update wait behind normal-priority dispatcher
             // work, unlike isBuzzing, which uses Normal.
             this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Refresh(() =>
            {
                this.comPort.Text = "" + e.myParam;
                return;
            }));
        }

        /// <summary>
        /// Starting the simulation is skipped when a hardware connection has already been
        /// initiated.
        /// </summary>
        private void startSimulator_Click(object sender, RoutedEventArgs e)                     
        {
            if (!this.myGeneratorSimulator.isHardwareConnectionInitiated())
            {
                this.myGeneratorSimulator.StartSimulation();
            }
        }

        private void stopSimulator_Click(object sender, RoutedEventArgs e)
        {
            this.myGeneratorSimulator.StopSimulation();
        }

        /// <summary>
        /// Start is enabled only when there is neither an initiated hardware connection nor a
        /// running simulation. This state is computed once per load and not refreshed by the start
        /// and stop handlers.
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            if (this.myGeneratorSimulator.isHardwareConnectionInitiated())
            {
                this.startSimulator.IsEnabled = false;
            }
            else
            {
                if (this.myGeneratorSimulator.isSimulatorRunning())
                {
                    this.startSimulator.IsEnabled = false;
                }
                else
                {
                    this.startSimulator.IsEnabled = true;
                }
            }
        }
        // workstation choice

        private void WSButton_Click(object sender, EventArgs e)
        {
            if (workstationsComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<Int32> myWS = (PlatinumComboBoxItem<Int32>)workstationsComboBox.SelectedItem;
                // Workstation numbers 1 to 6 come from the combo items and fit in UInt16. Nothing
                // is sent when no item is selected.
                this.myGeneratorSimulator.simulateWorkstationChange(Convert.ToUInt16(myWS.AttachedObject));
            }
        }

        private void scopyStarted(object sender, RoutedEventArgs e)
        {
            this.myGeneratorSimulator.simulateScopy(true);
        }

        private void scopyStopped(object sender, RoutedEventArgs e)
        {
            this.myGeneratorSimulator.simulateScopy(false);
        }

        private void FluoroWarningButton_Click(object sender, RoutedEventArgs e)
        {
            // Generator type 1 gets error code ER201 and every other type gets ER959.
            if (this.myApp.settings.GeneratorType == 1)
            {
                 GeneratorSimulator.Instance.send("ER201");
            }
            else
            {
                GeneratorSimulator.Instance.send("ER959");
            }
            
        }

        /// <summary>
        /// Enabling the exposure button here pairs with exposureClicked disabling it, so one
        /// exposure is allowed per preparation.
        /// </summary>
        private void prepChecked(object sender, RoutedEventArgs e)
        {
            this.graphyButton.IsEnabled = true;
            this.myGeneratorSimulator.simulatePreparation();
        }

        /// <summary>
        /// Unchecking prep blocks exposure again and asks the service to reset the exposure
        /// sequence.
        /// </summary>
        private void prepUnchecked(object sender, RoutedEventArgs e)
        {
            this.graphyButton.IsEnabled =  false;
            this.myGeneratorSimulator.resetExposureSequence();
        }

        /// <summary>
        /// The checkbox is inverted relative to the flag: checked forbids a manually terminated
        /// exposure by setting allowed to false.
        /// </summary>
        private void forbidsManuallyTerminated_Checked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.allowedToFireManuallyTerminatedExposure = false;
        }

        private void forbidsManuallyTerminated_Unchecked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.allowedToFireManuallyTerminatedExposure = true;
        }

        private void fluoroDisabled_Checked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.disableScopy(true);
        }

        private void fluoroDisabled_Unchecked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.disableScopy(false);
        }

        /// <summary>
        /// Sends the byte attached to the selected state, for example 9 for "Error". A null
        /// selection sends nothing.
        /// </summary>
        private void sendGeneratorStatus(object sender, EventArgs e)
        {
            if (statusComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<byte> myState = (PlatinumComboBoxItem<byte>)statusComboBox.SelectedItem;
                GeneratorSimulator.Instance.setStatus(myState.AttachedObject);
            }
        }

        private void generatorWatchdog_Checked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.doNotAnswer(true);
        }

        private void generatorWatchdog_Unchecked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.doNotAnswer(false);
        }

        /// <summary>
        /// The button is disabled before the exposure is simulated, so another exposure needs a new
        /// prep cycle.
        /// </summary>
        private void exposureClicked(object sender, RoutedEventArgs e)
        {
            this.graphyButton.IsEnabled = false;
            this.myGeneratorSimulator.simulateGraphy(true);
        }

        private void LE_clicked(object sender, RoutedEventArgs e)
        {
            // The message is "EL" followed by whatever numero_errorL currently holds, without
            // validation. The default is "EL044".
            GeneratorSimulator.Instance.send("EL" + numero_errorL);
        }

        private void setAccumulatedDAP_clicked(object sender, RoutedEventArgs e)
        {
            // The text must parse as a UInt32. Convert throws FormatException on empty or
            // non-numeric text and OverflowException on negative values or values above
            // 4294967295.
            GeneratorSimulator.Instance.setAccumulatedDAP(Convert.ToUInt32(accumulatedDAPField.Text));
        }

        private void SendGenerator_Click(object sender, RoutedEventArgs e)
        {
            // The composite text is passed unchanged to the static
            // GeneratorService.SendEnqueuedCommand, not through the instance field.
            GeneratorService.SendEnqueuedCommand(compositeGeneField.Text);
        }

        private void setDAPRate_clicked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.setDAPRate(Convert.ToUInt32(DAPRateField.Text));
        }

        private void SetErrorStatus_Click(object sender, RoutedEventArgs e)
        {
              // Sends "ER" plus the current numero_error, "ER200" by default.
              GeneratorSimulator.Instance.send("ER" +numero_error );
        }

        private void internalStatus_Checked(object sender, RoutedEventArgs e)
        {
             GeneratorSimulator.Instance.internalStatusBlocked(true);
        }

        private void internalStatus_Unchecked(object sender, RoutedEventArgs e)
        {
            GeneratorSimulator.Instance.internalStatusBlocked(false);
        }

        private void DAPTestComboSelectionChanged(object sender, EventArgs e)
        {
            if (DAPTestComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<Int32> myTest = (PlatinumComboBoxItem<Int32>)DAPTestComboBox.SelectedItem;
                // Forwards 0, 1 or 2 from the selected DAP test item. Selection changes fire this
                // handler, so re-selecting the same item sends nothing.
                GeneratorSimulator.Instance.setDAPTestResult(myTest.AttachedObject);
            }
        }

        private void DAPStatusChanged(object sender, EventArgs e)
        {
            if (DAPStatusComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<bool> myStatus = (PlatinumComboBoxItem<bool>)DAPStatusComboBox.SelectedItem;
                GeneratorSimulator.Instance.setDAPStatus(myStatus.AttachedObject);
            }
        }

        private void MasterComboChanged(object sender, EventArgs e)
        {
            if (MasterComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<bool> myStatus = (PlatinumComboBoxItem<bool>)MasterComboBox.SelectedItem;
                // Passes true for "Yes" and false for "No" to isMasterCOMPort.
                GeneratorSimulator.Instance.isMasterCOMPort(myStatus.AttachedObject);
            }
        }

        private void detectorSendsARO(object sender, EventArgs e)
        {
            if (rotateGeneComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<string> myStatus = (PlatinumComboBoxItem<string>)rotateGeneComboBox.SelectedItem;
                // Sends the selected item's string as it stands: "ARO?", "ARO1" or "ARO0".
                GeneratorSimulator.Instance.send(myStatus.AttachedObject);
            }
        }  
    }
}
