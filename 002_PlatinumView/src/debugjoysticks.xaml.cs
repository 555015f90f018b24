namespace PlatinumView
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Logique d'interaction pour DebugJoysticks.xaml
    /// </summary>
    public partial class DebugJoysticks : Page
    {
    private App myApp = (App)Application.Current;//Retrieve a reference on application object to have access to global methods and variables anytime;
    private Joysticks myJoysticksSimulator = Joysticks.Instance;//Retrieves a reference to Joysticks Instance;
    private delegate void Refresh();

    public DebugJoysticks()
    {
        InitializeComponent();

        // Handlers are added on each construction and removed by unsubscribeEvents when the
        // window holding the page closes.
        JoysticksSimulator2.Instance.SwitchJoysticksSimulationStatus += switchSimulationStatus ;
        Joysticks.Instance.COMPortChanged += comPortChanged;
        RennotoSerialCommunication.COMPortChanged += comPortChanged;
    }

    public void unsubscribeEvents()
    {
        JoysticksSimulator2.Instance.SwitchJoysticksSimulationStatus -= switchSimulationStatus;
        Joysticks.Instance.COMPortChanged -= comPortChanged;
        RennotoSerialCommunication.COMPortChanged -= comPortChanged;
    }

    private void comPortChanged(object o, IntEventArgs e)
    {
        // The event can arrive from a non-UI thread, so the text is set through the Dispatcher;
        // Background priority lets pending input and rendering go first.
        Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new Refresh(delegate { comPort.Text = "" + e.myParam; }));
    }

    private void switchSimulationStatus(object sender, EventArgs e)
    {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new Refresh(delegate { 
                if (myJoysticksSimulator.isSimulatorRunning() == true)
                {
                    // Status is toggled from the current state: a running simulator is unchecked
                    // and stopped. Unchecking raises Unchecked, so StopSimulation may run twice.
                    this.startSimulator.IsChecked = false;
                    this.stopSimulator_Click(this, new RoutedEventArgs());
                }
                else
                {
                    this.startSimulator.IsChecked = true;
                    // Setting IsChecked to true raises Checked, which already calls
                    // startSimulator_Click, so the start request may be issued twice;
                    // StartSimulation is then called again unless a hardware link is initiated.
                    this.startSimulator_Click(this, new RoutedEventArgs());
                }
            }));
    }

    private void startSimulator_Click(object sender, RoutedEventArgs e)
    {
        //Check for hardware Communication method : can't do both hardware and Joystick simulation at the same time
        if (!myJoysticksSimulator.isHardwareConnectionInitiated())//If the limbo process is still NOT initiated
        {
            //just start the appropriate method
            myJoysticksSimulator.StartSimulation();
            // When a hardware link is initiated, nothing starts and the toggle stays checked.
            return;
        }
    }

    private void stopSimulator_Click(object sender, RoutedEventArgs e)
    {
        myJoysticksSimulator.StopSimulation();
    }

    private void pageLoaded(object sender, RoutedEventArgs e)
    {
        //When the page is Loaded, check for different communution process and disable the appropriate elements.
        if (myJoysticksSimulator.isHardwareConnectionInitiated() == true)//If the limbo process is already running
        {
            // The start button is enabled only when neither a hardware link nor the simulator is
            // running.
            startSimulator.IsEnabled = false;
        }
        else
        {
            //just check if the process is curently running
            if (myJoysticksSimulator.isSimulatorRunning() == true)//If the Joystick Simulation is already running
            {
                startSimulator.IsEnabled = false;
            } else {
                startSimulator.IsEnabled = true;
            }
        }
    }
    }
}
