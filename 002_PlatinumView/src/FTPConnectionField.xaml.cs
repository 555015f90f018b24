using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PlatinumView
{
    /// <summary>
    /// Address, port, login, password and transfer options of one FTP server
    /// </summary>
    public partial class FTPConnectionField : UserControl
    {
        public static readonly DependencyProperty LoginProperty = DependencyProperty.Register("Login", typeof(string), typeof(FTPConnectionField));
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(FTPConnectionField));
        public static readonly DependencyProperty IsPassiveProperty = DependencyProperty.Register("IsPassive", typeof(bool), typeof(FTPConnectionField));
        public static readonly DependencyProperty UsesSSLProperty = DependencyProperty.Register("UsesSSL", typeof(bool), typeof(FTPConnectionField));

        /// <summary>
        /// Raised when the login or password box is clicked, with the box as sender, so the settings
        /// page can open its keyboard on it (the address fields do not raise it).
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        public string Login
        {
            get { return (string)GetValue(LoginProperty); }
            set { SetValue(LoginProperty, value); }
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public bool IsPassive
        {
            get { return (bool)GetValue(IsPassiveProperty); }
            set { SetValue(IsPassiveProperty, value); }
        }

        public bool UsesSSL
        {
            get { return (bool)GetValue(UsesSSLProperty); }
            set { SetValue(UsesSSLProperty, value); }
        }

        public FTPConnectionField()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only the port is shown (a server reached at an address given elsewhere)
        /// </summary>
        public void hideIPAddress()
        {
            serverIP.IsIPVisible = false;
        }

        private void textBoxClicked(object sender, MouseButtonEventArgs e)
        {
            if (TextBoxClicked != null)
                TextBoxClicked(sender, e);
        }
    }
}
