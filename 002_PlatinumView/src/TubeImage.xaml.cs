/*
 * Exposes stroke brush, stroke thickness and widget width as dependency properties of a small
 * drawn tube image, each of which also raises PropertyChanged when set through its CLR wrapper.
 * After the XAML tree is built, the constructor freezes the rendered geometry and geometry
 * transform of the named shapes line1, line2, line3 and ellipse.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for TubeImage.xaml
    /// </summary>
    public partial class TubeImage : UserControl, INotifyPropertyChanged
    {
        // Declare the event 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local before the null test, so a handler removed between the
        /// test and the call cannot leave a null to invoke.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged. Values written by
        /// XAML, bindings or styles go straight through SetValue and raise nothing here.
        /// </summary>
        public SolidColorBrush StrokeColor
        {
            get { return (SolidColorBrush)GetValue(StrokeColorProperty); }
            set 
            { 
                SetValue(StrokeColorProperty, value);
                onPropertyChanged("StrokeColor");
            }
        }


        /// <summary>
        /// Registered with no metadata, so the default is null until a brush is assigned.
        /// </summary>
        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor",
                                            typeof(SolidColorBrush),
                                            typeof(TubeImage));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set 
            { 
                SetValue(StrokeThicknessProperty, value);
                onPropertyChanged("StrokeThickness");
            }
        }


        /// <summary>
        /// With no metadata given, the default thickness is 0.0.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness",
                                            typeof(double),
                                            typeof(TubeImage));

        public double WidgetWidth
        {
            get { return (double)GetValue(WidgetWidthProperty); }
            set 
            { 
                SetValue(WidgetWidthProperty, value);
                onPropertyChanged("WidgetWidth");
            }
        }


        /// <summary>
        /// Also defaults to 0.0; nothing in this file reads it.
        /// </summary>
        public static readonly DependencyProperty WidgetWidthProperty =
            DependencyProperty.Register("WidgetWidth",
                                            typeof(double),
                                            typeof(TubeImage));

        public TubeImage()
        {
            // This has to come first, because line1, line2, line3 and ellipse are only assigned
            // once the XAML is loaded.
            this.InitializeComponent();

            // A frozen Freezable can no longer be modified, and it can be read from threads other
            // than the one that created it.
            line1.RenderedGeometry.Freeze(); line1.GeometryTransform.Freeze();
            line2.RenderedGeometry.Freeze(); line2.GeometryTransform.Freeze();
            line3.RenderedGeometry.Freeze(); line3.GeometryTransform.Freeze();
            ellipse.RenderedGeometry.Freeze(); ellipse.GeometryTransform.Freeze();
        }
    }
}
