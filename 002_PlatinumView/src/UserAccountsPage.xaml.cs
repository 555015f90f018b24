/*
 * Page for setting or clearing the single referent (administration) password kept in settings.xml
 * under the application root. On load, and after a delete, setMode(1) shows either the modify
 * panel or the create panel, depending on whether the loaded settings hold a password, and addUser
 * switches to mode 0 so one can be entered. Saving and deleting both reload the file, rewrite the
 * referentPassword parameter, save the file and call updateSettings, so the in-memory settings
 * that setMode reads match the file.
 */
namespace PlatinumView
{
   using System;
    using System.Windows;
    using System.Windows.Controls;
   using System.Xml;

    public partial class UserAccountsPage : Page
    {
        private Window1 myMainWindow;
        private App myApp = (App)Application.Current;
        private Logs myLogs = Logs.Instance;
        private string mySettingsPath = "";
        private XmlDocument xmlDoc = new XmlDocument();


        public UserAccountsPage(Window1 mainWindow)
        {
            try
            {
                // A null window throws before InitializeComponent runs, so the page is left
                // without its XAML content; the error is only logged at level 1 and is not
                // rethrown.
                if (mainWindow == null) { throw new Exception("The UserAccountsPage can't find the main window"); }
                this.myMainWindow = mainWindow;
                this.mySettingsPath = this.myApp.rootDirectory + "\\settings.xml";
                this.InitializeComponent();

            }
            catch (Exception e)
            {
                this.myLogs.addLogEntry("UserAccountsPage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
            this.setMode(1);
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.myMainWindow.ShowAdminFrame();
        }

        private void addUser(object sender, RoutedEventArgs e)
        {
            this.setMode(0);
        }

        private void setMode(int state)
        {
            switch (state)
            {
                case (0):
                    this.passwordField.Text = "";
                    // Mode 0 leaves modifyPanel as it was and only swaps the create panel for the
                    // password entry field and the save button.
                    this.createPanel.Visibility = Visibility.Hidden;
                    this.passwordPanel.Visibility = Visibility.Visible;
                    this.saveButton.Visibility = Visibility.Visible;
                    break;
                case (1):
                    this.passwordPanel.Visibility = Visibility.Hidden;
                    this.saveButton.Visibility = Visibility.Collapsed;
                    String admin = this.myApp.settings.referentPassword;
                    if (String.IsNullOrEmpty(admin))
                    {
                        this.modifyPanel.Visibility = Visibility.Hidden;
                        this.createPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.modifyPanel.Visibility = Visibility.Visible;
                        this.createPanel.Visibility = Visibility.Hidden;
                    }
                    break;
                default:
                    break;
            }
     
        }

        private void save_Clicked(object sender, RoutedEventArgs e)
        {
            this.xmlDoc = new XmlDocument();
            this.xmlDoc.Load(this.mySettingsPath);
            // The stored value is MD5(MD5("hashedAdministrationPassword") + MD5(password)), where
            // each MD5 is the string that getMD5Hash returns.
            string tempPassword = PlatinumTools.getMD5Hash(this.passwordField.Text);
            string temp = PlatinumTools.getMD5Hash("hashedAdministrationPassword");
            tempPassword = temp + tempPassword;
            tempPassword = PlatinumTools.getMD5Hash(tempPassword);
            PlatinumTools.writeParameter<String>( "referentPassword",tempPassword,this.xmlDoc,true);
            PlatinumTools.saveXML(this.xmlDoc, this.mySettingsPath);
            this.myApp.updateSettings();
            this.myMainWindow.ShowAdminFrame();
        }

        private void deleteUser(object sender, RoutedEventArgs e)
        {
                this.xmlDoc = new XmlDocument();
                this.xmlDoc.Load(this.mySettingsPath);
                // An empty value marks the password as removed: after updateSettings, setMode(1)
                // finds it empty and shows the create panel instead of the modify panel.
                PlatinumTools.writeParameter<String>( "referentPassword", "",this.xmlDoc,true);
                PlatinumTools.saveXML(this.xmlDoc, this.mySettingsPath);
                this.myApp.updateSettings();
            this.setMode(1);
        }
    }
}
