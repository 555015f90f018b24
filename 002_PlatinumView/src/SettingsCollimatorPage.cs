/*
 * Provides the collimator settings page, exposing a lamp flag and minimum, medium and maximum X
 * and Y collimator values as WPF dependency properties that also raise INotifyPropertyChanged
 * through their CLR wrappers. The constructor loads the markup, fills the lamp mode combo box and
 * then fills five filter combo boxes from one shared helper. A null main window or any other
 * construction error is logged rather than rethrown. Text box clicks are forwarded through
 * TextBoxClicked, and clearAllBindings works on the root panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;

namespace PlatinumView
{
    public partial class SettingsCollimatorPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// With no metadata, LampAuto starts as false and the UInt16 collimator values start as 0.
        /// </summary>
        public static readonly DependencyProperty LampAutoProperty = DependencyProperty.Register("LampAuto", typeof(Boolean), typeof(SettingsCollimatorPage));
        public static readonly DependencyProperty CollimatMaxXProperty = DependencyProperty.Register("CollimatMaxX", typeof(UInt16), typeof(SettingsCollimatorPage));
        public static readonly DependencyProperty CollimatMedXProperty = DependencyProperty.Register("CollimatMedX", typeof(UInt16), typeof(SettingsCollimatorPage));
        public static readonly DependencyProperty CollimatMinXProperty = DependencyProperty.Register("CollimatMinX", typeof(UInt16), typeof(SettingsCollimatorPage));
        public static readonly DependencyProperty CollimatMaxYProperty = DependencyProperty.Register("CollimatMaxY", typeof(UInt16), typeof(SettingsCollimatorPage));
        public static readonly DependencyProperty CollimatMedYProperty = DependencyProperty.Register("CollimatMedY", typeof(UInt16), typeof(SettingsCollimatorPage));
        public static readonly DependencyProperty CollimatMinYProperty = DependencyProperty.Register("CollimatMinY", typeof(UInt16), typeof(SettingsCollimatorPage));


        /// <summary>
        /// Carries the original sender and mouse arguments of a clicked settings text box to
        /// subscribers.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        /// <summary>
        /// Skips notification when nothing is subscribed; otherwise passes the wrapper's property
        /// name to every PropertyChanged handler.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters store the value and then raise PropertyChanged; bindings that write the
        /// dependency property directly do not pass through here, so they raise no notification.
        /// </summary>
        public Boolean LampAuto
        {
            get { return (Boolean)GetValue(SettingsCollimatorPage.LampAutoProperty); }
            set { this.SetValue(SettingsCollimatorPage.LampAutoProperty, value); onPropertyChanged("LampAuto"); }
        }

        /// <summary>
        /// The X and Y limits come in Max, Med and Min triples, and UInt16 keeps each one between 0
        /// and 65535.
        /// </summary>
        public UInt16 CollimatMaxX
        {
            get { return (UInt16)GetValue(SettingsCollimatorPage.CollimatMaxXProperty); }
            set { this.SetValue(SettingsCollimatorPage.CollimatMaxXProperty, value); onPropertyChanged("CollimatMaxX"); }
        }

        public UInt16 CollimatMedX
        {
            get { return (UInt16)GetValue(SettingsCollimatorPage.CollimatMedXProperty); }
            set { this.SetValue(SettingsCollimatorPage.CollimatMedXProperty, value); onPropertyChanged("CollimatMedX"); }
        }

        public UInt16 CollimatMinX
        {
            get { return (UInt16)GetValue(SettingsCollimatorPage.CollimatMinXProperty); }
            set { this.SetValue(SettingsCollimatorPage.CollimatMinXProperty, value); onPropertyChanged("CollimatMinX"); }
        }

        public UInt16 CollimatMaxY
        {
            get { return (UInt16)GetValue(SettingsCollimatorPage.CollimatMaxYProperty); }
            set { this.SetValue(SettingsCollimatorPage.CollimatMaxYProperty, value); onPropertyChanged("CollimatMaxY"); }
        }

        public UInt16 CollimatMedY
        {
            get { return (UInt16)GetValue(SettingsCollimatorPage.CollimatMedYProperty); }
            set { this.SetValue(SettingsCollimatorPage.CollimatMedYProperty, value); onPropertyChanged("CollimatMedY"); }
        }

        public UInt16 CollimatMinY
        {
            get { return (UInt16)GetValue(SettingsCollimatorPage.CollimatMinYProperty); }
            set { this.SetValue(SettingsCollimatorPage.CollimatMinYProperty, value); onPropertyChanged("CollimatMinY"); }
        }

        /// <summary>
        /// Initialized before the constructor body runs, so the catch block can use it whichever
        /// statement fails.
        /// </summary>
        private Logs myLogs = Logs.Instance;
        public SettingsCollimatorPage(Window1 mainWindow)
        {
            try
            {
                // Thrown into this constructor's own catch, which skips InitializeComponent and
                // every combo box fill.
                if (mainWindow == null)
                {
                    throw new Exception("The SettingsCollimatorPage can't find the main window");
                }

                // Has to come first, since it assigns lightModeSelection, the filter combo boxes
                // and mainPanel.
                InitializeComponent();

                // Lamp mode
                HashSet<PlatinumComboBoxItem<int>> lampModes = new HashSet<PlatinumComboBoxItem<int>>();

                // Lamp mode codes are 0 for Manual and 2 for lighting while the joysticks move; no
                // item uses 1.
                PlatinumComboBoxItem<int> currentLampMode = new PlatinumComboBoxItem<int>();
                currentLampMode.AttachedObject = 0;
                currentLampMode.Content = "Manual";

                lampModes.Add(currentLampMode);

                currentLampMode = new PlatinumComboBoxItem<int>();
                currentLampMode.AttachedObject = 2;
                currentLampMode.Content = "Light when joysticks move";

                lampModes.Add(currentLampMode);

                foreach (PlatinumComboBoxItem<int> currentItem in lampModes)
                {
                    lightModeSelection.Items.Add(currentItem);
                }
                // Starts on the first item added, until a binding or other code changes the
                // selection.
                lightModeSelection.SelectedIndex = 0;
                

                // Each call builds new item objects, so the five combo boxes, including the
                // default filter choice, show the same options without sharing any item instance.
                fillFilterCombo(zeroFilterCombo);
                fillFilterCombo(oneFilterCombo);
                fillFilterCombo(twoFilterCombo);
                fillFilterCombo(threeFilterCombo);
                fillFilterCombo(defaultFilterSelection);
            }
            catch (Exception error)
            {
                myLogs.addLogEntry("SettingsCollimatorPage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(error), 1);
            }
        }

        /// <summary>
        /// Adds five filter options to the given combo box and selects the first one added. Static
        /// because it touches only the combo box it is given.
        /// </summary>
        private static void fillFilterCombo(ComboBox toFill)
        {
            HashSet<PlatinumComboBoxItem<int>> cfgFilters = new HashSet<PlatinumComboBoxItem<int>>();

            PlatinumComboBoxItem<int> currentCfgFilter = new PlatinumComboBoxItem<int>();
            // The codes do not follow display order: 1 None, 2 for 2 Al, 3 for 1 Al and 1 Cu, 4
            // for 1 Al and 2 Cu, and 0 for Disabled.
            currentCfgFilter.AttachedObject = 1;
            currentCfgFilter.Content = "None";

            cfgFilters.Add(currentCfgFilter);

            currentCfgFilter = new PlatinumComboBoxItem<int>();
            currentCfgFilter.AttachedObject = 2;
            currentCfgFilter.Content = "2 Al";

            cfgFilters.Add(currentCfgFilter);

            currentCfgFilter = new PlatinumComboBoxItem<int>();
            currentCfgFilter.AttachedObject = 3;
            currentCfgFilter.Content = "1 Al, 1 Cu";

            cfgFilters.Add(currentCfgFilter);

            currentCfgFilter = new PlatinumComboBoxItem<int>();
            currentCfgFilter.AttachedObject = 4;
            currentCfgFilter.Content = "1 Al, 2 Cu";

            cfgFilters.Add(currentCfgFilter);

            currentCfgFilter = new PlatinumComboBoxItem<int>();
            // Disabled is added last even though its code, 0, is the lowest.
            currentCfgFilter.AttachedObject = 0;
            currentCfgFilter.Content = "Disabled";

            cfgFilters.Add(currentCfgFilter);


            foreach (PlatinumComboBoxItem<int> currentItem in cfgFilters)
            {
                toFill.Items.Add(currentItem);
            }
            // Leaves the first item added selected, so each filter combo box starts on the same
            // option.
            toFill.SelectedIndex = 0;
        }

        /// <summary>
        /// Forwards the click only when TextBoxClicked has subscribers, keeping the original sender
        /// and arguments.
        /// </summary>
        private void settingsTextBoxClicked(Object sender, MouseButtonEventArgs e)
        {
            if (TextBoxClicked != null)
            {
                TextBoxClicked(sender, e);
            }
        }

        /// <summary>
        /// Hands mainPanel, the root of this page's layout, to PlatinumTools so the clearing covers
        /// the whole page.
        /// </summary>
        public void clearAllBindings()
        {
            PlatinumTools.clearAllBindings(mainPanel);
        }




    }

}
