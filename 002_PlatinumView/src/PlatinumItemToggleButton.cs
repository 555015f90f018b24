/*
 * Extends RadioButton with AttachedObject, an object dependency property that defaults to null and
 * lets each button carry any item. Setting it through the CLR property stores the value and then
 * raises PropertyChanged named "AttachedObject". Values that WPF sets directly on the dependency
 * property, for example through a binding, do not pass through that setter and raise no
 * notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PlatinumView
{
    public class PlatinumItemToggleButton : RadioButton, INotifyPropertyChanged
    {

        #region AttachedObject
        public static readonly DependencyProperty AttachedObjectProperty = DependencyProperty.Register("AttachedObject",
            typeof(object),
            typeof(PlatinumItemToggleButton),
            new FrameworkPropertyMetadata(null));

        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public object AttachedObject
        {
            get { return (object)GetValue(AttachedObjectProperty); }
            set
            {
                // Stored first so that PropertyChanged handlers reading AttachedObject get the new
                // object.
                SetValue(AttachedObjectProperty, value);
                onPropertyChanged("AttachedObject");
            }
        }
        #endregion
    }
}
