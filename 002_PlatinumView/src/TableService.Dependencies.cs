namespace PlatinumView
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;

///<summary>
/// A ViewModel is an abstract "model" of its related View object in terms of its data but also services availability. Our C.H.S.M. possesses such a component. 
///It provides easy-to-review & compatible ways to access to Its logic part from outside
///Also it permits to share contents easier between different applications (console, FMV...)
///</summary>

public partial class TableService
{
  /// <summary>
  /// Called when Database manager issues a "ServiceFindings" event; It is the only database dependency of point.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void widgetsDependance_BDDContent(object sender, EventArgs e)
  {
    try
    {
      // The database-changed notice goes to the workstation only when it is reachable and the
      // multiconsole mode is not 2. The tracking check below runs in every case.
      if (isWSReachable() && myRennotoProtocol != null && myApp.settings.multiconsoleMode != 2)
      {
        myRennotoProtocol.sendDatabaseChangedEvent(); //send database availability to workstation
      }

      // Re-evaluated on every database change because the exam contexts it reads come from the
      // database.
      sendTrackingForbidden();

    }
    catch (Exception error)
    {
      // Any failure is logged and swallowed so the database manager's event still completes for
      // other listeners.
      myLogs.addLogEntry("Unable to handle BDD update (table manager) - " + PlatinumTools.getEntireExceptionMessage(error),
          EventTypes.error);
    }
  }

  /// <summary>
  /// The function returns information about the current duct's workstation status.
  /// As we share our Service with all our local app, we share their status as well.
  /// </summary>
  /// <returns> Workstation subscription infos </returns>
  public WorkstationCommunicationInfos getWorkstationCommunicationStatus()
  {
    WorkstationCommunicationInfos result = new WorkstationCommunicationInfos();

    // The workstation type is taken from settings and is trusted only while the matching link is
    // initiated. A type with no live link is reported as 0 with both subscription sets null.
    if (myApp.settings.workstationType == 1 && isBELVEVEXHardwareConnectionInitiated())
    {
      // The live subscription collection is handed out as is, so a caller sees later changes made
      // by the protocol.
      result.myDuetSubscriptions = myBELVEVEXProtocol.mySubscriptions;
      result.myWorkstationSubscriptions = null;
      result.myWorkstationType = 1;
    }
    else if (myApp.settings.workstationType == 3 && isWSConnectionInitiated())
    {
      result.myDuetSubscriptions = null;
      result.myWorkstationSubscriptions = myRennotoProtocol.myForwardingInfos;
      result.myWorkstationType = 3;
    }
    else
    {
      result.myDuetSubscriptions = null;
      result.myWorkstationSubscriptions = null;
      result.myWorkstationType = 0;
    }
    return result;
  }

  /// <summary>
  /// Set workstation subscriptions from workstation info parameter
  /// </summary>
  /// <param name="infos"></param>
  public void setWorkstationSubscriptions(WorkstationCommunicationInfos infos)
  {
    // Subscriptions are applied only to the protocol matching the type carried by infos. A type
    // other than 1 or 3, or a null protocol, is ignored without notice.
    if (infos.myWorkstationType == 1 && myBELVEVEXProtocol != null)
    {
      myBELVEVEXProtocol.setSubscriptions(infos.myDuetSubscriptions);
    }
    else if (infos.myWorkstationType == 3 && myRennotoProtocol != null)
    {
      myRennotoProtocol.setSubscriptions(infos.myWorkstationSubscriptions);
    }
  }

  /// <summary>
  /// Called when the Correspondance Tables has a new refreshed version.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void widgetsDependance_CorrespondanceTables(object sender, EventArgs e)
  {
  }

