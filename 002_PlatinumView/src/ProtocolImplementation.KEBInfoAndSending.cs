/*
 * Turns numeric fault codes reported by the table into localized "ET"/"WT" message text, forwards
 * table error and position-reached events to this class's own events, and sends byte packets to
 * the mover. fillKEBInfo picks a lookup table from the packet type (62 or 63) and appends one
 * formatted entry to the caller's error or warning string. tableErrorReceived maps an integer code
 * to a message and raises TableError, except for code 11, which calls askForErrorDetails instead.
 * The sendPacket overloads share one path: the single-answer form wraps its answer type in a set,
 * and the set form checks the connection, then either sends under the atomicSendings lock or hands
 * the packet to tableIsNotAvailable while waitingForTableAvailability is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using System.Windows.Controls;

namespace PlatinumView {
    /// <summary>
    /// Here are all the methods to send data to the mover
    /// </summary>
    public partial class ProtocolImplementation {

        /// <summary>
        /// Appends at most one entry per call to either errors or warnings, and never both; the ref
        /// strings accumulate across repeated calls, so one string can hold faults for several
        /// axes. Each entry has the form "code axisName : text - ", ending in a " - " separator. A
        /// code with no matching case, or a packetType other than 62 or 63, leaves both strings
        /// unchanged. For example, packetType 62 with var 1 on axis "X" appends "ET117 X : "
        /// followed by tableError117 and " - " to errors.
        /// </summary>
        public void fillKEBInfo(ref string warnings, ref string errors, byte var, string axisName, int packetType)
        {
            // The language settings are read once per call, so every entry appended by this call
            // uses the same translation set.
            LanguageSettings language = myApp.myLanguageSettings;

            // Packet type 62 and packet type 63 use separate code tables, so the same byte can
            // mean different faults; var 3 is ET119 here but ET186 under type 63.
            if (packetType == 62)
            {
                switch (var)
                {
                    // Zero means no fault for this axis under packet type 62, so nothing is
                    // appended.
                    case 0 :
                        //do nothing
                        break;
                    case 1 :
                        errors += "ET117 " + axisName + " : " + language.traductions.tableError117 + " - ";
                        break;
                    case 2 :
                        errors += "ET118 " + axisName + " : " + language.traductions.tableError118 + " - ";
                        break;
                    case 3 :
                        errors += "ET119 " + axisName + " : " + language.traductions.tableError119 + " - ";
                        break;
                    case 4 :
                        errors += "ET120 " + axisName + " : " + language.traductions.tableError120 + " - ";
                        break;
                    case 6 :
                        errors += "ET122 " + axisName + " : " + language.traductions.tableError122 + " - ";
                        break;
                    case 8 :
                        errors += "ET123 " + axisName + " : " + language.traductions.tableError123 + " - ";
                        break;
                    case 9 :
                        errors += "ET124 " + axisName + " : " + language.traductions.tableError124 + " - ";
                        break;
                    case 12 :
                        errors += "ET125 " + axisName + " : " + language.traductions.tableError125 + " - ";
                        break;
                    case 13 :
                        errors += "ET126 " + axisName + " : " + language.traductions.tableError126 + " - ";
                        break;
                    case 14 :
                        errors += "ET127 " + axisName + " : " + language.traductions.tableError127 + " - ";
                        break;
                    case 15 :
                        // The ET numbers do not follow the order of var. For example, var 15 maps
                        // to ET121, while var 6 maps to ET122. Anyone adding or changing a code
                        // must copy the pairing from the code table, not guess it from the
                        // neighbouring cases.
                        errors += "ET121 " + axisName + " : " + language.traductions.tableError121 + " - ";
                        break;
                    case 16 :
                        errors += "ET128 " + axisName + " : " + language.traductions.tableError128 + " - ";
                        break;
                    case 18 :
                        errors += "ET129 " + axisName + " : " + language.traductions.tableError129 + " - ";
                        break;
                    case 19 :
                        errors += "ET130 " + axisName + " : " + language.traductions.tableError130 + " - ";
                        break;
                    case 21 :
                        errors += "ET134 " + axisName + " : " + language.traductions.tableError134 + " - ";
                        break;
                    case 22 :
                        errors += "ET138 " + axisName + " : " + language.traductions.tableError138 + " - ";
                        break;
                    case 23 :
                        errors += "ET139 " + axisName + " : " + language.traductions.tableError139 + " - ";
                        break;
                    case 30 :
                        errors += "ET135 " + axisName + " : " + language.traductions.tableError135 + " - ";
                        break;
                    case 31 :
                        errors += "ET136 " + axisName + " : " + language.traductions.tableError136 + " - ";
                        break;
                    case 32 :
                        errors += "ET137 " + axisName + " : " + language.traductions.tableError137 + " - ";
                        break;
                    case 33 :
                        errors += "ET131 " + axisName + " : " + language.traductions.tableError131 + " - ";
                        break;
                    case 34 :
                        errors += "ET150 " + axisName + " : " + language.traductions.tableError150 + " - ";
                        break;
                    case 35 :
                        errors += "ET151 " + axisName + " : " + language.traductions.tableError151 + " - ";
                        break;
                    case 39 :
                        errors += "ET140 " + axisName + " : " + language.traductions.tableError140 + " - ";
                        break;
                    case 44 :
                        errors += "ET141 " + axisName + " : " + language.traductions.tableError141 + " - ";
                        break;
                    case 45 :
                        errors += "ET142 " + axisName + " : " + language.traductions.tableError142 + " - ";
                        break;
                    case 46 :
                        errors += "ET143 " + axisName + " : " + language.traductions.tableError143 + " - ";
                        break;
                    case 47 :
                        errors += "ET144 " + axisName + " : " + language.traductions.tableError144 + " - ";
                        break;
                    case 49 :
                        errors += "ET145 " + axisName + " : " + language.traductions.tableError145 + " - ";
                        break;
                    case 50 :
                        errors += "ET146 " + axisName + " : " + language.traductions.tableError146 + " - ";
                        break;
                    case 51 :
                        errors += "ET147 " + axisName + " : " + language.traductions.tableError147 + " - ";
                        break;
                    case 52 :
                        errors += "ET148 " + axisName + " : " + language.traductions.tableError148 + " - ";
                        break;
                    case 53 :
                        errors += "ET149 " + axisName + " : " + language.traductions.tableError149 + " - ";
                        break;
                    case 54 :
                        errors += "ET132 " + axisName + " : " + language.traductions.tableError132 + " - ";
                        break;
                    case 55 :
                        errors += "ET133 " + axisName + " : " + language.traductions.tableError133 + " - ";
                        break;
                    case 56:
                        errors += "ET154 " + axisName + " : " + language.traductions.tableError154 + " - ";
                        break;
                    case 57:
                        errors += "ET152 " + axisName + " : " + language.traductions.tableError152 + " - ";
                        break;
                    case 58:
                        errors += "ET153 " + axisName + " : " + language.traductions.tableError153 + " - ";
                        break;
                    case 59:
                        errors += "ET155 " + axisName + " : " + language.traductions.tableError155 + " - ";
                        break;
                    case 60:
                        errors += "ET156 " + axisName + " : " + language.traductions.tableError156 + " - ";
                        break;
                    case 62:
                        errors += "ET162 " + axisName + " : " + language.traductions.tableError162 + " - ";
                        break;
                    // warnings
                    case 87 :
                        // From here on, the type 62 cases append to warnings instead of errors and
                        // use the "WT" prefix. Byte values 87 and above fall in this range, but
                        // not every value in it has a case.
                        warnings += "WT110 " + axisName + " : " + language.traductions.tableWarning110 + " - ";
                        break;
                    case 89 :
                        warnings += "WT111 " + axisName + " : " + language.traductions.tableWarning111 + " - ";
                        break;
                    case 90:
                        warnings += "WT112 " + axisName + " : " + language.traductions.tableWarning112 + " - ";
                        break;
                    case 93:
                        warnings += "WT113 " + axisName + " : " + language.traductions.tableWarning113 + " - ";
                        break;
                    case 94:
                        warnings += "WT117 " + axisName + " : " + language.traductions.tableError143 + " - ";
                        break;
                    case 95:
                        warnings += "WT118 " + axisName + " : " + language.traductions.tableError144 + " - ";
                        break;
                    case 96:
                        warnings += "WT114 " + axisName + " : " + language.traductions.tableWarning114 + " - ";
                        break;
                    case 97:
                        warnings += "WT119 " + axisName + " : " + language.traductions.tableError135 + " - ";
                        break;
                    case 99:
                        warnings += "WT115 " + axisName + " : " + language.traductions.tableWarning115 + " - ";
                        break;
                    case 100:
                        warnings += "WT116 " + axisName + " : " + language.traductions.tableWarning116 + " - ";
                        break;
                    case 102:
                        warnings += "WT120 " + axisName + " : " + language.traductions.tableError140 + " - ";
                        break;
                    case 103:
                        warnings += "WT121 " + axisName + " : " + language.traductions.tableError139 + " - ";
                        break;
                    case 104:
                        warnings += "WT122 " + axisName + " : " + language.traductions.tableError141 + " - ";
                        break;
                    case 105:
                        warnings += "WT123 " + axisName + " : " + language.traductions.tableError142 + " - ";
                        break;
                    case 107:
                        warnings += "WT124 " + axisName + " : " + language.traductions.tableError132 + " - ";
                        break;
                }
            } else if (packetType == 63)
            {
                // In packet type 63, errors and warnings are mixed across the whole byte range.
                // Cases 91, 94 and 95 write to warnings, and every other case writes to errors.
                switch (var)
                {
                    case 3 :
                        errors += "ET186 " + axisName + " : " + language.traductions.tableError186 + " - ";
                        break; 
                    case 4 :
                        errors += "ET187 " + axisName + " : " + language.traductions.tableError187 + " - ";
                        break;
                    case 5 :
                        errors += "ET188 " + axisName + " : " + language.traductions.tableError188 + " - ";
                        break;
                    case 6:
                        errors += "ET189 " + axisName + " : " + language.traductions.tableError189 + " - ";
                        break;
                    case 7 :
                        errors += "ET190 " + axisName + " : " + language.traductions.tableError190 + " - ";
                        break;
                    case 9 :
                        errors += "ET191 " + axisName + " : " + language.traductions.tableError191 + " - ";
                        break;
                    case 10 :
                        errors += "ET192 " + axisName + " : " + language.traductions.tableError192 + " - ";
                        break;
                    case 12 :
                        errors += "ET193 " + axisName + " : " + language.traductions.tableError193 + " - ";
                        break;
                    case 14 :
                        errors += "ET194 " + axisName + " : " + language.traductions.tableError194 + " - ";
                        break;
                    case 16 :
                        errors += "ET195 " + axisName + " : " + language.traductions.tableError195 + " - ";
                        break;
                    case 18 :
                        errors += "ET196 " + axisName + " : " + language.traductions.tableError196 + " - ";
                        break;
                    case 20 :
                        errors += "ET197 " + axisName + " : " + language.traductions.tableError197 + " - ";
                        break;
                    case 21 :
                        errors += "ET198 " + axisName + " : " + language.traductions.tableError198 + " - ";
                        break;
                    case 22 :
                        errors += "ET199 " + axisName + " : " + language.traductions.tableError199 + " - ";
                        break;
                    case 23 :
                        errors += "ET200 " + axisName + " : " + language.traductions.tableError200 + " - ";
                        break;
                    case 24 :
                        errors += "ET201 " + axisName + " : " + language.traductions.tableError201 + " - ";
                        break;
                    case 38:
                        errors += "ET202 " + axisName + " : " + language.traductions.tableError201 + " - ";
                        break;
                    case 40 :
                        errors += "ET203 " + axisName + " : " + language.traductions.tableError203 + " - ";
                        break;
                    case 43 :
                        errors += "ET204 " + axisName + " : " + language.traductions.tableError204 + " - ";
                        break;
                    case 44 :
                        errors += "ET205 " + axisName + " : " + language.traductions.tableError205 + " - ";
                        break;
                    case 52 :
                        errors += "ET206 " + axisName + " : " + language.traductions.tableError206 + " - ";
                        break;
                    case 56 :
                        errors += "ET207 " + axisName + " : " + language.traductions.tableError207 + " - ";
                        break;
                    case 57 :
                        errors += "ET208 " + axisName + " : " + language.traductions.tableError208 + " - ";
                        break;
                    case 58 :
                        errors += "ET209 " + axisName + " : " + language.traductions.tableError209 + " - ";
                        break;
                    case 59 :
                        errors += "ET210 " + axisName + " : " + language.traductions.tableError210 + " - ";
                        break;
                    case 62 :
                        errors += "ET211 " + axisName + " : " + language.traductions.tableError211 + " - ";
                        break;
                    case 63 :
                        errors += "ET212 " + axisName + " : " + language.traductions.tableError212 + " - ";
                        break;
                    case 64 :
                        errors += "ET213 " + axisName + " : " + language.traductions.tableError213 + " - ";
                        break;
                    case 65 :
                        errors += "ET214 " + axisName + " : " + language.traductions.tableError214 + " - ";
                        break;
                    case 66 :
                        errors += "ET215 " + axisName + " : " + language.traductions.tableError186 + " - ";
                        break;
                    case 67 :
                        errors += "ET216 " + axisName + " : " + language.traductions.tableError216 + " - ";
                        break;
                    case 68 :
                        errors += "ET217 " + axisName + " : " + language.traductions.tableError217 + " - ";
                        break;
                    case 69 :
                        errors += "ET218 " + axisName + " : " + language.traductions.tableError218 + " - ";
                        break;
                    case 89 :
                        errors += "ET219 " + axisName + " : " + language.traductions.tableError219 + " - ";
                        break;
                    case 90 :
                        errors += "ET220 " + axisName + " : " + language.traductions.tableError220 + " - ";
                        break;
                    case 92:
                        errors += "ET221 " + axisName + " : " + language.traductions.tableError221 + " - ";
                        break;
                    case 93:
                        errors += "ET222 " + axisName + " : " + language.traductions.tableError221 + " - ";
                        break;
                    case 96 :
                        errors += "ET223 " + axisName + " : " + language.traductions.tableError223 + " - ";
                        break;
                    case 97 :
                        errors += "ET224 " + axisName + " : " + language.traductions.tableError224 + " - ";
                        break;
                    case 98:
                        errors += "ET225 " + axisName + " : " + language.traductions.tableError225 + " - ";
                        break;
                    case 99:
                        errors += "ET226 " + axisName + " : " + language.traductions.tableError225 + " - ";
                        break;
                    case 100:
                        // Cases 100 to 103 build their text from a prefix, an index and a suffix
                        // rather than from one string. For example, var 101 appends "ET228 axis :
                        // " followed by tableError227_pre, " 2 ", tableError227_post and " - ".
                        errors += "ET227 " + axisName + " : " + language.traductions.tableError227_pre + " 1 " + language.traductions.tableError227_post + " - ";
                        break;
                    case 101:
                        errors += "ET228 " + axisName + " : " + language.traductions.tableError227_pre + " 2 " + language.traductions.tableError227_post + " - ";
                        break;
                    case 102:
                        errors += "ET229 " + axisName + " : " + language.traductions.tableError227_pre + " 3 " + language.traductions.tableError227_post + " - ";
                        break;
                    case 103:
                        errors += "ET230 " + axisName + " : " + language.traductions.tableError227_pre + " 4 " + language.traductions.tableError227_post + " - ";
                        break;
                    case 104:
                        errors += "ET231 " + axisName + " : " + language.traductions.tableError231 + " - ";
                        break;
                    case 105:
                        errors += "ET232 " + axisName + " : " + language.traductions.tableError232 + " - ";
                        break;
                    case 106:
                        errors += "ET233 " + axisName + " : " + language.traductions.tableError233 + " - ";
                        break;
                    case 107:
                        errors += "ET234 " + axisName + " : " + language.traductions.tableError234 + " - ";
                        break;
                    case 119:
                        errors += "ET235 " + axisName + " : " + language.traductions.tableError235 + " - ";
                        break;
                    case 120:
                        errors += "ET236 " + axisName + " : " + language.traductions.tableError236 + " - ";
                        break;
                    // Case order inside a switch does not affect matching, so this warning case
                    // can sit after error cases with higher values.
                    case 91:
                        warnings += "WT147 " + axisName + " : " + language.traductions.tableWarning147 + " - ";
                        break;                    
                    case 94:
                        // Cases 94 and 95 share the same prefix and suffix. Only the inserted
                        // letter differs, " A " for WT148 and " B " for WT149.
                        warnings += "WT148 " + axisName + " : " + language.traductions.tableWarning148_pre + " A " + language.traductions.tableWarning148_post + " - ";
                        break;
                    case 95:
                        warnings += "WT149 " + axisName + " : " + language.traductions.tableWarning148_pre + " B " + language.traductions.tableWarning148_post + " - ";
                        break;
                }
            }            
        }

        /// <summary>
        /// This method is called when an error is received from the table.
        /// </summary>
        /// <param name="sender">The object emitting the event.</param>
        /// <param name="ca">Some information about the event and which error it is.</param>
        private void tableErrorReceived(object sender, IntEventArgs ca)
        {
            // Every outcome except code 11 raises TableError once with a single message. This
            // method does not accumulate text the way fillKEBInfo does.
            LanguageSettings language = myApp.myLanguageSettings;
            // Cleared only by code 11, whose report is handled through askForErrorDetails rather
            // than through an event raised here.
            bool shouldCreateError = true;
			// This default message is what gets raised for any code without its own case,
			// including code 1.
			string message = "ET93 : " + language.traductions.unknownTableError;            

            switch(ca.myParam)
            {
                // Case order does not matter in the switch, so codes appear out of numeric order.
                // A new code only needs its own case label.
                case 2:
					message = "ET94 : " + language.traductions.outOfRangeTableError;
					break;

                case 0:
					message = "ET95 : " + language.traductions.positionNotReachedTableError;
					break;

                case 3:
					message = "ET96 : " + language.traductions.trackingImpossibleTableError;
					break;

                case 4:
					message = "ET92 : " + language.traductions.setPositionImpossible;
					break;

				case 20:
					message = "ET80 : " + language.traductions.tableError80;
					break;

				case 21:
					// Code 21 builds a "WT" warning text, but it still goes out through TableError
					// with resettable false, like the error codes.
					message = "WT55 : " + language.traductions.tableWarning55;
					break;

                case 11:
                    // Code 11 raises no event here. askForErrorDetails is called instead, and the
                    // flag below skips building an ErrorInformation.
                    askForErrorDetails();
                    shouldCreateError = false;
                    break;
                // Code 1 breaks without changing the message, so it produces the same ET93
                // unknown-error report as an unlisted code.
                case 1:
                    break;
            }

            if (shouldCreateError)
            {
                // A new ErrorInformation is built for each report, so subscribers never share one
                // instance between two errors.
                ErrorInformation info = new ErrorInformation();
                info.errorMessage = message;
                // Every error raised from this method is marked not resettable, whatever the code.
                info.resettable = false;
                // The null check skips raising when nothing is subscribed. Without it, invoking
                // the event with no subscribers would throw a NullReferenceException.
                if (TableError != null) TableError(this, new ObjectEventArgs<ErrorInformation>(info));
            }
        }

        private void tableWarningReceived(object sender, IntEventArgs ca)
        {
        }


        /// <summary>
        /// This method is called when the position is successfully reached.
        /// </summary>
        /// <param name="sender">The object emitting the event.</param>
        /// <param name="ca">Some additional information about the event</param>
        private void positionReachedReceived(object sender, EventArgs ca)
        {
            // The event is raised again with this object as sender and with fresh EventArgs.
            // Subscribers therefore see the ProtocolImplementation, not the original sender, and
            // do not receive the original ca.
            if(PositionReached != null) PositionReached(this, new EventArgs());
        }

        #region Packets2Send

        /// <summary>
        /// Send the luminosity change packet.
        /// </summary>
        /// <param name="increase">Should it increase the luminosity ? If not, it will decrease it.</param>
        public void setLuminosity(bool increase)
        {
            // The two arguments to SetPacket are passed through as given. The single Data item
            // added next carries the direction of the change.
            SetPacket txPacket = new SetPacket(11, 3);
            // increase true adds Data(1, 1) and false adds Data(1, 0), so the direction travels as
            // a 1 or a 0 in the same slot.
            if (increase) txPacket.Add(new Data(1, 1));
            else txPacket.Add(new Data(1, 0));
            // Answer type 128 is the only answer registered for this packet. The bool from
            // sendPacket is discarded, so a packet that is not sent (no connection, or table
            // unavailable) gives the caller no sign of it.
            sendPacket(txPacket.getBytes(), 128);
        }

        /// <summary>
        /// Send a packet to the mover and ensure that it arrives.
        /// </summary>
        /// <param name="b">The packet.</param>
        /// <param name="answerType">The type of the answer.</param>
        /// <returns>True if successfull, false if not.</returns>
        public bool sendPacket(byte[] b, int answerType)
        {
            // The single answer type is wrapped in a one-element set so that both overloads go
            // through the same send logic below.
            HashSet<int> myHashSet = new HashSet<int>();
            myHashSet.Add(answerType);
            return sendPacket(b, myHashSet);
        }

        /// <summary>
        /// Send a packet to the mover and ensure that it arrives, with multiple possible answers.
        /// </summary>
        /// <param name="b">The packet.</param>
        /// <param name="answerTypes">The possible set answer types.</param>
        /// <returns>True if successfull, false if not.</returns>
        public bool sendPacket(byte[] b, HashSet<int> answerTypes)
        {
            // A null packet is logged at level 1 and rejected before the connection is checked, so
            // it never reaches the lock or the socket.
            if (b == null)
            {
                myLogs.addLogEntry("trying to send null packet to the mover!", 1);
                return false;
            }

            // When the hardware connection has not been initiated, the method falls through to
            // return false and logs nothing.
            if (myInterface.isHardwareConnectionInitiated())
            {
                // Holding atomicSendings makes the availability check, the startAckTimer call and
                // the send one step for every caller that locks the same object. Two threads
                // therefore cannot interleave between the check and the send.
                lock (atomicSendings)
                {
                    // While waitingForTableAvailability is set, nothing is written to the socket.
                    // The packet and its answer types go to tableIsNotAvailable instead.
                    if (!waitingForTableAvailability)
                    {
                        // startAckTimer runs before the bytes are written, so whatever it records
                        // for this packet and its answer types is already in place when the answer
                        // could come back.
                        startAckTimer(b, answerTypes);

                        // The raw bytes are wrapped in a MoverPacketType, and the second
                        // constructor argument is always true on this path.
                        MoverPacketType mpt = new MoverPacketType(b, true);
                        mySocketConnection.sendImmediatly(mpt);
                        // True means only that the packet was handed to sendImmediatly. It does
                        // not mean an answer of one of the expected types has arrived.
                        return true;
                    }
                    else
                    {
                        // The packet and its answer types are passed to tableIsNotAvailable, but
                        // the caller still gets false, the same result as a failed send.
                        tableIsNotAvailable(b, answerTypes);
                        return false;
                    }
                }
            }

            // This is reached only when the hardware connection has not been initiated.
            return false;
        }

        #endregion
    }
}
