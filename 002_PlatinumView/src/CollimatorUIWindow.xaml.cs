#region Namespaces

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

#endregion

namespace PlatinumView
{
	/// <summary>
	/// Interaction logic for CollimatorUIWindow.xaml
	/// </summary>
	public partial class CollimatorUIWindow : Window, INotifyPropertyChanged, IDisposable
	{
		#region Layout class
		#region Attributes

		/// <summary>
		/// Milliseconds given to startProcessTimeout when directModeTimerElapsed loads the
		/// direct-mode context; the same value is quoted in the timeout log of that process.
		/// </summary>
		private uint directModeSwitchTimeout = 10000;
		/// <summary>
		/// DPI passed to both RenderTargetBitmap snapshots taken during a rotation; at 96 one
		/// bitmap pixel equals one device-independent unit, so a snapshot's size matches
		/// rootParent's ActualWidth and ActualHeight.
		/// </summary>
		private int screenDPI = 96;
		/// <summary>
		/// Short side of the layout: width of the scroll viewer, locker and stack panels at 0 and
		/// 180 degrees, and their height at 90 degrees.
		/// </summary>
		private const int layoutWidth = 440;
		private const int layoutHeight = 370;
		/// <summary>
		/// Width of the scroll viewer, locker and stack panels at 90 degrees; at 0 and 180 degrees
		/// it also sets the separator width, 330 - 30 = 300.
		/// </summary>
		private const int horizontalLayoutWidth = 330;
		/// <summary>
		/// Long side of mainLayout: 680 wide by 440 high at 90 degrees, 440 wide by 680 high at 0
		/// and 180 degrees, set by readyForLoad and initializeRotation.
		/// </summary>
		private const int mainLayoutWidth = 680;

		/// <summary>
		/// False from a preview press on the container until the left button is released there;
		/// scrollMouseMoved drags only while it is false.
		/// </summary>
		private bool mouseReleased = true;
		/// <summary>
		/// Cleared while an anchor or lock slide animates and set again by slideCompleted,
		/// lockerSlideCompleted or the anchorSlide failure path; presses made while it is false
		/// record no origin, so their drags are ignored, and rotationAnalysis defers any rotation
		/// instead of starting it.
		/// </summary>
		private bool canScroll = true;
		/// <summary>
		/// Screen position where the current scroll drag started; scrollMouseMoved measures the
		/// vertical movement from here.
		/// </summary>
		private System.Windows.Point originPoint;
		/// <summary>
		/// Last tilt value after dividing by the axis unit factor; kept so a deferred rotation can
		/// be decided again from slideCompleted or rotationCompleted without waiting for the next
		/// table event.
		/// </summary>
		private double lastTiltingValue;
		/// <summary>
		/// Screen position where the current drag on the locker started.
		/// </summary>
		private System.Windows.Point originLockerPoint;
		/// <summary>
		/// Set when rotationAnalysis wants a different angle but a press, a slide or a rotation is
		/// in progress; slideCompleted and rotationCompleted clear it and rerun rotationAnalysis
		/// with lastTiltingValue.
		/// </summary>
		private bool delayRotate;
		/// <summary>
		/// Scroll offsets at press start; null means the current press may not drag, either because
		/// it began while canScroll was false or because a slide completed since. scrollMouseMoved
		/// needs both to be non-null.
		/// </summary>
		private double? originHorizontalOffset = null;
		private double? originVerticalOffset = null;
		/// <summary>
		/// Locker offset at press start, with the same null rule as the scroll origins;
		/// lockerMouseMoved needs it to be non-null.
		/// </summary>
		private double? originLockHorizontalOffset = null;
		/// <summary>
		/// True while the lock grid covers the controls; the constructor starts locked,
		/// lockControls sets it, and lockerSlideCompleted clears it only when the locker ends at
		/// its open end. startLockTimer does nothing while it is true.
		/// </summary>
		private bool isGUILocked;
		/// <summary>
		/// Raw grid support position and grid type from the table service; updateGridStatus
		/// combines them with the machine type to build the GridStatus text.
		/// </summary>
		private int gridSupportStatus;
		private int gridFormatType;
		/// <summary>
		/// True between a press anywhere in the window and its release or the mouse leaving the
		/// window; rotationAnalysis defers rotations while it is true, so the layout never turns
		/// under a finger.
		/// </summary>
		private bool isPressing;
		#endregion
		#region Constructor

		/// <summary>
		/// Order matters: the controls must exist before they are wired, subscriptions come before
		/// the state is read so later changes are caught, and the synchrone_ calls at the end fill
		/// the selectors and create the lock timer.
		/// </summary>
		public CollimatorUIWindow()
		{
			// Every named element used below, such as the selectors, tubeWidget and locker, is
			// created here, so nothing that touches them may run before this call.
			InitializeComponent();

			// Each of the three watchdogs is one-shot with a two-second interval;
			// containerSecurity, anchorLockerSecurity and mainLayoutSecurity restart them whenever
			// an element is disabled for an animation, and the Elapsed handlers re-enable that
			// element if it is still disabled.
			containerTimer.AutoReset = false;
			containerTimer.Interval = 2000;
			containerTimer.Elapsed += containerTimerElapsed;

			anchorLockerTimer.AutoReset = false;
			anchorLockerTimer.Interval = 2000;
			anchorLockerTimer.Elapsed += anchorLockerTimerElapsed;

			mainLayoutTimer.AutoReset = false;
			mainLayoutTimer.Interval = 2000;
			mainLayoutTimer.Elapsed += mainLayoutTimerElapsed;

			// The five availability sets are copied once from the main window's page into
			// dependency properties that the XAML can bind to.
			AvailabilityParameters availabilityParams = ((Window1)myApp.MainWindow).myMainPage.getWidgetsVisibility();
			MaAvailability = availabilityParams.MaAvailability;
			MasAvailability = availabilityParams.MasAvailability;
			MaVisibility = availabilityParams.MaVisibility;
			MsAvailability = availabilityParams.MsAvailability;
			MsMasVisibility = availabilityParams.MsMasVisibility;
			
			// Attribution des rôles
			this.KeyDown += KeyboardPress;
			this.KeyUp += KeyboardRelease;
			// A settings change runs three handlers: language, lock timer and sizes; filter
			// resources from the database; and the iris and filter visibility. A visuals change
			// runs only the last of these.
			this.myApp.VisualsChanged += widgetsDependance_Visuals_Settings;
			this.myApp.SettingsChanged += widgetsDependance_Settings;
			this.myApp.SettingsChanged += widgetsDependance_Settings_BDDConnection;
			this.myApp.SettingsChanged += widgetsDependance_Visuals_Settings;
			// DatabaseFound rebuilds the connection and everything read through it;
			// DatabaseContentChanged only recomputes TrackingSwitchAllowed.
			this.myApp.DatabaseFound += widgetsDependance_BDDConnection;
			this.myApp.DatabaseContentChanged += widgetsDependance_BDDContent;
			this.myTableManager.SocketConnexionEstablished += socketConnexionEstablished;
			this.myTableManager.SocketConnexionFailed += socketConnexionFailed;
			// SocketIsOpening uses the failure handler, so TableReady drops to false while the
			// socket reopens and returns to true only on SocketConnexionEstablished.
			this.myTableManager.SocketIsOpening += socketConnexionFailed;
			this.myTableManager.TableAxisMoved += tableAxisMoved;
			this.myTableManager.CollimatorFilterChanged += collimatorFilterChanged;
			this.myTableManager.CollimatorLightEvent += collimatorLighted;
			this.myTableManager.GridStatusEvent += gridStatusChanged;
			this.myTableManager.CassetteInformationReceived += CassetteInformationReceived;
			this.myTableManager.EmergencyButtonState += emergencyButtonStateReceived;
			this.myTableManager.DirectModeInputActivated += directModeInputReceived;
			this.myTableManager.TableAligned += tableAligned;
			// A prep press from the table sets graphyXR, which the XAML can bind to.
			this.myTableManager.PrepPressed += lockGraphyParameters;
			this.myTableManager.ContextLoadedEvent += contextIsLoaded;
			this.myTableManager.MovementsInhibited += jogsRestricted;
			// Correspondance-table events refresh the exposure selector, the displayed radio
			// parameters and the workstation ID used by the direct-mode switch.
			this.myCorrespondanceTables.SelectablesUpdated += widgetsDependance_CorrespondanceTables;
			this.myCorrespondanceTables.RadioParametersUpdated += radioUpdatesReceived;
			this.myCorrespondanceTables.SystemParametersUpdated += systemUpdatesReceived;

			// Récupération de l'espace listener de la base de données
			var myDatabaseConnection = DatabaseManager.Instance;

			// Déclaration des propriétés connues du client
			TableReady = this.myTableManager.isProcessConnectionInitiated();
			// The current state is read from the services directly so the page is right before any
			// event arrives; InDirectMode is the negation of areAxisAligned, the same rule
			// tableAligned applies later.
			SuspensionEmergency = this.myTableManager.suspensionUsed;
			EmergencyButton = myTableManager.emergencyButtonPressed;
			InDirectMode = !myTableManager.areAxisAligned();
			collimatorLightSwitch.IsChecked = myTableManager.lightStatus;
			// The forbidden-movement set may be null before the table first reports it; the tube
			// widget flags and IrisEnabled are then left as they are until jogsRestricted fires.
			if (this.myTableManager.myForbiddenMovements != null)
			{
				tubeWidget.TubeEnabled = !this.myTableManager.myForbiddenMovements.tubeForbidden;
				tubeWidget.ColumnEnabled = !this.myTableManager.myForbiddenMovements.columnForbidden;
				tubeWidget.LifterEnabled = !this.myTableManager.myForbiddenMovements.lifterForbidden;
				tubeWidget.FocalEnabled = !this.myTableManager.myForbiddenMovements.focalForbidden;
				IrisEnabled = !this.myTableManager.myForbiddenMovements.irisForbidden;
			}
			// The filter ID is nullable; appending an empty string gives the string ID the
			// selectors match on. Both selectors are set because synchrone_Visuals_Settings
			// decides which one is visible, and it may change that later.
			if (myTableManager.myCollimatorFilterID != null)
			{
				this.collimatorFilterSelector.selectById(myTableManager.myCollimatorFilterID + "");
				this.collimatorFilterPopupSelector.selectById(myTableManager.myCollimatorFilterID + "");
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | collimatorFilterSelector.selectById(" + this.myTableManager.myCollimatorFilterID + ")");
			}
			// The grid text needs both the support position and the grid type; if either is still
			// unknown the status shows "???" until gridStatusChanged delivers both.
			if (myTableManager.myGridSupportState != null && myTableManager.myGridInformation != null)
			{
				gridSupportStatus = Convert.ToInt32(this.myTableManager.myGridSupportState);
				gridFormatType = Convert.ToInt32(this.myTableManager.myGridInformation);
				updateGridStatus();
			}
			else
				this.GridStatus = "???";

			if (myTableManager.myCassetteInformation != null)
				updateCassetteInformations(myTableManager.myCassetteInformation);
			// The page starts at 90 degrees with the table controls shown and the GUI locked;
			// initializeRotation applies the 90-degree sizes without any animation.
			initializeRotation(90);
			this.tableControlWidget.Visibility = Visibility.Visible;
			this.tubeControlWidget.Visibility = Visibility.Collapsed;
			this.panelButton.IsChecked = true;
			isGUILocked = true;

			// rotationParameters ran inside initializeRotation before isGUILocked was set, so the
			// locker is placed again for the locked state: offset locker.Width at 0 degrees,
			// otherwise 0, which at the starting 90 degrees matches the locked position used by
			// rotationParameters and lockControls.
			if (this.mainLayoutRotation.Angle == 0) this.locker.ScrollToHorizontalOffset(this.locker.Width);
			else this.locker.ScrollToHorizontalOffset(0);
			

			// Generator connection events drive generatorReady; the current connection state is
			// read right after subscribing.
			this.myGeneratorManager.GeneratorHardwareCommunicationsEstablished += generatorHardwareCommunicationsEstablished;
			this.myGeneratorManager.GeneratorHardwareCommunicationsFailed += generatorHardwareCommunicationsFailed;
			generatorReady = this.myGeneratorManager.isConnected();

			// These run synchronously because the constructor is already on the UI thread.
			// synchrone_BDDConnection goes first because it opens myConn, which
			// synchrone_CorrespondanceTables then reads exposure techniques from;
			// synchrone_Settings also creates myLockTimer, which security and window_pressed use.
			synchrone_BDDConnection();
			synchrone_CorrespondanceTables();
			synchrone_Settings();
			synchrone_Visuals_Settings();
		}
		#endregion
		#region Properties

