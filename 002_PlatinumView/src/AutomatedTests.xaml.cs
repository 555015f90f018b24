/*
 * A window hosts several automated-test pages and debug pages in one frame and switches between
 * them from a menu of toggle buttons. Every page is built once as a field and reused on each
 * navigation, so a page keeps its state when the user leaves and comes back. Construction selects
 * the generator debug page. Loading turns off the application's verbose-message flags and docks
 * the window in the bottom-right corner. Closing tells the three debug pages to unsubscribe their
 * events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour AutomatedTests.xaml
    /// </summary>
    public partial class AutomatedTests : Window
    {
        /// <summary>
        /// The cast requires Application.Current to be an App instance, otherwise constructing this
        /// window throws InvalidCastException.
        /// </summary>
        private App myApp = (App)Application.Current;
        private WSFrame myWSAutoPage = new WSFrame();
        private GeneratorTests myGeneAutoPage = new GeneratorTests();
        private JoysticksTests myJoysticksAutoPage = new JoysticksTests();
        private BELVEVEXTests myBELVEVEXAutoPage = new BELVEVEXTests();
        private MoverTests myMoverAutoPage = new MoverTests();
        private PlatinumViewTests myPlatinumViewAutoPage = new PlatinumViewTests();
        private DebugGene myGenePage = new DebugGene();
        private DebugMover myMoverPage = new DebugMover();
        private DebugJoysticks myJoysticksPage = new DebugJoysticks();

        public AutomatedTests()
        {
            this.InitializeComponent();
            // Only the three Debug pages have unsubscribeEvents called here, once the window has
            // closed.
            this.Closed += delegate
            {
                this.myJoysticksPage.unsubscribeEvents();
                this.myGenePage.unsubscribeEvents();
                this.myMoverPage.unsubscribeEvents();
            };
            // The handler is invoked directly with null event args, so the window opens with
            // GeneratorButton checked and the generator debug page shown. menuClicked must
            // tolerate a null e.
            this.menuClicked(this.GeneratorButton, null);
        }

        //lors du chargement de la fenetre
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            myApp.MoverSimulatorVerboseMessages = false;
            myApp.PlatinumViewSocketVerboseMessages = false;
            myApp.WSSocketVerboseMessages = false;
            myApp.BELVEVEXSocketVerboseMessages = false;
            // ActualWidth and ActualHeight are only meaningful after layout, which is why this
            // runs on load. Example: a 1920-wide work area and a 400-wide window give Left = 1520.
            this.Left = SystemParameters.WorkArea.Width - this.ActualWidth;
            this.Top = SystemParameters.WorkArea.Height - this.ActualHeight;
        }

        //lors du clic sur un bouton dans la liste sur laquelle on a pu se connecter
        private void menuClicked(object sender, MouseButtonEventArgs e)
        {
            // e is null only on the programmatic call from the constructor. Otherwise marking it
            // handled stops the mouse event from travelling further.
            if (e != null)
            {
                e.Handled = true;
            }
            ToggleButton clickedButton = (ToggleButton)sender;
            // Each menu child is cast to ToggleButton, so any other kind of child throws here.
            // Disabled buttons keep their checked state unless they are the clicked button, which
            // is matched by Name.
            foreach (ToggleButton button in this.menu.Children)
            {
                if (button.IsEnabled)
                {
                    button.IsChecked = false;
                }
                if (button.Name.Equals(clickedButton.Name))
                {
                    button.IsChecked = true;
                }
            }
            // A button name that is not listed leaves the frame on its current page.
            switch (clickedButton.Name)
            {
                case "WSAutoButton":
                    this.testsFrame.Navigate(this.myWSAutoPage);
                    break;
                case "GeneratorAutoButton":
                    this.testsFrame.Navigate(this.myGeneAutoPage);
                    break;
                case "JoysticksAutoButton":
                    this.testsFrame.Navigate(this.myJoysticksAutoPage);
                    break;
                case "BELVEVEXAutoButton":
                    this.testsFrame.Navigate(this.myBELVEVEXAutoPage);
                    break;
                case "MoverAutoButton":
                    this.testsFrame.Navigate(this.myMoverAutoPage);
                    break;
                case "PlatinumAutoButton":
                    this.testsFrame.Navigate(this.myPlatinumViewAutoPage);
                    break;
                case "GeneratorButton":
                    this.testsFrame.Navigate(this.myGenePage);
                    break;
                case "MoverButton":
                    this.testsFrame.Navigate(this.myMoverPage);
                    break;
                case "JoysticksButton":
                    this.testsFrame.Navigate(this.myJoysticksPage);
                    break;
                default:
                    break;
            }
        }
    }
}
