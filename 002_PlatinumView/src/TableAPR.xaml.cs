/*
 * Drives a WPF admin page that lists table presets (TableConfiguration records) from the database
 * and lets the user add, edit, delete and import them from an XML file. The integer myMode selects
 * the page state: 1 adds, 2 edits, and 3 and 4 show the list, and the save/edit and delete/cancel
 * buttons change meaning with it. In the editor each AxisRecorder holds one table axis. The shared
 * items set holds the axes no recorder has claimed yet, and the selection, deletion and reset
 * handlers move axis entries between that set and the recorders' combo boxes. Live positions from
 * TableService reach the recorders only while the page is loaded, and database or settings events
 * rebuild the list and the collimator filter selector through deferred delegates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

namespace PlatinumView
{
    /// <summary>
    /// Page for administrating the Table Presets.
    /// </summary>
    /// <version>1.0</version>
    /// <date>2016-09</date>
    public partial class TableAPR : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Sentinel id for the "no filter" choice. It is added to both the selectable ids and the
        /// displayed icons of the filter selector, and on save it means colfilter is left unset.
        /// </summary>
        private const string noCollimatorFilterID = "-1";
        /// <summary>
        /// Set once in the constructor and used only to switch frames through ShowAPRFrame and
        /// ShowAdminFrame.
        /// </summary>
        private Window1 myMainWindow;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bindable properties below. Each of their setters calls it
        /// right after SetValue, except ActiveButtonsColor.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            // Checking for null first avoids a NullReferenceException when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Backs items. reinitComboItems replaces the whole set, which goes through the setter and
        /// raises a change, while later Add and Remove calls change the same set without any
        /// notification.
        /// </summary>
        public static readonly DependencyProperty itemsProperty = DependencyProperty.Register("items", typeof(HashSet<PlatinumComboBoxItem<ushort>>), typeof(TableAPR));
        /// <summary>
        /// Items displayed in the windows
        /// </summary>
        public HashSet<PlatinumComboBoxItem<ushort>> items
        {
            get { return (HashSet<PlatinumComboBoxItem<ushort>>)GetValue(itemsProperty); }
            set { SetValue(itemsProperty, value); onPropertyChanged("items"); }
        }

        /// <summary>
        /// Holds the id reported by popupOpened, and null after popupClosed.
        /// </summary>
        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(string), typeof(TableAPR));
        /// <summary>
        /// Id of the opened popup
        /// </summary>
        public string openedPopup
        {
            get { return (string)GetValue(openedPopupProperty); }
            set { SetValue(openedPopupProperty, value); onPropertyChanged("openedPopup"); }
        }

        /// <summary>
        /// Set true by tableAvailable and false by tableNotAvailable, always from a delegate queued
        /// on the page's dispatcher.
        /// </summary>
        public static readonly DependencyProperty tableReadyProperty = DependencyProperty.Register("tableReady", typeof(bool), typeof(TableAPR));
        /// <summary>
        /// Value indicating if table is connected.
        /// </summary>
        public bool tableReady
        {
            get { return (bool)GetValue(tableReadyProperty); }
            set { SetValue(tableReadyProperty, value); onPropertyChanged("tableReady"); }
        }

        /// <summary>
        /// Mirrors TableService.areAxisAligned. axisAligned writes it at construction and on every
        /// TableAligned event.
        /// </summary>
        public static readonly DependencyProperty areAxisAlignedProperty = DependencyProperty.Register("areAxisAligned", typeof(bool), typeof(TableAPR));
        /// <summary>
        /// Value indicating if table axis are aligned.
        /// </summary>
        public bool areAxisAligned
        {
            get { return (bool)GetValue(areAxisAlignedProperty); }
            set { SetValue(areAxisAlignedProperty, value); onPropertyChanged("areAxisAligned"); }
        }

        /// <summary>
        /// Unlike the other properties, its setter raises no PropertyChanged, so only
        /// dependency-property change tracking sees updates.
        /// </summary>
        public static readonly DependencyProperty ActiveButtonsColorProperty = DependencyProperty.Register("ActiveButtonsColor", typeof(Brush), typeof(TableAPR));
        /// <summary>
        /// Colour of the active buttons.
        /// </summary>
        public Brush ActiveButtonsColor
        {
            get { return (Brush)GetValue(ActiveButtonsColorProperty); }
            set { SetValue(ActiveButtonsColorProperty, value); }
        }

        /// <summary>
        /// Animation of error messages
        /// </summary>
        private ErrorAnimation myErrorAnimations = new ErrorAnimation(System.Windows.Media.Animation.RepeatBehavior.Forever, true, 2000, "#00FF0000");


        /// <summary>
        /// Application
        /// </summary>
        App myApp = (App)App.Current;
        /// <summary>
        /// Database connection
        /// </summary>
        PlatinumDataConnection myConn = new PlatinumDataConnection();
        /// <summary>
        /// Logs
        /// </summary>
        Logs myLogs = Logs.Instance;
        /// <summary>
        /// Table service
        /// </summary>
        TableService myTable = TableService.Instance;
        /// <summary>
        /// The current mode of the page
        /// </summary>
        private int myMode = -1;
        /// <summary>
        /// The current table APR managed.
        /// </summary>
        TableConfiguration myTableAPR = new TableConfiguration();
        /// <summary>
        /// Thread safe management object
        /// </summary>
        private object itemsLock = new object();
        /// <summary>
        /// Maximum of elements in a table
        /// </summary>
        private int nbMaxItems = 0;

        /// <summary>
        /// The current error brush of the page, updated at the beginning of a check operation.
        /// </summary>
        private SolidColorBrush errorBrush = ErrorAnimation.getWhiteBrush();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindow"></param>
        public TableAPR(Window1 mainWindow)
        {
            try
            {
                // A null window is thrown into the catch below, so construction still completes
                // and only a log entry records the failure.
                if (mainWindow == null)
                    throw new Exception("The CommunicationTests page can't find the main window");
                myMainWindow = mainWindow;
                // The three app-level events rebuild the list, reopen the database connection and
                // refresh the collimator filters respectively.
                myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
                myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
                myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings_BDDConnection);
                InitializeComponent();
                // SocketIsOpening goes to the same handler as a failed connection, so tableReady
                // reads false while a connection attempt is in progress.
                myTable.SocketConnexionEstablished += new TableService.socketConnexionEstablishedHandler(tableAvailable);
                myTable.SocketConnexionFailed += new TableService.socketConnexionFailedHandler(tableNotAvailable);
                myTable.SocketIsOpening += new TableService.SocketIsOpeningHandler(tableNotAvailable);

                // Seeding axisAligned with the current state sets areAxisAligned without waiting
                // for the first TableAligned event. The write itself lands later, because
                // axisAligned queues it with BeginInvoke.
                myTable.TableAligned += new TableService.tableAlignedHandler(axisAligned);
                myTable.MoverStatusReceived += new TableService.MoverStatusReceivedHandler(moverStatusChanged);
                axisAligned(this, new BoolEventArgs(myTable.areAxisAligned()));

                // Hooks GotFocus on the editor's static controls, so focusing any of them clears
                // error highlights.
                setErrorResets(editionGrid);

                // Icon ids are consecutive strings starting at "1", in the order getIcons yields
                // them. iconChangeQuery and the edit path later select icons by these ids.
                StringResources icons = new StringResources();
                int i = 1;
                foreach (string icon in PlatinumIDs.TableAPR.getIcons())
                {
                    icons.Add(new StringResource(i + "", icon));
                    i++;
                }
                iconSelector.connectToDB(icons);
                // Starts in list mode. setMode(4) already clears fields and rebuilds items through
                // emptyAllFields, so the following reinitComboItems rebuilds them once more.
                setMode(4);
                reinitComboItems();



                // Opens the real database connection and loads the list and collimator filters,
                // but only when the app reports a database.
                synchrone_BDDConnection();
            }
            catch (Exception ex)
            {
                // Any failure above, including a null main window, ends here, leaving the page
                // with whatever was wired before the exception.
                myLogs.addLogEntry("Table APR page cannot initialize! - "+PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Update table APRs according to database.
        /// </summary>
        private void synchrone_BDDContent()
        {
            try
            {
                // The list is rebuilt from scratch, so any current selection is lost.
                tableAPRList.Items.Clear();
                foreach (TableConfiguration tableapr in myConn.getAllTableAPR())
                {
                    PlatinumListBoxItem item = new PlatinumListBoxItem();
                    item.Style = (Style)Application.Current.FindResource("platinumListBoxItem");
                    item.AttachedObject = tableapr;
                    // Rows show "id : englishName". The preset object itself travels in
                    // AttachedObject for edit and delete.
                    item.Content = tableapr.id + " : " + tableapr.englishName;
                    // Presets flagged isPositionVisible get the orange body brush as background.
                    if (tableapr.isPositionVisible)
                        item.Background = (Brush)Application.Current.FindResource("orangeBodyColor");
                    tableAPRList.Items.Add(item);
                }
                // With the selection cleared, this resets the edit and delete buttons to their
                // no-selection state.
                tableAPRListClicked(this, null);
                // Returning to list mode also discards any edit in progress when the database
                // content changes.
                setMode(4);
            }
            catch (Exception err)
            {
                myLogs.addLogEntry("Unable to handle BDD update (table apr page) - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
            }
        }

        /// <summary>
        /// Set textblock display content
        /// </summary>
        /// <param name="display"></param>
        /// <param name="message"></param>
        private static void setTextBlockContent(TextBlock display, String message)
        {
            display.Text = message;
            // Every change to a status text also writes a UI trace line stamped to the
            // millisecond, with the control name and the new text.
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TableAPR | View | " + display.Name + ".Text = " + display.Text);
        }
        /// <summary>
        /// Update table APRs according to database.
        /// </summary>
        private void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            // Routes the rebuild through PlatinumTools.UIThreadExecution at Normal priority
            // instead of running it inside the event call.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(delegate
            {
                synchrone_BDDContent();
            }));
        }

        /// <summary>
        /// Update the collimator filters list according to database.
        /// </summary>
        private void synchrone_BDDConnection()
        {
            // Hands the current connection to closeDatabaseConnection first, including the
            // PlatinumDataConnection the field starts with. If no database is found, no new
            // connection replaces it.
            if (myConn != null)
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            if (myApp.isDatabaseFound())
            {
                // getDatabaseConnection(false) supplies the connection used by every later query
                // and save on this page.
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
                synchrone_BDDContent();

                // The filter selector is refreshed after the list, since both read from the new
                // connection.
                synchrone_Settings_BDDConnection();
            }
        }
        /// <summary>
        /// Update the collimator filters list according to database.
        /// </summary>
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            // Unlike the content handler, this one queues the reconnect with
            // Dispatcher.BeginInvoke, so it runs after the event call returns.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(delegate
            {
                synchrone_BDDConnection();
            }));
        }

        /// <summary>
        /// Reinit the combobox items
        /// </summary>
        private void reinitComboItems()
        {
            // nbMaxItems ends equal to the number of choices added below, ten in all, and caps
            // how many recorders the page allows.
            nbMaxItems = 0;
            // items is rebuilt under itemsLock, the same lock that guards the additions in
            // deleteAxisRecorder and the removals in axisSelectionChanged.
            lock (itemsLock)
            {
                // A fresh set offers all ten axes again. Every caller has just cleared axisGrid or
                // has no recorders yet, so no recorder still claims any of them.
                items = new HashSet<PlatinumComboBoxItem<ushort>>();
                // Each entry carries the ushort axis code from TableService.getAxis() as
                // AttachedObject. The handlers match entries by that code, not by reference.
                PlatinumComboBoxItem<ushort> itemEm = new PlatinumComboBoxItem<ushort>();
                itemEm.AttachedObject = TableService.getAxis().column;
                itemEm.Content = "Column";
                items.Add(itemEm);

                #region Adding in combo boxes
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> itemRotational = new PlatinumComboBoxItem<ushort>();
                itemRotational.AttachedObject = TableService.getAxis().tilting;
                itemRotational.Content = "Tilting";
                items.Add(itemRotational);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> itemLifter = new PlatinumComboBoxItem<ushort>();
                itemLifter.AttachedObject = TableService.getAxis().lifter;
                itemLifter.Content = "Lifter";
                items.Add(itemLifter);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> item3 = new PlatinumComboBoxItem<ushort>();
                item3.AttachedObject = TableService.getAxis().sfd;
                item3.Content = "Focal";
                items.Add(item3);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> itemIncidence = new PlatinumComboBoxItem<ushort>();
                itemIncidence.AttachedObject = TableService.getAxis().tube;
                itemIncidence.Content = "Tube incidence";
                items.Add(itemIncidence);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> itemCrossCol = new PlatinumComboBoxItem<ushort>();
                itemCrossCol.AttachedObject = TableService.getAxis().transversalPanel;
                itemCrossCol.Content = "Transversal panel";
                items.Add(itemCrossCol);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> boite = new PlatinumComboBoxItem<ushort>();
                boite.AttachedObject = TableService.getAxis().longitudinalPanel;
                boite.Content = "Longitudinal panel";
                items.Add(boite);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> longcol = new PlatinumComboBoxItem<ushort>();
                longcol.AttachedObject = TableService.getAxis().collimatorLong;
                longcol.Content = "Longitudinal collimator blades";
                items.Add(longcol);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> crosscol = new PlatinumComboBoxItem<ushort>();
                crosscol.AttachedObject = TableService.getAxis().collimatorCross;
                crosscol.Content = "Transversal collimator blades";
                items.Add(crosscol);
                nbMaxItems++;
                PlatinumComboBoxItem<ushort> sid = new PlatinumComboBoxItem<ushort>();
                sid.AttachedObject = TableService.getAxis().SID;
                sid.Content = "SID";
                items.Add(sid);
                nbMaxItems++;

                #endregion
            }
        }

        /// <summary>
        /// Set all the fields to empty.
        /// </summary>
        private void emptyAllFields()
        {
            APRName.Text = "";
            tableIDLabel.Text = "";
            // Direct mode starts checked whenever the table axes are not aligned.
            directModeButton.IsChecked = !myTable.areAxisAligned();
            visibleButton.IsChecked = false;
            // noAxisError is shown again because the recorder count drops to zero, below
            // nbMaxItems.
            noAxisError.Visibility = Visibility.Visible;
            axisGrid.Children.Clear();
            // Clearing the recorders and rebuilding items together makes every axis selectable
            // again.
            reinitComboItems();
        }

        /// <summary>
        /// Set the page mode.
        /// </summary>
        /// <param name="mode"></param>
        private void setMode(int mode)
        {

            // myMode sets the meaning of the two action buttons: modes 1 and 2 make them save and
            // cancel, and modes 3 and 4 make them edit and delete.
            myMode = mode;
            // Both images are looked up on every call, but only modes 1 and 2 use them. List mode
            // gets its images from tableAPRListClicked.
            BitmapImage _saveImage = (BitmapImage)Application.Current.FindResource("saveImage");
            BitmapImage _cancelImage = (BitmapImage)Application.Current.FindResource("cancelImage");
            switch (mode)
            {
                //Add mode
                case 1:

                // Add mode swaps the list for the editor, shows the single-axis panel and hides
                // import. It then clears fields and highlights, so a new preset starts empty.
                saveEditButton.Visibility = Visibility.Visible;
                deleteCancelButton.Visibility = Visibility.Visible;
                addAPRButton.Visibility = Visibility.Hidden;
                editionGrid.Visibility = Visibility.Visible;
                listPanel.Visibility = Visibility.Hidden;
                saveEditImage.Source = _saveImage;
                deleteCancelImage.Source = _cancelImage;
                addSingleAxisPanel.Visibility = Visibility.Visible;
                importGrid.Visibility = Visibility.Hidden;
                emptyAllFields();
                fillAllBackgroundsWithWhite();

                    break;
                //Modify mode
                case 3:
                // Modes 3 and 4 behave the same: the page returns to the list with cleared editor
                // fields, and tableAPRListClicked sets button visibility and images from the list
                // selection.
                case 4:
                    addAPRButton.Visibility = Visibility.Visible;
                    editionGrid.Visibility = Visibility.Hidden;
                    listPanel.Visibility = Visibility.Visible;
                    emptyAllFields();
                    fillAllBackgroundsWithWhite();
                    importGrid.Visibility = Visibility.Visible;
                    tableAPRListClicked(this, null);
 
                    break;
                //Edit mode
                case 2:
                    // Edit mode shows the editor but leaves its fields untouched.
                    // saveEditButton_Click fills them from the selected preset right after this
                    // call.
                    saveEditButton.Visibility = Visibility.Visible;
                    deleteCancelButton.Visibility = Visibility.Visible;
                    addAPRButton.Visibility = Visibility.Hidden;
                    editionGrid.Visibility = Visibility.Visible;
                    listPanel.Visibility = Visibility.Hidden;
                    // The single-axis panel is collapsed here, while list mode makes it visible
                    // again through tableAPRListClicked.
                    addSingleAxisPanel.Visibility = Visibility.Collapsed;
                    importGrid.Visibility = Visibility.Hidden;
                    saveEditImage.Source = _saveImage;
                    deleteCancelImage.Source = _cancelImage;
                    break;
            }
           

        }

        /// <summary>
        /// Enable or disable register tools according to the mover status.
        /// </summary>
        private void checkUrologyStatus()
        {
            // While the mover is in its urology (vertebral rod) status, the add/register panel is disabled.
            if (myTable.currentMoverStatus == BELVEVEXProtocol.SetMoVerStatus.URO)
            {
                // Only IsEnabled changes here. The Visibility of noAxisError is managed elsewhere
                // by the recorder count.
                noAxisError.IsEnabled = false;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TableAPR | View | noAxisError.IsEnabled = false");
            }
            else
            {
                noAxisError.IsEnabled = true;
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TableAPR | View | noAxisError.IsEnabled = true");
            }
        }

        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            // A currentUserIdentification of 0 hides the import button, and any other value shows
            // it.
            if(myApp.currentUserIdentification == 0)
                importFromFile.Visibility = Visibility.Collapsed;
            else
                importFromFile.Visibility = Visibility.Visible;

            // Re-applies the mover-status rule on each load, in addition to the
            // MoverStatusReceived updates.
            checkUrologyStatus();
            // Position updates are wanted only while the page is shown. pageUnloaded undoes this
            // with subscribeTempEvents(false).
            subscribeTempEvents(true);
        }
        private void subscribeTempEvents(bool subscribe)
        {
            // Removing with a new delegate works because delegates over the same method and target
            // compare equal. Each load adds one handler and each unload removes one.
            if(subscribe)
                myTable.TableAxisMoved += new TableService.tableAxisMovedHandler(tableAxisReceived);
            else
                myTable.TableAxisMoved -= new TableService.tableAxisMovedHandler(tableAxisReceived);
            // forceSendingPositions receives the same flag, so forced position sending is switched
            // on at load and off at unload.
            myTable.forceSendingPositions(subscribe);
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            subscribeTempEvents(false);
        }

        /// <summary>
        /// Use to change a textbox content by clicking and displaying a keyboard / number selector window.
        /// </summary>
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a TextBox, or the cast throws.
            TextBox textBox = (TextBox)sender;
            // The window receives the textbox itself, and ShowDialog keeps this handler waiting
            // until the window closes.
            TextBoxFillWindow popup = new TextBoxFillWindow(textBox, false, false);
            popup.ShowDialog();
        }
        /// <summary>
        /// Define table APR link visibility
        /// </summary>
        public void setGeneratorAPRLinkVisible(bool visible)
        {
            // The link is hidden rather than collapsed, so its space in the layout is kept.
            if (visible)
                geneAPRDisplay.Visibility = Visibility.Visible;
            else
                geneAPRDisplay.Visibility = Visibility.Hidden;
        }

        private void iconChangeQuery(object sender, RoutedEventArgs e)
        {
            // Expects the routed args to be StringEventArgs whose myParam is an icon id as
            // numbered in the constructor.
            StringEventArgs ee = e as StringEventArgs;
            iconSelector.selectById(ee.myParam);
        }

        /// <summary>
        /// Change display tab for Generator & Table APR
        /// </summary>
        private void geneAPRDisplay_Click_1(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowAPRFrame();
        }


        /// <summary>
        /// Event on "Register current" button clicked.
        /// </summary>
        private void registerCurrent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts from an empty editor and a full items set, so previous recorders and
                // selections are discarded.
                axisGrid.Children.Clear();
                reinitComboItems();
                // Each call creates a recorder with its axis preselected and removes that axis
                // from items and from the recorders before it. Values are filled later by
                // tableAxisReceived while the page is loaded.
                addAxisRecorder(items, TableService.getAxis().collimatorCross);
                addAxisRecorder(items, TableService.getAxis().collimatorLong);
                addAxisRecorder(items, TableService.getAxis().column);
                addAxisRecorder(items, TableService.getAxis().lifter);
                addAxisRecorder(items, TableService.getAxis().longitudinalPanel);
                addAxisRecorder(items, TableService.getAxis().sfd);
                addAxisRecorder(items, TableService.getAxis().tilting);
                addAxisRecorder(items, TableService.getAxis().transversalPanel);
                addAxisRecorder(items, TableService.getAxis().tube);
                // Nine recorders are added here and SID is not among them. With nbMaxItems at ten,
                // the count stays below the cap and noAxisError remains visible.
                if (axisGrid.Children.Count >= nbMaxItems)
                    noAxisError.Visibility = Visibility.Hidden;
                else
                    noAxisError.Visibility = Visibility.Visible;
            }
            catch(Exception err)
            {
                myLogs.addLogEntry("Unable to register current Table configuration - " +PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
            }
        }

        /// <summary>
        /// Event on "Add an axis" button clicked.
        /// </summary>
        private void addAxis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A blank recorder is added only while fewer than nbMaxItems (ten) recorders
                // exist. At ten, further clicks add nothing.
                if (axisGrid.Children.Count < nbMaxItems)
                {
                    addAxisRecorder(items);
                }
                // Checked again after the add, so the tenth recorder hides the add panel.
                if (axisGrid.Children.Count >= nbMaxItems)
                {
                    noAxisError.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception err)
            {
                myLogs.addLogEntry("Unable to add an axis in Table APR page - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
            }
        }

        /// <summary>
        /// Event on "Add an axis" button clicked.
        /// </summary>
        /// <param name="its"></param>
        private void addAxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> its)
        {
            // Each recorder gets its own getClone copy of every entry, so removing an entry from
            // one recorder's combo leaves the shared set and the other recorders untouched.
            HashSet<PlatinumComboBoxItem<ushort>> itClone = new HashSet<PlatinumComboBoxItem<ushort>>();
            foreach (PlatinumComboBoxItem<ushort> it in its)
            {
                itClone.Add(it.getClone());
            }
            // No axis is preselected, so axisSelectionChanged is not called here. It runs when the
            // user picks an axis.
            AxisRecorder newAxis = new AxisRecorder(itClone);
            // The page subscribes to both recorder events, and deleteAxisRecorder unsubscribes
            // them before removing the recorder.
            newAxis.DeleteAxisRecorderQuery += new AxisRecorder.DeleteAxisRecorderQueryHandler(deleteAxisRecorder);
            newAxis.AxisSelectionChanged += new AxisRecorder.AxisSelectionChangedHandler(axisSelectionChanged);
            // Hooks the focus-based error reset on the recorder's own controls.
            setErrorResets(newAxis.mainPanel);
            axisGrid.Children.Add(newAxis);
            newAxis.HorizontalAlignment = HorizontalAlignment.Center;
        }

        /// <summary>
        /// Event on "Add an axis" button clicked.
        /// </summary>
        /// <param name="its"></param>
        private void addAxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> its, double value, ushort axis)
        {
            HashSet<PlatinumComboBoxItem<ushort>> itClone = new HashSet<PlatinumComboBoxItem<ushort>>();
            foreach (PlatinumComboBoxItem<ushort> it in its)
            {
                itClone.Add(it.getClone());
            }
            AxisRecorder newAxis = new AxisRecorder(itClone, Convert.ToDouble(value), axis, true);
            newAxis.DeleteAxisRecorderQuery += new AxisRecorder.DeleteAxisRecorderQueryHandler(deleteAxisRecorder);
            newAxis.AxisSelectionChanged += new AxisRecorder.AxisSelectionChangedHandler(axisSelectionChanged);
            setErrorResets(newAxis.mainPanel);
            axisGrid.Children.Add(newAxis);
            newAxis.HorizontalAlignment = HorizontalAlignment.Center;
            // Calling the selection handler directly takes the preselected axis out of items and
            // every other recorder's list, so the next recorder built from items cannot offer it.
            axisSelectionChanged(newAxis, new EventArgs());
        }
        /// <summary>
        /// Event on "Add an axis" button clicked.
        /// </summary>
        /// <param name="its"></param>
        private void addAxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> its, ushort axis)
        {
            HashSet<PlatinumComboBoxItem<ushort>> itClone = new HashSet<PlatinumComboBoxItem<ushort>>();
            foreach (PlatinumComboBoxItem<ushort> it in its)
            {
                itClone.Add(it.getClone());
            }
            // Only the axis is given, so the recorder shows no value until a position message for
            // that axis arrives.
            AxisRecorder newAxis = new AxisRecorder(itClone, axis);
            newAxis.DeleteAxisRecorderQuery += new AxisRecorder.DeleteAxisRecorderQueryHandler(deleteAxisRecorder);
            newAxis.AxisSelectionChanged += new AxisRecorder.AxisSelectionChangedHandler(axisSelectionChanged);
            setErrorResets(newAxis.mainPanel);
            axisGrid.Children.Add(newAxis);
            newAxis.HorizontalAlignment = HorizontalAlignment.Center;
            // Without this call, the preselected axis would still be offered in items and in the
            // other recorders, because exclusion happens only in axisSelectionChanged.
            axisSelectionChanged(newAxis, new EventArgs());
        }

        /// <summary>
        /// Event on "Delete axis" button clicked.
        /// </summary>
        private void deleteAxisRecorder(object sender, EventArgs e)
        {
            try
            {
                // The sender is the recorder that raised DeleteAxisRecorderQuery.
                AxisRecorder axisToDelete = (AxisRecorder)sender;
                // Unhooking with new delegate instances works because delegate equality compares
                // method and target.
                axisToDelete.DeleteAxisRecorderQuery -= new AxisRecorder.DeleteAxisRecorderQueryHandler(deleteAxisRecorder);
                axisToDelete.AxisSelectionChanged -= new AxisRecorder.AxisSelectionChangedHandler(axisSelectionChanged);
                //Get back unselected axis from this element.
                PlatinumComboBoxItem<ushort> cbi = (PlatinumComboBoxItem<ushort>)axisToDelete.axisSelection.SelectedItem;
                // A recorder with no axis chosen frees nothing, so only the removal below happens.
                if (cbi != null)
                {
                    // The freed axis goes back into items as a fresh clone, so recorders added
                    // later can offer it again.
                    lock (itemsLock)
                        items.Add(cbi.getClone());
                    // This loop runs before the removal below, so the recorder being deleted also
                    // receives a clone, which is discarded along with that recorder.
                    foreach (AxisRecorder axis in axisGrid.Children)
                    {
                        axis.axisSelection.Items.Add(cbi.getClone());
                    }
                }
                axisGrid.Children.Remove(axisToDelete);
                // Dropping below ten recorders makes the add panel visible again.
                if (axisGrid.Children.Count < nbMaxItems)
                {
                    noAxisError.Visibility = Visibility.Visible;
                }
            }
            catch(Exception err)
            {
                myLogs.addLogEntry("Unable to remove an axis in Table APR page - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
            }
        }

        /// <summary>
        /// Event on "axis selection changed" button clicked.
        /// </summary>
        private void axisSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // The sender is the recorder whose selection changed, or the new recorder when
                // called from addAxisRecorder.
                AxisRecorder axis = (AxisRecorder)sender;
                PlatinumComboBoxItem<ushort> cbi = (PlatinumComboBoxItem<ushort>)axis.axisSelection.SelectedItem;
                if (cbi != null)
                {
                    // otherCbi is reused: first for the match in items, then reset for each other
                    // recorder.
                    PlatinumComboBoxItem<ushort> otherCbi = null;
                    //Remove selected axis from allowed selections
                    lock (itemsLock)
                    {
                        //Find corresponding
                        foreach (PlatinumComboBoxItem<ushort> forCbi in items)
                        {
                            // AttachedObject is a ushort, so == compares axis codes by value. If
                            // several entries match, the last one wins.
                            if (forCbi.AttachedObject == cbi.AttachedObject)
                                otherCbi = forCbi;
                        }
                        // Removing the axis from items means recorders created later will not
                        // offer it.
                        if (otherCbi != null)
                            items.Remove(otherCbi);
                    }
                    //Remove selected axis from other AxisRecorders
                    //Find corresponding
                    foreach (AxisRecorder forAxis in axisGrid.Children)
                    {
                        // The recorder that made the selection keeps the entry in its own list, so
                        // its current selection stays valid.
                        if (!forAxis.Equals(axis))
                        {
                            otherCbi = null;
                            lock (itemsLock)
                            {
                                foreach (PlatinumComboBoxItem<ushort> forCbi in forAxis.axisSelection.Items)
                                {
                                    if (forCbi.AttachedObject == cbi.AttachedObject)
                                        otherCbi = forCbi;
                                }
                            }
                            // The removal happens after the foreach ends, because changing Items
                            // while enumerating it would throw.
                            if (otherCbi != null)
                                forAxis.axisSelection.Items.Remove(otherCbi);
                        }
                    }
                }
            }
            catch(Exception err)
            {
                myLogs.addLogEntry("Unable to change axis selection in Table APR page - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
            }
        }

        /// <summary>
        /// Function called when table values were updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tableAxisReceived(object sender, HashSetArgs<AxisPositions> e) { 
            // Position messages are applied at Render priority on the page dispatcher, because the
            // recorders are WPF controls.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(
                    delegate
                    {
                        try
                        {
                            // For every recorder with an axis, each position in the message whose
                            // IHMhCode equals that axis code overwrites its value. Recorders
                            // without a selection are skipped.
                            foreach (AxisRecorder axis in axisGrid.Children)
                            {
                                PlatinumComboBoxItem<ushort> cbi = (PlatinumComboBoxItem<ushort>)axis.axisSelection.SelectedItem;
                                if (cbi != null)
                                {
                                    ushort axisId = cbi.AttachedObject;
                                    //Update values if present in message
                                    foreach(AxisPositions pos in e.myParam)
                                    {
                                        // The raw position is divided by the unit's
                                        // myMultiplyFactor. For example, an axisPosition of 1250
                                        // with a factor of 10 shows 125.
                                        if (pos.IHMhCode == axisId)
                                            axis.setValue(pos.axisPosition / pos.unit.myMultiplyFactor);
                                    }
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            myLogs.addLogEntry("Unable to update table positions - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
                        }
                    }));
        }

        /// <summary>
        /// Function called when Table is available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tableAvailable(object sender, EventArgs e)
        {
            // Queued at Render priority, so tableReady is written on the page's dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(
               delegate
               {
                   tableReady = true;
               }));
        }

        /// <summary>
        /// Function called when the mover status is received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void moverStatusChanged(object sender, EventArgs e)
        {
            // A mover status change only re-runs checkUrologyStatus, which toggles
            // noAxisError.IsEnabled.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(
                delegate
                {
                    checkUrologyStatus();
                }));
        }
        /// <summary>
        /// Function called when the table axis alignment state is received.
        /// </summary>
        private void axisAligned(object sender, BoolEventArgs e)
        {
            // The delegate captures e.myParam and applies it when the dispatcher runs it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(
                delegate
                {
                    areAxisAligned = e.myParam;
                    // Losing alignment forces direct mode on. Regaining it leaves the button as
                    // the user set it.
                    if (!areAxisAligned)
                    directModeButton.IsChecked = true;
                }));
        }

        /// <summary>
        /// Function called when Table is not available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tableNotAvailable(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Refresh(
               delegate
               {
                   tableReady = false;
               }));
        }

        /// <summary>
        /// Event raised when add button is clicked.
        /// </summary>
        private void addAPRButton_Click(object sender, RoutedEventArgs e)
        {
            // Enters add mode, where the editor is cleared.
            setMode(1);
        }

        /// <summary>
        /// Update collimator filters of settings according to database
        /// </summary>
        private void synchrone_Settings_BDDConnection()
        {
            // Selectable filters come from the app settings, while the displayed set comes from
            // the database. The "-1" id is added to both, so the empty choice is always offered.
            HashSet<String> selectableIDs = PlatinumTools.getCollimatorFiltersSelectables(myApp.settings);
            selectableIDs.Add(noCollimatorFilterID);

            StringColouredResources iconsForDisplay = PlatinumIDs.CollimatorFilters.getFilterResources(myConn.getCollimatorFilters());
            //Adding empty filter
            StringColouredResource iconForEmpty = new StringColouredResource(noCollimatorFilterID, "noModeImage", new SolidColorBrush(Colors.White));
            // The empty filter is shown with the noModeImage resource on a white brush.
            iconsForDisplay.Add(iconForEmpty);

            // connectToDB receives the display resources and the ids the user may pick.
            collimatorFilterSelector.connectToDB(iconsForDisplay, selectableIDs);
            // Each refresh resets the selector to no filter, which also replaces any filter chosen
            // in an open edit.
            collimatorFilterSelector.selectById(noCollimatorFilterID);

        }

        private void widgetsDependance_Settings_BDDConnection(object sender, EventArgs e)
        {
            // Runs the filter refresh through PlatinumTools.UIThreadExecution at Normal priority
            // when the app settings change.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(delegate
            {
                synchrone_Settings_BDDConnection();
            }));
        }

        /// <summary>
        /// Event raised when save the new settings for table APR.
        /// </summary>
        private void saveEditButton_Click(object sender, RoutedEventArgs e)
        {
            // The same button saves in modes 1 and 2 and opens the selected preset for editing in
            // modes 3 and 4.
            if (myMode == 1 || myMode == 2)
            {
                try
                {
                    // checkWellFilled both validates and highlights problems. Nothing is saved
                    // while it returns false.
                    if (checkWellFilled())
                    {
                        // Only the id carries over from the current preset. A fresh
                        // TableConfiguration means axes without a recorder are left unset instead
                        // of keeping their old values.
                        string id = myTableAPR.id;
                        myTableAPR = new TableConfiguration();
                        myTableAPR.id = id;
                        // Convert.ToBoolean on a null IsChecked yields false.
                        myTableAPR.directMode = Convert.ToBoolean(directModeButton.IsChecked);
                        myTableAPR.englishName = APRName.Text;
                        myTableAPR.isPositionVisible = Convert.ToBoolean(visibleButton.IsChecked);
                        myTableAPR.resourceIcon = iconSelector.Selection.myResourceId;
                        // With the "-1" choice selected, colfilter keeps the fresh object's value.
                        // Any other id is parsed as an int.
                        if (!collimatorFilterSelector.Selection.myId.Equals(noCollimatorFilterID))
                            myTableAPR.colfilter = Convert.ToInt32(collimatorFilterSelector.Selection.myId);
                        // Each recorder with a chosen axis writes its displayed value into the
                        // matching field. Recorders with no axis are skipped.
                        foreach (AxisRecorder axis in axisGrid.Children)
                        {
                            PlatinumComboBoxItem<ushort> cbi = (PlatinumComboBoxItem<ushort>)axis.axisSelection.SelectedItem;
                            if (cbi != null)
                            {
                                ushort axisId = cbi.AttachedObject;
                                if (axisId == TableService.getAxis().collimatorCross)
                                    myTableAPR.transversalCollimator = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().collimatorLong)
                                    myTableAPR.longitudinalCollimator = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().column)
                                    myTableAPR.column = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().lifter)
                                    myTableAPR.lifterValue = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().sfd)
                                    myTableAPR.focal = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().tilting)
                                    myTableAPR.tiltingValue = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().transversalPanel)
                                    myTableAPR.panelIO = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().longitudinalPanel)
                                    myTableAPR.panelHF = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().tube)
                                    myTableAPR.tube = Convert.ToDouble(axis.currentValue.Content);
                                else if (axisId == TableService.getAxis().SID)
                                    myTableAPR.sid = Convert.ToDouble(axis.currentValue.Content);

                            }
                        }

                        // Mode 2 updates the existing row by id, and mode 1 inserts a new one.
                        if (myMode == 2)
                            myConn.updateTableAPR(myTableAPR);
                        else if (myMode == 1)
                            myConn.saveTableAPR(myTableAPR);
                        // Nothing here refreshes the list directly after saving. The list is
                        // rebuilt only when the app raises DatabaseContentChanged.
                        myApp.reloadDatabase(false, false);
                    }
                }
                catch (DBException err)
                {
                    // Database errors show their own message. Other failures show a fixed text and
                    // are logged.
                    setTextBlockContent(resultLabel, err.Message);
                }
                catch (Exception err)
                {
                    setTextBlockContent(resultLabel, "Failed to save table APR");
                    myLogs.addLogEntry("Failed to save table APR - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
                }
            }
            else if (myMode == 3||myMode == 4)//Button to go in edit mode
            {
                // Entering edit mode clears the status text first.
                setTextBlockContent(resultLabel, "");
                // Editing needs exactly one selected row. With none or several, the click does
                // nothing.
                if (tableAPRList.SelectedItems != null && tableAPRList.SelectedItems.Count == 1)
                {
                    PlatinumListBoxItem item = (PlatinumListBoxItem)tableAPRList.SelectedItem;
                    // myTableAPR now refers to the list row's own object, whose id is kept when
                    // saving.
                    myTableAPR = (TableConfiguration)item.AttachedObject;
                    // setMode(2) only changes visibility and images, so the values filled in next
                    // are kept.
                    setMode(2);
                    directModeButton.IsChecked = myTableAPR.directMode;
                    visibleButton.IsChecked = myTableAPR.isPositionVisible;
                    APRName.Text = myTableAPR.englishName;
                    tableIDLabel.Text = myTableAPR.id;
                    // The icon is matched by resource id and selected by the selector's own id. A
                    // preset whose icon is not in the collection selects nothing.
                    foreach (StringResource res in iconSelector.Collection)
                    {
                        if (res.myResourceId.Equals(myTableAPR.resourceIcon))
                            iconSelector.selectById(res.myId);
                    }
                    // items is not rebuilt here. Whatever it holds is what each new recorder is
                    // offered, and each call below removes its own axis from it.
                    axisGrid.Children.Clear();
                    // Only fields that have a value get a recorder, in this fixed order, each
                    // preselected with its axis and stored value.
                    if (myTableAPR.column.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.column), TableService.getAxis().column);
                    if (myTableAPR.focal.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.focal), TableService.getAxis().sfd);
                    if (myTableAPR.lifterValue.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.lifterValue), TableService.getAxis().lifter);
                    if (myTableAPR.longitudinalCollimator.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.longitudinalCollimator), TableService.getAxis().collimatorLong);
                    if (myTableAPR.panelHF.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.panelHF), TableService.getAxis().longitudinalPanel);
                    if (myTableAPR.panelIO.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.panelIO), TableService.getAxis().transversalPanel);
                    if (myTableAPR.tiltingValue.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.tiltingValue), TableService.getAxis().tilting);
                    if (myTableAPR.transversalCollimator.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.transversalCollimator), TableService.getAxis().collimatorCross);
                    if (myTableAPR.tube.HasValue)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.tube), TableService.getAxis().tube);

                    // A null colfilter selects the empty filter. Otherwise the stored int is
                    // turned into the selector's id string.
                    if (myTableAPR.colfilter == null)
                        collimatorFilterSelector.selectById(noCollimatorFilterID);
                    else
                        collimatorFilterSelector.selectById("" + Convert.ToInt32(myTableAPR.colfilter));

                    // A stored sid is shown on its SID recorder, so saving keeps it as sid.
                    if (myTableAPR.sid!=null)
                        addAxisRecorder(items, Convert.ToDouble(myTableAPR.sid), TableService.getAxis().SID);

                    // The add panel is shown whatever the number of restored recorders.
                    noAxisError.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Fill all backgrounds in white to remove errors
        /// </summary>
        private void fillAllBackgroundsWithWhite()
        {
            // One new white brush is shared by every reset control.
            SolidColorBrush white = new SolidColorBrush(Colors.White);
            APRName.Background = white;
            noAxisError.Background = white;
            // Every recorder's combo, value and own background are reset, not only the highlighted
            // ones.
            foreach (AxisRecorder axis in axisGrid.Children)
            {
                axis.axisSelection.Background = white;
                axis.currentValue.Background = white;
                axis.Background = white;
            }
            // Also clears the status line, so any error message goes away with the highlights.
            setTextBlockContent(resultLabel, "");
        }

        /// <summary>
        /// Restart error brush to check if well filled.
        /// </summary>
        private void restartErrorBrush()
        {
            // With animations on, errors start on a fresh white brush that ErrorAnimation
            // animates. Without them, the static redErrors brush is used.
            if (Convert.ToBoolean(myApp.settings.ShowAnimations))
            {
                errorBrush = ErrorAnimation.getWhiteBrush();
            }
            else
                errorBrush = (SolidColorBrush)Application.Current.FindResource("redErrors");
        }
        /// <summary>
        /// Check well filled for combobox table presets fields.
        /// </summary>
        private bool checkWellFilled()
        {
            bool wellFilled = true;
            // Previous highlights are cleared before checking, so only current problems are
            // marked.
            fillAllBackgroundsWithWhite();
            // A fresh brush is taken on each check, so the animation starts over for new errors.
            restartErrorBrush();
            //Check there is at least one axis
            if (axisGrid.Children.Count == 0)
            {
                // An empty editor fails outright with this message, and the loop below then has
                // nothing to check.
                setTextBlockContent(resultLabel, "Please specify some table axis in the table preset.");
                wellFilled = false;
            }
            //Check if axis are well filled.
            foreach (AxisRecorder axis in axisGrid.Children)
            {
                PlatinumComboBoxItem<ushort> cbi = (PlatinumComboBoxItem<ushort>)axis.axisSelection.SelectedItem;
                if (cbi != null)
                {
                    // A recorder with an axis but no value fails the check. Its value box is
                    // highlighted, and the message points out that values come from the connected
                    // table.
                    if (axis.currentValue.Content == null || axis.currentValue.Content.Equals(""))
                    {
                        wellFilled = false;
                        axis.currentValue.Background = errorBrush;
                        setTextBlockContent(resultLabel, "Some axis values are missing - You need to be connected to the table to retrieve them.");
                    }
                }
                else
                    axis.axisSelection.Background = errorBrush;
            }
            //Check if name is well filled
            if (String.IsNullOrEmpty(APRName.Text))
            {

                // A missing name highlights the name box and fails the check without changing the
                // status text.
                APRName.Background = errorBrush;
                wellFilled = false;
            }
            if (!wellFilled)
            {
                // The animation runs only when animations are enabled. Otherwise the static red
                // brush already shows the error.
                if (Convert.ToBoolean(myApp.settings.ShowAnimations))
                {
                    myErrorAnimations.beginAnimation(errorBrush);
                }
            }
            else
            {
                // On success, the editor's controls get their focus reset hooked again.
                setErrorResets(editionGrid);
            }

            return wellFilled;
        }

        /// <summary>
        /// Raises when an item in generator APR list is clicked.
        /// </summary>
        private void tableAPRListClicked(object sender, MouseButtonEventArgs e)
        {
            // Also called with null args from code, after the list or the mode changes.
            if (tableAPRList.SelectedItems != null)
            {
                // One selected row allows edit and delete, several allow delete only, and none
                // hides both.
                if (tableAPRList.SelectedItems.Count == 1)
                {
                    deleteCancelButton.Visibility = Visibility.Visible;
                    saveEditButton.Visibility = Visibility.Visible; //Edit button is visible when an item is selected.
                }
                else if (tableAPRList.SelectedItems.Count > 1)
                {
                    deleteCancelButton.Visibility = Visibility.Visible;
                    saveEditButton.Visibility = Visibility.Collapsed; //Edit button is visible when an item is selected.
                }
                else if (tableAPRList.SelectedItems.Count == 0)
                {
                    deleteCancelButton.Visibility = Visibility.Collapsed;
                    saveEditButton.Visibility = Visibility.Collapsed; //Edit button is visible when an item is selected.
                }
                // In list mode the action buttons show the edit and error images, replacing the
                // save and cancel images of modes 1 and 2.
                addSingleAxisPanel.Visibility = Visibility.Visible;
                BitmapImage _errorImage = (BitmapImage)Application.Current.FindResource("errorImage");
                BitmapImage _editImage = (BitmapImage)Application.Current.FindResource("editImage");
                saveEditImage.Source = _editImage;
                deleteCancelImage.Source = _errorImage;
                setTextBlockContent(resultLabel, "");
            }
            else
            {
                deleteCancelButton.Visibility = Visibility.Collapsed;
                saveEditButton.Visibility = Visibility.Collapsed; //Edit button is visible when an item is selected.
            }
        }

        /// <summary>
        /// Event raised when deleting or exiting the edit page.
        /// </summary>
        private void deleteCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // In add or edit mode the button cancels: setMode(3) returns to the list and clears
            // the editor without saving.
            if (myMode == 1 || myMode == 2)
            {
             //Back to main page
                setMode(3);
                //clear all fields
            }
            else if (myMode == 3 || myMode == 4)
            {
                //Delete these selected items
                if (tableAPRList.SelectedItems.Count >= 1)
                {
                    // Deletion asks for confirmation first. The delegate below runs only when the
                    // user answers.
                    ErrorWindow popup = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, "Are you sure that you want to delete these table APR?", "Table APR modification", ErrorWindow.PopupKinds.Modal);

                    popup.ResultAvailable += delegate(Object win, IntEventArgs result)
                    {
                        // Only an explicit Yes deletes. Any other result leaves the presets in
                        // place.
                        if (result.myParam == ErrorWindow.Results.Yes)
                        {
                            try
                            {
                                // Rows are read from the selection as it is when the answer
                                // arrives, and each row's attached preset is deleted in turn. A
                                // failure stops the loop, and earlier deletions stay done.
                                foreach (PlatinumListBoxItem item in tableAPRList.SelectedItems)
                                {
                                    TableConfiguration genAPR = (TableConfiguration)item.AttachedObject;
                                    myConn.deleteTableAPR(genAPR);
                                }
                                // The reload is requested only after every deletion has succeeded.
                                myApp.reloadDatabase(false, false);
                            }
                            catch (DBException err)
                            {
                                setTextBlockContent(resultLabel, err.Message);
                            }
                            catch (Exception err)
                            {
                                setTextBlockContent(resultLabel, "Failed to delete table APR");
                                myLogs.addLogEntry("Failed to delete table APR - " + PlatinumTools.getEntireExceptionMessage(err), EventTypes.error);
                            }
                        }
                    };

                    PopupWindowsManager.Instance.displayWindow(popup);
                }
            }
        }

        /// <summary>
        /// Adding on GotFocus reset for every panel elements.
        /// </summary>
        /// <param name="basePanel"></param>
        private void setErrorResets(Panel basePanel)
        {
            // Walks the panel tree recursively. ComboBox, Button, ToggleButton and TextBox
            // children get resetErrors on GotFocus, and nested panels are searched too.
            foreach (UIElement element in basePanel.Children)
            {
                if (element is ComboBox || element is Button || element is ToggleButton || element is TextBox)
                {
                    element.GotFocus += new System.Windows.RoutedEventHandler(resetErrors);
                }
                Panel panel = element as Panel;
                // Only Panel descendants are searched, so children of other container types are
                // not reached.
                if (panel != null)
                {
                    setErrorResets(panel);
                }
            }
        }

        /// <summary>
        /// Reset errors when an element is put on focus (on fields)
        /// </summary>
        private void resetErrors(object sender, RoutedEventArgs e)
        {
            // Focusing any hooked control clears all highlights and the status line.
            fillAllBackgroundsWithWhite();
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the admin frame without saving the editor's contents.
            myMainWindow.ShowAdminFrame();
        }

        private void importFromFile_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                string dir = PlatinumTools.getCurrentDirectory();
                // The file name is fixed: tableAPRimports.xml in the directory returned by
                // PlatinumTools.getCurrentDirectory.
                string filename = dir + "\\tableAPRimports.xml";
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the loader does not fetch external entities or DTDs
                    // referenced by the file.
                    doc.XmlResolver = null;
                    doc.Load(filename);
                    // All presets are parsed into this list first. Nothing is saved until every
                    // TableAPR element has been read.
                    LinkedList<TableConfiguration> table = new LinkedList<TableConfiguration>();

                    //Get all published table presets
                    XmlNodeList tableAPRsxml = doc.GetElementsByTagName("TableAPR");
                    // Each TableAPR element anywhere in the document becomes one preset.
                    foreach (XmlNode tableapr in tableAPRsxml)
                    {
                        TableConfiguration tamp = new TableConfiguration();
                        // normalPosition is the default icon, replaced only by a non-empty
                        // resourceIcon child.
                        tamp.resourceIcon = "normalPosition";
                        XmlNodeList childNodes = tableapr.ChildNodes;
                        foreach (XmlNode child in childNodes)
                        {
                            // Tag to field mapping: transversal goes to panelIO, longitudinal to
                            // panelHF, and longCol and crossCol to the two collimator fields.
                            if (child.Name.Equals("column"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.column = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("tube"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.tube = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("transversal"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.panelIO = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("longitudinal"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.panelHF = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("focal"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.focal = Convert.ToDouble(child.InnerText);
                            }
                           else if (child.Name.Equals("sid"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.sid = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("lifter"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.lifterValue = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("tilting"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.tiltingValue = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("longCol"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.longitudinalCollimator = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("crossCol"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.transversalCollimator = Convert.ToDouble(child.InnerText);
                            }
                            else if (child.Name.Equals("tracking"))
                            {
                                // tracking is stored inverted: "true" gives directMode false,
                                // "false" gives true, and an empty tag gives false.
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.directMode = !Convert.ToBoolean(child.InnerText);
                                else
                                    tamp.directMode = false;
                            }
                            else if (child.Name.Equals("name"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.englishName = child.InnerText;
                            }
                            else if (child.Name.Equals("isVisible"))
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.isPositionVisible = Convert.ToBoolean(child.InnerText);
                            }
                            else if (child.Name.Equals("resourceIcon"))//optional
                            {
                                if (!String.IsNullOrEmpty(child.InnerText))
                                    tamp.resourceIcon = child.InnerText;
                            }
                            else
                                throw new Exception("Unknown tag name detected");
                        }

                        // Every preset needs a non-empty name. A missing name aborts the import
                        // before any save.
                        if (String.IsNullOrEmpty(tamp.englishName))
                            throw new Exception("APR name is not correctly defined.");

                        table.AddLast(tamp);
                    }

                    // Presets are saved one by one. If a save throws, those already saved stay in
                    // the database and the reload below is skipped.
                    foreach (TableConfiguration newAPR in table)
                    {
                        myConn.saveTableAPR(newAPR);
                    }
                    // Clearing the status text marks success once the reload has been requested.
                    myApp.reloadDatabase(false, false);
                    setTextBlockContent(resultLabel, "");
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Each inner failure is rethrown with a file-specific message, so the outer
                    // catch can show it in resultLabel.
                    throw new Exception("Table APR imports file not found in " + filename);
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                    throw new Exception("Table APR imports file not found in directory " + filename);
                }
                catch (Exception er)
                {
                    // Any other error, including save errors, is wrapped with the file name and
                    // the original message.
                    throw new Exception("Unable to read Table APR imports file " + filename + " - " + er.Message);
                }
            }
            catch (Exception err)
            {
                // Import errors are only shown on the page, not logged.
                setTextBlockContent(resultLabel, err.Message);
            }
        }

        private void popupOpened(object sender, RoutedEventArgs e)
        {
            // Expects StringEventArgs, whose myParam names the popup that opened.
            StringEventArgs ee = e as StringEventArgs;
            openedPopup = ee.myParam;
        }

        private void popupClosed(object sender, RoutedEventArgs e)
        {
            // Closing any popup clears the id.
            openedPopup = null;
        }

        private void collimatorFilterChangeQuery(object sender, RoutedEventArgs e)
        {
            StringEventArgs ee = e as StringEventArgs;
            // Round-tripping through int normalizes the id, so "07" selects "7". A non-numeric id
            // throws FormatException.
            int id = Convert.ToInt32(ee.myParam);
            collimatorFilterSelector.selectById("" + id);
        }

        private void changingTrackingStatus(object sender, MouseButtonEventArgs e)
        {
            //When the setting is done when editing the table preset
            if (myMode == 2)
            {
                // Acts only while directModeButton reads checked. Unchecked direct mode
                // corresponds to tracking, as the inverted tracking tag in the import shows.
                if (Convert.ToBoolean(directModeButton.IsChecked))
                {
                    bool noAlignment = true;
                    //Check one of the elements to pass to no alignment
                    if (myTableAPR.directMode)
                    {
                        // Confirmation is needed only when the stored preset is in direct mode and
                        // at least one recorder is in ALIGNMENT_MODE. Otherwise the click passes
                        // through.
                        foreach (AxisRecorder axisrec in axisGrid.Children)
                        {
                            if (axisrec.getMode() == AxisRecorder.ALIGNMENT_MODE)
                            {
                                noAlignment = false;
                                break;
                            }
                        }
                    }
                    if (!noAlignment)
                    {
                        // Setting Handled stops further routing of this mouse event. On Yes, the
                        // delegate unchecks the button itself.
                        e.Handled = true; //stop this event
                        ErrorWindow popup = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, "Setting this APR to tracking mode will erase all recorded axis. Do you want to continue?", "Protocol update", ErrorWindow.PopupKinds.Modal);

                        popup.ResultAvailable += delegate(Object win, IntEventArgs result)
                        {
                            if (result.myParam == ErrorWindow.Results.Yes)
                            {
                                //reinit graphically
                                noAxisError.Visibility = Visibility.Visible;
                                // Yes removes all recorders and restores the full items set before
                                // leaving direct mode.
                                axisGrid.Children.Clear();
                                reinitComboItems();
                                directModeButton.IsChecked = false;
                            }
                        };
                        PopupWindowsManager.Instance.displayWindow(popup);
                    }
                }
            }
        }

        /// <summary>
        /// Parameterless delegate that wraps the lambdas passed to the dispatcher and to
        /// UIThreadExecution.
        /// </summary>
        private delegate void Refresh();
    }
}
