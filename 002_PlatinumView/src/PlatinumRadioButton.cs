/*
 * A WPF radio button with a string AssociatedGrid dependency property and a flashing error look.
 * beginErrorAnim gives the button a new white brush and a larger font, then animates that brush
 * endlessly toward transparent red. The button's own Click handler replaces the brush with a fresh
 * white one at font size 12, which ends the flash because the animated brush is no longer shown.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System;
using System.Windows.Threading;

namespace PlatinumView
{
    public class PlatinumRadioButton : RadioButton
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty AssociatedGridProperty =
          DependencyProperty.Register("AssociatedGrid",
                typeof(String), //Type
                typeof(PlatinumRadioButton) //Owner
             );

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        void onPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        // We can also create wrapper properties to hide the fact that we're dealing with DependancyProperties
        public String AssociatedGrid
        {
            get { return (String)GetValue(AssociatedGridProperty); }
            // PropertyChanged fires only when this wrapper is used; XAML, bindings and styles set
            // the value through SetValue directly and raise nothing here.
            set { SetValue(AssociatedGridProperty, value); onPropertyChanged("AssociatedGrid"); }
        }

        public PlatinumRadioButton()
        {
            this.Click += new RoutedEventHandler(PlatinumRadioButton_Click);
        }

        public void beginErrorAnim()
        {
            ColorAnimation ca = new ColorAnimation();
            ColorConverter converter = new ColorConverter();
            // Alpha 00 makes the target fully transparent, so the background fades from white to
            // clear over each two-second cycle and then restarts.
            ca.To = (Color)ColorConverter.ConvertFromString("#00FF0000");
            ca.Duration = TimeSpan.FromSeconds(2);
            ca.RepeatBehavior = RepeatBehavior.Forever;

            // A new brush is created on each call, so the animation runs on this brush only and
            // ends once Click replaces the Background.
            SolidColorBrush s = new SolidColorBrush(Colors.White);

            this.Background = s;
            this.FontSize = 16;
            s.BeginAnimation(SolidColorBrush.ColorProperty, ca);
        }

        void PlatinumRadioButton_Click(object sender, RoutedEventArgs e)
        {
            this.Background = new SolidColorBrush(Colors.White);
            this.FontSize = 12;
        }
    }
}
