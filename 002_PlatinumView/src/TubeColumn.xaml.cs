/*
 * Exposes a stroke brush, a stroke thickness and a focal height as dependency properties with
 * change notification, for the control's markup to bind to. After the components are created, it
 * freezes the focal line's rendered geometry and geometry transform.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlatinumView
{
    public partial class TubeColumn : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// None of the three properties has metadata, so StrokeColor starts null and
        /// StrokeThickness and FocalHeight start at 0 until a value is set.
        /// </summary>
        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor", typeof(SolidColorBrush), typeof(TubeColumn));
        
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(TubeColumn));

        public static readonly DependencyProperty FocalHeightProperty =
            DependencyProperty.Register("FocalHeight", typeof(double), typeof(TubeColumn));

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void onPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
        
        /// <summary>
        /// Bindings and styles set the dependency property directly, so PropertyChanged here is
        /// raised only for assignments made through this setter.
        /// </summary>
        public SolidColorBrush StrokeColor
        {
            set
            {
                SetValue(StrokeColorProperty, value);
                onPropertyChanged("StrokeColor");
            }
            get
            {
                return (SolidColorBrush)GetValue(StrokeColorProperty);
            }
        }
        public double StrokeThickness
        {
            set
            {
                SetValue(StrokeThicknessProperty, value);
                onPropertyChanged("StrokeThickness");
            }
            get
            {
                return (double)GetValue(StrokeThicknessProperty);
            }
        }
        public double FocalHeight
        {
            set
            {
                SetValue(FocalHeightProperty, value);
                onPropertyChanged("FocalHeight");
            }
            get
            {
                return (double)GetValue(FocalHeightProperty);
            }
        }
        
        
        public TubeColumn()
        {
            InitializeComponent();
            
            //Freeze des composants pour optimiser le GPU usage
            focalLine.RenderedGeometry.Freeze();
            // Freezing has to follow InitializeComponent, because focalLine exists only once the
            // components are loaded; a frozen object can no longer be modified.
            focalLine.GeometryTransform.Freeze();
        }
    }
}
