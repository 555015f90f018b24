/*
 * A WPF page that lets an administrator view and change a set of on/off flags, each saying whether
 * one visual element is available. When the page loads, pageLoaded reads the stored settings
 * through a VisualSettingsConnexion, converts each field to bool and assigns it to the matching
 * dependency property. Those properties hold the edited state until the user leaves the page. Save
 * copies every property into a new VisualSettings, writes it back through the same connection,
 * asks the App to refresh its visuals and returns to the admin frame. Cancel returns without
 * writing anything. The page needs the main window passed to its constructor, because both buttons
 * navigate through it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace PlatinumView {

    /// <summary>
    /// Logique d'interaction pour VisualCustomization.xaml
    /// </summary>
    public partial class VisualCustomization : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Every flag follows the same pattern: a bool dependency property registered with no
        /// metadata, so it defaults to false until pageLoaded assigns it, plus a CLR wrapper whose
        /// setter also raises PropertyChanged. The registered name string, the wrapper name and the
        /// string passed to onPropertyChanged must stay identical, or lookups by name (such as
        /// bindings) stop matching. A WPF binding that writes straight to the dependency property
        /// skips the wrapper's setter, so PropertyChanged fires only when code assigns through the
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty longitudinalPanelAvailableProperty = DependencyProperty.Register("longitudinalPanelAvailable", typeof(bool), typeof(VisualCustomization));
        public bool longitudinalPanelAvailable
        {
            get { return (bool)GetValue(longitudinalPanelAvailableProperty); }
            // SetValue runs before the notification, so a PropertyChanged handler that reads the
            // property already sees the new value. The event is raised even when the value does
            // not change.
            set { SetValue(longitudinalPanelAvailableProperty, value); onPropertyChanged("longitudinalPanelAvailable"); }
        }

        public static readonly DependencyProperty BrightnessAvailableProperty = DependencyProperty.Register("BrightnessAvailable", typeof(bool), typeof(VisualCustomization));
        public bool BrightnessAvailable
        {
            get { return (bool)GetValue(BrightnessAvailableProperty); }
            set { SetValue(BrightnessAvailableProperty, value); onPropertyChanged("BrightnessAvailable"); }
        }

        public static readonly DependencyProperty FlipsAvailableProperty = DependencyProperty.Register("FlipsAvailable", typeof(bool), typeof(VisualCustomization));
        public bool FlipsAvailable
        {
            get { return (bool)GetValue(FlipsAvailableProperty); }
            set { SetValue(FlipsAvailableProperty, value); onPropertyChanged("FlipsAvailable"); }
        }

        public static readonly DependencyProperty CompressionMovementsAvailableProperty = DependencyProperty.Register("CompressionMovementsAvailable", typeof(bool), typeof(VisualCustomization));
        public bool CompressionMovementsAvailable
        {
            get { return (bool)GetValue(CompressionMovementsAvailableProperty); }
            set { SetValue(CompressionMovementsAvailableProperty, value); onPropertyChanged("CompressionMovementsAvailable"); }
        }

        /// <summary>
        /// Loaded from and saved to the settings field of the same name,
        /// FluoroLevelWarningAvailable.
        /// </summary>
        public static readonly DependencyProperty FluoroLevelWarningAvailableProperty = DependencyProperty.Register("FluoroLevelWarningAvailable", typeof(bool), typeof(VisualCustomization));
        public bool FluoroLevelWarningAvailable
        {
            get { return (bool)GetValue(FluoroLevelWarningAvailableProperty); }
            set { SetValue(FluoroLevelWarningAvailableProperty, value); onPropertyChanged("FluoroLevelWarningAvailable"); }
        }

        public static readonly DependencyProperty IrisAvailableProperty = DependencyProperty.Register("IrisAvailable", typeof(bool), typeof(VisualCustomization));
        public bool IrisAvailable
        {
            get { return (bool)GetValue(IrisAvailableProperty); }
            set { SetValue(IrisAvailableProperty, value); onPropertyChanged("IrisAvailable"); }
        }

        /// <summary>
        /// Paired with loadingPosAvailable in VisualSettings in both pageLoaded and
        /// saveButton_Click.
        /// </summary>
        public static readonly DependencyProperty loadingPosAvailableProperty = DependencyProperty.Register("loadingPosAvailable", typeof(bool), typeof(VisualCustomization));
        public bool loadingPosAvailable
        {
            get { return (bool)GetValue(loadingPosAvailableProperty); }
            set { SetValue(loadingPosAvailableProperty, value); onPropertyChanged("loadingPosAvailable"); }
        }

        public static readonly DependencyProperty gridFormatAvailableProperty = DependencyProperty.Register("gridFormatAvailable", typeof(bool), typeof(VisualCustomization));
        public bool gridFormatAvailable
        {
            get { return (bool)GetValue(gridFormatAvailableProperty); }
            set { SetValue(gridFormatAvailableProperty, value); onPropertyChanged("gridFormatAvailable"); }
        }

        public static readonly DependencyProperty gridAlarmAvailableProperty = DependencyProperty.Register("gridAlarmAvailable", typeof(bool), typeof(VisualCustomization));
        public bool gridAlarmAvailable
        {
            get { return (bool)GetValue(gridAlarmAvailableProperty); }
            set { SetValue(gridAlarmAvailableProperty, value); onPropertyChanged("gridAlarmAvailable"); }
        }

        public static readonly DependencyProperty compressionAvailableProperty = DependencyProperty.Register("compressionAvailable", typeof(bool), typeof(VisualCustomization));
        public bool compressionAvailable
        {
            get { return (bool)GetValue(compressionAvailableProperty); }
            set { SetValue(compressionAvailableProperty, value); onPropertyChanged("compressionAvailable"); }
        }

        public static readonly DependencyProperty verticalPosAvailableProperty = DependencyProperty.Register("verticalPosAvailable", typeof(bool), typeof(VisualCustomization));
        public bool verticalPosAvailable
        {
            get { return (bool)GetValue(verticalPosAvailableProperty); }
            set { SetValue(verticalPosAvailableProperty, value); onPropertyChanged("verticalPosAvailable"); }
        }

        public static readonly DependencyProperty nextPatientAvailableProperty = DependencyProperty.Register("nextPatientAvailable", typeof(bool), typeof(VisualCustomization));
        public bool nextPatientAvailable
        {
            get { return (bool)GetValue(nextPatientAvailableProperty); }
            set { SetValue(nextPatientAvailableProperty, value); onPropertyChanged("nextPatientAvailable"); }
        }

        /// <summary>
        /// This property maps to the tempTableModes field of VisualSettings, not to a field named
        /// after alignments. Any rename has to keep both pageLoaded and saveButton_Click pointing
        /// at tempTableModes.
        /// </summary>
        public static readonly DependencyProperty alignmentsAvailableProperty = DependencyProperty.Register("alignmentsAvailable", typeof(bool), typeof(VisualCustomization));
        public bool alignmentsAvailable
        {
            get { return (bool)GetValue(alignmentsAvailableProperty); }
            set { SetValue(alignmentsAvailableProperty, value); onPropertyChanged("alignmentsAvailable"); }
        }

        public static readonly DependencyProperty lightAvailableProperty = DependencyProperty.Register("lightAvailable", typeof(bool), typeof(VisualCustomization));
        public bool lightAvailable
        {
            get { return (bool)GetValue(lightAvailableProperty); }
            set { SetValue(lightAvailableProperty, value); onPropertyChanged("lightAvailable"); }
        }

        public static readonly DependencyProperty transversalPanelAvailableProperty = DependencyProperty.Register("transversalPanelAvailable", typeof(bool), typeof(VisualCustomization));
        public bool transversalPanelAvailable
        {
            get { return (bool)GetValue(transversalPanelAvailableProperty); }
            set { SetValue(transversalPanelAvailableProperty, value); onPropertyChanged("transversalPanelAvailable"); }
        }

        /// <summary>
        /// Stored in the VisualSettings field tubeAvailable, in both directions.
        /// </summary>
        public static readonly DependencyProperty tubeIncidenceAvailableProperty = DependencyProperty.Register("tubeIncidenceAvailable", typeof(bool), typeof(VisualCustomization));
        public bool tubeIncidenceAvailable
        {
            get { return (bool)GetValue(tubeIncidenceAvailableProperty); }
            set { SetValue(tubeIncidenceAvailableProperty, value); onPropertyChanged("tubeIncidenceAvailable"); }
        }

        public static readonly DependencyProperty tiltingAvailableProperty = DependencyProperty.Register("tiltingAvailable", typeof(bool), typeof(VisualCustomization));
        public bool tiltingAvailable
        {
            get { return (bool)GetValue(tiltingAvailableProperty); }
            set { SetValue(tiltingAvailableProperty, value); onPropertyChanged("tiltingAvailable"); }
        }

        public static readonly DependencyProperty lifterAvailableProperty = DependencyProperty.Register("lifterAvailable", typeof(bool), typeof(VisualCustomization));
        public bool lifterAvailable
        {
            get { return (bool)GetValue(lifterAvailableProperty); }
            set { SetValue(lifterAvailableProperty, value); onPropertyChanged("lifterAvailable"); }
        }

        /// <summary>
        /// Stored in the VisualSettings field collimatorAvailable, in both directions.
        /// </summary>
        public static readonly DependencyProperty collimatorBladesAvailableProperty = DependencyProperty.Register("collimatorBladesAvailable", typeof(bool), typeof(VisualCustomization));
        public bool collimatorBladesAvailable
        {
            get { return (bool)GetValue(collimatorBladesAvailableProperty); }
            set { SetValue(collimatorBladesAvailableProperty, value); onPropertyChanged("collimatorBladesAvailable"); }
        }

        public static readonly DependencyProperty columnAvailableProperty = DependencyProperty.Register("columnAvailable", typeof(bool), typeof(VisualCustomization));
        public bool columnAvailable
        {
            get { return (bool)GetValue(columnAvailableProperty); }
            set { SetValue(columnAvailableProperty, value); onPropertyChanged("columnAvailable"); }
        }

        public static readonly DependencyProperty focalAvailableProperty = DependencyProperty.Register("focalAvailable", typeof(bool), typeof(VisualCustomization));
        public bool focalAvailable
        {
            get { return (bool)GetValue(focalAvailableProperty); }
            set { SetValue(focalAvailableProperty, value); onPropertyChanged("focalAvailable"); }
        }

        public static readonly DependencyProperty sidAvailableProperty = DependencyProperty.Register("sidAvailable", typeof(bool), typeof(VisualCustomization));
        public bool sidAvailable
        {
            get { return (bool)GetValue(sidAvailableProperty); }
            set { SetValue(sidAvailableProperty, value); onPropertyChanged("sidAvailable"); }
        }

        /// <summary>
        /// Stored in the VisualSettings field doseAvailable, in both directions.
        /// </summary>
        public static readonly DependencyProperty doseLevelAvailableProperty = DependencyProperty.Register("doseLevelAvailable", typeof(bool), typeof(VisualCustomization));
        public bool doseLevelAvailable
        {
            get { return (bool)GetValue(doseLevelAvailableProperty); }
            set { SetValue(doseLevelAvailableProperty, value); onPropertyChanged("doseLevelAvailable"); }
        }

        /// <summary>
        /// Stored in the VisualSettings field fluoroCurveAvailable, in both directions.
        /// </summary>
        public static readonly DependencyProperty fluoroRADCurveAvailableProperty = DependencyProperty.Register("fluoroRADCurveAvailable", typeof(bool), typeof(VisualCustomization));
        public bool fluoroRADCurveAvailable
        {
            get { return (bool)GetValue(fluoroRADCurveAvailableProperty); }
            set { SetValue(fluoroRADCurveAvailableProperty, value); onPropertyChanged("fluoroRADCurveAvailable"); }
        }

        /// <summary>
        /// Stored in the VisualSettings field absCurveAvailable. ABSAvailable below uses
        /// absAvailable.
        /// </summary>
        public static readonly DependencyProperty ABSCurveAvailableProperty = DependencyProperty.Register("ABSCurveAvailable", typeof(bool), typeof(VisualCustomization));
        public bool ABSCurveAvailable
        {
            get { return (bool)GetValue(ABSCurveAvailableProperty); }
            set { SetValue(ABSCurveAvailableProperty, value); onPropertyChanged("ABSCurveAvailable"); }
        }

        public static readonly DependencyProperty MAGAvailableProperty = DependencyProperty.Register("MAGAvailable", typeof(bool), typeof(VisualCustomization));
        public bool MAGAvailable
        {
            get { return (bool)GetValue(MAGAvailableProperty); }
            set { SetValue(MAGAvailableProperty, value); onPropertyChanged("MAGAvailable"); }
        }

        /// <summary>
        /// Like the Available flags, this is a plain bool round-tripped to the settings field
        /// PopupMAG. It is loaded and saved in the same way, despite its different naming.
        /// </summary>
        public static readonly DependencyProperty PopupMAGProperty = DependencyProperty.Register("PopupMAG", typeof(bool), typeof(VisualCustomization));
        public bool PopupMAG
        {
            get { return (bool)GetValue(PopupMAGProperty); }
            set { SetValue(PopupMAGProperty, value); onPropertyChanged("PopupMAG"); }
        }

        /// <summary>
        /// Another bool round-tripped unchanged to the settings field DetectorsPopup, alongside the
        /// availability flags.
        /// </summary>
        public static readonly DependencyProperty DetectorsPopupProperty = DependencyProperty.Register("DetectorsPopup", typeof(bool), typeof(VisualCustomization));
        public bool DetectorsPopup
        {
            get { return (bool)GetValue(DetectorsPopupProperty); }
            set { SetValue(DetectorsPopupProperty, value); onPropertyChanged("DetectorsPopup"); }
        }

        public static readonly DependencyProperty ABSAvailableProperty = DependencyProperty.Register("ABSAvailable", typeof(bool), typeof(VisualCustomization));
        public bool ABSAvailable
        {
            get { return (bool)GetValue(ABSAvailableProperty); }
            set { SetValue(ABSAvailableProperty, value); onPropertyChanged("ABSAvailable"); }
        }

        public static readonly DependencyProperty FilmScreensAvailableProperty = DependencyProperty.Register("FilmScreensAvailable", typeof(bool), typeof(VisualCustomization));
        public bool FilmScreensAvailable
        {
            get { return (bool)GetValue(FilmScreensAvailableProperty); }
            set { SetValue(FilmScreensAvailableProperty, value); onPropertyChanged("FilmScreensAvailable"); }
        }

        public static readonly DependencyProperty housingAvailableProperty = DependencyProperty.Register("housingAvailable", typeof(bool), typeof(VisualCustomization));
        public bool housingAvailable
        {
            get { return (bool)GetValue(housingAvailableProperty); }
            set { SetValue(housingAvailableProperty, value); onPropertyChanged("housingAvailable"); }
        }

        public static readonly DependencyProperty anodeAvailableProperty = DependencyProperty.Register("anodeAvailable", typeof(bool), typeof(VisualCustomization));
        public bool anodeAvailable
        {
            get { return (bool)GetValue(anodeAvailableProperty); }
            set { SetValue(anodeAvailableProperty, value); onPropertyChanged("anodeAvailable"); }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so a failure here (for example, the
        /// App cast below failing if the running Application is not an App) happens outside the
        /// constructor's try block and is not logged by it.
        /// </summary>
        private Logs myLogs = Logs.Instance;
        /// <summary>
        /// A connection owned by this page. pageLoaded reads through it and saveButton_Click writes
        /// through it.
        /// </summary>
        private VisualSettingsConnexion myConn = new VisualSettingsConnexion();
        /// <summary>
        /// Set only by the constructor. It stays null if the constructor rejects a null window, and
        /// then both button handlers would fail when they call ShowAdminFrame.
        /// </summary>
        private Window1 myMainWindow;
        private App myApp = (App)App.Current;

        /// <summary>
        /// Raised by every property wrapper setter through onPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructeur de la classe VisualCustomization 
        /// </summary>
        /// <param name="mainWindow">Fenêtre principale de l'application</param>
        public VisualCustomization(Window1 mainWindow)
        {
            // Failures here are logged rather than rethrown, so the caller always gets a page
            // object, even if it is not usable.
            try
            {
                // The null check runs before InitializeComponent. With a null window the exception
                // jumps straight to the catch block, and the page is left without its XAML content
                // and without a main window.
                if (mainWindow == null)
                    throw new Exception("The VisualsCustomization page can't find the main window");
                myMainWindow = mainWindow;
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // getEntireExceptionMessage is given the whole exception, so the log line carries
                // its full text and not only the top-level Message.
                myLogs.addLogEntry("VisualCustomization page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Copies the handler into no local variable. It invokes the event only when at least one
        /// subscriber is attached, so a page with no listeners raises nothing.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Méthode déclenchée au chargement de la page permettant d'afficher les éléments visuels en fonction des éléments available en BDD
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            // Only DBException is caught below. An exception of any other type, including one
            // thrown by a Convert.ToBoolean call that cannot convert its field, propagates out of
            // this Loaded handler.
            try
            {
                // One read returns every flag at once. Each assignment below then goes through the
                // wrapper, so each flag also raises PropertyChanged.
                VisualSettings retValues = myConn.getParameters();
                // Convert.ToBoolean turns whatever type the settings field has into bool. A bool
                // passes through unchanged, a number is true when non-zero, and the strings "True"
                // and "False" parse case-insensitively.
                columnAvailable = Convert.ToBoolean(retValues.columnAvailable);
                collimatorBladesAvailable = Convert.ToBoolean(retValues.collimatorAvailable);
                tiltingAvailable = Convert.ToBoolean(retValues.tiltingAvailable);
                focalAvailable = Convert.ToBoolean(retValues.focalAvailable);
                sidAvailable = Convert.ToBoolean(retValues.sidAvailable);
                lifterAvailable = Convert.ToBoolean(retValues.lifterAvailable);
                transversalPanelAvailable = Convert.ToBoolean(retValues.transversalPanelAvailable);
                longitudinalPanelAvailable = Convert.ToBoolean(retValues.longitudinalPanelAvailable);
                tubeIncidenceAvailable = Convert.ToBoolean(retValues.tubeAvailable);
                verticalPosAvailable = Convert.ToBoolean(retValues.verticalPosAvailable);
                loadingPosAvailable = Convert.ToBoolean(retValues.loadingPosAvailable);
                gridAlarmAvailable = Convert.ToBoolean(retValues.gridAlarmAvailable);
                gridFormatAvailable = Convert.ToBoolean(retValues.gridFormatAvailable);
                BrightnessAvailable = Convert.ToBoolean(retValues.BrightnessAvailable);
                IrisAvailable = Convert.ToBoolean(retValues.IrisAvailable);
                FlipsAvailable = Convert.ToBoolean(retValues.FlipsAvailable);
                nextPatientAvailable = Convert.ToBoolean(retValues.nextPatientAvailable);
                CompressionMovementsAvailable = Convert.ToBoolean(retValues.CompressionMovementsAvailable);
                // DetectorsPopup and PopupMAG are read in the middle of the availability flags.
                // They are treated exactly like them, with no dependency between assignments, so
                // the order of these lines does not matter.
                DetectorsPopup = Convert.ToBoolean(retValues.DetectorsPopup);
                ABSAvailable = Convert.ToBoolean(retValues.absAvailable);
                ABSCurveAvailable = Convert.ToBoolean(retValues.absCurveAvailable);
                fluoroRADCurveAvailable = Convert.ToBoolean(retValues.fluoroCurveAvailable);
                doseLevelAvailable = Convert.ToBoolean(retValues.doseAvailable);
                MAGAvailable = Convert.ToBoolean(retValues.magAvailable);
                PopupMAG = Convert.ToBoolean(retValues.PopupMAG);
                anodeAvailable = Convert.ToBoolean(retValues.anodeAvailable);
                housingAvailable = Convert.ToBoolean(retValues.housingAvailable);
                FilmScreensAvailable = Convert.ToBoolean(retValues.filmScreensAvailable);
                // alignmentsAvailable is filled from tempTableModes. This is the matching half of
                // the mapping in saveButton_Click.
                alignmentsAvailable = Convert.ToBoolean(retValues.tempTableModes);
                lightAvailable = Convert.ToBoolean(retValues.lightAvailable);
                compressionAvailable = Convert.ToBoolean(retValues.compressionAvailable);
                // The 32 assignments above cover every registered property, so after a successful
                // load no flag is left at its registered default of false.
                FluoroLevelWarningAvailable = Convert.ToBoolean(retValues.FluoroLevelWarningAvailable);
            }
            catch (DBException ex)
            {
                // If the read fails, every flag keeps its previous value: false on a first load.
                // The page still displays. Pressing Save in that state would write those values
                // back.
                myLogs.addLogEntry("Unable to display visual elements - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Méthode déclenchée au click sur le bouton "Cancel" qui renvoie à la page d'administration
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the page without touching myConn, so edits made since pageLoaded are simply
            // dropped.
            myMainWindow.ShowAdminFrame();
        }

        /// <summary>
        /// Méthode déclenchée au click sur le bouton "Save" de l'application permettant de sauver les valeurs en BDD
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // A fresh VisualSettings receives exactly the same 32 fields that pageLoaded reads.
            // Any field that VisualSettings has beyond those keeps whatever value its own
            // constructor gives it.
            VisualSettings changedValues = new VisualSettings();

            // The assignments mirror pageLoaded field for field, including the renamed pairs
            // (tubeIncidenceAvailable to tubeAvailable, collimatorBladesAvailable to
            // collimatorAvailable, alignmentsAvailable to tempTableModes). Adding a flag means
            // adding a line in both methods.
            changedValues.filmScreensAvailable = FilmScreensAvailable;
            changedValues.fluoroCurveAvailable = fluoroRADCurveAvailable;
            changedValues.focalAvailable = focalAvailable;
            changedValues.housingAvailable = housingAvailable;
            changedValues.lifterAvailable = lifterAvailable;
            changedValues.longitudinalPanelAvailable = longitudinalPanelAvailable;
            changedValues.magAvailable = MAGAvailable;
            changedValues.PopupMAG = PopupMAG;
            changedValues.sidAvailable = sidAvailable;
            changedValues.tiltingAvailable = tiltingAvailable;
            changedValues.transversalPanelAvailable = transversalPanelAvailable;
            changedValues.tubeAvailable = tubeIncidenceAvailable;
            changedValues.absAvailable = ABSAvailable;
            changedValues.absCurveAvailable = ABSCurveAvailable;
            changedValues.anodeAvailable = anodeAvailable;
            changedValues.collimatorAvailable = collimatorBladesAvailable;
            changedValues.columnAvailable = columnAvailable;
            changedValues.doseAvailable = doseLevelAvailable;
            // alignmentsAvailable goes back into tempTableModes, the field it was read from.
            changedValues.tempTableModes= alignmentsAvailable;
            changedValues.lightAvailable = lightAvailable;
            changedValues.loadingPosAvailable = loadingPosAvailable;
            changedValues.verticalPosAvailable = verticalPosAvailable;
            changedValues.gridAlarmAvailable = gridAlarmAvailable;
            changedValues.gridFormatAvailable = gridFormatAvailable;
            changedValues.compressionAvailable = compressionAvailable;
            changedValues.BrightnessAvailable = BrightnessAvailable;
            changedValues.IrisAvailable = IrisAvailable;
            changedValues.FlipsAvailable = FlipsAvailable;
            changedValues.nextPatientAvailable = nextPatientAvailable;
            changedValues.FluoroLevelWarningAvailable = FluoroLevelWarningAvailable;
            changedValues.CompressionMovementsAvailable = CompressionMovementsAvailable;
            changedValues.DetectorsPopup = DetectorsPopup;
            // No try block surrounds the write. If setParameters throws, the exception leaves this
            // handler, and neither the refresh nor the navigation below runs.
            myConn.setParameters(changedValues);
            // Runs only after setParameters has returned, so the app-wide refresh happens after
            // the new values have been handed to the connection.
            myApp.updateVisuals();
            // Navigation comes last, after the write and the refresh have both returned.
            myMainWindow.ShowAdminFrame();
        }
    }
}
