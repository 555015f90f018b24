/*
 * Shows workstation and imager pairs as WorkstationCustomizer controls in WSPanel, capped at 16,
 * and writes the changes made in them to the database. At construction, and again whenever the app
 * raises DatabaseFound, the page closes its connection, opens a new one and rebuilds the panel
 * from a fresh query. Each customizer raises delete, save and add events handled here. Each
 * handler writes through myConn and then asks the app to reload the database, which also rebuilds
 * the panel on DatabaseContentChanged. The add button is shown or hidden from the panel's child
 * count, and unsaved new rows are dropped when the page unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using Npgsql;

/*
 * Page used to manage the workstations and their imagers
 *
 * */

namespace PlatinumView
{

    /// <summary>
    /// Interaction logic for prepositions.xaml
    /// </summary>
    public partial class Prepositions : Page
    {
        /// <summary>
        /// Cap on the number of customizers in WSPanel: the add button is hidden when the count
        /// reaches exactly 16 and shown again whenever it falls below.
        /// </summary>
        private const ushort maxNumberWorkstations = 16;


        //-------------------------------------Attributs-------------------------------------//

        private Window1 myMainWindow;
        private App myApp = (App)App.Current;
        /// <summary>
        /// Starts as a fresh instance and is replaced by synchrone_BDDConnection; every database
        /// call on this page goes through whichever connection is current.
        /// </summary>
        private PlatinumDataConnection myConn = new PlatinumDataConnection();
        private Logs myLogs = Logs.Instance;

        #region constructor

        public Prepositions(Window1 mainWindow)
        {
            try
            {
                // The throw skips InitializeComponent and the event subscriptions below, so a null
                // window leaves the page constructed but empty and deaf to database events; the
                // failure is only logged.
                if (mainWindow == null)
                {
                    throw new Exception("The Settings page can't find the main window");
                }

                myMainWindow = mainWindow;

                InitializeComponent();


                // subscribe to the database content / connection event from main window
                myApp.DatabaseContentChanged += new App.DatabaseContentChangedHandler(widgetsDependance_BDDContent);
                myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);

                // Connects and fills the panel at once instead of waiting for the first
                // DatabaseFound event.
                synchrone_BDDConnection();

            }
            catch (Exception err)
            {
                myLogs.addLogEntry("Workstations page cannot initialize! - " +
                PlatinumTools.getEntireExceptionMessage(err), 1);
            }
        }

        //------------------------------------------------------------------------------------//



        #endregion

        #region FormComponent


        /*
         * EVENT LISTENERS
         * EVENT LISTENERS
         * EVENT LISTENERS
         * */


        //------------------------------------------------Events entrants-----------------------------------------------------//

        private void onPageLoaded(object sender, RoutedEventArgs e)
        {
        }


