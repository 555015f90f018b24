/*
 * Splash page that, once its XAML is loaded, shows the running App's Version in versionLabel.
 */
using System.Windows.Controls;
using System.Windows;
using System.Security.Cryptography;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour SplashScreenPage.xaml
    /// </summary>
    public partial class SplashScreenPage : Page
    {
        public SplashScreenPage()
        {
            InitializeComponent();
            this.versionLabel.Content = ((App)App.Current).Version;
        }
    }
}
