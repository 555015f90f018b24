/*
 * Turns the 24-character bit fields of table warning records into one concatenated warning text,
 * and builds the byte packets this class sends to the table. getWarnings uses the record's code to
 * pick one of seven bit layouts; most bits add translated text, while a few raise events instead
 * (service key, emergency button, direct mode, tomography cancelled, table sleeping). The static
 * builders return byte arrays made from a GetPacket holding a list of ushort identifiers or a
 * SetPacket holding Data pairs. The instance methods build a similar packet and pass it straight
 * to sendPacket, together with 128 or a set of reply types. The calibration queries read
 * myApp.settings.PositiveTiltingClockwise on every call, so the identifiers they request depend on
 * that setting at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatinumView
{
    // handles the translation of Mover protocol messages into human readable messages
    public partial class ProtocolImplementation
    {
        #region csBrasil
        /// <summary>
        /// Returns the warning texts for one record, joined with no separator in the order the bits
        /// are checked. It returns an empty string when no text bit is set, when the code is
        /// unknown, or when the field is not exactly 24 characters long. Each position is compared
        /// with the character '1', so any other character, including '0' or a space, counts as
        /// clear. Example: code 2 with '1' only at index 7 returns "WT25 : " followed by
        /// tableWarning25.
        /// </summary>
        public string getWarnings(StringData d)
        {
            String ans = "";
            // The code selects the bit layout below. Values outside 0 to 6 match no case, so the
            // method returns "" and raises no event.
            int code = d.GetHCode();
            String data = d.GetField();
            // Translations come from the language settings that are active when the record is
            // handled, so the returned text follows the current language.
            LanguageSettings lSets = myApp.myLanguageSettings;

            // Count() is the LINQ count of characters in the string. This check guards every index
            // read from 0 to 23. A rejected field is logged at level 1 and returns before any
            // event is raised, so a malformed code 1 record leaves the sleep state and direct mode
            // unchanged.
            if (data.Count() != 24)
            {
                myLogs.addLogEntry("Unable to translate table warnings - " + data, 1);
                return ans;
            }

            switch (code)
            {
                // In code 0, index 6 and index 7 are control bits, not text. Indexes 3 to 5 append
                // their translation without a "WTn : " label, and index 2 adds nothing.
                case 0:
                    if (data[0].Equals('1')) ans += "WT1 : " + lSets.traductions.tableWarning1;
                    if (data[1].Equals('1')) ans += "WT2 : " + lSets.traductions.tableWarning2;
                    if (data[2].Equals('1')) ans += "";
                    if (data[3].Equals('1')) ans += lSets.traductions.tableWarning3;
                    if (data[4].Equals('1')) ans += lSets.traductions.tableWarning4;
                    if (data[5].Equals('1')) ans += lSets.traductions.tableWarning5;
                    // ServiceKey and EmergencyButtonEvent receive the bit's state on every code 0
                    // record, true or false, so a '0' also reaches listeners. Both are raised
                    // before any later text bits are read.
                    if (ServiceKey != null) ServiceKey(null, new BoolEventArgs(data[6].Equals('1')), false);
                    if (EmergencyButtonEvent != null) EmergencyButtonEvent(null, new BoolEventArgs(data[7].Equals('1')), false);
                    if (data[8].Equals('1')) ans += "WT7 : " + lSets.traductions.tableWarning7;
                    if (data[9].Equals('1')) ans += "WT8 : " + lSets.traductions.tableWarning8;
                    if (data[10].Equals('1')) ans += "WT9 : " + lSets.traductions.tableWarning9;
                    if (data[11].Equals('1')) ans += "WT10 : " + lSets.traductions.tableWarning10;
                    if (data[12].Equals('1')) ans += "WT11 : " + lSets.traductions.tableWarning11;
                    if (data[13].Equals('1')) ans += "WT12 : " + lSets.traductions.tableWarning12;
                    if (data[14].Equals('1')) ans += "WT13 : " + lSets.traductions.tableWarning13;
                    if (data[15].Equals('1')) ans += "WT14 : " + lSets.traductions.tableWarning14;
                    if (data[16].Equals('1')) ans += "WT135 : " + lSets.traductions.tableWarning135;
                    if (data[17].Equals('1')) ans += "WT16 : " + lSets.traductions.tableWarning16;
                    if (data[18].Equals('1')) ans += "WT17 : " + lSets.traductions.tableWarning17;
                    if (data[19].Equals('1')) ans += "WT18 : " + lSets.traductions.tableWarning18;
                    if (data[20].Equals('1')) ans += "WT19 : " + lSets.traductions.tableWarning19;
                    if (data[21].Equals('1')) ans += "WT20 : " + lSets.traductions.tableWarning20;
                    if (data[22].Equals('1')) ans += "WT21 : " + lSets.traductions.tableWarning21;
                    if (data[23].Equals('1')) ans += "WT22 : " + lSets.traductions.tableWarning22;
                    break;
                // Code 1 mixes text warnings with control bits: 6 and 2 raise TomographyCancelled, 0 drives DirectModeInputEvent,
                // 11 drives the sleep state.
                case 1:
                    // Code 1 checks indexes 7 down to 0 first and then 8 up to 23, so the text
                    // order follows that sequence rather than index order.
                    if (data[7].Equals('1')) ans += "WT23 : " + lSets.traductions.tableWarning23;
                    if (data[6].Equals('1'))
                    {
                        ans += "WT24 : " + lSets.traductions.tableWarning24;
                        // WT24 both adds text and raises TomographyCancelled, so listeners react even if the text
                        // is never shown.
                        if (TomographyCancelled != null) TomographyCancelled(null, new EventArgs());
                    }
                    if (data[5].Equals('1')) ans += "WT69 : " + lSets.traductions.tableWarning69;
                    if (data[4].Equals('1')) ans += "WT70 : " + lSets.traductions.tableWarning70;
                    if (data[3].Equals('1')) ans += "WT71 : " + lSets.traductions.tableWarning71;
                    // Bit 2 adds no text, only TomographyCancelled; because it sits under the data[2] check, TomographyCancelled
                    // may fire twice for one record when bits 6 and 2 are both set.
                    if (data[2].Equals('1'))
                        if (TomographyCancelled != null) TomographyCancelled(null, new EventArgs());//this warning causes a shutdown on the table, so the tomography must be cancelled if its active
                    // This bit appends a fixed English sentence instead of a translation, ending
                    // in " - ", so it stays in English whatever language is active.
                    if (data[1].Equals('1')) ans += "The MoVer needs to use the CONFIG_SFD.dat default file - ";
                    // DirectModeInputEvent receives the bit state on every code 1 record, true or false, so a
                    // cleared bit also clears the listener's state.
                    if (data[0].Equals('1'))
                    {
                        if (DirectModeInputEvent != null) DirectModeInputEvent(null, new BoolEventArgs(true), false);
                    }
                    else
                    {
                        if (DirectModeInputEvent != null) DirectModeInputEvent(null, new BoolEventArgs(false), false);
                    }
                    if (data[8].Equals('1')) ans += "WT126 : " + myApp.myLanguageSettings.traductions.tableWarning126;
                    if (data[9].Equals('1')) ans += "";
                    if (data[10].Equals('1')) ans += "WT106 : " + lSets.traductions.tableWarning106;
                    // The sleep flag is rewritten on every code 1 record, then pushed both to TableIsSleeping
                    // listeners and to the socket connection, which keep the same value.
                    if (data[11].Equals('1'))
                    {
                        tableSleeps = true;
                    }
                    else
                    {
                        tableSleeps = false;
                    }
                    // TableIsSleeping is raised with this object as sender, unlike DirectModeInputEvent and TomographyCancelled which pass
                    // null.
                    if (TableIsSleeping != null) TableIsSleeping(this, new BoolEventArgs(tableSleeps));
                    mySocketConnection.tableIsSleeping = tableSleeps;
                    // Indexes 12 to 15 use labels whose numbers differ from the translation fields
                    // they read, so each label and its field must be kept as a pair when either
                    // one is edited.
                    if (data[12].Equals('1')) ans += "WT100 : " + lSets.traductions.tableWarning105;
                    if (data[13].Equals('1')) ans += "WT99 : " + lSets.traductions.tableWarning104;
                    if (data[14].Equals('1')) ans += "WT97 : " + lSets.traductions.tableWarning102;
                    if (data[15].Equals('1')) ans += "WT96 : " + lSets.traductions.tableWarning101;
                    if (data[16].Equals('1')) ans += "WT134 : " + myApp.myLanguageSettings.traductions.tableWarning134;
                    if (data[17].Equals('1')) ans += "WT133 : " + myApp.myLanguageSettings.traductions.tableWarning133;
                    if (data[18].Equals('1')) ans += "WT132 : " + myApp.myLanguageSettings.traductions.tableWarning132;
                    if (data[19].Equals('1')) ans += "WT131 : " + myApp.myLanguageSettings.traductions.tableWarning131;
                    if (data[20].Equals('1')) ans += "WT130 : " + myApp.myLanguageSettings.traductions.tableWarning130;
                    if (data[21].Equals('1')) ans += "WT129 : " + myApp.myLanguageSettings.traductions.tableWarning129;
                    if (data[22].Equals('1')) ans += "WT128 : " + myApp.myLanguageSettings.traductions.tableWarning128;
                    if (data[23].Equals('1')) ans += "WT127 : " + myApp.myLanguageSettings.traductions.tableWarning127;

                    // The sleep flag and the direct mode state are already updated at this point,
                    // even when this record adds no text.
                    break;
                // Code 2 reads indexes 7 down to 0 and then 8 to 23. Indexes 9, 10, 16 and 17 add
                // nothing, and no bit in this code raises an event.
                case 2:
                    if (data[7].Equals('1')) ans += "WT25 : " + lSets.traductions.tableWarning25;
                    if (data[6].Equals('1')) ans += "WT26 : " + lSets.traductions.tableWarning26;
                    if (data[5].Equals('1')) ans += "WT27 : " + lSets.traductions.tableWarning27;
                    if (data[4].Equals('1')) ans += "WT28 : " + lSets.traductions.tableWarning28;
                    if (data[3].Equals('1')) ans += "WT29 : " + lSets.traductions.tableWarning29;
                    if (data[2].Equals('1')) ans += "WT30 : " + lSets.traductions.tableWarning30;
                    if (data[1].Equals('1')) ans += "WT31 : " + lSets.traductions.tableWarning31;
                    if (data[0].Equals('1')) ans += "WT32 : " + lSets.traductions.tableWarning32;

                    if (data[8].Equals('1')) ans += "WT90 : " + lSets.traductions.tableWarning90;
                    if (data[9].Equals('1')) ans += "";
                    if (data[10].Equals('1')) ans += "";
                    if (data[11].Equals('1')) ans += "WT33 : " + lSets.traductions.tableWarning33;
                    if (data[12].Equals('1')) ans += "WT34 : " + lSets.traductions.tableWarning34;
                    if (data[13].Equals('1')) ans += "WT35 : " + lSets.traductions.tableWarning35;
                    if (data[14].Equals('1')) ans += "WT36 : " + lSets.traductions.tableWarning36;
                    if (data[15].Equals('1')) ans += "WT37 : " + lSets.traductions.tableWarning37;
                    if (data[16].Equals('1')) ans += "";
                    if (data[17].Equals('1')) ans += "";
                    if (data[18].Equals('1')) ans += "WT38 : " + lSets.traductions.tableWarning38;
                    if (data[19].Equals('1')) ans += "WT39 : " + lSets.traductions.tableWarning39;
                    if (data[20].Equals('1')) ans += "WT40 : " + lSets.traductions.tableWarning40;
                    if (data[21].Equals('1')) ans += "WT41 : " + lSets.traductions.tableWarning41;
                    if (data[22].Equals('1')) ans += "WT42 : " + lSets.traductions.tableWarning42;
                    if (data[23].Equals('1')) ans += "WT43 : " + lSets.traductions.tableWarning43;
                    break;
                // Code 3 reads only indexes 8 to 23. A '1' anywhere in indexes 0 to 7 has no
                // effect. Indexes 13, 14, 19 and 20 add nothing.
                case 3:
                    if (data[8].Equals('1')) ans += "WT44 : " + lSets.traductions.tableWarning44;
                    if (data[9].Equals('1')) ans += "WT45 : " + lSets.traductions.tableWarning45;
                    if (data[10].Equals('1')) ans += "WT46 : " + lSets.traductions.tableWarning46;
                    if (data[11].Equals('1')) ans += "WT47 : " + lSets.traductions.tableWarning47;
                    if (data[12].Equals('1')) ans += "WT91 : " + lSets.traductions.tableWarning91;
                    if (data[13].Equals('1')) ans += "";
                    if (data[14].Equals('1')) ans += "";
                    if (data[15].Equals('1')) ans += "WT48 : " + lSets.traductions.tableWarning48;
                    if (data[16].Equals('1')) ans += "WT49 : " + lSets.traductions.tableWarning49;
                    if (data[17].Equals('1')) ans += "WT50 : " + lSets.traductions.tableWarning50;
                    if (data[18].Equals('1')) ans += "WT92 : " + lSets.traductions.tableWarning92;
                    if (data[19].Equals('1')) ans += "";
                    if (data[20].Equals('1')) ans += "";
                    if (data[21].Equals('1')) ans += "WT51 : " + lSets.traductions.tableWarning51;
                    if (data[22].Equals('1')) ans += "WT52 : " + lSets.traductions.tableWarning52;
                    if (data[23].Equals('1')) ans += "WT53 : " + lSets.traductions.tableWarning53;
                    break;
                // Code 4 reads indexes 7 down to 0 and 16 to 23, and ignores 8 to 15. Indexes 0 to
                // 2, 22 and 23 add nothing, so only eleven positions can produce text.
                case 4:
                    if (data[7].Equals('1')) ans += "WT54 : " + lSets.traductions.tableWarning54;
                    if (data[6].Equals('1')) ans += "WT55 : " + lSets.traductions.tableWarning55;
                    if (data[5].Equals('1')) ans += "WT56 : " + lSets.traductions.tableWarning56;
                    if (data[4].Equals('1')) ans += "WT57 : " + lSets.traductions.tableWarning57;
                    if (data[3].Equals('1')) ans += "WT58 : " + lSets.traductions.tableWarning58;
                    if (data[2].Equals('1')) ans += "";
                    if (data[1].Equals('1')) ans += "";
                    if (data[0].Equals('1')) ans += "";
                    if (data[16].Equals('1')) ans += "WT59 : " + lSets.traductions.tableWarning59;
                    if (data[17].Equals('1')) ans += "WT60 : " + lSets.traductions.tableWarning60;
                    if (data[18].Equals('1')) ans += "WT61 : " + lSets.traductions.tableWarning61;
                    if (data[19].Equals('1')) ans += "WT62 : " + lSets.traductions.tableWarning62;
                    if (data[20].Equals('1')) ans += "WT63 : " + lSets.traductions.tableWarning63;
                    if (data[21].Equals('1')) ans += "WT64 : " + lSets.traductions.tableWarning64;
                    if (data[22].Equals('1')) ans += "";
                    if (data[23].Equals('1')) ans += "";
                    break;
                // Code 5 reads indexes 7 down to 0 and 8 to 15. Indexes 16 to 23 are ignored
                // whatever they hold.
                case 5:
                    if (data[7].Equals('1')) ans += "WT65 : " + lSets.traductions.tableWarning65;
                    if (data[6].Equals('1')) ans += "";
                    if (data[5].Equals('1')) ans += "";
                    if (data[4].Equals('1')) ans += "WT93 : " + lSets.traductions.tableWarning93;
                    // WT66 and WT68 add text and also raise TomographyCancelled; TomographyCancelled can fire twice for one record
                    // if both are set.
                    if (data[3].Equals('1'))
                    {
                        ans += "WT66 : " + lSets.traductions.tableWarning66;
                        if (TomographyCancelled != null) TomographyCancelled(null, new EventArgs()); //critical warning -->cancels tomography     
                    }
                    if (data[2].Equals('1')) ans += "WT67 : " + lSets.traductions.tableWarning67;
                    if (data[1].Equals('1')) ans += "";
                    if (data[0].Equals('1'))
                    {
                        ans += "WT68 : " + lSets.traductions.tableWarning68;
                        if (TomographyCancelled != null) TomographyCancelled(null, new EventArgs()); //critical warning -->cancels tomography                        
                    }
                    if (data[8].Equals('1')) ans += "";
                    if (data[9].Equals('1')) ans += "";
                    if (data[10].Equals('1')) ans += "WT73 : " + lSets.traductions.tableWarning73;
                    if (data[11].Equals('1')) ans += "WT74 : " + lSets.traductions.tableWarning74;
                    if (data[12].Equals('1')) ans += "WT75 : " + lSets.traductions.tableWarning75;
                    if (data[13].Equals('1')) ans += "WT76 : " + lSets.traductions.tableWarning76;
                    if (data[14].Equals('1')) ans += "WT77 : " + lSets.traductions.tableWarning77;
                    if (data[15].Equals('1')) ans += "WT78 : " + lSets.traductions.tableWarning78;
                    break;

                // Code 6 reads the same positions as code 5, but no bit here raises an event.
                // Index 10 is labelled with an "ET" prefix instead of "WT".
                case 6:
                    if (data[7].Equals('1')) ans += "WT79 : " + lSets.traductions.tableWarning79;
                    if (data[6].Equals('1')) ans += "";
                    if (data[5].Equals('1')) ans += "";
                    if (data[4].Equals('1')) ans += "WT94 : " + lSets.traductions.tableWarning94;
                    if (data[3].Equals('1')) ans += "WT80 : " + lSets.traductions.tableWarning80;
                    if (data[2].Equals('1')) ans += "WT81 : " + lSets.traductions.tableWarning81;
                    if (data[1].Equals('1')) ans += "WT82 : " + lSets.traductions.tableWarning82;
                    if (data[0].Equals('1')) ans += "WT83 : " + lSets.traductions.tableWarning83;

                    if (data[8].Equals('1')) ans += "";
                    // Indexes 9 to 11 also pair labels with translation fields of different
                    // numbers, so keep each label and field together as one pair.
                    if (data[9].Equals('1')) ans += "WT98 : " + lSets.traductions.tableWarning103;
                    if (data[10].Equals('1')) ans += "ET109 : " + lSets.traductions.tableWarning99;
                    if (data[11].Equals('1')) ans += "WT95 : " + lSets.traductions.tableWarning98;
                    if (data[12].Equals('1')) ans += "WT84 : " + lSets.traductions.tableWarning84;

                    if (data[13].Equals('1')) ans += "WT85 : " + lSets.traductions.tableWarning85;

                    if (data[14].Equals('1')) ans += "WT88 : " + lSets.traductions.tableWarning88;
                    if (data[15].Equals('1')) ans += "WT89 : " + lSets.traductions.tableWarning89;
                    break;

            }
            // When several bits are set, the caller gets them as one string with no separators.
            return ans;
        }
        #endregion




        /// <summary>
        /// Builds a SetPacket(2, 3) with four Data entries, always for identifiers 55, 56, 46 and
        /// 72 in that order. Subscribing writes 1 to the first three and tableStateEventsTimeMs to
        /// 72. Unsubscribing writes 0 to all four, so both cases produce a packet of the same
        /// shape. Example: subscribe true with 500 gives (55,1), (56,1), (46,1), (72,500).
        /// </summary>
        public static byte[] getSubscriptionPacket(bool subscribe, int tableStateEventsTimeMs)
        {
            SetPacket p = new SetPacket(2, 3);
            if (subscribe)
            {
                p.Add(new Data(55, 1));
                p.Add(new Data(56, 1));
                p.Add(new Data(46, 1));
                p.Add(new Data(72, tableStateEventsTimeMs));
            }
            else
            {
                p.Add(new Data(55, 0));
                p.Add(new Data(56, 0));
                p.Add(new Data(46, 0));
                p.Add(new Data(72, 0));
            }

            return p.getBytes();
        }

        // Gets the ack packet. The length is 0 and the type is 128
        public static byte[] getAckPacket()
        {
            // The result is three bytes: 128 followed by two zero bytes. It is identical to
            // getAcknowledgePacket(0, 0).
            return new []{(byte)128,(byte)0, (byte)0};
        }

        public static byte[] getAcknowledgePacket(int ackType, int ackContent)
        {
            // Convert.ToByte throws OverflowException for values outside 0 to 255, so both ackType
            // and ackContent must fit in one byte.
            return new[] { (byte)128, System.Convert.ToByte(ackType), System.Convert.ToByte(ackContent) };
        }

        // Gets the packet to ask for all the outputs 
        public static byte[] getOutputsPollingPacket()
        {

            // Asks under type 3 for eleven identifiers. The first nine (14, 9, 2, 1, 0, 3, 10, 5,
            // 25) also begin getAxisPositionsPacket's list, which then ends with 18, 24, 23
            // instead of 42, 43.
            GetPacket p = new GetPacket(3);
            ushort[] aux = {
               14, 9,
               2, 1,
               0, 3,
               10, 5,
               25, 42, 43};

            // Identifiers are added in array order, one Add call each.
            foreach(ushort item in aux)
                p.Add(item);

            byte[] dataToSend =p.getBytes();
            return dataToSend;
        }

        //Gets the packet to ask if the grid is present
        public static byte[] getIsGridPresentPacket()
        {
            // Asks under type 7 for a single identifier, 6.
            GetPacket p = new GetPacket(7);
            p.Add((ushort)6);

            return p.getBytes();
        }

        // Gets the packet to ask for all the axis positions 
        public static byte[] getAxisPositionsPacket()
        {
            // Uses the same type 3 as the outputs poll and the same first nine identifiers, with
            // twelve identifiers in total.
            GetPacket p = new GetPacket(3);
            ushort[] aux = {
               14, 9,
               2, 1,
               0, 3,
               10, 5,
               25, 18, 24, 23 };

            foreach (ushort item in aux)
                p.Add(item);

            byte[] dataToSend = p.getBytes();
            return dataToSend;
        }

        public static byte[] getGridPositionPacket()
        {
            // Asks under type 23 for a single identifier, 0.
            GetPacket p = new GetPacket(23);
            p.Add((ushort)0);
            return p.getBytes();
        }

        // Gets the packet to difine the state of the move button 
        public static byte[] getMovePressedPacket(bool pressed)
        {
            // Builds a SetPacket(55, 1) holding one Data entry for identifier 24: 1 when pressed,
            // 0 when released. Sending both states lets the table see the release as well as the
            // press.
            SetPacket p = new SetPacket(55, 1);

            if (pressed)
                p.Add(new Data(24, 1));
            else
                p.Add(new Data(24, 0));

            return p.getBytes();
        }

        // Gets the packet to ask for the collimator positions 
        public static byte[] getCollimatorPositionsPacket()
        {
            // Asks under type 22 for the four identifiers 0, 1, 5 and 35.
            GetPacket p = new GetPacket(22);
            ushort[] aux = {0, 1,
              5, 35};

            foreach (ushort item in aux)
                p.Add(item);

            return p.getBytes();
        }

        // The jogs are in deadman mode so on the joystick release they should be in position 0 
        public static CommandsPosition getEmptyJogsCommands()
        {

            // Each call returns a new object with every button false and every joystick axis at 0,
            // including J3z. A caller can change the returned object without affecting later
            // calls.
            CommandsPosition p = new CommandsPosition();
            p.colMaxPressed = false;
            p.colMedPressed = false;
            p.colMinPressed = false;
            p.compressorDownPressed = false;
            p.compressorUpPressed = false;
            p.J1_DM = false;
            p.J2_DM = false;
            p.J3_DM = false;
            p.J1x = 0;
            p.J1y = 0;
            p.J2x = 0;
            p.J2y = 0;
            p.J3x = 0;
            p.J3y = 0;
            p.J3z = 0;
            p.J4x = 0;
            p.J4y = 0;
            p.microPressed = false;
            p.movePressed = false;
            p.prepPressed = false;
            p.radPressed = false;
            p.scopyPressed = false;
            return p;
        }


         // Gets the packet to ask for warning information 
        public static byte[] getWarningInformationPacket()
        {
            // Asks under type 61 for the six identifiers 0 to 5. The error request below uses type
            // 60 and asks for 0, 2, 3, 4 and 5, without 1.
            GetPacket p = new GetPacket(61);
            ushort[] aux = {
               0, 1,
               2, 3,
               4, 5 };

            foreach (ushort item in aux)
                p.Add(item);

            byte[] dataToSend = p.getBytes();
            return dataToSend;
        }

        // Gets the packet to ask for error information
        public static byte[] getErrorInformationPacket()
        {
            // Five identifiers under type 60. Identifier 1 is not part of this request.
            GetPacket p = new GetPacket(60);
            ushort[] aux = {
               0, 2,
               3, 4, 
               5 };

            foreach (ushort item in aux)
            p.Add(item);

            byte[] dataToSend = p.getBytes();
            return dataToSend;
        }

        // Gets the packet to ask for device information 
        public static byte[] getDeviceInformationPacket()
        {
            // Asks under type 0 for 25 identifiers in the listed order, which is not sorted.
            GetPacket p = new GetPacket(0);
            ushort[] aux = {
               10, 11, 16, 13,
               14, 15, 12, 20,
               19, 21, 23, 27,
               26, 32, 33, 31,
               30, 35, 34, 25,
               24, 28, 29, 37,
               36 };

            foreach (ushort item in aux)
                p.Add(item);

            byte[] dataToSend = p.getBytes();
            return dataToSend;
        }


        // Gets packet to put the collimator lamp on 
        public static byte[] getPutCollimatorlampOnPacket()
        {
            // The collection initializer calls Add on the new SetPacket(21, 3), just as the other
            // builders do explicitly, so the packet holds the single entry Data(40, 1).
            byte[] dataToSend = new SetPacket(21, 3) {
                new Data(40, 1)
            }.getBytes();

            return dataToSend;
        }
        #region Building packets

        // Sends the command to expand all axis limits or to return to repair
        public void ExpandRepairAllAxisLimits(ushort expandOrRepair)
        {
            // Writes the same expandOrRepair value to nine identifiers (5, 13, 19, 25, 31, 37, 42,
            // 48, 65) in one SetPacket(51, 3). The caller's value alone decides between expanding
            // and repairing, and the packet is sent with 128.
            SetPacket p = new SetPacket(51, 3);
            Data d = new Data(5, expandOrRepair);
            p.Add(d);
            d = new Data(13, expandOrRepair);
            p.Add(d);
            d = new Data(19, expandOrRepair);
            p.Add(d);
            d = new Data(25, expandOrRepair);
            p.Add(d);
            d = new Data(31, expandOrRepair);
            p.Add(d);
            d = new Data(37, expandOrRepair);
            p.Add(d);
            d = new Data(42, expandOrRepair);
            p.Add(d);
            d = new Data(48, expandOrRepair);
            p.Add(d);
            d = new Data(65, expandOrRepair);
            p.Add(d);

            sendPacket(p.getBytes(), 128);
        }

        // Sends the command to expand the axis limits
        public void ExpandAxisLimits(ushort axis) 
        {
            // Writes 0 to the single identifier passed in, whatever the axis, under the same
            // SetPacket(51, 3) used by ExpandRepairAllAxisLimits. That method writes the caller's
            // value to nine identifiers at once.
            SetPacket p = new SetPacket(51, 3);
            Data d = new Data(axis, 0);
            p.Add(d);
            sendPacket(p.getBytes(), 128);
        }

        //Asks for the calibration ramps and speeds, 1st part
        public void askForCalibrationParametersRampsAndSpeeds1()
        {
            // 0x3A is 58, the same type used by the second part. The first eleven identifiers are
            // always requested.
            GetPacket p = new GetPacket(0x3A);//initiates a getpacket
            p.Add((ushort)38);
            p.Add((ushort)46);
            p.Add((ushort)67);
            p.Add((ushort)19);
            p.Add((ushort)27);
            p.Add((ushort)58);
            p.Add((ushort)62);
            p.Add((ushort)60);
            p.Add((ushort)61);
            p.Add((ushort)28);
            p.Add((ushort)36);

            
            // Twelve more identifiers are added only when PositiveTiltingClockwise converts to
            // false, so the request grows from 11 to 23 identifiers.
            if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise)) {
                p.Add((ushort)30);

                p.Add((ushort)31);
                p.Add((ushort)29);
                p.Add((ushort)39);
                
                p.Add((ushort)40);
               
                p.Add((ushort)41);
                p.Add((ushort)68);
                p.Add((ushort)69);
                p.Add((ushort)70);
               
                
                p.Add((ushort)20);
                p.Add((ushort)21);
                p.Add((ushort)22);

            }

            // The reply set holds 128 and 58, the same number as this GetPacket's type.
            HashSet<int> hs = new HashSet<int>();
            hs.Add(128);
            hs.Add(58);
            sendPacket(p.getBytes(), hs);

        }

        //asks for calibration parameters 2nd part        
        public void askForCalibrationParametersRampsAndSpeeds2()
        {
            // The fifteen identifiers from 10 to 84 are always requested.
            GetPacket p = new GetPacket(58);//0x3A
            p.Add((ushort)10);
            p.Add((ushort)14);
            p.Add((ushort)12);
            p.Add((ushort)13);
            p.Add((ushort)48);
            p.Add((ushort)56);
            p.Add((ushort)0);
            p.Add((ushort)8);
            p.Add((ushort)79);
            p.Add((ushort)80);
            p.Add((ushort)76);
            p.Add((ushort)77);
            p.Add((ushort)75);
            p.Add((ushort)83);
            p.Add((ushort)84);


            // Six more identifiers (49, 50, 51, 1, 2, 3) are added only when the setting is false,
            // the same condition as in the first part, giving 21 identifiers.
            if (!Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                p.Add((ushort)49);
                p.Add((ushort)50);
                p.Add((ushort)51);
                p.Add((ushort)1);
                p.Add((ushort)2);
                p.Add((ushort)3);

            }

            HashSet<int> hs = new HashSet<int>();
            hs.Add(128);
            hs.Add(58);
            sendPacket(p.getBytes(), hs);
        }
        
        //askForCalibrationPosition1       
        public void askForCalibrationParametersPositions1()
        {
            // Asks under type 57 for 45 identifiers that are always present.
            GetPacket p = new GetPacket(57);
            p.Add((ushort)29);
            p.Add((ushort)30);
            p.Add((ushort)28);
            p.Add((ushort)46);
            p.Add((ushort)47);
            p.Add((ushort)45);
            p.Add((ushort)18);
            p.Add((ushort)17);
            p.Add((ushort)19);
            p.Add((ushort)15);
            p.Add((ushort)20);
            p.Add((ushort)16);
            p.Add((ushort)106);
            p.Add((ushort)40);
            p.Add((ushort)43);
            p.Add((ushort)41);
            p.Add((ushort)44);
            p.Add((ushort)38);
            p.Add((ushort)23);
            p.Add((ushort)24);
            p.Add((ushort)22);
            p.Add((ushort)9);
            p.Add((ushort)14);
            p.Add((ushort)12);
            p.Add((ushort)10);
            p.Add((ushort)11);
            p.Add((ushort)8);
            p.Add((ushort)35);
            p.Add((ushort)36);
            p.Add((ushort)34);
            p.Add((ushort)1);
            p.Add((ushort)2);
            p.Add((ushort)0);
            p.Add((ushort)4);
            p.Add((ushort)101);
            p.Add((ushort)102);
            p.Add((ushort)107);
            p.Add((ushort)108);
            p.Add((ushort)113);
            p.Add((ushort)114);
            p.Add((ushort)115);
            p.Add((ushort)118);
            p.Add((ushort)117);
            p.Add((ushort)119);
            p.Add((ushort)116);

            // Unlike the two ramps-and-speeds queries, the extra identifiers 111 and 109 are added
            // when the setting is true.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))

            {
                p.Add((ushort)111);
                p.Add((ushort)109);
            }

            HashSet<int> hs = new HashSet<int>();
            hs.Add(128);
            hs.Add(57);
            sendPacket(p.getBytes(), hs);
        }

        //askForCalibrationParametersPositions2
        public void askForCalibrationParametersPositions2()
        {
            // Asks under type 57 for 43 identifiers that are always present. Their order is not
            // sorted, and it is the order in which they are added.
            GetPacket p = new GetPacket(57);

            p.Add((ushort)88);
            p.Add((ushort)87);
            p.Add((ushort)75);

            p.Add((ushort)73);
            p.Add((ushort)81);
            p.Add((ushort)80);

            p.Add((ushort)98);
            p.Add((ushort)95);
            p.Add((ushort)96);
            p.Add((ushort)97);
            p.Add((ushort)79);
            p.Add((ushort)78);

            p.Add((ushort)74);
            p.Add((ushort)76);
            p.Add((ushort)77);
            p.Add((ushort)70);
            p.Add((ushort)62);
            p.Add((ushort)72);

            p.Add((ushort)67);
            p.Add((ushort)69);
            p.Add((ushort)63);


            p.Add((ushort)66);
            p.Add((ushort)68);
            p.Add((ushort)61);
            p.Add((ushort)84);
            p.Add((ushort)83);
            p.Add((ushort)99);

            p.Add((ushort)82);
            p.Add((ushort)85);
            p.Add((ushort)86);
            p.Add((ushort)49);
            p.Add((ushort)59);

            p.Add((ushort)60);
            p.Add((ushort)50);
            p.Add((ushort)91);
            p.Add((ushort)92);

            p.Add((ushort)93);
            p.Add((ushort)94);
            p.Add((ushort)89);
            p.Add((ushort)90);

            p.Add((ushort)103);
            p.Add((ushort)104);
            p.Add((ushort)105);


            // As in the first positions query, 110, 112 and 120 are added only when the setting is
            // true, giving 46 identifiers.
            if (Convert.ToBoolean(myApp.settings.PositiveTiltingClockwise))
            {
                p.Add((ushort)110);
                p.Add((ushort)112);
                p.Add((ushort)120);
            }
            
            // The reply set holds 128 and 57, matching the GetPacket type of both positions
            // queries.
            HashSet<int> hs = new HashSet<int>();
            hs.Add(128);
            hs.Add(57);
            sendPacket(p.getBytes(), hs);
           
        }

        // Sends the command to ask for console information
        public void askForConsoleInformation()
        {
            // Asks under type 48 for the two identifiers 0 and 1.
            GetPacket p = new GetPacket(48);//0x30
            p.Add((ushort)0);
            p.Add((ushort)1);
            // Like the other queries, either the acknowledge or the reply type 0x30 answers it.
            HashSet<int> hs = new HashSet<int>();
            hs.Add(128);
            hs.Add(48);
            sendPacket(p.getBytes(), hs);
            
        }

        #endregion
        #region Sending light command to collimator

        // Sends the command to lit the collimator light for a time defined on the table (Timeout Emergency Light)
        public void lightCollimator()
        {
            // Reuses the static builder, so this method and getPutCollimatorlampOnPacket send
            // identical bytes, passed to sendPacket with 128.
            sendPacket(getPutCollimatorlampOnPacket(), 128);

        }

        #endregion

        /// <summary>
        /// Re-raises the notification with this object as sender and a fresh EventArgs, dropping
        /// the incoming sender and arguments. Nothing happens when AckReceived has no subscribers.
        /// </summary>
        private void ackReceived(object sender, EventArgs ca) {
            if (AckReceived != null) AckReceived(this, new EventArgs());
        }
        /// <summary>
        /// Behaves like ackReceived, but for NackReceived.
        /// </summary>
        private void nackReceived(object sender, EventArgs ca) {
            if (NackReceived != null) NackReceived(this, new EventArgs());
        }

        /// <summary>
        /// Re-raises JoysticksReleased with this object as sender. The incoming sender and
        /// arguments are not passed on.
        /// </summary>
        private void joysticksWereReleased(object sender, EventArgs e) {
            if (JoysticksReleased != null) JoysticksReleased(this, new EventArgs());
        }
    }
}
