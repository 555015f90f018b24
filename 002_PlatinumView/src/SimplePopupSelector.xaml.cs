/*
 * Hosts a toggle button and a popup whose placement, icon and content come from three dependency
 * properties. The constructor makes this control the DataContext of the toggle button, popup and
 * presenter so their bindings read those properties. Hiding the toggle button unchecks it. The
 * popup's opening and closing are passed on as popupOpens and popupCloses, carrying the control's
 * Name. Once loaded, a Top or Bottom placement narrows the item list to 80 units.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace PlatinumView
{
    public partial class SimplePopupSelector : UserControl, INotifyPropertyChanged
    {
        public event RoutedEventHandler popupOpens;
        public event RoutedEventHandler popupCloses;
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void onPropertyChanged(string name)
        {
            // Copying the delegate first means a subscriber removed between the null test and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
        
        /// <summary>
        /// Registered without metadata, so its default is the enum's default value; the constructor
        /// replaces that with Right.
        /// </summary>
        public static readonly DependencyProperty PlacementPopupProperty =
            DependencyProperty.Register("PlacementPopup", typeof(PlacementMode), typeof(SimplePopupSelector));
                
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register("IconImage", typeof(BitmapImage), typeof(SimplePopupSelector));

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(WrapPanel), typeof(SimplePopupSelector));
        
        /// <summary>
        /// The setter raises PropertyChanged after SetValue, but bindings and styles write the
        /// dependency property directly, so that notification comes only from code that assigns
        /// through this setter.
        /// </summary>
        public PlacementMode PlacementPopup
        {
            set
            { SetValue(PlacementPopupProperty, value); onPropertyChanged("PlacementPopup"); }
            get
            { return (PlacementMode)GetValue(PlacementPopupProperty); }
        }
        public BitmapImage IconImage
        {
            set
            {
                SetValue(IconImageProperty, value);
                onPropertyChanged("IconImage");
            }
            get
            {
                return (BitmapImage)GetValue(IconImageProperty);
            }
        }
        public WrapPanel PopupContent
        {
            set
            {
                SetValue(PopupContentProperty, value);
                onPropertyChanged("PopupContent");
            }
            get
            {
                return (WrapPanel)GetValue(PopupContentProperty);
            }
        }

        
        /// <summary>
        /// Constructeur de SimplePopupSelector
        /// </summary>
        public SimplePopupSelector()
        {
            //Valeurs par défaut des propriétés
            PlacementPopup = PlacementMode.Right;
            
            //Initialisation des composants
            InitializeComponent();
            
            //Evénements associés
            toggleButton.DataContext = this;
            popup.DataContext = this;
            presenter.DataContext = this;
            
            //Gestion du unchecked d'un toggle button
            toggleButton.IsVisibleChanged += new DependencyPropertyChangedEventHandler(toggleButtonVisibilityChanged);
        }
        private void toggleButtonVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The new value is the boolean IsVisible; only a change to not visible acts, so a
            // button hidden while checked reappears unchecked.
            bool test = (bool)e.NewValue;
            if (!test)
                toggleButton.IsChecked = false;
            
        }
        
        #region Evenement de popup
        /// <summary>
        /// Méthode s'appliquant lorsque la popup s'ouvre
        /// </summary>
        private void popupOpened(object sender, EventArgs e)
        {
            // The control's Name is passed so one handler shared by several selectors can tell
            // which one opened.
            if (popupOpens != null)
                popupOpens(this, new StringEventArgs(this.Name));
        }
        /// <summary>
        /// Méthode s'appliquant lorsque la popup se ferme
        /// </summary>
        private void popupClosed(object sender, EventArgs e)
        {		
            if (popupCloses != null)
                popupCloses(this, new StringEventArgs(this.Name));
        }
        #endregion
        private void widgetLoaded(object sender, RoutedEventArgs e)
        {
            // This check runs only at load: Top or Bottom placement fixes the list width at 80,
            // other placements keep their existing width, and a later change of PlacementPopup
            // does not resize it.
            if (PlacementPopup == PlacementMode.Top || PlacementPopup == PlacementMode.Bottom)
            {
                myItemsControl.Width = 80;
            }
        }
    }
}
