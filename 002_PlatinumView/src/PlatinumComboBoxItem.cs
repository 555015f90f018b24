using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// Combo box entry that carries a typed AttachedObject alongside its displayed Content.
    /// </summary>
    public class PlatinumComboBoxItem<T> : ComboBoxItem, ICloneable, INotifyPropertyChanged
    {
        //Attatch an object to go along with the combo box item
        public static readonly DependencyProperty AttachedObjectProperty =
            DependencyProperty.Register("AttachedObject", typeof(T), typeof(PlatinumComboBoxItem<T>));

        public T AttachedObject
        {
            get { return (T)GetValue(AttachedObjectProperty); }
            set
            {
                SetValue(AttachedObjectProperty, value);
                // This is raised only through this setter. Bindings and SetValue calls that write
                // the property directly do not raise PropertyChanged.
                onPropertyChanged("AttachedObject");
            }
        }

        //Create nessessary values for data binding
        public event PropertyChangedEventHandler PropertyChanged;

        //needed to implement iclonedable so that ComboBox items cannot use the same reference
        public object Clone()
        {
            return getClone();
        }

        /// <summary>
        /// Builds a fresh item, but the attached object and the content are shared by reference,
        /// not copied.
        /// </summary>
        public PlatinumComboBoxItem<T> getClone()
        {
            return new PlatinumComboBoxItem<T>()
            {
                AttachedObject = this.AttachedObject,
                Content = this.Content
            };
        }

        private void onPropertyChanged(string name)
        {
            // Copied to a local so the null check and the call see the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
