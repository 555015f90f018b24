/*
 * Builds the page where the user sets tomography or tomosynthesis parameters and sends them to
 * TableService.startTomographyExam. The parameters are TOD, scan angle, scan duration, slice
 * count, step interval, slice thickness, metal flag and exam type. A background worker queues a
 * non-starting send of the current values about once a second while hasToSendParameters is set.
 * The start button sends them with start true, and both paths run startExam under parametersLock.
 * TableService and App events arrive through Dispatcher or UIThreadExecution before they touch
 * controls. The scan angle and scan time lists are rebuilt from each other, the focal position and
 * TOD, so changing one can step the other. A selected protocol and patient type load a
 * GeneratorAPR, may replace the live focal with overloadedFocal, and raise RestoreAPR. resetAll
 * chains a PlatinumProcess that realigns column and tube, then restricts table movements.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Threading;


namespace PlatinumView
{
	public partial class TomographyForm: Page, INotifyPropertyChanged
	{
		#region delegates

		/// <summary>
		/// Parameterless delegate that wraps the lambdas handed to Dispatcher.BeginInvoke,
		/// Dispatcher.Invoke and PlatinumTools.UIThreadExecution, so every handler below can run
		/// its work on the UI thread.
		/// </summary>
		private delegate void Refresh();
		
		public delegate void RestoreTomographyAPRHandler(Object sender, ObjectEventArgs<Protocol> e);
		
		/// <summary>
		/// Raised by protocolSelected with the chosen Protocol, and only when that protocol's table
		/// mode is Tomography or Tomosynthesis.
		/// </summary>
		public event RestoreTomographyAPRHandler RestoreTomographyAPR;
		
		public delegate void RestoreAPRHandler(Object sender, ObjectEventArgs<GeneratorAPR> e);
		
		/// <summary>
		/// Raised by patientCorpulenceSelected with the GeneratorAPR built for the selected patient
		/// type; the sender passed there is the integer 0, not this page.
		/// </summary>
		public event RestoreAPRHandler RestoreAPR;

		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Notifies bindings of a property change and writes a timestamped UI trace with the new
		/// value; the trace line is written only when at least one PropertyChanged handler is
		/// subscribed, because it sits inside the null check.
		/// </summary>
		private void onPropertyChanged(String name, Object value)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) 
			{
				handler(this, new PropertyChangedEventArgs(name));
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | View | "+name+"="+value);
			}
		}

		#endregion

		#region properties

		/// <summary>
		/// The setter notifies even when the value is unchanged. startExam reads it only in
		/// tomosynthesis mode, where Convert.ToBoolean turns a null into false.
		/// </summary>
		public static readonly DependencyProperty HasMetalProperty = DependencyProperty.Register("HasMetal", typeof(Boolean?), typeof(TomographyForm));
		/// <summary>
		/// Indicates the presence of metal or not.
		/// </summary>
		public Boolean? HasMetal
		{
			set 
			{ 
				SetValue(HasMetalProperty, value);
				onPropertyChanged("HasMetal", value);
			}
			get
			{
				return (Boolean?) GetValue(HasMetalProperty);
			}
		}
		
		public static readonly DependencyProperty TODProperty = DependencyProperty.Register("TOD", typeof(UInt16), typeof(TomographyForm));
		/// <summary>
		/// The a value representing the TOD in milimiters and that should always be set in a bilt context.
		/// We are always working in milimeters when comparing, debinding or rebinding values in order to use less resources.
		/// </summary>
		public UInt16 TOD
		{
			set 
			{ 
				// The dependency property is registered without metadata, so it starts at 0 and an
				// assignment of 0 is ignored. startExam receives TOD multiplied by 10, for example
				// 650 is sent as 6500. This setter does not rebuild the scan times itself;
				// todField_TextChanged does that once the bound text changes.
				if (value != TOD) // Reason : to avoid double sending
				{
					SetValue(TODProperty, value);
					onPropertyChanged("TOD", value);
				}
			}
			get
			{
				return (UInt16) GetValue(TODProperty);
			}
		}
		
		public static readonly DependencyProperty openedPopupProperty = DependencyProperty.Register("openedPopup", typeof(String), typeof(TomographyForm));
		/// <summary>
		/// The currently opened popup name. Allows to open and close popups.
		/// </summary>
		public String openedPopup
		{
			set 
			{ 
				SetValue(openedPopupProperty, value);
				onPropertyChanged("openedPopup",value);
			}
			get
			{
				return (String) GetValue(openedPopupProperty);
			}
		}

		/// <summary>
		/// Set by tomographyInformationReceived to the initial TOD plus the finished slices times
		/// the slice interval, and by patientCorpulenceSelected to the APR's initial TOD; in both
		/// cases the axis value is divided by its unit's myMultiplyFactor.
		/// </summary>
		public static readonly DependencyProperty CurrentTODProperty = DependencyProperty.Register("CurrentTOD", typeof(Double), typeof(TomographyForm));
		/// <summary>
		/// The current TOD value of the tomography process in milimiters. Independently from the panel configuration, thes value is always 
		/// received and sent to be in milimeters.
		/// </summary>
		public Double CurrentTOD
		{
			set 
			{ 
				SetValue(CurrentTODProperty, value);
				onPropertyChanged("CurrentTOD", value);
			}
			get
			{
				return (Double) GetValue(CurrentTODProperty);
			}
		}

		public static readonly DependencyProperty ScanAngleProperty = DependencyProperty.Register("ScanAngle", typeof(UInt16), typeof(TomographyForm));
		/// <summary>
		/// The current scanning angle. Rq : the value is also available in the ValueField widget. Nevertheless, having it in a property and 
		/// listening to its change allows to access to this value when opening a tomography procedure
		/// </summary>
		public UInt16 ScanAngle
		{
			set
			{ 
				// forceUpdate lets one assignment of an unchanged value through after resetVisuals
				// or loadTomographyProtocol, so the scan times are rebuilt for a new focal or TOD.
				// It is cleared before SetValue, so the nested ScanAngle assignment that
				// scanTimesUpdated may make goes through the normal equality check. Every accepted
				// value also updates the scanAngle widget and rebuilds scanTimes for the new
				// angle.
				if (value != ScanAngle || forceUpdate) // Reason : to avoid double sending + refresh
				{
					forceUpdate = false;
					SetValue(ScanAngleProperty, value);
					onPropertyChanged("ScanAngle", value);
					scanAngle.Current = value;
					updateScanTimes();
				}
			}
			get
			{
				return (UInt16) GetValue(ScanAngleProperty);
			}
		}

		public static readonly DependencyProperty ScanSpeedProperty = DependencyProperty.Register("ScanSpeed", typeof(Double), typeof(TomographyForm));
		/// <summary>
		/// The speed movement of the panel. Rq : the value is also available in the ValueField widget. Nevertheless, having it in a property and 
		/// listening to its change allows to access to this value when opening a tomography procedure
		/// </summary>
		public Double ScanSpeed
		{
			set
			{ 
				// Compared as a Double, so only an exactly equal value is skipped. Sent to
				// startExam times 10, for example 2.5 becomes 25.
				if (value != ScanSpeed) // Reason : to avoid double sending 
				{
					SetValue(ScanSpeedProperty, value);
					onPropertyChanged("ScanSpeed", value);
					scanSpeed.Current = value;
					// The angle list is rebuilt from the speed only in tomo status; in
					// tomosynthesis updateScanAngles uses the fixed list, so a speed change has no
					// effect on angles there.
					if(myTableManager.currentMoverStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus) { updateScanAngles(); }
				}
			}
			get
			{
				return (Double) GetValue(ScanSpeedProperty);
			}
		}
		
		public static readonly DependencyProperty NbSlicesProperty = DependencyProperty.Register("NbSlices", typeof(UInt16), typeof(TomographyForm));
		/// <summary>
		/// The number of slices to acquire. Rq : the value is also available in the ValueField widget. Nevertheless, having it in a property and 
		/// listening to its change allows to access to this value when opening a tomography procedure
		/// </summary>
		public UInt16 NbSlices
		{
			set
			{ 
				if (value != NbSlices) // Rq: if in immediate acquisition mode, the config mode must remind to 1 slice and the step mode must remain disabled
				{
					SetValue(NbSlicesProperty, value);
					onPropertyChanged("NbSlices", value);
					// With one slice there is no interval between acquisitions, so the interval
					// field is disabled; for example going from 1 to 2 slices enables it and going
					// back to 1 disables it again.
					if (NbSlices == 1) { intervalField.Active = false; }
					else { intervalField.Active = true; }
					sliceField.Current = NbSlices;
				}
			}
			get
			{
				return (UInt16) GetValue(NbSlicesProperty);
			}
		}
		
		public static readonly DependencyProperty StepIntervalProperty = DependencyProperty.Register("StepInterval", typeof(UInt16), typeof(TomographyForm));
		/// <summary>
		/// The number of TODs between two acquisitions. Rq : the value is also available in the ValueField widget. Nevertheless, having it in a property and 
		/// listening to its change allows to access to this value when opening a tomography procedure
		/// </summary>
		public UInt16 StepInterval
		{
			set
			{ 
				// The existing comment applies here as well; intervalField is kept in step with
				// the property so both show the same value, which startExam sends times 10, for
				// example 10 becomes 100.
				if (value != StepInterval) // Reason : to avoid double sending
				{
					SetValue(StepIntervalProperty, value);
					onPropertyChanged("StepInterval", value);
					intervalField.Current = StepInterval;
				}
			}
			get
			{
				return (UInt16) GetValue(StepIntervalProperty);
			}
		}
		
		private Protocol _myLastTomographyProtocols = null;
		/// <summary>
		/// The APR selected before running it. This value will be deleted if and only if the APR gets validated by the 
		/// user so that the information is kept when the window is being closed/loaded.
		/// This value is supposed NOT to be null when the panels are trying to be tuned.
		/// </summary>
		private Protocol myLastTomographyProtocols
		{
			get
			{
				return _myLastTomographyProtocols;
			}
			set
			{
				_myLastTomographyProtocols = value;
				if (value == null) { patientSelector.Visibility = Visibility.Collapsed; }
				else { patientSelector.Visibility = Visibility.Visible; }
			}
		}
		
		#endregion
		
		#region attributes
		
		/// <summary>
		/// Upper bound checked by sliceIncrease; together with sliceDecrease the slice count stays
		/// between 1 and 10.
		/// </summary>
		private const UInt16 maxNbSlices = 10;
		/// <summary>
		/// Upper bound for StepInterval in the interval handlers, which keep it between 1 and 200.
		/// </summary>
		private const UInt16 maxStepInterval = 200;
		/// <summary>
		/// Milliseconds the background loop sleeps between two checks of hasToSendParameters.
		/// </summary>
		private const UInt16 refreshTime = 1000;
		/// <summary>
		/// Static, so one lock is shared by every instance of the page; it keeps a queued startExam
		/// from reading parameters while a button handler or patientCorpulenceSelected is changing
		/// them.
		/// </summary>
		private static object parametersLock = new object();
		private App myApp = (App) Application.Current;
		/// <summary>
		/// Previous mover status, used by synchrone_Status to detect a switch between tomo and
		/// tomosynthesis status; null until the first status is applied, so the first call never
		/// counts as a switch.
		/// </summary>
		private Int32? oldStatus = null;
		/// <summary>
		/// Scan duration choices with a current element moved by movePrevious, moveNext and
		/// selectElement; rebuilt by updateScanTimes and tableMoved from angle, focal and TOD.
		/// </summary>
		private PlatinumLinkedList<Double> scanTimes;
		/// <summary>
		/// Scan angle choices with a current element; in tomo status rebuilt from speed, focal and
		/// TOD, in tomosynthesis taken from the parameterless getScanAngles.
		/// </summary>
		private PlatinumLinkedList<UInt16> scanAngles;
		private TableService myTableManager = TableService.Instance;
		private Logs myLogs = Logs.Instance;
		private PlatinumDataConnection myConn = new PlatinumDataConnection();
		private LinkedList<SliceLine> mySlicesLines = new LinkedList<SliceLine>();
		/// <summary>
		/// Column position captured when an exam is started for real; resetAll uses it to bring the
		/// column back, and cancelExam(false) clears it.
		/// </summary>
		private AxisPositions lastColumnPosition;
		private PlatinumProcess myProcess = new PlatinumProcess(true);
		private PlatinumProcessManager myProcessManager = new PlatinumProcessManager();
		/// <summary>
		/// Pixel margin left above the slice lines in updateTomographySchematics; the lines share
		/// the height between panel.Y1 and this value.
		/// </summary>
		private Int32 maxSliceHeight = 98;
		/// <summary>
		/// Focal position taken from a loaded APR. While set, startExam, updateScanTimes and
		/// updateScanAngles use it instead of the live table focal, and tableMoved ignores focal
		/// moves. resetVisuals clears it.
		/// </summary>
		private UnitValue overloadedFocal = null;
		/// <summary>
		/// Polled by the background loop without the lock; set by pageLoaded and resetAll, cleared
		/// by pageUnloaded, startProcedure and TESTS_startExam.
		/// </summary>
		Boolean hasToSendParameters;
		BackgroundWorkerTimerChecked myRefreshWorker;
		/// <summary>
		/// Copy of the last tomography information, used to detect a change in finished slices, to
		/// pick the current slice line and by canCancelImmediatly.
		/// </summary>
		TomographyInformation lastTomographyInformation;
		/// <summary>
		/// Last focal axis value used to rebuild scan times in tableMoved; null at start, so the
		/// first table move always rebuilds.
		/// </summary>
		private Double? lastFocalPosition = null;
		private Boolean forceUpdate;

		#endregion
		
		#region Public methods
		
		public TomographyForm()
		{
			// Plateforme
			myProcessManager.Add(myProcess);
			
			// Must come before the lines below, which use the named XAML controls it creates.
			InitializeComponent();

			// Calls
			myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
			myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
			myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
			myTableManager.TomographyInformationReceived += new TableService.TomographyInformationReceivedHandler(tomographyInformationReceived);
			myTableManager.TomographyEnded += new TableService.TomographyEndedHandler(tomographyCancelled);
			myTableManager.TomographyExamStarted += new TableService.TomographyExamStartedHandler(tomographyStarted);
			myTableManager.TomographyNewExamAvailable += new TableService.TomographyNewExamAvailableHandler(newExamAvailable);
			myTableManager.TableAxisMoved += new TableService.tableAxisMovedHandler(tableMoved);
			myTableManager.TableAPRSucceeded += new TableService.TableAPRSucceededHandler(APRSucceeded);
			myTableManager.TableAPRCancelled += new TableService.TableAPRCancelledHandler(APRCancelled);
			myTableManager.MoverStatusReceived += new TableService.MoverStatusReceivedHandler(widgetsDependance_Status);
			myTableManager.ProcessingTomosynthesis += new TableService.ProcessingTomosynthesisHandler(disableNewExams);
			myTableManager.ProcessInterruption += new TableService.ProcessInterruptionHandler(resetProcess);
			
			// Objects
			todField.DataContext = this;
			// The value fields bind against this page's dependency properties, so the page itself
			// is their data context.
			scanAngle.DataContext = this;
			scanSpeed.DataContext = this;
			intervalField.DataContext = this;
			sliceField.DataContext = this;
			protocolsList.ItemSelected += new PlatinumScroll.ItemSelectedHandler(protocolSelected);
			
			// Initializations
			HasMetal = false;
			// Order matters: the angle list is built first because the scan times depend on the
			// current angle. The focal axis value is divided by its unit factor and rounded, for
			// example 11524 with a factor of 10 gives 1152.4 and then 1152. TOD is still 0 at this
			// point.
			scanAngles = PlatinumTools.getScanAngles();
			AxisPositions focal = myTableManager.getCurrentTablePositions().focal;
			scanTimes = PlatinumTools.getScanTimes(scanAngles.getCurrent(), Convert.ToUInt16(Math.Round(focal.axisPosition/focal.unit.myMultiplyFactor)), TOD);
			patientSelector.Visibility = Visibility.Collapsed; // To be reset at the right value when new APR are set
			// Both properties start at 0, so these assignments pass their equality checks;
			// NbSlices 1 also disables the interval field.
			StepInterval = 10;
			NbSlices = 1;
			ScanSpeed = scanTimes.getCurrent();
			// Assigning the current angle triggers updateScanTimes, which may adjust ScanSpeed
			// again through scanTimesUpdated.
			ScanAngle = scanAngles.getCurrent();
			// Rounds the configured Z size to the nearest 10 mm using banker's rounding, for
			// example 137 gives 13.7, then 14 and 140, while 125 gives 12.5, then 12 and 120.
			Double defaultThickness = Math.Round(myApp.tomosSettings.volume_Z_size_mm/10);
			sliceThicknessField.Current = defaultThickness*10;
			
			// Exam types
			HashSet<PlatinumComboBoxItem<Int32>> examTypes = new HashSet<PlatinumComboBoxItem<Int32>>();
			PlatinumComboBoxItem<Int32> img = new PlatinumComboBoxItem<Int32>();
			img.AttachedObject = 1;
			img.Content = "User acquisition";
			examTypes.Add(img);
			PlatinumComboBoxItem<Int32> refCalib = new PlatinumComboBoxItem<Int32>();
			refCalib.AttachedObject = 3;
			refCalib.Content = "Collimator calibration";
			examTypes.Add(refCalib);
			PlatinumComboBoxItem<Int32> geoCalib = new PlatinumComboBoxItem<Int32>();
			geoCalib.AttachedObject = 2;
			geoCalib.Content = "Geometry calibration";
			examTypes.Add(geoCalib);
			PlatinumComboBoxItem<Int32> acqRef = new PlatinumComboBoxItem<Int32>();
			acqRef.AttachedObject = 0;
			acqRef.Content = "Reference calibration";
			examTypes.Add(acqRef);
			foreach(PlatinumComboBoxItem<Int32> type in examTypes) 
			{
				examTypeCombo.Items.Add(type);
			}
			examTypeCombo.SelectedIndex = 0;
			
			// Refresh data worker init
			myRefreshWorker = new BackgroundWorkerTimerChecked(5000,sendParametersEvent, null, delegate { myLogs.addLogEntry("Unable to start tomo refresh thread", EventTypes.error);});
			myRefreshWorker.start();
			
			// Configurations and database handling
			synchrone_BDDConnection();
			synchrone_Settings();
			
			// default values
			TOD = Convert.ToUInt16(myApp.settings.defaultTomoTOD);
			
			// Ask for positions
			BindingExpression binding = todField.GetBindingExpression(TextBox.TextProperty);
			// Pushes TOD into todField; a resulting text change runs todField_TextChanged, which
			// rebuilds the scan times for the new TOD.
			binding.UpdateTarget();
			resetVisuals();
			// If a mover status is already known, the layout and angle list are applied now
			// instead of waiting for the next MoverStatusReceived event.
			if(myTableManager.currentMoverStatus != null) 
			{
				synchrone_Status(Convert.ToInt32(myTableManager.currentMoverStatus));
				updateScanAngles();
			}
		}

		#endregion
		
		#region Private methods
		
		/// <summary>
		/// Runs on the UI thread: relabels the controls for the current language and rebuilds the
		/// scan times.
		/// </summary>
		private void synchrone_Settings()
		{
			updateUILang();
			updateScanTimes();
		}
		
		private void widgetsDependance_Settings(Object sender, EventArgs e)
		{
			// Settings changes can be raised from another thread, so the work is handed to
			// PlatinumTools.UIThreadExecution.
			PlatinumTools.UIThreadExecution( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				synchrone_Settings(); // Method call
			}));
		}

		/// <summary>
		/// Connects the patient selector to the patient types and shows the protocol button only
		/// when at least one tomography protocol exists for the current table mode. A null table
		/// mode leaves the button as it was. Any exception is logged and not rethrown.
		/// </summary>
		private void synchrone_BDDContent()
		{
			try
			{
				// Patient types
				patientSelector.connectToDB(PlatinumIDs.PatientTypes.getDBResources(myConn.getPatientTypes()));
				

				// tomographies
				if(myTableManager.getCurrentTableMode() != null) 
				{
					if(myConn.getTomographyProtocols(Convert.ToInt32(myTableManager.getCurrentTableMode())).Count() > 0) 
					{
						aprDisplayButton.Visibility = Visibility.Visible;
					}
					else
					{
						aprDisplayButton.Visibility = Visibility.Hidden;
					}		
				}
			}
			catch(Exception ex) 
			{
				myLogs.addLogEntry("Unable to handle BDD update (tomography page) - "+PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
			}
		}

		/// <summary>
		/// Widgets dependances with the database content. Fuctions synchrone_BDD should be called if only needed.
		/// </summary>
		/// <param name="sender"> the calling object </param>
		/// <param name="e"> no argument</param>
		public void widgetsDependance_BDDContent(Object sender, EventArgs e)
		{
			PlatinumTools.UIThreadExecution( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				synchrone_BDDContent(); // Method call
			}));
		}
		
		/// <summary>
		/// Closes the current connection before taking a new one. When no database is found the
		/// protocol button is hidden and no new connection is taken; patientCorpulenceSelected and
		/// tomoProceduresDisplay check myConn.isConnected before querying.
		/// </summary>
		private void synchrone_BDDConnection()
		{
			if(myConn != null) { DatabaseManager.Instance.closeDatabaseConnection(myConn); }
			if(myApp.isDatabaseFound()) 
			{
				myConn = DatabaseManager.Instance.getDatabaseConnection(false);
				synchrone_BDDContent();
			}
			else { aprDisplayButton.Visibility = Visibility.Hidden; }
		}
		
		private void widgetsDependance_BDDConnection(Object sender, EventArgs e)
		{
			// Queued asynchronously, so the connection change is applied after the raising code
			// returns.
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				synchrone_BDDConnection(); // Method call
			}));				
		}
		
		private void widgetsDependance_Status(Object sender, IntEventArgs e)
		{
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				synchrone_Status(e.myParam);
			}));
		}
		
		/// <summary>
		/// In tomo status the form is held to a single slice with slice and interval fields hidden,
		/// and the scan duration panel goes on the first line. In tomosynthesis status slice and
		/// interval are shown and the angle panel goes first. Any other status leaves the layout
		/// unchanged.
		/// </summary>
		private void synchrone_Status(Int32 newStatus)
		{
			// Layout
			if(newStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus)
			{
				sliceField.Visibility = Visibility.Collapsed;
				intervalLayout.Visibility = Visibility.Collapsed;
				NbSlices = 1;
				// Both panels are removed from both lines before being added again, because WPF
				// refuses to add an element that already has a parent; removing a child that is
				// not there does nothing.
				firstLine.Children.Remove(scanAnglePanel);
				firstLine.Children.Remove(scanDurationPanel);
				secondLine.Children.Remove(scanAnglePanel);
				secondLine.Children.Remove(scanDurationPanel);
				firstLine.Children.Add(scanDurationPanel);
				secondLine.Children.Add(scanAnglePanel);
			}
			else if(newStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus)
			{
				sliceField.Visibility = Visibility.Visible;
				intervalLayout.Visibility = Visibility.Visible;
				firstLine.Children.Remove(scanAnglePanel);
				firstLine.Children.Remove(scanDurationPanel);
				secondLine.Children.Remove(scanAnglePanel);
				secondLine.Children.Remove(scanDurationPanel);
				secondLine.Children.Add(scanDurationPanel);
				firstLine.Children.Add(scanAnglePanel);
			}
			checkTomosExamTypeAvailability();
			
			// Actions
			if(newStatus != BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus && newStatus != BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus
			   && newStatus != 7) 
			{
				cancelExam(false);
			}
			// A direct switch between tomo and tomosynthesis cancels the exam and rebuilds the
			// angle list for the new status.
			if((oldStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus && newStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus) 
			   || (oldStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus && newStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus)) 
			{
				cancelExam(false);
				updateScanAngles();
			}
			oldStatus = newStatus;
		}
		
		/// <summary>
		/// Static helper that sets the text and writes it to the UI trace with the block's name.
		/// </summary>
		private static void setTextBlockContent(TextBlock display, String message)
		{
			display.Text = message;
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyPage | View | " + display.Name + ".Text = " + display.Text);
		}
		
		/// <summary>
		/// Keeps ScanSpeed inside the rebuilt list. A value no longer offered is replaced by the
		/// list's current element; an offered value is selected so the cursor follows it. With
		/// fewer than two choices the speed buttons are disabled. An empty list steps the angle
		/// back one place, and the ScanAngle setter then rebuilds the times again. This repeats
		/// down the angle list until times exist or movePrevious fails.
		/// </summary>
		private void scanTimesUpdated()
		{
			if(scanTimes.Count() >= 1) 
			{
				if(!scanTimes.Contains(ScanSpeed))
				{
					ScanSpeed = scanTimes.getCurrent(); // If the focal distance is not in the range
				}
				else
				{	
					scanTimes.selectElement(ScanSpeed);
					ScanSpeed = scanTimes.getCurrent(); // In cas we had to round a bilt TOD value, the corresponding scan times had to be recalculated from the rounded value.
				}
				
				if(scanTimes.Count() < 2) { scanSpeed.Active = false;}
				else { scanSpeed.Active = true; }
			}
			else // If the focal distance is above the range authorized, we need to loosen the TOD continuum rule
			{
				if(scanAngles != null && scanAngles.movePrevious()) 
				{ 
					ScanAngle = scanAngles.getCurrent();
				}
			}
		}

		/// <summary>
		/// Mirrors scanTimesUpdated for angles. An empty angle list steps the scan time forward one
		/// place. The ScanSpeed setter then rebuilds the angles, but only in tomo status, so the
		/// search repeats up the time list until angles exist or moveNext fails.
		/// </summary>
		private void scanAnglesUpdated()
		{
			if(scanAngles.Count() >= 1) 
			{
				if(!scanAngles.Contains(ScanAngle)) 
				{
					ScanAngle = scanAngles.getCurrent(); // If the focal distance is not in the range
				}
				else
				{	
					scanAngles.selectElement(ScanAngle);
					ScanAngle = scanAngles.getCurrent(); // In cas we had to round a bilt TOD value, the corresponding scan times had to be recalculated from the rounded value.
				}
				
				if(scanAngles.Count() < 2) { scanAngle.Active = false;}
				else { scanAngle.Active = true; }
			}
			else // If the focal distance is above the range authorized, we need to loosen the TOD continuum rule
			{
				if(scanTimes != null && scanTimes.moveNext()) 
				{ 
					ScanSpeed = scanTimes.getCurrent();
				}
			}
		}
		
		private void sendParametersEvent(System.ComponentModel.DoWorkEventArgs e)
		{
			// Runs on the worker thread and never returns. About every 1000 ms, while the flag is
			// set, it queues a startExam with start false. The values are read inside the queued
			// lambda because dependency properties can only be read on the UI thread. Values are
			// times 10, for example ScanAngle 30 is sent as 300. Exceptions are logged and the
			// loop goes on.
			hasToSendParameters = false;
			while(true) // background process : should not be stopped exept at the app end - refresh data socket
			{
				try
				{
					if(hasToSendParameters) 
					{
						Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
						() => {
							lock (parametersLock)
							{
								startExam(false, Convert.ToInt32(NbSlices), Convert.ToInt32(ScanAngle * 10), Convert.ToInt32(ScanSpeed * 10), Convert.ToInt32(StepInterval * 10), Convert.ToInt32(TOD*10));
							}
						}));
					}
					Thread.Sleep(refreshTime);
				}
				catch(Exception exception) 
				{
					myLogs.addLogEntry("Tomography refresh exception : "+PlatinumTools.getEntireExceptionMessage(exception), EventTypes.error);
				}
			}
		}
		
		private void currentCalibrationParameters(Object sender, TableCalibrationEventArgs calibration)
		{
		}
		
		/// <summary>
		/// Sets control captions from the language settings; the protocol title uses the
		/// tomosynthesis text only in Tomosynthesis mode, and every other mode, null included, gets
		/// the tomography text.
		/// </summary>
		private void updateUILang()
		{
			angleTitle.Content = myApp.myLanguageSettings.traductions.tomoScanAngle;
			intervalTitle.Content = myApp.myLanguageSettings.traductions.tomoStepInterval;
			speedTitle.Content = myApp.myLanguageSettings.traductions.tomoScanDuration;
			sliceField.Unit = myApp.myLanguageSettings.traductions.slicesUnit;
			patientSelector.myCaption.Text = myApp.myLanguageSettings.traductions.patientSelector;
			volumeTitle.Content = myApp.myLanguageSettings.traductions.tomosAmplitude;
			
			if(myTableManager.getCurrentTableMode() == PlatinumIDs.PlatinumModes.Tomosynthesis) 
			{
				tomoProtoLabel.Content = myApp.myLanguageSettings.traductions.tomosProtocols.ToUpper();
			}
			else
			{
				tomoProtoLabel.Content = myApp.myLanguageSettings.traductions.tomoProtocols.ToUpper();
			}
			
			backToBodyPartsLabel.Text = myApp.myLanguageSettings.traductions.backButton;
		}
		
		/// <summary>
		/// In Tomosynthesis mode the exam type panel is shown only to OPERATOR or TECHNICIAN users,
		/// while every user sees the metal panel and field. In Tomography mode all three are
		/// collapsed. Other modes leave them unchanged.
		/// </summary>
		private void checkTomosExamTypeAvailability()
		{
			if(myApp.currentUserIdentification == PlatinumIDs.UserIdentification.OPERATOR || 
			   myApp.currentUserIdentification == PlatinumIDs.UserIdentification.TECHNICIAN) 
			{
				if(myTableManager.getCurrentTableMode() == PlatinumIDs.PlatinumModes.Tomosynthesis) 
				{
					tomosExamTypePanel.Visibility = Visibility.Visible;
					tomosMetalPanel.Visibility = Visibility.Visible;
					metalField.Visibility = Visibility.Visible;
					return;
				}
			}
			if(myTableManager.getCurrentTableMode() == PlatinumIDs.PlatinumModes.Tomosynthesis) 
			{
				tomosExamTypePanel.Visibility = Visibility.Collapsed;
				tomosMetalPanel.Visibility = Visibility.Visible;
				metalField.Visibility = Visibility.Visible;
			}
			else if(myTableManager.getCurrentTableMode() == PlatinumIDs.PlatinumModes.Tomography) 
			{
				tomosExamTypePanel.Visibility = Visibility.Collapsed;
				tomosMetalPanel.Visibility = Visibility.Collapsed;
				metalField.Visibility = Visibility.Collapsed;
			}
		}
		
		/// <summary>
		/// Resumes the periodic sends, asks the table to keep sending positions and refreshes the
		/// tomosynthesis panels.
		/// </summary>
		private void pageLoaded(Object sender, RoutedEventArgs e)
		{
			hasToSendParameters = true;
			myTableManager.forceSendingPositions(true);
			checkTomosExamTypeAvailability();
		}
		
		/// <summary>
		/// Stops the periodic sends and the position stream, and ends any process still running
		/// under the manager.
		/// </summary>
		private void pageUnloaded(Object sender, RoutedEventArgs e)
		{
			hasToSendParameters = false;
			myTableManager.forceSendingPositions(false);
			myProcessManager.endOfProcess(true);
		}
		
		/// <summary>
		/// Leaves the protocol list and shows the main form again.
		/// </summary>
		private void displayBodyParts_Click(Object sender, RoutedEventArgs e)
		{
			protocolsGrid.Visibility = Visibility.Hidden;
			mainGrid.Visibility = Visibility.Visible;
		}
		
		/// <summary>
		/// Puts the page back in form mode and clears the status text. It shows the protocol button
		/// only if protocols exist for the current mode. It also clears the loaded focal and
		/// protocol, so the focal follows the table again and the patient selector is hidden.
		/// forceUpdate lets the next ScanAngle assignment rebuild the scan times even if the angle
		/// is unchanged.
		/// </summary>
		private void resetVisuals()
		{
			protocolsGrid.Visibility = Visibility.Hidden;
			mainGrid.Visibility = Visibility.Visible;
			formPanel.Visibility = Visibility.Visible;
			examPanel.Visibility = Visibility.Hidden;
			startNewButton.IsEnabled = true;
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | View | startNewButton.IsEnabled = true");
			setTextBlockContent(statusLabel, "");
			calculateProcedureButton.Visibility = Visibility.Visible;
			startNewButton.Visibility = Visibility.Collapsed;
			if(myTableManager.getCurrentTableMode() != null) 
			{
				if(myConn.getTomographyProtocols(Convert.ToInt32(myTableManager.getCurrentTableMode())).Count() > 0) 
				{
					aprDisplayButton.Visibility = Visibility.Visible;
				}
				else
				{
					aprDisplayButton.Visibility = Visibility.Hidden;
				}		
			}
			
			// Reinit attributes
			overloadedFocal = null;
			myLastTomographyProtocols = null;
			forceUpdate = true;
		}
		
		/// <summary>
		/// Stops the worker from queuing further non-starting sends, then starts the exam for real
		/// with the same times-10 conversion the worker uses.
		/// </summary>
		private void startProcedure(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | startProcedure");
			hasToSendParameters = false;
			lock (parametersLock)
			{
				startExam(true, Convert.ToInt32(NbSlices), Convert.ToInt32(ScanAngle * 10), Convert.ToInt32(ScanSpeed * 10), Convert.ToInt32(StepInterval * 10), Convert.ToInt32(TOD * 10));
			}
		}
		
		public void newExam()
		{
			resetAll();
		}
		
		/// <summary>
		/// True when the tube position, divided by its unit factor, lies between -0.1 and 0.1
		/// inclusive; for example -0.05 counts as vertical and 0.2 does not.
		/// </summary>
		private Boolean isTubeVertical()
		{
			TablePositions positions = myTableManager.getCurrentTablePositions();
			
			return (positions.tube.axisPosition / positions.tube.unit.myMultiplyFactor <= 0.1 
			        && positions.tube.axisPosition / positions.tube.unit.myMultiplyFactor >= -0.1);
		}
		
		/// <summary>
		/// Turns the periodic sends back on, restores the form and forbids exam preparation before
		/// the two queued steps run in order through myProcess.
		/// </summary>
		private void resetAll()
		{
			hasToSendParameters = true;
			
			// Reinit the visuals
			resetVisuals();
			
			// Reinit component state (by forbidding movements and sending reinit refresh command)
			myTableManager.forbidExamsPrepPressTomo(true);
			Queue<PlatinumProcess.Execute> resetAll = new Queue<PlatinumProcess.Execute>();
			resetAll.Enqueue(delegate // if no APR cancelled or no more movements
			{
				// When this step starts a movement, the process waits for APR_CANCEL or APR_END,
				// which APRCancelled and APRSucceeded deliver through myProcessManager.
				myProcess.resetPossibleAnswers();
				myProcess.addPossibleAnswer(PlatinumIDs.Status.APR_CANCEL);
				myProcess.addPossibleAnswer(PlatinumIDs.Status.APR_END);

				// Without a stored column the tube is only set vertical when it is not already.
				// With a stored column the alignment targets that column if the column moved or
				// the tube is not vertical. Otherwise nothing moves and the process goes straight
				// on.
				if(!isTubeVertical() && lastColumnPosition == null) 
				{
					myTableManager.setVerticalAlignment();
				}
				else if((lastColumnPosition != null 
				    && myTableManager.getCurrentTablePositions().Column.axisPosition != lastColumnPosition.axisPosition) 
				   || (lastColumnPosition != null && !isTubeVertical()))
				{
					myTableManager.setVerticalAlignment(lastColumnPosition);
				}
				else 
				{
					myProcess.next(); // If no expected movement : -> to point 3
				}
			});
			// Second step: restricts tube and compression movements, then ends the process; the
			// completion callback passed below does nothing.
			resetAll.Enqueue(delegate 
			{
				// Allow normal movements
				MovementsForbidden nullForbidden = new MovementsForbidden();
				nullForbidden.tubeForbidden = true; // panel cannot move without compression
				nullForbidden.compressionForbidden = true; // cannot go down after APR
				myTableManager.forbidTableMovements(nullForbidden);
				myProcess.endOfProcess();
			});
			myProcess.executeCompositeCommands(resetAll, "resetAll (TomographyForm)", new PlatinumProcess.BoolExecute(delegate(Boolean cancelled) { }));
		}
		
		/// <summary>
		/// Always restores the form. With startNewExam false it also forgets the stored column and
		/// allows exam preparation again. cancelTomography is called only when a tomography is
		/// running.
		/// </summary>
		public void cancelExam(Boolean startNewExam)
		{
			resetVisuals();
			if(!startNewExam) 
			{ 
				lastColumnPosition = null;
				myTableManager.forbidExamsPrepPressTomo(false); 
			} 
			if(myTableManager.isTomographyRunning()) 
			{ 
				myTableManager.cancelTomography(startNewExam); 
			}
		}
		
		private void tomographyInformationReceived(Object sender, ObjectEventArgs<TomographyInformation> e)
		{
			// The slices are redrawn only when finishedSlices differs from the previous message,
			// so the first message never redraws. The information is copied before use. CurrentTOD
			// is the initial TOD plus finished slices times the interval, for example 100 + 2 × 5
			// = 110. A null isSetValid leaves the calculate button as it was.
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				// Update Tomography slices drawing
				Boolean redraw = false;
				if(lastTomographyInformation != null && lastTomographyInformation.finishedSlices != e.myParam.finishedSlices) 
				{
					redraw = true;
				}
				lastTomographyInformation = new TomographyInformation(e.myParam);
				
				CurrentTOD = lastTomographyInformation.initialTOD.axisPosition / lastTomographyInformation.initialTOD.unit.myMultiplyFactor +
				(lastTomographyInformation.finishedSlices * 
				       (lastTomographyInformation.sliceInterval.axisPosition / lastTomographyInformation.sliceInterval.unit.myMultiplyFactor)); // Same unit as defined in the PLC
				
				
				if(e.myParam.isSetValid != null) 
				{
					calculateProcedureButton.IsEnabled = Convert.ToBoolean(e.myParam.isSetValid);
					Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | calculateProcedureButton.IsEnabled="+calculateProcedureButton.IsEnabled);
				}
				
				if(redraw) 
				{ 
					updateTomographySchematics();
				}
			}));
		}
		
		/// <summary>
		/// Selects the configured default patient unless the setting is "NONE." It then stores the
		/// protocol and arms forceUpdate so the APR's angle rebuilds the scan times. Finally it
		/// applies the APR for that patient and shows the main form.
		/// </summary>
		public void loadTomographyProtocol(Protocol p)
		{
			if(!myApp.settings.defaultPatient.Equals("NONE"))
			{
				patientSelector.selectById(myApp.settings.defaultPatient);
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | View | patientSelector.selectById("+myApp.settings.defaultPatient+")");
			}
			myLastTomographyProtocols = p;
			forceUpdate = true;
			patientCorpulenceSelected();
			displayBodyParts_Click(this, new RoutedEventArgs());
		}
		
		private void patientCorpulenceSelected()
		{
			// Does nothing without a live connection. Every APR of every protocol setting is
			// checked against the selected patient type, and the last match wins. Nothing is
			// applied when no APR matches or its nbScans is null.
			if(myConn.isConnected)
			{
				HashSet<APRProtocol> settings = myConn.getProtocolSettings(myLastTomographyProtocols);

				// fetch the good APR depending on the patient type
				GeneratorAPR bilt = null;
				foreach(APRProtocol currentProto in settings) 
				{
					foreach(APR currentAPR in currentProto.settings) 
					{
						if(patientSelector.Selection.myId.Equals(currentAPR.patientType)) 
						{
							bilt = new GeneratorAPR(currentAPR, myLastTomographyProtocols.myContext);
						}
					}
				}
			
				// Update TOD
				if(bilt != null && bilt.nbScans != null)
				{
					// Held so a queued startExam never sends a half-applied APR. Slices and
					// interval are taken only outside Tomosynthesis mode, which keeps its own
					// slice settings. Angle and speed change only if the lists offer them. Speed
					// is the scan length over its unit factor and 1000, rounded to one decimal,
					// for example 2540 gives 2.5.
					lock (parametersLock)
					{
						overloadedFocal = bilt.tomofocal;
						TOD = Convert.ToUInt16(bilt.initialTOD.axisPosition/bilt.initialTOD.unit.myMultiplyFactor);
						if(myTableManager.getCurrentTableMode() != PlatinumIDs.PlatinumModes.Tomosynthesis) 
						{
							NbSlices = Convert.ToUInt16(bilt.nbScans);
							StepInterval = Convert.ToUInt16(bilt.scanInterval.axisPosition/bilt.scanInterval.unit.myMultiplyFactor);
						}
						UInt16 angle = Convert.ToUInt16(bilt.scanAngle.axisPosition/bilt.scanAngle.unit.myMultiplyFactor);
						if(scanAngles.selectElement(angle))
						{
							ScanAngle = scanAngles.getCurrent();
						}
						Double speed = Math.Round(bilt.scanLength.axisPosition/bilt.scanLength.unit.myMultiplyFactor/1000,1);
						if(scanTimes.selectElement(speed))
						{
							ScanSpeed = scanTimes.getCurrent();
						}
						CurrentTOD = bilt.initialTOD.axisPosition/bilt.initialTOD.unit.myMultiplyFactor;
					}
					// A table configuration with no tube value, a non-zero tube value or direct
					// mode clears tableAPRid before the APR is passed on; an unknown id leaves it
					// as it is.
					if(!String.IsNullOrEmpty(bilt.tableAPRid)) 
					{
						TableConfiguration tableAPR = myConn.getTableAPRByID(bilt.tableAPRid);
						if(tableAPR != null) 
						{ 
							if(tableAPR.tube == null || tableAPR.tube != 0 || tableAPR.directMode) // No table APR 
							{ 
								// Deactivate buttons
								bilt.tableAPRid = null;
							};
						}
					}
				
					// New APR created
					if(RestoreAPR != null) { RestoreAPR(0, new ObjectEventArgs<GeneratorAPR>(bilt)); }
				}
			}
		}
		
		/// <summary>
		/// False only while a multi-slice exam is between its first finished slice and its end; for
		/// example 3 slices with 1 finished gives false, while a single-slice exam or no
		/// information yet gives true.
		/// </summary>
		public Boolean canCancelImmediatly()
		{
			Boolean canCancel = true;
			if(lastTomographyInformation != null && lastTomographyInformation.numberOfSlices > 1 && lastTomographyInformation.finishedSlices > 0) 
			{
				canCancel = false; // Between first and last slice
			}
			return canCancel;
		}
		
		private void APRCancelled(Object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				myProcessManager.newAnswerReceived(PlatinumIDs.Status.APR_CANCEL, true);
			}));
		}
		
		/// <summary>
		/// A false result is passed to the process as APR_CANCEL, the same answer APRCancelled
		/// gives.
		/// </summary>
		private void APRSucceeded(Object sender, BoolEventArgs e)
		{
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				if(e.myParam)
				{ 
					myProcessManager.newAnswerReceived(PlatinumIDs.Status.APR_END, true);
				}
				else
				{
					myProcessManager.newAnswerReceived(PlatinumIDs.Status.APR_CANCEL, true);
				}
			}));        
		}
		
		private void tableMoved(Object sender, HashSetArgs<AxisPositions> e)
		{
			// While an APR focal is loaded, table moves leave the scan times alone. Otherwise they
			// are rebuilt only when the focal axis value changed since the last rebuild, using the
			// current angle and TOD.
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				TablePositions ps = myTableManager.getCurrentTablePositions();
				
				if(overloadedFocal == null) 
				{
					if(lastFocalPosition != ps.focal.axisPosition)
					{
						scanTimes = PlatinumTools.getScanTimes(ScanAngle, Convert.ToUInt16(Math.Round(ps.focal.axisPosition/ps.focal.unit.myMultiplyFactor)), TOD);
						scanTimesUpdated();
						lastFocalPosition = ps.focal.axisPosition;
					}
				}
			}));
		}
		
		private void updateTomographySchematics()
		{
			if(lastTomographyInformation != null) 
			{
				try
				{
					// Draw sleices
					Int32 sliceInterval = Convert.ToInt32((Math.Round((panel.Y1 - maxSliceHeight) / NbSlices, 0)));
					// The previous slice lines are removed from the canvas before new ones are
					// created, so redraws do not stack lines.
					foreach(SliceLine line in mySlicesLines) 
					{
						examPanel.Children.Remove(line.line);
					}
					mySlicesLines.Clear();
					for(UInt32 i = 1; i <= NbSlices; i++) 
					{
						Int32 lineHeight = Convert.ToInt32(panel.Y1 - (i*sliceInterval));
						Line line2add = new Line();
						line2add.Y1 = lineHeight;
						line2add.Y2 = lineHeight;
						line2add.X1 = 10;
						line2add.X2 = 380;
						line2add.SetResourceReference(Line.StrokeProperty, "tomoLinesDynamic");
						line2add.StrokeThickness = 3;
						mySlicesLines.AddLast(new SliceLine(line2add, i));
						examPanel.Children.Add(line2add);
					}
					// Update Current line
					foreach (SliceLine line in mySlicesLines) 
					{
						// The current slice line is drawn solid across the full width. The two
						// angle lines run from their start points through the panel centre at that
						// height, and FY gives the X placed at height 300. Every other line is
						// dashed 4-2 and ends at 310.
						if(line.lineIndex == (lastTomographyInformation.finishedSlices+1)) // Reason : finishedSlices starts at 0
						{
							line.line.StrokeDashArray = null;
							line.line.X2 = 380;
							Point point2 = new Point(beginAngle.X1, beginAngle.Y1);
							Point point3 = new Point(endAngle.X1, endAngle.Y1);
							Double tomoWidth = Math.Abs(panel.X2-panel.X1)/2;
							Point tomoCenter = new Point(panel.X1+tomoWidth, line.line.Y1);
							LineEquation leftLine = new LineEquation(point2, tomoCenter);
							LineEquation rightLine = new LineEquation(point3, tomoCenter);
							Double detectorHeight = 300;
							Point crossPointLeft = new Point(leftLine.FY(detectorHeight), detectorHeight);
							Point crossPointRight = new Point(rightLine.FY(detectorHeight), detectorHeight);
							
							CubicEase animationInOut = new CubicEase();
							animationInOut.EasingMode = EasingMode.EaseInOut;
							
							// With animations on, all moves run together in one storyboard over
							// one second with a cubic ease in and out. Without animations the same
							// positions are set directly. Either way todLine moves 10 from its
							// current X, so each redraw shifts it another 10.
							if(Convert.ToBoolean(myApp.settings.ShowAnimations)) 
							{
								DoubleAnimation currentCanvasAnimation = new DoubleAnimation(line.line.Y1, new Duration(new TimeSpan(0, 0, 1)));
								currentCanvasAnimation.EasingFunction = animationInOut;
								Double tomosBottom = panel.Y1-(panel.StrokeThickness/2);
								Double currentAmpl = Math.Abs(line.line.Y1-tomosBottom)/2;
								Double currentCanvasLabel = tomosBottom - currentAmpl;
								DoubleAnimation currentCanvasLabelAnimation = new DoubleAnimation((currentCanvasLabel-(currentTODLabel.ActualHeight/2)), new Duration(new TimeSpan(0, 0, 1)));
								currentCanvasLabelAnimation.EasingFunction = animationInOut;
								DoubleAnimation currentCanvasX1Animation;
								DoubleAnimation currentCanvasX2Animation;
								DoubleAnimation currentCanvasLabelX1;
								if(todLine.X2 >= 330) 
								{
									currentCanvasX1Animation = new DoubleAnimation(todLine.X1-10, new Duration(new TimeSpan(0, 0, 1)));
									currentCanvasX1Animation.EasingFunction = animationInOut;
									currentCanvasX2Animation = new DoubleAnimation(todLine.X2-10, new Duration(new TimeSpan(0, 0, 1)));
									currentCanvasX2Animation.EasingFunction = animationInOut;
									currentCanvasLabelX1 = new DoubleAnimation(todLine.X1-5, new Duration(new TimeSpan(0, 0, 1)));
									currentCanvasLabelX1.EasingFunction = animationInOut;
								}
								else
								{
									currentCanvasX1Animation = new DoubleAnimation(todLine.X1+10, new Duration(new TimeSpan(0, 0, 1)));
									currentCanvasX1Animation.EasingFunction = animationInOut;
									currentCanvasX2Animation = new DoubleAnimation(todLine.X2+10, new Duration(new TimeSpan(0, 0, 1)));
									currentCanvasX2Animation.EasingFunction = animationInOut;
									currentCanvasLabelX1 = new DoubleAnimation(todLine.X1+15, new Duration(new TimeSpan(0, 0, 1)));
									currentCanvasLabelX1.EasingFunction = animationInOut;
								}
								DoubleAnimation angleLeftAnimation = new DoubleAnimation(crossPointLeft.X, new Duration(new TimeSpan(0, 0, 1)));
								angleLeftAnimation.EasingFunction = animationInOut;
								DoubleAnimation angleRightAnimation = new DoubleAnimation(crossPointRight.X, new Duration(new TimeSpan(0, 0, 1)));
								angleRightAnimation.EasingFunction = animationInOut;
								
								Storyboard.SetTargetName(currentCanvasAnimation, todLine.Name);
								Storyboard.SetTargetProperty(currentCanvasAnimation, new PropertyPath(Arrow.Y1Property));
								
								Storyboard.SetTargetName(currentCanvasX1Animation, todLine.Name);
								Storyboard.SetTargetProperty(currentCanvasX1Animation, new PropertyPath(Arrow.X1Property));
								
								Storyboard.SetTargetName(currentCanvasX2Animation, todLine.Name);
								Storyboard.SetTargetProperty(currentCanvasX2Animation, new PropertyPath(Arrow.X2Property));
								
								Storyboard.SetTargetName(angleLeftAnimation, beginAngle.Name);
								Storyboard.SetTargetProperty(angleLeftAnimation, new PropertyPath(Line.X2Property));
								
								Storyboard.SetTargetName(angleRightAnimation, endAngle.Name);
								Storyboard.SetTargetProperty(angleRightAnimation, new PropertyPath(Line.X2Property));
								
								Storyboard.SetTargetName(currentCanvasLabelX1, currentTODLabel.Name);
								Storyboard.SetTargetProperty(currentCanvasLabelX1, new PropertyPath("(Canvas.Left)"));
								
								Storyboard.SetTargetName(currentCanvasLabelAnimation, currentTODLabel.Name);
								Storyboard.SetTargetProperty(currentCanvasLabelAnimation, new PropertyPath("(Canvas.Top)"));
								
								Storyboard storyboard = new Storyboard();
								storyboard.Children.Add(currentCanvasAnimation);
								storyboard.Children.Add(currentCanvasX1Animation);
								storyboard.Children.Add(currentCanvasX2Animation);
								storyboard.Children.Add(currentCanvasLabelX1);
								storyboard.Children.Add(currentCanvasLabelAnimation);
								storyboard.Children.Add(angleLeftAnimation);
								storyboard.Children.Add(angleRightAnimation);
								storyboard.Begin(todLine);
							}
							else 
							{
								todLine.Y1 = line.line.Y1;
								if(todLine.X2 >= 330) 
								{
									todLine.X1 -= 10;
									todLine.X2 -= 10; // If vertical mode, right side of the panel, we need to move the line 10 pixels back for the panel to hide it
									currentTODLabel.SetValue(Canvas.LeftProperty, todLine.X1 + 10);
								}
								else
								{
									todLine.X1 += 10;
									todLine.X2 += 10;
									currentTODLabel.SetValue(Canvas.LeftProperty, todLine.X1 + 10);
								}
								Double tomosBottom = panel.Y1-(panel.StrokeThickness/2);
								Double currentAmpl = Math.Abs(line.line.Y1-tomosBottom)/2;
								Double currentCanvasLabel = tomosBottom - currentAmpl;
								currentTODLabel.SetValue(Canvas.TopProperty, currentCanvasLabel - todFieldVal.ActualHeight);
								beginAngle.X2 = crossPointLeft.X;
								endAngle.X2 = crossPointRight.X;
							}							
						}
						else
						{
							DoubleCollection myCollection = new DoubleCollection();
							myCollection.Add(4);
							myCollection.Add(2);
							line.line.StrokeDashArray = myCollection;
							line.line.X2 = 310;
						}
					}
				}
				catch(Exception exception) 
				{
					myLogs.addLogEntry("Unable to handle tomography drawings - "+PlatinumTools.getEntireExceptionMessage(exception), EventTypes.error);
				}
			}
		}
		
		private void tomographyStarted(Object sender, EventArgs e)
		{
			// Switches to the exam view, shows the radiography prompt and disables the new-exam
			// button until newExamAvailable enables it again.
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				// Update Tomography slices drawing
				updateTomographySchematics();
				
				// Update layout
				calculateProcedureButton.Visibility = Visibility.Collapsed;
				startNewButton.Visibility = Visibility.Visible;
				aprDisplayButton.Visibility = Visibility.Hidden;
				setTextBlockContent(statusLabel, myApp.myLanguageSettings.traductions.tomoRADNeeded);
				formPanel.Visibility = Visibility.Hidden;
				examPanel.Visibility = Visibility.Visible;
				// Cannot click until termination
				startNewButton.IsEnabled = false;
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | View | startNewButton.IsEnabled = false");
			}));        
		}
		
		private void newExamAvailable(Object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				startNewButton.IsEnabled = true; // More clics are now allowed -> activate button again
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | View | startNewButton.IsEnabled = true (newExamAvailable)");
			}));        
		}
		
		private void tomographyCancelled(Object sender, EventArgs e)
		{
			// The end of a tomography, reported by TomographyEnded, resets the page and realigns
			// the table through resetAll.
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				resetAll();
			}));        
		}
		
		private void resetProcess(Object sender, EventArgs e)
		{
			// Uses Dispatcher.Invoke, so the raising thread waits until the running process has
			// been ended on the UI thread.
			Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				myProcessManager.endOfProcess(true);
			}));        
		}
		
		private void disableNewExams(Object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Normal, new Refresh(
			() => {
				startNewButton.IsEnabled = false;
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | View | startNewButton.IsEnabled = false (disableNewExams)");
			}));        
		}

		/// <summary>
		/// Takes values already converted for the table and starts the exam directly, after
		/// stopping the periodic sends like startProcedure does.
		/// </summary>
		public void TESTS_startExam(Int32 NbSlices, Int32 ScanAngle, Int32 ScanSpeed, Int32 StepInterval, Int32 TOD, UnitValue focalValue)
		{
			hasToSendParameters = false;
			lock (parametersLock)
			{
				startExam(true, NbSlices, ScanAngle, ScanSpeed, StepInterval, TOD);
			}
		}
		
		/// <summary>
		/// Launchs a tomography exam. If launched from biltsend, the argument start is false and the exam type is ignored.
		/// In this case, the params are to be updated as the panel is moving.
		/// </summary>
		private void startExam(Boolean start, Int32 NbSlicesConverted, Int32 ScanAngleConverted, Int32 ScanSpeedConverted, 
		                       Int32 StepIntervalConverted, Int32 TODConverted)
		{
			// Nothing is sent while todField holds text that fails its binding validation. A real
			// start records the column position for resetAll. Exam type, metal flag and slice
			// thickness in mm are filled only in Tomosynthesis mode and stay null otherwise. The
			// focal is the APR focal when one is loaded, else the live table focal.
			if(!todField.GetBindingExpression(TextBox.TextProperty).HasError) 
			{
				if(start) { lastColumnPosition = new AxisPositions(myTableManager.getCurrentTablePositions().Column); }
				Int32? imageType = null;
				Boolean? hasMetal = null;
				UnitValue thickness = null;
				if(myTableManager.getCurrentTableMode() == PlatinumIDs.PlatinumModes.Tomosynthesis) 
				{
					PlatinumComboBoxItem<int> examtypeItem = (PlatinumComboBoxItem<int>)examTypeCombo.SelectedItem;
					imageType = examtypeItem.AttachedObject;
					hasMetal = Convert.ToBoolean(HasMetal);
					thickness = new UnitValue(Convert.ToDouble(sliceThicknessField.Current), Units.Instance.mm);
				}
				if(overloadedFocal != null) 
				{
					myTableManager.startTomographyExam(NbSlicesConverted, ScanAngleConverted, ScanSpeedConverted,
					                                   StepIntervalConverted, TODConverted, overloadedFocal, start,
					                                   imageType, hasMetal, thickness);
				}
				else 
				{
					AxisPositions focal = myTableManager.getCurrentTablePositions().focal;
					myTableManager.startTomographyExam(NbSlicesConverted, ScanAngleConverted, ScanSpeedConverted,
					                                   StepIntervalConverted, TODConverted, focal, start,
					                                   imageType, hasMetal, thickness);
				}
			}
		}

		private void speedDecrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | speedDecrease");
			lock (parametersLock)
			{
				// Moves one place in the scan time list; at either end the move fails and
				// ScanSpeed keeps its value.
				if(scanTimes.movePrevious()) 
				{ 
					ScanSpeed = scanTimes.getCurrent();
				}
			}
		}
		
		private void speedIncrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | speedIncrease");
			lock (parametersLock)
			{
				if(scanTimes.moveNext()) 
				{ 
					ScanSpeed = scanTimes.getCurrent();
				}
			}
		}
		
		private void thicknessIncrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | thicknessIncrease");
			// Steps the thickness by 10 within 10 to 1000; the bound is checked before the step,
			// so for example 990 goes to 1000 and then stops.
			if(sliceThicknessField.Current < 1000)
			{ 
				sliceThicknessField.Current =  Convert.ToDouble(Math.Round((Convert.ToDouble(sliceThicknessField.Current) + 10.0)));
			}
		}
		
		private void thicknessDecrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | thicknessDecrease");
			if(sliceThicknessField.Current > 10)
			{ 
				sliceThicknessField.Current =  Convert.ToDouble(Math.Round((Convert.ToDouble(sliceThicknessField.Current) - 10.0)));
			}
		}
		
		private void intervalIncrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | intervalIncrease");
			lock (parametersLock)
			{
				// The arithmetic is done in Int32, so the bounds checks cannot wrap around the
				// UInt16 range; single steps reach exactly 1 and 200.
				if(StepInterval < maxStepInterval) { StepInterval += 1; }
			}
		}
		
		private void intervalDecrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | intervalDecrease");
			lock (parametersLock)
			{
				if(StepInterval > 1) { StepInterval -= 1; }
			}
		}
		
		private void intervalFastIncrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | intervalFastIncrease");
			lock (parametersLock)
			{
				// A fast step is skipped when it would leave 1 to 200, for example from 199 only a
				// single step can reach 200, and from 2 a fast decrease is refused because 0 is
				// below 1.
				if(StepInterval+2 <= maxStepInterval) { StepInterval += 2; }
			}
		}
		
		private void intervalFastDecrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | intervalFastDecrease");
			lock (parametersLock)
			{
				if(StepInterval-2 >= 1) { StepInterval -= 2; }
			}
		}
		
		private void sliceIncrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | sliceIncrease");
			lock (parametersLock)
			{
				// Keeps the slice count between 1 and maxNbSlices; each change also updates the
				// interval field through the NbSlices setter.
				if(NbSlices < maxNbSlices) { NbSlices += 1; }
			}
		}
		
		private void sliceDecrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | sliceDecrease");
			lock (parametersLock)
			{
				if(NbSlices > 1) { NbSlices -= 1; }
			}
		}
		
		private void angleIncrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | angleIncrease");
			lock (parametersLock)
			{
				if(scanAngles.moveNext()) { ScanAngle = scanAngles.getCurrent(); }
			}
		}
		
		private void angleDecrease(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | angleDecrease");
			lock (parametersLock)
			{
				if(scanAngles.movePrevious()) { ScanAngle = scanAngles.getCurrent(); }
			}
		}
		
		private void angleIncreaseFast(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | angleIncreaseFast");
			lock (parametersLock)
			{
				// Two single steps, the second only if the first moved; each accepted angle
				// rebuilds the scan times, so the speed can change twice.
				if(scanAngles.moveNext()) 
				{ 
					ScanAngle = scanAngles.getCurrent();
					if(scanAngles.moveNext()) { ScanAngle = scanAngles.getCurrent(); }
				}
			}
		}
		
		private void angleDecreaseFast(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | angleDecreaseFast");
			lock (parametersLock)
			{
				if(scanAngles.movePrevious()) 
				{ 
					ScanAngle = scanAngles.getCurrent();
					if(scanAngles.movePrevious()) { ScanAngle = scanAngles.getCurrent(); }
				}
			}
		}
		
		private void updateScanTimes()
		{
			// Rebuilds the scan times from the angle, the rounded focal (the APR focal when
			// loaded, otherwise the live one) and TOD, then brings ScanSpeed back in range.
			if(overloadedFocal != null) 
			{
				scanTimes = PlatinumTools.getScanTimes(ScanAngle, Convert.ToUInt16(Math.Round(overloadedFocal.axisPosition/overloadedFocal.unit.myMultiplyFactor)), TOD);
			}
			else 
			{
				AxisPositions focal = myTableManager.getCurrentTablePositions().focal;
				scanTimes = PlatinumTools.getScanTimes(ScanAngle, Convert.ToUInt16(Math.Round(focal.axisPosition/focal.unit.myMultiplyFactor)), TOD);
			}
			scanTimesUpdated();
		}
		
		private void updateScanAngles()
		{
			// In tomo status the angles depend on speed, focal and TOD. In tomosynthesis status
			// the fixed list is used. Any other status keeps the current list, which is then
			// checked against ScanAngle.
			if(myTableManager.currentMoverStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomoStatus) 
			{
				if(overloadedFocal != null) 
				{
					scanAngles = PlatinumTools.getScanAngles(ScanSpeed, Convert.ToUInt16(Math.Round(overloadedFocal.axisPosition/overloadedFocal.unit.myMultiplyFactor)), TOD);
				}
				else 
				{
					AxisPositions focal = myTableManager.getCurrentTablePositions().focal;
					scanAngles = PlatinumTools.getScanAngles(ScanSpeed, Convert.ToUInt16(Math.Round(focal.axisPosition/focal.unit.myMultiplyFactor)), TOD);
				}
			}
			else if(myTableManager.currentMoverStatus == BELVEVEXProtocol.SetMoVerStatus.MoVerTomosynthesisStatus) 
			{
				scanAngles = PlatinumTools.getScanAngles();
			}
			scanAnglesUpdated();
		}
		
		private void fieldClicked(Object sender, MouseButtonEventArgs e)
		{
			// Opens a modal fill window for the clicked field; the handler casts its sender to
			// TextBox, so it only suits TextBox controls.
			TextBox field = (TextBox) sender;
			TextBoxFillWindow myPopup = new TextBoxFillWindow(field, true, false);
			myPopup.ShowDialog();
		}
		
		private void startNewButton_Click(Object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | startNewButton_Click");
			Boolean process = false;
			// When canCancelImmediatly is false, a Yes/No warning is shown through
			// PopupWindowsManager and its Yes result sets process; otherwise process is set
			// directly. cancelTomography(true) runs only if process is true when it is checked.
			if(!canCancelImmediatly())
			{
				ErrorWindow warning = new ErrorWindow(ErrorWindow.Buttons.YesNo, ErrorWindow.Icons.Attention, myApp.myLanguageSettings.traductions.tomographyWorkstationChange, myApp.myLanguageSettings.traductions.tomographyRunning, ErrorWindow.PopupKinds.Modal);
				warning.ResultAvailable += delegate(Object win, IntEventArgs result)
				{
					if(result.myParam == ErrorWindow.Results.Yes) 
					{
						process = true; // if its possible to cancel it goes else the warning appears just before the new APR, which is not cool
					}
				};
				PopupWindowsManager.Instance.displayWindow(warning);
			}
			else 
			{
				process = true;
			}
			if(process)
			{
				myTableManager.cancelTomography(true);
			}
		}
		
		/// <summary>
		/// Used to communicate with other pages. Argument is a String containing the id.
		/// </summary>
		private void patientChangeQuery(Object sender, RoutedEventArgs e)
		{
			// The routed arguments are cast to StringEventArgs carrying the patient id; that
			// patient is selected and the APR of the current protocol is applied again for it.
			StringEventArgs args = ((Object) e) as StringEventArgs;
			String argsAdjusted = args.myParam;
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | patientChangeQuery("+argsAdjusted+")");

			patientSelector.selectById(argsAdjusted);
			patientCorpulenceSelected();
		}
		
		private void tomoProceduresDisplay(Object sender, RoutedEventArgs e)
		{
			// The protocol list is filled and shown only with a live connection, a known table
			// mode and at least one protocol; otherwise the view does not change.
			if(myConn.isConnected) 
			{
				if(myTableManager.getCurrentTableMode() != null) 
				{
					Protocols tomographyProtocols = myConn.getTomographyProtocols(Convert.ToInt32(myTableManager.getCurrentTableMode()));
					if(tomographyProtocols.Count() > 0) 
					{
						protocolsList.fill<Protocol>(tomographyProtocols);
						protocolsGrid.Visibility = Visibility.Visible;
						mainGrid.Visibility = Visibility.Hidden;
					}
				}
			}
		}
		
		private void protocolSelected(Object sender, ObjectEventArgs<ScrollObject> e)
		{
			// Records the clicked item as the list selection; protocols of any table mode other
			// than Tomography or Tomosynthesis are logged but not passed on.
			protocolsList.Selection = e.myParam;
			ScrollObject selection = protocolsList.Selection;
			if(selection != null)
			{
				Protocol protocol = selection.myObject as Protocol;
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | TomographyForm | Control | protocolSelected("+protocol.myId+")");
				if(protocol.myContext.tableMode == PlatinumIDs.PlatinumModes.Tomography
				  || protocol.myContext.tableMode == PlatinumIDs.PlatinumModes.Tomosynthesis) // Tomography
				{
					if(RestoreTomographyAPR != null) { RestoreTomographyAPR(this, new ObjectEventArgs<Protocol>(protocol)); }
				}
			}
		}

		private void todField_TextChanged(Object sender, TextChangedEventArgs e)
		{
			// The scan times are rebuilt only for text that passes the binding's validation, so
			// invalid TOD input never changes the lists.
			if(!todField.GetBindingExpression(TextBox.TextProperty).HasError) 
			{
				updateScanTimes();
			}
		}
		
		#endregion
	}
}
