using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Control who contains a graphical way to represent and change the IP Address, and, the port depending on the 
    /// display capabilities.
    /// e.g : XXX.XXX.XXX.XXX :XXXX 
    /// </summary>
    public partial class IPAddressField : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Association the "PropertyChanged" event with the "onPropertyChanged" method.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #region Property
        /// <summary>
        /// The Portion 1 of the IP
        /// </summary>
        private static readonly DependencyProperty IP1Property = DependencyProperty.Register("IP1", typeof(ushort), typeof(IPAddressField));
        /// <summary>
        /// The Portion 2 of the IP
        /// </summary>
        private static readonly DependencyProperty IP2Property = DependencyProperty.Register("IP2", typeof(ushort), typeof(IPAddressField));
        /// <summary>
        /// The Portion 3 of the IP
        /// </summary>
        private static readonly DependencyProperty IP3Property = DependencyProperty.Register("IP3", typeof(ushort), typeof(IPAddressField));
        /// <summary>
        /// The Portion 4 of the IP
        /// </summary>
        private static readonly DependencyProperty IP4Property = DependencyProperty.Register("IP4", typeof(ushort), typeof(IPAddressField));
        /// <summary>
        /// The Port of the IP
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(ushort), typeof(IPAddressField));
        /// <summary>
        /// Does the port should be present on the IP
        /// </summary>
        public static readonly DependencyProperty IsPortVisibleProperty = DependencyProperty.Register("IsPortVisible", typeof(Boolean), typeof(IPAddressField));
        /// <summary>
        /// Does IP should be present on the IP
        /// </summary>
        public static readonly DependencyProperty IsIPVisibleProperty = DependencyProperty.Register("IsIPVisible", typeof(Boolean), typeof(IPAddressField), new UIPropertyMetadata(true));

        /// <summary>
        /// The Portion 1 of the IP
        /// </summary>
        private ushort IP1
        {
            get
            {
                return (ushort)GetValue(IP1Property);
            }
            set
            {
                SetValue(IP1Property, value);
                onPropertyChanged("IP1");
            }
        }
        /// <summary>
        /// The Portion 2 of the IP
        /// </summary>
        private ushort IP2
        {
            get
            {
                return (ushort)GetValue(IP2Property);
            }
            set
            {
                SetValue(IP2Property, value);
                onPropertyChanged("IP2");
            }
        }
        /// <summary>
        /// The Portion 3 of the IP
        /// </summary>
        private ushort IP3
        {
            get
            {
                return (ushort)GetValue(IP3Property);
            }
            set
            {
                SetValue(IP3Property, value);
                onPropertyChanged("IP3");
            }
        }
        /// <summary>
        /// The Portion 4 of the IP
        /// </summary>
        private ushort IP4
        {
            get
            {
                return (ushort)GetValue(IP4Property);
            }
            set
            {
                SetValue(IP4Property, value);
                onPropertyChanged("IP4");
            }
        }
        /// <summary>
        /// The Port of the IP
        /// </summary>
        public ushort Port
        {
            get
            {
                return (ushort)GetValue(PortProperty);
            }
            set
            {
                // Port has no metadata default and reads 0 until it is set.
                SetValue(PortProperty, value);
                onPropertyChanged("Port");
            }
        }
        /// <summary>
        /// Does the port should be present on the IP
        /// </summary>
        public bool IsPortVisible
        {
            get
            {
                return (bool)GetValue(IsPortVisibleProperty);
            }
            set
            {
                // IsPortVisible has no metadata default, so the port part stays hidden (false)
                // unless it is set. IsIPVisible defaults to true.
                SetValue(IsPortVisibleProperty, value);
                onPropertyChanged("IsPortVisible");
            }
        }
        /// <summary>
        /// Does IP should be present on the IP
        /// </summary>
        public bool IsIPVisible
        {
            get
            {
                return (bool)GetValue(IsIPVisibleProperty);
            }
            set
            {
                SetValue(IsIPVisibleProperty, value);
                onPropertyChanged("IsIPVisible");
            }
        }
        /// <summary>
        /// This is a UI that manages exceptions. Use this method to determin if an error is present on this field.
        /// </summary>
        public Boolean HasError
        {
            get
            {
                // ValidatesOnExceptions marks a field in error when its text does not convert to
                // ushort, for example "abc", "-1" or "70000". The property then keeps its last
                // good value. Each field accepts 0 to 65535.
                return ip1.GetBindingExpression(TextBox.TextProperty).HasError ||
                ip2.GetBindingExpression(TextBox.TextProperty).HasError ||
                ip3.GetBindingExpression(TextBox.TextProperty).HasError ||
                ip4.GetBindingExpression(TextBox.TextProperty).HasError ||
                portField.GetBindingExpression(TextBox.TextProperty).HasError;

            }
        }
        /// <summary>
        /// The way to set and get the IPAddress.
        /// </summary>
        public String IPAddress
        {
            set
            {
                // Exactly four parts are required, so "1.2.3" and "1.2.3.4.5" throw. An empty
                // string gives one part and throws. A null value throws from Split.
                String[] portions=value.Split('.');
                if(portions.Count()!=4){
                    throw new Exception("Could not set invalid IP Address : "+value);
                }
                // Convert.ToUInt16 throws FormatException on text such as "" in "1..3.4". It
                // throws OverflowException outside 0 to 65535. The octets are assigned in order,
                // so a failure on a later part leaves the earlier octets already changed.
                IP1 = Convert.ToUInt16(portions[0]);
                IP2 = Convert.ToUInt16(portions[1]);
                IP3 = Convert.ToUInt16(portions[2]);
                IP4 = Convert.ToUInt16(portions[3]);
            }
            get
            {
                return IP1 + "." + IP2 + "." + IP3 + "." + IP4;
            }
        }
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public IPAddressField()
        {
            InitializeComponent();
        }
    }
}
