/*
 * Settings page for table values: three unsigned 16-bit numbers and four flags are exposed as WPF
 * dependency properties. Each one has a CLR wrapper that stores the value and then raises
 * PropertyChanged under the same name. The constructor builds the page from XAML and fills the
 * flipsSelection combo box with four entries, each pairing an integer from PlatinumIDs.StaticFlips
 * with a display label. Mouse clicks on the page's text boxes are passed on through
 * TextBoxClicked, and clearAllBindings releases bindings across mainPanel. Failures during
 * construction are logged instead of thrown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// TableSettings Class
    /// </summary>
    public partial class SettingsTablePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised from settingsTextBoxClicked with the clicked text box as sender; a
        /// MouseButtonEventArgs is a RoutedEventArgs, so it passes through this handler type
        /// unchanged.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a subscriber detaching between the null
            // check and the call cannot leave Invoke working on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Registered without metadata, so the default is 0, and the registered name must match the
        /// wrapper's name for bindings to find it. WPF bindings write the dependency property
        /// directly, so the setter's PropertyChanged fires only when code assigns through the
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty SocketReadFrequencyProperty =
            DependencyProperty.Register("SocketReadFrequency", typeof(UInt16), typeof(SettingsTablePage));
        public UInt16 SocketReadFrequency
        {
            get
            {
                return (UInt16)GetValue(SocketReadFrequencyProperty);
            }
            set
            {
                SetValue(SocketReadFrequencyProperty, value);
                this.onPropertyChanged("SocketReadFrequency");
            }
        }
        public static readonly DependencyProperty TableRefreshProperty =
            DependencyProperty.Register("TableRefresh", typeof(UInt16), typeof(SettingsTablePage));
        public UInt16 TableRefresh
        {
            get
            {
                return (UInt16)GetValue(TableRefreshProperty);
            }
            set { SetValue(TableRefreshProperty, value); this.onPropertyChanged("TableRefresh"); }
        }
        public static readonly DependencyProperty SocketWriteFrequencyProperty =
            DependencyProperty.Register("SocketWriteFrequency", typeof(UInt16), typeof(SettingsTablePage));
        public UInt16 SocketWriteFrequency
        {
            get
            {
                return (UInt16)GetValue(SocketWriteFrequencyProperty);
            }
            set { SetValue(SocketWriteFrequencyProperty, value); this.onPropertyChanged("SocketWriteFrequency"); }
        }

        /// <summary>
        /// Defaults to false, as do the other three flags below, since none is registered with
        /// metadata.
        /// </summary>
        public static readonly DependencyProperty gridModeProperty =
            DependencyProperty.Register("gridMode", typeof(bool), typeof(SettingsTablePage));
        public bool gridMode
        {
            get
            {
                return (bool)GetValue(gridModeProperty);
            }
            set
            {
                SetValue(gridModeProperty, value);
                this.onPropertyChanged("gridMode");
            }
        }

        public static readonly DependencyProperty TableAnticolProperty =
            DependencyProperty.Register("TableAnticol", typeof(bool), typeof(SettingsTablePage));
        public bool TableAnticol
        {
            get
            {
                return (bool)GetValue(TableAnticolProperty);
            }
            set
            {
                SetValue(TableAnticolProperty, value);
                this.onPropertyChanged("TableAnticol"); ;
            }
        }

        public static readonly DependencyProperty CassetteAutoejectProperty =
            DependencyProperty.Register("CassetteAutoeject", typeof(bool), typeof(SettingsTablePage));
        public bool CassetteAutoeject
        {
            get
            {
                return (bool)GetValue(CassetteAutoejectProperty);
            }
            set
            {
                SetValue(CassetteAutoejectProperty, value);
                this.onPropertyChanged("CassetteAutoeject"); ;
            }
        }

        public static readonly DependencyProperty GroupColPosProperty =
            DependencyProperty.Register("GroupColPos", typeof(bool), typeof(SettingsTablePage));
        public bool GroupColPos
        {
            get
            {
                return (bool)GetValue(GroupColPosProperty);
            }
            set
            {
                SetValue(GroupColPosProperty, value);
                this.onPropertyChanged("GroupColPos"); ;
            }
        }

        private Logs myLogs = Logs.Instance;

        public SettingsTablePage(Window1 mainWindow)
        {
            try
            {
                // Throwing here lands in the catch below, so a null window yields a page that is
                // logged as failed and has not run InitializeComponent.
                if (mainWindow == null)
                {
                    throw new Exception("The Settings page can't find the main window");
                }

                InitializeComponent();

                {
                    // The checked cast throws on overflow instead of wrapping, which would also
                    // end in the catch block and leave the combo box unfilled.
                    HashSet<PlatinumComboBoxItem<int>> flips = new HashSet<PlatinumComboBoxItem<int>> {
                        new PlatinumComboBoxItem<int>() { AttachedObject = checked((int)PlatinumIDs.StaticFlips.normal), Content = "Normal"},
                        new PlatinumComboBoxItem<int>() { AttachedObject = checked((int)PlatinumIDs.StaticFlips.reversedBoth), Content = "Both inverted"},
                        new PlatinumComboBoxItem<int>() { AttachedObject = checked((int)PlatinumIDs.StaticFlips.reversedHorizontal), Content = "Horizontal inversion"},
                        new PlatinumComboBoxItem<int>() { AttachedObject = checked((int)PlatinumIDs.StaticFlips.reversedVertical), Content = "Vertical inversion"}
                    };
                    foreach (var flip in flips) { flipsSelection.Items.Add(flip); }
                    // Index 0 is the first item the set enumerates, giving the box a selection
                    // before the user picks one.
                    flipsSelection.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure is recorded at level 1 together with the exception text from
                // getEntireExceptionMessage, and the constructor still returns normally.
                myLogs.addLogEntry("Table Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        /// <summary>
        /// setting text box trigger to set selected container to this box
        /// </summary>
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            if (TextBoxClicked != null)
                TextBoxClicked(sender, e);
        }

        /// <summary>
        /// Resets all bindings for all components in the grid
        /// </summary>
        public void clearAllBindings()
        {
            // mainPanel is the named root container from the XAML; the walk over its children is
            // done by PlatinumTools.
            PlatinumTools.clearAllBindings(mainPanel);
        }
    }
}
