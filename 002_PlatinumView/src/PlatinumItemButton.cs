/*
 * A WPF Button that carries any object in AttachedObject, so a click handler can get the item the
 * button stands for from its sender.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace PlatinumView
{
    public class PlatinumItemButton : Button, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The default is null. Only assignments through the CLR setter raise PropertyChanged; XAML
        /// and bindings skip it.
        /// </summary>
        public static readonly DependencyProperty AttachedObjectProperty = DependencyProperty.Register("AttachedObject", typeof(Object),
                typeof(PlatinumItemButton), new FrameworkPropertyMetadata(null));
        public object AttachedObject
        {
            get
            {
                return GetValue(AttachedObjectProperty);
            }
            set
            {
                SetValue(AttachedObjectProperty,value);
                onPropertyChanged("AttachedObject");
            }
        }
    }



}
