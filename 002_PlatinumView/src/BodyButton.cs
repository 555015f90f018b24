/*
 * Adds a string GeometryPath dependency property to a Button so that templates and bindings can
 * read it. Assigning it through the CLR setter stores the value and then raises PropertyChanged
 * named "GeometryPath". Values that WPF applies straight to the dependency property, such as from
 * a binding or a style, skip that setter and raise no PropertyChanged.
 */
using System.Windows.Controls;
using System.Windows;

namespace PlatinumView
{
    public class BodyButton : Button, System.ComponentModel.INotifyPropertyChanged
    {

        // Using a DependencyProperty as the backing store for GeometryPath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GeometryPathProperty =
            DependencyProperty.Register("GeometryPath", typeof(string), typeof(BodyButton), new FrameworkPropertyMetadata());

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when something has subscribed; with no handler it does
        /// nothing.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public string GeometryPath
        {
            get { return (string)GetValue(GeometryPathProperty); }
            set {
                // The value is stored before the notification, so a listener that reads
                // GeometryPath inside its handler sees the new value.
                SetValue(GeometryPathProperty, value);
                onPropertyChanged("GeometryPath");
            }
        }
    }
}