     /// <summary>
        /// Handler to deal with the state of the connection with the server
        /// Ordering of the following instructions is important, so be careful
        /// while modifying
        /// </summary>
        /// <param name="sender"></param> sender of the event
        /// <param name="e"></param> Event being listen
        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            // Queues the reconnect on the page's dispatcher, so the panel is rebuilt on the UI
            // thread and this handler returns without waiting.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
               new Refresh(() => { synchrone_BDDConnection(); }));
        }


        private void synchrone_BDDConnection()
        {
            // The field is non-null from its initializer, so even the first call closes a
            // connection before opening another. If no database is found, the closed connection
            // stays in myConn.
            if (myConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
            if (myApp.isDatabaseFound())
            {
                myConn = DatabaseManager.Instance
                .getDatabaseConnection(false);
                // The panel is reloaded only after the new connection is in place, since the query
                // uses myConn.
                synchrone_BDDContent();
            }
        }



        /// <summary>
        /// Deletes the pair by its workstation ID, then removes the control. DBException text is
        /// shown on the control itself. Any other error marks the save as failed and is logged at
        /// level 1.
        /// </summary>
        private void DeleteContextQuery(object sender, ObjectEventArgs<WorkstationsImagerPair> e)
        {
            WorkstationCustomizer wsc = sender as WorkstationCustomizer;
            WorkstationsImagerPair pair = e.myParam;
            try
            {
                myConn.deleteWorkstation(pair.workstation.myID);
                WSPanel.Children.Remove(wsc);
                // A removal drops the count below the cap (for example 16 to 15), so the add
                // button reappears.
                if (WSPanel.Children.Count < maxNumberWorkstations)
                {
                    addWSButton.Visibility = Visibility.Visible;
                }

                // ask for the reload of database on main window
                myApp.reloadDatabase(false, true);
                
            }
            catch (DBException dbex)
            {
                wsc.displayMessage(dbex.Message);
            }
            catch (Exception ex)
            {
                wsc.saveFailed();
                myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex), 
                1);
            }
        }


        /// <summary>
        /// Sends both the edited pair and the control's LastSavedContext to updateWorkstation.
        /// saveSucceeded and the reload request run only if that call does not throw.
        /// </summary>
        private void SaveContextQuery(object sender, ObjectEventArgs<WorkstationsImagerPair> e)
        {
            WorkstationCustomizer wsc = sender as WorkstationCustomizer;
            
            try
            {
                // data to save
                WorkstationsImagerPair newPair = e.myParam;
                // previous data
                WorkstationsImagerPair oldPair = wsc.LastSavedContext;
                myConn.updateWorkstation(newPair, oldPair);

                wsc.saveSucceeded();

                // ask for the reload of database on main window
                myApp.reloadDatabase(false, true);
            }
            catch (DBException dbex)
            {
                wsc.displayMessage(dbex.Message);
            }
            catch (Exception ex)
            {
                wsc.saveFailed();
                myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex), 
                1);
            }
        }


        /// <summary>
        /// Inserts a pair from a control created by addWSButton_Click. Errors are handled the same
        /// way as in the delete and save handlers.
        /// </summary>
        private void AddContextQuery(object sender, ObjectEventArgs<WorkstationsImagerPair> e)
        {
            WorkstationCustomizer wsc = sender as WorkstationCustomizer;
            WorkstationsImagerPair pair = e.myParam;
            
            try
            {
                myConn.addWorkstation(pair);
                wsc.saveSucceeded();
                myApp.reloadDatabase(false, true);
            }
            catch (DBException dbex)
            {
                wsc.displayMessage(dbex.Message);
            }
            catch (Exception ex)
            {
                wsc.saveFailed();
                myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex), 
                1);
            }
        }



        #endregion

        #region DB service

        public void widgetsDependance_BDDContent(object sender, EventArgs e)
        {
            // Same deferral to the UI thread as the connection handler, done through
            // PlatinumTools.UIThreadExecution instead of the page dispatcher.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(() => { synchrone_BDDContent(); }));
        }

        private void synchrone_BDDContent()
        {
            try
            {

                // The query runs before the panel is cleared, so a failing query leaves the
                // current controls in place and only logs. A successful reload discards any
                // unsaved edits on screen.
                WorkstationsImagerPairs wips = myConn.getWorkstationsImagerPairs(true);
                WSPanel.Children.Clear();

                WorkstationCustomizer wc;
                foreach (WorkstationsImagerPair pair in wips)
                {
                    wc = new WorkstationCustomizer();
                    // Only controls built from database rows get connectToDB; blank rows from the
                    // add button do not.
                    wc.connectToDB(pair);
                    wc.DeleteContextQuery += new WorkstationCustomizer.DeleteContextQueryHandler(DeleteContextQuery);
                    wc.SaveContextQuery += new WorkstationCustomizer.SaveContextQueryHandler(SaveContextQuery);
                    wc.AddContextQuery += new WorkstationCustomizer.AddContextQueryHandler(AddContextQuery);
                    WSPanel.Children.Add(wc);
                }

                // This only shows the button and never hides it, so with 16 or more rows the
                // button keeps its previous visibility.
                if (WSPanel.Children.Count < maxNumberWorkstations)
                {
                    addWSButton.Visibility = Visibility.Visible;
                }

            }
            catch (Exception tbex)
            {
                myLogs.addLogEntry("Unable to handle BDD update (prepositions page) - " +
                    PlatinumTools.getEntireExceptionMessage(tbex), 1);
            }
        }

        #endregion

        #region CtrlEventsHandler

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // check if all changes have been saved
            bool allClean = true;
            
            // A single control still in edit mode is enough to ask for confirmation before
            // leaving.
            foreach (WorkstationCustomizer wsc in WSPanel.Children)
            {
                if (wsc.Editable)
                {
                    allClean = false;
                }
            }

            if (!allClean)
            {
                ErrorWindow unsavedLeave = new ErrorWindow(
                        2, 0,
                        "Some modifications were not saved. Do you want to exit this page?",
                        "Confirmation", 5);

                unsavedLeave.ResultAvailable += delegate(System.Object win, IntEventArgs result)
                            {
                                // Only a result of 2 leaves the page; any other result keeps it
                                // open.
                                if (result.myParam == 2)
                                {
                                    myMainWindow.ShowAdminFrame();
                                }
                            };

                PopupWindowsManager.Instance.displayWindow(unsavedLeave);
            }
            else
            {
                myMainWindow.ShowAdminFrame();
            }
            
        }

        private void addWSButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against clicks at the cap. The button is hidden exactly when this add brings
            // the count to 16.
            if (WSPanel.Children.Count < maxNumberWorkstations)
            {
                WorkstationCustomizer wc = new WorkstationCustomizer();
                wc.DeleteContextQuery += new WorkstationCustomizer.DeleteContextQueryHandler(DeleteContextQuery);
                wc.SaveContextQuery += new WorkstationCustomizer.SaveContextQueryHandler(SaveContextQuery);
                wc.AddContextQuery += new WorkstationCustomizer.AddContextQueryHandler(AddContextQuery);
                
                WSPanel.Children.Add(wc);


                if (WSPanel.Children.Count == maxNumberWorkstations)
                {
                    addWSButton.Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Drops controls that are being edited and were never saved (no LastSavedContext), so
        /// blank rows do not persist across visits.
        /// </summary>
        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            // Removals are collected first because changing Children while enumerating it would
            // throw.
            LinkedList<WorkstationCustomizer> toDelete = new LinkedList<WorkstationCustomizer>();

            foreach (WorkstationCustomizer wsc in WSPanel.Children)
            {
                if (wsc.Editable && wsc.LastSavedContext == null)
                {
                    toDelete.AddLast(wsc);
                }
            }

            foreach (WorkstationCustomizer wsc in toDelete)
            {
                WSPanel.Children.Remove(wsc);
            }

            if (WSPanel.Children.Count < maxNumberWorkstations)
            {
                addWSButton.Visibility = Visibility.Visible;
            }
        }


        #endregion

        /// <summary>
        /// Parameterless callback used to pass reload work to the UI thread.
        /// </summary>
        private delegate void Refresh();

    }
}
