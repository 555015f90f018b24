/*
 * Builds the generator settings page. After loading its XAML, the constructor fills six combo
 * boxes (generatorType, scopyBipMode, dosiMode, doseUnit, timeUnit and areaUnit) with
 * PlatinumComboBoxItem entries and selects the first entry in each. The integer choices carry a
 * fixed code as AttachedObject. The unit choices carry a unit's myID string from the Units
 * singleton, used both as the value and as the shown text. Six dependency properties hold the
 * page's numeric and boolean settings for data binding, and each CLR setter also raises
 * PropertyChanged. Text box mouse clicks are passed on through TextBoxClicked, and
 * clearAllBindings hands mainPanel to PlatinumTools.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for SettingsGeneratorPage.xaml
    /// </summary>
    public partial class SettingsGeneratorPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared logger instance; the constructor's catch block writes initialization failures
        /// through it.
        /// </summary>
        Logs myLogs = Logs.Instance;

        /// <summary>
        /// mainWindow is only checked for null and is never stored. Any exception thrown while
        /// building the page, including the one for a null window, is caught and logged instead of
        /// escaping. The caller then still gets a page whose combo boxes hold only the entries
        /// added before the failure.
        /// </summary>
        public SettingsGeneratorPage(Window1 mainWindow)
        {

            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("The Settings page can't find the main window");
                }

                // Must run before any named control is touched, because it creates the XAML
                // elements behind fields such as generatorType; until then those fields are null.
                InitializeComponent();


                // Each option list is built as a set and then copied item by item into the combo
                // box's Items. AttachedObject is the value code reads back, and Content is what
                // the user sees; here the stored generator codes are 0 and 1.
                HashSet<PlatinumComboBoxItem<int>> generatorTypeValues = new HashSet<PlatinumComboBoxItem<int>>();
                generatorTypeValues.Add(new PlatinumComboBoxItem<int> { AttachedObject = 0, Content = "IQ / CMP extended" });
                generatorTypeValues.Add(new PlatinumComboBoxItem<int> { AttachedObject = 1, Content = "Indico 100" });
                foreach (PlatinumComboBoxItem<int> thisValue in generatorTypeValues)
                {
                    this.generatorType.Items.Add(thisValue);
                }
               // Index 0 is the first item added to Items, so the box starts with a selection
               // rather than empty.
               this.generatorType.SelectedIndex = 0;

                // Same pattern: the two bip modes are stored as codes 0 and 1.
                HashSet<PlatinumComboBoxItem<int>> scopyBipModeValues = new HashSet<PlatinumComboBoxItem<int>>();
                scopyBipModeValues.Add(new PlatinumComboBoxItem<int> { AttachedObject = 0, Content = "Regular bips" });
                scopyBipModeValues.Add(new PlatinumComboBoxItem<int> { AttachedObject = 1, Content = "Begining, end only" });
                foreach (PlatinumComboBoxItem<int> thisValue in scopyBipModeValues)
                {
                    this.scopyBipMode.Items.Add(thisValue);
                }
                this.scopyBipMode.SelectedIndex = 0;

                // Dosimetry modes are likewise stored as codes 0 and 1.
                HashSet<PlatinumComboBoxItem<int>> dosiModeValues = new HashSet<PlatinumComboBoxItem<int>>();
                dosiModeValues.Add(new PlatinumComboBoxItem<int> { AttachedObject = 0, Content = "Dose area product" });
                dosiModeValues.Add(new PlatinumComboBoxItem<int> { AttachedObject = 1, Content = "Air Kerma" });
             
                foreach (PlatinumComboBoxItem<int> thisValue in dosiModeValues)
                {
                    this.dosiMode.Items.Add(thisValue);
                }
                this.dosiMode.SelectedIndex = 0;

                // Unit items use the unit's myID for both AttachedObject and Content, so the
                // selected value is the same identifier string the user reads.
                HashSet<PlatinumComboBoxItem<string>> DoseUnitValues = new HashSet<PlatinumComboBoxItem<string>>();
                DoseUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.uGy.myID, Content = Units.Instance.uGy.myID });
                DoseUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.mGy.myID, Content = Units.Instance.mGy.myID });
                DoseUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.cGy.myID, Content = Units.Instance.cGy.myID });
                DoseUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.dGy.myID, Content = Units.Instance.dGy.myID });
                DoseUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.Gy.myID, Content = Units.Instance.Gy.myID });
                foreach (PlatinumComboBoxItem<string> thisValue in DoseUnitValues)
                {
                    this.doseUnit.Items.Add(thisValue);
                }
                this.doseUnit.SelectedIndex = 0;

                // Time units follow the unit pattern above, with three entries taken from the
                // Units singleton.
                HashSet<PlatinumComboBoxItem<string>> TimeUnitValues = new HashSet<PlatinumComboBoxItem<string>>();
                TimeUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.ms.myID, Content = Units.Instance.ms.myID });
                TimeUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.s.myID, Content = Units.Instance.s.myID });
                TimeUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.mn.myID, Content = Units.Instance.mn.myID });
                foreach (PlatinumComboBoxItem<string> thisValue in TimeUnitValues)
                {
                    this.timeUnit.Items.Add(thisValue);
                }
                this.timeUnit.SelectedIndex = 0;

                // Area units follow the same pattern, with four entries.
                HashSet<PlatinumComboBoxItem<string>> AreaUnitValues = new HashSet<PlatinumComboBoxItem<string>>();
                AreaUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.mm2.myID, Content = Units.Instance.mm2.myID });
                AreaUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.cm2.myID, Content = Units.Instance.cm2.myID });
                AreaUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.dm2.myID, Content = Units.Instance.dm2.myID });
                AreaUnitValues.Add(new PlatinumComboBoxItem<string> { AttachedObject = Units.Instance.m2.myID, Content = Units.Instance.m2.myID });
                foreach (PlatinumComboBoxItem<string> thisValue in AreaUnitValues)
                {
                    this.areaUnit.Items.Add(thisValue);
                }
                this.areaUnit.SelectedIndex = 0;
                
                    



             

          


            }
            catch (Exception e)
            {
                // The full exception text from getEntireExceptionMessage is logged with 1 as the
                // second argument, and the constructor then returns normally.
                myLogs.addLogEntry("Generator Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), 1);

            }
        }
        /// <summary>
        /// Raised with the original sender and mouse arguments; MouseButtonEventArgs derives from
        /// RoutedEventArgs, so it fits RoutedEventHandler.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            // The null check means a click with no subscriber does nothing instead of throwing.
            if (TextBoxClicked != null) { TextBoxClicked(sender, e); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter below passes its own property name here, so listeners receive the CLR name
        /// of the property that changed.
        /// </summary>
        private void onPropertyChanged(String name)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        public void clearAllBindings()
        {
            PlatinumTools.clearAllBindings(this.mainPanel);
        }


        #region bound properties


        /// <summary>
        /// Registered without metadata, so the default is 0 for the ushort settings and false for
        /// the bool ones. SetValue rejects values of any other type, which keeps the unboxing cast
        /// in the getter valid. The registered name, the wrapper name and the string passed to
        /// onPropertyChanged match, and must stay in step on a rename.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GeneRefreshTimeProperty = System.Windows.DependencyProperty.Register("GeneRefreshTime", typeof(ushort), typeof(SettingsGeneratorPage));
        public ushort GeneRefreshTime
        {
            get
            {
                return (ushort)GetValue(GeneRefreshTimeProperty);
            }
            set
            {
                // Bindings write through SetValue directly and bypass this setter. PropertyChanged
                // therefore fires only when code assigns the CLR property, and it fires even when
                // the value is unchanged.
                SetValue(GeneRefreshTimeProperty, value);
                this.onPropertyChanged("GeneRefreshTime");
            }
        }

        
        /// <summary>
        /// A ushort holds 0 to 65535; bound text such as -1 or 70000 fails conversion, and the
        /// stored value stays as it was.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AECFixedBackupTimeProperty = System.Windows.DependencyProperty.Register("AECFixedBackupTime", typeof(ushort), typeof(SettingsGeneratorPage));
        public ushort AECFixedBackupTime
        {
            get
            {
                return (ushort)GetValue(AECFixedBackupTimeProperty);
            }
            set
            {
                SetValue(AECFixedBackupTimeProperty, value);
                this.onPropertyChanged("AECFixedBackupTime");
            }
        }
        
        public static readonly System.Windows.DependencyProperty GeneMinGraphyBipTimeProperty = System.Windows.DependencyProperty.Register("GeneMinGraphyBipTime", typeof(ushort), typeof(SettingsGeneratorPage));
        public ushort GeneMinGraphyBipTime
        {
            get
            {
                return (ushort)GetValue(GeneMinGraphyBipTimeProperty);
            }
            set
            {
                SetValue(GeneMinGraphyBipTimeProperty, value);
                this.onPropertyChanged("GeneMinGraphyBipTime");
            }
        }
    
        /// <summary>
        /// The bool settings from here on follow the same pattern, defaulting to false.
        /// </summary>
        public static readonly System.Windows.DependencyProperty GeneTomoModeProperty = System.Windows.DependencyProperty.Register("GeneTomoMode", typeof(bool), typeof(SettingsGeneratorPage));
        public bool GeneTomoMode
        {
            get
            {
                return (bool)GetValue(GeneTomoModeProperty);
            }
            set
            {
                SetValue(GeneTomoModeProperty, value);
                this.onPropertyChanged("GeneTomoMode");
            }
        }

        public static readonly System.Windows.DependencyProperty CanAcknowledgeGeneratorProperty = System.Windows.DependencyProperty.Register("CanAcknowledgeGenerator", typeof(bool), typeof(SettingsGeneratorPage));
        public bool CanAcknowledgeGenerator
        {
            get
            {
                return (bool)GetValue(CanAcknowledgeGeneratorProperty);
            }
            set
            {
                SetValue(CanAcknowledgeGeneratorProperty, value);
                this.onPropertyChanged("CanAcknowledgeGenerator");
            }
        } 
        
        public static readonly System.Windows.DependencyProperty UseAROProperty = System.Windows.DependencyProperty.Register("UseARO", typeof(bool), typeof(SettingsGeneratorPage));
        public bool UseARO
        {
            get
            {
                return (bool)GetValue(UseAROProperty);
            }
            set
            {
                SetValue(UseAROProperty, value);
                this.onPropertyChanged("UseARO");
            }
        }


        #endregion
    }
}
