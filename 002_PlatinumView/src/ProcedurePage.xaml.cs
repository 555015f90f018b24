/*
 * Shows the procedures stored in the database and lets the user create, edit or delete them. Each
 * procedure has a name, a body part, an ordered list of associated protocols and, when it is a
 * stitching procedure, a detector, a workstation and a feet-to-head direction. Application and
 * correspondance-table events are queued onto the UI thread, where they rebuild the lists and
 * selectors from the page's current connection (myConn). The integer myMode decides which grid is
 * visible and what the edit/save and delete/cancel buttons do. A successful save or delete asks
 * the app to reload the database and, for saves, returns the page to list mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static PlatinumView.PlatinumIDs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media.Animation;

namespace PlatinumView
{
	/// <summary>
	/// Logique d'interaction pour ProcedurePage.xaml
	/// </summary>
	public partial class ProcedurePage : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged
	{
        /// <summary>
        /// Raised by the setters of the dependency-property wrappers below, in addition to the
        /// dependency property's own change notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate into a local before the null check, so the handler list that was
        /// checked is the one invoked.
        /// </summary>
        private void onPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Exposed for binding; the setter stores the value and then raises PropertyChanged under
        /// the same name. The procedure list control itself is filled directly in
        /// synchrone_BDDContent.
        /// </summary>
        public static readonly DependencyProperty ProceduresProperty = DependencyProperty.Register("Procedures", typeof(ItemCollection), typeof(ProcedurePage));
        public ItemCollection Procedures
        {
            get { return (ItemCollection)GetValue(ProceduresProperty); }
            set { SetValue(ProceduresProperty, value); onPropertyChanged("Procedures"); }
        }

        /// <summary>
        /// Holds the string id of the popup that is currently open. popupOpened sets it from the
        /// event parameter and popupClosed sets it back to null.
        /// </summary>
        public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(string), typeof(ProcedurePage));
        public string openedPopup
        {
            get { return (string)GetValue(openedPopupProperty); }
            set { SetValue(openedPopupProperty, value); onPropertyChanged("openedPopup"); }
        }

        /// <summary>
        /// Same pattern as Procedures: the setter stores the value in the dependency property, then
        /// raises PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty BodiesProperty = DependencyProperty.Register("Bodies", typeof(ItemCollection), typeof(ProcedurePage));
        public ItemCollection Bodies
        {
            get { return (ItemCollection)GetValue(BodiesProperty); }
            set { SetValue(BodiesProperty, value); onPropertyChanged("Bodies"); }
        }

		/// <summary>
		/// Set once by the constructor and used to switch to the admin or APR frame.
		/// </summary>
		private Window1 myMainWindow;
		/// <summary>
		/// Started by checkWellFilled on errorBrush when animations are enabled, and repeats
		/// forever.
		/// </summary>
		private ErrorAnimation myErrorAnimations = new ErrorAnimation(RepeatBehavior.Forever, true, 2000, "#00FF0000");
		/// <summary>
		/// Current page mode (see setMode). It starts at 4, the list view, before the constructor
		/// calls setMode(4).
		/// </summary>
		private int myMode = 4;
		/// <summary>
		/// Reassigned by restartErrorBrush before each validation, so every check paints with a
		/// fresh brush.
		/// </summary>
		private SolidColorBrush errorBrush = ErrorAnimation.getWhiteBrush();
		/// <summary>
		/// Replaced by synchrone_BDDConnection, which first closes the connection held here.
		/// </summary>
		private PlatinumDataConnection myConn = new PlatinumDataConnection();
		private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
		private Logs myLogs = Logs.Instance;
		private App myApp = (App)Application.Current;
        
        // Remove errors on focusing a widget
		void resetErrors(Object sender, RoutedEventArgs e)
		{
			// Ignores the event arguments, so one handler serves the GotFocus event of every
			// editable child.
			resetErrors();
		}
		void resetErrors()
		{
			// Assigning a new white brush replaces any animated or red error brush that
			// checkWellFilled put on the two validated widgets.
			this.procNameField.Background = ErrorAnimation.getWhiteBrush();
			this.bodyPartComboProcedures.Background = ErrorAnimation.getWhiteBrush();
		}

		public ProcedurePage(Window1 mainWindow)
		{
			if (mainWindow == null)
			{
				throw new Exception("The Procedure page can't find the main window");
			}
			myMainWindow = mainWindow;
			
			// The named controls exist only after InitializeComponent, so event subscriptions and
			// DataContext setup come after it.
			InitializeComponent();

            // Two handlers share DatabaseContentChanged. The first rebuilds the procedure and
            // protocol lists, the second rebuilds the detector and workstation selectors.
            // SelectablesUpdated triggers only the second.
            myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
			myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent_CorrespondanceTables);
			myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
			myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
			myCorrespondanceTables.SelectablesUpdated += new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_BDDContent_CorrespondanceTables);

			// Data displaying in the interface
			procedureList.DataContext = this;
			bodyPartComboProcedures.DataContext = this;
			associatedProtocolsList.DataContext = this;
			// Walks the edit grid so that focusing any editable child clears the error
			// backgrounds.
			setErrorResets(newProceduresGrid);
			
			// White error widgets
			procNameField.Background = new SolidColorBrush(Colors.White);
			bodyPartComboProcedures.Background = new SolidColorBrush(Colors.White);

            // setMode(4) hides the edit grid and calls procedureListClicked, so the buttons match
            // the empty selection.
            setMode(4);

			setTextBlockContent(resultLabel, "");
			// Called directly rather than through the dispatcher because the constructor already
			// runs on the UI thread. This covers a database found before the subscription above.
			synchrone_BDDConnection();
		}
		public void detectorChangeQuery(object sender, RoutedEventArgs e)
		{
			// The selected detector id arrives as a string in myParam. The workstation selector is
			// then reloaded with that imager's workstations queried with mode 2, filtered to those
			// the correspondance tables mark as selectable.
			StringEventArgs args = e as StringEventArgs;
			detectorSelector.selectById(args.myParam);


			// -->| Update selectable workstations
			Workstations currentCRs = myConn.getWorkstationsBy(Convert.ToInt32(args.myParam), 2);
			workstationSelector.connectToDB(currentCRs, myCorrespondanceTables.getSelectableWS(currentCRs));
			// <--|
		}

		private static void setTextBlockContent(TextBlock display, string message)
		{
			display.Text = message;
			// Each text change is traced with a millisecond timestamp, the control name and the
			// new text, e.g. "14:03:07.215 | ProcedurePage | View | resultLabel.Text = Saved
			// successfully".
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | ProcedurePage | View | " + display.Name + ".Text = " + display.Text);
		}

		#region observers
		
		/*	Called every time the database is connected.
		 *	Updates the widget dependance accordly.
		 */
		private void widgetsDependance_BDDConnection(object sender, EventArgs e)
		{
			// Queues the work on this page's Dispatcher, so controls are touched only from the UI
			// thread, whatever thread raises the event.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(() =>
				{synchrone_BDDConnection();}));
		}

		private void synchrone_BDDConnection()
		{
			// Refresh the database connection
			if (myConn != null)
			{
				// The previous connection is closed before a new one is requested from the
				// manager.
				DatabaseManager.Instance.closeDatabaseConnection(myConn);
			}

			// When no database is found, the widgets keep their current contents.
			if (myApp.isDatabaseFound())
			{
				myConn = DatabaseManager.Instance.getDatabaseConnection(false);
                // Order: procedure and protocol lists first, then the detector and workstation
                // selectors, then the body parts.
                synchrone_BDDContent();
                synchrone_BDDContent_CorrespondanceTables();
				updateBodyPartsComboBox();
			}
		}

		private void updateBodyPartsComboBox()
		{
			// Builds new items with translated labels while keeping the raw body-part string as
			// AttachedObject. Saving and edit-mode matching use that raw string.
			HashSet<PlatinumComboBoxItem<string>> bodyParts = new HashSet<PlatinumComboBoxItem<string>>();
			foreach (string part in myConn.getBodyParts())
			{
				PlatinumComboBoxItem<string> item = new PlatinumComboBoxItem<string>();
				item.AttachedObject = part;
				item.Content = myApp.myLanguageSettings.getBodyPartTranslation(part);

				bodyParts.Add(item);
			}

			// The selection is captured before Items.Clear, which drops it.
			object selected = this.bodyPartComboProcedures.SelectedItem;
			this.bodyPartComboProcedures.Items.Clear();
			
			foreach (PlatinumComboBoxItem<string> _item in bodyParts)
			{
				this.bodyPartComboProcedures.Items.Add(_item);
			}

			if (selected != null)
			{
				PlatinumComboBoxItem<string> theSelected = (PlatinumComboBoxItem<string>)selected;
				foreach (PlatinumComboBoxItem<string> _item in this.bodyPartComboProcedures.Items)
				{
					// The old and new items are different objects, so they are matched by the
					// attached string value. If "knee" was selected, the new item attached to
					// "knee" becomes selected.
					if (theSelected.AttachedObject.Equals(_item.AttachedObject))
					{
						this.bodyPartComboProcedures.SelectedItem = _item;
						break;
					}
				}
			}
		}

		/*	Applies reset errors on the children
		 *	It supposes that the children are editable widgets
		 */
		private void setErrorResets(Panel basePanel)
		{
			// Recursive walk: children that are Panels are descended into, and other non-editable
			// elements are skipped. A TextBox inside a Border, which is not a Panel, therefore
			// gets no handler.
			foreach (UIElement child in basePanel.Children)
			{
				if (child is TextBox || child is ComboBox || child is ListBox || child is System.Windows.Controls.Button || child is PopupDBSelector)
				{
					child.GotFocus += new RoutedEventHandler(resetErrors);
				}
				else if (child is Panel)
				{
					setErrorResets((Panel)child);
				}
			}
		}

        /*
		 *	Called every time the BDD content changes
		 *	Updates the widgets dependance accordly
		 */
        public void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            { synchrone_BDDContent(); }));
        }

        private void synchrone_BDDContent()
        {
            // Any exception is logged at level 1 and not rethrown, so a failure part-way leaves
            // the page partly refreshed.
            try
            {
                // Procedures names
                HashSet<PlatinumListBoxItem> proceduresDisplayed = new HashSet<PlatinumListBoxItem>();
                foreach (Procedure procedure in this.myConn.getProcedures())
                {
                    PlatinumListBoxItem item = new PlatinumListBoxItem();
                    item.Style = (Style)Application.Current.FindResource("platinumListBoxItem");
                    item.AttachedObject = procedure;
                    item.Content = procedure.myTraduction;

                    proceduresDisplayed.Add(item);
                }

                // Clearing the items also clears the selection, so the procedureListClicked call
                // below hides the edit and delete buttons.
                this.procedureList.Items.Clear();
                foreach (PlatinumListBoxItem _itemDisplayed in proceduresDisplayed)
                {
                    this.procedureList.Items.Add(_itemDisplayed);
                }

                procedureListClicked(this, null);
                // Leaves any creation or edition in progress and shows the list.
                setMode(3);

                bool dbContainsCR = false;

                // The stitching checkbox is shown only if at least one workstation has tableMode
                // 2. Otherwise it is unchecked as well as hidden, so the save code, which reads
                // IsChecked, cannot see a stale check.
                Workstations workstations = myConn.getWorkstations();
                foreach (Workstation w in workstations)
                {
                    if (w.myID.tableMode == 2)
                    {
                        dbContainsCR = true;
                    }
                }

                if (dbContainsCR)
                {
                    this.isStitchingProcedure.Visibility = Visibility.Visible;
                }
                else
                {
                    this.isStitchingProcedure.IsChecked = false;
                    this.isStitchingProcedure.Visibility = Visibility.Hidden;
                }

                // Rebuilt last so the available protocols reflect the fresh connection.
                loadProtocolsAssociations();
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to handle BDD update (procedure page) - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }


        /*
		 *	Called every time the BDD content changes
		 *	Updates the widgets dependance accordly
		 */
        private void widgetsDependance_BDDContent_CorrespondanceTables(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
            { synchrone_BDDContent_CorrespondanceTables(); }));
        }
        private void synchrone_BDDContent_CorrespondanceTables()
		{
			try
			{
				// Does nothing while the correspondance tables are incomplete.
				if (this.myCorrespondanceTables.isComplete())
				{
                    // Detectors
                    ObservableCollection<string> imagers = new ObservableCollection<string>();
                    foreach (string dbName in myConn.getImagers())
                    {
                        // A detector is offered only if it has at least one workstation returned
                        // for mode 2 and at least one of those is selectable. An imager with three
                        // such workstations, none selectable, is left out.
                        int detID = PlatinumImagers.getImager(dbName);

                        Workstations CRs = myConn.getWorkstationsBy(detID, 2);
                        if (CRs.Count() > 0)
                        {
                            HashSet<WorkstationID> crs = myCorrespondanceTables.getSelectableWS(CRs);
                            if (crs.Count() > 0)
                            {
                                imagers.Add(dbName);
                            }
                        }
                    }
                    // When no imager qualifies, the detector selector keeps its previous
                    // resources.
                    if (imagers.Count() > 0)
                    {
                        detectorSelector.connectToDB(PlatinumImagers.getDBResources(imagers));
                    }

					// The else branch also logs when no detector is selected, even though the
					// tables are complete.
					if (this.myCorrespondanceTables.isComplete() && this.myConn != null && this.detectorSelector.Selection != null)
					{
                        Workstations currentCRs = this.myConn.getWorkstationsBy(Convert.ToInt32(this.detectorSelector.Selection.myId), 2);
                        workstationSelector.connectToDB(currentCRs, myCorrespondanceTables.getSelectableWS(currentCRs));
					}
					else
					{
						myLogs.addLogEntry("Cannot connect widgets if Correspondance tables are not filled!", 1);
					}
				}
			}
			catch (Exception ex)
			{
				myLogs.addLogEntry("Unable to handle BDD update (procedure page 2) - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
			}
		}

		/*
		 *	Called every time a setting changes
		 *	Updates the widget dependance accordly
		 */
		public void widgetsDependance_Settings(object sender, EventArgs e)
		{
			PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() =>
				{synchrone_widgetsDependance_Settings();}));
		}

		private void synchrone_widgetsDependance_Settings()
		{
			try
			{
				// A settings change rebuilds only the body parts, whose labels come from the
				// language settings.
				this.updateBodyPartsComboBox();
			}
			catch (Exception ex)
			{
				myLogs.addLogEntry("Unable to handle settings update (procedure page) - " + PlatinumTools.getEntireExceptionMessage(ex) , 1);
			}
		}
		#endregion observers

		// Sets all textboxes and combo of the page to blank
		private void blankAllFields()
		{
			this.procNameField.Text = "";
			this.bodyPartComboProcedures.SelectedIndex = -1;
			// Clearing the associated list before loadProtocolsAssociations returns every protocol
			// except tableMode 3 and 6 to the available list.
			associatedProtocolsList.Items.Clear();
			associatedProtocolsListClicked(this, null);
			loadProtocolsAssociations();
		}
		
		public void workstationChangeQuery(object sender, RoutedEventArgs e)
		{
			// Expects ObjectEventArgs<WorkstationID>; the workstation is selected by that id.
			var args = e as ObjectEventArgs<WorkstationID>;
			this.workstationSelector.selectById(args.myParam);
		}

		/* Sets the mode of the page.
		 * 1 = New
		 * 2 = Edit
		 * 3, 4 = Default (procedure list displayed)
		 */
		private void setMode(int mode)
		{
			// Stored first; the edit and delete button handlers read myMode to decide what a click
			// means.
			myMode = mode;
			
			
			// Modes 1 and 2 share the edit grid and show save and cancel images. The up/down
			// buttons stay hidden until updateUpDownButtons runs after an associated protocol is
			// selected.
			if (mode == 1 || mode == 2)
			{
				newProceduresGrid.Visibility = Visibility.Visible;
				proceduresGrid.Visibility = Visibility.Hidden;
				addProcedureButton.Visibility = Visibility.Collapsed;
				editSaveProcedureButton.Visibility = Visibility.Visible;
				deleteCancelProcedureButton.Visibility = Visibility.Visible;
				editSaveButtonImage.Source = (BitmapImage)Application.Current.FindResource("saveImage");
				deleteCancelButtonImage.Source = (BitmapImage)Application.Current.FindResource("cancelImage");
                sendUpperButton.Visibility = Visibility.Hidden;
                sendDownButton.Visibility = Visibility.Hidden;
			}

            if (mode == 1)
            {
                blankAllFields();
                resetErrors();
            }
            else if (mode == 2)
            {
                // The fields are filled only when exactly one procedure is selected. Otherwise the
                // grid keeps whatever the fields held before.
                if (this.procedureList.SelectedItems != null && 
                    this.procedureList.SelectedItems.Count == 1)
                {
                    PlatinumListBoxItem selected = (PlatinumListBoxItem)procedureList.SelectedItem;
                    Procedure selectedProcedure = (Procedure)selected.AttachedObject;

                    this.procNameField.Text = selectedProcedure.myTraduction;

                    foreach (PlatinumComboBoxItem<string> item in this.bodyPartComboProcedures.Items)
                    {
                        // Matches on the raw body-part string, not the translated label.
                        if (item.AttachedObject.Equals(selectedProcedure.myBodyPart))
                        {
                            this.bodyPartComboProcedures.SelectedItem = item;
                        }
                    }

                    if (selectedProcedure.stitchingContext != null)
                    {
                        this.isStitchingProcedure.IsChecked = true;

                        // The direction is stored as a string and parsed with Convert.ToBoolean,
                        // so "true" or "False" are accepted. RightToLeft means feet to head, which
                        // matches the save code. Null or empty leaves the image direction
                        // unchanged.
                        if (selectedProcedure.stitchingFromFeetToHead != null && !selectedProcedure.stitchingFromFeetToHead.Equals(""))
                        {
							bool current = Convert.ToBoolean(selectedProcedure.stitchingFromFeetToHead);
							if (current)
							{
								senseImage.FlowDirection = FlowDirection.RightToLeft;
							}
							else
							{
								senseImage.FlowDirection = FlowDirection.LeftToRight;
							}
                        }

                        // The detector is selected by the context's imager id, turned into a
                        // string by concatenation with "".
                        workstationSelector.selectById(selectedProcedure.stitchingContext);
                        detectorSelector.selectById("" + selectedProcedure.stitchingContext.myImager);
                    }
                    else
                    {
                        this.isStitchingProcedure.IsChecked = false;
                    }

                    associatedProtocolsList.Items.Clear();
                    // The associated list is rebuilt in the order the connection returns.
                    // loadProtocolsAssociations then removes those protocols from the available
                    // list.
                    Protocols associatedProtocols = this.myConn.getProtocols(selectedProcedure);
                    foreach (Protocol proto in associatedProtocols)
                    {
                        PlatinumListBoxItem item = new PlatinumListBoxItem();
                        item.Style = (Style)Application.Current.FindResource("platinumListBoxItem");
                        item.AttachedObject = proto;
                        item.Content = proto.myTraduction;

                        associatedProtocolsList.Items.Add(item);
                    }
                    associatedProtocolsListClicked(this, null);
                    loadProtocolsAssociations();
                }
            }
            else if (mode == 3 || mode == 4)
            {
                // Modes 3 and 4 set no button images here; procedureListClicked restores the edit
                // and delete images.
                newProceduresGrid.Visibility = Visibility.Hidden;
				proceduresGrid.Visibility = Visibility.Visible;
				addProcedureButton.Visibility = Visibility.Visible;

                resetErrors();
                // Also recomputes which list buttons are visible for the current selection.
                procedureListClicked(this, null);
			}
			
		}

		/*
		 *	The last procedure has been successfuly saved
		 */
		public void saveSucceeded()
		{
			setTextBlockContent(resultLabel, "Saved successfully");
		}

		/*
		 *	An error has occured while saving the current procedure
		 */
		public void saveFailed(string mes)
		{
			setTextBlockContent(resultLabel, "Save failed - " + mes);
		}
		
		/*
		 * Display a general purpose message
		 */
		public void displayMessage(string mes)
		{
			setTextBlockContent(resultLabel, mes);
		}

		/**
		 * ----------- BUTTONS -------------
		 **/
        private void addProcedureButton_Click(object sender, RoutedEventArgs e)
        {
            setMode(1);
        }

		private Protocols getCurrentAssociatedProtocols()
		{
			// Inserting at index i keeps the on-screen order, so the order arranged with the
			// up/down buttons is the order saved.
			Protocols protocols = new Protocols();

			// Associated protocols
			for(int i=0; i<associatedProtocolsList.Items.Count; i++)
			{
				PlatinumListBoxItem item = (PlatinumListBoxItem)associatedProtocolsList.Items.GetItemAt(i);
				Protocol current = (Protocol)item.AttachedObject;

				protocols.Insert(i, current);
			}
			return protocols;
		}

		/*	Action on the edit button
		 *	Goes to the edit mode, or saves the procedure being created or edited
		 */
		private void editProcedureButton_Click(object sender, RoutedEventArgs e)
		{
			// In list modes the button enters edit mode. In mode 1 it creates a procedure, and in
			// mode 2 it updates the selected one.
			if (myMode == 3 || myMode == 4)
			{
				setTextBlockContent(resultLabel, "");
				setMode(2);
			}
			else if (myMode == 1)
			{
				// Only the name and body part are validated; the stitching fields are read as they
				// are.
				if (checkWellFilled())
				{
					PlatinumComboBoxItem<string> bodyitem = (PlatinumComboBoxItem<string>)bodyPartComboProcedures.SelectedItem;
					ToEnterProcedure procToEnter = new ToEnterProcedure();
					procToEnter.bodyPart = bodyitem.AttachedObject;
					procToEnter.englishName = this.procNameField.Text;
                    if (System.Convert.ToBoolean(this.isStitchingProcedure.IsChecked))
                    {
                        // The context combines the selected workstation id with the detector id
                        // parsed to int.
                        procToEnter.stitchingContext = new ImagerExamID(this.workstationSelector.Selection.myId, Convert.ToInt32(this.detectorSelector.Selection.myId));

						// Defaults to true; only a LeftToRight image gives false, the same mapping
						// used by edit mode and feetHeadClicked.
						bool feetToHead = true;
						if (this.senseImage.FlowDirection == System.Windows.FlowDirection.LeftToRight)
						{
							feetToHead = false;
						}
						procToEnter.feetToHead = feetToHead;
                    }
					
					procToEnter.associatedProtocols = getCurrentAssociatedProtocols();
					
					try
					{
						// On success: show the message, reload the database, then return to the
						// list. On failure: the message goes to resultLabel and the full exception
						// goes to the log at level 1.
						myConn.addProcedure(procToEnter);
						saveSucceeded();
						myApp.reloadDatabase(false, false);
						setMode(3);
					}
					catch (Exception ex)
					{
						saveFailed(ex.Message);
						myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex), 1);
					}
				}
			}
			else if (myMode == 2 && checkWellFilled() &&
				this.procedureList.SelectedItems != null &&
				this.procedureList.SelectedItems.Count == 1)
			{
				// Modify
				PlatinumListBoxItem selected = (PlatinumListBoxItem)this.procedureList.SelectedItem;
				// The new Procedure keeps the target's id, so updateProcedure applies to that
				// record.
				Procedure target = (Procedure)selected.AttachedObject;
				PlatinumComboBoxItem<string> item = (PlatinumComboBoxItem<string>)this.bodyPartComboProcedures.SelectedItem;

                // From feet to head ?
                string feetToHead = "true";
				// Here the direction is a string "true"/"false" and is computed even for
				// non-stitching procedures. Creation sets feetToHead only when stitching.
				if (this.senseImage.FlowDirection == System.Windows.FlowDirection.LeftToRight)
				{
					feetToHead = "false";
				}

                // Stays null for a non-stitching procedure.
                ImagerExamID ctx = null;
                if (Convert.ToBoolean(isStitchingProcedure.IsChecked))
                {
                    ctx = new ImagerExamID(this.workstationSelector.Selection.myId, Convert.ToInt32(this.detectorSelector.Selection.myId));
                }

                Procedure toModify = new Procedure(
					target.myId,
					item.AttachedObject,
					this.procNameField.Text,
                    ctx,
					feetToHead,
					getCurrentAssociatedProtocols()
				);
				
				try
				{
					myConn.updateProcedure(toModify);
					saveSucceeded();
					myApp.reloadDatabase(false, false);
					setMode(3);
				}
				catch (Exception ex)
				{
					saveFailed(ex.Message);
					myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex), 1);
				}
			}
		}

		void restartErrorBrush()
		{
			
			// With animations on, a fresh white brush is used for myErrorAnimations to animate.
			// With them off, the static "redErrors" resource is used.
			if (Convert.ToBoolean(myApp.settings.ShowAnimations))
			{
				errorBrush = ErrorAnimation.getWhiteBrush();
			}
			else
			{
				errorBrush = (SolidColorBrush)Application.Current.FindResource("redErrors");
			}
		}

		bool checkWellFilled()
		{
			// Both fields are checked even if the first fails, so both are highlighted at once.
			bool ret = true;
			restartErrorBrush();
			if (string.IsNullOrEmpty(procNameField.Text))
			{
				procNameField.Background = errorBrush;
				ret = false;
			}
			if (bodyPartComboProcedures.SelectedItem == null)
			{
				bodyPartComboProcedures.Background = errorBrush;
				ret = false;
			}

			// If has errors
			if (!ret && Convert.ToBoolean(myApp.settings.ShowAnimations))
			{
				// The animation runs only on failure, on the brush just assigned to the widgets.
				myErrorAnimations.beginAnimation(errorBrush);
			}

			return ret;
		}

		/* Action on click on a textbox.
		 * Opens the text fill window.
		 **/
		private void textBoxClicked(object sender, MouseButtonEventArgs e)
		{
			// The sender is cast to TextBox, and a modal fill window edits that same box.
			TextBox modified = (TextBox)sender;
			TextBoxFillWindow ctb = new TextBoxFillWindow(modified, false, true);
			ctb.ShowDialog();
		}

		/*	Deletes the selected procedures after confirmation,
		 *	or cancels the current creation or edition
		 */
		private void deleteProcedureButton_Click(object sender, RoutedEventArgs e)
		{
			// In list modes the button deletes after confirmation. In modes 1 and 2 it cancels
			// back to mode 3 without saving.
			if (myMode == 3 || myMode == 4)
			{
                if (this.procedureList.SelectedItems.Count >= 1)
                {
                    ErrorWindow deleteValidation = new ErrorWindow(2, 0, "Are you sure that you want to delete these procedures?", "Procedure modification", 5);


                    // Runs when the dialog returns a result, and only a result of 2 deletes.
                    // SelectedItems is read at that moment, not when the dialog opened.
                    deleteValidation.ResultAvailable += (object win, IntEventArgs result) =>
						{
							if (result.myParam == 2)
							{
								try
								{
									// If one delete throws, the remaining items are skipped and
									// reloadDatabase is not called. The error is shown through
									// saveFailed.
									foreach (PlatinumListBoxItem item in this.procedureList.SelectedItems)
									{
                                        Procedure target = (Procedure)item.AttachedObject;
										myConn.deleteProcedure(target.myId);
									}
									myApp.reloadDatabase(false, false);
								}
								catch (Exception ex)
								{
									saveFailed(ex.Message);
									myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex), 1);
								}
							}
						};
					PopupWindowsManager.Instance.displayWindow(deleteValidation);
                }
            }
            else if (myMode == 1 || myMode == 2)
            {
                setMode(3);
            }
        }

        /*
         * Bring the APR frame toward the foreground
         */
        private void geneAPRDisplay_Click(object sender, RoutedEventArgs e)
        {
            myMainWindow.ShowAPRFrame();
        }

        private void deleteAssociatedProtocolButton_Click(object sender, RoutedEventArgs e)
        {
        PlatinumListBoxItem target = (PlatinumListBoxItem)associatedProtocolsList.SelectedItem;

            // Nothing happens when no associated protocol is selected.
            if (target != null)
            {
                associatedProtocolsList.Items.Remove(target);
				Protocol targetProto = (Protocol)target.AttachedObject;
				// Returns the protocol to the available list with the same tableMode 3/6 filter
				// that loadProtocolsAssociations applies.
				if (targetProto.myContext.tableMode != 3 && targetProto.myContext.tableMode != 6)
				{
					protocolsList.Items.Add(target);
				}
                associatedProtocolsListClicked(this, null);
                protocolsListClicked(this, null);
            }
        }

		private void popupOpened(object sender, RoutedEventArgs e)
		{
			StringEventArgs opened = e as StringEventArgs;
			// Casts the event arguments to StringEventArgs to read the popup id.
			openedPopup = opened.myParam;
		}

		private void popupClosed(object sender, RoutedEventArgs e)
		{
			openedPopup = null;
		}

		private void associateProtocolButton_Click(object sender, RoutedEventArgs e)
		{
			// The selection is copied first because moving items out of protocolsList changes
			// SelectedItems during enumeration.
			HashSet<PlatinumListBoxItem> tmpSelected = new HashSet<PlatinumListBoxItem>();
			foreach (PlatinumListBoxItem _selected in protocolsList.SelectedItems)
			{
				tmpSelected.Add(_selected);
			}

			foreach (PlatinumListBoxItem _selected in tmpSelected)
			{
				protocolsList.Items.Remove(_selected);
				associatedProtocolsList.Items.Add(_selected);
			}
			associatedProtocolsListClicked(this, null);
			protocolsListClicked(this, null);
		}

		private void loadProtocolsAssociations()
		{
			// List adding
			protocolsList.Items.Clear();

			// Protocols
			foreach (Protocol proto in this.myConn.getProtocols())
			{
				PlatinumListBoxItem item = new PlatinumListBoxItem();
				item.Style = (Style)Application.Current.FindResource("platinumListBoxItem");
				item.AttachedObject = proto;
				item.Content = proto.myTraduction;

				if (proto.myContext.tableMode != 3 && proto.myContext.tableMode != 6)
				{
					protocolsList.Items.Add(item);
				}
			}

			// Already associated protocols removal
			foreach(PlatinumListBoxItem _item in associatedProtocolsList.Items)
			{
				// New item objects are created on each load, so associated protocols are matched
				// by myId rather than by reference.
				Protocol assoced = (Protocol)_item.AttachedObject;
				// Matches are collected first and removed afterwards, because changing Items while
				// enumerating them is not allowed.
				HashSet<PlatinumListBoxItem> toRemove = new HashSet<PlatinumListBoxItem>();
				foreach (PlatinumListBoxItem _proto in protocolsList.Items)
				{
					Protocol current = (Protocol)_proto.AttachedObject;
					if (assoced.myId == current.myId)
					{
						toRemove.Add(_proto);
					}
				}
				foreach(PlatinumListBoxItem _itemToRemove in toRemove)
				{
					protocolsList.Items.Remove(_itemToRemove);
				}
			}

			// Refreshes the visibility of the associate, remove and up/down buttons for the
			// rebuilt lists.
			associatedProtocolsListClicked(this, null);
			protocolsListClicked(this, null);
		}

		private void backButton_Click(object sender, RoutedEventArgs e)
		{
			// Show the administration window
			myMainWindow.ShowAdminFrame();
		}

		private void feetHeadClicked(object sender, RoutedEventArgs e)
		{
			// Toggles the direction image. RightToLeft is saved as feet to head and LeftToRight as
			// head to feet.
			if (this.senseImage.FlowDirection == System.Windows.FlowDirection.LeftToRight)
			{
				senseImage.FlowDirection = System.Windows.FlowDirection.RightToLeft;
			}
			else
			{
				senseImage.FlowDirection = System.Windows.FlowDirection.LeftToRight;
			}

		}

        private void sendDownButton_Click(object sender, RoutedEventArgs e)
		{
			int current = associatedProtocolsList.SelectedIndex;
			PlatinumListBoxItem target = (PlatinumListBoxItem)associatedProtocolsList.SelectedItem;

			if (current != -1)
			{
				// The item is removed and reinserted one place lower; item 1 of 4 moves to index
				// 2. Removal clears the selection, so it is set again afterwards.
				associatedProtocolsList.Items.RemoveAt(current);
				associatedProtocolsList.Items.Insert(current + 1, target);
				associatedProtocolsList.SelectedItem = target;

				updateUpDownButtons();
			}
		}

		private void sendUpperButton_Click(object sender, RoutedEventArgs e)
		{
			int current = associatedProtocolsList.SelectedIndex;
			PlatinumListBoxItem target = (PlatinumListBoxItem)associatedProtocolsList.SelectedItem;

			if (current != -1)
			{
                associatedProtocolsList.Items.RemoveAt(current);
                // Moves the item one place up. updateUpDownButtons hides this button when the
                // first item is selected.
                associatedProtocolsList.Items.Insert(current - 1, target);
                associatedProtocolsList.SelectedItem = target;

                updateUpDownButtons();
            }
		}

        /**
		 * ----------- LISTS -------------
		 **/

        // Action of click on a procedure in the list
        private void procedureListClicked(object sender, MouseButtonEventArgs e)
        {
            // One selected: edit and delete are visible. More than one: delete only. None:
            // neither. The images are always reset to edit and delete, and resultLabel is cleared.
            if (this.procedureList.SelectedItems != null)
            {
                if (this.procedureList.SelectedItems.Count == 1)
                {
                    this.editSaveProcedureButton.Visibility = Visibility.Visible;
                    this.deleteCancelProcedureButton.Visibility = Visibility.Visible;
                }
                else if (this.procedureList.SelectedItems.Count > 1)
                {
                    this.editSaveProcedureButton.Visibility = Visibility.Collapsed;
                    this.deleteCancelProcedureButton.Visibility = Visibility.Visible;
                }
                else if (this.procedureList.SelectedItems.Count == 0)
                {
                    this.editSaveProcedureButton.Visibility = Visibility.Collapsed;
                    this.deleteCancelProcedureButton.Visibility = Visibility.Collapsed;
                }

                BitmapImage deleteImage = (BitmapImage)Application.Current.FindResource("errorImage");
                BitmapImage editImage = (BitmapImage)Application.Current.FindResource("editImage");

                this.editSaveButtonImage.Source = editImage;
                this.deleteCancelButtonImage.Source = deleteImage;

                setTextBlockContent(this.resultLabel, "");
            }
        }

		private void updateUpDownButtons()
		{
			// With 0 or 1 items neither arrow shows. Otherwise: first item selected shows down
			// only, last shows up only, middle shows both, and no selection shows neither.
			if (associatedProtocolsList.Items.Count <= 1)
			{
				sendUpperButton.Visibility = Visibility.Hidden;
				sendDownButton.Visibility = Visibility.Hidden;
			}
			else
			{
				if (associatedProtocolsList.SelectedItem != null)
				{
					if (associatedProtocolsList.SelectedIndex == 0)
					{
						sendUpperButton.Visibility = Visibility.Hidden;
						sendDownButton.Visibility = Visibility.Visible;
					}
					else if (associatedProtocolsList.SelectedIndex == associatedProtocolsList.Items.Count - 1)
					{
						sendUpperButton.Visibility = Visibility.Visible;
						sendDownButton.Visibility = Visibility.Hidden;
					}
					else
					{
						sendUpperButton.Visibility = Visibility.Visible;
						sendDownButton.Visibility = Visibility.Visible;
					}
				}
				else
				{
					sendUpperButton.Visibility = Visibility.Hidden;
					sendDownButton.Visibility = Visibility.Hidden;
				}
			}
		}

		private void associatedProtocolsListClicked(object sender, MouseButtonEventArgs e)
		{
			// The remove button is visible only while an associated protocol is selected; the
			// up/down buttons are then recomputed.
			if (associatedProtocolsList.SelectedItem != null)
			{
				this.deleteAssociatedProtocolButton.Visibility = Visibility.Visible;
			}
			else
			{
				this.deleteAssociatedProtocolButton.Visibility = Visibility.Hidden;
			}
			updateUpDownButtons();
		}

		private void protocolsListClicked(object sender, MouseButtonEventArgs e)
		{
			// The associate button is visible only while at least one available protocol is
			// selected.
			if (protocolsList.SelectedItem != null)
			{
				this.associateProtocolButton.Visibility = Visibility.Visible;
			}
			else
			{
				this.associateProtocolButton.Visibility = Visibility.Hidden;
			}
		}

        /**
		 * ----------- LOAD/UNLOAD -------------
		 **/
        // Executed when the page is loaded, size is final
        private void pageLoaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Parameterless delegate that wraps the lambdas passed to the dispatcher and to
		/// UIThreadExecution.
		/// </summary>
		private delegate void Refresh();
	}
}