		/// <summary>
		/// Field initializers run before the constructor body, so these singletons are ready for
		/// the subscriptions made there.
		/// </summary>
		private TableService myTableManager = TableService.Instance;
		private GeneratorService myGeneratorManager = GeneratorService.Instance;
		private Logs myLogs = Logs.Instance;
		/// <summary>
		/// Replaced by synchrone_BDDConnection on every DatabaseFound, which first closes the
		/// previous connection; disposed in Dispose.
		/// </summary>
		private PlatinumDataConnection myConn = new PlatinumDataConnection();
		private CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
		private App myApp = (App)App.Current;
		/// <summary>
		/// The current touch jog command: each push handler sets one speed field under speedsLock
		/// and sends the whole object, so several axes can be driven at once; security replaces it
		/// with a new instance and sends that on release.
		/// </summary>
		private TouchScreenTableCommands mySpeeds = new TouchScreenTableCommands();
		/// <summary>
		/// Static, so the lock is shared by every instance of this window, not held per window.
		/// </summary>
		private static Object speedsLock = new Object();
		/// <summary>
		/// Inactivity timer that fires lockControls; synchrone_Settings replaces it with one set to
		/// tactileLockTime seconds, and startLockTimer only starts it while the GUI is unlocked.
		/// </summary>
		private PlatinumTimer myLockTimer = new PlatinumTimer();
		/// <summary>
		/// Runs the queued steps of the direct-mode switch; contextIsLoaded and
		/// systemUpdatesReceived feed it answer codes that those steps test with getAnswer.
		/// </summary>
		private PlatinumProcess myMainProcess = new PlatinumProcess(true);
		/// <summary>
		/// Workstation byte from the last system update, null until one arrives;
		/// directModeTimerElapsed requests a workstation change when it is null or differs from the
		/// context's geneID.
		/// </summary>
		private byte? myWSGeneID = null;

		PlatinumTimer containerTimer = new PlatinumTimer();
		PlatinumTimer anchorLockerTimer = new PlatinumTimer();
		PlatinumTimer mainLayoutTimer = new PlatinumTimer();
		#endregion
		#region Methods
		#region Initialization

