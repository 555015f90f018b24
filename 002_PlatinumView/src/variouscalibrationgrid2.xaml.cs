/*
 * A WPF user control that edits one VariousCalibration2 record: four IP address bytes, six MAC
 * address bytes, a lamp timer, a panel height offset, several on/off flags and a DNR factor picked
 * from a combo box. Each editable value is a dependency property whose CLR wrapper also raises
 * PropertyChanged. setCalibration copies a record into these properties, converting its unit
 * values to millimetres and seconds. getCalibration builds a new record from them, but first asks
 * hasErrors whether any bound text box fails validation, and throws if one does. The constructor
 * must have run before either method, because it sets the timer's validation rule and fills the
 * DNR combo box that both methods read and write.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.ComponentModel;

namespace PlatinumView
{       
    /// <summary>
    /// Interaction logic for VariousCalibrationGrid2.xaml
    /// </summary>
    public partial class VariousCalibrationGrid2 : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Registered without metadata, so each of these properties starts at its type's default (0
        /// for the numbers, false for the flags) and has no change callback; change notification
        /// comes only from the wrapper setters below.
        /// </summary>
        public static readonly DependencyProperty IP1ValueProperty = DependencyProperty.Register("IP1Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty IP2ValueProperty = DependencyProperty.Register("IP2Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty IP3ValueProperty = DependencyProperty.Register("IP3Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty IP4ValueProperty = DependencyProperty.Register("IP4Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        /// <summary>
        /// Held as whole millimetres in a signed Int32, so the type allows negative offsets;
        /// getCalibration wraps it in a millimetre UnitValue.
        /// </summary>
        public static readonly DependencyProperty PanelHeightOffsetValueProperty = DependencyProperty.Register("PanelHeightOffsetValue", typeof(System.Int32), typeof(VariousCalibrationGrid2));

        public static readonly DependencyProperty SuspensionLowStateActivationProperty = DependencyProperty.Register("SuspensionLowStateActivation", typeof(System.Boolean), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty GridSecurityEnabledProperty = DependencyProperty.Register("GridSecurityEnabled", typeof(System.Boolean), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty N23MotionDetectionEnabledProperty = DependencyProperty.Register("N23MotionDetectionEnabled", typeof(System.Boolean), typeof(VariousCalibrationGrid2));

        public static readonly DependencyProperty MAC1ValueProperty = DependencyProperty.Register("MAC1Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty MAC2ValueProperty = DependencyProperty.Register("MAC2Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty MAC3ValueProperty = DependencyProperty.Register("MAC3Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty MAC4ValueProperty = DependencyProperty.Register("MAC4Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty MAC5ValueProperty = DependencyProperty.Register("MAC5Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty MAC6ValueProperty = DependencyProperty.Register("MAC6Value", typeof(System.Byte), typeof(VariousCalibrationGrid2));

        /// <summary>
        /// Held as whole seconds in a UInt16; the constructor attaches the timer text box's only
        /// validation rule, so what the text box accepts is decided there.
        /// </summary>
        public static readonly DependencyProperty TimerLampProperty = DependencyProperty.Register("TimerLamp", typeof(System.UInt16), typeof(VariousCalibrationGrid2));


        public static readonly DependencyProperty BypassOTCSecurityProperty = DependencyProperty.Register("BypassOTCSecurity", typeof(System.Boolean), typeof(VariousCalibrationGrid2));
        public static readonly DependencyProperty BypassIRSecurityProperty = DependencyProperty.Register("BypassIRSecurity", typeof(System.Boolean), typeof(VariousCalibrationGrid2));

        /// <summary>
        /// Raised by the wrapper setters, so listeners hear about changes only when code assigns
        /// through the CLR properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises PropertyChanged with the given property name, or does nothing when no handler is
        /// attached; every wrapper setter calls it right after SetValue.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// WPF bindings and XAML write straight to the dependency property and skip this wrapper,
        /// so edits typed into the bound text box change the value without raising PropertyChanged;
        /// only code paths such as setCalibration and fillMacAddressClicked raise it. The other
        /// wrappers below work the same way.
        /// </summary>
        public Byte IP1Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.IP1ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.IP1ValueProperty, value);
                onPropertyChanged("IP1Value");
            }
        }

        public Byte IP2Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.IP2ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.IP2ValueProperty, value);
                onPropertyChanged("IP2Value");
            }
        }
        public Byte IP3Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.IP3ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.IP3ValueProperty, value);
                onPropertyChanged("IP3Value");
            }
        }
        public Byte IP4Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.IP4ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.IP4ValueProperty, value);
                onPropertyChanged("IP4Value");
            }
        }
        /// <summary>
        /// The getter casts the stored boxed value straight to Int32, so the property must only
        /// ever hold an Int32.
        /// </summary>
        public Int32 PanelHeightOffsetValue
        {
            get
            {
                return (Int32)this.GetValue(VariousCalibrationGrid2.PanelHeightOffsetValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.PanelHeightOffsetValueProperty, value);
                onPropertyChanged("PanelHeightOffsetValue");
            }
        }

        public bool SuspensionLowStateActivation
        {
            get
            {
                return (bool)this.GetValue(VariousCalibrationGrid2.SuspensionLowStateActivationProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.SuspensionLowStateActivationProperty, value);
                onPropertyChanged("SuspensionLowStateActivation");
            }
        }
        public bool GridSecurityEnabled
        {
            get
            {
                return (bool)this.GetValue(VariousCalibrationGrid2.GridSecurityEnabledProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.GridSecurityEnabledProperty, value);
                onPropertyChanged("GridSecurityEnabled");
            }
        }
        public bool N23MotionDetectionEnabled
        {
            get
            {
                return (bool)this.GetValue(VariousCalibrationGrid2.N23MotionDetectionEnabledProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.N23MotionDetectionEnabledProperty, value);
                onPropertyChanged("N23MotionDetectionEnabled");
            }
        }

        public Byte MAC1Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.MAC1ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.MAC1ValueProperty, value);
                onPropertyChanged("MAC1Value");
            }
        }
        public Byte MAC2Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.MAC2ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.MAC2ValueProperty, value);
                onPropertyChanged("MAC2Value");
            }
        }
        public Byte MAC3Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.MAC3ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.MAC3ValueProperty, value);
                onPropertyChanged("MAC3Value");
            }
        }
        public Byte MAC4Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.MAC4ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.MAC4ValueProperty, value);
                onPropertyChanged("MAC4Value");
            }
        }
        public Byte MAC5Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.MAC5ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.MAC5ValueProperty, value);
                onPropertyChanged("MAC5Value");
            }
        }
        public Byte MAC6Value
        {
            get
            {
                return (Byte)this.GetValue(VariousCalibrationGrid2.MAC6ValueProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.MAC6ValueProperty, value);
                onPropertyChanged("MAC6Value");
            }
        }
        /// <summary>
        /// Set by setCalibration from the record's lamp timer converted to seconds, and read back
        /// by getCalibration as a seconds UnitValue.
        /// </summary>
        public UInt16 TimerLamp
        {
            get
            {
                return (UInt16)this.GetValue(VariousCalibrationGrid2.TimerLampProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.TimerLampProperty, value);
                onPropertyChanged("TimerLamp");
            }
        }

        public bool BypassOTCSecurity
        {
            get
            {
                return (bool)this.GetValue(VariousCalibrationGrid2.BypassOTCSecurityProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.BypassOTCSecurityProperty, value);
                onPropertyChanged("BypassOTCSecurity");
            }
        }

        public bool BypassIRSecurity
        {
            get
            {
                return (bool)this.GetValue(VariousCalibrationGrid2.BypassIRSecurityProperty);
            }
            set
            {
                this.SetValue(VariousCalibrationGrid2.BypassIRSecurityProperty, value);
                onPropertyChanged("BypassIRSecurity");
            }
        }

        /// <summary>
        /// InitializeComponent has to run first so the named elements (timerLamp, DNRComboBox and
        /// the others) exist. GetBinding gives null when timerLamp's Text has no binding, so the
        /// XAML must bind it or the next line throws a NullReferenceException.
        /// </summary>
        public VariousCalibrationGrid2()
        {
            InitializeComponent();
            System.Windows.Data.Binding timerBinding = System.Windows.Data.BindingOperations.GetBinding(timerLamp, System.Windows.Controls.TextBox.TextProperty);
            // Clearing removes any rules declared in XAML, so the CustomValidationRule built with
            // 1 and 60 is the only check on the timer text.
            timerBinding.ValidationRules.Clear();
            timerBinding.ValidationRules.Add(new CustomValidationRule(1, 60));

            // The item values 0, 1 and 2 are what gets stored in the record's N23DNR field; the
            // x2, x4 and x8 labels are only what the user sees.
            HashSet<PlatinumComboBoxItem<ushort>> DNRItems = new HashSet<PlatinumComboBoxItem<ushort>>();
            DNRItems.Add(new PlatinumComboBoxItem<ushort> { AttachedObject = 0, Content = "x2" });
            DNRItems.Add(new PlatinumComboBoxItem<ushort> { AttachedObject = 1, Content = "x4" });
            DNRItems.Add(new PlatinumComboBoxItem<ushort> { AttachedObject = 2, Content = "x8" });
            foreach (PlatinumComboBoxItem<ushort> item in DNRItems)
            {
                DNRComboBox.Items.Add(item);
            }
            // Selecting the first item means getCalibration finds a SelectedItem to cast even when
            // setCalibration has never been called.
            DNRComboBox.SelectedIndex = 0;
        }


        /// <summary>
        /// Returns true as soon as one of the twelve bound text boxes (four IP, six MAC, the panel
        /// offset and the timer) reports a validation error; the || chain stops at the first error
        /// it finds. The check boxes and the DNR combo box are not checked. Each text box must have
        /// a Text binding, or GetBindingExpression returns null and the HasError read throws.
        /// </summary>
        public bool hasErrors()
        {
            bool result = false;
            if (IP1.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || IP2.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || IP3.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || IP4.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || MAC1.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || MAC2.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || MAC3.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || MAC4.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || MAC5.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || MAC6.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || panelHeightOffset.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError
                        || timerLamp.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).HasError)
            {
                result = true;
            }
            return result;
        }

        
        /// <summary>
        /// Builds a new record from the current property values. A validation error makes it throw
        /// a plain Exception with no message, so callers must catch it and test hasErrors if they
        /// need the cause.
        /// </summary>
        public VariousCalibration2 getCalibration()
        {
            
            if (hasErrors())
            {
                throw new Exception();
            }
            VariousCalibration2 calibration = new VariousCalibration2();
            calibration.IPAddress1 = IP1Value;
            calibration.IPAddress2 = IP2Value;
            calibration.IPAddress3 = IP3Value;
            calibration.IPAddress4 = IP4Value;
            calibration.MACAddress1 = MAC1Value;
            calibration.MACAddress2 = MAC2Value;
            calibration.MACAddress3 = MAC3Value;
            calibration.MACAddress4 = MAC4Value;
            calibration.MACAddress5 = MAC5Value;
            calibration.MACAddress6 = MAC6Value;
            // The plain numbers are tagged with their units here, so for example a timer of 30
            // becomes a UnitValue of 30 seconds and an offset of 15 becomes 15 mm.
            calibration.LampTimer = new UnitValue(TimerLamp, Units.Instance.s);
            calibration.PanelHeightOffset = new UnitValue(PanelHeightOffsetValue, Units.Instance.mm);
            calibration.SuspensionLowStateActivation = SuspensionLowStateActivation;
            calibration.GridSecurityEnabled = GridSecurityEnabled;

            //save combo DNR boxes

            PlatinumComboBoxItem<ushort> DNRItem = (PlatinumComboBoxItem<ushort>)DNRComboBox.SelectedItem;
            // The cast expects every combo item to be a PlatinumComboBoxItem<ushort>; if the
            // selection has been cleared, DNRItem is null and this line throws a
            // NullReferenceException.
            calibration.N23DNR = DNRItem.AttachedObject;
            calibration.N23MotionDetectionEnabled = N23MotionDetectionEnabled;

            // The two bypass flags are copied as they stand, with no validation.
            calibration.bypassIR = this.BypassIRSecurity;
            calibration.bypassOTC = this.BypassOTCSecurity;
            
            return calibration;
        }

        /// <summary>
        /// Loads a record into the control. Each assignment goes through a wrapper, so every field
        /// raises PropertyChanged as it is set.
        /// </summary>
        public void setCalibration(VariousCalibration2 calib)
        {
            try
            {

                IP1Value = calib.IPAddress1;
                IP2Value = calib.IPAddress2;
                IP3Value = calib.IPAddress3;
                IP4Value = calib.IPAddress4;
                MAC1Value = calib.MACAddress1;
                MAC2Value = calib.MACAddress2;
                MAC3Value = calib.MACAddress3;
                MAC4Value = calib.MACAddress4;
                MAC5Value = calib.MACAddress5;
                MAC6Value = calib.MACAddress6;
                // The offset is converted to millimetres before it is narrowed to Int32; a value
                // outside Int32's range makes Convert throw an OverflowException, which the catch
                // below logs and rethrows.
                PanelHeightOffsetValue = Convert.ToInt32(PlatinumTools.ConvertToUnit(calib.PanelHeightOffset, Units.Instance.mm));
                GridSecurityEnabled = calib.GridSecurityEnabled;
                SuspensionLowStateActivation = calib.SuspensionLowStateActivation;
                // Convert.ToUInt16 throws an OverflowException for a converted value below 0 or
                // above 65535, so such a record stops the load at this line.
                TimerLamp = Convert.ToUInt16(PlatinumTools.ConvertToUnit(calib.LampTimer, Units.Instance.s));
           
                N23MotionDetectionEnabled = calib.N23MotionDetectionEnabled;
                BypassIRSecurity = calib.bypassIR;
                BypassOTCSecurity = calib.bypassOTC;

                //load combo DNR boxes
                PlatinumTools.comboBoxSelection(DNRComboBox, calib.N23DNR);

                // Pushing the timer text back to its source runs the validation rule on the loaded
                // value. That way a stored timer outside the rule's accepted range is flagged at
                // once and hasErrors reports it. If this step were skipped, a value set from code
                // would not be checked until the user edited the box.
                System.Windows.Data.BindingExpression eTimer = timerLamp.GetBindingExpression(TextBox.TextProperty);
                eTimer.UpdateSource();              
            }
            catch (Exception e)
            {
                // Logs the whole exception chain, then rethrows it with its stack trace intact.
                // The fields assigned before the failing step keep their new values, so after a
                // failure the control can hold a partly loaded record.
                Logs.Instance.addLogEntry("Unable to set console address calibration - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }

        /// <summary>
        /// Click handler that copies the bytes of the address returned by TableTools.GetMacAddress
        /// into the six MAC fields. The bytes keep the order GetAddressBytes gives them, so byte 0
        /// goes to MAC1 and byte 5 to MAC6. An address shorter than six bytes makes ElementAt throw
        /// an ArgumentOutOfRangeException, and any bytes after the sixth are ignored.
        /// </summary>
        private void fillMacAddressClicked(Object sender, RoutedEventArgs e)
        {
          
            PhysicalAddress add = TableTools.GetMacAddress();
            LinkedList<byte> reverseAddress = new LinkedList<byte>(add.GetAddressBytes());

            MAC1Value = reverseAddress.ElementAt(0);
            MAC2Value = reverseAddress.ElementAt(1);
            MAC3Value = reverseAddress.ElementAt(2);
            MAC4Value = reverseAddress.ElementAt(3);
            MAC5Value = reverseAddress.ElementAt(4);       
            MAC6Value = reverseAddress.ElementAt(5);    
        }
    }
}
