/*
 * Builds fixed code tables for units, axis alignments, languages and axis codes, declares the
 * event signatures TableService publishes, and tracks the latest position of each table axis as
 * position packets arrive. tablePositionReceived merges an incoming set of axis readings into
 * myLastTablePositions under a static lock. When the APR test status is not 1, it then compares
 * those readings with saved snapshots through checkDidntMove and checkIfStopped, which report
 * numbered answers to myProcessManager. Finally it raises TableAxisMoved and, on a real change,
 * notifies myBELVEVEXProtocol. The classes after TableService are small data holders used by these
 * events.
 */
using System;
using System.Collections.Generic;
using System.Management;
using MathNet.Numerics.Statistics;

namespace PlatinumView
{
    public partial class TableService
    {
        #region Get_Static_Settings
        /// <summary>
        /// UNité de mesure de la table
        /// </summary>
        public static CalibUnits getUnits()
        {
            // Each call builds a new CalibUnits, so a caller that changes a field does not affect
            // later callers; the other get* factories below work the same way.
            CalibUnits temp = new CalibUnits();
            temp.centimeters = 1;
            temp.inches = 2;
            return temp;
        }
        /// <summary>
        /// The enum containing the different axis aligments
        /// </summary>
        public static AxisAlignments getAxisAlignments()
        {
            // The values are codes shared with the code that reads them; they are returned as set
            // here and are not derived from anything.
            AxisAlignments temp = new AxisAlignments();
            temp.direct = 4;
            temp.normal = 1;
            temp.panelAlign = 3;
            temp.tiltingAlign = 2;
            temp.stitching = 9;
            return temp;
        }

        public static Languages getLanguages()
        {
            Languages temp = new Languages();
            temp.italian = 1;
            temp.french = 2;
            return temp;
        }
        /// <summary>
        /// The code for all Axis
        /// </summary>
        public static Axis getAxis()
        {
            // Each axis gets a distinct code from 0 to 16. tablePositionReceived matches incoming
            // IHMhCode values against these, and SID (6) and realSID (13) are kept as separate
            // axes.
            Axis temp = new Axis();
            temp.collimatorCross = 9;
            temp.collimatorIris = 11;
            temp.collimatorLong = 10;
            temp.column = 4;
            temp.compressor = 8;
            temp.compressorStraingage = 12;
            temp.lifter = 2;
            temp.longitudinalPanel = 0;
            temp.sfd = 7;
            temp.SID = 6;
            temp.tilting = 3;
            temp.transversalPanel = 1;
            temp.tube = 5;
            temp.realSID = 13;
            temp.gridInsert = 15;
            temp.gridExtract = 14;
            temp.TrackingEnabled = 16;
 
            return temp;
        }
        #endregion
        #region Delegates_And_Events

