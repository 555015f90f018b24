/*
 * A singleton that lets test code drive the running WPF application and wait for it to respond. At
 * construction it hooks the main window's workstation-loaded event and the popup manager's display
 * event, and turns each into a static AutoResetEvent that the synchronous load methods wait on.
 * Context loads, selection reads and popup answers go through PlatinumTools onto the UI thread.
 * Static helpers press or release the simulated joystick, answer popups and set test flags on the
 * workstation protocol objects. Those flags are process-wide, so each change should be undone
 * after use.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace PlatinumView
{
    public class PlatinumViewTestsInterface
    {
        public delegate void ContextLoadedHandler(object sender, EventArgs e);
       
        private static object locker = new object();
        /// <summary>
        /// Field initializers have already set myApp and myConn by the time this body runs. The
        /// direct call to the connection handler picks up a connection right away, not only when
        /// DatabaseFound is next raised.
        /// </summary>
        private PlatinumViewTestsInterface() {
            // The main window's interface is fetched and its event hooked on the UI thread. The
            // call is synchronous, so myMainInterface is set before the constructor returns.
            PlatinumTools.SynchronousUIThreadExecution(new VoidRefresh(() => {
                myMainInterface = myApp.getMainWindow().getInterface();
                myMainInterface.WorkstationLoaded += new Main.WorkstationLoadedHandler(contextLoaded);
            }));
            myApp.DatabaseFound += new App.DatabaseFoundHandler(widgetsDependance_BDDConnection);
            widgetsDependance_BDDConnection(this, new EventArgs());
            PopupWindowsManager.Instance.DisplayQuery += new PopupWindowsManager.DisplayQueryHandler(popupDisplayQuery);
        }

        /// <summary>
        /// Reads the visibility on the UI thread. Only Visible gives true, so Hidden and Collapsed
        /// both give false.
        /// </summary>
        public bool isTomographyFormDisplayed()
        {
            return PlatinumTools.SynchronousUIThreadExecution<bool>(new Refresh(() => (myMainInterface.myTomographyPage.formPanel.Visibility == System.Windows.Visibility.Visible)), "");
        }

        public void startTomoExam()
        {
            myMainInterface.myTomographyPage.TESTS_startExam(3, 400, 20, 150, 300, MoverMock.Instance.myTablePositions.focal);
        }

        public event ContextLoadedHandler ContextLoaded;

        /// <summary>
        /// Static signals shared by every caller. Each one auto-resets after a single successful
        /// wait, so one event satisfies only one wait.
        /// </summary>
        private static AutoResetEvent contextLoadedReceived = new AutoResetEvent(false);
        private static AutoResetEvent newPopupDisplayQueryReceived = new AutoResetEvent(false);
        // Singleton
        private static PlatinumViewTestsInterface theInstance;
        public static PlatinumViewTestsInterface Instance
        {
            get
            {
                // Double-checked locking. The outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // building an instance.
                if (theInstance == null) {
                    lock(locker)
                    {
                        if (theInstance == null)
                        {
                            theInstance = new PlatinumViewTestsInterface();
                        }
                    }
                }
                return theInstance;
            }
        }

        // Main
        private Main myMainInterface;

        private App myApp = (App)System.Windows.Application.Current;
        private PlatinumDataConnection myConn = new PlatinumDataConnection();

        /// <summary>
        /// Only signals. The popup itself is answered later by one of the static popup helpers.
        /// </summary>
        private void popupDisplayQuery(object sender, EventArgs e)
        {
            newPopupDisplayQueryReceived.Set();
        }

        public static void setLazyWS(bool lazy)
        {
            RennotoProtocolImplementation.Instance.TESTS_setLazy(lazy);
        }

        /// <summary>
        /// Sets a static flag, so it affects all protocol use in the process until
        /// restoreWSProtocolRevision clears it.
        /// </summary>
        public static void setWrongWSProtocolRevision()
        {
            RennotoProtocol.testing = true;
        }

        public static void restoreWSProtocolRevision()
        {
            RennotoProtocol.testing = false;
        }

        public static void sendForcedDetectorEvent()
        {
            SetWSPacket wsPacket = new SetWSPacket(RennotoProtocol.PacketIDs.Detector, RennotoProtocol.PacketTypes.Event);
            // The detector event carries one value, true as a byte (wireless detector in use).
            wsPacket.Add(Convert.ToByte(true), RennotoProtocol.PacketTotalSize.Detector);
            // The raw packet bytes go straight to the socket, with no wait for any reply.
            WSSocket.Instance.TESTS_sendPacket(wsPacket.getBytes());
        }

        public static void answersToWSProtocols(bool answers)
        {
            // The flag is stored inverted: passing false sets NoAnswerToProtocols to true.
            RennotoProtocolImplementation.Instance.TESTS_NoAnswerToProtocols = !answers;
        }

        // Try loading unique context in the main. Asynchronous
        public bool loadContextAsynchronously(int geneID, int mode, int imager)
        {
            ImagerExamID myContext = new ImagerExamID(new WorkstationID(geneID, mode), imager);
            ImagerExamContext uniqueContext = myConn.getContextByID(myContext);
            // True is returned only when the context exists in the database and its workstation is
            // among the selectable ones. The load itself is only queued, and its exceptions are
            // logged, not rethrown, so true does not mean the load succeeded.
            if (uniqueContext != null && WorkstationID.Contains(CorrespondanceTables.Instance.getWorkstationsSelectables(), uniqueContext.myID))
            {
                DispatcherPriority normalPriority = DispatcherPriority.Normal;
                PlatinumTools.UIThreadExecution(normalPriority, new VoidRefresh(() => {
                    try
                    {
                        myMainInterface.tryLoadingUniqueContext(uniqueContext);
                    } 
                    catch (Exception ex)
                    {
                        Console.WriteLine("Unable to load asynchronous context : " + PlatinumTools.getEntireExceptionMessage(ex));
                    }
                }));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads context. Synchronous. Returns true if successfully loads context.
        /// </summary>
        public bool autoLoadContextSynchronously(int geneID, int mode, int imager)
        {
            bool displayMoveQuery = false;
            bool displayCompressionWarn = false;
            // Picks which popup the load should raise. Tracking with mode 1 expects a compression
            // warning. Not tracking with a mode other than 1 or 4 expects a move query; for
            // example, mode 2 while not tracking. Any other combination expects no popup.
            if (MoverMock.Instance.myTablePositions.inTracking && mode == 1)
            {
                displayCompressionWarn = true;
            }
            else if (!MoverMock.Instance.myTablePositions.inTracking && mode != 1 && mode != 4)
            {
                displayMoveQuery = true;
            }
            // Both signals are cleared before the load starts, so a signal left over from an
            // earlier load cannot satisfy the waits below.
            contextLoadedReceived.Reset();
            newPopupDisplayQueryReceived.Reset();
            ImagerExamContext targetContext;
            try
            {
                targetContext = PlatinumTools.SynchronousUIThreadExecution<ImagerExamContext>(new Refresh(() =>
{
    try
    {
        ImagerExamID myContext = new ImagerExamID(new WorkstationID(geneID, mode), imager);
        ImagerExamContext uniqueContext = myConn.getContextByID(myContext);
        return myMainInterface.tryLoadingUniqueContext(uniqueContext);
    }
    catch (Exception ex)
    {
        Console.WriteLine("Unable to load synchronous context : " + PlatinumTools.getEntireExceptionMessage(ex));
        // The rethrow reaches the outer catch, which returns false before any waiting.
        throw;
    }
}), "");
            }
            catch (Exception ex)
            {
                return false;
            }
            if (displayMoveQuery)
            {
                // Waits up to 3 seconds for the popup, then answers it by pressing move, which is
                // released only once the context has loaded.
                if (!newPopupDisplayQueryReceived.WaitOne(3000))
                {
                    Assert.Fail("No move query received?!");
                }
                else
                {
                    PlatinumViewTestsInterface.simulateMovePressed();
                }
            }
            else if (displayCompressionWarn)
            {
                if (!newPopupDisplayQueryReceived.WaitOne(3000))
                {
                    Assert.Fail("No compression warning received?!");
                }
                else
                {
                    PlatinumViewTestsInterface.OKPopup();
                }
            }
            // Waits up to 10 seconds for the workstation-loaded event, in every branch.
            if (!contextLoadedReceived.WaitOne(10000))
            {
                Assert.Fail("Context couldn't be loaded");
            }

            // Runs even when no move was pressed; setting the button to not pressed then changes
            // nothing.
            PlatinumViewTestsInterface.simulateMoveRelease();

            // The result reflects what tryLoadingUniqueContext returned, not only whether the
            // loaded event arrived.
            return (targetContext != null);
        }

        /// <summary>
        /// Loads context. Synchronous. Returns true if successfully loads context.
        /// </summary>
        public bool loadContextSynchronously(int geneID, int mode, int imager)
        {
            // Same as autoLoadContextSynchronously but expects no popup, so only the loaded signal
            // is reset and waited on.
            contextLoadedReceived.Reset();
            ImagerExamContext targetContext;
            try
            {
                targetContext = PlatinumTools.SynchronousUIThreadExecution<ImagerExamContext>(new Refresh(() =>
{
    try
    {
        ImagerExamID myContext = new ImagerExamID(new WorkstationID(geneID, mode), imager);
        ImagerExamContext uniqueContext = myConn.getContextByID(myContext);
        return myMainInterface.tryLoadingUniqueContext(uniqueContext);
    }
    catch (Exception ex)
    {
        Console.WriteLine("Unable to load synchronous context : " + PlatinumTools.getEntireExceptionMessage(ex));
        throw;
    }
}), "");
            }
            catch (Exception ex)
            {
                return false;
            }

            if (!contextLoadedReceived.WaitOne(10000))
            {
                Assert.Fail("Context couldn't be loaded");
            }
            return (targetContext != null);
        }

        /// <summary>
        /// Gets the selected context
        /// </summary>
        public ImagerExamID getSelectedContext()
        {
            try
            {
                return PlatinumTools.SynchronousUIThreadExecution<ImagerExamID>(new Refresh(() =>
                    {
                        ImagerExamID current = null;
                        // Gives null unless both the workstation and the detector selections
                        // exist. The detector id is converted to an int to build the exam id.
                        if (myMainInterface.workstationSelector.Selection != null && myMainInterface.detectorSelector.Selection != null)
                        {
                            current = new ImagerExamID(new WorkstationID(myMainInterface.workstationSelector.Selection.myId.geneID, myMainInterface.workstationSelector.Selection.myId.tableMode), Convert.ToInt32(myMainInterface.detectorSelector.Selection.myId));
                        }
                        return current;
                    }), "");
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads a table apr from the database. Returns false on failure, or true.
        /// </summary>
        public bool loadATableAPRFromTableService()
        {
            // Returns false on an empty set. HashSet has no defined order, so First picks an
            // arbitrary table configuration when there are several.
            HashSet<TableConfiguration> tableAPRs = myConn.getAllTableAPR();
            if (tableAPRs.Count() <= 0)
            {
                return false;
            }
            HashSet<AxisPositions> axis = PlatinumTools.getPositionHashset(tableAPRs.First());
            TableService.Instance.setAPR(axis.ToArray(), null, 0);
            return true;
        }

        /// <summary>
        /// Loads a table vertical alignment from the table service.
        /// </summary>
        public static void loadVerticalAlignmentFromTableService()
        {
            TableService.Instance.setVerticalAlignment();
        }


        public static void simulateMovePressed()
        {
            JoysticksSimulator2.Instance.setMovePressed(true);
        }

        public static void simulateMoveRelease()
        {
            JoysticksSimulator2.Instance.setMovePressed(false);
        }

        public static void cancelMoveQuery()
        {
            // The fixed delay gives the popup time to open before it is closed. OKPopup and
            // closeErrorPopup reuse this method, so they wait too.
            Thread.Sleep(500); // To make sure the dialog is ready to be closed
            PlatinumTools.SynchronousUIThreadExecution(new VoidRefresh(() =>
            {
                if (PopupWindowsManager.Instance.currentlyDisplayed != null)
                {
                    // If no popup is displayed, nothing happens and the call returns normally.
                    PopupWindowsManager.Instance.currentlyDisplayed.DialogResult = true;
                    PopupWindowsManager.Instance.currentlyDisplayed.Close();
                }
            }));
        }

        public static void OKPopup()
        {
            PlatinumViewTestsInterface.cancelMoveQuery();
        }

        /// <summary>
        /// Like cancelMoveQuery but sets DialogResult to false, and skips the initial delay.
        /// </summary>
        public static void NOPopup()
        {
            PlatinumTools.SynchronousUIThreadExecution(new VoidRefresh(() =>
            {
                if (PopupWindowsManager.Instance.currentlyDisplayed != null)
                {
                    PopupWindowsManager.Instance.currentlyDisplayed.DialogResult = false;
                    PopupWindowsManager.Instance.currentlyDisplayed.Close();
                }
            }));
        }

        public static void closeErrorPopup()
        {
            PlatinumViewTestsInterface.cancelMoveQuery();
        }

        public bool loadATableAPRFromMain()
        {
            // Both the database query and the restore run on the UI thread. The string passed
            // along is the message PlatinumTools receives for this call.
            return PlatinumTools.SynchronousUIThreadExecution<bool>(new Refresh(() =>
            {
                HashSet<TableConfiguration> tableAPRs = myConn.getAllTableAPR();
                if (tableAPRs.Count() > 0)
                {
                    myMainInterface.restoreTableAPR(tableAPRs.First());
                    return true;
                }
                return false;
            }), "Unable to load table APR");
        }

        /// <summary>
        /// The static signal is set first, so a waiting load method is released even when nobody
        /// subscribes to ContextLoaded.
        /// </summary>
        private void contextLoaded(object sender, EventArgs e)
        {
            contextLoadedReceived.Set();
            if (ContextLoaded != null)
                ContextLoaded(this, new EventArgs());
        }

        private void widgetsDependance_BDDConnection(object sender, EventArgs e)
        {
            // Any previous connection is closed before a new one is requested. If no database is
            // found, myConn keeps the closed connection.
            if (myConn != null)
            {
                DatabaseManager.Instance.closeDatabaseConnection(myConn);
            }
            if (myApp.isDatabaseFound())
            {
                myConn = DatabaseManager.Instance.getDatabaseConnection(false);
            }
        }

        /// <summary>
        /// Delegate types for work run through PlatinumTools on the UI thread: Refresh returns a
        /// value and VoidRefresh returns none.
        /// </summary>
        private delegate object Refresh();
        private delegate void VoidRefresh();
    }
}
