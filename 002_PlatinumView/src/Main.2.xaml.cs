using System.Windows.Threading;
using System.Windows.Controls;
using System.ServiceModel;
using System.Windows;
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace PlatinumView
{
    public partial class Main : Page, INotifyPropertyChanged
    {
        public delegate void MainInitializedHandler(object sender, EventArgs e);
        private delegate void Refresh();
        public delegate void WorkstationLoadedHandler(object sender, EventArgs e);

        private sealed partial class hy
        {
            internal sealed partial class ia
            {
                /// <summary>
                /// Answers are checked in the fixed order 35, 5, 58, and the first match decides.
                /// If none of them matches, this method neither ends the process nor reports a
                /// result.
                /// </summary>
                public void onTablePresetLoaded()
                {
                    cck.ccd.myTableManager.tablePresetLoadingComplete();
                    if (cck.ccd.myMainProcess.getAnswer(35))
                    {
                        cck.ccd.myMainProcess.endOfProcess();
                        // (true, true) reports both table and generator as failed, but the
                        // selection page is told only about the generator.
                        cck.ccd.myTableManager.sendProtocolExecutionResult(true, true);
                        cck.ccd.myAPRSelectionPage.generatorPresetSucceeded(false);
                        return;
                    }

                    if (cck.ccd.myMainProcess.getAnswer(5))
                    {
                        if (cck.ccd.myGeneratorManager.isConnected())
                        {
                            // From here on only 33 and 34 are expected. The list is set before the
                            // restore is started, and onGeneratorPresetAnswered treats 34 as a
                            // generator failure.
                            cck.ccd.myMainProcess.resetPossibleAnswers();
                            cck.ccd.myMainProcess.addPossibleAnswer(33);
                            cck.ccd.myMainProcess.addPossibleAnswer(34);
                            cck.ccd.myCorrespondanceTables.restoreAPR(ccj.toRestore, ccj.toRestore.myContext);
                            return;
                        }
                        // With no generator connected, the restore is skipped, the failure is
                        // recorded and the process moves on.
                        geneHasFailed = true;
                        cck.ccd.myMainProcess.next();
                        return;
                    }

                    if (cck.ccd.myMainProcess.getAnswer(58))
                    {
                        // Logged at level 1, then handled the same way as answer 35.
                        cck.ccd.myLogs.addLogEntry("Unable to load context (table mode = " + ccj.toRestore.myContext.tableMode
                                                    + " ; imager = " + ccj.toRestore.myContext.myImager + ")", 1);
                        cck.ccd.myMainProcess.endOfProcess();
                        cck.ccd.myTableManager.sendProtocolExecutionResult(true, true);
                        cck.ccd.myAPRSelectionPage.generatorPresetSucceeded(false);
                    }
                }

                /// <summary>
                /// Ends the protocol, reports both results, updates the selection page, then
                /// restores the collimator from the saved preset.
                /// </summary>
                public void onGeneratorPresetAnswered()
                {
                    if (cck.ccd.myMainProcess.getAnswer(34))
                    {
                        geneHasFailed = true;
                    }
                    cck.ccd.myMainProcess.endOfProcess();
                    cck.ccd.myTableManager.sendProtocolExecutionResult(tableHasFailed, geneHasFailed);

                    // tableHasFailed is nullable. Null counts as success on the page but is passed
                    // unchanged to the table manager.
                    bool tableSucceeded = true;
                    if (tableHasFailed.HasValue && tableHasFailed.Value)
                    {
                        tableSucceeded = false;
                    }
                    cck.ccd.myAPRSelectionPage.generatorPresetSucceeded(!geneHasFailed);
                    cck.ccd.myAPRSelectionPage.tablePresetSucceeded(tableSucceeded);

                    // Table mode 4 skips the collimator restore entirely.
                    if (ccj.toRestore.myContext.tableMode != 4)
                    {
                        if (ccj.toRestore.collimatorAutomaticMode)
                        {
                            // Automatic mode is switched on only when the axes are aligned.
                            // Otherwise the collimator is left as it is and no manual positions
                            // are sent.
                            if (cck.ccd.myTableManager.areAxisAligned())
                            {
                                cck.ccd.myTableManager.setCollimatorAutomaticMode(true);
                            }
                        }
                        else
                        {
                            HashSet<AxisPositions> positions = new HashSet<AxisPositions>();
                            AxisPositions collimatorX = new AxisPositions(ccj.toRestore.collimatorXAperture, Units.Instance.cm, 10);
                            AxisPositions collimatorY = new AxisPositions(ccj.toRestore.collimatorYAperture, Units.Instance.cm, 9);
                            positions.Add(collimatorX);
                            positions.Add(collimatorY);
                            if (!string.IsNullOrEmpty(ccj.toRestore.collimatorIrisAperture))
                            {
                                AxisPositions collimatorIris = new AxisPositions(Convert.ToDouble(ccj.toRestore.collimatorIrisAperture), Units.Instance.cm, 11);
                                positions.Add(collimatorIris);
                            }
                            cck.ccd.myTableManager.setCollimatorPosition(positions.ToArray());
                        }
                    }
                }
            }

            /// <summary>
            /// Same reporting as the start of onGeneratorPresetAnswered, without the page updates
            /// or the collimator restore.
            /// </summary>
            internal sealed class ProtocolResultNotifier
            {
                public Main.hy.hz restoreContext;
                public Main.hy owner;
                public bool? tableHasFailed;
                public bool geneHasFailed;

                public void sendProtocolResult()
                {
                    if (owner.ccd.myMainProcess.getAnswer(34))
                    {
                        geneHasFailed = true;
                    }
                    owner.ccd.myMainProcess.endOfProcess();
                    owner.ccd.myTableManager.sendProtocolExecutionResult(tableHasFailed, geneHasFailed);
                }
            }
        }
    }
}