		/// <summary>
		/// Mets à jour les visibilités des widgets suivant les visuels de la borne
		/// </summary>
		private void widgetsDependance_Visuals_Settings(object sender, EventArgs e)
		{
			// Service events may arrive on other threads, so each handler hands its work to the UI
			// thread and calls the same synchronous method the constructor uses.
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				synchrone_Visuals_Settings();
			});
		}
		private void synchrone_Visuals_Settings()
		{
			// Iris controls and the popup filter selector appear only for machine type 2 with iris
			// available; every other case shows the plain selector, so exactly one filter selector
			// is visible at a time.
			if (Convert.ToUInt16(this.myApp.settings.MachineType) == 2 && Convert.ToBoolean(myApp.visuals.IrisAvailable))
			{
				this.irisGroupBox.Visibility = Visibility.Visible;
				this.irisSeparator.Visibility = Visibility.Hidden;
				this.collimatorFilterPopupSelector.Visibility = Visibility.Visible;
				this.collimatorFilterSelector.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.irisGroupBox.Visibility = Visibility.Collapsed;
				this.irisSeparator.Visibility = Visibility.Collapsed;
				this.collimatorFilterPopupSelector.Visibility = Visibility.Collapsed;
				this.collimatorFilterSelector.Visibility = Visibility.Visible;
			}
		}
		private void widgetsDependance_Settings_BDDConnection(object sender, EventArgs e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				synchrone_Settings_BDDConnection();
			});
		}
		private void synchrone_Settings_BDDConnection()
		{
			// Selectable filter IDs come from the settings and their display resources from the
			// database; both selectors get the same data so switching which one is visible needs
			// no reload.
			HashSet<string> filterSelectables = PlatinumTools.getCollimatorFiltersSelectables(myApp.settings);

			StringColouredResources tempFilterResources = PlatinumIDs.CollimatorFilters.getFilterResources(myConn.getCollimatorFilters());
			this.collimatorFilterSelector.connectToDB(tempFilterResources, filterSelectables);
			this.collimatorFilterPopupSelector.connectToDB(tempFilterResources, filterSelectables);
		}
		private void widgetsDependance_Settings(object sender, EventArgs e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				synchrone_Settings();
			});
		}
		private void synchrone_Settings()
		{
			updateUILang();

			// The old timer is stopped before it is replaced so a pending lockControls from the
			// old interval cannot fire. The new timer is not started here; startLockTimer starts
			// it on the next release.
			if (myLockTimer != null && myLockTimer.Enabled) myLockTimer.Stop();
			myLockTimer = new PlatinumTimer();
			// The setting is in seconds: a tactileLockTime of 30 gives an interval of 30000 ms.
			this.myLockTimer.Interval = Convert.ToUInt16(myApp.settings.tactileLockTime) * 1000;
			this.myLockTimer.AutoReset = false;
			this.myLockTimer.Elapsed += lockControls;

			// DirectModeTime is also in seconds, converted to milliseconds: 3 gives an
			// ActivationTime of 3000.
			directButton.ActivationTime = Convert.ToUInt16(Convert.ToUInt16(myApp.settings.DirectModeTime) * 1000);
			resolutionStretcher.Width = Convert.ToUInt16(myApp.settings.ResolutionSecondaryWidth);
			resolutionStretcher.Height = Convert.ToUInt16(myApp.settings.ResolutionSecondaryHeight);
			// Machine type 2 shows cassette information and hides the grid box; every other type
			// does the opposite.
			if (Convert.ToUInt16(myApp.settings.MachineType) == 2)
			{
				cassetteInfos.Visibility = Visibility.Visible;
				gridInfos.Visibility = Visibility.Collapsed;
			}
			else
			{
				cassetteInfos.Visibility = Visibility.Collapsed;
				gridInfos.Visibility = Visibility.Visible;
			}
		}
		private void updateUILang()
		{
			// A failure is logged and any headers already set keep their new text; the remaining
			// headers keep their previous text.
			try
			{
				filtersGroupBox.Header = myApp.myLanguageSettings.traductions.collimatorFilters;
				irisGroupBox.Header = myApp.myLanguageSettings.traductions.irisAperture;
				cassetteInfos.Title = myApp.myLanguageSettings.traductions.cassette;
				gridInfos.Title = myApp.myLanguageSettings.traductions.grid;
				sidInfos.Title = myApp.myLanguageSettings.traductions.sid;
			}
			catch (Exception e)
			{
				myLogs.addLogEntry("Could set widgets translation - " + PlatinumTools.getEntireExceptionMessage(e), 1);
			}
		}
		/// <summary>
		/// Mets à jour les connexion aux données externes
		/// </summary>
		private void widgetsDependance_BDDConnection(object sender, EventArgs e)
		{
			// Marshalled with Dispatcher.BeginInvoke like most handlers here, so the rebuild runs
			// later on the UI thread, after the event source has returned.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				synchrone_BDDConnection();
			});
		}
		private void synchrone_BDDConnection()
		{
			// The previous connection is closed before a new one is requested. If no database is
			// found, no new connection is made, but the filter selectors are still re-fed below.
			if (myConn != null) DatabaseManager.Instance.closeDatabaseConnection(myConn);

			if (myApp.isDatabaseFound())
			{
				myConn = DatabaseManager.Instance.getDatabaseConnection(false);

				// The page content is refreshed through the new connection as soon as it exists.
				synchrone_BDDContent();
			}

			synchrone_Settings_BDDConnection();
		}
		/// <summary>
		/// Mets à jour le contenu de la page
		/// </summary>
		private void widgetsDependance_BDDContent(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				synchrone_BDDContent();
			});
		}
		private void synchrone_BDDContent()
		{
			try
			{
				// TrackingSwitchAllowed becomes true only when exactly one direct-mode context
				// exists and its ID is among this workstation's selectables; any exception leaves
				// the previous value and is logged.
				ImagerExamContexts imagerContexts = myConn.getContextsByMode(1); // mode direct

				// Le bouton de changement d'environnement ne doit être visible uniquement s'il existe un seul examen immagiologique en mode direct s'exécutant sur ce poste de travail
				this.TrackingSwitchAllowed = (imagerContexts.Count() == 1 && WorkstationID.Contains(this.myCorrespondanceTables.getCurrentSelectables().workstationsSelectables, imagerContexts.First().myID));
			}
			catch (Exception e)
			{
				myLogs.addLogEntry("Unable to handle BDD update (collimator ui page) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
			}
		}
		private void widgetsDependance_CorrespondanceTables(object sender, EventArgs e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				synchrone_CorrespondanceTables();
			});
		}
		private void synchrone_CorrespondanceTables()
		{
			// The exposure selector is fed only once the correspondance tables are complete;
			// before that it keeps whatever it had.
			if (this.myCorrespondanceTables.isComplete())
			{
				GeneratorSelectables generatorSelectables = this.myCorrespondanceTables.getCurrentSelectables();

				this.exposureSelector.connectToDB(myConn.getExposureTechniques(), generatorSelectables.exposureTechniqueSelectables);
			}
		}
		#endregion
		#region Common methods


		private void radioUpdatesReceived(object sender, ObjectEventArgs<RadioSettingsUpdates> updates)
		{
			// Send is the highest dispatcher priority, so the displayed parameters are updated
			// ahead of other queued UI work.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate
			{
				RadioSettingsUpdates currentUpdates = updates.myParam;
				this.kVField.Current = Convert.ToDouble(currentUpdates.kVp);
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | kVField.Current=" + currentUpdates.kVp);
				this.mAField.Current = Convert.ToDouble(currentUpdates.mA);
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | mAField.Current=" + currentUpdates.mA);
				this.mSField.Current = Convert.ToDouble(currentUpdates.ms);
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | mSField.Current=" + currentUpdates.ms);
				this.mASField.Current = Convert.ToDouble(currentUpdates.mAs);
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | mASField.Current=" + currentUpdates.mAs);
				// The exposure technique is selected by ID, like the filter selectors.
				this.exposureSelector.selectById(currentUpdates.ExposureTechnic);
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | kVField.Current=" + currentUpdates.kVp);
			});

		}
		private void generatorHardwareCommunicationsEstablished(object sender, EventArgs e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				this.generatorReady = true;
			});
		}
		public void generatorHardwareCommunicationsFailed(object sender, BoolEventArgs e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				this.generatorReady = false;
			});
		}
		private void lockGraphyParameters(object sender, BoolEventArgs e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				// graphyXR's setter has no equality check, so the value is compared here to avoid
				// a PropertyChanged and a trace entry on every repeated event.
				if (this.graphyXR != e.myParam) this.graphyXR = e.myParam;
			});
		}
		private void socketConnexionFailed(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				// TableReady is also set false by SocketIsOpening, which shares this handler.
				this.TableReady = false;
			});
		}
		private void socketConnexionEstablished(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				this.TableReady = true;
			});
		}
		public void emergencyButtonStateReceived(object sender, BoolEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				this.EmergencyButton = e.myParam;
			});
		}
		public void directModeInputReceived(object sender, BoolEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				this.SuspensionEmergency = e.myParam;
			});
		}
		#endregion
		#region Tactile commands
		/// <summary>
		/// Gestionnaire d'évenements pour l'appui d'une touche du clavier
		/// </summary>
		private static void KeyboardPress(object sender, KeyEventArgs e)
		{
			// Key handling is forwarded to the joystick simulator singleton; the handler is static
			// because it uses no window state.
			JoysticksSimulator2.Instance.KeyboardPress(sender, e);
		}
		/// <summary>
		/// Gestionnaire d'évenements pour le relachement d'une touche du clavier
		/// </summary>
		private static void KeyboardRelease(object sender, KeyEventArgs e)
		{
			JoysticksSimulator2.Instance.KeyboardRelease(sender, e);
		}
		private void collimatorLighted(object sender, BoolEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				// Mirrors the light state reported by the table; clicking the switch only asks the
				// table to toggle, and the new state comes back through this handler.
				this.collimatorLightSwitch.IsChecked = e.myParam;
			});
		}
		#endregion
		#region Server notifications

		/// <summary>
		/// Beyond 45 degrees either way picks 0 or 180 from the sign and PositiveTiltingClockwise;
		/// otherwise 90. Because &amp;&amp; binds tighter than ||, each condition reads as two
		/// whole alternatives. Tilt 60 with clockwise true gives 0, with false gives 180; tilt 45
		/// gives 90 because the tests are strict.
		/// </summary>
		private void rotationAnalysis(double tiltingValue)
		{
			if (tiltingValue > 45 && Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise) || tiltingValue < -45 && !Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
			{
				if (mainLayoutRotation.Angle != 0)
				{
					int angle = 0;
					// A rotation starts only when no finger is down, no slide is running and no
					// rotation is in progress; otherwise delayRotate makes slideCompleted or
					// rotationCompleted decide again with lastTiltingValue.
					if (!isPressing && canScroll && mainLayout.IsEnabled)
						rotate(angle);
					else
						delayRotate = true;
				}
			}
			else if (tiltingValue > 45 && !Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise) || tiltingValue < -45 && Convert.ToBoolean(this.myApp.settings.PositiveTiltingClockwise))
			{
				if (mainLayoutRotation.Angle != 180)
				{
					int angle = 180;
					if (!isPressing && canScroll && mainLayout.IsEnabled)
						rotate(angle);
					else
						delayRotate = true;
				}
			}
			else if (mainLayoutRotation.Angle != 90)
			{
				int angle = 90;
				if (!isPressing && canScroll && mainLayout.IsEnabled)
					rotate(angle);
				else
					delayRotate = true;
			}
		}
		private void tableAxisMoved(object sender, HashSetArgs<AxisPositions> pos)
		{
			// Render priority lets position updates follow the display; the full positions are
			// read from the service rather than from the event arguments.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Refresh)delegate
			{
				try
				{
					TablePositions positions = myTableManager.getCurrentTablePositions();
					// Raw axis values are divided by their unit factor; the collimator, SID and
					// iris values below are further divided by 10.
					lastTiltingValue = positions.tilting.axisPosition / positions.tilting.unit.myMultiplyFactor;
					rotationAnalysis(lastTiltingValue);
					// A raw value of 4200 with a factor of 1 gives 420, then 42. Convert.ToUInt16
					// rounds to the nearest integer and throws on negative or oversized values;
					// the catch below then logs, and every later assignment in this block is
					// skipped.
					CollimatorCross = Convert.ToUInt16((positions.ColCross.axisPosition / positions.ColCross.unit.myMultiplyFactor) / 10);
					CollimatorLong = Convert.ToUInt16((positions.ColLong.axisPosition / positions.ColLong.unit.myMultiplyFactor) / 10);
					SID = Convert.ToUInt16((positions.SID.axisPosition / positions.SID.unit.myMultiplyFactor) / 10);
					// The iris aperture is shown only for machine type 2, the same type that shows
					// the iris group.
					if (Convert.ToUInt16(myApp.settings.MachineType) == 2)
					{

						irisAperture.Current = Convert.ToUInt16((positions.ColIris.axisPosition / positions.ColIris.unit.myMultiplyFactor) / 10);
						Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | irisAperture.Current=" + irisAperture.Current);
					}
				}
				catch (Exception e)
				{
					myLogs.addLogEntry("Unable to process table axis movements (collimator UI) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
				}
			});
		}

		private void CassetteInformationReceived(object sender, ObjectEventArgs<CassetteInformation> e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				// The handler unpacks the event argument and reuses the method the constructor
				// calls.
				CassetteInformation infos = e.myParam;
				updateCassetteInformations(infos);
			});
		}
		private void updateCassetteInformations(CassetteInformation infos)
		{
			try
			{
				// Checks run in order: position 0 gives "OUT", an absent cassette "NO", any
				// missing field or both sizes at zero "???", otherwise Y by X, for example Y 35
				// and X 43 gives "35x43". Comparing a null nullable with a number is false, so a
				// null position falls through.
				if (infos.cassettePosition != null && infos.cassettePosition == 0)
					CassetteFormat = "OUT";
				else if (infos.cassettePresent != null && infos.cassettePresent == false)
					CassetteFormat = "NO";
				else if (infos.cassetteXSize == null || infos.cassetteYSize == null || (infos.cassetteXSize == 0 && infos.cassetteYSize == 0) || infos.cassettePresent == null || infos.cassetteXSize == null || infos.cassetteYSize == null || infos.cassettePosition == null)
					CassetteFormat = "???";
				else
					CassetteFormat = infos.cassetteYSize + "x" + infos.cassetteXSize;
			}
			catch (Exception e)
			{
				myLogs.addLogEntry("Unable to process SFD information (collimator UI) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
			}
		}

		#endregion
		#region Screen rotation

		/// <summary>
		/// Origins are recorded only while canScroll is true; null origins make scrollMouseMoved
		/// ignore this press entirely.
		/// </summary>
		private void scrollMouseLeftDownPreview(object sender, RoutedEventArgs e)
		{
			mouseReleased = false;
			if (canScroll)
			{
				originPoint = this.PointToScreen(Mouse.GetPosition(this));
				originHorizontalOffset = scrollViewer.HorizontalOffset;
				originVerticalOffset = scrollViewer.VerticalOffset;
			}
			else
			{
				originHorizontalOffset = null;
				originVerticalOffset = null;
			}
			// Raised by the container's Pressed (a direct event, from a press no child handled), so
			// marking it handled takes no press from the children.
			e.Handled = true;
		}
		/// <summary>
		/// Swaps the two stack panels so the panel shown at one end of the scroll viewer moves to
		/// the other end: at 0 and 180 degrees both go to row 0 and trade columns, at 90 both go to
		/// column 0 and trade rows.
		/// </summary>
		private void invertColumns(bool toZeroDegrees)
		{
			if (toZeroDegrees)
			{
				Grid.SetRow(rightStackPanel, 0);
				Grid.SetRow(leftStackPanel, 0);
				int leftColumn = Grid.GetColumn(leftStackPanel);
				int rightColumn = Grid.GetColumn(rightStackPanel);
				Grid.SetColumn(rightStackPanel, leftColumn);
				Grid.SetColumn(leftStackPanel, rightColumn);
			}
			else
			{
				Grid.SetColumn(rightStackPanel, 0);
				Grid.SetColumn(leftStackPanel, 0);
				int leftRow = Grid.GetRow(leftStackPanel);
				int rightRow = Grid.GetRow(rightStackPanel);
				Grid.SetRow(rightStackPanel, leftRow);
				Grid.SetRow(leftStackPanel, rightRow);
			}
		}
		/// <summary>
		/// The event gives both grid values at once; they are stored and the text rebuilt on the UI
		/// thread.
		/// </summary>
		public void gridStatusChanged(object sender, ObjectEventArgs<GridStatus> e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				gridSupportStatus = e.myParam.position;
				gridFormatType = e.myParam.type;
				updateGridStatus();
			});
		}
		/// <summary>
		/// Positions 2 and 3 leave GridStatus unchanged. Otherwise machine type 2, or type 1 with
		/// conventional grid support, shows "IN" for position 4 and "PARK" for anything else; type
		/// 3 shows "NO" for type 0, else "IN"; type 1 without it shows "OUT" for position 1, "NO"
		/// for type 0, else "IN". Other machine types leave the text unchanged.
		/// </summary>
		private void updateGridStatus()
		{
			if ((gridSupportStatus == 2 || gridSupportStatus == 3) == false)
			{
				if (Convert.ToUInt16(myApp.settings.MachineType) == 2 || (Convert.ToUInt16(myApp.settings.MachineType) == 1 && Convert.ToBoolean(myApp.settings.usesConventionalGridSupport)))
				{
					if (gridSupportStatus == 4)
						this.GridStatus = "IN";
					else
						this.GridStatus = "PARK";
				}
				else if (Convert.ToUInt16(myApp.settings.MachineType) == 3)
				{
					if (gridFormatType == 0)
						this.GridStatus = "NO";
					else
						this.GridStatus = "IN";
				}
				else if (Convert.ToUInt16(myApp.settings.MachineType) == 1)
				{
					if (gridSupportStatus == 1)
						this.GridStatus = "OUT";
					else if (gridFormatType == 0)
						this.GridStatus = "NO";
					else
						this.GridStatus = "IN";
				}
			}
		}

		/// <summary>
		/// Both factors scale a screen-pixel movement by the stretcher's actual size: X divides 720
		/// by its height and Y divides 480 by its width. A width of 960 gives a Y factor of 0.5, so
		/// a 100-pixel move counts as 50.
		/// </summary>
		private double getStretcherXMultiplyFactor()
		{
			return 720/resolutionStretcher.ActualHeight;
		}
		private double getStretcherYMultiplyFactor()
		{
			return 480/resolutionStretcher.ActualWidth;
		}

		/// <summary>
		/// Only the vertical screen movement is used at every angle, and nothing moves until it
		/// exceeds the TouchScreenDeadzone setting; the target is the press-time offset plus the
		/// scaled movement, clamped to the viewer's extent.
		/// </summary>
		private void scrollMouseMoved(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && !mouseReleased && originHorizontalOffset != null && originVerticalOffset != null)
			{
				System.Windows.Point currentPoint = this.PointToScreen(Mouse.GetPosition(this));
				double yOff = (currentPoint.Y - originPoint.Y) * getStretcherYMultiplyFactor();
				if (Math.Abs(yOff) > Convert.ToUInt16(myApp.settings.TouchScreenDeadzone))
				{
					if (mainLayoutRotation.Angle == 0)
					{
						// Dragging past the start while the view has not left offset 0 wraps
						// around: the panels swap, the view jumps to the far end and the origin
						// moves with it, so the same drag continues from there without wrapping
						// again.
						if (Math.Round(scrollViewer.HorizontalOffset) == 0 && yOff < 0 && originHorizontalOffset == Math.Round(scrollViewer.HorizontalOffset))
						{
							invertColumns(true);
							scrollViewer.ScrollToHorizontalOffset(scrollViewer.Width);
							originHorizontalOffset = scrollViewer.Width;
						}
						else if (Math.Round(scrollViewer.HorizontalOffset) == scrollViewer.Width && yOff > 0 && originHorizontalOffset == Math.Round(scrollViewer.HorizontalOffset))
						{
							invertColumns(true);
							scrollViewer.ScrollToHorizontalOffset(0);
							originHorizontalOffset = 0;
						}
						// The movement is scaled by TouchScreenScrollFactor percent: origin 0,
						// yOff 200 and a factor of 50 give 0 + 200 * 0.5 = 100, then clamped to 0
						// through the viewer's width.
						double destination = Convert.ToDouble(originHorizontalOffset) + (yOff * Convert.ToDouble((Convert.ToUInt16(myApp.settings.TouchScreenScrollFactor) / 100.0)));
						destination = scrollLimitations(destination, Convert.ToUInt32(scrollViewer.Width));
						scrollViewer.ScrollToHorizontalOffset(destination);
					}
					else if (mainLayoutRotation.Angle == 180)
					{
						// At 180 degrees the screen is upside down, so the wrap conditions and the
						// offset direction are the reverse of the 0-degree case.
						if (Math.Round(scrollViewer.HorizontalOffset) == 0 && yOff > 0 && originHorizontalOffset == Math.Round(scrollViewer.HorizontalOffset))
						{
							invertColumns(true);
							scrollViewer.ScrollToHorizontalOffset(scrollViewer.Width);
							originHorizontalOffset = scrollViewer.Width;
						}
						else if (Math.Round(scrollViewer.HorizontalOffset) == scrollViewer.Width && yOff < 0 && originHorizontalOffset == Math.Round(scrollViewer.HorizontalOffset))
						{
							invertColumns(true);
							scrollViewer.ScrollToHorizontalOffset(0);
							originHorizontalOffset = 0;
						}
						double destination = Convert.ToDouble(originHorizontalOffset) - (yOff * Convert.ToDouble((Convert.ToUInt16(myApp.settings.TouchScreenScrollFactor) / 100.0)));
						destination = scrollLimitations(destination, Convert.ToUInt32(scrollViewer.Width));
						scrollViewer.ScrollToHorizontalOffset(destination);
					}
					else if (mainLayoutRotation.Angle == 90)
					{
						// At 90 degrees the panels are stacked vertically, so the same wrap and
						// scaling work on the vertical offset and the viewer's height, with
						// columns swapped through invertColumns(false).
						if (Math.Round(scrollViewer.VerticalOffset) == 0 && yOff > 0 && originVerticalOffset == Math.Round(scrollViewer.VerticalOffset))
						{
							invertColumns(false);
							scrollViewer.ScrollToVerticalOffset(scrollViewer.Height);
							originVerticalOffset = scrollViewer.Height;
						}
						else if (Math.Round(scrollViewer.VerticalOffset) == scrollViewer.Height && yOff < 0 && originVerticalOffset == Math.Round(scrollViewer.VerticalOffset))
						{
							invertColumns(false);
							scrollViewer.ScrollToVerticalOffset(0);
							originVerticalOffset = 0;
						}
						double destination = Convert.ToDouble(originVerticalOffset) - (yOff * Convert.ToDouble((Convert.ToUInt16(myApp.settings.TouchScreenScrollFactor) / 100.0)));
						destination = scrollLimitations(destination, Convert.ToUInt32(scrollViewer.Height));
						scrollViewer.ScrollToVerticalOffset(destination);
					}
				}
			}
		}
		/// <summary>
		/// Clamps to 0 through maximumScroll and rounds to a whole offset: -12 gives 0, 455.6 with
		/// a maximum of 440 gives 440, and 120.4 gives 120.
		/// </summary>
		private static uint scrollLimitations(double currentScroll, uint maximumScroll)
		{
			if (currentScroll < 0)
				return 0;
			else if (currentScroll > maximumScroll)
				return maximumScroll;
			else
				return Convert.ToUInt32(Math.Round(currentScroll));
		}
		private void scrollMouseLeftButtonReleased(object sender, MouseButtonEventArgs e)
		{
			mouseReleased = true;
			// A release always snaps the view to an end, so a drag never leaves the two panels
			// half shown.
			anchorSlide();
		}
		/// <summary>
		/// Snaps the scroll viewer to its nearer end over 400 ms with an ease-out, for example
		/// width 440 and offset 250 go to 440, and offset 200 goes to 0. It does nothing while the
		/// container is disabled or when the view is already at an end.
		/// </summary>
		private void anchorSlide()
		{
			if (container.IsEnabled)
			{
				try
				{
					if (!double.IsNaN(scrollViewer.Width) && scrollViewer.Width > 0 && !double.IsNaN(scrollViewer.HorizontalOffset) && scrollViewer.HorizontalOffset >= 0)
					{
						if ((mainLayoutRotation.Angle == 0 || mainLayoutRotation.Angle == 180) && scrollViewer.HorizontalOffset != 0 && scrollViewer.HorizontalOffset != scrollViewer.Width)
						{
							// The container stays disabled and canScroll false until
							// slideCompleted; containerSecurity re-enables the container after two
							// seconds if the completion never comes.
							container.IsEnabled = false;
							containerSecurity();
							Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = false (anchorSlide() - 0° rotated)");
							canScroll = false;
							CubicEase easingFunction = new CubicEase();
							easingFunction.EasingMode = EasingMode.EaseOut;
							Storyboard sb = new Storyboard();
							sb.Completed += slideCompleted;
							DoubleAnimation animation;
							if (scrollViewer.HorizontalOffset > scrollViewer.Width / 2)
								animation = new DoubleAnimation(scrollViewer.HorizontalOffset, scrollViewer.Width, new Duration(TimeSpan.FromMilliseconds(400)));
							else
								animation = new DoubleAnimation(scrollViewer.HorizontalOffset, 0, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
							animation.EasingFunction = easingFunction;
							sb.Children.Add(animation);
							Storyboard.SetTargetName(animation, scrollViewer.Name);
							// The animation targets the viewer's CurrentHorizontalOffsetProperty
							// by name, resolved within the scroll viewer passed to Begin, because
							// a ScrollViewer's own HorizontalOffset is read-only.
							Storyboard.SetTargetProperty(animation, new PropertyPath(AnimatableScrollViewer.CurrentHorizontalOffsetProperty));
							Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | Animating anchorSlide at 0° from " + animation.From + " to " + animation.To);
							sb.Begin(this.scrollViewer);
						}
						else if (mainLayoutRotation.Angle == 90 && scrollViewer.VerticalOffset != 0 && scrollViewer.VerticalOffset != scrollViewer.Height)
						{
							container.IsEnabled = false;
							containerSecurity();
							Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = false (anchorSlide() - 90° rotated)");
							canScroll = false;
							CubicEase easingFunction = new CubicEase();
							easingFunction.EasingMode = EasingMode.EaseOut;
							Storyboard sb = new Storyboard();
							sb.Completed += slideCompleted;
							DoubleAnimation animation;
							// At 90 degrees the same snap works on the vertical offset, with the
							// viewer's height as the far end.
							if (scrollViewer.VerticalOffset > scrollViewer.Height / 2)
								animation = new DoubleAnimation(scrollViewer.VerticalOffset, scrollViewer.Height, new Duration(TimeSpan.FromMilliseconds(400)));
							else
								animation = new DoubleAnimation(scrollViewer.VerticalOffset, 0, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
							animation.EasingFunction = easingFunction;
							sb.Children.Add(animation);
							Storyboard.SetTargetName(animation, scrollViewer.Name);
							Storyboard.SetTargetProperty(animation, new PropertyPath(AnimatableScrollViewer.CurrentVerticalOffsetProperty));
							Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | Animating anchorSlide at +/-90° from " + animation.From + " to " + animation.To);
							sb.Begin(this.scrollViewer);
						}
					}
					else
						myLogs.addLogEntry("Unable to process anchor slide with values (" + scrollViewer.Width + " ; " + scrollViewer.HorizontalOffset + ")", 1);
				}
				catch (Exception e)
				{
					// On failure the container and scrolling are restored at once, since no
					// Completed event will follow.
					container.IsEnabled = true;
					Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = true (anchorSlide() exception)");
					canScroll = true;
					myLogs.addLogEntry("Unable to process anchor slide - " + PlatinumTools.getEntireExceptionMessage(e), 1);
				}
			}
		}

		private void Window_MouseLeave(object sender, MouseEventArgs e)
		{
			// Leaving the window counts as a release: any jog in progress is stopped and the lock
			// countdown is armed.
			isPressing = false;
			security();
		}

		private void window_mouseReleased(object sender, MouseButtonEventArgs e)
		{
			isPressing = false;
			security();
		}

		/// <summary>
		/// The push handlers set speeds that nothing else clears, so this method, run on any
		/// release or when the mouse leaves the window, is what stops motion: it resets the arrow
		/// buttons, ends panel centering if it was active, and sends a new command object when any
		/// speed is still set.
		/// </summary>
		private void security()
		{
			lock (speedsLock)
			{
				arrows.buttonsReleased();
				if (mySpeeds.panelCentering)
				{
					mySpeeds.panelCentering = false;
					myTableManager.centerPanel(false);
				}
				if (!mySpeeds.isReleased())
				{
					mySpeeds = new TouchScreenTableCommands();
					myTableManager.setTouchScreenCommands(mySpeeds);
				}
			}
			// The countdown is armed after the motion has been stopped, so the lock never starts
			// while a jog is active.
			startLockTimer();
		}

		private void startLockTimer()
		{
			// Starts only when unlocked and not already counting, so the countdown runs from the
			// first release after the last press rather than restarting on each release.
			if (!myLockTimer.Enabled && !isGUILocked) myLockTimer.Start();
		}

		private void window_pressed(object sender, MouseButtonEventArgs e)
		{
			isPressing = true;
			// Any press cancels the countdown, and the next release starts it again from its full
			// interval.
			if (myLockTimer.Enabled) myLockTimer.Stop();
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | Window pressed, resetting locker timer");
		}

		private void containerTimerElapsed(object sender, EventArgs e)
		{
			// Runs on the UI thread two seconds after the last containerSecurity call and
			// re-enables the container only if an anchor or lock slide left it disabled.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				Console.WriteLine("containerTimerElapsed");
				if (container.IsEnabled == false)
				{
					Console.WriteLine("containerTimerElapsed - security enabled");
					container.IsEnabled = true;
					Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = true (containerTimerElapsed())");
					Logs.Instance.addLogEntry("Collimator UI layout blocked! Enabling layout again...", 1);
				}
			});
		}

		private void mainLayoutTimerElapsed(object sender, EventArgs e)
		{
			// The same watchdog for mainLayout, which rotate disables for the two 400 ms rotation
			// steps.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				Console.WriteLine("mainLayoutTimerElapsed");
				if (mainLayout.IsEnabled == false)
				{
					Console.WriteLine("mainLayoutTimerElapsed - security enabled");
					mainLayout.IsEnabled = true;
					Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | mainLayout.IsEnabled = true (mainLayoutTimerElapsed())");
					Logs.Instance.addLogEntry("Collimator UI layout blocked! Enabling layout again...", 1);
				}
			});
		}

		private void anchorLockerTimerElapsed(object sender, EventArgs e)
		{
			// The same watchdog for upperContainer and scrollViewer, which anchorLockerSlide
			// disables while the locker snaps.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				Console.WriteLine("anchorLockerTimerElapsed");
				if (upperContainer.IsEnabled == false || scrollViewer.IsEnabled == false)
				{
					Console.WriteLine("anchorLockerTimerElapsed - security enabled");
					upperContainer.IsEnabled = true;
					scrollViewer.IsEnabled = true;
					Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | upperContainer.IsEnabled = true (anchorLockerTimerElapsed())");
					Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | scrollViewer.IsEnabled = true (anchorLockerTimerElapsed())");
					Logs.Instance.addLogEntry("Collimator UI layout blocked! Enabling layout again...", 1);
				}
			});
		}

		/// <summary>
		/// Fired by the inactivity timer. While a rotation runs (mainLayout disabled) it waits for
		/// RotationCompleted; otherwise it shows the lock grid and slides the locker to its locked
		/// end, locker.Width at 0 and 180 degrees and 0 at 90, the same ends rotationParameters
		/// uses.
		/// </summary>
		private void lockControls(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				if (mainLayout.IsEnabled)
				{
					try
					{
						if (!double.IsNaN(locker.Width) && locker.Width > 0 && !double.IsNaN(locker.HorizontalOffset) && locker.HorizontalOffset >= 0)
						{
							isGUILocked = true;
							lockGrid.Visibility = Visibility.Visible;

							CubicEase easingFunction = new CubicEase();
							easingFunction.EasingMode = EasingMode.EaseOut;
							Storyboard sb = new Storyboard();
							// slideCompleted, not lockerSlideCompleted, ends this animation, so
							// isGUILocked stays true and only a drag on the locker can unlock.
							sb.Completed += slideCompleted;
							container.IsEnabled = false;
							containerSecurity();
							Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = false (lockControls())");
							DoubleAnimation animation;
							if (mainLayoutRotation.Angle == 0 || mainLayoutRotation.Angle == 180)
								animation = new DoubleAnimation(locker.HorizontalOffset, locker.Width, new Duration(TimeSpan.FromMilliseconds(400)));
							else
								animation = new DoubleAnimation(locker.HorizontalOffset, 0, new Duration(TimeSpan.FromMilliseconds(400)));
							animation.EasingFunction = easingFunction;
							sb.Children.Add(animation);
							Storyboard.SetTargetName(animation, locker.Name);
							Storyboard.SetTargetProperty(animation, new PropertyPath(AnimatableScrollViewer.CurrentHorizontalOffsetProperty));
							Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | Animating locker from " + animation.From + " to " + animation.To);
							sb.Begin(this.locker);
						}
						else
						{
							myLogs.addLogEntry("Unable to lock the controls with values (" + locker.Width + " ; " + locker.HorizontalOffset + ")", 1);
						}
					}
					catch (Exception ex)
					{
						// If the slide cannot start, the lock is undone and the countdown re-armed
						// so another attempt follows after the full interval.
						container.IsEnabled = true;
						Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = true (lockControls() exception)");
						isGUILocked = false;
						lockGrid.Visibility = Visibility.Hidden;
						startLockTimer();
						myLogs.addLogEntry("Unable to lock the controls - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
					}
				}
				else
				{
					// rotationCompleted raises RotationCompleted only when no deferred rotation is
					// pending, so with several rotations queued the lock waits for the last one.
					RotationCompleted += lockControlsWhenAnimationEnds;
				}
			});
		}

		private void lockControlsWhenAnimationEnds(object sender, EventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				// The handler removes itself first so each timer firing retries at most once.
				RotationCompleted -= lockControlsWhenAnimationEnds;
				lockControls(this, new EventArgs());
			});
		}

		private void scrollViewerMouseLeft(object sender, MouseEventArgs e)
		{
			// Leaving the scroll viewer snaps it like a release, so a drag that exits the area
			// still ends at one end.
			anchorSlide();
		}

		/// <summary>
		/// Clearing the origins means a finger still down after the snap cannot keep dragging until
		/// it presses again; a rotation deferred during the slide runs now.
		/// </summary>
		private void slideCompleted(object sender, EventArgs e)
		{
			container.IsEnabled = true;
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = true (slideCompleted())");
			originHorizontalOffset = null;
			originVerticalOffset = null;
			originLockHorizontalOffset = null;
			canScroll = true;
			if (delayRotate)
			{
				delayRotate = false;
				rotationAnalysis(lastTiltingValue);
			}
		}
		#endregion
		#region Buttons clicked

		private void collimatorFilterChangeQuery(object sender, RoutedEventArgs e)
		{
			StringEventArgs args = e as StringEventArgs;
			int filterID = Convert.ToInt32(args.myParam);
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | collimatorFilterChangeQuery(" + filterID + ")");
			// The selector's string ID is converted to an integer and sent to the table; the
			// selectors change only when collimatorFilterChanged reports the new filter.
			this.myTableManager.setCollimatorFilter(filterID);
		}
		private void lightClicked(object sender, MouseButtonEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | lightClicked");
			// Marking the press handled keeps ancestor handlers registered without
			// handledEventsToo from treating the light tap as their own press.
			e.Handled = true;
			this.myTableManager.switchCollimatorLight();
		}
		private void lighted(object sender, RoutedEventArgs e) { }
		private void unlighted(object sender, RoutedEventArgs e) { }
		private void Button_Click(object sender, RoutedEventArgs e) { }
		/// <summary>
		/// Rotates the main layout to the specified angle
		/// </summary>
		private void rotate(int angle)
		{
			// mainLayout is disabled first so presses and rotationAnalysis leave the layout alone,
			// with a watchdog in case the rotation never completes.
			mainLayout.IsEnabled = false;
			mainLayoutSecurity();
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | mainLayout.IsEnabled = false (rotate())");
			// rootParent is pinned to its current actual size so removing the stretcher below
			// cannot shrink it while the snapshots are shown; rotationCompleted leaves these
			// limits in place.
			int requiredWidth = Convert.ToInt32(rootParent.ActualWidth);
			int requiredHeight = Convert.ToInt32(rootParent.ActualHeight);
			rootParent.MinWidth = requiredWidth;
			rootParent.MinHeight = requiredHeight;
			rootParent.MaxWidth = requiredWidth;
			rootParent.MaxHeight = requiredHeight;

			// The current look of the layout is captured and frozen so the bitmap can be shown
			// while the live layout is detached.
			RenderTargetBitmap rtb = new RenderTargetBitmap(requiredWidth, requiredHeight, screenDPI, screenDPI, PixelFormats.Default);
			rtb.Render(resolutionStretcher);
			rtb.Freeze();
			BitmapSource bitmap = rtb;
			Image grabbed = new Image();
			grabbed.Source = bitmap;
			grabbed.Width = bitmap.Width;
			grabbed.Height = bitmap.Height;
			grabbed.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
			grabbed.RenderTransform = new RotateTransform(0);
			Grid backgroundColourSheet = new Grid();
			backgroundColourSheet.Background = new SolidColorBrush(Colors.White);
			backgroundColourSheet.Width = requiredWidth;
			backgroundColourSheet.Height = requiredHeight;
			// The snapshot sits on top, over a white sheet that hides the live layout until it is
			// removed on the next line.
			rootParent.Children.Add(grabbed);
			rootParent.Children.Add(backgroundColourSheet);
			Panel.SetZIndex(grabbed, 3);
			Panel.SetZIndex(backgroundColourSheet, 2);
			Panel.SetZIndex(resolutionStretcher, 1);
			rootParent.Children.Remove(resolutionStretcher);

			// Detaching a loaded element raises Unloaded later, so the next step waits for it; the
			// handler is a variable so readyForLoad can unsubscribe it. An element that was not
			// loaded goes on at once.
			if (resolutionStretcher.IsLoaded)
			{
				RoutedEventHandler dlgt = null;

				dlgt = (obj, z) => readyForLoad(angle, requiredWidth, requiredHeight, dlgt, grabbed);

				resolutionStretcher.Unloaded += dlgt;
			}
			else
				readyForLoad(angle, requiredWidth, requiredHeight, null, grabbed);
		}

		/// <summary>
		/// While the stretcher is detached, the new angle, sizes and positions are applied; it is
		/// then re-added, and its Loaded event takes the snapshot of the new layout.
		/// </summary>
		private void readyForLoad(int angle, int requiredWidth, int requiredHeight, RoutedEventHandler unloadedDelegate, Image firstlyGrabbed)
		{
			if (unloadedDelegate != null)
				resolutionStretcher.Unloaded -= unloadedDelegate;

			// The old snapshot turns by +45 degrees toward a larger angle and -45 toward a smaller
			// one: 0 to 90 gives +45, 90 to 0 gives -45.
			int destAngle = 45;
			if (angle < mainLayoutRotation.Angle) destAngle = -45;

			mainLayoutRotation.Angle = angle;
			// At 90 degrees mainLayout becomes 680 by 440; at 0 or 180 it becomes 440 by 680.
			if (angle == 90)
			{
				mainLayout.Width = mainLayoutWidth;
				mainLayout.Height = layoutWidth;
			}
			else
			{
				mainLayout.Width = layoutWidth;
				mainLayout.Height = mainLayoutWidth;
			}
			rotationParameters(angle);
			RoutedEventHandler dlgt = null;

			dlgt = (obj, z) => readyForGrab(requiredWidth, requiredHeight, dlgt, destAngle, firstlyGrabbed);

			// The Loaded handler is attached before the element is added back, so the event cannot
			// be missed.
			resolutionStretcher.Loaded += dlgt;

			rootParent.Children.Add(resolutionStretcher);
			Panel.SetZIndex(resolutionStretcher, 1);
		}
		/// <summary>
		/// The new layout is captured, then the first step runs: the old snapshot, alone in
		/// rootParent, turns from 0 to destAngle and shrinks to zero size over 400 ms with an
		/// ease-in.
		/// </summary>
		private void readyForGrab(int requiredWidth, int requiredHeight, RoutedEventHandler dlgt, int destAngle, Image firstlyGrabbed)
		{
			resolutionStretcher.Loaded -= dlgt;
			RenderTargetBitmap rtb = new RenderTargetBitmap(requiredWidth, requiredHeight, screenDPI, screenDPI, PixelFormats.Default);
			rtb.Render(resolutionStretcher);
			rtb.Freeze();
			BitmapSource nextBitmap = rtb;
			Image nextlyGrabbed = new Image();
			nextlyGrabbed.Source = nextBitmap;
			nextlyGrabbed.Width = nextBitmap.Width;
			nextlyGrabbed.Height = nextBitmap.Height;
			nextlyGrabbed.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
			nextlyGrabbed.RenderTransform = new RotateTransform();
			DoubleAnimation animationRotation = new DoubleAnimation(0, destAngle, new Duration(TimeSpan.FromMilliseconds(400)));
			Storyboard sb = new Storyboard();

			// EVENEMENT EN FIN DANIMATION
			sb.Completed += (obj, z) => firstRotationStepCompleted(requiredWidth, requiredHeight, -destAngle, nextlyGrabbed);
			CubicEase easingFunction = new CubicEase();
			easingFunction.EasingMode = EasingMode.EaseIn;
			DoubleAnimation animationWidth = new DoubleAnimation(requiredWidth, 0, new Duration(TimeSpan.FromMilliseconds(400)));
			DoubleAnimation animationHeight = new DoubleAnimation(requiredHeight, 0, new Duration(TimeSpan.FromMilliseconds(400)));
			animationRotation.EasingFunction = easingFunction;
			animationWidth.EasingFunction = easingFunction;
			animationHeight.EasingFunction = easingFunction;
			sb.Children.Add(animationRotation);
			sb.Children.Add(animationWidth);
			sb.Children.Add(animationHeight);
			Storyboard.SetTarget(animationRotation, firstlyGrabbed);
			Storyboard.SetTargetProperty(animationRotation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
			Storyboard.SetTarget(animationWidth, firstlyGrabbed);
			Storyboard.SetTargetProperty(animationWidth, new PropertyPath(FrameworkElement.WidthProperty));
			Storyboard.SetTarget(animationHeight, firstlyGrabbed);
			Storyboard.SetTargetProperty(animationHeight, new PropertyPath(FrameworkElement.HeightProperty));
			// Clearing also removes the white sheet and the live stretcher; the stretcher is
			// already captured in nextlyGrabbed and comes back in rotationCompleted.
			rootParent.Children.Clear();
			rootParent.Children.Add(firstlyGrabbed);
			String logAnimation = " | CollimatorUIWindow | View | Animating grabbed image from " + animationWidth.From + " to " + animationWidth.To + "(Width) ; from " + animationHeight.From + " to " + animationHeight.To + "(Height) ; from " + animationRotation.From + " to " + animationRotation.To + "(Rotate)";
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + logAnimation);
			sb.Begin();
		}

		/// <summary>
		/// The new snapshot grows from zero to full size while turning from initAngle to 0 with an
		/// ease-out. For 0 to 90 degrees, the old image turns 0 to 45 while shrinking and the new
		/// one comes from -45 to 0 while growing.
		/// </summary>
		private void firstRotationStepCompleted(int requiredWidth, int requiredHeight, int initAngle, Image nextlyGrabbed)
		{
			CubicEase easingFunction = new CubicEase();
			easingFunction.EasingMode = EasingMode.EaseOut;
			Storyboard sb = new Storyboard();

			// EVENEMENT EN FIN DANIMATION
			sb.Completed += rotationCompleted;
			DoubleAnimation animationRotation = new DoubleAnimation(initAngle, 0, new Duration(TimeSpan.FromMilliseconds(400)));
			DoubleAnimation animationWidth = new DoubleAnimation(0, requiredWidth, new Duration(TimeSpan.FromMilliseconds(400)));
			DoubleAnimation animationHeight = new DoubleAnimation(0, requiredHeight, new Duration(TimeSpan.FromMilliseconds(400)));
			animationRotation.EasingFunction = easingFunction;
			animationWidth.EasingFunction = easingFunction;
			animationHeight.EasingFunction = easingFunction;
			sb.Children.Add(animationRotation);
			sb.Children.Add(animationWidth);
			sb.Children.Add(animationHeight);
			Storyboard.SetTarget(animationRotation, nextlyGrabbed);
			Storyboard.SetTargetProperty(animationRotation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
			Storyboard.SetTarget(animationWidth, nextlyGrabbed);
			Storyboard.SetTargetProperty(animationWidth, new PropertyPath(FrameworkElement.WidthProperty));
			Storyboard.SetTarget(animationHeight, nextlyGrabbed);
			Storyboard.SetTargetProperty(animationHeight, new PropertyPath(FrameworkElement.HeightProperty));
			rootParent.Children.Clear();
			rootParent.Children.Add(nextlyGrabbed);
			String logAnimation = " | CollimatorUIWindow | View | Animating 2d rotation step from " + animationWidth.From + " to " + animationWidth.To + "(Width) ; from " + animationHeight.From + " to " + animationHeight.To + "(Height) ; from " + animationRotation.From + " to " + animationRotation.To + "(Rotate)";
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + logAnimation);
			sb.Begin();
		}

		private void rotationCompleted(object sender, EventArgs e)
		{
			// The live layout replaces the snapshot and mainLayout is enabled again, ending the
			// block that rotate started.
			rootParent.Children.Clear();
			rootParent.Children.Add(resolutionStretcher);
			mainLayout.IsEnabled = true;
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | mainLayout.IsEnabled = true (rotationCompleted())");
			// A deferred rotation runs before subscribers are told, so
			// lockControlsWhenAnimationEnds waits until the layout has settled.
			if (delayRotate)
			{
				delayRotate = false;
				rotationAnalysis(lastTiltingValue);
			}
			else
			{
				if (RotationCompleted != null)
				{
					RotationCompleted(this, new EventArgs());
				}
			}

		}

		public delegate void RotationCompletedHandler(object sender, EventArgs e);
		public event RotationCompletedHandler RotationCompleted;

		/// <summary>
		/// Applies the sizes for the target orientation and moves the panels so the panel in view
		/// stays in view: the offset and the panel positions from the old orientation decide where
		/// each panel goes. When no case matches, the panel positions and the offset are left as
		/// they are.
		/// </summary>
		private void rotationParameters(int angle)
		{
			if (angle == 0 || angle == 180)
			{
				constantInfosPanel.Height = 285;
				constantInfosPanel.Width = layoutWidth;
				scrollViewer.Width = 440;
				scrollViewer.Height = 370;
				locker.Width = 440;
				locker.Height = 370;
				lockGrid.Width = 440;
				lockGrid.Height = 370;
				leftStackPanel.Width = layoutWidth;
				leftStackPanel.ClearValue(HeightProperty);
				rightStackPanel.Width = layoutWidth;
				rightStackPanel.ClearValue(HeightProperty);
				Grid.SetRow(collimatorAperture, 0);
				Grid.SetRow(separatorApertureLight, 0);
				Grid.SetRow(collimatorLightSwitch, 0);
				Grid.SetColumn(collimatorAperture, 0);
				Grid.SetColumn(separatorApertureLight, 1);
				Grid.SetColumn(collimatorLightSwitch, 2);
				mainLayout.Orientation = Orientation.Horizontal;
				scrollViewer.PanningMode = PanningMode.HorizontalOnly;
				// Leaving 90 degrees, the view at offset 0 with the left panel in row 0 puts the
				// left panel in column 0 at offset 0; the other cases map the second row, or the
				// far end, the same way.
				if (Math.Round(scrollViewer.VerticalOffset) == 0 && Grid.GetRow(leftStackPanel) == 0)
				{
					Grid.SetColumn(leftStackPanel, 0);
					Grid.SetColumn(rightStackPanel, 1);
					Grid.SetRow(leftStackPanel, 0);
					Grid.SetRow(rightStackPanel, 0);
					scrollViewer.ScrollToHorizontalOffset(0);
				}
				else if (Math.Round(scrollViewer.VerticalOffset) == 0 && Grid.GetRow(rightStackPanel) == 0)
				{
					Grid.SetColumn(leftStackPanel, 1);
					Grid.SetColumn(rightStackPanel, 0);
					Grid.SetRow(leftStackPanel, 0);
					Grid.SetRow(rightStackPanel, 0);
					scrollViewer.ScrollToHorizontalOffset(0);
				}
				else if (Math.Round(scrollViewer.VerticalOffset) == scrollViewer.Width && Grid.GetRow(leftStackPanel) == 1)
				{
					Grid.SetColumn(leftStackPanel, 1);
					Grid.SetColumn(rightStackPanel, 0);
					Grid.SetRow(leftStackPanel, 0);
					Grid.SetRow(rightStackPanel, 0);
					scrollViewer.ScrollToHorizontalOffset(scrollViewer.Width);
				}
				else if (Math.Round(scrollViewer.VerticalOffset) == scrollViewer.Width && Grid.GetRow(rightStackPanel) == 1)
				{
					Grid.SetColumn(leftStackPanel, 0);
					Grid.SetColumn(rightStackPanel, 1);
					Grid.SetRow(leftStackPanel, 0);
					Grid.SetRow(rightStackPanel, 0);
					scrollViewer.ScrollToHorizontalOffset(scrollViewer.Width);
				}
				mainSeparator.Visibility = Visibility.Hidden;
				mainSeparatorRotation.Angle = 0;
				mainSeparator.Margin = new Thickness(70, 0, 70, 0);
				mainSeparator.Height = 25;
				mainSeparator.Width = horizontalLayoutWidth - 30;
				lockerPanel.FlowDirection = FlowDirection.LeftToRight;
				mirorring.ScaleX = -1;
				tubeWidget.controlsLifter(false);
				// At 0 and 180 degrees the locked end of the locker is offset locker.Width and the
				// open end 0, matching lockControls and lockerSlideCompleted.
				if (!isGUILocked)
					locker.ScrollToHorizontalOffset(0);
				else
					locker.ScrollToHorizontalOffset(locker.Width);
			}
			else if (angle == 90)
			{
				constantInfosPanel.Height = layoutWidth;
				constantInfosPanel.Width = 350;
				scrollViewer.Width = horizontalLayoutWidth;
				scrollViewer.Height = layoutWidth;
				locker.Width = horizontalLayoutWidth;
				locker.Height = layoutWidth;
				leftStackPanel.Height = layoutWidth;
				leftStackPanel.Width = horizontalLayoutWidth;
				rightStackPanel.Height = layoutWidth;
				rightStackPanel.Width = horizontalLayoutWidth;
				lockGrid.Height = 440;
				lockGrid.Width = 330;
				Grid.SetRow(collimatorAperture, 0);
				Grid.SetRow(separatorApertureLight, 1);
				Grid.SetRow(collimatorLightSwitch, 2);
				Grid.SetColumn(collimatorAperture, 0);
				Grid.SetColumn(separatorApertureLight, 0);
				Grid.SetColumn(collimatorLightSwitch, 0);
				mainLayout.Orientation = Orientation.Vertical;
				scrollViewer.PanningMode = PanningMode.VerticalOnly;
				// Entering 90 degrees, the horizontal offset and columns from the landscape layout
				// decide which panel goes in row 0 and whether the view starts at the top or the
				// bottom.
				if (Math.Round(scrollViewer.HorizontalOffset) == 0 && Grid.GetColumn(leftStackPanel) == 0)
				{
					Grid.SetColumn(leftStackPanel, 0);
					Grid.SetColumn(rightStackPanel, 0);
					Grid.SetRow(leftStackPanel, 0);
					Grid.SetRow(rightStackPanel, 1);
					scrollViewer.ScrollToVerticalOffset(0);
				}
				else if (Math.Round(scrollViewer.HorizontalOffset) == 0 && Grid.GetColumn(rightStackPanel) == 0)
				{
					Grid.SetColumn(leftStackPanel, 0);
					Grid.SetColumn(rightStackPanel, 0);
					Grid.SetRow(leftStackPanel, 1);
					Grid.SetRow(rightStackPanel, 0);
					scrollViewer.ScrollToVerticalOffset(0);
				}
				else if (Math.Round(scrollViewer.HorizontalOffset) == scrollViewer.Height && Grid.GetColumn(leftStackPanel) == 1)
				{
					Grid.SetColumn(leftStackPanel, 0);
					Grid.SetColumn(rightStackPanel, 0);
					Grid.SetRow(leftStackPanel, 1);
					Grid.SetRow(rightStackPanel, 0);
					scrollViewer.ScrollToVerticalOffset(scrollViewer.Height);
				}
				else if (Math.Round(scrollViewer.HorizontalOffset) == scrollViewer.Height && Grid.GetColumn(rightStackPanel) == 1)
				{
					Grid.SetColumn(leftStackPanel, 0);
					Grid.SetColumn(rightStackPanel, 0);
					Grid.SetRow(leftStackPanel, 0);
					Grid.SetRow(rightStackPanel, 1);
					scrollViewer.ScrollToVerticalOffset(scrollViewer.Height);
				}
				mainSeparator.Visibility = Visibility.Visible;
				mainSeparatorRotation.Angle = 90;
				mainSeparator.Margin = new Thickness(0, 60, 0, 60);
				mainSeparator.Height = 1;
				mainSeparator.Width = layoutHeight - 170;
				tubeWidgetRotation.Angle = 0;
				tubeWidgetScaling.ScaleX = -1;
				tubeWidgetScaling.ScaleY = 1;
				tubeWidget.controlsLifter(true);
				lockerPanel.FlowDirection = FlowDirection.RightToLeft;
				mirorring.ScaleX = 1;
				// At 90 degrees the locked end of the locker is offset 0, matching the 90-degree
				// target in lockControls.
				if (isGUILocked)
					locker.ScrollToHorizontalOffset(0);
				else
					locker.ScrollToHorizontalOffset(locker.Height);
			}
			// The tube widget's 90-degree transform is set in the branch above; 0 and 180 degrees
			// differ only in the rotation angle.
			if (angle == 180)
			{
				tubeWidgetRotation.Angle = 90;
				tubeWidgetScaling.ScaleX = 1;
				tubeWidgetScaling.ScaleY = -1;
			}
			else if (angle == 0)
			{
				tubeWidgetRotation.Angle = -90;
				tubeWidgetScaling.ScaleX = 1;
				tubeWidgetScaling.ScaleY = -1;
			}
		}

		private void collimatorFilterChanged(object o, IntEventArgs e)
		{
			// Both selectors follow the filter reported by the table, whichever one is visible.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Refresh)delegate
			{
				int filterID = e.myParam;
				collimatorFilterSelector.selectById(filterID + "");
				collimatorFilterPopupSelector.selectById(filterID + "");
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | collimatorFilterSelector.selectById(" + filterID + ")");
			});
		}

		/// <summary>
		/// Applies the same sizes as readyForLoad without snapshots or animation; used by the
		/// constructor for the first layout.
		/// </summary>
		private void initializeRotation(int angle)
		{
			rotationParameters(angle);
			if (angle == 0 || angle == 180)
			{
				mainLayout.Width = layoutWidth;
				mainLayout.Height = mainLayoutWidth;
			}
			else if (angle == 90)
			{
				mainLayout.Width = mainLayoutWidth;
				mainLayout.Height = layoutWidth;
			}
			mainLayoutRotation.Angle = angle;
		}

		private void jogsRestricted(object sender, ObjectEventArgs<MovementsForbidden> e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				// IrisEnabled's setter has no equality check, so it is compared first to avoid a
				// PropertyChanged and a trace on every repeated event.
				if (IrisEnabled != !e.myParam.irisForbidden)
					IrisEnabled = !e.myParam.irisForbidden;

				tubeWidget.TubeEnabled = !e.myParam.tubeForbidden;
				tubeWidget.ColumnEnabled = !e.myParam.columnForbidden;
				tubeWidget.LifterEnabled = !e.myParam.lifterForbidden;
				tubeWidget.FocalEnabled = !e.myParam.focalForbidden;
			});
		}

		private void contextIsLoaded(object sender, ObjectEventArgs<ImagerExamID> e)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				// These answer codes are what the direct-mode switch in directModeTimerElapsed
				// waits for: 5 when a context was loaded, 58 when the loaded context is null.
				if (e.myParam != null) myMainProcess.newAnswerReceived(5, true);
				else myMainProcess.newAnswerReceived(58, true);
			});
		}

		private void directModeTimerElapsed(object sender, RoutedEventArgs e)
		{
			// Checks the same rule as TrackingSwitchAllowed again with fresh data; only when
			// exactly one direct-mode context is selectable here does it build the three steps
			// below and hand them to executeCompositeCommands in queue order, with a final
			// delegate that clears isProcessingSomething.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | directModeTimerElapsed");
				HashSet<WorkstationID> workstationsSelectables = this.myCorrespondanceTables.getCurrentSelectables().workstationsSelectables;
				ImagerExamContexts imagerContexts = myConn.getContextsByMode(1); // mode direct
				if (imagerContexts.Count() == 1 && WorkstationID.Contains(workstationsSelectables, imagerContexts.First().myID))
				{
					ImagerExamID toRestore = imagerContexts.First().myID;

					Queue<PlatinumProcess.Execute> switchCommands = new Queue<PlatinumProcess.Execute>();

					switchCommands.Enqueue(delegate
					{
						// First step: marks the application busy, accepts answers 5, 58 or 12,
						// starts the timeout and asks the table to load the direct-mode context.
						myApp.isProcessingSomething = true;
						myMainProcess.resetPossibleAnswers();
						myMainProcess.addPossibleAnswer(5);
						myMainProcess.addPossibleAnswer(58);
						myMainProcess.addPossibleAnswer(12);
						myMainProcess.startProcessTimeout(directModeSwitchTimeout);
						myTableManager.loadDirectModeContextImmediatly(toRestore);
					});
					switchCommands.Enqueue(delegate
					{
						myMainProcess.resetProcessTimer();
						if (this.myMainProcess.getAnswer(5))
						{
							// After a loaded context, a workstation change is requested only when
							// the generator is connected and the known workstation is missing or
							// differs from the context's; answer 45 comes from
							// systemUpdatesReceived.
							if (this.myGeneratorManager.isConnected() && (this.myWSGeneID == null || this.myWSGeneID != toRestore.geneID))
							{
								myMainProcess.resetPossibleAnswers();
								myMainProcess.addPossibleAnswer(45);
								myMainProcess.addPossibleAnswer(12);
								this.myMainProcess.startProcessTimeout(10000);
								this.myCorrespondanceTables.workstationChangeQuery(Convert.ToByte(toRestore.geneID));
							}
							else
								this.myMainProcess.endOfProcess();
						}
						else if (this.myMainProcess.getAnswer(58))
						{
							// Answer 58 ends the process with a log, as does answer 12 in the
							// branch below, which the code logs as a timeout.
							myLogs.addLogEntry("Unable to load context (table mode = " + toRestore.tableMode + " ; imager = " + toRestore.myImager + ")", 1);
							this.myMainProcess.endOfProcess();
						}
						else if (this.myMainProcess.getAnswer(12))
						{
							myLogs.addLogEntry(directModeSwitchTimeout + " timeout while switching to direct mode (table mode = " + toRestore.tableMode + " ; imager = " + toRestore.myImager, 1);
							this.myMainProcess.endOfProcess();
						}
					});
					switchCommands.Enqueue(delegate
					{
						myMainProcess.resetProcessTimer();
						// Last step: after a workstation change request, only answer 12 is logged,
						// and the process ends either way.
						if (this.myMainProcess.getAnswer(12))
						{
							myLogs.addLogEntry("Timeout while loading gene workstation of the context (table mode = " + toRestore.tableMode + " ; imager = " + toRestore.myImager, 1);
						}
						this.myMainProcess.endOfProcess();
					});
					myMainProcess.executeCompositeCommands(switchCommands, "directModeTimerElapsed (Collimator UI)", delegate
						{
							myApp.isProcessingSomething = false;
						});
				}
			});
		}

		private void systemUpdatesReceived(object sender, ObjectEventArgs<SystemSettingsUpdates> updates)
		{
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, (Refresh)delegate
			{
				// The workstation byte is stored before answer 45 is fed, so a step that reads
				// myWSGeneID after this answer sees the new value.
				myWSGeneID = Convert.ToByte(updates.myParam.Workstation);
				myMainProcess.newAnswerReceived(45, true);
			});
		}

		private void tableAligned(object sender, BoolEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Refresh)delegate
			{
				// The table reports alignment, and direct mode is its negation; the comparison
				// avoids a repeated PropertyChanged.
				if (this.InDirectMode != !e.myParam) this.InDirectMode = !e.myParam;
			});
		}

		/// <summary>
		/// The locker follows the finger without the scroll factor: the vertical movement at 0 and
		/// 180 degrees (reversed at 180), the horizontal movement at 90, ignored until it exceeds
		/// one unit, and clamped to 0 through twice locker.Width.
		/// </summary>
		private void lockerMouseMoved(object sender, MouseEventArgs e)
		{
			if (Mouse.LeftButton == MouseButtonState.Pressed && originLockHorizontalOffset != null)
			{
				System.Windows.Point currentPoint = this.PointToScreen(Mouse.GetPosition(this));
				double yOff = (currentPoint.Y - originLockerPoint.Y) * getStretcherYMultiplyFactor();
				double xOff = (currentPoint.X - originLockerPoint.X) * getStretcherXMultiplyFactor();
				if (mainLayoutRotation.Angle == 0 && Math.Abs(yOff) > 1)
				{
					double destination = Convert.ToDouble(originLockHorizontalOffset) + yOff;
					destination = scrollLimitations(destination, Convert.ToUInt32(locker.Width * 2));
					locker.ScrollToHorizontalOffset(destination);
				}
				else if (mainLayoutRotation.Angle == 180 && Math.Abs(yOff) > 1)
				{
					double destination = Convert.ToDouble(originLockHorizontalOffset) - yOff;
					destination = scrollLimitations(destination, Convert.ToUInt32(locker.Width * 2));
					locker.ScrollToHorizontalOffset(destination);
				}
				else if (mainLayoutRotation.Angle == 90 && Math.Abs(xOff) > 1)
				{
					double destination = Convert.ToDouble(originLockHorizontalOffset) - xOff;
					destination = scrollLimitations(destination, Convert.ToUInt32(locker.Width * 2));
					locker.ScrollToHorizontalOffset(destination);
				}
			}
		}

		private void lockerMousePressed(object sender, MouseButtonEventArgs e)
		{
			// As for the scroll viewer, a press while canScroll is false records no origin, so
			// lockerMouseMoved ignores it.
			if (canScroll)
			{
				originLockerPoint = this.PointToScreen(Mouse.GetPosition(this));
				originLockHorizontalOffset = locker.HorizontalOffset;
			}
			else
				originLockHorizontalOffset = null;
		}

		private void lockerMouseReleased(object sender, MouseButtonEventArgs e)
		{
			// A release on the locker snaps it to an end, which may unlock the GUI in
			// lockerSlideCompleted.
			anchorLockerSlide();
		}

		private void lockerMouseLeave(object sender, MouseEventArgs e)
		{
			anchorLockerSlide();
		}

		private void anchorLockerSecurity()
		{
			// Stopping before starting makes the two seconds count from the latest disable, not
			// from an earlier one.
			if (this.anchorLockerTimer.Enabled) anchorLockerTimer.Stop();
			anchorLockerTimer.Start();
		}

		private void containerSecurity()
		{
			if (this.containerTimer.Enabled) containerTimer.Stop();
			containerTimer.Start();
		}

		private void mainLayoutSecurity()
		{
			if (this.mainLayoutTimer.Enabled) mainLayoutTimer.Stop();
			mainLayoutTimer.Start();
		}

		/// <summary>
		/// Snaps the locker to its nearer end unless it is already at an end: width 440 and offset
		/// 300 go to 440, and offset 100 goes to 0. The upper container and the scroll viewer are
		/// disabled during the 400 ms animation so the panels cannot move meanwhile.
		/// </summary>
		private void anchorLockerSlide()
		{
			try
			{
				if (upperContainer.IsEnabled && locker.HorizontalOffset != 0 && locker.HorizontalOffset != locker.Width)
				{
					if (!double.IsNaN(locker.Width) && locker.Width > 0 && !double.IsNaN(locker.HorizontalOffset) && locker.HorizontalOffset >= 0)
					{
						CubicEase easingFunction = new CubicEase();
						easingFunction.EasingMode = EasingMode.EaseOut;
						Storyboard sb = new Storyboard();
						sb.Completed += lockerSlideCompleted;
						upperContainer.IsEnabled = false;
						Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | upperContainer.IsEnabled = false (anchorLockerSlide())");
						scrollViewer.IsEnabled = false;
						Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | scrollViewer.IsEnabled = false (anchorLockerSlide())");
						anchorLockerSecurity();
						DoubleAnimation animation;
						if (locker.HorizontalOffset > locker.Width / 2)
							animation = new DoubleAnimation(locker.HorizontalOffset, locker.Width, new Duration(TimeSpan.FromMilliseconds(400)));
						else
							animation = new DoubleAnimation(locker.HorizontalOffset, 0, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
						animation.EasingFunction = easingFunction;
						sb.Children.Add(animation);
						Storyboard.SetTargetName(animation, locker.Name);
						Storyboard.SetTargetProperty(animation, new PropertyPath(AnimatableScrollViewer.CurrentHorizontalOffsetProperty));
						Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | Animating anchor locker slide from " + animation.From + " to " + animation.To);
						sb.Begin(this.locker);
					}
					else
						myLogs.addLogEntry("Unable to slide anchor locker with values (" + locker.Width + " ; " + locker.HorizontalOffset + ")", 1);
				}
			}
			catch (Exception e)
			{
				// On failure only the upper container is re-enabled here; the anchor-locker
				// watchdog covers the scroll viewer once it has been started.
				upperContainer.IsEnabled = true;
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | upperContainer.IsEnabled = true (anchorLockerSlide() exception)");
				myLogs.addLogEntry("Unable to slide anchor locker - " + PlatinumTools.getEntireExceptionMessage(e), 1);
			}
		}

		private void lockerSlideCompleted(object sender, EventArgs e)
		{
			// Every element any slide may have disabled is re-enabled and the drag origins
			// cleared, so a finger still down cannot keep dragging.
			originHorizontalOffset = null;
			originVerticalOffset = null;
			originLockHorizontalOffset = null;
			canScroll = true;
			container.IsEnabled = true;
			upperContainer.IsEnabled = true;
			scrollViewer.IsEnabled = true;
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | container.IsEnabled = true (lockerSlideCompleted())");
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | upperContainer.IsEnabled = true (lockerSlideCompleted())");
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | scrollViewer.IsEnabled = true (lockerSlideCompleted())");
			// The GUI unlocks only when the locker ended at its open end, offset locker.Width at
			// 90 degrees or 0 at 0 and 180; a snap back to the locked end keeps the lock, and
			// unlocking arms the countdown again.
			if (Math.Round(locker.HorizontalOffset) == locker.Width && mainLayoutRotation.Angle == 90 || Math.Round(locker.HorizontalOffset) == 0 && (mainLayoutRotation.Angle == 0 || mainLayoutRotation.Angle == 180))
			{
				isGUILocked = false;
				lockGrid.Visibility = Visibility.Hidden;
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | lockGrid hidden (lockerSlideCompleted()) - locker.HorizontalOffset = " + locker.HorizontalOffset + " ; locker.Width = " + locker.Width + " ; mainLayoutRotation.Angle = " + mainLayoutRotation.Angle);
				startLockTimer();
			}
		}
		#endregion
		#region Tactile methods

		private void panelWidgetSelectionQuery(object sender, MouseButtonEventArgs e)
		{
			// Shows the table controls and hides the tube controls, keeping the two toggle buttons
			// in step; marking the press handled keeps ancestor handlers from taking it.
			this.tableControlWidget.Visibility = Visibility.Visible;
			this.tubeControlWidget.Visibility = Visibility.Collapsed;
			this.tubeButton.IsChecked = false;
			this.panelButton.IsChecked = true;
			e.Handled = true;
		}


		private void tubeWidgetSelectionQuery(object sender, MouseButtonEventArgs e)
		{
			this.tableControlWidget.Visibility = Visibility.Collapsed;
			this.tubeControlWidget.Visibility = Visibility.Visible;
			this.panelButton.IsChecked = false;
			this.tubeButton.IsChecked = true;
			e.Handled = true;
		}

		private void lifter_SID_Plus_Pushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | lifter_SID_Plus_Pushed");
			lock (speedsLock)
			{
				// The same buttons drive the lifter or the focal axis depending on the tube
				// widget's mode; rotationParameters switches that mode to the lifter at 90 degrees
				// and away from it at 0 and 180.
				if (tubeWidget.IsControllingLifter)
					mySpeeds.lifterSpeed = Convert.ToInt16(myApp.settings.TouchLifterSpeed);
				else
					mySpeeds.focalSpeed = Convert.ToInt16(myApp.settings.TouchFocalSpeed);
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void lifter_SID_Plus_Released(object sender, RoutedEventArgs e) { }

		private void lifter_SID_Minus_Pushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | lifter_SID_Minus_Pushed");
			lock (speedsLock)
			{
				if (tubeWidget.IsControllingLifter)
					mySpeeds.lifterSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchLifterSpeed));
				else
					mySpeeds.focalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchFocalSpeed));
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void lifter_SID_Minus_Released(object sender, RoutedEventArgs e) { }

		private void column_Plus_Pushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | column_Plus_Pushed");
			lock (speedsLock)
			{
				// Column plus sends the negated TouchColumnSpeed and column minus the positive
				// value; like every jog here, the speed stays set until security sends a released
				// command.
				mySpeeds.columnSpeed = Convert.ToInt16(-myApp.settings.TouchColumnSpeed);
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void column_Plus_Released(object sender, RoutedEventArgs e) { }

		private void column_Minus_Pushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | column_Minus_Pushed");
			lock (speedsLock)
			{
				mySpeeds.columnSpeed = Convert.ToInt16(myApp.settings.TouchColumnSpeed);
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void column_Minus_Released(object sender, RoutedEventArgs e) { }

		private void tube_Plus_Pushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | tube_Plus_Pushed");
			lock (speedsLock)
			{
				// The tube direction follows PositiveTiltingClockwise: when it is true, plus sends
				// the positive speed and minus the negative; when false, the reverse.
				if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
					mySpeeds.tubeSpeed = Convert.ToInt16(myApp.settings.TouchTubeSpeed);
				else
					mySpeeds.tubeSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchTubeSpeed));
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void tube_Plus_Released(object sender, RoutedEventArgs e) { }

		private void tube_Minus_Pushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | tube_Minus_Pushed");
			lock (speedsLock)
			{
				if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
					mySpeeds.tubeSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchTubeSpeed));
				else
					mySpeeds.tubeSpeed = Convert.ToInt16(myApp.settings.TouchTubeSpeed);
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void tube_Minus_Released(object sender, RoutedEventArgs e) { }

		private void openIris(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | openIris");
			// The iris takes a jog value instead of a speed in mySpeeds: +100 opens, -100 closes,
			// and 0, sent by stopIris, stops it.
			myTableManager.setIrisJogValue(100);
		}
		private void closeIris(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | closeIris");
			myTableManager.setIrisJogValue(-100);
		}
		private void stopIris(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | stopIris");
			myTableManager.setIrisJogValue(0);
		}

		private void panelCenterPushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | panelCenterPushed");
			// Centering is a flag on mySpeeds, set here without speedsLock; security clears it and
			// calls centerPanel(false) on release.
			mySpeeds.panelCentering = true;
			myTableManager.centerPanel(true);
		}
		private void panelDownPushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | panelDownPushed");
			lock (speedsLock)
			{
				// Screen directions map to table axes by the layout angle: down is +longitudinal
				// at 0 degrees, -longitudinal at 180 and -transversal at 90; the other arrows
				// follow the same rotation.
				if (mainLayoutRotation.Angle == 0)
					mySpeeds.longitudinalSpeed = Convert.ToInt16(myApp.settings.TouchLongSpeed);
				else if (mainLayoutRotation.Angle == 180)
					mySpeeds.longitudinalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchLongSpeed));
				else if (mainLayoutRotation.Angle == 90)
					mySpeeds.transversalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchTransSpeed));
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void panelLeftPushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | panelLeftPushed");
			lock (speedsLock)
			{
				if (mainLayoutRotation.Angle == 0)
					mySpeeds.transversalSpeed = Convert.ToInt16(myApp.settings.TouchTransSpeed);
				else if (mainLayoutRotation.Angle == 180)
					mySpeeds.transversalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchTransSpeed));
				else if (mainLayoutRotation.Angle == 90)
					mySpeeds.longitudinalSpeed = Convert.ToInt16(myApp.settings.TouchLongSpeed);
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void panelRightPushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | panelRightPushed");
			lock (speedsLock)
			{
				if (mainLayoutRotation.Angle == 0)
					mySpeeds.transversalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchTransSpeed));
				else if (mainLayoutRotation.Angle == 180)
					mySpeeds.transversalSpeed = Convert.ToInt16(myApp.settings.TouchTransSpeed);
				else if (mainLayoutRotation.Angle == 90)
					mySpeeds.longitudinalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchLongSpeed));
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void panelUpPushed(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | panelUpPushed");
			lock (speedsLock)
			{
				if (mainLayoutRotation.Angle == 0)
					mySpeeds.longitudinalSpeed = Convert.ToInt16(-Convert.ToInt16(myApp.settings.TouchLongSpeed));
				else if (mainLayoutRotation.Angle == 180)
					mySpeeds.longitudinalSpeed = Convert.ToInt16(myApp.settings.TouchLongSpeed);
				else if (mainLayoutRotation.Angle == 90)
					mySpeeds.transversalSpeed = Convert.ToInt16(myApp.settings.TouchTransSpeed);
				myTableManager.setTouchScreenCommands(mySpeeds);
			}
		}
		private void panelCenterReleased(object sender, RoutedEventArgs e) { }
		private void panelDownReleased(object sender, RoutedEventArgs e) { }
		private void panelLeftReleased(object sender, RoutedEventArgs e) { }
		private void panelRightReleased(object sender, RoutedEventArgs e) { }
		private void panelUpReleased(object sender, RoutedEventArgs e) { }
		#endregion
		#region Generator parameters

		private void increaseKv(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | increaseKv");
			// Generator parameter changes go through the correspondance tables, true meaning the
			// double step; the displayed values change only when RadioParametersUpdated reports
			// them back.
			myCorrespondanceTables.increaseKv(false);
		}
		private void doubleIncreaseKv(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleIncreaseKv");
			myCorrespondanceTables.increaseKv(true);
		}
		private void decreaseKv(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | decreaseKv");
			myCorrespondanceTables.decreaseKv(false);
		}
		private void doubleDecreaseKv(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleDecreaseKv");
			myCorrespondanceTables.decreaseKv(true);
		}
		private void increaseMa(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | increaseMa");
			myCorrespondanceTables.increaseMa(false);
		}
		private void doubleIncreaseMa(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleIncreaseMa");
			myCorrespondanceTables.increaseMa(true);
		}
		private void decreaseMa(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | decreaseMa");
			myCorrespondanceTables.decreaseMa(false);
		}
		private void doubleDecreaseMa(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleDecreaseMa");
			myCorrespondanceTables.decreaseMa(true);
		}
		private void increaseMas(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | increaseMas");
			myCorrespondanceTables.increaseMas(false);
		}
		private void doubleIncreaseMas(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleIncreaseMas");
			myCorrespondanceTables.increaseMas(true);
		}
		private void decreaseMas(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | decreaseMas");
			myCorrespondanceTables.decreaseMas(false);
		}
		private void doubleDecreaseMas(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleDecreaseMas");
			myCorrespondanceTables.decreaseMas(true);
		}
		private void increaseMs(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | increaseMs");
			myCorrespondanceTables.increaseMs(false);
		}
		private void doubleIncreaseMs(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleIncreaseMs");
			myCorrespondanceTables.increaseMs(true);
		}
		private void decreaseMs(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | decreaseMs");
			myCorrespondanceTables.decreaseMs(false);
		}
		private void doubleDecreaseMs(object sender, RoutedEventArgs e)
		{
			Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | Control | doubleDecreaseMs");
			myCorrespondanceTables.decreaseMs(true);
		}
		#endregion
		#region WPF property management

		/// <summary>
		/// Each of these properties compares the new value before calling SetValue and
		/// onPropertyChanged, so an unchanged value causes no PropertyChanged and no trace; a write
		/// made through SetValue directly, as a binding does, bypasses onPropertyChanged.
		/// </summary>
		public static readonly DependencyProperty CollimatorLongProperty = DependencyProperty.Register("CollimatorLong", typeof(UInt16), typeof(CollimatorUIWindow));
		/// <summary>
		/// Longitudinal collimator position (in cm) according to the last changes received
		/// </summary>
		public UInt16 CollimatorLong
		{
			get { return (UInt16)GetValue(CollimatorLongProperty); }
			set
			{ 
				if (value != (UInt16)GetValue(CollimatorLongProperty))
				{
					SetValue(CollimatorLongProperty, value);
					onPropertyChanged("CollimatorLong", value);
				} 
			}
		}
		public static readonly DependencyProperty CollimatorCrossProperty = DependencyProperty.Register("CollimatorCross", typeof(UInt16), typeof(CollimatorUIWindow));
		/// <summary>
		/// Transversal collimator position (in cm) according to the last changes received
		/// </summary>
		public UInt16 CollimatorCross
		{
			get { return (UInt16)GetValue(CollimatorCrossProperty); }
			set
			{ 
				if (value != (UInt16)GetValue(CollimatorCrossProperty))
				{
					SetValue(CollimatorCrossProperty, value);
					onPropertyChanged("CollimatorCross", value);
				} 
			}
		}
		public static readonly DependencyProperty SIDProperty = DependencyProperty.Register("SID", typeof(UInt16), typeof(CollimatorUIWindow));
		/// <summary>
		/// Source to image distance (in cm) according to the last changes received
		/// </summary>
		public UInt16 SID
		{
			get { return (UInt16)GetValue(SIDProperty); }
			set
			{ 
				if (value != (UInt16)GetValue(SIDProperty))
				{
					SetValue(SIDProperty, value);
					onPropertyChanged("SID", value);
				} 
			}
		}

		public static readonly DependencyProperty GridStatusProperty = DependencyProperty.Register("GridStatus", typeof(string), typeof(CollimatorUIWindow));
		
		/// <summary>
		/// The incoming value must not be null because its Equals is called; the first set compares
		/// against the null default and so always stores, as with the constructor's "???".
		/// </summary>
		public string GridStatus
		{
			get { return (string)GetValue(GridStatusProperty); }
			set
			{ 
				if (!value.Equals(this.GridStatus))
				{
					SetValue(GridStatusProperty, value);
					onPropertyChanged("GridStatus", value);
				} 
			}
		}

		public static readonly DependencyProperty CassetteFormatProperty = DependencyProperty.Register("CassetteFormat", typeof(string), typeof(CollimatorUIWindow));

		/// <summary>
		/// Same rule as GridStatus: a non-null value is required, and "OUT", "NO", "???" or a size
		/// text replaces the null default on the first set.
		/// </summary>
		public string CassetteFormat
		{
			get { return (string)GetValue(CassetteFormatProperty); }
			set
			{ 
				if (!value.Equals(CassetteFormat))
				{					
					SetValue(CassetteFormatProperty, value);
					onPropertyChanged("CassetteFormat", value);
				} 
			}
		}

		public static readonly DependencyProperty TableReadyProperty = DependencyProperty.Register("TableReady", typeof(bool), typeof(CollimatorUIWindow));
		/// <summary>
		/// Whether or not the table server is online and connected to the UI
		/// </summary>
		public bool TableReady
		{
			get { return (bool)GetValue(TableReadyProperty); }
			set
			{ 
				if (value != (bool)GetValue(TableReadyProperty))
				{
					SetValue(TableReadyProperty, value);
					onPropertyChanged("TableReady", value);
				} 
			}
		}

		public static readonly DependencyProperty IrisEnabledProperty = DependencyProperty.Register("IrisEnabled", typeof(bool), typeof(CollimatorUIWindow));
		/// <summary>
		/// Whether or not the iris control is enabled
		/// </summary>
		public bool IrisEnabled
		{
			// Unlike most properties here, there is no equality check: every set raises
			// PropertyChanged and writes a trace, so callers compare first.
			get { return (bool)GetValue(IrisEnabledProperty); }
			set 
			{ 
				SetValue(IrisEnabledProperty, value);
				onPropertyChanged("IrisEnabled", value);
			}
		}

		public static readonly DependencyProperty EmergencyButtonProperty = DependencyProperty.Register("EmergencyButton", typeof(bool), typeof(CollimatorUIWindow));
		/// <summary>
		/// Emergency button state
		/// </summary>
		public bool EmergencyButton
		{
			get { return (bool)GetValue(EmergencyButtonProperty); }
			set
			{ 
				if (value != (bool)GetValue(EmergencyButtonProperty))
				{
					SetValue(EmergencyButtonProperty, value);
					onPropertyChanged("EmergencyButton", value);
				} 
			}
		}

		public static readonly DependencyProperty SuspensionEmergencyProperty = DependencyProperty.Register("SuspensionEmergency", typeof(bool), typeof(CollimatorUIWindow));
		/// <summary>
		/// Suspension emergency state
		/// </summary>
		public bool SuspensionEmergency
		{
			get { return (bool)GetValue(SuspensionEmergencyProperty); }
			set
			{ 
				if (value != (bool)GetValue(SuspensionEmergencyProperty))
				{
					SetValue(SuspensionEmergencyProperty, value);
					onPropertyChanged("SuspensionEmergency", value);
				} 
			}
		}

		public static readonly DependencyProperty TrackingSwitchAllowedProperty = DependencyProperty.Register("TrackingSwitchAllowed", typeof(bool), typeof(CollimatorUIWindow));

		public bool TrackingSwitchAllowed
		{
			get { return (bool)GetValue(TrackingSwitchAllowedProperty); }
			set
			{ 
				if (value != (bool)GetValue(TrackingSwitchAllowedProperty))
				{
					SetValue(TrackingSwitchAllowedProperty, value);
					onPropertyChanged("TrackingSwitchAllowed", value);
				} 
			}
		}

		public static readonly DependencyProperty InDirectModeProperty = DependencyProperty.Register("InDirectMode", typeof(bool), typeof(CollimatorUIWindow));

		public bool InDirectMode
		{
			get { return (bool)GetValue(InDirectModeProperty); }
			set
			{ 
				if (value != (bool)GetValue(InDirectModeProperty))
				{
					SetValue(InDirectModeProperty, value);
					onPropertyChanged("InDirectMode", value);
				}
			}
		}

		public static readonly DependencyProperty generatorReadyProperty = DependencyProperty.Register("generatorReady", typeof(bool), typeof(CollimatorUIWindow));
		/// <summary>
		/// Whether or not the generator is connected to server front-end and back-end
		/// </summary>
		public bool generatorReady
		{
			// Set without an equality check, so each generator connection event raises
			// PropertyChanged and a trace even when the state is unchanged.
			get { return (bool)GetValue(generatorReadyProperty); }
			set 
			{ 
				SetValue(generatorReadyProperty, value);
				onPropertyChanged("generatorReady", value);
			}
		}

		public static readonly DependencyProperty graphyXRProperty = DependencyProperty.Register("graphyXR", typeof(bool), typeof(CollimatorUIWindow));
		/// <summary>
		/// Whether or not X-ray emission has been pushed by the user on the concerned workstation
		/// </summary>
		public bool graphyXR
		{
			get { return (bool)GetValue(graphyXRProperty); }
			set 
			{ 
				SetValue(graphyXRProperty, value);
				onPropertyChanged("graphyXR", value);
			}
		}

		#endregion
		#region UI Availability

		/// <summary>
		/// The availability sets are plain dependency properties without onPropertyChanged; the
		/// constructor assigns them once from the main page.
		/// </summary>
		public static readonly DependencyProperty MasAvailabilityProperty = DependencyProperty.Register("MasAvailability", typeof(HashSet<string>), typeof(CollimatorUIWindow));

		public HashSet<string> MasAvailability
		{
			get { return (HashSet<string>)GetValue(MasAvailabilityProperty); }
			set { SetValue(MasAvailabilityProperty, value); }
		}
		public static readonly DependencyProperty MaAvailabilityProperty = DependencyProperty.Register("MaAvailability", typeof(HashSet<string>), typeof(CollimatorUIWindow));

		public HashSet<string> MaAvailability
		{
			get { return (HashSet<string>)GetValue(MaAvailabilityProperty); }
			set { SetValue(MaAvailabilityProperty, value); }
		}
		public static readonly DependencyProperty MaVisibilityProperty = DependencyProperty.Register("MaVisibility", typeof(HashSet<string>), typeof(CollimatorUIWindow));

		public HashSet<string> MaVisibility
		{
			get { return (HashSet<string>)GetValue(MaVisibilityProperty); }
			set { SetValue(MaVisibilityProperty, value); }
		}
		public static readonly DependencyProperty MsMasVisibilityProperty = DependencyProperty.Register("MsMasVisibility", typeof(HashSet<string>), typeof(CollimatorUIWindow));

		public HashSet<string> MsMasVisibility
		{
			get { return (HashSet<string>)GetValue(MsMasVisibilityProperty); }
			set { SetValue(MsMasVisibilityProperty, value); }
		}
		public static readonly DependencyProperty MsAvailabilityProperty = DependencyProperty.Register("MsAvailability", typeof(HashSet<string>), typeof(CollimatorUIWindow));

		public HashSet<string> MsAvailability
		{
			get { return (HashSet<string>)GetValue(MsAvailabilityProperty); }
			set { SetValue(MsAvailabilityProperty, value); }
		}
		#endregion

		#region Model implementation
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The change is traced only when PropertyChanged has subscribers, so with nothing bound
		/// the setters log nothing.
		/// </summary>
		private void onPropertyChanged(String name, Object value)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
				Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | CollimatorUIWindow | View | " + name + "=" + value);

			}
		}
		#endregion

		/// <summary>
		/// Gérer la libération des ressources de façon explicite.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Disposes the process, the lock timer and the database connection; any exception is
			// logged instead of thrown, so Dispose never fails for the caller.
			try
			{
				if (disposing)
				{
					// Libérer uniquement les ressources managées
					if (this.myMainProcess != null)
						this.myMainProcess.Dispose();
					if (this.myLockTimer != null)
						this.myLockTimer.Dispose();
					if (this.myConn != null)
						this.myConn.Dispose();
				}
			}
			catch (Exception e)
			{
				Logs.Instance.addLogEntry("Unable to dispose (CollimatorUIWindow) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
			}
		}
		public void Dispose()
		{
			// Ne pas changer ce code.  Placez le code de nettoyage dans Dispose(bool disposing) ci-dessus.
			Dispose(true);
			// The finalizer calls Dispose(false), which releases nothing, so suppressing it after
			// an explicit Dispose skips finalization work that would change nothing.
			GC.SuppressFinalize(this);
		}

		// Ce code est ajouté pour implémenter le modèle supprimable correctement.
		~CollimatorUIWindow()
		{
			// Ne pas changer ce code.  Placez le code de nettoyage dans Dispose(bool disposing) ci-dessus.
			Dispose(false);

		}

		/// <summary>
		/// Parameterless delegate type used to cast the anonymous methods passed to BeginInvoke and
		/// the UI-thread helper, since an anonymous method cannot be converted to the base Delegate
		/// type without a concrete delegate type.
		/// </summary>
		private delegate void Refresh();
		#endregion
		#endregion

	}
}