        /// <summary>
        /// Every handler takes the sender plus an args object carrying the payload (bool, int,
        /// string, a HashSet of axis positions or a typed object). Subscribers must match these
        /// exact signatures.
        /// </summary>
        public delegate void MovementsInhibitedHandler(object sender, ObjectEventArgs<MovementsForbidden> e);
        public delegate void TableAPRSucceededHandler(object sender, BoolEventArgs e);
        public delegate void TableAPRCancelledHandler(object sender, EventArgs e);
        public delegate void TableAPRModifiedHandler(object sender, EventArgs e);
        public delegate void TableAckReceivedHandler(object sender, EventArgs e);
        public delegate void ServiceKeyHandler(object sender, BoolEventArgs e);
        public delegate void CollimatorAutoModeHandler(object sender, BoolEventArgs e);
        public delegate void CollimatorAutoKeyModeHandler(object sender, BoolEventArgs e);
        public delegate void CollimatorLightEventHandler(object sender, BoolEventArgs e);
        public delegate void CollimatorFilterChangedHandler(object sender, IntEventArgs e);
        public delegate void DirectModeInputActivatedHandler(object sender, BoolEventArgs e);
        public delegate void SwitchToDirectModeHandler(object sender, EventArgs e);
        public delegate void UROPresetFailedHandler(object sender, EventArgs e);
        public delegate void SocketIsOpeningHandler(object sender, EventArgs e);
        public delegate void socketConnexionEstablishedHandler(object sender, EventArgs e);
        public delegate void socketConnexionFailedHandler(object sender, BoolEventArgs e);
        public delegate void ADCValuesReceivedHandler(object sender, HashSetArgs<AxisPositions> e);
        public delegate void TableErrorHandler(object sender, StringEventArgs e);
        public delegate void TableWarningHandler(object sender, StringEventArgs e);
        public delegate void UnresettableErrorHandler(object sender, StringEventArgs e);
        public delegate void TableAnsweredHandler(object sender, BoolEventArgs e);
        public delegate void calibrationModeSetHandler(object sender, BoolEventArgs e);
        public delegate void calibrationParametersSetHandler(object sender, BoolEventArgs e);
        public delegate void currentCalibrationParametersHandler(object sender, ObjectEventArgs<TableCalibration> e);
        public delegate void APRSentToTableHandler(object sender, ObjectEventArgs<AxisPositions[]> e);
        public delegate void ImageFlipChangedHandler(object sender, ObjectEventArgs<ImageFlips> e);
        /// <summary>
        /// Private and parameterless, so unlike the public handlers it carries no sender or args.
        /// </summary>
        delegate void Refresh();
        public delegate void BELVEVEXStartsStitchingHandler(object sender, ObjectEventArgs<BELVEVEXStitching> e);
        public delegate void BELVEVEXIsReadyForNextStitchingStepHandler(object sender, EventArgs e);
        public delegate void TomographyEndedHandler(object sender, EventArgs e);
        public delegate void TomographyExamStartedHandler(object sender, EventArgs e);
        public delegate void TomographyInformationReceivedHandler(object sender, ObjectEventArgs<TomographyInformation> e);
        public delegate void ProcessInterruptionHandler(object sender, EventArgs e);
        public delegate void TestAPRStatusMessageHandler(object sender, StringEventArgs e);
        public delegate void TestAPRErrorReceivedHandler(object sender, StringEventArgs e);
        public delegate void APRTestStatusEventHandler(object sender,IntEventArgs e);
        public delegate void UnableDownloadingMetadataHandler(object sender, StringEventArgs e);        
        public delegate void ProcessingTomosynthesisHandler(object sender, EventArgs e);
        public delegate void CassetteInformationReceivedHandler(object sender, ObjectEventArgs<CassetteInformation> e);
        public delegate void DetectorSupportPresenceChangedHandler(object sender, BoolEventArgs e);
        public delegate void DetectorSupportOrientationChangedHandler(object sender, IntEventArgs e);
        public delegate void DetectorSupportPositionChangedHandler(object sender, IntEventArgs e);
        public delegate void ContextLoadedEventHandler(object sender, ObjectEventArgs<ImagerExamID> e);
        public delegate void NewPatientProcessedHandler(object sender, EventArgs e);
        public delegate void InformationPacketReceivedHandler(object sender, ObjectEventArgs<TableInformation> e);
        public delegate void ServiceSubscriptionOKHandler(object sender, EventArgs e);
        public delegate void TomographyNewExamAvailableHandler(object sender, EventArgs e);
        public delegate void MovePressedEventHandler(object sender, BoolEventArgs e);
        public delegate void ScopyPressedHandler(object sender, BoolEventArgs e);
        public delegate void PrepPressedHandler(object sender, BoolEventArgs e);
        public delegate void MicroPressedHandler(object sender, BoolEventArgs e);
        /// <summary>
        /// Unlike the other handlers, this one takes a third bool after the args, so it cannot be
        /// used where a two-argument (sender, args) handler is expected.
        /// </summary>
        public delegate void WaitingForMovePressedHandler(object sender, BoolEventArgs e, bool concernsAlignment);
        public delegate void tablePositionReachedHandler(object sender, EventArgs e);
        public delegate void tableAlignedHandler(object sender, BoolEventArgs e);
        public delegate void JoysticksReleasedHandler(object sender, EventArgs e);
        public delegate void radReleasedHandler(object sender, EventArgs e);
        public delegate void tableAxisMovedHandler(object sender, HashSetArgs<AxisPositions> e);
        public delegate void EmergencyButtonStateHandler(object sender, BoolEventArgs e);
        public delegate void LoadingAPRHandler(object sender, BoolEventArgs e);
        public delegate void UnsetCalibrationModeHandler(object sender, BoolEventArgs e);
        public delegate void WorkstationInformationPacketReceivedHandler(object sender, ObjectEventArgs<WorkstationRevisions> e);
        public delegate void AlignmentSucceededHandler(object sender, BoolEventArgs e);
        public delegate void NewAssignedActionHandler(object sender, ObjectEventArgs<ActionAssigned> e);
        public delegate void MoverStatusReceivedHandler(object sender, IntEventArgs e);
        public delegate void RestoreWSAPRHandler(object sender, ObjectEventArgs<TableConfiguration> e);
        public delegate void RestoreWSProtocolHandler(object sender, ObjectEventArgs<RequiredProtocol> e);
        public delegate void WorkstationLoadingCancelledHandler(object sender, EventArgs e);
        public delegate void RestoreCMTAPRHandler(object sender, ObjectEventArgs<CMTAPR> e);
        public delegate void GridStatusEventHandler(object sender, ObjectEventArgs<GridStatus> e);
        public delegate void BELVEVEXSocketConnexionEstablishedHandler(object sender, EventArgs e);
        public delegate void BELVEVEXSocketConnexionFailedHandler(object sender, BoolEventArgs e);
        public delegate void BELVEVEXSocketIsOpeningHandler(object sender, EventArgs e);
        public delegate void BELVEVEXAbortsStitchingHandler(object sender, ObjectEventArgs<ImagerExamContext> e);
        public delegate void ImagerTypeReceivedHandler(object sender, IntEventArgs e);
        public delegate void UsesWirelessDetectorHandler(object sender, BoolEventArgs e);
        public delegate void AgeingTestCycleEndHandler(object sender, EventArgs e);
        #endregion

