/*
 * Builds the command queues that move the table to a stored position preset (APR) and validates
 * the preset against the table calibration before any motion is queued. The queue builders only
 * enqueue closures on a PlatinumProcess; they read machine settings and axis state when the queue
 * is built, and the closures run later when the process manager executes the queue. getAPRProcess
 * splits off the collimator axes, adds optional collimator-filter and grid steps, then hands the
 * rest to filterTableAPR. If validation passes, completeSetPositionProcess appends the motion
 * steps; if it fails, a single step runs setPositionError, which reports the failure through
 * events and external protocols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.IO.Ports;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Net.Mail;
using System.Net.Security;
using System.Data.Odbc;
using System.Security.Cryptography;

namespace PlatinumView
{
    public partial class TableService
    {
        /// <summary>
        /// Returns the steps for loading a preset without user action. The optional park steps
        /// (grid, compression, detector) come first, then the move runs as a nested inner process,
        /// then a settle wait, then the end of toUse. Nothing is executed here.
        /// </summary>
        Queue<PlatinumProcess.Execute> loadTablePresetAutomatically(AxisPositions[] set, PlatinumProcess toUse, bool parkGridBefore, bool parkCompressionBefore, bool parkDetectorBefore)
        {
            // trackingSwitch is true when a code 16 value, read as a boolean (non-zero is true),
            // differs from isTableAligned. With several code 16 entries the last one decides. It
            // only lengthens the settle timeout near the end.
            bool trackingSwitch = false;
            foreach (AxisPositions axPos in set)
            {
                if (axPos.IHMhCode == 16)
                    trackingSwitch = isTableAligned != Convert.ToBoolean(axPos.axisPosition);
            }
            Queue<PlatinumProcess.Execute> cmd = new Queue<PlatinumProcess.Execute>();

            // Setting Manual mode before step to neutral position
            if (currentMoverStatus != 4 )
            {
                // Manual mode (mover status 4) is requested first, and only when the table is not
                // already in it, so the later steps start from a known mode.
                cmd.Enqueue(() =>
                {
                    toUse.addPossibleAnswer(3); setMoverStatus(4);
                });
            }

            if (parkGridBefore)
            {
                // On machine type 1 without conventional grid support, the grid is parked only
                // when its state is 1.
                if (myApp.settings.MachineType == 1 && !Convert.ToBoolean(myApp.settings.usesConventionalGridSupport) && myGridSupportState == 1)
                    cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(81);setGridPosition(15);});
                if ((myApp.settings.MachineType == 1 && Convert.ToBoolean(myApp.settings.usesConventionalGridSupport)) || myApp.settings.MachineType == 2) // SYD CR DR
                {
                    // On conventional-support type 1 machines and on type 2, the grid is parked
                    // unless its state is already 5. This step also resets the process timer and
                    // registers both 81 and 84.
                    if (myGridSupportState != 5)
                        cmd.Enqueue(()=>{toUse.resetProcessTimer();toUse.resetPossibleAnswers();toUse.addPossibleAnswer(81);toUse.addPossibleAnswer(84);setGridPosition(15);});
                }
            } 
            if (parkCompressionBefore && myTableCalibration.compressionCalibration.CompressionEnabled)
            {
                // The compression is parked with a press, release, press, release pattern. Each
                // press waits up to 7000 ms and the release between them waits up to 1000 ms.
                cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(12);toUse.startProcessTimeout(7000);myProtocol.compressionUpPressed(true);});
                cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(12);toUse.startProcessTimeout(1000);myProtocol.compressionUpPressed(false);});
                cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(12);toUse.startProcessTimeout(7000);myProtocol.compressionUpPressed(true);});
                // The final release registers no answer and calls next() itself, so the queue goes
                // on without waiting.
                cmd.Enqueue(()=>{toUse.resetPossibleAnswers();myProtocol.compressionUpPressed(false);toUse.next();});
            }
            if (parkDetectorBefore)
            {
                // On type 3 the detector is moved only from position 0, with its orientation set
                // to 1 if needed. On type 2 the cassette is handled only from position 0.
                if (myApp.settings.MachineType == 3 && myDetectorInformation.position == 0)
                {
                    cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(90);setDetectorPosition(1);});
                    if (myDetectorInformation.orientation != 1)
                        cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(85);setDetectorOrientation(1);});
                }
                else if (myApp.settings.MachineType == 2 && myCassetteInformation.cassettePosition == 0)
                    cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(88);sendSFDInformation(null, null, 2);});
            }
            cmd.Enqueue(() =>
            {
                // The move is built into a fresh PlatinumProcess with sender 0 and no workspace
                // correction, and runs as an inner process whose parent is toUse.
                PlatinumProcess process = new PlatinumProcess(false);
                Queue<PlatinumProcess.Execute> cmdCL = new Queue<PlatinumProcess.Execute>();
                cmdCL = completeSetPositionProcess(cmdCL, set, 0, process, false);
                myProcessManager.executeInnerProcess(cmdCL, process, "loadTablePresetAutomatically - inner process", toUse, false, process.getEndProcess());
            });
            // Settle wait after the move: 3000 ms when the alignment is switching, 1000 ms
            // otherwise.
            cmd.Enqueue(()=>{toUse.resetPossibleAnswers();toUse.addPossibleAnswer(12);
                if (trackingSwitch)
                    toUse.startProcessTimeout(3000);
                else
                    toUse.startProcessTimeout(1000);
                
            });

            cmd.Enqueue(() =>
            {
                toUse.endOfProcess(false);
            });

            // This replaces any earlier nextProcessEnd on toUse. When the process ends, cancelled
            // or not, empty jog commands are sent.
            toUse.nextProcessEnd = (bool cancelled) =>
            {
                myProtocol.sendJogMovementsPacket(ProtocolImplementation.getEmptyJogsCommands());
            };

            // The caller executes the queue. Conditions such as the mover status and grid state
            // were read at build time, not at execution time.
            return cmd;
        }

        /// <summary>
        /// Builds the APR steps in this order: collimator, filter, grid, then table axes. sender
        /// and withWorkspaceCorrection are passed through to the motion or error path.
        /// </summary>
        Queue<PlatinumProcess.Execute> getAPRProcess(AxisPositions[] set, int? collimatorFilter, bool? gridIsNeeded, int sender, PlatinumProcess toUse, bool withWorkspaceCorrection)
        {
            HashSet<AxisPositions> filteredSet = new HashSet<AxisPositions>();
            HashSet<AxisPositions> collimator = new HashSet<AxisPositions>();
            foreach (AxisPositions axe in set)
            {
                // Codes 9 and 10 are collimator axes and are sent together in one
                // setCollimatorPosition call. Every other code goes through filterTableAPR.
                if (axe.IHMhCode == 9 || axe.IHMhCode == 10)
                    collimator.Add(axe);
                else
                    filteredSet.Add(axe);
            }
            Queue<PlatinumProcess.Execute> cmd = new Queue<PlatinumProcess.Execute>();
            if (collimator.Count() > 0)
            {
                cmd.Enqueue(() =>
                {
                    toUse.resetPossibleAnswers(); 
                    toUse.addPossibleAnswer(0);
                    // The collimator step registers answer 0 and sets no timeout.
                    setCollimatorPosition(collimator.ToArray());
                });
            }
            if (collimatorFilter != null)
            {
                cmd.Enqueue(()=>{
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer(61);
                    toUse.addPossibleAnswer(12);
                    toUse.startProcessTimeout(3000);
                    // The filter value is captured by the closure and cast at execution time. The
                    // step accepts answer 61 or 12 within 3000 ms.
                    setCollimatorFilter((int)collimatorFilter);
                });
            }
            // The grid step, if any, is queued after the collimator steps and before any table
            // motion.
            addGridParkPreset(gridIsNeeded, toUse, ref cmd);
            AxisPositions[] associatedSet = filteredSet.ToArray();
            // Validation runs now, not when the queue executes. Its error and modification events
            // fire during building, and it may rewrite or drop entries in associatedSet.
            bool reussite = filterTableAPR(ref associatedSet);
            if (reussite)
                cmd = completeSetPositionProcess(cmd, associatedSet, sender, toUse, withWorkspaceCorrection);
            else
                cmd.Enqueue(() =>
                {
                    // On a rejected preset, the queue holds only the collimator, filter and grid
                    // steps followed by this error step. cancelled is false, so
                    // TableAPRSucceeded(false) is raised.
                    setPositionError(sender, false, withWorkspaceCorrection, toUse);
                });
            return cmd;
        }
        private void addGridParkPreset(bool? gridIsNeeded, PlatinumProcess toUse, ref Queue<PlatinumProcess.Execute> cmd)
        {
            // A step is added only when a grid requirement is given, the machine uses conventional
            // support or is type 2, and the state disagrees with the need (state 4 is treated as
            // in place). Example: gridIsNeeded true with state 5 queues setGridPosition(14); false
            // with state 4 queues setGridPosition(15).
            if (gridIsNeeded != null && (Convert.ToBoolean(myApp.settings.usesConventionalGridSupport) || myApp.settings.MachineType == 2) && ((!Convert.ToBoolean(gridIsNeeded) && myGridSupportState == 4) || (Convert.ToBoolean(gridIsNeeded) && myGridSupportState != 4)))
            {
                cmd.Enqueue(() =>
                {
                    toUse.resetProcessTimer();
                    toUse.resetPossibleAnswers();
                    toUse.addPossibleAnswer(1);
                    toUse.addPossibleAnswer(23);
                    if (!Convert.ToBoolean(gridIsNeeded))
                        setGridPosition(15);
                    else
                        setGridPosition(14);
                });
            }
        }
        /// <summary>
        /// Linear scan that compares only IHMhCode.
        /// </summary>
        public static Boolean containsHCode(HashSet<AxisPositions> set, ushort h)
        {
            foreach (AxisPositions axPos in set)
            {
                if (axPos.IHMhCode == h)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Removes at most one entry per call: the last match the enumeration meets. It returns
        /// true only if something was removed, which callers use to detect a change.
        /// </summary>
        private static Boolean removeIfContains(ref HashSet<AxisPositions> set, ushort h)
        {
            AxisPositions toRemove = null;
            foreach (AxisPositions axPos in set)
            {
                if (axPos.IHMhCode == h)
                {
                    toRemove = axPos;
                }
            }
            if (toRemove != null)
            {
                set.Remove(toRemove);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first entry with the code, or null if none matches.
        /// </summary>
        private static AxisPositions extractAxisPositions(HashSet<AxisPositions> set, ushort h)
        {
            foreach (AxisPositions axPos in set)
            {
                if (axPos.IHMhCode == h)
                    return axPos;
            }
            return null;
        }

        /// <summary>
        /// returns the table mode value.
        /// </summary>
        /// <returns>The table mode matching the current mover status and the table alignment, or null if unknown.
        /// If isTableAligned and currentMoverStatus says it's MANUAL HORIZONTAL, returns MANUAL so the arrows move the table.</returns>
        public int? getCurrentTableMode()
        {
            // Status 8 maps to 4 regardless of alignment. Any other combination, for example
            // status 5 with an unaligned table, falls through to null.
            if (currentMoverStatus != null && isTableAligned != null)
            {
                # region manual commands depending on table state
                if (currentMoverStatus == 4 && Convert.ToBoolean(isTableAligned))//Manual horizontale
                    return 0;
                else if (currentMoverStatus == 5 && Convert.ToBoolean(isTableAligned))//Transversal
                    return 3;
                else if (currentMoverStatus == 6 && Convert.ToBoolean(isTableAligned))//Longitudinal
                    return 2;
                else if (currentMoverStatus == 9 && Convert.ToBoolean(isTableAligned))//Montée
                    return 5;
                else if (currentMoverStatus == 10 && Convert.ToBoolean(isTableAligned))//Descente
                    return 6;
                else if (currentMoverStatus == 8)//Verticale
                    return 4;
                else if (currentMoverStatus == 4 && !Convert.ToBoolean(isTableAligned))//Manual Vertical
                    return 1;
                #endregion
            }
            return null;
        }
        /// <summary>
        /// Validates the preset against the calibration, clamps or adjusts some axes, and strips
        /// the codes not handled as table motion. Returns false if any checked axis is out of
        /// range. The set is replaced through ref, and axis objects are modified in place.
        /// </summary>
        private bool filterTableAPR(ref AxisPositions[] set)
        {
            bool reussite = true;
            bool modify = false;

            // A null or empty set fails without raising any event. A null calibration leaves the
            // set unchanged and returns true.
            if (set == null || set.Count() == 0)
                reussite = false;
            else if (myTableCalibration != null)
            {
                App app = (App)(App.Current);
                LanguageSettings langue = app.myLanguageSettings;

                HashSet<AxisPositions> set1 = new HashSet<AxisPositions>(set);

                #region Gestion du gotoMag : transformation du zoomPosition en hauteur-géo et distance-à-la-source
                // A code 13 zoom entry replaces codes 4, 5, 6 and 7. Code 4 becomes 0 (0.1 mm),
                // code 5 becomes 0 (0.1 degree), code 6 takes the zoom value and unit, and code 13
                // is then removed.
                if (containsHCode(set1, 13))
                {
                    removeIfContains(ref set1, 6);
                    removeIfContains(ref set1, 5);
                    removeIfContains(ref set1, 4);
                    removeIfContains(ref set1, 7);
                    set1.Add(new AxisPositions(0d, Units.Instance._01mm, 4));
                    set1.Add(new AxisPositions(0d, Units.Instance._01degrees, 5));
                    // The zoom entry is read after the new entries are added but before code 13 is
                    // removed, so it is still found.
                    AxisPositions zoom = extractAxisPositions(set1, 13);
                    set1.Add(new AxisPositions(zoom.axisPosition, zoom.unit, 6));
                    removeIfContains(ref set1, 13);
                    set = set1.ToArray();

                    modify = true;
                }
                #endregion

                // reussite cannot be false at this point. The block always runs once the
                // calibration is present.
                if (reussite)
                {
                    double? offset_mm = null;
                    double? xValue = null;
                    double? rotationDegre = null;
                    bool rotationDegre_null = false;
                    #region filtrage du mouvement en fonction des valeurs acceptées et calcul des nouvelles valeurs calculées
                    // One shared, non-resettable error object is raised once for each failing
                    // axis. The loop does not stop, so several axes can each raise an event.
                    ErrorInformation erreur = new ErrorInformation();
                    erreur.resettable = false;
                    erreur.errorMessage = langue.traductions.outOfRangeTableError;
                    foreach (AxisPositions axPos in set)
                    {
                        if (axPos.IHMhCode == 3)
                        {
                            // A result of 3 from isPossibleToSetPosition is treated as in range.
                            // Any other result rejects the preset.
                            if (isPossibleToSetPosition(axPos, myTableCalibration.tiltingCalibration.minPosition, myTableCalibration.tiltingCalibration.maxPosition) != 3)
                            {
                                tableErrorReceived(this, new ObjectEventArgs<ErrorInformation>(erreur));
                                reussite = false;
                            }
                        }
                        else if (axPos.IHMhCode == 2)
                        {
                            if (isPossibleToSetPosition(axPos, myTableCalibration.lifterCalibration.referenceMinPosition, myTableCalibration.lifterCalibration.maxPosition) != 3)
                            {
                                tableErrorReceived(this, new ObjectEventArgs<ErrorInformation>(erreur));
                                reussite = false;
                            }
                        }
                        else if (axPos.IHMhCode == 0)
                        {
                            // Without a longitudinal axis, code 0 is not checked here and is
                            // removed further down.
                            if (Convert.ToBoolean(myApp.settings.hasLongitudinal))
                            {
                                if (isPossibleToSetPosition(axPos, myTableCalibration.panelHFCalibration.minPosition, myTableCalibration.panelHFCalibration.maxPosition) != 3)
                                {
                                    tableErrorReceived(this, new ObjectEventArgs<ErrorInformation>(erreur));
                                    reussite = false;
                                }
                            }
                        }
                        else if (axPos.IHMhCode == 1)
                        {
                            // The lower bound is the measured center minimum with its sign
                            // flipped, built on a new UnitValue. The upper bound is the measured
                            // center maximum.
                            UnitValue oldMin = new UnitValue(myTableCalibration.panelIOCalibration.centerMinMeasuredPosition);
                            oldMin.axisPosition = -oldMin.axisPosition;                                                                   
                            // Codes 1 and 6 are not rejected when out of range. The value from
                            // checkTableCalibrationValue is written back into the axis, which is
                            // then reported through TableAPRModified.
                            double newMin = checkTableCalibrationValue(axPos, oldMin, myTableCalibration.panelIOCalibration.centerMaxMeasuredPosition);
                            if (axPos.axisPosition != newMin)
                            {
                                axPos.axisPosition = newMin;
                                modify = true;
                            }
                            else
                            {
                                // same position: do nothing
                            }
                        }
                        else if (axPos.IHMhCode == 4)
                        {
                            if (isPossibleToSetPosition(axPos, myTableCalibration.columnCalibration.minPosition, myTableCalibration.columnCalibration.maxPosition) == 3)
                            {
                                // xValue is the position divided by its unit's multiply factor. It
                                // feeds the angle correction below only when the column check
                                // passes.
                                xValue = axPos.axisPosition / axPos.unit.myMultiplyFactor;
                            }
                            else
                            {
                                tableErrorReceived(this, new ObjectEventArgs<ErrorInformation>(erreur));
                                reussite = false;
                            }
                        }
                        else if (axPos.IHMhCode == 6)
                        {
                            double newValue = checkTableCalibrationValue(axPos, myTableCalibration.sidCalibration.minPosition, myTableCalibration.sidCalibration.maxPosition);
                            // offset_mm is derived from the value after
                            // checkTableCalibrationValue, so the correction uses the adjusted
                            // distance.
                            offset_mm = newValue / axPos.unit.myMultiplyFactor;
                            if (axPos.axisPosition != newValue)
                            {
                                axPos.axisPosition = newValue;
                                modify = true;
                            }
                            else
                            {
                                // same position: do nothing
                            }
                        }
                        else if (axPos.IHMhCode == 5)
                        {
                            if (isPossibleToSetPosition(axPos, myTableCalibration.tubeCalibration.minPosition, myTableCalibration.tubeCalibration.maxPosition) == 3)
                                rotationDegre = axPos.axisPosition / axPos.unit.myMultiplyFactor;
                            else
                            {
                                tableErrorReceived(this, new ObjectEventArgs<ErrorInformation>(erreur));
                                reussite = false;
                            }
                        }
                        else if (axPos.IHMhCode == 16)
                        {
                            // A code 16 value of 0 disables the angle correction below, even if
                            // every other input is present.
                            rotationDegre_null = axPos.axisPosition == 0;
                        }
                    }
                    #endregion

                    #region séparation des mouvements calculés et non calculés
                    // The set is rebuilt from the current array, so the code 13 replacement and
                    // the in-place edits carry over. Codes 11, 9 and 10 are dropped from the
                    // result.
                    set1 = new HashSet<AxisPositions>(set);
                    removeIfContains(ref set1, 11);
                    removeIfContains(ref set1, 9);
                    removeIfContains(ref set1, 10);
                    if (!Convert.ToBoolean(myApp.settings.hasLongitudinal))
                    {
                        // Dropping code 0 counts as a modification, so TableAPRModified can report
                        // it.
                        if (removeIfContains(ref set1, 0))
                            modify = true;
                    }

                    set = set1.ToArray();
                    #endregion

                    #region calcul des valeurs ajustées à grand-angle-z
                    // The correction needs success, no zero code 16, and values from codes 5, 6
                    // and 4. If any of these is missing, code 6 is left as validated.
                    if (reussite && !rotationDegre_null && rotationDegre != null && offset_mm != null && xValue != null)
                    {
                        double offset = Convert.ToDouble(offset_mm);
                        double x = Convert.ToDouble(xValue);
                        double angle = Convert.ToDouble(rotationDegre);
                        double? zValue = null;
                        // z is x shifted by offset times tan(|angle|): subtracted for negative
                        // angles, added for positive ones. An angle of exactly 0 leaves zValue
                        // null and skips the correction.
                        if (angle < 0)
                            zValue = x - offset * Math.Tan(PlatinumTools.degreesToRadians((Math.Abs(angle))));
                        else if (angle > 0)
                            zValue = x + offset * Math.Tan(PlatinumTools.degreesToRadians((Math.Abs(angle))));

                        if (zValue != null)
                        {
                            // The panel limits are converted with their own multiply factors, in
                            // the same way as x and the offset.
                            double maxPanelHF = myTableCalibration.flatPanelCalibration.maxPosition.axisPosition / myTableCalibration.flatPanelCalibration.maxPosition.unit.myMultiplyFactor;
                            double minPanelHF = myTableCalibration.flatPanelCalibration.minPosition.axisPosition / myTableCalibration.flatPanelCalibration.minPosition.unit.myMultiplyFactor;
                            // Example: x = 100, offset = 200, angle = 45 (tan 1) gives z = 300.
                            // With maxPanelHF = 250 the offset becomes (250 − 100) / 1 − 1 = 149,
                            // written to code 6 in mm.
                            if (zValue > 0 && zValue > maxPanelHF)
                            {
                                double newOffset;
                                if (angle > 0)
                                {
                                    newOffset = (maxPanelHF - x) / Math.Tan(PlatinumTools.degreesToRadians((Math.Abs(angle))));
                                    // arrondi au calibre inférieur.
                                    newOffset--;
                                }
                                else
                                {
                                    // For a negative angle the difference is reversed and the
                                    // offset is raised by one instead of lowered.
                                    newOffset = (x - maxPanelHF) / Math.Tan(PlatinumTools.degreesToRadians((Math.Abs(angle))));
                                    newOffset++;
                                }
                                // arrondi au calibre de l'offset
                                newOffset = Math.Round(newOffset);
                                // Only the first code 6 entry is rewritten, and its unit is
                                // switched to mm to match the value just computed.
                                foreach (AxisPositions ax in set)
                                {
                                    if (ax.IHMhCode == 6)
                                    {
                                        ax.axisPosition = newOffset;
                                        ax.unit = Units.Instance.mm;
                                        break;
                                    }
                                }
                                modify = true;
                            }
                            else if (zValue < minPanelHF)
                            {
                                // Mirror case for the lower limit. Here the negative angle
                                // subtracts one and the positive angle adds one.
                                double newOffset;
                                if (angle < 0)
                                {
                                    newOffset = (x - minPanelHF) / Math.Tan(PlatinumTools.degreesToRadians((Math.Abs(angle))));
                                    // arrondi au calibre inférieur.
                                    newOffset--;
                                }
                                else
                                {
                                    newOffset = (minPanelHF - x) / Math.Tan(PlatinumTools.degreesToRadians((Math.Abs(angle))));
                                    newOffset++;
                                }
                                // arrondi au calibre de l'offset
                                newOffset = Math.Round(newOffset);
                                foreach (AxisPositions ax in set)
                                {
                                    if (ax.IHMhCode == 6)
                                    {
                                        ax.axisPosition = newOffset;
                                        ax.unit = Units.Instance.mm;
                                        break;
                                    }
                                }
                                modify = true;
                            }
                        }
                    }
                    #endregion
                }
            }
            // TableAPRModified is raised only if some value was altered or dropped and the whole set is still
            // accepted.
            if (modify)
            {
                // A rejected preset never raises TableAPRModified, even if it was altered before
                // the failure.
                if (reussite && TableAPRModified != null)
                    TableAPRModified(this, new System.EventArgs());
            }
            return reussite;
        }
        /// <summary>
        /// Reports a failed or cancelled set-position as a two-step inner process under
        /// parentProcess. The first step raises the local event; the second notifies the external
        /// protocols, feeds an answer to the process manager and ends the process.
        /// </summary>
        private void setPositionError(int sender, bool cancelled, bool withWorkspaceCorrection, PlatinumProcess parentProcess)
        {
            PlatinumProcess process = new PlatinumProcess(false);
            Queue<PlatinumProcess.Execute> cmd = new Queue<PlatinumProcess.Execute>();
            cmd.Enqueue(()=>{
                process.resetPossibleAnswers();
                // With workspace correction, the first step registers answer 105 and does not call
                // next(), so it waits for that answer. Without it, the step advances immediately.
                if (withWorkspaceCorrection)
                    process.addPossibleAnswer(105);
                if (cancelled)
                {
                    if (TableAPRCancelled != null)
                        TableAPRCancelled(this, new System.EventArgs());
                }
                else if (TableAPRSucceeded != null)
                    TableAPRSucceeded(this, new BoolEventArgs(false));
                if (!withWorkspaceCorrection)
                    process.next();
            });
            cmd.Enqueue(()=>{
                process.resetPossibleAnswers();
                
                // A pending stitching wait is cleared here and reported as a failure to the BELVEVEX
                // side, even when the sender is not 1.
                if (sender == 1 || BELVEVEXWaitsForStitchingPositionLoaded)
                {
                    BELVEVEXWaitsForStitchingPositionLoaded = false;
                    // The BELVEVEX result is sent only when a packet may be initiated and the
                    // protocol object exists. The wait flag is cleared either way.
                    if (isAllowedToInitiateBELVEVEXPacket() && myBELVEVEXProtocol != null)
                        myBELVEVEXProtocol.sendSetPositionResult(false);
                }
                else if (sender == 3)
                {
                    // Sender 3 reports through the Rennoto protocol instead, under the same kind
                    // of permission and null check.
                    if (isAllowedToInitiateWSPacket() && myRennotoProtocol != null)
                        myRennotoProtocol.sendSetPositionResult(true, null);
                }
                // Answer 36 is fed for a cancellation and 25 for a failure, so that waiting
                // processes receive the outcome.
                if (cancelled)
                    myProcessManager.newAnswerReceived(36, true);
                else
                    myProcessManager.newAnswerReceived(25, true);
                process.endOfProcess(true);
            });
            // The inner process starts at once under parentProcess, rather than being returned as
            // a queue like the builders above.
            myProcessManager.executeInnerProcess(cmd, process, "completeSetPositionProcess - setPositionError inner process", parentProcess, false, process.getEndProcess(), false);
        }
        public void cancelTablePreset()
        {
            // The interrupt only happens while a preset is loading and a set-position process
            // exists; otherwise the call does nothing.
            if (currentSetPositionProcess != null && isLoadingTableAPR)
                currentSetPositionProcess.interruptProcess();
        }
    }
}
