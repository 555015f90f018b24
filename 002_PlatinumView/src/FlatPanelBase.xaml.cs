/*
 * Holds the flat-panel auto speed, manual speed, acceleration and deceleration as dependency
 * properties, and each setter also raises PropertyChanged. The app-wide PositiveTiltingClockwise
 * setting is applied at construction and again on every SettingsChanged, through the UI thread.
 * When it is true, the auto speed, acceleration and deceleration fields are hidden. hasErrors then
 * checks only manual speed; otherwise it checks all four.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour FlatPanelBase.xaml
    /// </summary>
    public partial class FlatPanelBase : UserControl
    {
        /// <summary>
        /// Raised only from the CLR setters below; bindings that set the dependency properties
        /// directly bypass it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// All four are UInt32 with no metadata, so each starts at 0.
        /// </summary>
        public static readonly DependencyProperty SpeedAutoValueProperty = DependencyProperty.Register("SpeedAutoValue", typeof(UInt32), typeof(FlatPanelBase));
        public static readonly DependencyProperty SpeedManualValueProperty = DependencyProperty.Register("SpeedManualValue", typeof(UInt32), typeof(FlatPanelBase));
        public static readonly DependencyProperty AccelerationValueProperty = DependencyProperty.Register("AccelerationValue", typeof(UInt32), typeof(FlatPanelBase));
        public static readonly DependencyProperty DecelerationValueProperty = DependencyProperty.Register("DecelerationValue", typeof(UInt32), typeof(FlatPanelBase));

        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        public UInt32 SpeedAutoValue{
            get { return (UInt32)this.GetValue(SpeedAutoValueProperty); }
            set
            {
                this.SetValue(SpeedAutoValueProperty, value);
                onPropertyChanged("SpeedAutoValue");
            }
        }

        public UInt32 SpeedManualValue
        {
            get { return (UInt32)this.GetValue(SpeedManualValueProperty); }
            set
            {
                this.SetValue(SpeedManualValueProperty, value);
                onPropertyChanged("SpeedManualValue");
            }
        }

        public UInt32 AccelerationValue
        {
            get { return (UInt32)this.GetValue(AccelerationValueProperty); }
            set
            {
                this.SetValue(AccelerationValueProperty, value);
                onPropertyChanged("AccelerationValue");
            }
        }

        public UInt32 DecelerationValue
        {
            get { return (UInt32)this.GetValue(DecelerationValueProperty); }
            set
            {
                this.SetValue(DecelerationValueProperty, value);
                onPropertyChanged("DecelerationValue");
            }
        }

        /// <summary>
        /// A field initializer that runs before the constructor body, making the settings available
        /// to synchrone_Settings there.
        /// </summary>
        App myApp = (App)Application.Current;

        public FlatPanelBase()
        {
            InitializeComponent();

            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);

            // Applies the current setting immediately instead of waiting for a SettingsChanged
            // event.
            synchrone_Settings();
        }

        /// <summary>
        /// Queues the layout update on the UI thread at Normal priority, because it changes element
        /// visibility and row heights.
        /// </summary>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() => synchrone_Settings()));
        }
        private delegate void Refresh();
        /// <summary>
        /// By default the fields are visible with 50-unit rows. A true setting collapses the six
        /// elements and sets both rows to Auto so they shrink.
        /// </summary>
        private void synchrone_Settings()
        {
            Visibility vis = Visibility.Visible;
            GridLength gridlenght = new GridLength(50);

            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                vis = Visibility.Collapsed;
                gridlenght = GridLength.Auto;
            }

            autoSpeedLabel.Visibility = vis;
            this.SpeedAuto.Visibility = vis;
            this.accelerationLabel.Visibility = vis;
            this.decelerationLabel.Visibility = vis;
            this.Acceleration.Visibility = vis;
            this.Deceleration.Visibility = vis;
            specialFieldsRow.Height = gridlenght;
            specialFieldsRow2.Height = gridlenght;
        }

        /// <summary>
        /// Manual speed is checked in every case. The other three boxes are checked only when the
        /// setting leaves them visible.
        /// </summary>
        public bool hasErrors()
        {
            bool res = false;
            if (this.SpeedManual.GetBindingExpression(TextBox.TextProperty).HasError)
            {
                res = true;
            }
            if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                if (this.Acceleration.GetBindingExpression(TextBox.TextProperty).HasError ||
                    this.Deceleration.GetBindingExpression(TextBox.TextProperty).HasError ||
                    this.SpeedAuto.GetBindingExpression(TextBox.TextProperty).HasError)
                {
                    res = true;
                }
            }
            return res;
        }
    }
}
