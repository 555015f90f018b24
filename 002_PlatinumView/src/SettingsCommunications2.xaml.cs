/*
 * Hosts three FTP connection fields and forwards their text-box clicks through one page-level
 * TextBoxClicked event, so an owner subscribes once for all three. The constructor wires the
 * forwarding and hides the mover field's IP address. The main window argument is only checked for
 * null, and construction errors are logged instead of thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for SettingsCommunications2.xaml
    /// </summary>
    public partial class SettingsCommunications2 : System.Windows.Controls.Page
    {
        /// <summary>
        /// Raised with the original sender, so subscribers can tell which of the three fields was
        /// clicked.
        /// </summary>
        public event RoutedEventHandler TextBoxClicked;

        private Logs myLogs = Logs.Instance;

        //Constructor
        public SettingsCommunications2(Window1 mainWindow)
        {
            try
            {
                if (mainWindow == null)
                {
                    // This throw jumps straight to the catch, so InitializeComponent and every
                    // subscription are skipped and the page is left unwired.
                    throw new System.Exception("The SettingsCommunications2 page can't find the main window");
                }
                //Initializes page controls
                InitializeComponent();

                //Adds event handler to IP Address boxes
                axisControllerFTP.TextBoxClicked += new RoutedEventHandler(textBoxClicked);
                moverFTP.TextBoxClicked += new RoutedEventHandler(textBoxClicked);
                workstationFTP.TextBoxClicked += new RoutedEventHandler(textBoxClicked);

                //For this specific application of the FTPConnectionField class,
                //we don't want to show the IP address.
                moverFTP.hideIPAddress();
            }
            catch (System.Exception ex)
            {
                // Logged at level 1 and swallowed.
                myLogs.addLogEntry("Communication Settings page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
            }
        }

        private void textBoxClicked(object sender, RoutedEventArgs e)
        {
            // With no subscribers, the click is dropped.
            if (TextBoxClicked != null)
            {
                TextBoxClicked(sender, e);
            }
        }

        public void clearAllBindings()
        {
            PlatinumTools.clearAllBindings(mainGrid);
        }
    }
}
