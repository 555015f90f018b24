/*
 * Shows hardware and software version information for the table, drivers, generator, joysticks
 * board, workstation, database and console image. The constructor subscribes to four events on
 * singleton services. pageLoaded then asks those services for their data, and each reply arrives
 * through an event handler that writes a text block on the UI thread via Dispatcher.BeginInvoke.
 * Software versions are filled in directly during pageLoaded: the application version, the
 * database schema versions, the Postgres server version and the text of a revision file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.IO;

using System.Management;

using Npgsql;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour InformationPage.xaml
    /// </summary>
    public partial class InformationPage : Page
    {
        Window1 myMainWindow;
        Main myInterface;
        /// <summary>
        /// The service fields take singletons at construction, so every InformationPage shares the
        /// same service objects and their events.
        /// </summary>
        Logs myLogs = Logs.Instance;
        TableService myTableManager = TableService.Instance;
        GeneratorService myGeneratorService = GeneratorService.Instance;
        Joysticks myJoysticksService = Joysticks.Instance;

        /// <summary>
        /// mainWindow must be non-null; a null window or any other setup failure is logged instead
        /// of thrown, which can leave the page without components or event subscriptions.
        /// </summary>
        public InformationPage(Window1 mainWindow)
        {
            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("Information page can't find the main window");
                }
                myMainWindow = mainWindow;
                // pageLoaded reads database information through myInterface, so it must be set
                // here before the page loads.
                myInterface = myMainWindow.getInterface();

                InitializeComponent();

                // Handlers are attached after InitializeComponent so the labels they write to
                // already exist when a reply arrives.
                myTableManager.InformationPacketReceived += new TableService.InformationPacketReceivedHandler(informationReceived);
                myTableManager.WorkstationInformationPacketReceived += new TableService.WorkstationInformationPacketReceivedHandler(workstationInformationReceived);
                myGeneratorService.GeneratorConfigurationReceived += new GeneratorService.GeneratorConfigurationReceivedHandler(generatorInformationReceived);
                myJoysticksService.JoysticksConfigurationReceived += new Joysticks.JoysticksConfigurationReceivedHandler(joysticksInformationReceived);


            }
            catch(Exception e)
            {
                myLogs.addLogEntry("Administration page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        /// <summary>
        /// Parameterless delegate type used to wrap the anonymous methods passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void Refresh();

        /// <summary>
        /// Going through Dispatcher.BeginInvoke lets this handler be called on any thread; the
        /// label update is queued asynchronously, and e.myParam is read only when the queued
        /// delegate runs.
        /// </summary>
        private void informationReceived(Object sender, ObjectEventArgs<TableInformation> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                this.tableVersionLabel.Text = "MOVER : "+e.myParam.moverVersion
                                    + "\nAXIS CONTROLLER : " + e.myParam.m32Version
                                    + "\nKEYBOARD : " + e.myParam.SFDkeyboardVersion
                                    + "\nI/O BOARD : " + e.myParam.interfaceRXVersion
                                    + "\nFOCAL DRIVER : " + e.myParam.driverSIDVersion
                                    + "\nTRANS. PANEL DRIVER : " + e.myParam.driverPanelVersion
                                    + "\nCOMPRESSION DRIVER : " + e.myParam.driverCompressorVersion;

                // Each driver line shows the firmware version and then the application version,
                // e.g. "TUBE DRIVER : a (FIRMWARE), b (APP)".
                this.driversVersionLabel.Text = "TUBE DRIVER : " + e.myParam.tubeFirmware + " (FIRMWARE), "
                                + e.myParam.tubeApplication + " (APP)" + "\nCOLUMN DRIVER : " + e.myParam.columnFirmware + " (FIRMWARE), "
                                + e.myParam.columnApplication + " (APP)" + "\nFLAT PANEL DRIVER : " + e.myParam.flatPanelFirmware + " (FIRMWARE), "
                                + e.myParam.flatPanelApplication +" (APP)" + "\nLONG. PANEL DRIVER : " + e.myParam.longitudinalPanelFirmware + " (FIRMWARE), "
                                + e.myParam.longitudinalPanelApplication + " (APP)" + "\nLIFTER DRIVER : " + e.myParam.lifterFirmware + " (FIRMWARE), "
                                + e.myParam.lifterApplication + " (APP)" + "\nTILTING DRIVER : " + e.myParam.tiltingFirmware + " (FIRMWARE), "
                                + e.myParam.tiltingApplication + " (APP)";
            }));
        }

        private void generatorInformationReceived(Object sender, ObjectEventArgs<GeneratorConfiguration> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                this.generatorLabel.Text = "SET FACTORY DEFAULT : " + e.myParam.SetFactoryDefault
                                           + "\nFILAMENT TYPE : " + e.myParam.FilamentType
                                           + "\nKW MAX : " + e.myParam.KiloWattMax + " kW"
                                           + "\nKW RATING : " + e.myParam.KiloWattRating
                                           + "\nKVP MAX : " + e.myParam.kVMax+ " kV"
                                           + "\nMA MAX : " + e.myParam.mAMax + " mA"
                                           + "\nNUMBER OF TUBES : " + e.myParam.NumberOfTube
                                           + "\nSOFTWARE REVISION : " + e.myParam.SoftwareRevision
                                           + "\nDUAL SPEED : " + e.myParam.DualSpeed;
            }));
        }

        /// <summary>
        /// StringEventArgs carries the firmware text directly in myParam, unlike the object
        /// payloads of the other handlers.
        /// </summary>
        private void joysticksInformationReceived(Object sender, StringEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                this.joysticksLabel.Text = "JOYSTICKS BOARD FIRMWARE : " + e.myParam;
            }));
        }

        private void workstationInformationReceived(Object sender, ObjectEventArgs<WorkstationRevisions> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate()
            {
                this.workstationLabel.Text = "WORKSTATION VERSION : " + e.myParam.WorkstationRevision
                                    + "\nPROTOCOL REVISION : " + e.myParam.ProtocolRevision;
            }));
        }

        private void back_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowMainFrame();
        }

        /// <summary>
        /// Requests go only to services that report a connection; if a service is not connected,
        /// its label keeps whatever it showed before.
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            if(myTableManager.isProcessConnectionInitiated())
            {
                myTableManager.askForDeviceInformationPacket();
            }
            if (myGeneratorService.isConnected())
            {
                // The generator request is made through a static method, while the table and
                // joysticks requests are instance calls.
                GeneratorService.getGeneratorConfiguration();
            }
            if (myJoysticksService.isHardwareConnectionInitiated())
            {
                myJoysticksService.askForJoysticksBoardInformation();
            }


            // Available software informations
            PlatinumView.App currentApplication = (App)(App.Current);

            DatabaseInformation myDataInformations = myInterface.getDatabaseInformation();

            this.platinumViewVersionLabel.Text = "PLATINUM VIEW : " + currentApplication.Version
                                                + "\nDATABASE SCHEMA : " + myDataInformations.currentVersion + " (NEEDED : " + myDataInformations.neededVersion + ")";

            // The finally block closes this connection even if reading the version throws; that
            // exception still leaves pageLoaded, so the console image and workstation steps are
            // skipped.
            PlatinumDataConnection myPostgresConnection = DatabaseManager.Instance.getDatabaseConnection(false);

            try
            {
                string postgresVersion = myPostgresConnection.getPostgresVersion();
                // Splitting on both separators isolates the version: "PostgreSQL A, compiled by B"
                // gives "", "A" and " by B", so index 1 holds the version.
                String [] splitPG = postgresVersion.Split(new string[] {", compiled", "PostgreSQL "}, StringSplitOptions.None);
                // Fewer than two parts means neither separator was found, so the raw version
                // string is shown.
                if (splitPG.Count() < 2)
                {
                    this.platinumViewVersionLabel.Text = this.platinumViewVersionLabel.Text + "\nPOSTGRES VERSION : " + postgresVersion;
                }
                else
                {
                    this.platinumViewVersionLabel.Text = this.platinumViewVersionLabel.Text + "\nPOSTGRES VERSION : " + splitPG[1]; 
                }
            }
            finally
            {
                DatabaseManager.Instance.closeDatabaseConnection(myPostgresConnection);
            }   
            
            // If the revision file is missing or unreadable, a log entry is written and the
            // version shows empty, so the page still loads.
            this.consoleImageVersionLabel.Text = "CONSOLE IMAGE VERSION : " + getConsoleImageRevision();

            // The workstation request is sent without a connection check, unlike the three
            // requests above.
            myTableManager.askForWorkstationInformationPacket();
        }

        private string getConsoleImageRevision()
        {
            try
            {
                // The whole file content, including any trailing newline, becomes the displayed
                // version.
                return System.IO.File.ReadAllText(PlatinumTools.getCurrentDirectory() + "\\ConsoleImageRevision.txt");
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("unable to read Console image revision - " + PlatinumTools.getEntireExceptionMessage(e), 6);
                return "";
            }
        }

    }
}
