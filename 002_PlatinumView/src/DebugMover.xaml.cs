/*
 * Lets a developer drive a simulated table mover from a WPF page: each control writes a value into
 * the shared MoverMock state and, depending on the setting, pushes an update to the view, asks for
 * a restart of the table link, or only stores the value. The constructor fills every combo box
 * with labelled values and subscribes to TableService and SocketConnectionAsync events, whose
 * handlers copy button and endpoint state back onto the page through the dispatcher. Inhibition
 * checkboxes toggle single flags in two movement masks through setInhibition, and sendWarningError
 * and send73Packet assemble raw byte frames by hand. unsubscribeEvents must run before the page is
 * dropped, because an event source keeps a reference to each subscriber until it is removed.
 */
namespace PlatinumView
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.Windows.Threading;

    using Microsoft.Win32;
    using System.Windows.Interop;

    using System.Windows.Media.Animation;

    
    using System.Timers;

    public partial class DebugMover : Page
    {
        /// <summary>
        /// The mock is read from MoverMock.Instance once when the page is built; the handlers below
        /// use this field and MoverMock.Instance interchangeably, so both must keep naming the same
        /// object for start, stop and the other settings to act on one simulator.
        /// </summary>
        private MoverMock myTableSimulator = MoverMock.Instance;
      

        public DebugMover()
        {
            // Must run before anything below, since errorDelay and every combo box are named
            // elements that only exist once the XAML has been loaded.
            InitializeComponent();
            // Zero is the value sendWarningError treats as send at once, so the error button works
            // without a timer until the user types a delay in seconds.
            errorDelay.Text = "0";

            // These four subscriptions are the exact set that unsubscribeEvents removes; a
            // subscription added here needs a matching removal there, or the page keeps receiving
            // events after its window closes.
            TableService.Instance.PrepPressed += prepPressedHandled;
            TableService.Instance.ScopyPressed += scopyPressedHandled;
            SocketConnectionAsync.LocalEndpointBinding += localEPChanged;
            SocketConnectionAsync.SendingEndpoint += sendEPChanged;

            #region "Dictionaries"

            // Each list below pairs a label (Content) with the value a handler writes into the
            // mock (AttachedObject). Items pass through a HashSet before reaching the combo box,
            // so an item is dropped only if PlatinumComboBoxItem equality judges it equal to one
            // already added, and the display order is whatever the set enumerates. The format
            // string chosen here is handed as-is to setCassetteFormat by sendNextCassetteFormat.
            HashSet<PlatinumComboBoxItem<string>> cassetteFormatDictionnary = new HashSet<PlatinumComboBoxItem<string>>();
            cassetteFormatDictionnary.Add(new PlatinumComboBoxItem<string>() { AttachedObject = "24x24", Content = "24x24" });
            cassetteFormatDictionnary.Add(new PlatinumComboBoxItem<string>() { AttachedObject = "24x36", Content = "24x36" });
            cassetteFormatDictionnary.Add(new PlatinumComboBoxItem<string>() { AttachedObject = "36x24", Content = "36x24" });
            cassetteFormatDictionnary.Add(new PlatinumComboBoxItem<string>() { AttachedObject = "36x36", Content = "36x36" });
            // The None entry carries the string 0x0 rather than an empty value, so choosing it
            // still passes a format string of the same shape as the other entries.
            cassetteFormatDictionnary.Add(new PlatinumComboBoxItem<string>() { AttachedObject = "0x0", Content = "None" });
            foreach (PlatinumComboBoxItem<string> i in cassetteFormatDictionnary)
            {
                this.cassetteFormatComboBox.Items.Add(i);
            }

            // Read by changeGridSupport into gridSupportPosition. The conventional parking entry
            // and the DRF inserted entry both carry 0, so the mock cannot tell which of the two
            // was chosen.
            HashSet<PlatinumComboBoxItem<int>> gridSupportDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            gridSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 14, Content = "Conventionnal - FOV" });
            gridSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Conventionnal - Parking" });
            gridSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "DRF - Ejected" });
            gridSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "DRF - Inserted" });
            foreach (PlatinumComboBoxItem<int> i in gridSupportDictionnary)
            {
                this.gridSupportComboBox.Items.Add(i);
            }

            // Read by CurrentDetectorSupport_Select into detectorPosition; 0 and 1 are the same
            // codes that detectorEjected_Checked and detectorEjected_Unchecked write, so the combo
            // box and the checkbox set the same field with matching codes. Neither control updates
            // the other on screen.
            HashSet<PlatinumComboBoxItem<int>> detectorSupportDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            detectorSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Ejected" });
            detectorSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Inserted" });
            detectorSupportDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "Unknown" });
            foreach (PlatinumComboBoxItem<int> i in detectorSupportDictionnary)
            {
                this.CurrentDetectorSupportComboBox.Items.Add(i);
            }

            // Landscape is 1 and Portrait 0, matching portrait_Checked (0) and portrait_Unchecked
            // (1), which also write detectorOrientation.
            HashSet<PlatinumComboBoxItem<int>> detectorOrientationDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            detectorOrientationDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Landscape" });
            detectorOrientationDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Portrait" });
            foreach (PlatinumComboBoxItem<int> i in detectorOrientationDictionnary)
            {
                this.CurrentDetectorOrientationComboBox.Items.Add(i);
            }

            // Read by cassettePositionSelected, which writes cassettePosition and then sends an
            // SFD update.
            HashSet<PlatinumComboBoxItem<int>> cassettePositionDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            cassettePositionDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Field of view" });
            cassettePositionDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "Parking" });
            cassettePositionDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Ejected" });
            foreach (PlatinumComboBoxItem<int> i in cassettePositionDictionnary)
            {
                this.cassettePositionComboBox.Items.Add(i);
            }

            // The chosen value becomes the first byte of the frame built in sendWarningError. The
            // entry with value 128 switches that method to a fixed three-byte frame that ignores
            // the code fields; every other entry builds a six-byte frame from them.
            HashSet<PlatinumComboBoxItem<int>> errorTypeDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            errorTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 62, Content = "KEB C6 error/warning" });
            errorTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 63, Content = "KEB S6 error/warning" });
            errorTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 60, Content = "SIPRO error" });
            errorTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 61, Content = "SIPRO warning" });
            errorTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 128, Content = "128 type error" });
            foreach (PlatinumComboBoxItem<int> i in errorTypeDictionnary)
            {
                this.errorTypeComboBox.Items.Add(i);
            }

            // Read by StatusChoix_Select into moverStatus, which send73Packet also copies into the
            // last value group of its frame.
            HashSet<PlatinumComboBoxItem<int>> statusDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            statusDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 4, Content = "Radio" });
            statusDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 6, Content = "Stitching" });
            statusDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 5, Content = "Tomography" });
            statusDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 8, Content = "Suspension" });
            statusDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 9, Content = "Urology" });
            statusDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 10, Content = "Tomosynthesis" });
            foreach (PlatinumComboBoxItem<int> i in statusDictionnary)
            {
                this.StatusComboBox.Items.Add(i);
            }

            #region " Filtre "
            // Read by FiltersChanged into collimatorFilter; no update or restart prompt follows.
            HashSet<PlatinumComboBoxItem<int>> FilterDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            FilterDictionnary.Add(new PlatinumComboBoxItem<int> { AttachedObject = 0, Content = "None" });
            FilterDictionnary.Add(new PlatinumComboBoxItem<int> { AttachedObject = 1, Content = "2Al" });
            FilterDictionnary.Add(new PlatinumComboBoxItem<int> { AttachedObject = 2, Content = "Al2Cu" });
            FilterDictionnary.Add(new PlatinumComboBoxItem<int> { AttachedObject = 3, Content = "AlCu" });

            foreach (PlatinumComboBoxItem<int> i in FilterDictionnary)
            {
                this.FiltersComboBox.Items.Add(i);
            }
            #endregion

            // Read by ChangeImager into imagerType. The values do not follow label order: Flash is
            // 1 and Wifi is 2.
            HashSet<PlatinumComboBoxItem<int>> imagerTypeDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            imagerTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Cassette" });
            imagerTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "Wifi" });
            imagerTypeDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Flash" });
            foreach (PlatinumComboBoxItem<int> i in imagerTypeDictionnary)
            {
                this.TypeImagerComboBox.Items.Add(i);
            }


            // Read by TypeOfTable, which converts the value to ushort for machineType and then
            // calls restartPlease, so a change of table type prompts for a restart only when a
            // connection has been started.
            HashSet<PlatinumComboBoxItem<int>> typeTableDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            typeTableDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "DRF" });
            typeTableDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "Conventionals" });
            typeTableDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "Rotary detector" });
            foreach (PlatinumComboBoxItem<int> i in typeTableDictionnary)
            {
                this.TypeTableComboBox.Items.Add(i);
            }

            // Read by FormatGrid_Select into gridFormat; the Missing entry is 0.
            HashSet<PlatinumComboBoxItem<int>> gridFormatDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            gridFormatDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "110x150" });
            gridFormatDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "110x180" });
            gridFormatDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "151x180" });
            gridFormatDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Missing" });
            foreach (PlatinumComboBoxItem<int> i in gridFormatDictionnary)
            {
                this.FormatGridComboBox.Items.Add(i);
            }

            // Upper bound of cuts, written to maxCuts by CassetteCuts_Select; the next list feeds
            // selectedCuts through cassetteCutsSelected.
            HashSet<PlatinumComboBoxItem<int>> cassettesCutsDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            cassettesCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "1" });
            cassettesCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "2" });
            cassettesCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "3" });
            cassettesCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 4, Content = "4" });
            cassettesCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 5, Content = "5" });

            foreach (PlatinumComboBoxItem<int> i in cassettesCutsDictionnary)
            {
                this.CutsComboBox.Items.Add(i);
            }

            HashSet<PlatinumComboBoxItem<int>> cassettesCutsSelectedDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            cassettesCutsSelectedDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "1" });
            cassettesCutsSelectedDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "2" });
            cassettesCutsSelectedDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "3" });
            cassettesCutsSelectedDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 4, Content = "4" });
            cassettesCutsSelectedDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 5, Content = "5" });
            foreach (PlatinumComboBoxItem<int> i in cassettesCutsSelectedDictionnary)
            {
                this.cassetteCutsSelectedComboBox.Items.Add(i);
            }

            // Written to currentCut by CurrentCassetteCuts_Select; this is the only cut list that
            // offers 6.
            HashSet<PlatinumComboBoxItem<int>> currentCutsDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            currentCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "1" });
            currentCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "2" });
            currentCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "3" });
            currentCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 4, Content = "4" });
            currentCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 5, Content = "5" });
            currentCutsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 6, Content = "6" });
            foreach (PlatinumComboBoxItem<int> i in currentCutsDictionnary)
            {
                this.CurrentCutsComboBox.Items.Add(i);
            }

            // Values combine as bits: Horizontal is 1, Vertical is 2, and Both is 3, which is 1
            // and 2 together. FlipsChanged passes the value to setNewFlipsValue.
            HashSet<PlatinumComboBoxItem<int>> currentFlipsDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            currentFlipsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "Vertical inversion" });
            currentFlipsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "Both" });
            currentFlipsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "None" });
            currentFlipsDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Horizontal inversion" });
            foreach (PlatinumComboBoxItem<int> i in currentFlipsDictionnary)
            {
                this.FlipsComboBox.Items.Add(i);
            }

            // Uses bool? so that three states fit: true, false and null, the last shown as Not
            // defined. CurrentGridSupport_Select passes the value unchanged to setGridSupportType.
            HashSet<PlatinumComboBoxItem<bool?>> currentGridSupportDictionnary = new HashSet<PlatinumComboBoxItem<bool?>>();
            currentGridSupportDictionnary.Add(new PlatinumComboBoxItem<bool?>() { AttachedObject = true, Content = "Parking allowed" });
            currentGridSupportDictionnary.Add(new PlatinumComboBoxItem<bool?>() { AttachedObject = false, Content = "Ejection allowed" });
            currentGridSupportDictionnary.Add(new PlatinumComboBoxItem<bool?>() { AttachedObject = null, Content = "Not defined" });
            foreach (PlatinumComboBoxItem<bool?> i in currentGridSupportDictionnary)
            {
                this.CurrentGridSupportComboBox.Items.Add(i);
            }

            // Same 0/1 codes as detectorPresent_Unchecked and detectorPresent_Checked, all of them
            // writing detectorPresent.
            HashSet<PlatinumComboBoxItem<int>> currentDetectorPresenceDictionnary = new HashSet<PlatinumComboBoxItem<int>>();
            currentDetectorPresenceDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Absent" });
            currentDetectorPresenceDictionnary.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Present" });
            foreach (PlatinumComboBoxItem<int> i in currentDetectorPresenceDictionnary)
            {
                this.CurrentDetectorPresenceComboBox.Items.Add(i);
            }
            #endregion
        }

        /// <summary>
        /// Removes the handlers added by the constructor, when the window holding the page closes.
        /// </summary>
        public void unsubscribeEvents()
        {
            // Each removal must name the same handler method the constructor added; removing a
            // handler that is not subscribed does nothing, so a second call changes nothing.
            TableService.Instance.PrepPressed -= prepPressedHandled;
            TableService.Instance.ScopyPressed -= scopyPressedHandled;
            SocketConnectionAsync.LocalEndpointBinding -= localEPChanged;
            SocketConnectionAsync.SendingEndpoint -= sendEPChanged;
        }

        #region " Event Handlers "
        /// <summary>
        /// Mirrors the state TableService reports for the prep button onto prepOutputButton.
        /// </summary>
        void prepPressedHandled(object sender, BoolEventArgs e)
        {
            // Nothing guarantees this handler runs on the UI thread, and WPF controls may only be
            // changed on their dispatcher thread, so the update is queued with BeginInvoke and
            // this method returns before it runs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
                {
                    this.prepOutputButton.IsChecked = e.myParam;
                }
            ));
        }

        /// <summary>
        /// Same pattern as prepPressedHandled, for the scopy button; in this class
        /// scopyOutputButton.IsChecked is set nowhere else.
        /// </summary>
        void scopyPressedHandled(object sender, BoolEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
                
                {
                   
                    this.scopyOutputButton.IsChecked = e.myParam;
                }
            ));
        }

        /// <summary>
        /// Shows the local endpoint that the socket layer reports binding to.
        /// </summary>
        void localEPChanged(object sender, ObjectEventArgs<IPEndPoint> e)
        {
            // Background priority lets this label refresh wait behind input and rendering work;
            // the text is the address, then " : ", then the port, so an endpoint on port 5000 ends
            // in " : 5000".
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(() =>
                {
                    this.localEPField.Text = e.myParam.Address.ToString() + " : " + e.myParam.Port;
                }
            ));
        }

        private void sendEPChanged(object sender, ObjectEventArgs<EndPoint> e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Refresh(() =>
                {
                    // The event carries a plain EndPoint, so address and port are reached by
                    // casting to IPEndPoint; an endpoint of any other type makes the cast throw
                    // inside the dispatcher callback.
                    IPEndPoint _sendingEP = (IPEndPoint)e.myParam;
                    this.distantEPField.Text = _sendingEP.Address.ToString() + " : " + _sendingEP.Port;
                }
            ));
        }

        /// <summary>
        /// Clears the inactive flag before connecting, so the mock is already answering once the
        /// connection exists; the stop handler below calls nothing but setInactive.
        /// </summary>
        private void startTableSimulatorClicked(object sender, RoutedEventArgs e)
        {
            this.myTableSimulator.setInactive(false);
            this.myTableSimulator.connect();
        }

        private void StopTableSimulatorClicked(object sender, RoutedEventArgs e)
        {
            // The mock stays bound; inactive it neither answers nor refreshes, as a stopped mover.
            this.myTableSimulator.setInactive(true);
        }

        /// <summary>
        /// Emergency, suspension and service-key changes set their flag first and then call
        /// fireWarning, so whatever fireWarning reports already carries the new flag.
        /// </summary>
        private void startEmergencyStop(object sender, RoutedEventArgs e)
        {
            this.myTableSimulator.myTablePositions.isEmergencyButtonPressed = true;
            this.myTableSimulator.fireWarning();
        }

        private void stopEmergencyStop(object sender, RoutedEventArgs e)
        {
            this.myTableSimulator.myTablePositions.isEmergencyButtonPressed = false;
            this.myTableSimulator.fireWarning();
        }

        private void sendNextCassetteFormat(object sender, EventArgs e)
        {
            // The event may come with no item selected, so every combo handler here checks
            // SelectedItem for null before casting it.
            if (this.cassetteFormatComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<string> selectedItem = (PlatinumComboBoxItem<string>)cassetteFormatComboBox.SelectedItem;
                this.myTableSimulator.setCassetteFormat(selectedItem.AttachedObject);
                // Cassette settings (format, position, selected, maximum and current cuts) are
                // each followed by sendSFDUpdate so the change is pushed out at once.
                MoverMock.Instance.sendSFDUpdate();
            }
        }

        private void ChangeImager(object sender, EventArgs e)
        {
            if (this.TypeImagerComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)TypeImagerComboBox.SelectedItem;
                // Only stores the value; unlike the cassette handlers, no update is sent and no
                // restart is asked for.
                MoverMock.Instance.myTablePositions.imagerType = selectedItem.AttachedObject;
            }
        }

        private void changeGridSupport(object sender, EventArgs e)
        {
            if (this.gridSupportComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)gridSupportComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.gridSupportPosition = selectedItem.AttachedObject;
            }
        }

        private void Aligned_Click(object sender, RoutedEventArgs e)
        {
            // Flips the flag on every click without reading the button, so flag and button stay in
            // step only if they started in step.
            this.myTableSimulator.myTablePositions.inTracking = !this.myTableSimulator.myTablePositions.inTracking;
        }

        private void SuspensionInput_Click(object sender, RoutedEventArgs e)
        {
            this.myTableSimulator.myTablePositions.suspensionUsed = true;
            this.myTableSimulator.fireWarning();
        }

        private void SuspensionOutput_Click(object sender, RoutedEventArgs e)
        {
            this.myTableSimulator.myTablePositions.suspensionUsed = false;
            this.myTableSimulator.fireWarning();
        }

        /// <summary>
        /// Panel, compression, isOptima, TID, table type and grid-support type changes store the
        /// new value and then call restartPlease, which asks for a restart of the table
        /// communication when one has been started.
        /// </summary>
        private void Longitudinal_Click(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.hasLongPanel = true;
            restartPlease();
        }

        private void NoLongitudinal_Click(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.hasLongPanel = false;
            restartPlease();
        }

        private void ServiceKey_Click(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.serviceKeyUsed = true;
            this.myTableSimulator.fireWarning();
        }

        private void NoServiceKey_Click(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.serviceKeyUsed = false;
            this.myTableSimulator.fireWarning();
        }

        private void Compression_Click(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.hasCompression = true;
            restartPlease();
        }

        private void NoCompression_Click(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.hasCompression = false;
            restartPlease();
        }

        private void prepOutputClicked(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps later handlers on its route from processing the
            // press; in this class prepOutputButton.IsChecked is changed only by
            // prepPressedHandled.
            e.Handled = true;
            // Requests the opposite of the displayed state. Convert.ToBoolean turns a null
            // IsChecked into false, so an unchecked or indeterminate button asks for true and a
            // checked one asks for false.
            MoverMock.Instance.preparationOutputEnabled(!Convert.ToBoolean(this.prepOutputButton.IsChecked));
        }

        /// <summary>
        /// Same request pattern as prepOutputClicked, for the scopy output.
        /// </summary>
        private void scopyOutputClicked(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            MoverMock.Instance.scopyOutputEnabled(!Convert.ToBoolean(this.scopyOutputButton.IsChecked));
        }

        private void setTID(object sender, RoutedEventArgs e)
        {
            // Convert.ToUInt16 throws on text that is not a whole number or lies outside 0 to
            // 65535, and nothing here catches it, so in that case restartPlease does not run.
            MoverMock.Instance.setTID(Convert.ToUInt16(TIDField.Text));
            restartPlease();
        }

        private void setCompressionForce(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.compressionForce = new AxisPositions(Convert.ToDouble(CompressionForceField.Text), Units.Instance.Kg, 0);
        }

        private void setTubePosition(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.setTubePosition(new UnitValue(Convert.ToDouble(TubePositionField.Text), Units.Instance.degrees));
        }

        private void setFocalPosition(object sender, RoutedEventArgs e)
        {
            // Focal position is stored in millimetres with no update or restart prompt.
            MoverMock.Instance.myTablePositions.focal = new AxisPositions(Convert.ToDouble(FocalPositionField.Text), Units.Instance.mm, 0);
        }


        /// <summary>
        /// The chosen status is stored in moverStatus, which send73Packet reads when it builds its
        /// frame.
        /// </summary>
        private void StatusChoix_Select(object sender, EventArgs e)
        {
            if (this.StatusComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)StatusComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.moverStatus = selectedItem.AttachedObject;
            }
        }

        private void cassettePositionSelected(object sender, EventArgs e)
        {
            if (this.cassettePositionComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)cassettePositionComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.cassettePosition = selectedItem.AttachedObject;
                MoverMock.Instance.sendSFDUpdate();
            }
        }

        private void cassetteCutsSelected(object sender, EventArgs e)
        {
            if (this.cassetteCutsSelectedComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)cassetteCutsSelectedComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.selectedCuts = selectedItem.AttachedObject;
                MoverMock.Instance.sendSFDUpdate();
            }
        }

        /// <summary>
        /// Sets or clears one flag in movementsInhibition1 (structureNumber 1) or
        /// movementsInhibition2 (structureNumber 2) by round-tripping the mask through a string of
        /// binary digits; any other structureNumber changes nothing. Both masks go through
        /// Convert.ToByte first, so a value outside 0 to 255 in either mask throws before anything
        /// changes. No update is sent; the new mask is only stored.
        /// </summary>
        static private void setInhibition(ushort structureNumber, ushort index, bool forbidden)
        {
            string stringTable1 = TableTools.getFormatedString(Convert.ToByte(MoverMock.Instance.myTablePositions.movementsInhibition1), 8);
            string stringTable2 = TableTools.getFormatedString(Convert.ToByte(MoverMock.Instance.myTablePositions.movementsInhibition2), 8);

            char[] stringC1 = stringTable1.ToCharArray();
            char[] stringC2 = stringTable2.ToCharArray();
            if (structureNumber == 1)
            {
                // Convert.ToString of 0 or 1 in base 2 gives the one-character string "0" or "1",
                // which Convert.ToChar turns into the digit placed at index.
                stringC1[index] = Convert.ToChar(Convert.ToString(Convert.ToInt32(forbidden), 2));
                // Convert.ToInt32 with base 2 reads the leftmost character as the highest bit, so
                // if the string holds eight digits, index i is bit 7 - i. From a mask of 0,
                // setInhibition(1, 3, true) gives 00010000, stored as 16.
                MoverMock.Instance.myTablePositions.movementsInhibition1 = Convert.ToInt32(new string(stringC1), 2);
            }
            else if (structureNumber == 2)
            {
                stringC2[index] = Convert.ToChar(Convert.ToString(Convert.ToInt32(forbidden), 2));
                MoverMock.Instance.myTablePositions.movementsInhibition2 = Convert.ToInt32(new string(stringC2), 2);
            }
        }

        /// <summary>
        /// Structure 1 indices used by the checkboxes below: focal 1, tube 2, column 3, tilting 4,
        /// lifter 5, transverse panel 6, longitudinal panel 7; no handler here sets index 0 of
        /// structure 1.
        /// </summary>
        private void forbiddenColumn_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 3, true);
        }

        private void forbiddenColumn_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 3, false);
        }

        private void isOptima_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.isOptima = true;
            restartPlease();
        }

        private void isOptima_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.isOptima = false;
            restartPlease();
        }

        private void forbiddenTube_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 2, true);
        }

        private void forbiddenTube_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 2, false);
        }

        private void forbiddenFocal_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 1, true);
        }

        private void forbiddenFocal_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 1, false);
        }

        private void forbiddenTilting_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 4, true);
        }

        private void forbiddenTilting_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 4, false);
        }

        private void forbiddenLifter_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 5, true);
        }

        private void forbiddenLifter_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 5, false);
        }

        private void forbiddenTransPanel_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 6, true);
        }

        private void forbiddenTransPanel_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 6, false);
        }

        private void forbiddenLongPanel_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 7, true);
        }

        private void forbiddenLongPanel_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(1, 7, false);
        }

        /// <summary>
        /// Structure 2 uses all eight indices: cassette 0, grid 1, detector rotation 2, detector
        /// ejection 3, compression 4, iris 5, longitudinal collimator 6, transverse collimator 7.
        /// </summary>
        private void forbiddenCassette_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 0, true);
        }

        private void forbiddenCassette_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 0, false);
        }

        private void forbiddenGrid_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 1, true);
        }

        private void forbiddenGrid_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 1, false);
        }

        private void forbiddenDetRotation_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 2, true);
        }

        private void forbiddenDetRotation_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 2, false);
        }

        private void forbiddenDetEjection_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 3, true);
        }

        private void forbiddenDetEjection_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 3, false);
        }

        private void forbiddenCompression_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 4, true);
        }

        private void forbiddenCompression_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 4, false);
        }

        private void forbiddenIris_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 5, true);
        }

        private void forbiddenIris_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 5, false);
        }

        private void forbiddenLongCollimator_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 6, true);
        }

        private void forbiddenLongCollimator_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 6, false);
        }

        private void forbiddenTransCollimator_Checked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 7, true);
        }

        private void forbiddenTransCollimator_Unchecked(object sender, RoutedEventArgs e)
        {
            setInhibition(2, 7, false);
        }

        /// <summary>
        /// Checkbox detector handlers write the same codes as the detector combo boxes but publish
        /// with fireDetectorEvent, whereas the combo handlers call sendDetectorUpdate.
        /// </summary>
        private void detectorEjected_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.detectorPosition = 0;
            MoverMock.Instance.fireDetectorEvent();
        }

        private void detectorEjected_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.detectorPosition = 1;
            MoverMock.Instance.fireDetectorEvent();
        }

        /// <summary>
        /// Inverted sense: checking the box forbids tomography start, unchecking allows it again.
        /// </summary>
        private void disableTomoStart_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.tomoStartAllowed = false;
        }

        private void disableTomoStart_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.tomoStartAllowed = true;
        }

        private void portrait_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.detectorOrientation = 0;
            MoverMock.Instance.fireDetectorEvent();
        }

        private void portrait_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.detectorOrientation = 1;
            MoverMock.Instance.fireDetectorEvent();
        }

        private void detectorPresent_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.detectorPresent = 1;
            MoverMock.Instance.fireDetectorEvent();
        }

        private void detectorPresent_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.detectorPresent = 0;
            MoverMock.Instance.fireDetectorEvent();
        }

        /// <summary>
        /// Shares setInactive with the start and stop simulator buttons, so any of the three can
        /// undo the others; none of them updates the other controls.
        /// </summary>
        private void moverDoesntAnswers_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.setInactive(true);
        }

        private void moverDoesntAnswers_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.setInactive(false);
        }

        /// <summary>
        /// Collimator mode, light and manual key only store their flag; nothing is sent from here.
        /// </summary>
        private void collimatorMode_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.collimatorAuto = true;
        }

        private void collimatorMode_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.collimatorAuto = false;
        }

        private void collimatorLight_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.collimatorLight = true;
        }

        private void collimatorLight_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.collimatorLight = false;
        }

        private void collimatorManualKey_Checked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.collimatorManualKey = true;
        }

        private void collimatorManualKey_Unchecked(object sender, RoutedEventArgs e)
        {
            MoverMock.Instance.myTablePositions.collimatorManualKey = false;
        }
        #endregion

        /// <summary>
        /// Shows a popup asking, in French, for a restart of the table communication, only when
        /// TableService reports a process connection as initiated; before that nothing is shown.
        /// Static because it touches no page state.
        /// </summary>
        private static void restartPlease()
        {
            if (TableService.Instance.isProcessConnectionInitiated())
            {
                ErrorWindow restartRequested = new ErrorWindow(3, 1, "Veuillez redémarrer la comm. table pour que les changements soient effectifs", "Redémarrage de la comm", 5);
                PopupWindowsManager.Instance.displayWindow(restartRequested);
            }
        }

        private void TypeOfTable(object sender, EventArgs e)
        {
            if (this.TypeTableComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)TypeTableComboBox.SelectedItem;
                // Convert.ToUInt16 accepts the list values 1 to 3; a negative value would throw
                // OverflowException.
                MoverMock.Instance.myTablePositions.machineType = Convert.ToUInt16(selectedItem.AttachedObject);

                restartPlease();
                
            }
        }

        private void FormatGrid_Select(object sender, EventArgs e)
        {
            if (this.FormatGridComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)FormatGridComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.gridFormat = selectedItem.AttachedObject;
               
            }
        }

        /// <summary>
        /// maxCuts takes the upper bound chosen in CutsComboBox, from 1 to 5.
        /// </summary>
        private void CassetteCuts_Select(object sender, EventArgs e)
        {
            if (this.CutsComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)CutsComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.maxCuts = selectedItem.AttachedObject;
                MoverMock.Instance.sendSFDUpdate();
            }
        }

        /// <summary>
        /// A grid-support type change asks for a restart, whereas the position chosen in
        /// gridSupportComboBox is only stored.
        /// </summary>
        private void CurrentGridSupport_Select(object sender, EventArgs e)
        {
            if (this.CurrentGridSupportComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<bool?> selectedItem = (PlatinumComboBoxItem<bool?>)CurrentGridSupportComboBox.SelectedItem;
                MoverMock.Instance.setGridSupportType(selectedItem.AttachedObject);
                restartPlease();
            }
        }

        private void CurrentDetectorSupport_Select(object sender, EventArgs e)
        {
            if (this.CurrentDetectorSupportComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)CurrentDetectorSupportComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.detectorPosition = selectedItem.AttachedObject;
                // Sent right after the field change so the new support state is pushed out at
                // once.
                MoverMock.Instance.sendDetectorUpdate();
            }
        }

        private void CurrentDetectorPresence_Select(object sender, EventArgs e)
        {
            if (this.CurrentDetectorPresenceComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)CurrentDetectorPresenceComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.detectorPresent = selectedItem.AttachedObject;
                MoverMock.Instance.sendDetectorUpdate();
            }
        }

        private void CurrentDetectorOrientation_Select(object sender, EventArgs e)
        {
            if (this.CurrentDetectorOrientationComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)CurrentDetectorOrientationComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.detectorOrientation = selectedItem.AttachedObject;
                MoverMock.Instance.sendDetectorUpdate();
            }
        }

        private void CurrentCassetteCuts_Select(object sender, EventArgs e)
        {
            if (this.CurrentCutsComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)CurrentCutsComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.currentCut = selectedItem.AttachedObject;
                MoverMock.Instance.sendSFDUpdate();
            }
        }

        /// <summary>
        /// Builds a mover error frame from the selected type and the four code fields and sends it
        /// now or after errorDelay seconds.
        /// </summary>
        private void sendWarningError(object sender, RoutedEventArgs e)
        {
            // Any exception in building or scheduling is caught and dropped: with no type selected
            // the cast or the read of AttachedObject throws, and text that does not convert to a
            // byte or integer fails, so in those cases nothing is sent and nothing is shown.
            try
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)errorTypeComboBox.SelectedItem;
                int errorSIpro = selectedItem.AttachedObject;

                byte[] msg;
                // The 128 entry sends a fixed three-byte frame; hCode, msb, middle and lsb are not
                // read.
                if (errorSIpro == 128)
                {
                    msg = new byte[3];
                    msg[0] = 128;
                    msg[1] = 255;
                    msg[2] = 20;
                }
                else
                {
                    // Six-byte layout: error type, then the count of bytes that follow (4), then
                    // hCode, msb, middle and lsb, each of which must parse as 0 to 255.
                    msg = new byte[6];
                    msg[0] = Convert.ToByte(errorSIpro);
                    msg[1] = 4;
                    msg[2] = Convert.ToByte(hCode.Text);
                    msg[3] = Convert.ToByte(msb.Text);
                    msg[4] = Convert.ToByte(middle.Text);
                    msg[5] = Convert.ToByte(lsb.Text);
                }

                // A delay of 0 sends at once; any other value, negative included, takes the timer
                // path, whose Interval is in milliseconds, so 3 becomes 3000.
                int delay = Convert.ToInt32(errorDelay.Text);
                if (delay == 0)
                {
                    MoverMock.Instance.sendError(msg);
                }
                else
                {
                    PlatinumTimer t = new PlatinumTimer();
                    t.Interval = delay * 1000;
                    // AutoReset false makes the timer fire once.
                    t.AutoReset = false;
                    // The lambda captures msg, so the frame built now is the one sent later, even
                    // if the fields are edited in the meantime.
                    t.Elapsed += (s, z) =>
                    {
                        MoverMock.Instance.sendError(msg);
                    };
                    t.Start();
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Returns a new array on every call, so a caller may change it freely. The first byte 0x3C
        /// equals 60, the value of one entry in the error-type list; the second byte 28 is the
        /// count of bytes after it; then seven four-byte groups follow, each starting with its
        /// index 0 to 6 and then three zero bytes.
        /// </summary>
        public static byte[] getErrorBase()
        {
            return new byte[]{ 0x3C, 28,
                0, 0, 0, 0,
                1, 0, 0, 0,
                2, 0, 0, 0,
                3, 0, 0, 0,
                4, 0, 0, 0,
                5, 0, 0, 0,
                6, 0, 0, 0 };

        }

        #region " SIPRO Packet part functions "
        /// <summary>
        /// Builds and sends a 46-byte frame of type 73 carrying the current positions. Byte 1 holds
        /// 44, the count of bytes after it, and eleven four-byte groups follow from byte 2: group k
        /// has its index k at byte 2 + 4k and its value in the three bytes after, filled by
        /// TableTools.fill. For example the tube group, k = 5, has its index at byte 22 and its
        /// value in bytes 23 to 25.
        /// </summary>
        private void send73Packet(object sender, RoutedEventArgs e)
        {
            byte[] frame;
            frame = new byte[46];

            frame[0] = (byte)73;
            frame[1] = (byte)44;
            frame[2] = (byte)0;

            // Lengths are converted to 0.1 mm units and the angles (tilting, tube) to 0.1 degree
            // units before being packed.
            TableTools.fill(ref frame, 3, PlatinumTools.ConvertToUnit(MoverMock.Instance.myTablePositions.panelHF, Units.Instance._01mm), 3);
            frame[6] = (byte)1;
            TableTools.fill(ref frame, 7,  PlatinumTools.ConvertToUnit(MoverMock.Instance.myTablePositions.lifter, Units.Instance._01mm), 3);
            frame[10] = (byte)2;
            TableTools.fill(ref frame, 11, PlatinumTools.ConvertToUnit(MoverMock.Instance.myTablePositions.Column, Units.Instance._01mm), 3);
            frame[14] = (byte)3;
            TableTools.fill(ref frame, 15, PlatinumTools.ConvertToUnit(MoverMock.Instance.myTablePositions.tilting, Units.Instance._01degrees), 3);
            frame[18] = (byte)4;
            TableTools.fill(ref frame, 19, PlatinumTools.ConvertToUnit(MoverMock.Instance.myTablePositions.flapPanel, Units.Instance._01mm), 3);
            frame[22] = (byte)5;
            TableTools.fill(ref frame, 23, PlatinumTools.ConvertToUnit(MoverMock.Instance.myTablePositions.tube, Units.Instance._01degrees), 3);
            frame[26] = (byte)6;
            // Groups 6 to 9 carry the fixed numbers 1000 to 1003 rather than values read from the
            // mock.
            TableTools.fill(ref frame, 27, 1000, 3);
            frame[30] = (byte)7;
            TableTools.fill(ref frame, 31, 1001, 3);
            frame[34] = (byte)8;
            TableTools.fill(ref frame, 35, 1002, 3);
            frame[38] = (byte)9;
            TableTools.fill(ref frame, 39, 1003, 3);
            frame[42] = (byte)10;
            // The last group carries moverStatus, as chosen in StatusComboBox.
            TableTools.fill(ref frame, 43, MoverMock.Instance.myTablePositions.moverStatus, 3);

            // The frame goes out through SendToPlatinumView, not through sendError, which the
            // error frames use.
            MoverMock.Instance.SendToPlatinumView(frame);
        }
        #endregion

        private void FlipsChanged(object sender, EventArgs e)
        {
            if (this.FlipsComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)FlipsComboBox.SelectedItem;
                // The bit value from FlipsComboBox goes through setNewFlipsValue rather than into
                // a field directly.
                MoverMock.Instance.setNewFlipsValue(selectedItem.AttachedObject);
            }
        }

        private void FiltersChanged(object sender, EventArgs e)
        {
            if (this.FiltersComboBox.SelectedItem != null)
            {
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)FiltersComboBox.SelectedItem;
                MoverMock.Instance.myTablePositions.collimatorFilter = selectedItem.AttachedObject;
            }
        }

        /// <summary>
        /// Dispatcher.BeginInvoke takes a Delegate, and a lambda has no conversion to the abstract
        /// Delegate type, so the handlers wrap their lambdas in this parameterless delegate.
        /// </summary>
        private delegate void Refresh();
    }
}
