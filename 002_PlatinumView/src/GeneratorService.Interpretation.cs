/*
 * Interprets data received from the generator and turns it into service events. A received message
 * is split into tokens, and each token is passed to ProcessReceivedData. After that, any pending
 * parameter, configuration and process notifications are sent, but only in state 0 or 6. Each
 * received message, valid or not, restarts the watchdog unless a latching HMI acknowledgement is
 * awaited. The file also simulates the end of an exposure, switches protocol test mode, and routes
 * command answers to the process managers.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {
        /// <summary>
        /// Stopping and then starting the watchdog resets its interval, so even invalid data counts
        /// as a sign of life from the generator.
        /// </summary>
        private void invalidDataReceived(object sender, EventArgs e)
        {
            if (watchdogTimer.Enabled && waitingForLatchingHMIAck == null)
            {
                watchdogTimer.Stop();
                watchdogTimer.Start();
            }
        }

        /// <summary>
        /// Raises the end events with false and clears radOn. It sets postMasQuery to true before
        /// DAPQueryTimer runs. The status event is sent only in state 0 or 6, and the master event
        /// is always "XR0".
        /// </summary>
        private void simulateRadiographyEnded()
        {
            if (GraphyScopyEmitted != null) GraphyScopyEmitted(this, new BoolEventArgs(false));
            if (XRaysEnded != null) XRaysEnded(this, new EventArgs());
            radOn = false;
            postMasQuery = true;
            DAPQueryTimer();

            if(myState == 0 || myState == 6)
                sendGeneratorStatusEvent();

            fireGeneratorMasterEvent("XR0");
        }

        /// <summary>
        /// Unlike the radiography case, this sets postMasQuery to false, clears DapRate, marks DAP
        /// as pending and sends the status event whatever the state.
        /// </summary>
        private void simulateFluoroscopyEnded()
        {
            startFluoroRefresh(false);
            scopyOn = false;
            DAPParameters.DapRate = null;
            hasToSendDAP = true;
            if (ScopyEmitted != null) ScopyEmitted(this, new BoolEventArgs(false));
            postMasQuery = false;
            DAPQueryTimer();
            sendGeneratorStatusEvent();
            fireGeneratorMasterEvent("FLX0");
        }

        private void InterpretationBis(string Data)
        {
            if (watchdogTimer.Enabled && waitingForLatchingHMIAck == null)
            {
                watchdogTimer.Stop();
                watchdogTimer.Start();
            }

            // While initialization runs, any message other than "ST001" ends it: both timers stop,
            // the state moves to 5 and the DAP status is requested.
            if (initTimer.Enabled && waitingForLatchingHMIAck == null && !Data.Equals("ST001"))
            {
                initTimer.Stop();
                tempTimer.Stop();
                myState = 5; //state to 5
                _serialPortObject.askForDAPStatus();
            }

            try
            {
                // "FN" is joined with the token that follows it; for example, "ST001 FN 12 EC" is
                // handled as "ST001", "FN 12" and "EC".
                string[] sDatas = Data.Split(' ');

                for (int i = 0; i < sDatas.Length; i++)
                {
                    string dataToInterpret = null;
                    if (sDatas[i].Equals("FN"))
                    {
                        dataToInterpret = sDatas[i] + " " + sDatas[i + 1];                        
                        // Skips the value token that was just joined to "FN".
                        i++;
                    }
                    else
                    {
                        dataToInterpret = sDatas[i];
                    }
                    ProcessReceivedData(dataToInterpret, true);
                }

                //envoi des events deporte ici plutot que apres chaque interpretation
                if (myState == 0 || myState == 6) // in operational mode or in reset mode
                {
                    if (hasToSendFluoro)
                    {
                        hasToSendFluoro = false;
                        sendFluoroscopyParametersEvent();
                    }

                    // DAP data is sent only if the HMI is waiting for it; otherwise hasToSendDAP
                    // stays true for a later message.
                    if (hasToSendDAP && hmiWaitsForDAPData)
                    {
                        sendDAPParametersEvent();
                        hasToSendDAP = false;
                    }

                    if (hasToSendRadio)
                    {
                        hasToSendRadio = false;
                        sendRadiologyParametersEvent();
                    }

                    if (hasToSendSystem)
                    {
                        hasToSendSystem = false;
                        sendSystemParametersEvent();
                    }

                    if (hasToSendInformation)
                    {
                        hasToSendInformation = false;
                        if (GeneratorConfigurationReceived != null) GeneratorConfigurationReceived(this, new ObjectEventArgs<GeneratorConfiguration>(GeneratorConfiguration));
                    }

                    //traitement command process "lecture des valeur de configuration"
                    if (wasECReceived)
                    {
                        wasECReceived = false;
                        // An EC reply answers the configuration-reading process under code 55.
                        myProcessManager.newAnswerReceived(55, true); //envoie le process s'il a une reponse correspondante
                    }
                }

            }
            catch (Exception ex)
            {
                // If any exception occurs, it is logged and the rest of the message is dropped,
                // including the event flush.
                myLogs.addLogEntry("GeneratorService couldn't interprete data : "
                    + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// Mode Test ou pas
        /// </summary>
        /// <param name="test"></param>
        public void setTestMode(bool test)
        {
            runningProtocolsTest = test;
            // Entering test mode turns off hasToRefreshAll and deletes the previous test result
            // file; leaving test mode turns refresh back on.
            if (runningProtocolsTest)
            {
                hasToRefreshAll = false;
                myLogs.deleteProtocolsTestResultFile();
            }
            else
            {
                hasToRefreshAll = true;
            }
        }

        /// <summary>
        /// verifie que la reponse au dernier envoie ai bien était traité
        /// </summary>
        /// <param name="possibleAnswer"></param>
        /// <returns></returns>
        private bool verifyNextCommandProcess(int possibleAnswer)
        {
            // The answer goes to the process manager first, then to the WS list, then to the
            // fluoroscopy mode list; evaluation stops at the first one that returns true.
            return myProcessManager.newAnswerReceived(possibleAnswer, true)
                || forEachSelectableWS.newAnswerReceived(possibleAnswer, true)
                || forEachSelectableFluoroMode.newAnswerReceived(possibleAnswer, true);
        }
    }
}
