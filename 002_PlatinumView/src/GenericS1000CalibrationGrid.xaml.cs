/*
 * Hosts editable motion-limit fields (maximum speed, acceleration, deceleration, keyboard speed
 * and maximum current) as dependency properties, and each setter also raises PropertyChanged. The
 * control reads the application's PositiveTiltingClockwise setting at construction and again
 * whenever the App raises SettingsChanged. When that setting is true, the maximum-current field is
 * shown in a 50-high row with its own validation rule. Otherwise the field is collapsed and the
 * row sizes to Auto. hasErrors lets a containing form check every bound text box before reading
 * values.
 */
namespace PlatinumView
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for GenericS1000CalibrationGrid.xaml
    /// </summary>
    public partial class GenericS1000CalibrationGrid : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by each property setter below after SetValue; a binding that writes the
        /// dependency property goes through SetValue directly and does not pass through these
        /// setters.
        /// </summary>
        new public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public static readonly DependencyProperty MaxSpeedValueProperty = DependencyProperty.Register("MaxSpeedValue", typeof(ushort), typeof(GenericS1000CalibrationGrid));

        public ushort MaxSpeedValue
        {
            get { return (ushort)GetValue(MaxSpeedValueProperty); }
            set { SetValue(MaxSpeedValueProperty, value); onPropertyChanged("MaxSpeedValue"); }
        }

        public static readonly DependencyProperty AccelerationValueProperty = DependencyProperty.Register("AccelerationValue", typeof(uint), typeof(GenericS1000CalibrationGrid));

        public uint AccelerationValue
        {
            get { return (uint)GetValue(AccelerationValueProperty); }
            set { SetValue(AccelerationValueProperty, value); onPropertyChanged("AccelerationValue"); }
        }

        public static readonly DependencyProperty DecelerationValueProperty = DependencyProperty.Register("DecelerationValue", typeof(uint), typeof(GenericS1000CalibrationGrid));

        public uint DecelerationValue
		{
			get { return (uint)GetValue(DecelerationValueProperty);}
			set { SetValue(DecelerationValueProperty, value); onPropertyChanged("DecelerationValue"); }
		}

        public static readonly DependencyProperty SpeedKeyboardValueProperty = DependencyProperty.Register("SpeedKeyboardValue", typeof(ushort), typeof(GenericS1000CalibrationGrid));
        public ushort SpeedKeyboardValue
        {
			get { return (ushort)GetValue(SpeedKeyboardValueProperty);}
			set { SetValue(SpeedKeyboardValueProperty, value); onPropertyChanged("SpeedKeyboardValue"); }
        }

        public static readonly DependencyProperty MaxCurrentProperty = DependencyProperty.Register("MaxCurrent", typeof(ushort), typeof(GenericS1000CalibrationGrid));

        public ushort MaxCurrent
        {
            get { return (ushort)GetValue(MaxCurrentProperty);}
            set { SetValue(MaxCurrentProperty, value); onPropertyChanged("MaxCurrent"); }
        }

		/// <summary>
		/// Assigned during field initialisation, before the constructor body runs; the cast fails
		/// if Application.Current is a different Application type.
		/// </summary>
		private App myApp = ((App)(System.Windows.Application.Current));

        public GenericS1000CalibrationGrid()
        {
            InitializeComponent();
            // The subscription keeps the visible fields in step with later settings changes, while
            // the synchrone_Settings call at the end of the constructor applies the current state
            // once.
            myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
            
            // The rules on the XAML binding of maxCurrentLabel's Text are replaced with a
            // CustomValidationRule built from 1 and 20, but only if the setting is true at
            // construction; a later change of the setting shows or hides the box without touching
            // its validation.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                Binding b = BindingOperations.GetBinding(maxCurrentLabel, TextBox.TextProperty);
                b.ValidationRules.Clear();
                b.ValidationRules.Add(new CustomValidationRule(1, 20));
            }
            synchrone_Settings();
        }

		private delegate void Refresh();
		private void widgetsDependance_Settings(object sender, EventArgs e)
		{
			// The layout update is passed to PlatinumTools.UIThreadExecution with Normal
			// dispatcher priority rather than run directly in the event handler.
			PlatinumTools.UIThreadExecution(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(() =>
			{
				synchrone_Settings();
			}));
		}

		private void synchrone_Settings()
		{
			// Defaults to hidden. For example, with the setting true both maximum-current elements
			// become Visible and the row is fixed at 50; with it false they collapse and the row
			// height is Auto.
			Visibility toShow = Visibility.Collapsed;
			if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
			{
				toShow = Visibility.Visible;
				specialFieldsRow.Height = new GridLength(50);
			}
			else
			{
				specialFieldsRow.Height = GridLength.Auto;
			}
			maxCurrentLabel.Visibility = toShow;
			maxCurrentLabelField.Visibility = toShow;
		}

		/// <summary>
		/// Reads HasError from the binding expressions of the four text boxes that are always
		/// shown.
		/// </summary>
		public bool hasErrors()
		{
			bool foundErr = false;
			if (Acceleration.GetBindingExpression(TextBox.TextProperty).HasError
				|| Deceleration.GetBindingExpression(TextBox.TextProperty).HasError
				|| MaxSpeed.GetBindingExpression(TextBox.TextProperty).HasError
				|| SpeedKeyboard.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				foundErr = true;
			}


			// The maximum-current box counts only while the setting is true, so an error left in
			// the hidden box does not fail the check.
			if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) && maxCurrentLabel.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				foundErr = true;
			}

			return foundErr;
		}
    }
}
