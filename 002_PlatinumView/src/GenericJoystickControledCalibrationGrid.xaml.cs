/*
 * Backs a calibration panel that exposes speed, acceleration and deceleration values as bindable
 * dependency properties, and shows or hides some of its fields depending on the application's
 * PositiveTiltingClockwise setting. The constructor subscribes to the application's
 * SettingsChanged event. Each change is passed to the UI thread, where synchrone_Settings
 * re-applies visibility and row heights. hasErrors lets a caller check the text box bindings
 * before using the values, and it skips the fields that the setting hides.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PlatinumView
{
	/// <summary>
	/// Interaction logic for GenericJoystickControledCalibrationGrid.xaml
	/// </summary>
	public partial class GenericJoystickControledCalibrationGrid : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the event to a local first, so a handler removed between the null check and the
		/// call cannot lead to invoking null.
		/// </summary>
		private void onPropertyChanged(String name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));

		}

		/// <summary>
		/// Each wrapper raises PropertyChanged after SetValue. A binding or any caller that sets
		/// the dependency property directly skips the wrapper, so no PropertyChanged event fires in
		/// that case.
		/// </summary>
		public UInt32 SpeedAutoValue
		{
			get { return (UInt32)GetValue(SpeedAutoValueProperty); }
			set
			{
				SetValue(SpeedAutoValueProperty, value);
				onPropertyChanged("SpeedAutoValue");
			}
		}

		/// <summary>
		/// Registered without metadata, so the property starts at 0 and has no change callback or
		/// coercion.
		/// </summary>
		public static readonly DependencyProperty SpeedAutoValueProperty =
			DependencyProperty.Register("SpeedAutoValue", typeof(UInt32), typeof(GenericJoystickControledCalibrationGrid));


		public UInt32 SpeedManualValue
		{
			get { return (UInt32)GetValue(SpeedManualValueProperty); }
			set
			{
				SetValue(SpeedManualValueProperty, value);
				onPropertyChanged("SpeedManualValue");
			}
		}

		public static readonly DependencyProperty SpeedManualValueProperty =
			DependencyProperty.Register("SpeedManualValue", typeof(UInt32), typeof(GenericJoystickControledCalibrationGrid));



		public UInt32 AccelerationValue
		{
			get { return (UInt32)GetValue(AccelerationValueProperty); }
			set
			{
				SetValue(AccelerationValueProperty, value);
				onPropertyChanged("AccelerationValue");
			}
		}

		public static readonly DependencyProperty AccelerationValueProperty =
			DependencyProperty.Register("AccelerationValue", typeof(UInt32), typeof(GenericJoystickControledCalibrationGrid));


		public UInt32 DecelerationValue
		{
			get { return (UInt32)GetValue(DecelerationValueProperty); }
			set
			{
				SetValue(DecelerationValueProperty, value);
				onPropertyChanged("DecelerationValue");
			}
		}

		public static readonly DependencyProperty DecelerationValueProperty =
			DependencyProperty.Register("DecelerationValue", typeof(UInt32), typeof(GenericJoystickControledCalibrationGrid));


		/// <summary>
		/// Unlike the other four values, which are UInt32, this one is UInt16, so bound text above
		/// 65535 fails conversion and shows up as a binding error.
		/// </summary>
		public UInt16 SpeedKeyboardValue
		{
			get { return (UInt16)GetValue(SpeedKeyboardValueProperty); }
			set
			{
				SetValue(SpeedKeyboardValueProperty, value);
				onPropertyChanged("SpeedKeyboardValue");
			}
		}

		public static readonly DependencyProperty SpeedKeyboardValueProperty =
			DependencyProperty.Register("SpeedKeyboardValue", typeof(UInt16), typeof(GenericJoystickControledCalibrationGrid));


		/// <summary>
		/// Read once when the field is initialised; the cast throws if Application.Current is not
		/// an App.
		/// </summary>
		private App myApp = (App)Application.Current;

		public GenericJoystickControledCalibrationGrid()
		{
			InitializeComponent();

			// Register to settings changes
			myApp.SettingsChanged += widgetsDependance_Settings;

			// display according to settings
			synchrone_Settings();
		}

		private void widgetsDependance_Settings(object sender, EventArgs e)
		{
			// The refresh goes through PlatinumTools.UIThreadExecution at Normal priority because
			// synchrone_Settings changes WPF elements.
			PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => synchrone_Settings()));
		}

		// change widget absence and grid size changes
		private void synchrone_Settings()
		{
			// By default all fields are shown and both special rows are 50 units tall. When the
			// setting converts to true, the six auto/acceleration/deceleration widgets collapse
			// and the rows become Auto, so they take no space.
			Visibility v = Visibility.Visible;
			GridLength g = new GridLength(50);
			if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
			{
				v = Visibility.Collapsed;
				g = GridLength.Auto;
			}
			autoSpeedLabel.Visibility = v;
			SpeedAuto.Visibility = v;
			accelerationLabel.Visibility = v;
			decelerationLabel.Visibility = v;
			Acceleration.Visibility = v;
			Deceleration.Visibility = v;
			specialFieldsRow.Height = g;
			specialFieldsRow2.Height = g;

		}

		public Boolean hasErrors()
		{
			Boolean response = false;

			if (SpeedManual.GetBindingExpression(TextBox.TextProperty).HasError ||
				SpeedKeyboard.GetBindingExpression(TextBox.TextProperty).HasError)
				response = true;

			// The three optional fields are checked only while visible. For example, with the
			// setting true and invalid text in Acceleration, the result stays false.
			if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
				if (Acceleration.GetBindingExpression(TextBox.TextProperty).HasError ||
					Deceleration.GetBindingExpression(TextBox.TextProperty).HasError ||
					SpeedAuto.GetBindingExpression(TextBox.TextProperty).HasError)
					response = true;

			return response;
		}
		/// <summary>
		/// UI refresh delegate for compatibilty with .NET 4.0 (see https://msdn.microsoft.com/en-us/library/dd321333%28VS.100%29.aspx)
		/// </summary>
		private delegate void Refresh();
	}
}