  /// <summary>
  /// Send tracking forbidden if workstation reacheability is disabled
  /// </summary>
  private void sendTrackingForbidden()
  {
    try
    {
      // Nothing is sent until the correspondance tables are complete and a database connection
      // exists; until then the table keeps its previous tracking state.
      if (myProtocol != null && myCorrespondanceTables != null && myCorrespondanceTables.isComplete() && myConn != null)
      {
        ImagerExamContexts scopyContexts = myConn.getContextsByMode(1);
        ImagerExamContexts apContexts = myConn.getContextsByMode(0);

        // Tracking is allowed only when exactly one fluoroscopy context (mode 1) and exactly one
        // AP context (mode 0) exist and both IDs are among the workstations currently selectable.
        // Any other count, including zero, forbids it.
        bool workstationIsApp = (scopyContexts.Count() == 1 &&
            apContexts.Count() == 1 &&
            WorkstationID.Contains(myCorrespondanceTables.getCurrentSelectables().workstationsSelectables,
                scopyContexts.First().myID) &&
            WorkstationID.Contains(myCorrespondanceTables.getCurrentSelectables().workstationsSelectables,
                apContexts.First().myID));

        myProtocol.forbidTrackingSwitch(!workstationIsApp);
      }
    }
    catch (Exception error)
    {
      myLogs.addLogEntry("Could not send tracking forbidden : " + PlatinumTools.getEntireExceptionMessage(error), EventTypes.error);
      // Runs only when the try block threw, so myProtocol may be null here; this call is not
      // guarded and can throw out of the handler.
      myProtocol.forbidTrackingSwitch(false);
    }
  }


  private void widgetsDependance_Settings(object sender, EventArgs e)
  {
    // Any change to these table, mover or network settings restarts the main table communications.
    // oldSettings must still hold the previous values when this handler runs.
    bool mustRestart = (myApp.settings.moverIP != myApp.oldSettings.moverIP) ||
          (myApp.settings.TableAnticol != myApp.oldSettings.TableAnticol) ||
          (myApp.settings.flipMode != myApp.oldSettings.flipMode) ||
          (myApp.settings.defaultCollimatorFilter != myApp.oldSettings.defaultCollimatorFilter) ||
          (myApp.settings.MachineType != myApp.oldSettings.MachineType) ||
          (myApp.settings.CassetteAutoeject != myApp.oldSettings.CassetteAutoeject) ||
          (myApp.settings.TableRefresh != myApp.oldSettings.TableRefresh) ||
          (myApp.settings.LocalBindIP != myApp.oldSettings.LocalBindIP) ||
          (myApp.settings.LocalMoverPort != myApp.oldSettings.LocalMoverPort) ||
          (myApp.settings.port != myApp.oldSettings.port);

    if (mustRestart) {
      restartCommunications();
    }

    // These keys decide whether the BELVEVEX link is closed. It is only closed here, and reopening is
    // left to whatever connection handling picks it up.
    bool mustRestartBELVEVEX = (myApp.settings.workstationType != myApp.oldSettings.workstationType) ||
          (myApp.settings.LocalWorkstationBindIP != myApp.oldSettings.LocalWorkstationBindIP) ||
          (myApp.settings.LocalBindPort != myApp.oldSettings.LocalBindPort) ||
          (myApp.settings.belvevexIP != myApp.oldSettings.belvevexIP) ||
          (myApp.settings.belvevexPort != myApp.oldSettings.belvevexPort);

    if (mustRestartBELVEVEX) {
      myBELVEVEXProtocol.closeCommunications();
    }

    // The same five keys as the BELVEVEX test, so both workstation links close together. Changing
    // workstationType therefore drops the link that is no longer selected as well as the new one.
    bool mustRestartRennoTo = (myApp.settings.workstationType != myApp.oldSettings.workstationType) ||
          (myApp.settings.LocalWorkstationBindIP != myApp.oldSettings.LocalWorkstationBindIP) ||
          (myApp.settings.LocalBindPort != myApp.oldSettings.LocalBindPort) ||
          (myApp.settings.belvevexIP != myApp.oldSettings.belvevexIP) ||
          (myApp.settings.belvevexPort != myApp.oldSettings.belvevexPort);

    if (mustRestartRennoTo) {
      myRennotoProtocol.closeCommunications();
    }
  }

