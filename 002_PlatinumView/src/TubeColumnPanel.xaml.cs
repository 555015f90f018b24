/*
 * Backs a panel with dependency properties for a stroke brush, a column position and a pivot
 * position; each raises PropertyChanged when assigned through its setter. After
 * InitializeComponent creates the components, the constructor gives the pivot and column their
 * starting positions. It then freezes the rendered geometry and transform of pivotEllipse and
 * dottedLine.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlatinumView
{
    public partial class TubeColumnPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered without metadata, so StrokeColor starts null and the two positions start at 0
        /// until the constructor sets them.
        /// </summary>
        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor", typeof(SolidColorBrush), typeof(TubeColumnPanel));

        public static readonly DependencyProperty ColumnPositionProperty =
            DependencyProperty.Register("ColumnPosition", typeof(double), typeof(TubeColumnPanel));

        public static readonly DependencyProperty PivotPositionProperty =
            DependencyProperty.Register("PivotPosition", typeof(double), typeof(TubeColumnPanel));

        public event PropertyChangedEventHandler PropertyChanged;
        
        private void onPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
        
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

        /// <summary>
        /// Bindings write the dependency property without calling this setter, so PropertyChanged
        /// follows only code assignments.
        /// </summary>
        public double ColumnPosition
        {
            set
            {
                SetValue(ColumnPositionProperty, value);
                onPropertyChanged("ColumnPosition");
            }
            get
            {
                return (double)GetValue(ColumnPositionProperty);
            }
        }
        
        public double PivotPosition
        {
            set
            {
                SetValue(PivotPositionProperty, value);
                onPropertyChanged("PivotPosition");
            }
            get
            {
                return (double)GetValue(PivotPositionProperty);
            }
        }
        public TubeColumnPanel()
        {
            //Initialisation des composants de control
            InitializeComponent();
            
            //Valeurs par défaut du tube
            SetValue(PivotPositionProperty, Convert.ToDouble(260));
            // These defaults go through SetValue rather than the setters, so no PropertyChanged is
            // raised for them; a value assigned after construction replaces them.
            SetValue(ColumnPositionProperty, Convert.ToDouble(240));
            
                //Freeze des composants pour optimiser le GPU usage
                pivotEllipse.RenderedGeometry.Freeze();
                // Freezing comes after InitializeComponent, which creates pivotEllipse and
                // dottedLine; once frozen, these objects can no longer be changed.
                pivotEllipse.GeometryTransform.Freeze();
                dottedLine.RenderedGeometry.Freeze();
                dottedLine.GeometryTransform.Freeze();
        }
    }
}
