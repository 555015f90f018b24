/*
 * Parses one text message from the generator and applies it to the service's shared state. The
 * message's first two characters pick the handler. Three are read for "FL" (fluoro) messages and
 * four for "AR" messages. Most handlers turn the numeric part into a value in FluoroParameters,
 * RadParameters, SystemParameters, DAPParameters, GeneratorConfiguration or WorkstationParameters,
 * and set the matching hasToSend flag only when the value changes. Exposure and preparation
 * handlers also track the scopyOn and radOn flags, echo or override the message through
 * _serialPortObject, raise events and call fireGeneratorMasterEvent. Several handlers apply their
 * value only while myState is 0 or 6.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.IO.Ports;
using System.Linq;
using System.ServiceModel;


namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {
        /// <summary>
        /// Returns -1 only when the message has fewer than two characters. Every other path returns
        /// 0, including unrecognized prefixes, handled exceptions and the early returns for
        /// multiconsole mode 2. originalMessage is used only by the FLP, FLX, PR, XR and EL
        /// handlers, and only when multiconsoleMode is 2.
        /// </summary>
        private int ProcessReceivedData(string DataToProcess, bool originalMessage)
        {
            // An empty string skips all processing, leaves lastValueReceived unchanged and falls
            // through to return 0.
            if (DataToProcess.Length != 0)
            {
                // The dispatch key starts with the first two characters. Some branches extend it
                // to three or four characters.
                string GeneratorParameter = string.Empty;
                // A one-character message throws IndexOutOfRangeException on the second index, and
                // that is the only case that reaches the -1 return.
                try
                {
                    GeneratorParameter += DataToProcess[0];
                    GeneratorParameter += DataToProcess[1];
                }
                catch (Exception)
                {
                    // Nothing has been changed at this point, not even lastValueReceived.
                    return -1;
                }
                // Everything after the prefix read sits in this try. A bad index, a value that
                // does not fit Convert.ToByte or ToInt16, or any exception from a called method
                // ends processing, gets logged below and still returns 0.
                try
                {
                    // Stored before dispatch, so it also holds messages whose prefix matches no
                    // branch and messages whose handler later throws.
                    lastValueReceived = DataToProcess;
                    // GeneratorParameter holds exactly two characters here, so Contains acts as an
                    // equality test on the prefix. The data digits after the prefix never affect
                    // which branch runs.
                    if (GeneratorParameter.Contains("FL"))
                    {
                        // A bare "FL" message has no third character and throws here. The outer
                        // catch logs it.
                        GeneratorParameter += DataToProcess[2];
                        // The key is now exactly three characters, so each FL test below matches
                        // one fluoro sub-command.
                        if (GeneratorParameter.Contains("FLK"))//KVP
                        {
                            // Convert.ToByte throws OverflowException for values below 0 or above
                            // 255. The stored kVp then stays as it was, and the message is logged
                            // as unknown.
                            byte KvpReceived = Convert.ToByte(GetDataValue(DataToProcess));
                            // The fluoro parameters are flagged for sending only on a real change,
                            // so a repeated identical value sets no flag.
                            if (FluoroParameters.kVp != KvpReceived)
                            {
                                FluoroParameters.kVp = KvpReceived;
                                hasToSendFluoro = true;
                            }
                        }
                        else if (GeneratorParameter.Contains("FLM"))
                        {
                            // The generator sends mA in tenths: a data value of 125 becomes 12.5.
                            double mAReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                            if (FluoroParameters.mA != mAReceived)
                            {
                                FluoroParameters.mA = mAReceived;
                                hasToSendFluoro = true;
                            }
                        }
                        else if (GeneratorParameter.Contains("FLI"))
                        {
                        }
                        else if (GeneratorParameter.Contains("FLT"))
                        {
                            // The accumulated timer also arrives in tenths, for example 300
                            // becomes 30.0.
                            double TimerReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                            if (FluoroParameters.AccumulativeTimer != TimerReceived)
                            {
                                FluoroParameters.AccumulativeTimer = TimerReceived;
                                hasToSendFluoro = true;
                            }
                        }
                        else if (GeneratorParameter.Contains("FLS"))
                        {
                            // The pulse rate is scaled by ten as well: 75 becomes 7.5.
                            double PPSReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                            if (FluoroParameters.PPS != PPSReceived)
                            {
                                FluoroParameters.PPS = PPSReceived;
                                hasToSendFluoro = true;
                            }
                        }
                        else if (GeneratorParameter.Contains("FLF"))
                        {
                            // verifyNextCommandProcess runs for every FLF message, before and
                            // independent of the state check. Each gated command passes its own
                            // number.
                            verifyNextCommandProcess(48);
                            // The mode is applied only when myState is 0 or 6. In any other state
                            // the received value is dropped after verifyNextCommandProcess.
                            if (myState == 0 || myState == 6)
                            {
                                byte data = Convert.ToByte(GetDataValue(DataToProcess));
                                if (FluoroParameters.Mode != data)
                                {
                                    FluoroParameters.Mode = data;
                                    hasToSendFluoro = true;
                                }
                            }
                        }
                        else if (GeneratorParameter.Contains("FLP"))
                        {
                            // In multiconsole mode 2, an original message is dropped before any
                            // status change, echo or event. Only a message with originalMessage
                            // false is processed.
                            if (originalMessage == true && myApp.settings.multiconsoleMode == 2)
                            {
                                return 0;
                            }
                            byte Pulsed = Convert.ToByte(GetDataValue(DataToProcess));
                            // Only 0 and 1 change GeneratorStatus. Any other value leaves it as it
                            // was but still goes through the echo logic below.
                            switch (Pulsed)
                            {
                                case 0:
                                    SystemParameters.GeneratorStatus = 1;
                                    break;
                                case 1:
                                    SystemParameters.GeneratorStatus = 8;
                                    break;
                            }
                            // The status event is gated on myState, but GeneratorStatus above has
                            // already been updated in every state.
                            if (myState == 0 || myState == 6)
                            {
                                sendGeneratorStatusEvent();
                            }
                            // When X-rays are forbidden, any non-zero pulse request is answered
                            // with the zero form instead of an echo. The XRaysBlocked event is
                            // raised. This happens only if canAcknowledge allows a reply.
                            if (SystemParameters.forbidXR == true && Pulsed != 0 && canAcknowledge())
                            {
                                // "FLP0" replaces the echo of the received value. If
                                // canAcknowledge returns false, neither this nor the echo is sent.
                                _serialPortObject.SendImmediateCommand("FLP0");//we authorize onlty the generator  getting the continous mode!
                                if (XRaysBlocked != null)
                                {
                                    XRaysBlocked(this, new EventArgs());
                                }
                            }
                            else if (canAcknowledge())
                            {
                                // With no block in effect, the generator gets back the exact
                                // message it sent.
                                _serialPortObject.SendImmediateCommand(DataToProcess);//echo to generator
                            }
                            // Runs for every processed FLP message, whether it was blocked, echoed
                            // or not acknowledged.
                            fireGeneratorMasterEvent(DataToProcess);
                        }
                        else if (GeneratorParameter.Contains("FLX"))
                        {
                            // Same multiconsole rule as for FLP: an original message is ignored in
                            // mode 2.
                            if (originalMessage == true && myApp.settings.multiconsoleMode == 2)
                            {
                                return 0;
                            }
                            // Unlike FLP, the echo is sent before the value is examined, and no
                            // forbidXR check applies to it.
                            if (canAcknowledge())
                            {
                                _serialPortObject.SendImmediateCommand(DataToProcess);
                            }//echo to generator
                            // Convert.ToBoolean on the integer is true for any non-zero value, so
                            // 2 starts fluoro just as 1 does.
                            if (Convert.ToBoolean(GetDataValue(DataToProcess)) == true)
                            {
                                // Start handling runs only on a transition. A repeated start
                                // message while scopyOn is already true changes nothing here but
                                // still sends the status event below.
                                if (scopyOn == false)
                                {
                                    // startFluoroRefresh(true) runs before the status and flag
                                    // change, so the refresh starts before listeners get
                                    // ScopyEmitted.
                                    startFluoroRefresh(true);
                                    SystemParameters.GeneratorStatus = 4; //Fluoro
                                    scopyOn = true;
                                    if (ScopyEmitted != null)
                                    {
                                        ScopyEmitted(this, new BoolEventArgs(true));
                                    }
                                    // PerformanceTests is converted with Convert.ToBoolean each
                                    // time. A setting value that cannot be converted would throw
                                    // into the outer catch after the state change above has
                                    // already happened.
                                    if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                                    {
                                        myLogs.scopyDone();
                                    }
                                }
                            }
                            else
                            {
                                // End handling needs fluoro to have been on. A repeated end
                                // message does not touch DAP or the events.
                                if (scopyOn == true)
                                {
                                    //Fluoro End
                                    startFluoroRefresh(false);
                                    SystemParameters.GeneratorStatus = 8; //Gen Ready
                                    scopyOn = false;
                                    // The DAP rate is cleared when fluoro ends, and DR messages
                                    // are ignored while scopyOn is false. The rate therefore stays
                                    // null until the next fluoro run.
                                    DAPParameters.DapRate = null;
                                    hasToSendDAP = true;
                                    if (ScopyEmitted != null)
                                    {
                                        ScopyEmitted(this, new BoolEventArgs(false));
                                    }
                                    // postMasQuery is false before DAPQueryTimer is called. The XR
                                    // end path sets it to true before the same call.
                                    postMasQuery = false;
                                    DAPQueryTimer();
                                    if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                                    {
                                        myLogs.scopyEnded();
                                    }
                                }
                            }
                            // The FLX status event is not gated on myState, unlike the FLP, PR and
                            // XR handlers, so every FLX message announces the status.
                            sendGeneratorStatusEvent();
                            fireGeneratorMasterEvent(DataToProcess);
                        }
                        else if (GeneratorParameter.Contains("FLA"))
                        {
                            // Same pattern as the other gated fluoro values: verify first, then
                            // apply only when myState is 0 or 6.
                            verifyNextCommandProcess(42);
                            if (myState == 0 || myState == 6)
                            {
                                byte ABSReceived = Convert.ToByte(GetDataValue(DataToProcess));
                                if (FluoroParameters.ABS != ABSReceived)
                                {
                                    FluoroParameters.ABS = ABSReceived;
                                    hasToSendFluoro = true;
                                }
                            }
                        }
                        else if (GeneratorParameter.Contains("FLZ"))
                        {
                            verifyNextCommandProcess(46);
                            if (myState == 0 || myState == 6)
                            {
                                // The magnification is kept as a single character, read with
                                // GetCharValue instead of the numeric GetDataValue.
                                char MagReceived = GetCharValue(DataToProcess);
                                if (FluoroParameters.Magnification != MagReceived)
                                {
                                    FluoroParameters.Magnification = MagReceived;
                                    hasToSendFluoro = true;
                                }
                            }
                        }
                        else if (GeneratorParameter.Contains("FLR"))
                        {
                            // Only a value of 1 resets the accumulated timer to zero. Any other
                            // value is read and then ignored.
                            byte ACTReceived = Convert.ToByte(GetDataValue(DataToProcess));
                            if (ACTReceived == 1)
                            {
                                // The reset goes through the same change test as FLT, so no send
                                // flag is set when the timer is already zero.
                                double TimerReceived = 0;
                                if (FluoroParameters.AccumulativeTimer != TimerReceived)
                                {
                                    FluoroParameters.AccumulativeTimer = TimerReceived;
                                    hasToSendFluoro = true;
                                }
                            }
                        }
                        else if (GeneratorParameter.Contains("FLD"))//Dose level
                        {
                            // The dose level is gated on myState 0 or 6 after
                            // verifyNextCommandProcess, like FLF and FLA.
                            verifyNextCommandProcess(50);
                            if (myState == 0 || myState == 6)
                            {
                                byte DoseLevelReceived = Convert.ToByte(GetDataValue(DataToProcess));
                                if (FluoroParameters.DoseLevel != DoseLevelReceived)
                                {
                                    FluoroParameters.DoseLevel = DoseLevelReceived;
                                    hasToSendFluoro = true;
                                }
                            }
                        }
                        else if (GeneratorParameter.Contains("FLC"))
                        {
                            verifyNextCommandProcess(49);
                            if (myState == 0 || myState == 6)
                            {
                                // Stored in FluoroToRadkVCurveTransfert and gated on myState 0 or
                                // 6 like the other gated fluoro settings.
                                byte FluoromAValueReceived = Convert.ToByte(GetDataValue(DataToProcess));
                                if (FluoroParameters.FluoroToRadkVCurveTransfert != FluoromAValueReceived)
                                {
                                    FluoroParameters.FluoroToRadkVCurveTransfert = FluoromAValueReceived;
                                    hasToSendFluoro = true;
                                }
                            }
                        }
                        else if (GeneratorParameter.Contains("FLO"))//ABS curve
                        {
                            verifyNextCommandProcess(41);
                            if (myState == 0 || myState == 6)
                            {
                                // The raw integer is kept because the FLA2Enabled flag below is
                                // taken from it, not from the converted byte.
                                int abstest = GetDataValue(DataToProcess);
                                byte ABSValueReceived = Convert.ToByte(abstest);
                                // An unchanged curve value sets no flag and raises no FLA2Enabled
                                // event.
                                if (ABSValueReceived != FluoroParameters.ABSCurve)
                                {
                                    FluoroParameters.ABSCurve = ABSValueReceived;
                                    hasToSendFluoro = true;
                                    // Any non-zero curve counts as activated. For example, 0 to 3
                                    // raises FLA2Enabled(true), and 3 to 0 raises it with false.
                                    bool activated = abstest != 0;
                                    if (FLA2Enabled != null)
                                    {
                                        FLA2Enabled(this, new BoolEventArgs(activated));
                                    }
                                }
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("AR"))
                    {
                        // AR messages use a four-character key. A message of two or three
                        // characters throws here and is logged by the outer catch.
                        GeneratorParameter += DataToProcess[2];
                        GeneratorParameter += DataToProcess[3];
                        // "ARO?" has to be tested first, because Contains("ARO") would also match
                        // it.
                        if (GeneratorParameter.Contains("ARO?"))
                        {
                            // A query with no numeric part only raises GetDetectorOrientation for
                            // a listener to answer.
                            if (GetDetectorOrientation != null)
                            {
                                GetDetectorOrientation(this, new EventArgs());
                            }
                        }
                        else if (GeneratorParameter.Contains("ARO"))
                        {
                            // Any four-character key starting with "ARO", other than the query,
                            // lands here. The orientation is applied only when MachineType is 3
                            // and is dropped on other machine types.
                            if (myApp.settings.MachineType == 3)
                            {
                                // The orientation is handed to listeners as an integer through
                                // SetDetectorOrientation and is not stored in any parameter
                                // object.
                                int spaValue = Convert.ToInt32(GetDataValue(DataToProcess));
                                if (SetDetectorOrientation != null)
                                {
                                    SetDetectorOrientation(this, new IntEventArgs(spaValue));
                                }
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("KV"))
                    {
                        // The radiography kV uses the same byte conversion as FLK, with its own
                        // target and flag.
                        byte KvReceived = Convert.ToByte(GetDataValue(DataToProcess));
                        if (RadParameters.kVp != KvReceived)
                        {
                            RadParameters.kVp = KvReceived;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("MA"))
                    {
                        // Radiography mA in tenths: 2500 becomes 250.0.
                        double mAReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                        if (RadParameters.mA != mAReceived)
                        {
                            RadParameters.mA = mAReceived;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("MS"))
                    {
                        // Exposure time in tenths: 1000 becomes 100.0.
                        double msReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                        if (RadParameters.ms != msReceived)
                        {
                            RadParameters.ms = msReceived;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("MX"))
                    {
                        // mAs in tenths: 32 becomes 3.2.
                        double mAsReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                        if (RadParameters.mAs != mAsReceived)
                        {
                            RadParameters.mAs = mAsReceived;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("ET"))
                    {
                        // The exposure technique is gated on myState 0 or 6 after
                        // verifyNextCommandProcess, like the gated fluoro values.
                        verifyNextCommandProcess(39);
                        if (myState == 0 || myState == 6)
                        {
                            byte ExposureTechnicReceived = Convert.ToByte(GetDataValue(DataToProcess));
                            if (RadParameters.ExposureTechnic != ExposureTechnicReceived)
                            {
                                RadParameters.ExposureTechnic = ExposureTechnicReceived;
                                hasToSendRadio = true;
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("FO"))
                    {
                        // Focus selection uses the same gated pattern.
                        verifyNextCommandProcess(43);
                        if (myState == 0 || myState == 6)
                        {
                            byte FocusSelectionReceived = Convert.ToByte(GetDataValue(DataToProcess));
                            if (RadParameters.FocusSelection != FocusSelectionReceived)
                            {
                                RadParameters.FocusSelection = FocusSelectionReceived;
                                hasToSendRadio = true;
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("FN"))
                    {
                        // Signed byte, so AEC density can be negative, from -128 to 127. A value
                        // outside that range throws into the outer catch.
                        sbyte AECDensityReceived = Convert.ToSByte(GetDataValue(DataToProcess));
                        if (RadParameters.AECDensity != AECDensityReceived)
                        {
                            RadParameters.AECDensity = AECDensityReceived;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("FI"))
                    {
                        // A fresh object is built each time, so the stored selection is replaced
                        // as a whole, never changed field by field.
                        AECFields newAEC = new AECFields();
                        byte AECFieldSelectionReceived = Convert.ToByte(GetDataValue(DataToProcess));
                        // The byte is read as three decimal digits, one per field. For example 101
                        // gives "101", which turns on left and right with center off. 10 gives
                        // "010", center only. A digit other than 1, such as the 2 in 200, counts
                        // as off.
                        string data = string.Format("{0:000}", AECFieldSelectionReceived);
                        newAEC.leftAEC = data.Substring(0, 1).Equals("1");
                        newAEC.centerAEC = data.Substring(1, 1).Equals("1");
                        newAEC.rightAEC = data.Substring(2, 1).Equals("1");
                        // With no previous selection the new one is always stored and flagged.
                        // After that, any single field difference triggers replacement.
                        if (RadParameters.AECFieldSelection == null ||
                            (RadParameters.AECFieldSelection.centerAEC != newAEC.centerAEC ||
                            RadParameters.AECFieldSelection.leftAEC != newAEC.leftAEC ||
                            RadParameters.AECFieldSelection.rightAEC != newAEC.rightAEC))
                        {
                            RadParameters.AECFieldSelection = newAEC;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("FS"))
                    {
                        // Film screen handling has its own catch, so a failed conversion is logged
                        // with a specific message and the outer catch is not reached.
                        try
                        {
                            // verifyNextCommandProcess runs before the conversion, so it is called
                            // even when the conversion throws.
                            verifyNextCommandProcess(40);
                            byte AECFilmscreenReceived = Convert.ToByte(GetDataValue(DataToProcess));
                            // The generator's code is mapped through getFilmScreensConversion
                            // before it is compared, so RadParameters holds the converted value,
                            // not the raw one.
                            byte result = GeneratorTools.getFilmScreensConversion(AECFilmscreenReceived);
                            if (myState == 0 || myState == 6)
                            {
                                if (RadParameters.AECFilmscreen != result)
                                {
                                    RadParameters.AECFilmscreen = result;
                                    hasToSendRadio = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // The log entry does not include the exception text or the received
                            // value.
                            myLogs.addLogEntry("film screen conversion pb", 1);
                        }
                    }
                    else if (GeneratorParameter.Contains("AP"))
                    {
                        // The post-exposure mAs arrives in tenths and is only passed to
                        // PostMASReceived listeners. Nothing is stored and no send flag is set.
                        double AECResultReceived = Convert.ToDouble(Convert.ToDouble(GetDataValue(DataToProcess)) / 10);
                        if (PostMASReceived != null)
                        {
                            PostMASReceived(this, new ObjectEventArgs<double>(AECResultReceived));
                        }
                    }
                    else if (GeneratorParameter.Contains("AT"))
                    {
                    }
                    else if (GeneratorParameter.Contains("AL"))
                    {
                        // Any non-zero value locks the AEC.
                        bool AEClockReceived = Convert.ToBoolean(GetDataValue(DataToProcess));
                        if (AEClockReceived != RadParameters.AECLock)
                        {
                            RadParameters.AECLock = AEClockReceived;
                            hasToSendRadio = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("PR"))
                    {
                        // Preparation follows the same multiconsole rule as FLP and XR.
                        if (originalMessage == true && myApp.settings.multiconsoleMode == 2)
                        {
                            return 0;
                        }
                        byte PreparationStateReceived = Convert.ToByte(GetDataValue(DataToProcess));
                        // 0, 1 and 2 map to statuses 1, 2 and 7. Other values leave
                        // GeneratorStatus unchanged but still go through the echo logic.
                        switch (PreparationStateReceived)
                        {
                            case 0:
                                SystemParameters.GeneratorStatus = 1;
                                break;
                            case 1:
                                SystemParameters.GeneratorStatus = 2;
                                break;
                            case 2:
                                SystemParameters.GeneratorStatus = 7;
                                // The performance log records the step that sets status 7.
                                if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                                {
                                    myLogs.generatorReady();
                                }
                                break;
                        }
                        // As in FLP, the status is always updated but the event is sent only when
                        // myState is 0 or 6.
                        if (myState == 0 || myState == 6)
                        {
                            sendGeneratorStatusEvent();
                        }
                        // Any non-zero preparation request is refused while X-rays are forbidden.
                        // The refusal is sent only if canAcknowledge allows a reply.
                        if (SystemParameters.forbidXR == true && PreparationStateReceived != 0 && canAcknowledge())
                        {
                            // "PR0" replaces the echo, and XRaysBlocked tells listeners that the
                            // request was refused.
                            _serialPortObject.SendImmediateCommand("PR0");//we authorize onlty the generator  getting the continous mode!
                            if (XRaysBlocked != null)
                            {
                                XRaysBlocked(this, new EventArgs());
                            }
                        }
                        else if (canAcknowledge())
                        {
                            // Normal preparation messages are echoed back unchanged.
                            _serialPortObject.SendImmediateCommand(DataToProcess);//echo to generator
                        }
                        // Runs for every processed PR message, whether it was refused, echoed or
                        // not acknowledged.
                        fireGeneratorMasterEvent(DataToProcess);
                    }
                    else if (GeneratorParameter.Contains("XR"))
                    {
                        // Same multiconsole rule as FLX: an original XR message is ignored in mode
                        // 2.
                        if (originalMessage == true && myApp.settings.multiconsoleMode == 2)
                        {
                            return 0;
                        }
                        // The echo comes first, as in FLX, and is not subject to forbidXR.
                        if (canAcknowledge())
                        {
                            _serialPortObject.SendImmediateCommand(DataToProcess);
                        }//echo to generator
                        // Any non-zero value starts radiography.
                        if (Convert.ToBoolean(GetDataValue(DataToProcess)) == true)
                        {
                            // Status 3 is set before XRaysStarted, so listeners see the new
                            // status.
                            SystemParameters.GeneratorStatus = 3; //Radio
                            if (XRaysStarted != null)
                            {
                                XRaysStarted(this, new EventArgs());
                            }
                            // No transition guard: every non-zero XR message raises XRaysStarted
                            // and GraphyScopyEmitted(true) again, even if radOn is already true.
                            radOn = true;
                            if (GraphyScopyEmitted != null)
                            {
                                // GraphyScopyEmitted carries true here and false when radiography
                                // ends.
                                GraphyScopyEmitted(this, new BoolEventArgs(true));
                            }
                            if (Convert.ToBoolean(myApp.settings.PerformanceTests))
                            {
                                myLogs.radDone();
                            }
                        }
                        else
                        {
                            //Radio End
                            if (GraphyScopyEmitted != null)
                            {
                                // GraphyScopyEmitted(false) is raised on every end message,
                                // including a repeated one.
                                GraphyScopyEmitted(this, new BoolEventArgs(false));
                            }
                            // XRaysEnded fires only if radiography was running. A second XR0
                            // only logs, but still sets the status to ready and schedules a DAP
                            // query.
                            if (radOn)
                            {
                                if (XRaysEnded != null)
                                {
                                    XRaysEnded(this, new EventArgs());
                                }
                            }
                            else
                            {
                                myLogs.addLogEntry("XR0 detected twice!", 1);
                            }
                            // Cleared only after the radOn check above, so the duplicate detection
                            // sees the previous value.
                            radOn = false;
                            SystemParameters.GeneratorStatus = 7; //Gen Ready
                            // postMasQuery true marks this DAP query as following radiography.
                            // Fluoro end and a passed DAP test set it to false.
                            postMasQuery = true;
                            DAPQueryTimer();
                        }
                        // The status event is gated on myState, as for FLP and PR.
                        if (myState == 0 || myState == 6)
                        {
                            sendGeneratorStatusEvent();
                        }
                        fireGeneratorMasterEvent(DataToProcess);
                    }
                    else if (GeneratorParameter.Contains("WS"))
                    {
                        // lastWSReceived is stored in every state, but
                        // SystemParameters.Workstation is updated only when myState is 0 or 6.
                        lastWSReceived = Convert.ToByte(GetDataValue(DataToProcess));
                        verifyNextCommandProcess(45);
                        // The flag is set only when the workstation actually changes, and only in
                        // the allowed states.
                        if ((myState == 0 || myState == 6) && SystemParameters.Workstation != lastWSReceived)
                        {
                            hasToSendSystem = true;
                            SystemParameters.Workstation = lastWSReceived;
                        }
                    }
                    else if (GeneratorParameter.Contains("HE"))
                    {
                        // Anode heat is always stored, but the system flag is set only when the
                        // percentage differs from the stored one.
                        byte heat = Convert.ToByte(GetDataValue(DataToProcess));
                        if (heat != SystemParameters.AnodeHUPercentage)
                        {
                            hasToSendSystem = true;
                        }
                        SystemParameters.AnodeHUPercentage = heat;
                    }
                    else if (GeneratorParameter.Contains("HH"))
                    {
                        // Housing heat follows the same rule as anode heat: always stored, flagged
                        // only on change.
                        byte heat = Convert.ToByte(GetDataValue(DataToProcess));
                        if (heat != SystemParameters.HousingHUPercentage)
                        {
                            hasToSendSystem = true;
                        }
                        SystemParameters.HousingHUPercentage = heat;
                    }
                    else if (GeneratorParameter.Contains("HO"))
                    {
                        // HO is a non-zero test, stored and flagged only on change.
                        bool bitValue = Convert.ToBoolean(GetDataValue(DataToProcess));
                        if (bitValue != SystemParameters.AnodeHeatLimitOverride)
                        {
                            hasToSendSystem = true;
                            SystemParameters.AnodeHeatLimitOverride = bitValue;
                        }
                    }
                    else if (GeneratorParameter.Contains("BU"))
                    {
                        // Bucky selection follows the same change-only rule.
                        bool bitValue = Convert.ToBoolean(GetDataValue(DataToProcess));
                        if (bitValue != SystemParameters.BuckySelection)
                        {
                            hasToSendSystem = true;
                            SystemParameters.BuckySelection = bitValue;
                        }
                    }
                    else if (GeneratorParameter.Contains("TO"))
                    {
                        // Tomo selection follows the same change-only rule.
                        bool bitValue = Convert.ToBoolean(GetDataValue(DataToProcess));
                        if (bitValue != SystemParameters.TomoSelection)
                        {
                            hasToSendSystem = true;
                            SystemParameters.TomoSelection = bitValue;
                        }
                    }
                    else if (GeneratorParameter.Contains("ER"))
                    {
                        // A non-latching error is logged and reported only when myState is 0 or 6.
                        // verifyNextCommandProcess runs in every state.
                        verifyNextCommandProcess(44);
                        if (myState == 0 || myState == 6)
                        {
                            // The error number is the numeric part of the message, for example
                            // "ER12" gives 12, which goes into the log text and the error event.
                            int ErrorNumber = GetDataValue(DataToProcess);
                            myLogs.addLogEntry("Generator sent a non latching error - ER" + ErrorNumber, 6);
                            // The false argument marks the error as non-latching. EL passes true.
                            sendErrorEvent(ErrorNumber, false);
                        }
                        // The ER acknowledgement is sent in every state and without
                        // canAcknowledge, unlike the echoes in the other handlers.
                        _serialPortObject.SendImmediateCommand(DataToProcess);
                    }
                    else if (GeneratorParameter.Contains("EL"))
                    {
                        // Latching errors also follow the multiconsole rule for original messages.
                        if (originalMessage == true && myApp.settings.multiconsoleMode == 2)
                        {
                            return 0;
                        }
                        // Runs for every EL message that passes the multiconsole check, before the
                        // state branches below.
                        verifyNextCommandProcess(47);
                        if (myState == 7) // protocol test in progress on generator, no need to stop the generator
                        {
                            if (canAcknowledge())
                            {
                                _serialPortObject.SendImmediateCommand(DataToProcess);
                            }
                        }
                        else
                        {
                            // The latching error is logged in every state except 7. Whether it
                            // stops the service depends on the checks below.
                            int ErrorNumber = GetDataValue(DataToProcess);
                            myLogs.addLogEntry("Generator sent a latching error - EL" + ErrorNumber, 1);
                            // Before the generator is initialized, a latching error is only
                            // acknowledged, if canAcknowledge allows it, and nothing is stopped.
                            if (!IsGeneratorInitialized)
                            {
                                if (canAcknowledge())
                                {
                                    _serialPortObject.SendImmediateCommand(DataToProcess);
                                }
                            }
                            else if (runningProtocolsTest)
                            {
                                // While runningProtocolsTest is true, the error is treated the
                                // same way: acknowledged if allowed, with no shutdown.
                                if (canAcknowledge())
                                {
                                    _serialPortObject.SendImmediateCommand(DataToProcess);
                                }
                            }
                            else
                            {
                                // No acknowledgement is sent on this path. The whole message is
                                // kept in waitingForLatchingHMIAck.
                                waitingForLatchingHMIAck = DataToProcess;
                                // Outgoing sends are blocked and timers stopped before the failure
                                // events, so no periodic traffic runs while the error is raised.
                                _serialPortObject.forbidSendings = true;
                                stopEachTimers();
                                // GeneratorHardwareCommunicationsFailed is raised with false and
                                // then the error event with true, in that order.
                                if (GeneratorHardwareCommunicationsFailed != null)
                                {
                                    GeneratorHardwareCommunicationsFailed(this, new BoolEventArgs(false));
                                }
                                sendErrorEvent(ErrorNumber, true);
                            }
                        }
                        // Runs for every processed EL message, including the acknowledged-only
                        // cases.
                        fireGeneratorMasterEvent(DataToProcess);
                    }
                    else if (GeneratorParameter.Contains("RS"))
                    {
                    }
                    else if (GeneratorParameter.Contains("EC"))
                    {
                        // EC carries no value and only sets wasECReceived to true.
                        wasECReceived = true;
                    }
                    else if (GeneratorParameter.Contains("ST"))
                    {
                        // ST maps the generator's own status codes onto GeneratorStatus values,
                        // but only when the guards below allow it.
                        byte StatusReceived = Convert.ToByte(GetDataValue(DataToProcess));
                        // Status 3 from the generator is ignored entirely while the current status
                        // is 7.
                        if (!(SystemParameters.GeneratorStatus == 7 && StatusReceived == 3))
                        {
                            bool take = true;
                            // Generator statuses 5, 6 and 7 map to fluoro. They are accepted only
                            // while scopyOn is true, so they cannot start fluoro state on their
                            // own.
                            if (!scopyOn && (StatusReceived == 5 || StatusReceived == 7 || StatusReceived == 6))
                            {
                                take = false;
                            }
                            // While the current status is 3 but radOn is false, no ST value is
                            // taken.
                            if (!radOn && SystemParameters.GeneratorStatus == 3)
                            {
                                take = false;
                            }
                            // Even a message that passes the guards changes nothing unless myState
                            // is 0 or 6.
                            if (take == true && (myState == 0 || myState == 6))
                            {
                                // result stays null for codes with no case, and then nothing is
                                // updated.
                                byte? result = null;
                                switch (StatusReceived)
                                {
                                    case 8:
                                        result = 5; //standby
                                        break;
                                    case 5:
                                    case 6:
                                    case 7:
                                        result = 4; //fluoro
                                        break;
                                    case 9:
                                        result = 6; //unknown
                                        break;
                                    case 1:
                                        result = 6; //unknown
                                        break;
                                    case 4:
                                        result = 3; //radio
                                        break;
                                    case 2:
                                        result = 1; //safety
                                        break;
                                    case 3:
                                        // With both flags set, radOn is checked last and wins, so
                                        // the result is 2. With neither set, the result stays null
                                        // and the message has no effect.
                                        if (scopyOn)
                                        {
                                            result = 8; //ready
                                        }
                                        if (radOn)
                                        {
                                            result = 2; //radio ended
                                        }
                                        break;
                                }
                                // For example, a code of 0 or 10 has no case, leaves result null
                                // and sends no event.
                                if (result != null)
                                {
                                    // If a status other than fluoro arrives while fluoro is on,
                                    // simulateFluoroscopyEnded runs first. For example, code 8
                                    // during fluoro gives result 5 and ends fluoro before the
                                    // status is set.
                                    if (scopyOn && result != 4)
                                    {
                                        simulateFluoroscopyEnded();
                                    }
                                    // Radiography is ended the same way when a status other than
                                    // radio arrives while radOn is true. Both ends can run for a
                                    // single message.
                                    if (radOn && result != 3)
                                    {
                                        simulateRadiographyEnded();
                                    }
                                    // The new status is stored, then announced through
                                    // sendGeneratorStatusEvent.
                                    SystemParameters.GeneratorStatus = result;
                                    sendGeneratorStatusEvent();
                                }
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("CD"))
                    {
                    }
                    else if (GeneratorParameter.Contains("SA"))
                    {
                    }
                    else if (GeneratorParameter.Contains("AI"))
                    {
                    }
                    else if (GeneratorParameter.Contains("KW"))
                    {
                        // The kilowatt rating must fit an unsigned 16-bit value, or the conversion
                        // throws into the outer catch.
                        ushort KW = Convert.ToUInt16(GetDataValue(DataToProcess));
                        this.GeneratorConfiguration.KiloWattRating = KW;
                        // Generator information is flagged for sending only once KW, GC and GR
                        // have all been received. Each of the three handlers checks the other two,
                        // so whichever arrives last sets the flag.
                        if (this.GeneratorConfiguration.FilamentType != null &&
                            this.GeneratorConfiguration.SoftwareRevision != null)
                        {
                            hasToSendInformation = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("TR"))
                    {
                        _serialPortObject.SendImmediateCommand(DataToProcess);
                    }
                    else if (GeneratorParameter.Contains("GC"))
                    {
                        // The configuration byte is split into bits, reading from the most
                        // significant bit. For example 165 gives "10100101": factory default on,
                        // one tube, dual speed on, single filament, and "101" for 65 kW and 800
                        // mA.
                        int ReceivedData = Convert.ToInt32(GetDataValue(DataToProcess));
                        // Convert.ToString with base 2 gives the binary digits with no leading
                        // zeros.
                        string data = Convert.ToString(ReceivedData, 2);
                        // Left-padded to eight digits, so a small value such as 5 becomes
                        // "00000101" and each position keeps its bit.
                        while (data.Count() < 8)
                        {
                            data = "0" + data;
                        }
                        string SetFactoryDefaultBit = data.Substring(0, 1);
                        this.GeneratorConfiguration.SetFactoryDefault = SetFactoryDefaultBit.Equals("1");
                        string NumberOfTubeBit = data.Substring(1, 1);
                        // A set second bit means two tubes; a clear one means one tube.
                        if (NumberOfTubeBit.Equals("1"))
                        {
                            this.GeneratorConfiguration.NumberOfTube = 2;
                        }
                        else
                        {
                            this.GeneratorConfiguration.NumberOfTube = 1;
                        }
                        string DualSpeedBit = data.Substring(2, 1);
                        this.GeneratorConfiguration.DualSpeed = DualSpeedBit.Equals("1");
                        string kVMaxBit = data.Substring(3, 1);
                        if (kVMaxBit.Equals("1"))
                        {
                            this.GeneratorConfiguration.kVMax = 150;
                        }
                        else
                        {
                            this.GeneratorConfiguration.kVMax = 150;
                        }
                        // The fifth bit chooses between the two filament strings. FilamentType
                        // being non-null is what KW and GR check to know that GC has arrived.
                        string FilamentTypeBit = data.Substring(4, 1);
                        if (FilamentTypeBit.Equals("1"))
                        {
                            this.GeneratorConfiguration.FilamentType = "Dual filament";
                        }
                        else
                        {
                            this.GeneratorConfiguration.FilamentType = "Single filament";
                        }
                        // The last three bits select a kW and mA limit pair. "111" matches no
                        // branch and leaves the previous limits unchanged.
                        string mAMaxAndKWMaxBits = data.Substring(5, 3);
                        if (mAMaxAndKWMaxBits.Equals("000"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 30;
                            this.GeneratorConfiguration.mAMax = 300;
                        }
                        else if (mAMaxAndKWMaxBits.Equals("001"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 30;
                            this.GeneratorConfiguration.mAMax = 320;
                        }
                        else if (mAMaxAndKWMaxBits.Equals("010"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 40;
                            this.GeneratorConfiguration.mAMax = 500;
                        }
                        else if (mAMaxAndKWMaxBits.Equals("011"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 50;
                            this.GeneratorConfiguration.mAMax = 600;
                        }
                        else if (mAMaxAndKWMaxBits.Equals("100"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 50;
                            this.GeneratorConfiguration.mAMax = 630;
                        }
                        else if (mAMaxAndKWMaxBits.Equals("101"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 65;
                            this.GeneratorConfiguration.mAMax = 800;
                        }
                        else if (mAMaxAndKWMaxBits.Equals("110"))
                        {
                            this.GeneratorConfiguration.KiloWattMax = 80;
                            this.GeneratorConfiguration.mAMax = 1000;
                        }
                        // This is the GC side of the KW/GC/GR check: information is flagged only
                        // when the software revision and the kW rating are both known.
                        if (this.GeneratorConfiguration.SoftwareRevision != null)
                        {
                            if (this.GeneratorConfiguration.KiloWattRating != null)
                            {
                                hasToSendInformation = true;
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("GM"))
                    {
                        SystemParameters.ProgrammingMode = Convert.ToBoolean(GetDataValue(DataToProcess));
                    }
                    else if (GeneratorParameter.Contains("GR"))
                    {
                        // The revision is built from the decimal digits of the value, and the
                        // layout depends on the configured generator type.
                        string Version = "";
                        string data = Convert.ToString(GetDataValue(DataToProcess));
                        // Type 1 pads to four digits and skips the first. For example 215 becomes
                        // "0215" and then "2.15". A fourth leading digit, as in 1215, is dropped
                        // and also gives "2.15".
                        if (myApp.settings.GeneratorType == 1)
                        {
                            while (data.Count() < 4)
                            {
                                data = "0" + data;
                            }
                            Version = data.Substring(1, 1) + "." + data.Substring(2, 2);
                        }
                        else if (myApp.settings.GeneratorType == 0)
                        {
                            // Type 0 pads to six digits and splits them into three two-digit
                            // groups. For example 10203 becomes "010203" and then "01.02.03".
                            while (data.Count() < 6)
                            {
                                data = "0" + data;
                            }
                            Version = data.Substring(0, 2) + "." + data.Substring(2, 2) + "." + data.Substring(4, 2);
                        }
                        // Any other generator type leaves Version empty. An empty string is not
                        // null, so it still counts as a received revision for the information
                        // flag.
                        this.GeneratorConfiguration.SoftwareRevision = Version;
                        if (this.GeneratorConfiguration.FilamentType != null)
                        {
                            if (this.GeneratorConfiguration.KiloWattRating != null)
                            {
                                hasToSendInformation = true;
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("WB"))//AEC Backup
                    {
                        // Stored as a non-zero test with no send flag set.
                        this.WorkstationParameters.AECStatus = Convert.ToBoolean(GetDataValue(DataToProcess));
                    }
                    else if (GeneratorParameter.Contains("WI"))//input and interfaces options of the generator
                    {
                        // Interface options are stored as a byte with no send flag set.
                        this.WorkstationParameters.InterfaceOptions = Convert.ToByte(GetDataValue(DataToProcess));
                    }
                    else if (GeneratorParameter.Contains("WF"))//Functional  options of the generator
                    {
                        // Functional options are stored the same way, with no flag.
                        this.WorkstationParameters.FunctionalOptions = Convert.ToByte(GetDataValue(DataToProcess));
                    }
                    else if (GeneratorParameter.Contains("CN"))//cine run time capacity
                    {
                        // Cine capacity must fit a signed 16-bit value. It is stored and flagged
                        // only on change.
                        short value = Convert.ToInt16(GetDataValue(DataToProcess));
                        if (value != SystemParameters.CineRunTimeCapacity)
                        {
                            hasToSendSystem = true;
                            SystemParameters.CineRunTimeCapacity = value;
                        }
                    }
                    else if (GeneratorParameter.Contains("TD"))//table direction
                    {
                        // Table direction is stored and flagged only on change, as a non-zero
                        // test.
                        bool value = Convert.ToBoolean(GetDataValue(DataToProcess));
                        if (value != SystemParameters.TableDirection)
                        {
                            hasToSendSystem = true;
                            SystemParameters.TableDirection = value;
                        }
                    }
                    else if (GeneratorParameter.Contains("TU"))//tube  selection
                    {
                        // Tube selection follows the same change-only rule.
                        bool value = Convert.ToBoolean(GetDataValue(DataToProcess));
                        if (value != SystemParameters.TubeSelection)
                        {
                            hasToSendSystem = true;
                            SystemParameters.TubeSelection = value;
                        }
                    }
                    else if (GeneratorParameter.Contains("DA"))//DAP aggregated
                    {
                        // The accumulated DAP is stored as received, with no scaling, and flagged
                        // only on change.
                        int aggregatedValue = Convert.ToInt32(GetDataValue(DataToProcess));
                        if (DAPParameters.DapAccumulated != aggregatedValue)
                        {
                            DAPParameters.DapAccumulated = aggregatedValue;
                            hasToSendDAP = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("DR"))//DAP rate
                    {
                        // The DAP rate is accepted only during fluoro, so a DR message that
                        // arrives after FLX0 has reset the rate cannot restore a value.
                        if (scopyOn == true)
                        {
                            // The rate arrives in tenths: 57 becomes 5.7.
                            double rateValue = Convert.ToDouble(GetDataValue(DataToProcess)) / 10;
                            if (DAPParameters.DapRate != rateValue)
                            {
                                DAPParameters.DapRate = rateValue;
                                hasToSendDAP = true;
                            }
                        }
                    }
                    else if (GeneratorParameter.Contains("DZ"))//DAP aggregated - reset
                    {
                        // DZ resets the accumulated DAP to zero, flagging only if it was not
                        // already zero.
                        int aggregatedValue = 0;
                        if (DAPParameters.DapAccumulated != aggregatedValue)
                        {
                            DAPParameters.DapAccumulated = aggregatedValue;
                            hasToSendDAP = true;
                        }
                    }
                    else if (GeneratorParameter.Contains("DS"))//DAP status
                    {
                        // The DAP status is stored first, so the checks below read the value just
                        // received.
                        int statusValue = Convert.ToInt32(GetDataValue(DataToProcess));
                        if (DAPParameters.DapStatus != statusValue)
                        {
                            DAPParameters.DapStatus = statusValue;
                            hasToSendDAP = true;
                        }
                        // Only in state 5 does a status of 1 enable DAP and start the DAP test
                        // through the serial port object.
                        if (myState == 5)
                        {
                            if (DAPParameters.DapStatus == 1)
                            {
                                dapEnabled = true;
                                if (StartupDAPTestProcessing != null)
                                {
                                    StartupDAPTestProcessing(this, new BoolEventArgs(true));
                                }
                                // StartDAPTest is called only after StartupDAPTestProcessing(true)
                                // has been raised.
                                _serialPortObject.StartDAPTest();
                            }
                        }
                        // Any status other than 1 disables DAP, resets myState to 0 and reports
                        // communications as established, whatever state the service was in.
                        if (DAPParameters.DapStatus != 1)
                        {
                            dapEnabled = false;
                            myState = 0;
                            generatorHardwareCommunicationsEstablished(true);
                        }
                    }
                    else if (GeneratorParameter.Contains("DT"))//DAP test value
                    {
                        // Every DT message stores the test value and sets the DAP flag, even when
                        // it repeats the last one.
                        int statusValue = Convert.ToInt32(GetDataValue(DataToProcess));
                        DAPParameters.DapTestValue = statusValue;
                        hasToSendDAP = true;
                        // The stored value is cast to int and turned into a string because
                        // getDAPTestValues exposes its codes as strings.
                        string rez = Convert.ToString((int)DAPParameters.DapTestValue);
                        // The testing and failed codes both schedule a retry. The passed code
                        // finishes startup. Any other code is only stored.
                        if (rez.Equals(getDAPTestValues().testing.value) || rez.Equals(getDAPTestValues().failed.value))
                        {
                            // A new timer is created for each testing or failed message, so
                            // repeated messages each schedule their own retry.
                            PlatinumTimer dapReEnter = new PlatinumTimer();
                            // A single wait of 3000 ms; with AutoReset false the timer does not
                            // repeat.
                            dapReEnter.Interval = 3000;
                            dapReEnter.AutoReset = false;
                            // The handler captures rez, so it acts on the code received when the
                            // timer was created.
                            dapReEnter.Elapsed += new System.Timers.ElapsedEventHandler((s, z) =>
                                {
                                    myLogs.addLogEntry("Retrying DAP test - Generator test is in progress", 6);
                                    // After a failure the result is requested again before the
                                    // test restarts. While testing, only the restart is sent.
                                    if (rez.Equals(getDAPTestValues().failed.value))
                                    {
                                        _serialPortObject.askDAPTestResult();
                                    }
                                    _serialPortObject.StartDAPTest();
                                }
                                );
                            // The retry runs on the timer's elapsed event, outside this call's try
                            // block, so its exceptions are not caught by the handler below.
                            dapReEnter.Start();
                        }
                        else if (rez.Equals(getDAPTestValues().passed.value))
                        {
                            // StartupDAPTestProcessing(false) is raised before the state changes
                            // below.
                            if (StartupDAPTestProcessing != null)
                            {
                                StartupDAPTestProcessing(this, new BoolEventArgs(false));
                            }
                            // runningDAPTest is cleared only if it is set, which leaves the same
                            // result as clearing it directly.
                            if (runningDAPTest)
                            {
                                runningDAPTest = false;
                            }
                            // Enables DAP, returns myState to 0, reports communications as
                            // established, then starts a DAP query with postMasQuery false.
                            dapEnabled = true;
                            myState = 0;
                            generatorHardwareCommunicationsEstablished(true);
                            postMasQuery = false;
                            DAPQueryTimer();
                        }
                    }
                    else if (GeneratorParameter.Contains("DV"))//we save the value
                    {
                        // DV stores the DAP test result and flags DAP only when it changes.
                        int statusValue = Convert.ToInt32(GetDataValue(DataToProcess));
                        if (DAPParameters.DapTestResult != statusValue)
                        {
                            DAPParameters.DapTestResult = statusValue;
                            hasToSendDAP = true;
                        }
                    }
                }
                catch (Exception x)
                {
                    // Every exception from parsing, conversion, indexing or a called handler ends
                    // up here with its full message. The caller still gets 0.
                    myLogs.addLogEntry("Unknown generator command - " + PlatinumTools.getEntireExceptionMessage(x), 1);
                }
            }
            // Reached for empty input, every handled message and every logged exception alike, so
            // the return value does not show success.
            return 0;
        }
    }
}