  /// <summary>
  /// Only called when instantiating all Service's widget/objects
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void widgetsDependance_InitInstanciations(object sender, EventArgs e)
  {
    // Each subscription below uses +=, so calling this handler twice attaches every handler twice
    // and each event then fires it twice.
    myLogs = Logs.Instance;
    myJoysticksManager = Joysticks.Instance;
    myCorrespondanceTables = CorrespondanceTables.Instance;
    // Must run before the database connection below, because opening it triggers
    // sendTrackingForbidden, which needs the correspondance tables.
    myCorrespondanceTables.CanFirePostExposureEvent += graphyExposureEnded;
    myCorrespondanceTables.RadioParametersUpdated += updateGeneratorExposureTime;

    myGeneratorManager = GeneratorService.Instance;
    myGeneratorManager.EventUpdateGeneratorStatus += updateGeneratorStatus;
    myGeneratorManager.GeneratorEnglishError += generatorIsInError;
    myGeneratorManager.LatchingErrorReset += latchingErrorIsReset;
    myGeneratorManager.GeneratorHardwareCommunicationsFailed +=
        generatorCommunicationsChanged;
    myGeneratorManager.GeneratorHardwareCommunicationsOpening +=
        generatorCommunicationsChanged;
    myGeneratorManager.GeneratorHardwareCommunicationsEstablished +=
        generatorCommunicationsChanged;
    myGeneratorManager.XRaysStarted += XRStarted;

    myProtocol = ProtocolImplementation.Instance;
    myProtocol.AckReceived += ackReceived;
    myProtocol.GetPositionsReceivedEvent +=
        tablePositionReceived;
    myProtocol.GetCollimatorPositionsReceivedEvent +=
        tablePositionReceived;
    myProtocol.TableAvailable += tableIsAvailable;
    myProtocol.TableAPRLoaded += tableAPRLoaded;
    myProtocol.PositionReached += tablePositionReached;
    myProtocol.TableAlignmentEvent +=
        tableAlignmentReceived;
    myProtocol.ImageFlipChangedEvent +=
        imageFlipChanged;
    myProtocol.EmergencyButtonEvent +=
        emergencyButtonStateReceived;
    myProtocol.ServiceKey += serviceKeyReceived;


    myProtocol.DirectModeInputEvent +=
        directModeInputReceived;
    myProtocol.RADPressed += radPressed;
    myProtocol.TableError += tableErrorReceived;
    myProtocol.NackReceived += tableNackReceived;
    myProtocol.TableWarning += tableWarningReceived;
    myProtocol.TableWaiting += tableEntersWaitingState;
    myProtocol.DeviceInfoReceived +=
        deviceInfoReceived;
    myProtocol.GridStatus += gridStatusReceived;
    myProtocol.TableInformationProcessed +=
        TableInformationUpdated;
    myProtocol.APRSentToTable += aprSent;
    myProtocol.TablePositionsCalibrationReceived +=
        tablePositionsCalibrationReceived;
    myProtocol.TableRampsSpeedsCalibrationReceived +=
        tableRampsSpeedsCalibrationReceived;
    myProtocol.ConsoleInformationReceived += consoleInformationReceived;
    myProtocol.CollimatorLightEvent += collimatorLighted;
    myProtocol.CollimatorModeReceivedEvent +=
        collimatorAutoMode;
    myProtocol.CollimatorKeyReceivedEvent +=
        collimatorAutoKeyMode;
    myProtocol.CollimatorFilterReceivedEvent +=
        collimatorFilter;

    myProtocol.CassetteInformationReceived += cassetteInformationReceived;
    myProtocol.TableManualCommandsReceived += tableManualCommandsReceived;
    myProtocol.TomographyInformationReceived +=tomographyInformationReceived;

    myProtocol.PrepPressed += sendPrepPressed;
    myProtocol.ScopyPressed += sendScopyPressed;
    myProtocol.JoysticksReleased += joysticksWereReleased;
    myProtocol.MicroPressed += microPressed;
    myProtocol.LIHPressed += lihPressed;
    myProtocol.MovementsInhibited +=
        movementsInhibited;
    myProtocol.AnswerReceived += nextAnswerReceived;
    myProtocol.GetPositionReceived +=
        getPositionReceived;
    myProtocol.ADCValuesReceivedEvent += ADCReceived;
    myProtocol.MoverStatusChanged += moverStatusChanged;
    myProtocol.MoverImagerChanged += imagerStatusChanged;
		myProtocol.TomosFileCreated += tomosFileCreated;
    myProtocol.TomographyCancelled += tableCancelsTomography;


    myBELVEVEXProtocol = BELVEVEXWorkstationProtocolImplementation.Instance;
    myBELVEVEXProtocol.BELVEVEXLocksMAG += BELVEVEXLocksMAG;
    myBELVEVEXProtocol.BELVEVEXError += BELVEVEXErrorReceived;
    myBELVEVEXProtocol.BELVEVEXAckReceived += BELVEVEXAckIsReceived;
    myBELVEVEXProtocol.SetIRMValue += BELVEVEXSetsIRM;
    myBELVEVEXProtocol.GridIsNeededByBELVEVEX += BELVEVEXRequiresAGrid;
    myBELVEVEXProtocol.BELVEVEXSetPositions += BELVEVEXSetsTablePosition;
    myBELVEVEXProtocol.BELVEVEXSetCollimatorPositions += BELVEVEXSetsCollimatorPosition;
    myBELVEVEXProtocol.BELVEVEXSetsCollimatorFilter += BELVEVEXSetsCollimatorFilter;
    myBELVEVEXProtocol.BELVEVEXSetsStitching += BELVEVEXSetsStitching;
    myBELVEVEXProtocol.BELVEVEXSetPositionID += BELVEVEXSetPositionByID;
    myBELVEVEXProtocol.BELVEVEXReadyForNextStitchingStep += BELVEVEXReadyForNextStitchingStep;
    myBELVEVEXProtocol.AnswerReceived += BELVEVEXAnswerIsReceived;
    myBELVEVEXProtocol.BELVEVEXNextStitchingStepMoveQuery += BELVEVEXNextStitchingStep;
    myBELVEVEXProtocol.BELVEVEXAbortsPlan += BELVEVEXAbortsPlan;


    myRennotoProtocol = RennotoProtocolImplementation.Instance;
    myRennotoProtocol.WSRevisions += WSFiredRevisions;
    myRennotoProtocol.WSSetPositions += WSSetsTablePosition;
    myRennotoProtocol.WSSetsProtocol += WSSetsProtocol;
    myRennotoProtocol.SetIRMValue += WSSetsIRM;
    // The workstation's errors are routed to the BELVEVEX error handler, so both links report errors
    // through one path.
    myRennotoProtocol.WSError += BELVEVEXErrorReceived; // This and BELVEVEX's one shares the same functions
    myRennotoProtocol.WSAsksForPositions += WSAsksForpositions;
    myRennotoProtocol.WirelessDetectorUsed += detectorChangedReceived;
    myRennotoProtocol.SubscriptionPacketReceived += WSFiredSubscriptionPacket;
    myRennotoProtocol.AnswerReceived += WSAnswerReceived;
    myRennotoProtocol.NewPatientProcessed += newPatientProcessed;
    myRennotoProtocol.HardwareConnectionChanged += WSHardwareCommunicationChanged;
    myRennotoProtocol.GeneratorInformationQuery += WSAsksForGeneratorInformation;
    myRennotoProtocol.GetDetectorUsed += WSAsksForDetector;
    myRennotoProtocol.WSExposuresAllowed += WSAllowsExposures;

    myDistantConsole = OtherConsoleManager.Instance;
    myDistantConsole.PrepPressed += sendPrepPressedDistantConsole;
    myDistantConsole.FluoroPressed += sendScopyPressedDistantConsole;

    // Joysticks.Instance was already assigned above; this second assignment rebinds the same
    // singleton before its events are wired.
    myJoysticksManager = Joysticks.Instance;
    myJoysticksManager.SetCommandsPositionEvent += setCommandsPositionEvent;
    myJoysticksManager.JoysticksHardwareCommunicationsFailed +=
        resetJogMovements;


    // The database link is opened last, once all protocol handlers are attached, so the first
    // content pass can already reach the workstation and table.
    widgetsDependance_BDDConnection(this, new EventArgs());
    // ServiceSubscriptionOK is raised only when it has subscribers, after everything above is wired.
    if (ServiceSubscriptionOK != null)
    {
      ServiceSubscriptionOK(this, new EventArgs());
    }
  }

