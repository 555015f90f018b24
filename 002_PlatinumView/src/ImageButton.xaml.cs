using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Un bouton qui change d'image lorsque l'utilisateur appuie dessus.
    /// </summary>
    public partial class ImageButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A UI element that the user can click on
        /// </summary>
        public event RoutedEventHandler Clicked;
        /// <summary>
        /// Une image sur un bouton
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(BitmapImage), typeof(ImageButton));
        /// <summary>
        /// Image à afficher lorsque le bouton est appuyé
        /// </summary>
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(BitmapImage), typeof(ImageButton));
        /// <summary>
        /// Association the "PropertyChanged" event with the "onPropertyChanged" method.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Image à afficher lorsque le bouton n'est pas appuyé
        /// </summary>
        public BitmapImage NormalImage
        {
            set
            {
                // Only this setter raises PropertyChanged. Values set from XAML, a style or a
                // binding call SetValue directly and raise only the dependency property change.
                SetValue(NormalImageProperty, value);
                onPropertyChanged("NormalImage");
            }
            get
            {
                return (BitmapImage)GetValue(NormalImageProperty);
            }
        }
        /// <summary>
        /// Image à afficher lorsque le bouton est appuyé
        /// </summary>
        public BitmapImage PressedImage
        {
            set
            {
                SetValue(PressedImageProperty, value);
                onPropertyChanged("PressedImage");
            }
            get
            {
                return (BitmapImage)GetValue(PressedImageProperty);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Display the pressed image when the user is pressing on it
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event</param>
        private void buttonPressed(object sender, MouseButtonEventArgs e)
        {
            // PressedImage has no default, so if it is unset the image shows nothing while the
            // button is held down.
            myImage.Source = PressedImage;
        }

        /// <summary>
        /// La méthode __( ! Attention ! )__ qui initialise l'affichage de la 
        /// normal image au début du programme.
        /// </summary>
        /// <param name="sender">The widget</param>
        /// <param name="e">A simple event</param>
        private void widgetLoaded(object sender, RoutedEventArgs e)
        {
            // The first image is shown on Loaded because XAML values for NormalImage are applied
            // after the constructor. The NormalImage setter does not touch myImage, so a later
            // change shows only after the next release or leave.
            myImage.Source = NormalImage;
        }

        /// <summary>
        /// Supposition qu'on appuie sur le bouton, ensuite, on sort du bouton
        /// sans avoir appuyé sur celui-ci. Dans ce cas, on réaffiche la normal image.
        /// </summary>
        /// <param name="sender">The image</param>
        /// <param name="e">Event</param>
        private void mouseLeaved(object sender, MouseEventArgs e)
        {
            // Dragging off while pressed restores the normal image. Clicked is not raised here.
            myImage.Source = NormalImage;
        }

        /// <summary>
        /// Une fois qu'on appuie sur le bouton, celui rebascule sur la normal image
        /// ensuite, il genère l'évènement click
        /// </summary>
        /// <param name="sender">The widget</param>
        /// <param name="e">Simple event</param>
        private void generateClick(object sender, MouseButtonEventArgs e)
        {
            // No pressed state is tracked, so Clicked fires on any left release over the image.
            // That includes a release whose press began elsewhere. The image is reset before
            // handlers run.
            myImage.Source = NormalImage;
            if (Clicked != null)
            {
                // This is a plain CLR event. The args carry no RoutedEvent and nothing is routed
                // through the tree.
                Clicked(this, new RoutedEventArgs());
            }
        }
    }
}
