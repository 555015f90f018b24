/*
 * Backs a WPF settings page. It fills three combo boxes with fixed choices, each carrying an int
 * code, and exposes the page's other settings as dependency properties for XAML to bind to. Each
 * CLR setter stores the value through SetValue and then raises PropertyChanged under the same
 * name, so listeners of either kind see changes made through the setter. Clicks on the settings
 * text boxes are passed on through TextBoxClicked. clearAllBindings lets the page's owner detach
 * the bindings under mainPanel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour SettingsVariousPage.xaml
    /// </summary>
    public partial class SettingsVariousPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared log singleton; in this class it is used only to record a failed constructor.
        /// </summary>
        private Logs myLogs = Logs.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindow">Main window handle</param>
        public SettingsVariousPage(Window1 mainWindow)
        {
            // Any failure, including the null window check below, lands in the catch, which logs
            // it. The constructor then returns normally, so the caller gets a page whose combo
            // boxes may be empty.
            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("The SettingsVariousPage can't find the main window");
                }

                InitializeComponent();

                //multiclientsCombo
                HashSet<PlatinumComboBoxItem<int>> myItems = new HashSet<PlatinumComboBoxItem<int>>();
                // The AttachedObject value identifies the mode, not the item's position. Single
                // console carries 0 although it is added last, so code that reads the choice
                // should use the attached int.
                myItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Primary console" });
                myItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "Secondary console" });
                myItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0 , Content = "Single console" });

                // Items enter the combo box in the order the HashSet yields them. Whether two
                // items count as duplicates depends on how PlatinumComboBoxItem compares itself.
                foreach (PlatinumComboBoxItem<int> item in myItems)
                {
                    this.multiclientsComboBox.Items.Add(item);
                }
                // Index 0 selects whichever item the set produced first, so a default is selected
                // before any binding or saved setting changes it.
                this.multiclientsComboBox.SelectedIndex = 0;

                //skinCombo
                HashSet<PlatinumComboBoxItem<int>> mySkinItems = new HashSet<PlatinumComboBoxItem<int>>();
                // Skin values are the PlatinumIDs.Skins codes, so the stored value follows them,
                // not the list order.
                mySkinItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = PlatinumIDs.Skins.Original, Content = "Original" });
                mySkinItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = PlatinumIDs.Skins.Orange, Content = "Orange" });

                // As with the console mode, the first skin the set yields becomes the default
                // selection at index 0.
                foreach (PlatinumComboBoxItem<int> item in mySkinItems)
                {
                    this.skinComboBox.Items.Add(item);
                }
                this.skinComboBox.SelectedIndex = 0;

                //joystickCombo
                HashSet<PlatinumComboBoxItem<int>> joystickItems = new HashSet<PlatinumComboBoxItem<int>>();
                // As with skins, the stored value is the PlatinumIDs.JoysticksBoards code.
                joystickItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = PlatinumIDs.JoysticksBoards.Sintesy, Content = "STS" });
                joystickItems.Add(new PlatinumComboBoxItem<int>() { AttachedObject = PlatinumIDs.JoysticksBoards.Rennoto, Content = "E6F" });

                // The joystick board choice follows the same rule: list order comes from the set,
                // and the stored value is the attached code.
                foreach (PlatinumComboBoxItem<int> item in joystickItems)
                {
                    this.joysticksComboBox.Items.Add(item);
                }
                this.joysticksComboBox.SelectedIndex = 0;

            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so whoever creates the page is not told that
                // initialization failed.
                this.myLogs.addLogEntry("SettingsVariousPage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Raised with the sender and MouseButtonEventArgs of a click on a settings text box.
        /// MouseButtonEventArgs derives from RoutedEventArgs, so it fits this handler type.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber, the click is simply dropped.
            if(TextBoxClicked != null)
                this.TextBoxClicked(sender, e);
        }

        public void clearAllBindings()
        {
            // Hands mainPanel to PlatinumTools so that the bindings under it can be cleared.
            PlatinumTools.clearAllBindings(this.mainPanel);
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Propriété modifiée
        /// </summary>
        /// <param name="name">Nom de la propriété modifiée</param>
        private void onPropertyChanged(string name)
        {
            // The handler is copied to a local first. A subscriber removed between the null check
            // and the call then cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region video resolutions

        /// <summary>
        /// Registered without metadata, so the default is 0; values range from 0 to 65535. A
        /// binding that writes the dependency property directly goes through SetValue and skips
        /// this class's setter, so it raises no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ResolutionHeightProperty = DependencyProperty.Register("ResolutionHeight",
                typeof(ushort), typeof(SettingsVariousPage));

        public ushort ResolutionHeight
        {
            // The unboxing cast needs the stored value to be exactly a ushort, which the
            // ushort-typed registration enforces.
            get { return (ushort)GetValue(ResolutionHeightProperty); }
            set
            {
                this.SetValue(ResolutionHeightProperty, value);
                // Raised after SetValue so that listeners which read the property see the new
                // value.
                this.onPropertyChanged("ResolutionHeight");
            }
        }

        public static readonly DependencyProperty ResolutionWidthProperty = DependencyProperty.Register("ResolutionWidth",
                typeof(ushort), typeof(SettingsVariousPage));

        public ushort ResolutionWidth
        {
            get { return (ushort)GetValue(ResolutionWidthProperty); }
            set
            {
                this.SetValue(ResolutionWidthProperty, value);
                this.onPropertyChanged("ResolutionWidth");
            }
        }

        /// <summary>
        /// Secondary screen size, kept apart from the primary ResolutionHeight and ResolutionWidth
        /// pair.
        /// </summary>
        public static readonly DependencyProperty ResolutionSecondaryHeightProperty = DependencyProperty.Register("ResolutionSecondaryHeight",
                typeof(ushort), typeof(SettingsVariousPage));

        public ushort ResolutionSecondaryHeight
        {
            get { return (ushort)GetValue(ResolutionSecondaryHeightProperty); }
            set
            {
                this.SetValue(ResolutionSecondaryHeightProperty, value);
                this.onPropertyChanged("ResolutionSecondaryHeight");
            }
        }

        public static readonly DependencyProperty ResolutionSecondaryWidthProperty = DependencyProperty.Register("ResolutionSecondaryWidth",
                typeof(ushort), typeof(SettingsVariousPage));

        public ushort ResolutionSecondaryWidth
        {
            get { return (ushort)GetValue(ResolutionSecondaryWidthProperty); }
            set
            {
                this.SetValue(ResolutionSecondaryWidthProperty, value);
                this.onPropertyChanged("ResolutionSecondaryWidth");
            }
        }

        /// <summary>
        /// Same pattern as the resolutions, with 0 until something sets it.
        /// </summary>
        public static readonly DependencyProperty DesiredFramerateProperty = DependencyProperty.Register("DesiredFramerate",
                typeof(ushort), typeof(SettingsVariousPage));

        public ushort DesiredFramerate
        {
            get { return (ushort)GetValue(DesiredFramerateProperty); }
            set
            {
                this.SetValue(DesiredFramerateProperty, value);
                this.onPropertyChanged("DesiredFramerate");
            }
        }
        #endregion

        /// <summary>
        /// The boolean settings below follow the same pattern, with false as the default from the
        /// metadata-free registration.
        /// </summary>
        public static readonly DependencyProperty MusicAutoProperty = DependencyProperty.Register("MusicAuto", typeof(bool),typeof(SettingsVariousPage));

        public bool MusicAuto
        {
            get { return (bool)GetValue(MusicAutoProperty); }
            set
            {
                this.SetValue(MusicAutoProperty, value);
                this.onPropertyChanged("MusicAuto");
            }
        }

        public static readonly DependencyProperty SoftwareOnlyProperty = DependencyProperty.Register("SoftwareOnly", typeof(bool), typeof(SettingsVariousPage));

        public bool SoftwareOnly
        {
            get { return (bool)GetValue(SoftwareOnlyProperty); }
            set
            {
                this.SetValue(SoftwareOnlyProperty, value);
                this.onPropertyChanged("SoftwareOnly");
            }
        }

        public static readonly DependencyProperty ShowAnimationsProperty = DependencyProperty.Register("ShowAnimations", typeof(bool), typeof(SettingsVariousPage));

        public bool ShowAnimations
        {
            get { return (bool)GetValue(ShowAnimationsProperty); }
            set
            {
                this.SetValue(ShowAnimationsProperty, value);
                this.onPropertyChanged("ShowAnimations");
            }
        }



        public static readonly DependencyProperty ShowMouseCursorProperty = DependencyProperty.Register("ShowMouseCursor", typeof(bool), typeof(SettingsVariousPage));

        public bool ShowMouseCursor
        {
            get { return (bool)GetValue(ShowMouseCursorProperty); }
            set
            {
                this.SetValue(ShowMouseCursorProperty, value);
                this.onPropertyChanged("ShowMouseCursor");
            }
        }

        public static readonly DependencyProperty MicroToggleProperty = DependencyProperty.Register("MicroToggle", typeof(bool),typeof(SettingsVariousPage));

        public bool MicroToggle
        {
            get { return (bool)GetValue(MicroToggleProperty); }
            set
            {
                this.SetValue(MicroToggleProperty, value);
                this.onPropertyChanged("MicroToggle");
            }
        }

        public static readonly DependencyProperty PerformanceTestsProperty = DependencyProperty.Register("PerformanceTests", typeof(bool), typeof(SettingsVariousPage));

        public bool PerformanceTests
        {
            get { return (bool)GetValue(PerformanceTestsProperty); }
            set
            {
                this.SetValue(PerformanceTestsProperty, value);
                this.onPropertyChanged("PerformanceTests");
            }
        }

        public static readonly DependencyProperty USBMicroProperty = DependencyProperty.Register("USBMicro", typeof(bool), typeof(SettingsVariousPage));

        public bool USBMicro
        {
            get { return (bool)GetValue(USBMicroProperty); }
            set
            {
                this.SetValue(USBMicroProperty, value);
                this.onPropertyChanged("USBMicro");
            }
        }

        public static readonly DependencyProperty InvertColumnProperty = DependencyProperty.Register("InvertColumn", typeof(bool), typeof(SettingsVariousPage));

        public bool InvertColumn
        {
            get { return (bool)GetValue(InvertColumnProperty); }
            set
            {
                this.SetValue(InvertColumnProperty, value);
                this.onPropertyChanged("InvertColumn");
            }
        }

        public static readonly DependencyProperty PositiveTiltingClockwiseProperty = DependencyProperty.Register("PositiveTiltingClockwise", typeof(bool), typeof(SettingsVariousPage));

        public bool PositiveTiltingClockwise
        {
            get { return (bool)GetValue(PositiveTiltingClockwiseProperty); }
            set
            {
                this.SetValue(PositiveTiltingClockwiseProperty, value);
                this.onPropertyChanged("PositiveTiltingClockwise");
            }
        }

        /// <summary>
        /// As with the other flags, the name string passed to onPropertyChanged must match the
        /// property name, or listeners bound by name miss the change.
        /// </summary>
        public static readonly DependencyProperty CollimatorDisplaysSecondScreenProperty = DependencyProperty.Register("CollimatorDisplaysSecondScreen", typeof(bool), typeof(SettingsVariousPage));

        public bool CollimatorDisplaysSecondScreen
        {
            get { return (bool)GetValue(CollimatorDisplaysSecondScreenProperty); }
            set
            {
                this.SetValue(CollimatorDisplaysSecondScreenProperty, value);
                this.onPropertyChanged("CollimatorDisplaysSecondScreen");
            }
        }

    }
}
