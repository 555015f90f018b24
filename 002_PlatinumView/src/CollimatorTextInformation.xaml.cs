/*
 * Shows a title and an axis value on a colored background as a WPF user control whose markup is
 * loaded by InitializeComponent in the constructor. Each of the three values is stored in a
 * dependency property. Each wrapper writes through SetValue and then raises PropertyChanged with
 * the property name, so observers of either mechanism see updates made through the wrapper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace PlatinumView
{
    public partial class CollimatorTextInformation : UserControl, INotifyPropertyChanged
    {
        //Creation of every DependencyProperty and OnPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Registered without metadata, so each value is null until set; the registered name must
        /// match the wrapper name so XAML and bindings reach the same storage.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(CollimatorTextInformation));
        public static readonly DependencyProperty AxisValueProperty = DependencyProperty.Register("AxisValue", typeof(String), typeof(CollimatorTextInformation));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(SolidColorBrush), typeof(CollimatorTextInformation));

        private void onPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        //binding pour le "Title"
        public String Title
        {
            get { return (String)GetValue(TitleProperty); }
            // WPF bindings and XAML assignments call SetValue directly and skip this setter, so
            // PropertyChanged fires only when code assigns the CLR property.
            set
            {
                SetValue(TitleProperty, value);
                onPropertyChanged("Title");
            }
        }

        //binding pour le "AxisValue"
        public String AxisValue
        {
            get { return (String)GetValue(AxisValueProperty); }
            set
            {
                SetValue(AxisValueProperty, value);
                onPropertyChanged("AxisValue");
            }
        }

        //binding pour le "Background"
        public SolidColorBrush Background
        {
            get { return (SolidColorBrush)GetValue(BackgroundProperty); }
            set
            {
                SetValue(BackgroundProperty, value);
                onPropertyChanged("Background");
            }
        }

        //Constructor
        public CollimatorTextInformation()
        {
            InitializeComponent();
        }
    }
}
