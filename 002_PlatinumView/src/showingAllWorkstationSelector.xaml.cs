/*
 * Shows every workstation as a toggle button and narrows which of them may be chosen from three
 * inputs: the ids a caller asks for, the workstations the correspondence tables allow for the
 * current database, and two flags for stitching and suspension-only input. The caller's request is
 * kept in askedSelectables, so when a database is found, the tables update, direct-mode input
 * arrives or allowStitching is called, changeSelectables reruns the same filter and republishes
 * Selectionnables. Event-driven updates are marshalled to the UI thread through
 * PlatinumTools.UIThreadExecution. Clicks only raise selectionChanged; the selection itself is set
 * by selectById.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using PlatinumView;

using System.ComponentModel;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for showingAllWorkstationSelector.xaml
    /// </summary>
    public partial class ShowingAllWorkstationSelector : ObjectSelector<WorkstationIDResource>, INotifyPropertyChanged
    {
        /// <summary>
        /// Singletons and a connection used by the handlers below; myConn starts as a fresh
        /// instance and is replaced in synchrone_BDDConnection.
        /// </summary>
        App myApp = (App)System.Windows.Application.Current;
        TableService myTableManager = TableService.Instance;
        CorrespondanceTables myCorrespondanceTables = CorrespondanceTables.Instance;
        PlatinumDataConnection myConn = new PlatinumDataConnection();
        /// <summary>
        /// Ids of database workstations that the current correspondence tables allow; empty until
        /// the tables are complete, which keeps Selectionnables empty whatever is asked.
        /// </summary>
        HashSet<WorkstationID> generatorSelectionnables = new HashSet<WorkstationID>();

        /// <summary>
        /// Filter flags read by changeSelectables: allowStitchingExams admits table mode 2,
        /// allowSuspensionOnly restricts the result to table mode 4.
        /// </summary>
        bool allowStitchingExams = true;
        bool allowSuspensionOnly = true;

        /// <summary>
        /// Last set passed to changeSelectables, filtered again whenever the flags or the generator
        /// set change.
        /// </summary>
        HashSet<WorkstationID> askedSelectables = new HashSet<WorkstationID>();

        public event RoutedEventHandler selectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            var pc = this.PropertyChanged;
            if (pc != null)
                pc(this, new PropertyChangedEventArgs(name));
        }


        public static readonly DependencyProperty SelectionnablesProperty = DependencyProperty.Register("Selectionnables", typeof(HashSet<WorkstationID>), typeof(ShowingAllWorkstationSelector));
        public HashSet<WorkstationID> Selectionnables
        {
            set
            {
                this.SetValue(SelectionnablesProperty, value);
                this.onPropertyChanged("Selectionnables");
            }
            get
            {
                return (HashSet<WorkstationID>)this.GetValue(SelectionnablesProperty);
            }
        }

        public static readonly DependencyProperty ForbiddenProperty = DependencyProperty.Register("Forbidden", typeof(bool), typeof(ShowingAllWorkstationSelector));
        public bool Forbidden
        {
            set
            {
                this.SetValue(ForbiddenProperty, value);
                this.onPropertyChanged("Forbidden");
            }
            get
            {
                return (bool)this.GetValue(ForbiddenProperty);
            }
        }

        public static readonly DependencyProperty ButtonsSizeProperty = DependencyProperty.Register("ButtonsSize", typeof(int), typeof(ShowingAllWorkstationSelector), new UIPropertyMetadata(60));
        public int ButtonsSize
        {
            set
            {
                this.SetValue(ButtonsSizeProperty, value);
                this.onPropertyChanged("ButtonsSize");
            }
            get
            {
                return (int)this.GetValue(ButtonsSizeProperty);
            }
        }

        /// <summary>
        /// Subscribes to the table service, correspondence tables and application first, then
        /// synchronises once, so a database already found at construction is used at once.
        /// </summary>
        public ShowingAllWorkstationSelector()
        {
            InitializeComponent();
            myItemsControl.DataContext = this;

            Active = false;
            Selection = null;
            Collection = new WorkstationIDResources();
            Selectionnables = null;

            myTableManager.DirectModeInputActivated += new TableService.DirectModeInputActivatedHandler(directModeInputReceived);
            myCorrespondanceTables.SelectablesUpdated += new CorrespondanceTables.SelectablesUpdatedHandler(widgetsDependance_BDDContent_CorrespondanceTables);
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            synchrone_BDDConnection();
        }

        private void directModeInputReceived(object sender, BoolEventArgs e)
        {
            // Runs on the UI thread because it ends in a dependency property update; the event's
            // flag becomes the suspension-only filter.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(delegate()
            {
                allowSuspensionOnly = e.myParam;
                changeSelectables(askedSelectables);
            }));
        }

        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(delegate()
            {
                synchrone_BDDConnection();
            }));
        }
        /// <summary>
        /// Hands the current connection to closeDatabaseConnection before reopening; if no database
        /// is found, no new connection is taken and myConn keeps that same instance.
        /// </summary>
        private void synchrone_BDDConnection()
        {
            if (myConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
            if (myApp.isDatabaseFound())
            {
                myConn = DatabaseManager.Instance.getDatabaseConnection(true);
                synchrone_BDDContent_CorrespondanceTables();
            }
        }

        private void itemClicked(object sender, MouseButtonEventArgs e)
        {
            // Marking the mouse event handled stops it from routing further up the element tree.
            e.Handled = true;
            
            PlatinumItemToggleButton obj = sender as PlatinumItemToggleButton;
            WorkstationIDResource pair = obj.AttachedObject as WorkstationIDResource;

            if (selectionChanged != null)
                selectionChanged(this, new ObjectEventArgs<WorkstationID>(pair.myId));
        }

        private void changeSelectables(Workstations selectables)
        {
            HashSet<WorkstationID> hashSet = new HashSet<WorkstationID>();
            foreach (Workstation w in selectables)
            {
                hashSet.Add(w.myID);
            }

            changeSelectables(hashSet);
        }

        /// <summary>
        /// Asks for every workstation in collection to be selectable; the generator set and the
        /// flags still filter them.
        /// </summary>
        public void connectToDB(Workstations collection)
        {
            WorkstationIDResources resources = new WorkstationIDResources();
            HashSet<WorkstationID> selectables = new HashSet<WorkstationID>();
            WorkstationIDResource res;
            foreach (Workstation w in collection)
            {
                res = new WorkstationIDResource(w.myID, w.myResourceId);
                resources.Add(res);
                selectables.Add(w.myID);
            }

            connectToDB(resources, selectables);
        }

        public void connectToDB(Workstations collection, HashSet<WorkstationID> selectables)
        {
            WorkstationIDResources resources = new WorkstationIDResources();
            WorkstationIDResource res;
            foreach (Workstation w in collection)
            {
                res = new WorkstationIDResource(w.myID, w.myResourceId);
                resources.Add(res);
            }
            connectToDB(resources, selectables);
        }

        /// <summary>
        /// Both arguments must be non-null; Collection is set first and then the filter runs on
        /// selectables.
        /// </summary>
        public void connectToDB(WorkstationIDResources collection, HashSet<WorkstationID> selectables)
        {
            if (collection == null)
            {
                throw new Exception("ShowingAllWorkstationSelector is unable to initialize with null collection");
            }
            if (selectables == null)
            {
                throw new Exception("ShowingAllWorkstationSelector is unable to initialize with null selectables");
            }
            Collection = collection;
            changeSelectables(selectables);
        }

        //Correspondance tables
        private void widgetsDependance_BDDContent_CorrespondanceTables(object sender, EventArgs e)
        {
            PlatinumTools.UIThreadExecution(DispatcherPriority.Normal, new Refresh(delegate()
            {
                synchrone_BDDContent_CorrespondanceTables();
            }));
        }

        /// <summary>
        /// Acts only once the tables are complete. The generator set is rebuilt from the
        /// workstations the current connection reports, keeping those listed in the tables, and the
        /// asked set is then filtered again. Any exception is logged at level 1 and the filter is
        /// not rerun for that call.
        /// </summary>
        private void synchrone_BDDContent_CorrespondanceTables()
        {
            try
            {
                if (myCorrespondanceTables.isComplete())
                {
                    GeneratorSelectables tables = myCorrespondanceTables.getCurrentSelectables();

                    generatorSelectionnables = new HashSet<WorkstationID>();
                    foreach (Workstation w in myConn.getWorkstations())
                    {
                        if (WorkstationID.Contains(tables.workstationsSelectables, w.myID))
                        {
                            generatorSelectionnables.Add(w.myID);
                        }
                    }
                    changeSelectables(askedSelectables);
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to handle BDD update (showing all WS selector page) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        public void allowStitching(bool allow)
        {
            this.allowStitchingExams = allow;
            changeSelectables(askedSelectables);
        }

        /// <summary>
        /// Keeps an id when it is in the generator set, when its table mode is not 2 or stitching
        /// is allowed, and when suspension-only is off or its mode is 4. Example: with both flags
        /// true only mode 4 ids pass; with stitching false and suspension-only false every
        /// generator id except mode 2 passes.
        /// </summary>
        private void changeSelectables(HashSet<WorkstationID> selectables)
        {
            if (selectables == null)
            {
                throw new Exception("ShowingAllWorkstationSelector is unable to initialize with null selectables");
            }

            // Stored before filtering, so later reruns start from the caller's full request rather
            // than from the filtered result.
            askedSelectables = selectables;
            HashSet<WorkstationID> selectablesToUse = new HashSet<WorkstationID>();
            foreach (WorkstationID res in selectables)
            {
                if (WorkstationID.Contains(generatorSelectionnables, res))
                {
                    if ((res.tableMode == 2 && allowStitchingExams) || res.tableMode != 2)
                    {
                        if ((res.tableMode == 4 && allowSuspensionOnly) || !allowSuspensionOnly)
                        {
                            selectablesToUse.Add(res);
                        }
                    }
                }
            }
            this.Selectionnables = selectablesToUse;
        }

        /// <summary>
        /// Needs a non-null Selection, which is null from construction until selectById finds a
        /// match.
        /// </summary>
        public int getDBIndexSelection()
        { 
            return Convert.ToInt32(Selection.myId);
        }

        /// <summary>
        /// Every matching item sets Selection and reports contextSuccesfullyLoaded(true) to the
        /// table service; with no match neither happens.
        /// </summary>
        public void selectById(WorkstationID id)
        {
            for (int i = 0; i < this.Collection.Count; i++)
            {
                WorkstationIDResource ressource = Collection.ElementAt(i);
                WorkstationID itsId = ressource.myId;
                if (itsId.Equals(id))
                {
                    this.Selection = Collection.ElementAt(i);
                    myTableManager.contextSuccesfullyLoaded(true);
                }
            }
        }

        /// <summary>
        /// Parameterless delegate used to pass the anonymous methods above to
        /// PlatinumTools.UIThreadExecution.
        /// </summary>
        private delegate void Refresh();
    }
}
