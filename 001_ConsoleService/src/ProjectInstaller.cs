/*
 * Installer picked up by the framework installer during --install and --uninstall. The constructor
 * sets the service to run as LocalSystem, start automatically and be named ConsoleService. Dispose
 * releases its components and logs any failure instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ConsoleService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (ProjectInstaller ConsoleService) - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
            }
        }
        
    }
}
