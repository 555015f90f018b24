/*
 * Shows a current and a cumulated dose value, either dose-area product or an air-kerma value
 * derived from table geometry, converted into the display units chosen in the application
 * settings. Incoming DoseValue objects go through getTranslatedValue, which applies the geometry
 * in AK mode, and are then scaled by ratios of unit multiply factors. The results are published as
 * rounded strings through dependency properties that the XAML binds to. The last results are kept
 * in two DoseValue fields, so that synchrone_Settings can re-express them when a SettingsChanged
 * event switches units or mode. The reset button only raises resetPushed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Timers;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour DAPDisplay.xaml
    /// </summary>
    public partial class DAPDisplay : UserControl, INotifyPropertyChanged
    {
        #region Private members

        /// <summary>
        /// Resolved from the settings' unit IDs in synchrone_Settings; every conversion below
        /// scales into these three units.
        /// </summary>
        private Unit myDoseUnit;
        private Unit myAreaUnit;
        private Unit myTimeUnit;
        /// <summary>
        /// Subtracted, together with settings.distanceST, from the projected SID when
        /// getTranslatedValue builds its distance factor.
        /// </summary>
        private ushort patientEntryPoint = 300;

        /// <summary>
        /// Last displayed results, or null after an "N/A". Each non-null value is built with the
        /// my*Unit objects current at that moment, so synchrone_Settings can later convert from
        /// them into new units.
        /// </summary>
        private DoseValue currentCumulatedValue;
        private DoseValue currentSingleshotValue;
        private Logs myLogs = Logs.Instance;
        private App myApp = (App)Application.Current;

        /// <summary>
        /// Delegate type that lets the settings handler's lambda be passed to
        /// PlatinumTools.UIThreadExecution.
        /// </summary>
        private delegate void Refresh();

        #endregion Private members

        #region public members

        /// <summary>
        /// Raised by reset_Clicked; the control does not clear its own values here, and
        /// resetDisplay is the separate public method that zeroes them.
        /// </summary>
        public event RoutedEventHandler resetPushed;

        #region properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Registered without metadata, so Active starts false and the string properties start null
        /// until synchrone_Settings or a display call assigns them.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(bool), typeof(DAPDisplay));

        public static readonly DependencyProperty CurrentDAPProperty = DependencyProperty.Register("CurrentDAP", typeof(string), typeof(DAPDisplay));
        public static readonly DependencyProperty CumulDAPProperty = DependencyProperty.Register("CumulDAP", typeof(string), typeof(DAPDisplay));
        public static readonly DependencyProperty DoseUnitProperty = DependencyProperty.Register("DoseUnit", typeof(string), typeof(DAPDisplay));
        public static readonly DependencyProperty AreaUnitProperty = DependencyProperty.Register("AreaUnit", typeof(string), typeof(DAPDisplay));
        public static readonly DependencyProperty TimeUnitProperty = DependencyProperty.Register("TimeUnit", typeof(string), typeof(DAPDisplay));

        /// <summary>
        /// Raises PropertyChanged and writes the UI trace only when something has subscribed; value
        /// is used for the trace text alone.
        /// </summary>
        private void onPropertyChanged(string name, object value)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | DAPDisplay | View | " + name + "=" + value);
            }
        }

        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            // The change notification comes from this CLR wrapper, so a write that goes straight
            // to the dependency property through SetValue raises no PropertyChanged.
            set { SetValue(ActiveProperty, value); onPropertyChanged("Active", value); }
        }

        public string CurrentDAP
        {
            get { return (string)GetValue(CurrentDAPProperty); }
            set { SetValue(CurrentDAPProperty, value); onPropertyChanged("CurrentDAP", value); }
        }

        public string CumulDAP
        {
            get { return (string)GetValue(CumulDAPProperty); }
            set { SetValue(CumulDAPProperty, value); onPropertyChanged("CumulDAP", value); }
        }

        public string DoseUnit
        {
            get { return (string)GetValue(DoseUnitProperty); }
            set { SetValue(DoseUnitProperty, value); onPropertyChanged("DoseUnit", value); }
        }

        public string AreaUnit
        {
            get { return (string)GetValue(AreaUnitProperty); }
            set { SetValue(AreaUnitProperty, value); onPropertyChanged("AreaUnit", value); }
        }

        public string TimeUnit
        {
            get { return (string)GetValue(TimeUnitProperty); }
            set { SetValue(TimeUnitProperty, value); onPropertyChanged("TimeUnit", value); }
        }

        #endregion properties

        // Constructor
        public DAPDisplay()
        {
            InitializeComponent();

            // Unit or mode changes made later reach the control through this subscription.
            myApp.SettingsChanged += widgetsDependance_Settings;

            // Each bound element takes this control as its binding source, so the XAML bindings
            // resolve to the properties above.
            cumulativeDAP.DataContext = this;
            currentDAP.DataContext = this;
            doseUnit.DataContext = this;
            areaUnit.DataContext = this;
            timeUnit.DataContext = this;
            reset.DataContext = this;

            // Both stored values are still null here, so this first pass sets only panel
            // visibility and the units.
            synchrone_Settings();
        }

        #endregion public members

        #region private methods

        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            // synchrone_Settings changes visibility and bound properties, so it is run through the
            // UI-thread helper at Normal priority.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { synchrone_Settings(); }));
        }

        private void synchrone_Settings()
        {
            // A mode other than DAP or AK leaves the panel's visibility as it was.
            if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.DAP)
            {
                dapPanel.Visibility = Visibility.Visible;
            }
            else if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.AK)
            {
                dapPanel.Visibility = Visibility.Collapsed;
            }
            DoseUnit = myApp.settings.dosimetryDoseUnit;
            TimeUnit = myApp.settings.dosimetryTimeUnit;
            AreaUnit = myApp.settings.dosimetryAreaUnit;
            // An ID with no match in Units leaves the previous Unit object in place while the
            // displayed unit string has already changed.
            foreach (Unit u in Units.Instance.getAll())
            {
                if (DoseUnit.Equals(u.myID))
                {
                    myDoseUnit = u;
                }
                if (AreaUnit.Equals(u.myID))
                {
                    // In AK mode the area unit is forced to none, which sends the reconversion
                    // below down the dose-only branch.
                    if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.AK)
                    {
                        myAreaUnit = Units.Instance.none;
                    }
                    else
                    {
                        myAreaUnit = u;
                    }
                }
                if (TimeUnit.Equals(u.myID))
                {
                    myTimeUnit = u;
                }
            }
            // Reconversion runs only if a stored value is non-zero; when both are null or zero,
            // the displayed strings stay as they are.
            if ((currentCumulatedValue != null && currentCumulatedValue.value != 0) || (currentSingleshotValue != null && currentSingleshotValue.value != 0))
            {
                double? currentDAP = null;
                double? cumulDAP = null;
                // Dose-only display: only stored values without an area unit can be converted; any
                // other value leaves its local null and ends up shown as "N/A".
                if (myAreaUnit.myID.Equals(Units.Instance.none.myID))
                {
                    if (currentSingleshotValue != null && currentSingleshotValue.areaUnit.myID.Equals(Units.Instance.none.myID))
                    {
                        // The ratio of multiply factors rescales the value; for example 2.5 stored
                        // with a dose factor of 1 and a display dose factor of 1000 becomes 2500.
                        currentDAP = currentSingleshotValue.value * (myDoseUnit.myMultiplyFactor / currentSingleshotValue.doseUnit.myMultiplyFactor);
                    }
                    if (currentCumulatedValue != null && currentCumulatedValue.areaUnit.myID.Equals(Units.Instance.none.myID))
                    {
                        cumulDAP = currentCumulatedValue.value * (myDoseUnit.myMultiplyFactor / currentCumulatedValue.doseUnit.myMultiplyFactor);
                    }
                }
                else
                {
                    // Area display needs both stored values to carry an area unit, because both
                    // are scaled by an area ratio as well.
                    if (currentSingleshotValue != null && currentCumulatedValue != null && !currentSingleshotValue.areaUnit.myID.Equals(Units.Instance.none.myID) && !currentCumulatedValue.areaUnit.myID.Equals(Units.Instance.none.myID))
                    {
                        currentDAP = currentSingleshotValue.value * (myDoseUnit.myMultiplyFactor / currentSingleshotValue.doseUnit.myMultiplyFactor) * (myAreaUnit.myMultiplyFactor / currentSingleshotValue.areaUnit.myMultiplyFactor);
                        cumulDAP = currentCumulatedValue.value * (myDoseUnit.myMultiplyFactor / currentCumulatedValue.doseUnit.myMultiplyFactor) * (myAreaUnit.myMultiplyFactor / currentCumulatedValue.areaUnit.myMultiplyFactor);
                    }
                    else
                    {
                        // Otherwise the cumulated value is rebuilt from the last accumulated DAP
                        // held by CorrespondanceTables and the current value is dropped.
                        displayCumulativeValue(CorrespondanceTables.Instance.lastDAPParameters.DapAccumulated);
                        CurrentDAP = "N/A"; currentSingleshotValue = null;
                        return;
                    }
                }
                if (cumulDAP == null)
                { CumulDAP = "N/A"; currentCumulatedValue = null; }
                else
                {
                    // Rounded to one decimal for display, while the stored DoseValue keeps full
                    // precision in the new units.
                    CumulDAP = Convert.ToString(Math.Round(Convert.ToDouble(cumulDAP), 1));
                    currentCumulatedValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, Convert.ToDouble(cumulDAP));
                }
                if (currentDAP == null)
                { CurrentDAP = "N/A"; currentSingleshotValue = null; }
                else
                {
                    CurrentDAP = Convert.ToString(Math.Round(Convert.ToDouble(currentDAP), 1));
                    currentSingleshotValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, Convert.ToDouble(currentDAP));
                }
            }
        }

        /// <summary>
        /// Zeroes both displays and stores zero values in the current units, so later conversions
        /// start from a known value instead of null.
        /// </summary>
        public void resetDisplay()
        {
            CurrentDAP = "0";
            currentCumulatedValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, 0);
            CumulDAP = "0";
            currentSingleshotValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, 0);
        }

        /// <summary>
        /// Passes a zero starting value, so in AK mode the display shows val alone; errors are
        /// logged instead of thrown.
        /// </summary>
        public void displayCumulativeValue(DoseValue val)
        {
            try
            {
                computeCumulatedValue(val, new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, 0));
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to display cumulative DAP value : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Adds val to the stored cumulated value. A zero val restarts the total at zero in the
        /// current units; a null val fails in getTranslatedValue and is shown as "N/A".
        /// </summary>
        public void addCumulativeValue(DoseValue val)
        {
            try
            {
                if (val != null && val.value == 0)
                {
                    val = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, 0);
                    currentCumulatedValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, 0);
                }
                computeCumulatedValue(val, currentCumulatedValue);
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to add cumulative DAP value : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Always switches the layout to the cumulative view, then converts val and writes CumulDAP
        /// together with the stored value.
        /// </summary>
        private void computeCumulatedValue(DoseValue val, DoseValue initialValue)
        {
            if (myApp != null)
            {
                cumulativeDAP.Visibility = Visibility.Visible;
                ratePanel.Visibility = Visibility.Collapsed;

                double valToAdd = 0;
                try
                {
                    valToAdd = getTranslatedValue(val);
                }
                catch (Exception)
                {
                    // Any failure to translate, including the AK case without usable table
                    // geometry, discards the total instead of keeping a stale one.
                    CumulDAP = "N/A"; currentCumulatedValue = null;
                    return;
                }

                double newValue = 0;
                // AK mode accumulates: with dose factors all equal, a stored 4.0 plus a translated
                // 1.5 gives 5.5.
                if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.AK)
                {
                    if (initialValue != null)
                    {
                        newValue = initialValue.value * (myDoseUnit.myMultiplyFactor / initialValue.doseUnit.myMultiplyFactor) +
                            (valToAdd * ((myDoseUnit.myMultiplyFactor) / val.doseUnit.myMultiplyFactor));
                    }
                    else
                    {
                        // No starting value to add to, for example after an earlier "N/A", so the
                        // total stays undefined.
                        CumulDAP = "N/A"; currentCumulatedValue = null;
                        return;
                    }
                }
                else
                {
                    // DAP mode ignores initialValue and takes val itself, scaled by the dose and
                    // area ratios, as the new total.
                    newValue = valToAdd
                        * ((myDoseUnit.myMultiplyFactor) / val.doseUnit.myMultiplyFactor)
                        * ((myAreaUnit.myMultiplyFactor) / val.areaUnit.myMultiplyFactor);
                }
                CumulDAP = Convert.ToString(Math.Round(newValue, 1));
                currentCumulatedValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, newValue);
            }
        }

        /// <summary>
        /// Returns val's number unchanged in DAP mode; in AK mode it divides the DAP by the
        /// collimated field area corrected by the square of a distance factor.
        /// </summary>
        private double getTranslatedValue(DoseValue value)
        {
            if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.AK)
            {
                TableService ts = TableService.Instance;
                // Geometry is used only when the table connection is initiated, the axes are
                // aligned and the suspension is not in use.
                if (ts.isProcessConnectionInitiated() && ts.areAxisAligned() && !ts.suspensionUsed)
                {
                    TablePositions tPos = ts.getCurrentTablePositions();
                    // Each axis position is divided by its unit's multiply factor before being
                    // used.
                    double sid = tPos.SID.axisPosition / tPos.SID.unit.myMultiplyFactor;
                    double colCross = tPos.ColCross.axisPosition / tPos.ColCross.unit.myMultiplyFactor;
                    double colLong = tPos.ColLong.axisPosition / tPos.ColLong.unit.myMultiplyFactor;
                    double tube = tPos.tube.axisPosition / tPos.tube.unit.myMultiplyFactor;
                    double tubeRad = PlatinumTools.degreesToRadians(tube);
                    double distST = Convert.ToDouble(myApp.settings.distanceST);

                    // With sid 1000, a tube angle of 0 and distST 100, the factor is (1000 - 300 -
                    // 100) / 1000 = 0.6, so the field area is scaled by 0.36.
                    double distanceFactor = (sid * Math.Cos(tubeRad) - patientEntryPoint - distST) / (sid * Math.Cos(tubeRad));
                    // A zero collimator opening returns 0 instead of dividing by a zero area.
                    if (colCross == 0 || colLong == 0)
                        return 0;
                    // The DAP is brought to the mm2 area unit before being divided by the
                    // collimator product.
                    double dapInmGym = value.value * ((Units.Instance.mm2.myMultiplyFactor) / value.areaUnit.myMultiplyFactor);
                    double retVal = dapInmGym / ((colCross * colLong) * distanceFactor * distanceFactor);
                    return retVal;
                }
                else
                {
                    // A zero value needs no geometry, so it still translates without the table.
                    if (value.value == 0)
                        return 0;
                    throw new Exception("Unable to translate DAP to Kerma air value");
                }
            }
            return value.value;
        }

        /// <summary>
        /// Converts an instant reading and switches the layout between the rate panel and the
        /// cumulative view, depending on whether val has a time unit.
        /// </summary>
        public void displayCurrentValue(DoseValue val)
        {
            try
            {
                if (myApp != null)
                {
                    double valAir = 0;
                    try
                    {
                        valAir = getTranslatedValue(val);
                    }
                    catch (Exception)
                    {
                        // A failed translation shows the cumulative layout with an "N/A" current
                        // value.
                        cumulativeDAP.Visibility = Visibility.Visible;
                        ratePanel.Visibility = Visibility.Collapsed;
                        CurrentDAP = "N/A"; currentSingleshotValue = null;
                        return;
                    }
                    // A time unit other than none marks val as a rate.
                    if (!val.timeUnit.myID.Equals(Units.Instance.none.myID))
                    {
                        cumulativeDAP.Visibility = Visibility.Collapsed;
                        ratePanel.Visibility = Visibility.Visible;
                        double newValue = 0;
                        if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.AK)
                        {
                            // Dividing by the time ratio rescales the rate: 6 per unit with a
                            // source time factor of 1 and a display time factor of 60 becomes 0.1
                            // per display unit.
                            newValue = valAir
                                * ((myDoseUnit.myMultiplyFactor) / val.doseUnit.myMultiplyFactor)
                                / ((myTimeUnit.myMultiplyFactor) / val.timeUnit.myMultiplyFactor);
                        }
                        else
                        {
                            newValue = valAir
                                * ((myDoseUnit.myMultiplyFactor) / val.doseUnit.myMultiplyFactor)
                                * ((myAreaUnit.myMultiplyFactor) / val.areaUnit.myMultiplyFactor)
                                / ((myTimeUnit.myMultiplyFactor) / val.timeUnit.myMultiplyFactor);
                        }
                        CurrentDAP = Convert.ToString(Math.Round(newValue, 1));
                        currentSingleshotValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, newValue);
                    }
                    else
                    {
                        cumulativeDAP.Visibility = Visibility.Visible;
                        ratePanel.Visibility = Visibility.Collapsed;
                        double newValue = 0;
                        if (myApp.settings.dosimetryMode == PlatinumIDs.DosimetricOptions.AK)
                        {
                            newValue = valAir
                                * ((myDoseUnit.myMultiplyFactor) / val.doseUnit.myMultiplyFactor);
                        }
                        else
                        {
                            newValue = valAir
                                * ((myDoseUnit.myMultiplyFactor) / val.doseUnit.myMultiplyFactor)
                                * ((myAreaUnit.myMultiplyFactor) / val.areaUnit.myMultiplyFactor);
                        }
                        CurrentDAP = Convert.ToString(Math.Round(newValue, 1));
                        currentSingleshotValue = new DoseValue(myDoseUnit, myTimeUnit, myAreaUnit, newValue);
                    }
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Unable to display current DAP value : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        private void reset_Clicked(Object sender, RoutedEventArgs e)
        {
            // The click is traced before any handler runs.
            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") +
                " | DAPDisplay | Control | reset_Clicked");
            if (resetPushed != null)
            {
                resetPushed(this, new RoutedEventArgs());
            }
        }

        #endregion private methods
    }
}
