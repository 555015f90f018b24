/*
 * A boolean toggle control built on ObjectSelector<Boolean>, with a caption, an icon and a
 * clickable button. Its constructor fills the selectable collection from PlatinumTools and starts
 * on its first entry. It binds its child elements to its own properties. A click does not change
 * Selection here: it only raises selectionChanged, carrying the negated current value, so whoever
 * handles that event decides whether the toggle happens.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace PlatinumView
{
    public partial class BooleanSelector : ObjectSelector<Boolean>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised from buttonClicked with a BoolEventArgs holding the requested new value, the
        /// opposite of Selection.
        /// </summary>
        public event RoutedEventHandler selectionChanged;
        public static readonly DependencyProperty CaptionTextProperty =
            DependencyProperty.Register("CaptionText", typeof(String), typeof(BooleanSelector));

        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        
        /// <summary>
        /// PropertyChanged fires only when this wrapper is called; a binding or animation that
        /// writes CaptionTextProperty directly goes through SetValue and skips the notification.
        /// </summary>
        public String CaptionText
        {
            get { return (String)GetValue(CaptionTextProperty); }
            set
            {
                SetValue(CaptionTextProperty, value);
                onPropertyChanged("CaptionText");
            }
        }

        public static readonly DependencyProperty CaptionVisibilityProperty =
            DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(BooleanSelector));

        public Visibility CaptionVisibility
        {
            get { return (Visibility)GetValue(CaptionVisibilityProperty); }
            set
            {
                SetValue(CaptionVisibilityProperty, value);
                onPropertyChanged("CaptionVisibility");
            }
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(BitmapImage), typeof(BooleanSelector));
        public BitmapImage Icon
        {
            get { return (BitmapImage)GetValue(IconProperty); }
            set
            {
                SetValue(IconProperty, value);
                onPropertyChanged("Icon");
            }
        }


        public BooleanSelector()
        {
            InitializeComponent();
            // Data contexts are set in code rather than XAML, so bindings on these children
            // resolve against this control's CaptionText, CaptionVisibility, Icon and Selection.
            selectButton.DataContext = this;
            selectedImage.DataContext = this;
            Collection = PlatinumTools.getBoolCollection();
            // Selection is read in buttonClicked, so it must be set before the first click.
            Selection = Collection.First();
            myCaption.DataContext = this;
            topLine.DataContext = this;
        }

        private void buttonClicked(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse event handled so it does not bubble further to parent elements.
            e.Handled = true;
            // With no subscriber the click has no effect, since Selection itself is never changed
            // here.
            if(selectionChanged != null)
                selectionChanged(this, new BoolEventArgs(!Selection)); //toggle the selection
        }
    }
}
