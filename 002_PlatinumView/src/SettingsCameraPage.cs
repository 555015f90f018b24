/*
 * Provides the camera settings page, whose string and 16-bit values live in WPF dependency
 * properties that also raise INotifyPropertyChanged when set through their CLR wrappers. The
 * constructor loads the page's markup and then fills two combo boxes by hand: a display mode list
 * and a rotation list, each item carrying an integer code in AttachedObject. Any failure during
 * construction is caught and written to the shared log instead of being rethrown. Mouse clicks on
 * settings text boxes are relayed to subscribers of TextBoxClicked, and clearAllBindings hands the
 * page's root grid to PlatinumTools.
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
    public partial class SettingsCameraPage : Page, INotifyPropertyChanged
    {

        /// <summary>
        /// Registered without metadata, so the string properties start as null and the UInt16
        /// properties start as 0 until a binding or setter supplies a value; each registered name
        /// matches its CLR wrapper below so XAML bindings and the wrappers address the same
        /// property.
        /// </summary>
        public static readonly DependencyProperty CameraPasswordProperty = DependencyProperty.Register("CameraPassword", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraLoginProperty = DependencyProperty.Register("CameraLogin", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraEndConnectStringProperty = DependencyProperty.Register("CameraEndConnectString", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraEndConnectZoomStringProperty = DependencyProperty.Register("CameraEndConnectZoomString", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraDisplayDelayProperty = DependencyProperty.Register("CameraDisplayDelay", typeof(UInt16), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraDirectShowFPSProperty = DependencyProperty.Register("CameraDirectShowFPS", typeof(UInt16), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraDirectShowChromaProperty = DependencyProperty.Register("CameraDirectShowChroma", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraDirectShowResolutionWidthProperty = DependencyProperty.Register("CameraDirectShowResolutionWidth", typeof(UInt16), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraDirectShowResolutionHeightProperty = DependencyProperty.Register("CameraDirectShowResolutionHeight", typeof(UInt16), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraDirectShowIDProperty = DependencyProperty.Register("CameraDirectShowID", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraWindowsIDProperty = DependencyProperty.Register("CameraWindowsID", typeof(string), typeof(SettingsCameraPage));
        public static readonly DependencyProperty CameraCropProperty = DependencyProperty.Register("CameraCrop", typeof(UInt16), typeof(SettingsCameraPage));

        /// <summary>
        /// Raised with the original sender and mouse arguments of a clicked settings text box, so a
        /// subscriber can tell which control was clicked.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        /// <summary>
        /// Does nothing when no handler is attached; otherwise notifies every PropertyChanged
        /// subscriber, passing the property name supplied by the wrapper setter.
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
        /// Each wrapper setter stores the value in its dependency property and then raises
        /// PropertyChanged. WPF bindings write to the dependency property directly, not through
        /// this setter, so the notification fires only when code assigns the wrapper.
        /// </summary>
        public String CameraPassword
        {
            get { return (String)GetValue(SettingsCameraPage.CameraPasswordProperty); }
            set { this.SetValue(SettingsCameraPage.CameraPasswordProperty, value); onPropertyChanged("CameraPassword"); }
        }

        public String CameraLogin
        {
            get { return (String)GetValue(SettingsCameraPage.CameraLoginProperty); }
            set { this.SetValue(SettingsCameraPage.CameraLoginProperty, value); onPropertyChanged("CameraLogin"); }
        }

        public String CameraEndConnectString
        {
            get { return (String)GetValue(SettingsCameraPage.CameraEndConnectStringProperty); }
            set { this.SetValue(SettingsCameraPage.CameraEndConnectStringProperty, value); onPropertyChanged("CameraEndConnectString"); }
        }

        public String CameraEndConnectZoomString
        {
            get { return (String)GetValue(SettingsCameraPage.CameraEndConnectZoomStringProperty); }
            set { this.SetValue(SettingsCameraPage.CameraEndConnectZoomStringProperty, value); onPropertyChanged("CameraEndConnectZoomString"); }
        }

        /// <summary>
        /// UInt16 limits these values to 0–65535, and an int value has to be cast before it can be
        /// assigned.
        /// </summary>
        public UInt16 CameraDisplayDelay
        {
            get { return (UInt16)GetValue(SettingsCameraPage.CameraDisplayDelayProperty); }
            set { this.SetValue(SettingsCameraPage.CameraDisplayDelayProperty, value); onPropertyChanged("CameraDisplayDelay"); }
        }

        public UInt16 CameraDirectShowFPS
        {
            get { return (UInt16)GetValue(SettingsCameraPage.CameraDirectShowFPSProperty); }
            set { this.SetValue(SettingsCameraPage.CameraDirectShowFPSProperty, value); onPropertyChanged("CameraDirectShowFPS"); }
        }

        public String CameraDirectShowChroma
        {
            get { return (String)GetValue(SettingsCameraPage.CameraDirectShowChromaProperty); }
            set { this.SetValue(SettingsCameraPage.CameraDirectShowChromaProperty, value); onPropertyChanged("CameraDirectShowChroma"); }
        }

        public UInt16 CameraDirectShowResolutionWidth
        {
            get { return (UInt16)GetValue(SettingsCameraPage.CameraDirectShowResolutionWidthProperty); }
            set { this.SetValue(SettingsCameraPage.CameraDirectShowResolutionWidthProperty, value); onPropertyChanged("CameraDirectShowResolutionWidth"); }
        }

        public UInt16 CameraDirectShowResolutionHeight
        {
            get { return (UInt16)GetValue(SettingsCameraPage.CameraDirectShowResolutionHeightProperty); }
            set { this.SetValue(SettingsCameraPage.CameraDirectShowResolutionHeightProperty, value); onPropertyChanged("CameraDirectShowResolutionHeight"); }
        }

        public String CameraDirectShowID
        {
            get { return (String)GetValue(SettingsCameraPage.CameraDirectShowIDProperty); }
            set { this.SetValue(SettingsCameraPage.CameraDirectShowIDProperty, value); onPropertyChanged("CameraDirectShowID"); }
        }

        public String CameraWindowsID
        {
            get { return (String)GetValue(SettingsCameraPage.CameraWindowsIDProperty); }
            set { this.SetValue(SettingsCameraPage.CameraWindowsIDProperty, value); onPropertyChanged("CameraWindowsID"); }
        }

        public UInt16 CameraCrop
        {
            get { return (UInt16)GetValue(SettingsCameraPage.CameraCropProperty); }
            set { this.SetValue(SettingsCameraPage.CameraCropProperty, value); onPropertyChanged("CameraCrop"); }

        }

        /// <summary>
        /// As a field initializer this runs before the constructor body, so the catch block below
        /// can log even when the first statement throws.
        /// </summary>
        private Logs myLogs = Logs.Instance;
        public SettingsCameraPage(Window1 mainWindow)
        {
            try
            {
                // Throwing here jumps straight to the catch below, so InitializeComponent never
                // runs and the page is returned without its markup content.
                if (mainWindow == null)
                {
                    throw new Exception("The Settings page can't find the main window");
                }

                // Must run before the combo boxes are used, because it is what assigns
                // displayMode, cameraRotationComboBox and mainGrid.
                InitializeComponent();

                // Camera display mode
                HashSet<PlatinumComboBoxItem<int>> cameraDisplayModes = new HashSet<PlatinumComboBoxItem<int>>();

                // The AttachedObject code, 0 for RTSP and 1 for Direct show, is the value code
                // reads back from the selected item, and Content is the text the user sees.
                PlatinumComboBoxItem<int> currentCameraDisplayMode = new PlatinumComboBoxItem<int>();
                currentCameraDisplayMode.AttachedObject = 0;
                currentCameraDisplayMode.Content = "RTSP";

                cameraDisplayModes.Add(currentCameraDisplayMode);

                currentCameraDisplayMode = new PlatinumComboBoxItem<int>();
                currentCameraDisplayMode.AttachedObject = 1;
                currentCameraDisplayMode.Content = "Direct show";

                cameraDisplayModes.Add(currentCameraDisplayMode);

                // Items reach the combo box in the enumeration order of the set, and that order
                // decides which item each SelectedIndex refers to.
                foreach (PlatinumComboBoxItem<int> currentItem in cameraDisplayModes)
                {
                    displayMode.Items.Add(currentItem);
                }
                // Selects the first item added as the initial choice; a binding on the selection
                // can replace it later.
                displayMode.SelectedIndex = 0;


                { //Camera rotation
                    // The braces keep these rotation variables local to this block. Codes count
                    // quarter turns: 0 for 0°, 1 for 90°, 2 for 180° and 3 for -90°.
                    HashSet<PlatinumComboBoxItem<int>> cameraRotationModes = new HashSet<PlatinumComboBoxItem<int>>();

                    PlatinumComboBoxItem<int> currentCameraRotationMode = new PlatinumComboBoxItem<int>();
                    currentCameraRotationMode.AttachedObject = 0;
                    currentCameraRotationMode.Content = "0°";

                    cameraRotationModes.Add(currentCameraRotationMode);

                    currentCameraRotationMode = new PlatinumComboBoxItem<int>();
                    currentCameraRotationMode.AttachedObject = 1;
                    currentCameraRotationMode.Content = "90°";

                    cameraRotationModes.Add(currentCameraRotationMode);

                    currentCameraRotationMode = new PlatinumComboBoxItem<int>();
                    currentCameraRotationMode.AttachedObject = 2;
                    currentCameraRotationMode.Content = "180°";

                    cameraRotationModes.Add(currentCameraRotationMode);

                    currentCameraRotationMode = new PlatinumComboBoxItem<int>();
                    currentCameraRotationMode.AttachedObject = 3;
                    currentCameraRotationMode.Content = "-90°";

                    cameraRotationModes.Add(currentCameraRotationMode);

                    foreach (PlatinumComboBoxItem<int> currentRotationMode in cameraRotationModes)
                    {
                        cameraRotationComboBox.Items.Add(currentRotationMode);
                    }
                    // Selects the third item added to the combo box as the initial rotation.
                    cameraRotationComboBox.SelectedIndex = 2;
                }


            }
            catch (Exception error)
            {
                // Logged at level 1 with the full exception text from PlatinumTools; the exception
                // is not rethrown, so the caller still receives the page object.
                myLogs.addLogEntry("Communication Camera page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(error), 1);
            }
        }

        /// <summary>
        /// Relays the event only when TextBoxClicked has at least one subscriber; without one the
        /// click is ignored here.
        /// </summary>
        private void settingsTextBoxClicked(Object sender, MouseButtonEventArgs e)
        {
            if (TextBoxClicked != null)
            {
                TextBoxClicked(sender, e);
            }
        }

        /// <summary>
        /// Passes mainGrid, the root of this page's layout, so the clearing applies to the whole
        /// page.
        /// </summary>
        public void clearAllBindings()
        {
            PlatinumTools.clearAllBindings(mainGrid);
        }


    }

}
