/*
 * Keeps one shared manager that hands out PlatinumDataConnection objects and tracks the ones still
 * open, so that any of them can close or reopen all the others. getDatabaseConnection builds a
 * connection, subscribes the manager to its events, connects it and adds it to the tracked set.
 * closeDatabaseConnection closes it and drops it from the set, so callers pair the two. All but
 * one of the connection events are re-raised through the manager's own public events with the
 * connection's sender. The exception is CloseAllConnexions, which the manager handles itself by
 * closing or reopening the other tracked connections. Every read or write of the tracked set
 * happens under connexionLock.
 */
using System.Collections.Generic;
using System;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Linq;
using System.Windows.Forms;

namespace PlatinumView
{
    public class DatabaseManager
    {
        /// <summary>
        /// Double-checked lazy creation. The outer null test skips the lock once the instance
        /// exists. The inner test is needed because another thread may have created the instance
        /// while this one waited on the lock; without it two managers could be built.
        /// </summary>
        public static DatabaseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)    // Note: must check it again.
                            instance = new DatabaseManager();
                    }
                }
                return instance;
            }
        }

        #region Connection management variables

        /// <summary>
        /// Connections returned by getDatabaseConnection and not yet passed to
        /// closeDatabaseConnection. closeAllConnectionsPlease closes and reopens these; it does not
        /// remove them.
        /// </summary>
        private HashSet<PlatinumDataConnection> myInstances = new HashSet<PlatinumDataConnection>();
        /// <summary>
        /// Guards myInstances and every close or reopen of the tracked connections. It is static
        /// while the set belongs to the instance, but only one instance is ever built, so they
        /// match one to one.
        /// </summary>
        private static object connexionLock = new Object();

        #endregion Connection management variables

        /* INSTANCE */
        private static DatabaseManager instance;
        /// <summary>
        /// Used only to serialize the first creation of the instance in the Instance getter.
        /// </summary>
        private static object locker = new object();
        private DatabaseManager()
        {
        }

        /* GET A CONNECTION */
        /******************************************************************************************************************************
        *** Fonction : getDatabaseConnection 
        *** Description : Envoit une connexion à la base de donnée, représentée par un objet de type PlatinumDataConnection.
        ******************************************************************************************************************************/
        /// <summary>
        /// Returns a PlatinumDataConnection initialized
        /// </summary>
        /// <param name="hasToCheck"></param>
        /// <returns></returns>
        public PlatinumDataConnection getDatabaseConnection(bool hasToCheck)
        {
            // Building, connecting and registering all happen under the lock, so a close-all
            // request cannot run between a successful connect and the add. Monitor locks are
            // reentrant: if connect raises CloseAllConnexions on this thread,
            // closeAllConnectionsPlease still runs. The new connection is not in the set yet, so
            // it is left alone.
            lock (connexionLock)
            {
                PlatinumDataConnection connex = new PlatinumDataConnection();
                // Every handler is attached before connect, so events raised while connecting
                // already reach the manager and its subscribers.
                connex.CloseAllConnexions += new PlatinumDataConnection.CloseAllConnexionsHandler(closeAllConnectionsPlease);
                connex.CurrentDatabaseVersion += new PlatinumDataConnection.CurrentDatabaseVersionHandler(currentDatabaseVersion);
                connex.CurrentScriptVersion += new PlatinumDataConnection.CurrentScriptVersionHandler(currentScriptVersion);
                connex.CurrentTestDatabaseVersion += new PlatinumDataConnection.CurrentTestDatabaseVersionHandler(currentTestDatabaseVersion);
                connex.DatabaseDropped += new PlatinumDataConnection.DatabaseDroppedHandler(databaseDropped);
                connex.InitialScriptSuccessfulOnDatabase += new PlatinumDataConnection.InitialScriptSuccessfulOnDatabaseHandler(initialScriptSuccessfulOnDatabase);
                connex.InitialScriptSuccessfulOnTestDatabase += new PlatinumDataConnection.InitialScriptSuccessfulOnTestDatabaseHandler(initialScriptSuccessfulOnTestDatabase);
                connex.ModifiedScriptRecreationSucceeded += new PlatinumDataConnection.ModifiedScriptRecreationSucceededHandler(modifiedScriptRecreationSucceeded);
                connex.OriginalScriptRecreationSucceeded += new PlatinumDataConnection.OriginalScriptRecreationSucceededHandler(originalScriptRecreationSucceeded);
                connex.ScriptTestSucceeded += new PlatinumDataConnection.ScriptTestSucceededHandler(scriptTestSucceeded);
                connex.SequenceTestSucceeded += new PlatinumDataConnection.SequenceTestSucceededHandler(sequenceTestSucceeded);
                connex.TestDatabaseDropped += new PlatinumDataConnection.TestDatabaseDroppedHandler(testDatabaseDropped);
                connex.UpdateScriptSuccessfulOnDatabase += new PlatinumDataConnection.UpdateScriptSuccessfulOnDatabaseHandler(updateScriptSuccessfulOnDatabase);
                connex.UpdateScriptSuccessfulOnTestDatabase += new PlatinumDataConnection.UpdateScriptSuccessfulOnTestDatabaseHandler(updateScriptSuccessfulOnTestDatabase);
                // The connection's DatabaseConnectFailure is re-raised under the manager's
                // different name, DatabaseFailedToConnect.
                connex.DatabaseConnectFailure += new PlatinumDataConnection.DatabaseConnectFailureHandler(databaseFailedToConnect);
 
                //throw an exception if the connection throws a shutdown exception
                try
                {
                    // If connect throws, ShutdownException or any other, the add and return below
                    // are skipped. The caller gets the exception and nothing is tracked.
                    connex.connect(hasToCheck);
                }
                catch (ShutdownException) { throw; }
                
                // A fresh object each call, so the set never gets a duplicate here.
                myInstances.Add(connex);
                return connex;
            }
        }

        //Only calls the creation without trying to create any tables or views or anything else
        public bool tryCreateDatabase()
        {
            // Same event wiring as getDatabaseConnection, but without the lock and without
            // tracking. Close-all requests therefore never touch this temporary connection.
            PlatinumDataConnection connex = new PlatinumDataConnection();
            connex.CloseAllConnexions += new PlatinumDataConnection.CloseAllConnexionsHandler(closeAllConnectionsPlease);
            connex.CurrentDatabaseVersion += new PlatinumDataConnection.CurrentDatabaseVersionHandler(currentDatabaseVersion);
            connex.CurrentScriptVersion += new PlatinumDataConnection.CurrentScriptVersionHandler(currentScriptVersion);
            connex.CurrentTestDatabaseVersion += new PlatinumDataConnection.CurrentTestDatabaseVersionHandler(currentTestDatabaseVersion);
            connex.DatabaseDropped += new PlatinumDataConnection.DatabaseDroppedHandler(databaseDropped);
            connex.InitialScriptSuccessfulOnDatabase += new PlatinumDataConnection.InitialScriptSuccessfulOnDatabaseHandler(initialScriptSuccessfulOnDatabase);
            connex.InitialScriptSuccessfulOnTestDatabase += new PlatinumDataConnection.InitialScriptSuccessfulOnTestDatabaseHandler(initialScriptSuccessfulOnTestDatabase);
            connex.ModifiedScriptRecreationSucceeded += new PlatinumDataConnection.ModifiedScriptRecreationSucceededHandler(modifiedScriptRecreationSucceeded);
            connex.OriginalScriptRecreationSucceeded += new PlatinumDataConnection.OriginalScriptRecreationSucceededHandler(originalScriptRecreationSucceeded);
            connex.ScriptTestSucceeded += new PlatinumDataConnection.ScriptTestSucceededHandler(scriptTestSucceeded);
            connex.SequenceTestSucceeded += new PlatinumDataConnection.SequenceTestSucceededHandler(sequenceTestSucceeded);
            connex.TestDatabaseDropped += new PlatinumDataConnection.TestDatabaseDroppedHandler(testDatabaseDropped);
            connex.UpdateScriptSuccessfulOnDatabase += new PlatinumDataConnection.UpdateScriptSuccessfulOnDatabaseHandler(updateScriptSuccessfulOnDatabase);
            connex.UpdateScriptSuccessfulOnTestDatabase += new PlatinumDataConnection.UpdateScriptSuccessfulOnTestDatabaseHandler(updateScriptSuccessfulOnTestDatabase);
            connex.DatabaseConnectFailure += new PlatinumDataConnection.DatabaseConnectFailureHandler(databaseFailedToConnect);

            // The result is read before closing, so a failed creation still closes the connection
            // and returns false.
            bool isCreated = connex.tryCreateDatabase();
            // Not in myInstances, so this only calls closeDBConnexion and leaves the set
            // unchanged.
            closeDatabaseConnection(connex);

            return isCreated;
        }

        /*******************************************************************************************************************************
         *** Fonction : closeDatabaseConnection(PlatinumDataConnection toClose) 
         *** Description : Utiliser après avoir traiter les différentes données d'une connexion. On ferme la connexionprécédemment ouverte.
         ******************************************************************************************************************************/
        public void closeDatabaseConnection(PlatinumDataConnection toClose)
        {
            // A null argument does nothing.
            if (toClose != null) 
            {
                lock (connexionLock)
                {
                    // Runs for any connection passed in, tracked or not.
                    toClose.closeDBConnexion();
                    
                    if (myInstances.Contains(toClose))                        
                        myInstances.Remove(toClose);
                }
            }
        }

        /// <summary>
        /// true closes every tracked connection's underlying link; false reopens those that are
        /// Closed. The manager passes itself as sender, and it is never in the set, so no
        /// connection is skipped.
        /// </summary>
        public void setAllConnectionsStatus(bool close)
        {
            closeAllConnectionsPlease(this, new BoolEventArgs(close));
        }

        /// <summary>
        /// When a connection raises CloseAllConnexions, it is the sender and is skipped, so the
        /// connection that asked keeps its own state.
        /// </summary>
        private void closeAllConnectionsPlease(object sender, BoolEventArgs e)
        {
            lock (connexionLock)
            {
                if (e.myParam) //close
                {
                    foreach (PlatinumDataConnection pdc in myInstances)
                    {
                        // Only the underlying link is closed; the wrapper stays tracked so a later
                        // call with false can reopen it.
                        if (!pdc.Equals(sender))
                            pdc.getConnection().Close();
                    }
                }
                else //open
                {
                    foreach (PlatinumDataConnection pdc in myInstances)
                    {
                        // Only links in the Closed state are reopened. Open, connecting or broken
                        // links are left as they are, so calling this twice with false does not
                        // open anything twice.
                        if (!pdc.Equals(sender) && pdc.getConnection().State == System.Data.ConnectionState.Closed)
                            pdc.getConnection().Open();
                    }
                }
            }
        }

        #region Database Events Handling

        #region DACHandlers

        /// <summary>
        /// Each block below follows one pattern: a delegate, a public event, and a private handler
        /// subscribed to the matching connection event. The handler re-raises the event with the
        /// original sender, so subscribers can tell which connection raised it. The null test skips
        /// the call when nobody has subscribed.
        /// </summary>
        public delegate void ScriptTestSucceededHandler(object sender, BoolEventArgs e);
        public event ScriptTestSucceededHandler ScriptTestSucceeded;
        private void scriptTestSucceeded(object sender, BoolEventArgs e)
        {
            if (ScriptTestSucceeded != null) { ScriptTestSucceeded(sender, e); }
        }

        /// <summary>
        /// Version events carry an IntEventArgs instead of a BoolEventArgs; the value is passed
        /// through unchanged.
        /// </summary>
        public delegate void CurrentDatabaseVersionHandler(object sender, IntEventArgs e);
        public event CurrentDatabaseVersionHandler CurrentDatabaseVersion;
        private void currentDatabaseVersion(object sender, IntEventArgs e)
        {
            if (CurrentDatabaseVersion != null) { CurrentDatabaseVersion(sender, e); }
        }

        public delegate void OriginalScriptRecreationSucceededHandler(object sender, BoolEventArgs e);
        public event OriginalScriptRecreationSucceededHandler OriginalScriptRecreationSucceeded;
        private void originalScriptRecreationSucceeded(object sender, BoolEventArgs e)
        {
            if (OriginalScriptRecreationSucceeded != null) { OriginalScriptRecreationSucceeded(sender, e); }
        }

        public delegate void ModifiedScriptRecreationSucceededHandler(object sender, BoolEventArgs e);
        public event ModifiedScriptRecreationSucceededHandler ModifiedScriptRecreationSucceeded;
        private void modifiedScriptRecreationSucceeded(object sender, BoolEventArgs e)
        {
            if (ModifiedScriptRecreationSucceeded != null) { ModifiedScriptRecreationSucceeded(sender, e); }
        }

        public delegate void InitialScriptSuccessfulOnTestDatabaseHandler(object sender, BoolEventArgs e);
        public event InitialScriptSuccessfulOnTestDatabaseHandler InitialScriptSuccessfulOnTestDatabase;
        private void initialScriptSuccessfulOnTestDatabase(object sender, BoolEventArgs e)
        {
            if (InitialScriptSuccessfulOnTestDatabase != null) InitialScriptSuccessfulOnTestDatabase(sender, e);
        }

        public delegate void SequenceTestSucceededHandler(object sender, BoolEventArgs e);
        public event SequenceTestSucceededHandler SequenceTestSucceeded;
        private void sequenceTestSucceeded(object sender, BoolEventArgs e)
        {
            if (SequenceTestSucceeded != null) { SequenceTestSucceeded(sender, e); }
        }

        public delegate void UpdateScriptSuccessfulOnTestDatabaseHandler(object sender, BoolEventArgs e);
        public event UpdateScriptSuccessfulOnTestDatabaseHandler UpdateScriptSuccessfulOnTestDatabase;
        private void updateScriptSuccessfulOnTestDatabase(object sender, BoolEventArgs e)
        {
            if (UpdateScriptSuccessfulOnTestDatabase != null) { UpdateScriptSuccessfulOnTestDatabase(sender, e); }
        }

        /// <summary>
        /// Subscribed to the connection's DatabaseConnectFailure event; the args type here is plain
        /// EventArgs.
        /// </summary>
        public delegate void DatabaseFailedToConnectHandler(object sender, EventArgs e);
        public event DatabaseFailedToConnectHandler DatabaseFailedToConnect;
        private void databaseFailedToConnect(object sender, EventArgs e)
        {
            if (DatabaseFailedToConnect != null) { DatabaseFailedToConnect(sender, e); }
        }

        public delegate void UpdateScriptSuccessfulOnDatabaseHandler(object sender, BoolEventArgs e);
        public event UpdateScriptSuccessfulOnDatabaseHandler UpdateScriptSuccessfulOnDatabase;
        private void updateScriptSuccessfulOnDatabase(object sender, BoolEventArgs e)
        {
            if (UpdateScriptSuccessfulOnDatabase != null) { UpdateScriptSuccessfulOnDatabase(sender, e); }
        }

        public delegate void InitialScriptSuccessfulOnDatabaseHandler(object sender, BoolEventArgs e);
        public event InitialScriptSuccessfulOnDatabaseHandler InitialScriptSuccessfulOnDatabase;
        private void initialScriptSuccessfulOnDatabase(object sender, BoolEventArgs e)
        {
            if (InitialScriptSuccessfulOnDatabase != null) { InitialScriptSuccessfulOnDatabase(sender, e); }
        }

        /// <summary>
        /// The dropped events carry only EventArgs, so subscribers learn only which connection
        /// raised them.
        /// </summary>
        public delegate void TestDatabaseDroppedHandler(object sender, EventArgs e);
        public event TestDatabaseDroppedHandler TestDatabaseDropped;
        private void testDatabaseDropped(object sender, EventArgs e)
        {
            if (TestDatabaseDropped != null) { TestDatabaseDropped(sender, e); }
        }

        public delegate void DatabaseDroppedHandler(object sender, EventArgs e);
        public event DatabaseDroppedHandler DatabaseDropped;
        private void databaseDropped(object sender, EventArgs e)
        {
            if (DatabaseDropped != null) { DatabaseDropped(sender, e); }
        }

        public delegate void CurrentTestDatabaseVersionHandler(object sender, IntEventArgs e);
        public event CurrentTestDatabaseVersionHandler CurrentTestDatabaseVersion;
        private void currentTestDatabaseVersion(object sender, IntEventArgs e)
        {
            if (CurrentTestDatabaseVersion != null) { CurrentTestDatabaseVersion(sender, e); }
        }

        /// <summary>
        /// Like the other version events, the number is forwarded untouched; the manager stores
        /// none of these values.
        /// </summary>
        public delegate void CurrentScriptVersionHandler(object sender, IntEventArgs e);
        public event CurrentScriptVersionHandler CurrentScriptVersion;
        private void currentScriptVersion(object sender, IntEventArgs e)
        {
            if (CurrentScriptVersion != null) { CurrentScriptVersion(sender, e); }
        }
        #endregion DACHandlers

        #endregion Database Events Handling

    }
}
