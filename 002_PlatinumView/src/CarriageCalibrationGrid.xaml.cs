/*
 * A WPF control that edits carriage and grid calibration values and exchanges them with an
 * SFDCalibration. setCalibration converts the incoming unit values to whole millimetres (amps for
 * the grid current) and stores them in dependency properties. It then selects the matching unit in
 * the combo box and pushes each text box binding back to its source so that its validation rules
 * run again. getCalibration refuses to build a result while hasErrors reports a binding error or
 * no selected unit. The PositiveTiltingClockwise setting decides whether the max current and V2
 * grid fields are shown, validated, read and written; the constructor applies it once, and the
 * app's SettingsChanged event applies it again on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;

namespace PlatinumView
{
	public partial class CarriageCalibrationGrid : UserControl, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// The cast runs during construction, so this control must be created while
		/// Application.Current is an App; every settings read and the SettingsChanged subscription
		/// go through it.
		/// </summary>
		private App myApp = ((App)(System.Windows.Application.Current));
		/// <summary>
		/// A parameterless delegate type that wraps the settings refresh handed to
		/// PlatinumTools.UIThreadExecution.
		/// </summary>
		private delegate void Refresh();
		public event PropertyChangedEventHandler PropertyChanged;
		
		
		/// <summary>
		/// Registered without metadata, so the default is the type's default of 0. A binding that
		/// writes through SetValue bypasses the CLR setter below, so PropertyChanged fires only
		/// when code assigns the CLR property. The same holds for every property in this class.
		/// </summary>
		public static readonly DependencyProperty CassetteParkEjectIntervalProperty = DependencyProperty.Register("CassetteParkEjectInterval",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint CassetteParkEjectInterval 
		{
			get { return ((uint)(base.GetValue(CassetteParkEjectIntervalProperty))); }	
			set 
			{ 
				base.SetValue(CassetteParkEjectIntervalProperty, value);
		    	onPropertyChanged("CassetteParkEjectInterval");
			}
		}
		
		/// <summary>
		/// This value is read and written only when PositiveTiltingClockwise is set; otherwise
		/// getCalibration leaves SFDCalibration.V2GridSupport untouched.
		/// </summary>
		public static readonly DependencyProperty V2GridSupportProperty = DependencyProperty.Register("V2GridSupport",typeof(bool), typeof(CarriageCalibrationGrid));
		public bool V2GridSupport
		{
			get { return ((bool)(base.GetValue(V2GridSupportProperty))); }	
			set
			{
				base.SetValue(V2GridSupportProperty, value);
				onPropertyChanged("V2GridSupport");
			}
		}
		
		public static readonly DependencyProperty CassetteParkXRaysIntervalProperty = DependencyProperty.Register("CassetteParkXRaysInterval",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint CassetteParkXRaysInterval 
		{
			get { return ((uint)(base.GetValue(CassetteParkXRaysIntervalProperty))); }	
			set 
			{ 
				base.SetValue(CassetteParkXRaysIntervalProperty, value);
		    	onPropertyChanged("CassetteParkXRaysInterval");
			}
		}
		
		public static readonly DependencyProperty GridCenterMaxIntervalProperty = DependencyProperty.Register("GridCenterMaxInterval",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint GridCenterMaxInterval 
		{
			get { return ((uint)(base.GetValue(GridCenterMaxIntervalProperty))); }	
			set 
			{ 
				base.SetValue(GridCenterMaxIntervalProperty, value);
		    	onPropertyChanged("GridCenterMaxInterval");
			}
		}
		
		/// <summary>
		/// Unlike the interval properties, this speed is copied to and from SFDCalibration as a raw
		/// ushort with no unit conversion.
		/// </summary>
		public static readonly DependencyProperty GridOscillationSpeedProperty = DependencyProperty.Register("GridOscillationSpeed",typeof(ushort), typeof(CarriageCalibrationGrid)); 
	    public ushort GridOscillationSpeed 
		{
			get { return ((ushort)(base.GetValue(GridOscillationSpeedProperty))); }	
			set 
			{ 
				base.SetValue(GridOscillationSpeedProperty, value);
		    	onPropertyChanged("GridOscillationSpeed");
			}
		}
		
		/// <summary>
		/// Held in amps, and used only under PositiveTiltingClockwise, like V2GridSupport.
		/// </summary>
		public static readonly DependencyProperty MaxGridCurrentProperty = DependencyProperty.Register("MaxGridCurrent",typeof(ushort), typeof(CarriageCalibrationGrid)); 
	    public ushort MaxGridCurrent 
		{
			get { return ((ushort)(base.GetValue(MaxGridCurrentProperty))); }	
			set 
			{ 
				base.SetValue(MaxGridCurrentProperty, value);
		    	onPropertyChanged("MaxGridCurrent");
			}
		}
		
		public static readonly DependencyProperty GridCenterXraysIntervalProperty = DependencyProperty.Register("GridCenterXraysInterval",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint GridCenterXraysInterval 
		{
			get { return ((uint)(base.GetValue(GridCenterXraysIntervalProperty))); }	
			set 
			{ 
				base.SetValue(GridCenterXraysIntervalProperty, value);
		    	onPropertyChanged("GridCenterXraysInterval");
			}
		}
		
		public static readonly DependencyProperty GridAllowedXraysIntervalProperty = DependencyProperty.Register("GridAllowedXraysInterval",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint GridAllowedXraysInterval 
		{
			get { return ((uint)(base.GetValue(GridAllowedXraysIntervalProperty))); }	
			set 
			{ 
				base.SetValue(GridAllowedXraysIntervalProperty, value);
		    	onPropertyChanged("GridAllowedXraysInterval");
			}
		}
		
		public static readonly DependencyProperty MaxShuttersApertureProperty = DependencyProperty.Register("MaxShuttersAperture",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint MaxShuttersAperture 
		{
			get { return ((uint)(base.GetValue(MaxShuttersApertureProperty))); }	
			set 
			{ 
				base.SetValue(MaxShuttersApertureProperty, value);
		    	onPropertyChanged("MaxShuttersAperture");
			}
		}
		
		public static readonly DependencyProperty CrossOffsetValueProperty = DependencyProperty.Register("CrossOffsetValue",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint CrossOffsetValue 
		{
			get { return ((uint)(base.GetValue(CrossOffsetValueProperty))); }	
			set 
			{ 
				base.SetValue(CrossOffsetValueProperty, value);
		    	onPropertyChanged("CrossOffsetValue");
			}
		}
		
		public static readonly DependencyProperty LongOffsetValueProperty = DependencyProperty.Register("LongOffsetValue",typeof(uint), typeof(CarriageCalibrationGrid)); 
	    public uint LongOffsetValue 
		{
			get { return ((uint)(base.GetValue(LongOffsetValueProperty))); }	
			set 
			{ 
				base.SetValue(LongOffsetValueProperty, value);
		    	onPropertyChanged("LongOffsetValue");
			}
		}
		
    	private void onPropertyChanged(string name)
		{
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			PropertyChangedEventHandler wm = PropertyChanged;
    		if (wm != null)
    		{
				wm(this , new PropertyChangedEventArgs(name)); 
			}	
		}

		public CarriageCalibrationGrid()
		{
			InitializeComponent();
			myApp.SettingsChanged += this.widgetsDependance_Settings;
			HashSet<PlatinumComboBoxItem<ushort>> toAdd = new HashSet<PlatinumComboBoxItem<ushort>>();
			
			// AttachedObject holds the carriage unit code that getCalibration returns: 1 for the
			// _in entry, 0 for the cm entry.
			PlatinumComboBoxItem<ushort> items = new PlatinumComboBoxItem<ushort>(){AttachedObject = 1, Content = Units.Instance._in.myID};
			toAdd.Add(items);
			items = new PlatinumComboBoxItem<ushort>(){AttachedObject = 0, Content = Units.Instance.cm.myID};
			toAdd.Add(items);
			
			foreach(PlatinumComboBoxItem<ushort> elem in toAdd)
			{
				unitComboBox.Items.Add(elem);
			}
			
			// Selecting an item here keeps hasErrors from reporting a missing unit before
			// setCalibration has been called.
			unitComboBox.SelectedIndex = 0;
			
			// This replaces the rules declared in XAML for the max shutters box with an
			// InfValidationRule built with 4500; the cassette park eject box below gets one built
			// with 8500.
			System.Windows.Data.Binding dabinding = System.Windows.Data.BindingOperations.GetBinding(maxShuttersLabel, System.Windows.Controls.TextBox.TextProperty);
			dabinding.ValidationRules.Clear(); 
			dabinding.ValidationRules.Add(new InfValidationRule(4500));
			
			dabinding = System.Windows.Data.BindingOperations.GetBinding(cassetteParkEjectLabel, System.Windows.Controls.TextBox.TextProperty);
			dabinding.ValidationRules.Clear(); 
			dabinding.ValidationRules.Add(new InfValidationRule(8500));
			
			// The max current box receives CustomValidationRule(1,5) only while the setting is on
			// at construction; otherwise it keeps its XAML rules.
			if(
				Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)
				)
			{
				dabinding = System.Windows.Data.BindingOperations.GetBinding(maxCurrentLabel, System.Windows.Controls.TextBox.TextProperty);
				dabinding.ValidationRules.Clear(); 
				dabinding.ValidationRules.Add(new CustomValidationRule(1,5));
			}
			// The handler runs only when SettingsChanged is raised, so the current setting is
			// applied once here.
			synchrone_Settings();
		}
		
		private void widgetsDependance_Settings(object sender, EventArgs e)
		{
			// Changing visibility and row heights must happen on the UI thread, so the refresh is
			// marshalled there at Normal priority rather than run on the thread that raised the
			// event.
			PlatinumTools.UIThreadExecution(DispatcherPriority.Normal ,new Refresh(()=>{
			                                                                       		synchrone_Settings();
			                                                                       	}
			                                                                       )
			                               );
		}
		
		private void synchrone_Settings()
		{
			// Collapsed is the default, so the three fields stay hidden unless the setting is
			// true.
			Visibility toSet = Visibility.Collapsed;
			
			if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)
			  )
			{
				toSet = Visibility.Visible;
				specialFieldsRow.Height = new GridLength(50);
				specialFieldsRow2.Height = new GridLength(50);
			}
			
			else
			{
				// With the fields collapsed, Auto sizing lets the two rows shrink to whatever
				// visible content remains, instead of reserving 50 units each.
				specialFieldsRow.Height = GridLength.Auto;
				specialFieldsRow2.Height = GridLength.Auto;
			}
			
			maxCurrentLabel.Visibility = toSet;
			maxCurrentLabelField.Visibility = toSet;
			v2GridSupportBox.Visibility = toSet;
		}
		
		public SFDCalibration getCalibration()
		{
			// A plain Exception carries no detail, so callers should check hasErrors first or
			// catch it.
			if(hasErrors())
			{
				throw new Exception();
			}
			SFDCalibration toRet = new SFDCalibration();
			// The cast is safe from null here, because hasErrors already failed if no unit was
			// selected.
			PlatinumComboBoxItem<ushort> temp = (PlatinumComboBoxItem<ushort>)unitComboBox.SelectedItem;
			toRet.CarriageUnit = Convert.ToUInt16(temp.AttachedObject);
			// Every distance is tagged as mm, whatever the selected carriage unit is; for example
			// CassetteParkEjectInterval 1200 becomes UnitValue(1200.0, mm).
			toRet.CassetteDistanceBetweenParkEject = new UnitValue(Convert.ToDouble(CassetteParkEjectInterval), Units.Instance.mm);
			toRet.CassetteDistanceBetweenParkXRays = new UnitValue(Convert.ToDouble(CassetteParkXRaysInterval), Units.Instance.mm);
			toRet.CrossCassetteOffset = new UnitValue(Convert.ToDouble(CrossOffsetValue), Units.Instance.mm);
			toRet.GridOscillationInterval = new UnitValue(Convert.ToDouble(GridCenterMaxInterval), Units.Instance.mm);
			toRet.GridOscillationPosition = new UnitValue(Convert.ToDouble(GridCenterXraysInterval), Units.Instance.mm);
			toRet.GridOscillationSpeed = GridOscillationSpeed;
			toRet.GridXRays = new UnitValue(Convert.ToDouble(GridAllowedXraysInterval), Units.Instance.mm);
			toRet.LongCassetteOffset = new UnitValue(Convert.ToDouble(LongOffsetValue), Units.Instance.mm);
			toRet.ShuttersMaxAperture = new UnitValue(Convert.ToDouble(MaxShuttersAperture), Units.Instance.mm);
			
			// When the setting is off, MaxCurrent and V2GridSupport keep whatever a new
			// SFDCalibration starts with.
			if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
			{
				toRet.MaxCurrent = new UnitValue(Convert.ToDouble(MaxGridCurrent), Units.Instance.A);
				toRet.V2GridSupport = V2GridSupport;
			}
			
			return toRet;
		}
		
		public void setCalibration(SFDCalibration calib)
		{
			try
			{
				// If no item's code matches calib.CarriageUnit, the previous selection stays.
				comboBoxSelection<ushort>(unitComboBox, calib.CarriageUnit);
				// Convert.ToUInt32 rounds to the nearest integer, with ties going to even. A
				// converted value of 6.35 mm is stored as 6, and 12.5 becomes 12. A negative
				// result below -0.5 throws OverflowException, which the catch below logs and
				// rethrows.
				CassetteParkEjectInterval = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.CassetteDistanceBetweenParkEject, Units.Instance.mm));
		    	CassetteParkXRaysInterval = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.CassetteDistanceBetweenParkXRays, Units.Instance.mm));
				CrossOffsetValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.CrossCassetteOffset, Units.Instance.mm));
				GridCenterMaxInterval  = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.GridOscillationInterval, Units.Instance.mm));
				GridCenterXraysInterval  = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.GridOscillationPosition, Units.Instance.mm));
				GridOscillationSpeed = calib.GridOscillationSpeed;
				GridAllowedXraysInterval = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.GridXRays, Units.Instance.mm));
				LongOffsetValue = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.LongCassetteOffset, Units.Instance.mm));
				MaxShuttersAperture = Convert.ToUInt32(PlatinumTools.ConvertToUnit(calib.ShuttersMaxAperture, Units.Instance.mm));
				
				if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
				{
					MaxGridCurrent = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.MaxCurrent, Units.Instance.A));
					V2GridSupport = calib.V2GridSupport;
					// Setting the property updates the text box; UpdateSource then writes that
					// text back through the binding, which reruns its validation rules so that
					// HasError matches the loaded value.
					System.Windows.Data.BindingExpression txtBinding = maxCurrentLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
					txtBinding.UpdateSource();	
				}
				
				// Each text box is revalidated the same way, so hasErrors reflects the loaded
				// calibration rather than an earlier edit.
				System.Windows.Data.BindingExpression txtHolder = cassetteParkEjectLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = cassetteParkXRaysLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = crossOffsetLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = longOffsetLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = gridAllowedXraysLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = gridCenterMaxLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = gridCenterXraysLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = gridSpeedLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
				txtHolder = maxShuttersLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
				txtHolder.UpdateSource();
			}
			
			catch(Exception e)
			{
				// Properties assigned before the failing step keep their new values. The bare
				// throw rethrows the original exception with its stack trace after logging it at
				// level 1.
				Logs.Instance.addLogEntry("Unable to set carriage calibration - " + PlatinumTools.getEntireExceptionMessage(e), 1);
				throw;
			}
		}
		
		/// <summary>
		/// Each item is cast to PlatinumComboBoxItem&lt;T&gt;, so a combo holding another item type
		/// throws during the loop. The match uses T.Equals on a boxed ushort: for T = ushort,
		/// (ushort)1 equals 1, while for any other T nothing ever matches. When several items
		/// match, the last one wins.
		/// </summary>
		private static void comboBoxSelection<T>(ComboBox combo, ushort toSelect)
		{
			foreach(PlatinumComboBoxItem<T> temp in combo.Items)
			{
				T value = (T)(temp.AttachedObject);
				if(value.Equals(toSelect))
				{
					combo.SelectedItem = temp;
				}
			}
		}
		
		public bool hasErrors()
		{
			bool returnedValue = false;
			
			// HasError reflects each binding's last validation run, and the || chain stops at the
			// first binding that reports an error.
			if(cassetteParkEjectLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   cassetteParkXRaysLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   maxShuttersLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   crossOffsetLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   longOffsetLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   gridCenterMaxLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   gridSpeedLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   gridAllowedXraysLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   gridCenterXraysLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError ||
			   unitComboBox.SelectedItem == null)
			{
				returnedValue = true;
			}
			
			// The max current box is checked only when its field is shown and used.
			if(Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise) &&
			   maxCurrentLabel.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
			  )
			{
				returnedValue = true;
			}
			
			return returnedValue;
		}
	}
}