  /// <summary>
  /// Only called when instantiating all Service's widget/objects, but can start automatically a new initialization if possible.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void widgetsDependance_BDDConnection(object sender, EventArgs e)
  {
    // Any previous connection is released first so repeated calls do not stack open connections.
    // If no database is found, myConn stays pointing at the closed connection.
    if (myConn != null)
    {
      DatabaseManager.Instance.closeDatabaseConnection(myConn);
    }

    if (myApp.isDatabaseFound())
    {
      myConn = DatabaseManager.Instance.getDatabaseConnection(false);
      widgetsDependance_BDDContent(this, new EventArgs());
    }
  }

  /// <summary>
  /// This function will determine either a square or rectangular image field, acting according the current type of imager mounted on the table.
  /// </summary>
  /// <returns></returns>
  public SquareField getDetectorSize()
  {
    // On machine type 2 the field follows the cassette size reported by the table, but only when a
    // cassette is present at a non-zero position and the imager is not type 1.
    if (myApp.settings.MachineType == 2 &&
        currentImagerType != 1 &&
        myCassetteInformation != null &&
        Convert.ToBoolean(myCassetteInformation.cassettePresent) &&
        myCassetteInformation.cassettePosition != null &&
        myCassetteInformation.cassettePosition != 0)
    {
      return new SquareField(Convert.ToDouble(myCassetteInformation.cassetteXSize),
          Convert.ToDouble(myCassetteInformation.cassetteYSize),
          Units.Instance.cm);
    }
    else if (myApp.settings.MachineType == 2 && currentImagerType == 1) //iidc
    {
      // For imager type 1 on machine type 2 the field is square in cm: 32 × 32 by default, or 23 ×
      // 23 when the calibration IIType is 0.
      int size = 32;
      if (myTableCalibration.variousCalibration.IIType == 0)
      {
        size = 23;
      }
      return new SquareField(size, size, Units.Instance.cm);
    }
    else if (myApp.settings.MachineType == 1)
    {
      return new SquareField(426, 426, Units.Instance.mm);
    }
    else if (myApp.settings.MachineType == 3
        && myDetectorInformation != null)
    {
      // On machine type 3 the detector orientation picks which side lies on X. Orientation 0 gives
      // 43 × 36 cm, and any other value gives 36 × 43 cm.
      if (myDetectorInformation.orientation == 0)
      {
        return new SquareField(43, 36, Units.Instance.cm);
      }
      else
      {
        return new SquareField(36, 43, Units.Instance.cm);
      }
    }
    else
    {
      // Fallback, including machine type 3 before any detector information arrives: the same 426 ×
      // 426 mm field as machine type 1.
      return new SquareField(426, 426, Units.Instance.mm);
    }
  }
  #region Dependants handler

  private void BELVEVEXAnswerIsReceived(object sender, EventArgs e)
  {
  }

  private void BELVEVEXAckIsReceived(object sender, EventArgs e)
  {
  }

  public TimeSpan getAPRTestDuration()
  {
    DateTime endTestTime = DateTime.Now;
    // Measured from testStartTime up to the moment of this call. Each call overwrites
    // APRTestDurationTime, so the value grows until the start time is reset. For example, a start
    // at 10:00:00 read at 10:00:42 gives 42 s.
    APRTestDurationTime = endTestTime.Subtract(this.testStartTime);
    return APRTestDurationTime;
  }

  #endregion
}
}
