/*
 * Builds the special exams settings page. After loading its XAML, the constructor takes the
 * binding already set on stitchingTimerField's Text and replaces its validation rules with one
 * SupValidationRule. The page then exposes fifteen dependency properties: eleven ushort, one uint
 * and three bool settings for data binding. Each CLR setter stores the value and raises
 * PropertyChanged with the property's name. Text box mouse clicks are passed on through
 * TextBoxClicked, and clearAllBindings hands mainPanel to PlatinumTools.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Data;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for SettingsSpecialExamsPage.xaml
    /// </summary>
    public partial class SettingsSpecialExamsPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared logger instance; the constructor's catch block writes initialization failures
        /// through it.
        /// </summary>
        Logs myLogs = Logs.Instance;

        /// <summary>
        /// mainWindow is only checked for null and is never stored. Any exception from the null
        /// check, InitializeComponent or the binding change is caught and logged, so the
        /// constructor never throws. A failure can leave the timer field with its XAML rules
        /// untouched.
        /// </summary>
        public SettingsSpecialExamsPage(Window1 mainWindow)
        {

            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("The Settings page can't find the main window");
                }

                // Must run first, because it creates stitchingTimerField and the binding declared
                // on it.
                InitializeComponent();

                
                // GetBinding returns the Binding set on the text box's Text property. If none was
                // set, it returns null, and the next line throws a NullReferenceException, which
                // the catch below logs.
                Binding timerFieldBinding = BindingOperations.GetBinding(this.stitchingTimerField, TextBox.TextProperty);
                // Clearing first makes the added rule the only one, whatever rules the XAML
                // declared.
                timerFieldBinding.ValidationRules.Clear();
                // The cast passes the argument as a ushort rather than an int literal.
                timerFieldBinding.ValidationRules.Add(new SupValidationRule((ushort)1));



            }
            catch (Exception e)
            {
                // The full exception text is logged with 1 as the second argument, and the page is
                // returned as far as it was built.
                myLogs.addLogEntry("Special exams Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), 1);

            }
        }
        /// <summary>
        /// Forwards the sender and mouse arguments unchanged; MouseButtonEventArgs is a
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
        /// Setters below pass their own property name, so listeners receive the CLR name of the
        /// property that changed.
        /// </summary>
        private void onPropertyChanged(String name)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        /// <summary>
        /// Delegates to PlatinumTools with mainPanel as the root to clear.
        /// </summary>
        public void clearAllBindings()
        {
            PlatinumTools.clearAllBindings(this.mainPanel);
        }


        #region bound properties


        /// <summary>
        /// Registered without metadata, so the default is 0. SetValue rejects any value that is not
        /// a ushort, which keeps the getter's unboxing cast valid. The lowercase registered name
        /// matches the wrapper and the string passed to onPropertyChanged, and all three must
        /// change together.
        /// </summary>
        public static readonly System.Windows.DependencyProperty offsetProperty = System.Windows.DependencyProperty.Register("offset", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort offset
        {
            get
            {
                return (ushort)GetValue(offsetProperty);
            }
            set
            {
                // Bindings write through SetValue directly and skip this setter. PropertyChanged
                // here fires only for code that assigns the CLR property, and it fires even when
                // the value is unchanged.
                SetValue(offsetProperty, value);
                this.onPropertyChanged("offset");
            }
        }
        /// <summary>
        /// The ushort settings here accept 0 to 65535; bound text outside that range, such as
        /// 70000, fails conversion and leaves the stored value unchanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaxColumnSpeedProperty = System.Windows.DependencyProperty.Register("MaxColumnSpeed", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort MaxColumnSpeed
        {
            get
            {
                return (ushort)GetValue(MaxColumnSpeedProperty);
            }
            set
            {
                SetValue(MaxColumnSpeedProperty, value);
                this.onPropertyChanged("MaxColumnSpeed");
            }
        }
        public static readonly System.Windows.DependencyProperty defaultTODProperty = System.Windows.DependencyProperty.Register("defaultTOD", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort defaultTOD
        {
            get
            {
                return (ushort)GetValue(defaultTODProperty);
            }
            set
            {
                SetValue(defaultTODProperty, value);
                this.onPropertyChanged("defaultTOD");
            }
        }
        public static readonly System.Windows.DependencyProperty defaultTomoTODProperty = System.Windows.DependencyProperty.Register("defaultTomoTOD", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort defaultTomoTOD
        {
            get
            {
                return (ushort)GetValue(defaultTomoTODProperty);
            }
            set
            {
                SetValue(defaultTomoTODProperty, value);
                this.onPropertyChanged("defaultTomoTOD");
            }
        }
        /// <summary>
        /// The only uint setting on the page, so it accepts up to 4294967295. Its getter casts to
        /// uint; a (ushort) cast here would throw on unboxing.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaximumDetectorIntegrationTimeProperty = System.Windows.DependencyProperty.Register("MaximumDetectorIntegrationTime", typeof(uint), typeof(SettingsSpecialExamsPage));
        public uint MaximumDetectorIntegrationTime
        {
            get
            {
                return (uint)GetValue(MaximumDetectorIntegrationTimeProperty);
            }
            set
            {
                SetValue(MaximumDetectorIntegrationTimeProperty, value);
                this.onPropertyChanged("MaximumDetectorIntegrationTime");
            }
        }

        /// <summary>
        /// This is the property whose text box binding receives the SupValidationRule in the
        /// constructor.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StitchingTimerProperty = System.Windows.DependencyProperty.Register("StitchingTimer", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort StitchingTimer
        {
            get
            {
                return (ushort)GetValue(StitchingTimerProperty);
            }
            set
            {
                SetValue(StitchingTimerProperty, value);
                this.onPropertyChanged("StitchingTimer");
            }
        }

        /// <summary>
        /// The bool settings default to false, because no metadata supplies another default.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FromFeetToHeadProperty = System.Windows.DependencyProperty.Register("FromFeetToHead", typeof(bool), typeof(SettingsSpecialExamsPage));
        public bool FromFeetToHead
        {
            get
            {
                return (bool)GetValue(FromFeetToHeadProperty);
            }
            set
            {
                SetValue(FromFeetToHeadProperty, value);
                this.onPropertyChanged("FromFeetToHead");
            }
        }

        public static readonly System.Windows.DependencyProperty DefaultUROLeftProperty = System.Windows.DependencyProperty.Register("DefaultUROLeft", typeof(bool), typeof(SettingsSpecialExamsPage));
        public bool DefaultUROLeft
        {
            get
            {
                return (bool)GetValue(DefaultUROLeftProperty);
            }
            set
            {
                SetValue(DefaultUROLeftProperty, value);
                this.onPropertyChanged("DefaultUROLeft");
            }
        }

        public static readonly System.Windows.DependencyProperty DefaultUROSeatedProperty = System.Windows.DependencyProperty.Register("DefaultUROSeated", typeof(bool), typeof(SettingsSpecialExamsPage));
        public bool DefaultUROSeated
        {
            get
            {
                return (bool)GetValue(DefaultUROSeatedProperty);
            }
            set
            {
                SetValue(DefaultUROSeatedProperty, value);
                this.onPropertyChanged("DefaultUROSeated");
            }
        }

        /// <summary>
        /// The ushort pattern resumes here and continues to the end of the region.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UROTiltingSpeedProperty = System.Windows.DependencyProperty.Register("UROTiltingSpeed", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort UROTiltingSpeed
        {
            get
            {
                return (ushort)GetValue(UROTiltingSpeedProperty);
            }
            set
            {
                SetValue(UROTiltingSpeedProperty, value);
                this.onPropertyChanged("UROTiltingSpeed");
            }
        }
        /// <summary>
        /// Each preset property stores a single ushort, set and read the same way as the properties
        /// above.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UROSeatedLeftPresetProperty = System.Windows.DependencyProperty.Register("UROSeatedLeftPreset", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort UROSeatedLeftPreset
        {
            get
            {
                return (ushort)GetValue(UROSeatedLeftPresetProperty);
            }
            set
            {
                SetValue(UROSeatedLeftPresetProperty, value);
                this.onPropertyChanged("UROSeatedLeftPreset");
            }
        }
        public static readonly System.Windows.DependencyProperty UROSeatedRightPresetProperty = System.Windows.DependencyProperty.Register("UROSeatedRightPreset", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort UROSeatedRightPreset
        {
            get
            {
                return (ushort)GetValue(UROSeatedRightPresetProperty);
            }
            set
            {
                SetValue(UROSeatedRightPresetProperty, value);
                this.onPropertyChanged("UROSeatedRightPreset");
            }
        }
        public static readonly System.Windows.DependencyProperty UROStandingLeftPresetProperty = System.Windows.DependencyProperty.Register("UROStandingLeftPreset", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort UROStandingLeftPreset
        {
            get
            {
                return (ushort)GetValue(UROStandingLeftPresetProperty);
            }
            set
            {
                SetValue(UROStandingLeftPresetProperty, value);
                this.onPropertyChanged("UROStandingLeftPreset");
            }
        }
        public static readonly System.Windows.DependencyProperty UROStandingRightPresetProperty = System.Windows.DependencyProperty.Register("UROStandingRightPreset", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort UROStandingRightPreset
        {
            get
            {
                return (ushort)GetValue(UROStandingRightPresetProperty);
            }
            set
            {
                SetValue(UROStandingRightPresetProperty, value);
                this.onPropertyChanged("UROStandingRightPreset");
            }
        }
        /// <summary>
        /// Last bound setting; like the others, it raises PropertyChanged only when assigned from
        /// code.
        /// </summary>
        public static readonly System.Windows.DependencyProperty URORotationPointProperty = System.Windows.DependencyProperty.Register("URORotationPoint", typeof(ushort), typeof(SettingsSpecialExamsPage));
        public ushort URORotationPoint
        {
            get
            {
                return (ushort)GetValue(URORotationPointProperty);
            }
            set
            {
                SetValue(URORotationPointProperty, value);
                this.onPropertyChanged("URORotationPoint");
            }
        }
        #endregion

    }
}