        /// <summary>
        /// Static, so one lock is shared by every TableService instance. It serialises the merge of
        /// incoming readings into myLastTablePositions when packets arrive from more than one
        /// thread.
        /// </summary>
        private static object CurrentPositionsLock = new object();
      
        /// <summary>
        /// pour savoir si on a bougé les moteurs
        /// </summary>
        private void tablePositionReceived(Object sender, HashSetArgs<AxisPositions> ca, bool getAnswer)
        {
            // The same set is later passed unchanged to TableAxisMoved, so subscribers receive the
            // raw incoming readings, not the merged snapshot.
            HashSet<AxisPositions> lastPositions = ca.myParam;
            bool hasChanged = false;
            // getAxis builds a fresh code table on every packet; only its values are compared.
            Axis axis = getAxis();
            lock (CurrentPositionsLock)
            {
                // Each reading is matched to one field of myLastTablePositions by its code. Codes
                // with no branch here (compressorStraingage, gridExtract, gridInsert,
                // TrackingEnabled) are not stored, but they still reach TableAxisMoved in the raw
                // set.
                foreach (AxisPositions pos in lastPositions)
                {
                    if (pos.IHMhCode == axis.tilting)
                    {
                        // A field and its unit are overwritten only when the value differs, and
                        // that difference alone sets hasChanged. Tilting keeps the raw value
                        // without rounding.
                        if (myLastTablePositions.tilting.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.tilting.axisPosition = pos.axisPosition;
                            myLastTablePositions.tilting.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.lifter)
                    {
                        // The test compares the raw incoming value with the stored rounded one. A
                        // reading of 50.2 against a stored 50 counts as a change, sets hasChanged
                        // and writes 50 again.
                        if (myLastTablePositions.lifter.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            // Math.Round with no mode rounds to the nearest integer, with halves
                            // going to the even neighbour: 12.5 becomes 12 and 13.5 becomes 14.
                            myLastTablePositions.lifter.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.lifter.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.column)
                    {
                        if (myLastTablePositions.Column.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.Column.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.Column.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.longitudinalPanel)
                    {
                        if (myLastTablePositions.panelHF.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.panelHF.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.panelHF.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.sfd)
                    {
                        // The sfd code is stored in the flapPanel field.
                        if (myLastTablePositions.flapPanel.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.flapPanel.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.flapPanel.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.SID)
                    {
                        // The SID code is stored in the focal field, while the realSID code below
                        // goes to the SID field.
                        if (myLastTablePositions.focal.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.focal.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.focal.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.realSID)
                    {
                        if (myLastTablePositions.SID.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.SID.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.SID.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.transversalPanel)
                    {
                        if (myLastTablePositions.panelIO.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.panelIO.axisPosition = Math.Round(pos.axisPosition);
                            myLastTablePositions.panelIO.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.tube)
                    {
                        // Tube, compression force and the three collimator axes keep their raw
                        // values, so any difference at all counts as a change.
                        if (myLastTablePositions.tube.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.tube.axisPosition = pos.axisPosition;
                            myLastTablePositions.tube.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.compressor)
                    {
                        if (myLastTablePositions.compressionForce.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.compressionForce.axisPosition = pos.axisPosition;
                            myLastTablePositions.compressionForce.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.collimatorCross)
                    {
                        if (myLastTablePositions.ColCross.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.ColCross.axisPosition = pos.axisPosition;
                            myLastTablePositions.ColCross.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.collimatorLong)
                    {
                        if (myLastTablePositions.ColLong.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.ColLong.axisPosition = pos.axisPosition;
                            myLastTablePositions.ColLong.unit = pos.unit;
                        }
                    }
                    else if (pos.IHMhCode == axis.collimatorIris)
                    {
                        if (myLastTablePositions.ColIris.axisPosition != pos.axisPosition)
                        {
                            hasChanged = true;
                            myLastTablePositions.ColIris.axisPosition = pos.axisPosition;
                            myLastTablePositions.ColIris.unit = pos.unit;
                        }
                    }
                }
            }

            // The movement checks run only when myAPRTestStatus is not 1; in that state only the
            // change notification further down takes place.
            if (myAPRTestStatus != 1){
                if (watchForMovements)
                {
                    // Time is measured only when a packet arrives. The first packet at least 2
                    // seconds after initialTablePositions.myTime clears watchForMovements before
                    // the checks, so the seven checks run once per armed watch.
                    if (DateTime.Now.Subtract(initialTablePositions.myTime).TotalSeconds >= 2)
                    {
                        watchForMovements = false;
                        // Answers 98 to 104 report, one per axis, that the axis stayed within 1
                        // unit of its initial position. Six axes are measured in cm and the tube
                        // in degrees.
                        checkDidntMove(myLastTablePositions.Column, Units.Instance.cm, 1, initialTablePositions.myPositions.Column, 98);
                        checkDidntMove(myLastTablePositions.focal, Units.Instance.cm, 1, initialTablePositions.myPositions.focal, 99);
                        checkDidntMove(myLastTablePositions.lifter, Units.Instance.cm, 1, initialTablePositions.myPositions.lifter, 100);
                        checkDidntMove(myLastTablePositions.panelHF, Units.Instance.cm, 1, initialTablePositions.myPositions.panelHF, 101);
                        checkDidntMove(myLastTablePositions.panelIO, Units.Instance.cm, 1, initialTablePositions.myPositions.panelIO, 102);
                        checkDidntMove(myLastTablePositions.flapPanel, Units.Instance.cm, 1, initialTablePositions.myPositions.flapPanel, 103);
                        checkDidntMove(myLastTablePositions.tube, Units.Instance.degrees, 1, initialTablePositions.myPositions.tube, 104);
                    }
                }

                // Each axis keeps its own snapshot and watch flag through ref parameters, and
                // these persist between packets. Answers 91 to 97 report an axis that has held
                // still for 2 seconds.
                checkIfStopped(myLastTablePositions.Column, Units.Instance.cm, 1, ref lastMovedColumnPosition, ref watchColumn, 91, 2);
                checkIfStopped(myLastTablePositions.focal, Units.Instance.cm, 1, ref lastMovedFocalPosition, ref watchFocal, 92, 2);
                checkIfStopped(myLastTablePositions.lifter, Units.Instance.cm, 1, ref lastMovedLifterPosition, ref watchLifter, 93, 2);
                checkIfStopped(myLastTablePositions.panelHF, Units.Instance.cm, 1, ref lastMovedLongitudinalPanelPosition, ref watchLongitudinalPanel, 94, 2);
                checkIfStopped(myLastTablePositions.panelIO, Units.Instance.cm, 1, ref lastMovedTransversalPanelPosition, ref watchTransversalPanel, 95, 2);
                checkIfStopped(myLastTablePositions.flapPanel, Units.Instance.cm, 1, ref lastMovedFlatPanelPosition, ref watchFlatPanel, 96, 2);
                checkIfStopped(myLastTablePositions.tube, Units.Instance.degrees, 1, ref lastMovedTubePosition, ref watchTube, 97, 2);
            }
            // forceSendPositions raises TableAxisMoved on every packet even with no change, while
            // myBELVEVEXProtocol is told only on a real change, and only when isBELVEVEXReachable
            // returns true.
            if (hasChanged || forceSendPositions)
            {
                // The null test skips raising the event when no subscriber is attached.
                if (TableAxisMoved != null)
                {
                    TableAxisMoved(this, new HashSetArgs<AxisPositions>(lastPositions));
                }
                if (isBELVEVEXReachable())
                {
                    if (hasChanged)
                    {
                        // The BELVEVEX side receives the merged snapshot, not the raw incoming
                        // set.
                        myBELVEVEXProtocol.tablePositionChanged(myLastTablePositions);
                    }
                }
            }
        }
        /// <summary>
        /// Detects an axis that has stopped. The snapshot moves only when the position leaves the
        /// margin around it, and the answer fires once after the position has stayed within the
        /// margin for secondsBeforeFire. Example with margin 1 cm: saved 50.0 at t0; a reading of
        /// 50.6 leaves the snapshot in place; a reading at t0+2 s fires answer 91 and disarms the
        /// watch; a later reading of 52 takes a new snapshot and arms it again.
        /// </summary>
        private void checkIfStopped(AxisPositions lastAxisPosition, Unit destinationUnit, uint margin, ref AxisPositionInTime lastMovementSave, ref bool watchMovement, int answerToFire, ushort secondsBeforeFire)
        {
            double positionConverted = PlatinumTools.ConvertToUnit(lastAxisPosition, destinationUnit, 1);
            // On the first call for an axis, the current position and time become the snapshot and
            // the watch is armed, but nothing fires yet.
            if (lastMovementSave == null)
            {
                lastMovementSave = new AxisPositionInTime(lastAxisPosition, DateTime.Now);
                watchMovement = true;
            }else
            {
                double positionConvertedSave = PlatinumTools.ConvertToUnit(lastMovementSave.myAxis, destinationUnit, 1);
                // The comparison is made with the snapshot, not with the previous packet. Slow
                // drift that stays within the margin therefore never resets the timer.
                if (Math.Abs(positionConvertedSave - positionConverted) > Convert.ToDouble(margin))
                {
                    lastMovementSave = new AxisPositionInTime(lastAxisPosition, DateTime.Now);
                    watchMovement = true;
                }
                else
                {
                    // Time is measured only when packets arrive, so if no readings come in the
                    // answer is not sent.
                    if (DateTime.Now.Subtract(lastMovementSave.myTime).TotalSeconds >= Convert.ToDouble(secondsBeforeFire))
                    {
                        // The watch flag keeps the answer from repeating on every later packet
                        // while the axis stays still.
                        if (watchMovement)
                        {
                            watchMovement = false;
                            myProcessManager.newAnswerReceived(answerToFire, true);
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Fires answerToFire when the axis ended strictly within margin of initialPosition. With a
        /// margin of 1 cm, an initial position of 30.0 and a current one of 30.4, the difference is
        /// 0.4 &lt; 1, so the answer fires. A difference of exactly 1 does not fire.
        /// </summary>
        private void checkDidntMove(AxisPositions lastAxisPosition, Unit destinationUnit, uint margin, AxisPositions initialPosition, int answerToFire)
        {
            double positionConverted = PlatinumTools.ConvertToUnit(lastAxisPosition, destinationUnit, 1);
            double initialConverted = PlatinumTools.ConvertToUnit(initialPosition, destinationUnit, 1);
            if (Math.Abs(initialConverted - positionConverted) < Convert.ToDouble(margin))
            {
                myProcessManager.newAnswerReceived(answerToFire, true);
            }
        }

        private static object locker = new object();
        public string getThreadsID()
        {
          // Joins the thread IDs reported by the three protocol objects, one per line. If any of
          // these protocol fields is null, a NullReferenceException is thrown.
          return myProtocol.getThreadsID() + Environment.NewLine
            + myBELVEVEXProtocol.getThreadsID() + Environment.NewLine
            + myRennotoProtocol.getThreadsID();
        }

        public void forceSendingPositions(bool force)
        {
            // While the flag is true, tablePositionReceived raises TableAxisMoved for every
            // packet, changed or not.
            forceSendPositions = force;
        }
    }
    /// <summary>
    /// Holds the tomography scan settings as plain ints. The constructor assigns its arguments to
    /// the fields in the order they are listed.
    /// </summary>
    public class TomoSettings
    {
        public int nbSlices;
        public int scanAngle;
        public int scanSpeed;
        public int scanInterval;
        public int scanTOD;
        public int focalValue;
        public TomoSettings(int slices, int angle, int speed, int interval, int TOD, int focal)
        {
            nbSlices = slices;
            scanAngle = angle;
            scanSpeed = speed;
            scanInterval = interval;
            scanTOD = TOD;
            focalValue = focal;
        }
    }
    /// <summary>
    /// Pairs a table configuration with a flag saying whether a grid is needed;
    /// RestoreCMTAPRHandler events carry this type.
    /// </summary>
    public class CMTAPR
    {
        public TableConfiguration apr;
        public bool gridIsNeeded;
        public CMTAPR(TableConfiguration positions, bool gridNeeded)
        {
            apr = positions;
            gridIsNeeded = gridNeeded;
        }
    }
    public class DetectorInformation
    {
        /// <summary>
        /// Nullable fields: null means no value has been set, which is different from false or 0.
        /// </summary>
        public int? orientation = null;
        public bool? presence = null;
        public int? position = null;
        public DetectorInformation() { }
    }
    public class SquareField
    {
        public double longitudinalSize;
        public double transversalSize;
        public Unit unit;
        public SquareField(double longitudinal, double transversal, Unit unite)
        {
            // Only the unit is validated; either size may be negative or zero.
            if (unite == null)
                throw new Exception("Unable to create a SquareField object with null unit");
            longitudinalSize = longitudinal;
            transversalSize = transversal;
            unit = unite;
        }
    }
 
 
    /// <summary>
    /// One flag per movable part; true means the movement of that part is forbidden.
    /// </summary>
    public class MovementsForbidden
    {
        public bool longPanelForbidden;
        public bool transPanelForbidden;
        public bool lifterForbidden;
        public bool tiltingForbidden;
        public bool columnForbidden;
        public bool tubeForbidden;
        public bool focalForbidden;
        public bool colCrossForbidden;
        public bool colLongForbidden;
        public bool irisForbidden;
        public bool compressionForbidden;
        public bool detEjectForbidden;
        public bool detRotateForbidden;
        public bool gridEjectForbidden;
        public bool cassetteEjectForbidden;

        public MovementsForbidden() { }
        /// <summary>
        /// Copies all 15 flags, so the new object can be changed without affecting the source.
        /// </summary>
        public MovementsForbidden(MovementsForbidden copy) {
            longPanelForbidden = copy.longPanelForbidden;
            transPanelForbidden = copy.transPanelForbidden;
            lifterForbidden = copy.lifterForbidden;
            tiltingForbidden = copy.tiltingForbidden;
            columnForbidden = copy.columnForbidden;
            tubeForbidden = copy.tubeForbidden;
            focalForbidden = copy.focalForbidden;
            colCrossForbidden = copy.colCrossForbidden;
            colLongForbidden = copy.colLongForbidden;
            irisForbidden = copy.irisForbidden;
            compressionForbidden = copy.compressionForbidden;
            detEjectForbidden = copy.detEjectForbidden;
            detRotateForbidden = copy.detRotateForbidden;
            gridEjectForbidden = copy.gridEjectForbidden;
            cassetteEjectForbidden = copy.cassetteEjectForbidden;
        }
        /// <summary>
        /// Returns true only when all 15 flags are false.
        /// </summary>
        public bool forbidsNothing() {
            return !colCrossForbidden
                && !colLongForbidden
                && !columnForbidden
                && !compressionForbidden
                && !detEjectForbidden
                && !detRotateForbidden
                && !focalForbidden
                && !gridEjectForbidden
                && !irisForbidden
                && !lifterForbidden
                && !longPanelForbidden
                && !tiltingForbidden
                && !transPanelForbidden
                && !cassetteEjectForbidden
                && !tubeForbidden;
        }
        /// <summary>
        /// Compares all 15 flags. This is an overload, not an override of Object.Equals, so
        /// collections that use Equals(object) still compare references. A null argument throws a
        /// NullReferenceException.
        /// </summary>
        public bool Equals(MovementsForbidden obj)
        {
            return (colCrossForbidden == obj.colCrossForbidden
            && colLongForbidden == obj.colLongForbidden
            && columnForbidden == obj.columnForbidden
            && compressionForbidden == obj.compressionForbidden
            && detEjectForbidden == obj.detEjectForbidden
            && detRotateForbidden == obj.detRotateForbidden
            && focalForbidden == obj.focalForbidden
            && gridEjectForbidden == obj.gridEjectForbidden
            && cassetteEjectForbidden == obj.cassetteEjectForbidden
            && irisForbidden == obj.irisForbidden
            && lifterForbidden == obj.lifterForbidden
            && longPanelForbidden == obj.longPanelForbidden
            && tiltingForbidden == obj.tiltingForbidden
            && transPanelForbidden == obj.transPanelForbidden
            && tubeForbidden == obj.tubeForbidden);

        }
    }
}
