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

        /// <summary>
        /// Restores an APR on the table, the generator and the collimator, in three steps of the
        /// main process: the table loads the APR's context (answers 5 loaded, 58 not loaded, 35
        /// loading cancelled), the generator restores the APR (answers 33 done, 34 failed), then
        /// the results are reported and the collimator is set.
        /// </summary>
        public void restoreAPR(GeneratorAPR toRestore)
        {
            // null until the table reports a preset result during this restore
            bool? tableHasFailed = null;
            bool geneHasFailed = false;
            TableService.TableAPRSucceededHandler tableResult = (sender, e) => { tableHasFailed = !e.myParam; };
            myTableManager.TableAPRSucceeded += tableResult;

            Queue<PlatinumProcess.Execute> restoreSteps = new Queue<PlatinumProcess.Execute>();
            restoreSteps.Enqueue(delegate
            {
                myMainProcess.resetPossibleAnswers();
                myMainProcess.addPossibleAnswer(35);
                myMainProcess.addPossibleAnswer(5);
                myMainProcess.addPossibleAnswer(58);
                // A urology APR carries the table preset the urology page chose (column side,
                // posture) in tableAPRid: it takes the place of the default URO preset.
                if (toRestore.myContext.tableMode == PlatinumIDs.PlatinumModes.Urology)
                    myTableManager.loadUrologyContext(toRestore.myContext, toRestore.tableAPRid);
                else
                    myTableManager.loadContext(toRestore.myContext);
            });

            // Answers are checked in the fixed order 35, 5, 58, and the first match decides.
            // If none of them matches, this step neither ends the process nor reports a
            // result.
            restoreSteps.Enqueue(delegate
            {
                myTableManager.tablePresetLoadingComplete();
                if (myMainProcess.getAnswer(35))
                {
                    myMainProcess.endOfProcess();
                    // (true, true) reports both table and generator as failed, but the
                    // selection page is told only about the generator.
                    myTableManager.sendProtocolExecutionResult(true, true);
                    myAPRSelectionPage.generatorPresetSucceeded(false);
                    return;
                }

                if (myMainProcess.getAnswer(5))
                {
                    if (myGeneratorManager.isConnected())
                    {
                        // From here on only 33 and 34 are expected. The list is set before the
                        // restore is started, and the last step treats 34 as a
                        // generator failure.
                        myMainProcess.resetPossibleAnswers();
                        myMainProcess.addPossibleAnswer(33);
                        myMainProcess.addPossibleAnswer(34);
                        myCorrespondanceTables.restoreAPR(toRestore, toRestore.myContext);
                        return;
                    }
                    // With no generator connected, the restore is skipped, the failure is
                    // recorded and the process moves on.
                    geneHasFailed = true;
                    myMainProcess.next();
                    return;
                }

                if (myMainProcess.getAnswer(58))
                {
                    // Logged at level 1, then handled the same way as answer 35.
                    myLogs.addLogEntry("Unable to load context (table mode = " + toRestore.myContext.tableMode
                                                + " ; imager = " + toRestore.myContext.myImager + ")", 1);
                    myMainProcess.endOfProcess();
                    myTableManager.sendProtocolExecutionResult(true, true);
                    myAPRSelectionPage.generatorPresetSucceeded(false);
                }
            });

            // Ends the protocol, reports both results, updates the selection page, then
            // restores the collimator from the saved preset.
            restoreSteps.Enqueue(delegate
            {
                if (myMainProcess.getAnswer(34))
                {
                    geneHasFailed = true;
                }
                myMainProcess.endOfProcess();
                myTableManager.sendProtocolExecutionResult(tableHasFailed, geneHasFailed);

                // tableHasFailed is nullable. Null counts as success on the page but is passed
                // unchanged to the table manager.
                bool tableSucceeded = true;
                if (tableHasFailed.HasValue && tableHasFailed.Value)
                {
                    tableSucceeded = false;
                }
                myAPRSelectionPage.generatorPresetSucceeded(!geneHasFailed);
                myAPRSelectionPage.tablePresetSucceeded(tableSucceeded);

                // Table mode 4 skips the collimator restore entirely.
                if (toRestore.myContext.tableMode != 4)
                {
                    if (toRestore.collimatorAutomaticMode)
                    {
                        // Automatic mode is switched on only when the axes are aligned.
                        // Otherwise the collimator is left as it is and no manual positions
                        // are sent.
                        if (myTableManager.areAxisAligned())
                        {
                            myTableManager.setCollimatorAutomaticMode(true);
                        }
                    }
                    else
                    {
                        HashSet<AxisPositions> positions = new HashSet<AxisPositions>();
                        AxisPositions collimatorX = new AxisPositions(toRestore.collimatorXAperture, Units.Instance.cm, 10);
                        AxisPositions collimatorY = new AxisPositions(toRestore.collimatorYAperture, Units.Instance.cm, 9);
                        positions.Add(collimatorX);
                        positions.Add(collimatorY);
                        if (!string.IsNullOrEmpty(toRestore.collimatorIrisAperture))
                        {
                            AxisPositions collimatorIris = new AxisPositions(Convert.ToDouble(toRestore.collimatorIrisAperture), Units.Instance.cm, 11);
                            positions.Add(collimatorIris);
                        }
                        myTableManager.setCollimatorPosition(positions.ToArray());
                    }
                }
            });

            myMainProcess.executeCompositeCommands(restoreSteps, "restoreAPR", (cancelled) =>
            {
                myTableManager.TableAPRSucceeded -= tableResult;
            });
        }
    }
}
