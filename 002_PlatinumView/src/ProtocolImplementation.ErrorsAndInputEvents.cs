/*
 * Turns coded status strings into user-facing text and events. getErrors reads a StringData
 * message's 24-character field as one flag per position. The message's H code chooses which group
 * of error and warning messages those positions map to, and each set flag appends a code prefix
 * and a translated message from the current language settings. Some flags under H codes 1 and 5
 * also raise TomographyCancelled while the text is being built, and hasToShowCollimatorErrors
 * filters four of the H code 0 flags by mover status and user role. translateInputEvents reads two
 * positions from another status string and forwards them as boolean events.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        /// <summary>
        /// Decides whether positions 1, 3, 6 and 9 under H code 0 may add text. It starts from true
        /// and turns false when either condition holds, so a technician never sees those four
        /// messages, and no other user sees them while currentMoverStatus is 3.
        /// </summary>
        private bool hasToShowCollimatorErrors()
        {
            bool result = true;
            // The two conditions are or-ed. For example, a non-technician with mover status 2 gets
            // true, the same user with status 3 gets false, and a technician gets false with any
            // mover status.
            if (myInterface.currentMoverStatus == 3 || myApp.currentUserIdentification == PlatinumIDs.UserIdentification.TECHNICIAN)
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Builds the message text for one error word. The result joins "ETn : message" pieces in
        /// position order with no separator between them. An empty string means that no position
        /// with text was set, that the H code is not 0 to 6, or that the field had the wrong
        /// length. Worked example: H code 0 with field "101000000000000000000000" (positions 0 and
        /// 2 set) yields "ET112 : " + tableWarning6 + "ET1 : " + tableError1.
        /// </summary>
        public string getErrors(StringData d)
        {

            // Starting from "" means that an H code with no matching case, or a word with no set
            // flags, returns an empty string rather than null.
            string result = "";
            // A null d throws NullReferenceException here, before the length check can log
            // anything.
            string errors = d.GetField();

            // Count() from System.Linq counts the string's characters, the same as Length. Every
            // case indexes no higher than position 23, so this check is what keeps those indexes
            // in range. A null field would make Count throw ArgumentNullException instead of
            // reaching the log.
            if (errors.Count() != 24)
            {
                // The raw field is written into the log so the malformed word can be inspected.
                // The returned "" is the same value as a well-formed word with no flags set, so
                // callers cannot tell the two apart from the result alone.
                myLogs.addLogEntry("Unable to translate table errors - " + errors, EventTypes.error);
                return "";
            }

            // The H code selects which table the 24 positions belong to, so the same position
            // means a different message under each code. For example, position 2 gives ET1 under
            // code 0, ET172 under code 1, ET17 under code 2 and ET50 under code 4. Codes outside 0
            // to 6 match no case, and the method returns "" without logging.
            switch (d.GetHCode())
            {
                // Under code 0, position 0 takes its text from a warning field (tableWarning6)
                // rather than an error field, with the prefix ET112.
                case 0:
                    // Each test compares only with the character '1'. A '0' or any other character
                    // at a position counts as not set, and the characters are not otherwise
                    // validated.
                    if (errors[0].Equals('1'))
                    {
                        result += "ET112 : " + myApp.myLanguageSettings.traductions.tableWarning6;
                    }

                    // Because of &&, hasToShowCollimatorErrors runs only when the flag is set. It
                    // is run again for each gated position, so mover status and user role are read
                    // at the moment of translation.
                    if (errors[1].Equals('1') && hasToShowCollimatorErrors())
                    {
                        result += "ET160 : " + myApp.myLanguageSettings.traductions.tableError160;
                    }

                    // Positions 2 to 15 map to ET1 to ET14 in order, so the code number is the
                    // position minus 1. For example, position 10 gives ET9. Positions 3, 6 and 9
                    // are also subject to the role and mover-status filter.
                    if (errors[2].Equals('1'))
                    {
                        result += "ET1 : " + myApp.myLanguageSettings.traductions.tableError1;
                    }

                    if (errors[3].Equals('1') && hasToShowCollimatorErrors())
                    {
                        result += "ET2 : " + myApp.myLanguageSettings.traductions.tableError2;
                    }

                    if (errors[4].Equals('1'))
                    {
                        result += "ET3 : " + myApp.myLanguageSettings.traductions.tableError3;
                    }

                    if (errors[5].Equals('1'))
                    {
                        result += "ET4 : " + myApp.myLanguageSettings.traductions.tableError4;
                    }

                    if (errors[6].Equals('1') && hasToShowCollimatorErrors())
                    {
                        result += "ET5 : " + myApp.myLanguageSettings.traductions.tableError5;
                    }

                    if (errors[7].Equals('1'))
                    {
                        result += "ET6 : " + myApp.myLanguageSettings.traductions.tableError6;
                    }

                    if (errors[8].Equals('1'))
                    {
                        result += "ET7 : " + myApp.myLanguageSettings.traductions.tableError7;
                    }

                    if (errors[9].Equals('1') && hasToShowCollimatorErrors())
                    {
                        result += "ET8 : " + myApp.myLanguageSettings.traductions.tableError8;
                    }

                    if (errors[10].Equals('1'))
                    {
                        result += "ET9 : " + myApp.myLanguageSettings.traductions.tableError9;
                    }

                    if (errors[11].Equals('1'))
                    {
                        result += "ET10 : " + myApp.myLanguageSettings.traductions.tableError10;
                    }

                    if (errors[12].Equals('1'))
                    {
                        result += "ET11 : " + myApp.myLanguageSettings.traductions.tableError11;
                    }

                    if (errors[13].Equals('1'))
                    {
                        result += "ET12 : " + myApp.myLanguageSettings.traductions.tableError12;
                    }

                    if (errors[14].Equals('1'))
                    {
                        result += "ET13 : " + myApp.myLanguageSettings.traductions.tableError13;
                    }

                    if (errors[15].Equals('1'))
                    {
                        result += "ET14 : " + myApp.myLanguageSettings.traductions.tableError14;
                    }

                    if (errors[16].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[17].Equals('1'))
                    {
                        result += "";
                    }

                    // Positions 18 to 23 map to ET166 to ET171 in order, so the code number here
                    // is the position plus 148. For example, 18 + 148 = 166.
                    if (errors[18].Equals('1'))
                    {
                        result += "ET166 : " + myApp.myLanguageSettings.traductions.tableError166;
                    }

                    if (errors[19].Equals('1'))
                    {
                        result += "ET167 : " + myApp.myLanguageSettings.traductions.tableError167;
                    }

                    if (errors[20].Equals('1'))
                    {
                        result += "ET168 : " + myApp.myLanguageSettings.traductions.tableError168;
                    }

                    if (errors[21].Equals('1'))
                    {
                        result += "ET169 : " + myApp.myLanguageSettings.traductions.tableError169;
                    }

                    if (errors[22].Equals('1'))
                    {
                        result += "ET170 : " + myApp.myLanguageSettings.traductions.tableError170;
                    }

                    if (errors[23].Equals('1'))
                    {
                        result += "ET171 : " + myApp.myLanguageSettings.traductions.tableError171;
                    }


                    // Each case ends in break, and C# forbids fall-through from a non-empty case,
                    // so a word is translated from one table only.
                    break;
                case 1:
                    // Besides adding text, this flag raises TomographyCancelled, and it does so on every call
                    // where the flag is set. Translating the same word twice therefore raises TomographyCancelled
                    // twice, and the raise happens before the message string is returned.
                    if (errors[0].Equals('1'))
                    {
                        result += "ET84: " + myApp.myLanguageSettings.traductions.tableError84;
                        // Copying the null test used at each raise keeps translation working when
                        // nothing is subscribed to TomographyCancelled.
                        if (TomographyCancelled != null)
                        {
                            TomographyCancelled(null, new EventArgs());
                        }
                    }

                    if (errors[1].Equals('1'))
                    {
                        result += "ET79 : " + myApp.myLanguageSettings.traductions.tableError79;
                    }

                    // Positions 2 to 7 map to ET172 to ET177, so the code number is the position
                    // plus 170. For example, position 5 gives ET175.
                    if (errors[2].Equals('1'))
                    {
                        result += "ET172 : " + myApp.myLanguageSettings.traductions.tableError172;
                    }

                    if (errors[3].Equals('1'))
                    {
                        result += "ET173 : " + myApp.myLanguageSettings.traductions.tableError173;
                    }

                    if (errors[4].Equals('1'))
                    {
                        result += "ET174 : " + myApp.myLanguageSettings.traductions.tableError174;
                    }

                    if (errors[5].Equals('1'))
                    {
                        result += "ET175 : " + myApp.myLanguageSettings.traductions.tableError175;
                    }

                    if (errors[6].Equals('1'))
                    {
                        result += "ET176 : " + myApp.myLanguageSettings.traductions.tableError176;
                    }

                    if (errors[7].Equals('1'))
                    {
                        result += "ET177 : " + myApp.myLanguageSettings.traductions.tableError177;
                    }

                    if (errors[8].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[9].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[10].Equals('1'))
                    {
                        result += "";
                    }

                    // Positions 11 to 15 map to ET158, ET91, ET90, ET81 and ET82 in that order.
                    // The text therefore follows position order, not code-number order.
                    if (errors[11].Equals('1'))
                    {
                        result += "ET158 : " + myApp.myLanguageSettings.traductions.tableError158;
                    }

                    if (errors[12].Equals('1'))
                    {
                        result += "ET91 : " + myApp.myLanguageSettings.traductions.tableError91;
                    }

                    if (errors[13].Equals('1'))
                    {
                        result += "ET90 : " + myApp.myLanguageSettings.traductions.tableError90;
                    }

                    if (errors[14].Equals('1'))
                    {
                        result += "ET81 : " + myApp.myLanguageSettings.traductions.tableError81;
                    }

                    if (errors[15].Equals('1'))
                    {
                        result += "ET82 : " + myApp.myLanguageSettings.traductions.tableError82;
                    }

                    if (errors[16].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[17].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[18].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[19].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[20].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[21].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[22].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[23].Equals('1'))
                    {
                        // Position 23 continues the numbering of positions 2 to 7 with ET178.
                        result += "ET178 : " + myApp.myLanguageSettings.traductions.tableError178;
                    }
                    break;
                case 2:
                    // Under code 2, positions 0 to 4 map to ET15 to ET19, so the code number is
                    // the position plus 15.
                    if (errors[0].Equals('1'))
                    {
                        result += "ET15 : " + myApp.myLanguageSettings.traductions.tableError15;
                    }

                    if (errors[1].Equals('1'))
                    {
                        result += "ET16 : " + myApp.myLanguageSettings.traductions.tableError16;
                    }

                    if (errors[2].Equals('1'))
                    {
                        result += "ET17 : " + myApp.myLanguageSettings.traductions.tableError17;
                    }

                    if (errors[3].Equals('1'))
                    {
                        result += "ET18 : " + myApp.myLanguageSettings.traductions.tableError18;
                    }

                    if (errors[4].Equals('1'))
                    {
                        result += "ET19 : " + myApp.myLanguageSettings.traductions.tableError19;
                    }

                    // Positions 4, 5 and 6 all append "ET19 : " with tableError19. A word with all
                    // three set therefore contains that text three times.
                    if (errors[5].Equals('1'))
                    {
                        result += "ET19 : " + myApp.myLanguageSettings.traductions.tableError19;
                    }

                    if (errors[6].Equals('1'))
                    {
                        result += "ET19 : " + myApp.myLanguageSettings.traductions.tableError19;
                    }

                    if (errors[7].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[8].Equals('1'))
                    {
                        // Positions 8 to 15 map to ET20 to ET27, so the code number is the
                        // position plus 12. For example, 8 + 12 = 20.
                        result += "ET20 : " + myApp.myLanguageSettings.traductions.tableError20;
                    }

                    if (errors[9].Equals('1'))
                    {
                        result += "ET21 : " + myApp.myLanguageSettings.traductions.tableError21;
                    }

                    if (errors[10].Equals('1'))
                    {
                        result += "ET22 : " + myApp.myLanguageSettings.traductions.tableError22;
                    }

                    if (errors[11].Equals('1'))
                    {
                        result += "ET23 : " + myApp.myLanguageSettings.traductions.tableError23;
                    }

                    if (errors[12].Equals('1'))
                    {
                        result += "ET24 : " + myApp.myLanguageSettings.traductions.tableError24;
                    }

                    if (errors[13].Equals('1'))
                    {
                        result += "ET25 : " + myApp.myLanguageSettings.traductions.tableError25;
                    }

                    if (errors[14].Equals('1'))
                    {
                        result += "ET26 : " + myApp.myLanguageSettings.traductions.tableError26;
                    }

                    if (errors[15].Equals('1'))
                    {
                        result += "ET27 : " + myApp.myLanguageSettings.traductions.tableError27;
                    }

                    if (errors[16].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[17].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[18].Equals('1'))
                    {
                        // Positions 18 to 23 map to ET28 to ET33, so the code number is the
                        // position plus 10. For example, 23 + 10 = 33.
                        result += "ET28 : " + myApp.myLanguageSettings.traductions.tableError28;
                    }

                    if (errors[19].Equals('1'))
                    {
                        result += "ET29 : " + myApp.myLanguageSettings.traductions.tableError29;
                    }

                    if (errors[20].Equals('1'))
                    {
                        result += "ET30 : " + myApp.myLanguageSettings.traductions.tableError30;
                    }

                    if (errors[21].Equals('1'))
                    {
                        result += "ET31 : " + myApp.myLanguageSettings.traductions.tableError31;
                    }

                    if (errors[22].Equals('1'))
                    {
                        result += "ET32 : " + myApp.myLanguageSettings.traductions.tableError32;
                    }

                    if (errors[23].Equals('1'))
                    {
                        result += "ET33 : " + myApp.myLanguageSettings.traductions.tableError33;
                    }
                    break;
                // Code 3 tests only positions 8 to 19 and 21 to 23, so flags set at positions 0 to
                // 7 or at 20 add no text. Every tested position maps to a code number equal to the
                // position plus 26. For example, 8 gives ET34, 19 gives ET45 and 21 gives ET47.
                case 3:
                    if (errors[8].Equals('1'))
                    {
                        result += "ET34 : " + myApp.myLanguageSettings.traductions.tableError34;
                    }

                    if (errors[9].Equals('1'))
                    {
                        result += "ET35 : " + myApp.myLanguageSettings.traductions.tableError35;
                    }

                    if (errors[10].Equals('1'))
                    {
                        result += "ET36 : " + myApp.myLanguageSettings.traductions.tableError36;
                    }

                    if (errors[11].Equals('1'))
                    {
                        result += "ET37 : " + myApp.myLanguageSettings.traductions.tableError37;
                    }

                    if (errors[12].Equals('1'))
                    {
                        result += "ET38 : " + myApp.myLanguageSettings.traductions.tableError38;
                    }

                    if (errors[13].Equals('1'))
                    {
                        result += "ET39 : " + myApp.myLanguageSettings.traductions.tableError39;
                    }

                    if (errors[14].Equals('1'))
                    {
                        result += "ET40 : " + myApp.myLanguageSettings.traductions.tableError40;
                    }

                    if (errors[15].Equals('1'))
                    {
                        result += "ET41 : " + myApp.myLanguageSettings.traductions.tableError41;
                    }

                    if (errors[16].Equals('1'))
                    {
                        result += "ET42 : " + myApp.myLanguageSettings.traductions.tableError42;
                    }

                    if (errors[17].Equals('1'))
                    {
                        result += "ET43 : " + myApp.myLanguageSettings.traductions.tableError43;
                    }

                    if (errors[18].Equals('1'))
                    {
                        result += "ET44 : " + myApp.myLanguageSettings.traductions.tableError44;
                    }

                    if (errors[19].Equals('1'))
                    {
                        result += "ET45 : " + myApp.myLanguageSettings.traductions.tableError45;
                    }

                    if (errors[21].Equals('1'))
                    {
                        result += "ET47 : " + myApp.myLanguageSettings.traductions.tableError47;
                    }

                    if (errors[22].Equals('1'))
                    {
                        result += "ET48 : " + myApp.myLanguageSettings.traductions.tableError48;
                    }

                    if (errors[23].Equals('1'))
                    {
                        result += "ET49 : " + myApp.myLanguageSettings.traductions.tableError49;
                    }

                    break;
                // Code 4 tests positions 0 to 7 and 16 to 23, and positions 8 to 15 are not read
                // at all.
                case 4:
                    if (errors[0].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[1].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[2].Equals('1'))
                    {
                        // Positions 2 to 7 map to ET50 to ET55, so the code number is the position
                        // plus 48. For example, 7 + 48 = 55.
                        result += "ET50 : " + myApp.myLanguageSettings.traductions.tableError50;
                    }

                    if (errors[3].Equals('1'))
                    {
                        result += "ET51 : " + myApp.myLanguageSettings.traductions.tableError51;
                    }

                    if (errors[4].Equals('1'))
                    {
                        result += "ET52 : " + myApp.myLanguageSettings.traductions.tableError52;
                    }

                    if (errors[5].Equals('1'))
                    {
                        result += "ET53 : " + myApp.myLanguageSettings.traductions.tableError53;
                    }

                    if (errors[6].Equals('1'))
                    {
                        result += "ET54 : " + myApp.myLanguageSettings.traductions.tableError54;
                    }

                    if (errors[7].Equals('1'))
                    {
                        result += "ET55 : " + myApp.myLanguageSettings.traductions.tableError55;
                    }

                    // Positions 16 to 23 map to ET56 to ET63, which is a different offset from the
                    // first run: the code number is the position plus 40. For example, 16 + 40 =
                    // 56.
                    if (errors[16].Equals('1'))
                    {
                        result += "ET56 : " + myApp.myLanguageSettings.traductions.tableError56;
                    }

                    if (errors[17].Equals('1'))
                    {
                        result += "ET57 : " + myApp.myLanguageSettings.traductions.tableError57;
                    }

                    if (errors[18].Equals('1'))
                    {
                        result += "ET58 : " + myApp.myLanguageSettings.traductions.tableError58;
                    }

                    if (errors[19].Equals('1'))
                    {
                        result += "ET59 : " + myApp.myLanguageSettings.traductions.tableError59;
                    }

                    if (errors[20].Equals('1'))
                    {
                        result += "ET60 : " + myApp.myLanguageSettings.traductions.tableError60;
                    }

                    if (errors[21].Equals('1'))
                    {
                        result += "ET61 : " + myApp.myLanguageSettings.traductions.tableError61;
                    }

                    if (errors[22].Equals('1'))
                    {
                        result += "ET62 : " + myApp.myLanguageSettings.traductions.tableError62;
                    }

                    if (errors[23].Equals('1'))
                    {
                        result += "ET63 : " + myApp.myLanguageSettings.traductions.tableError63;
                    }
                    break;
                // Code 5 tests only positions 0 to 15. Positions 0 to 7 map to ET64 to ET71, so
                // the code number is the position plus 64.
                case 5:
                    if (errors[0].Equals('1'))
                    {
                        result += "ET64 : " + myApp.myLanguageSettings.traductions.tableError64;
                    }

                    if (errors[1].Equals('1'))
                    {
                        result += "ET65 : " + myApp.myLanguageSettings.traductions.tableError65;
                    }

                    if (errors[2].Equals('1'))
                    {
                        result += "ET66 : " + myApp.myLanguageSettings.traductions.tableError66;
                    }

                    if (errors[3].Equals('1'))
                    {
                        result += "ET67 : " + myApp.myLanguageSettings.traductions.tableError67;
                    }

                    if (errors[4].Equals('1'))
                    {
                        result += "ET68 : " + myApp.myLanguageSettings.traductions.tableError68;
                    }

                    if (errors[5].Equals('1'))
                    {
                        result += "ET69 : " + myApp.myLanguageSettings.traductions.tableError69;
                    }

                    if (errors[6].Equals('1'))
                    {
                        result += "ET70 : " + myApp.myLanguageSettings.traductions.tableError70;
                    }

                    if (errors[7].Equals('1'))
                    {
                        result += "ET71 : " + myApp.myLanguageSettings.traductions.tableError71;
                    }

                    if (errors[8].Equals('1'))
                    {
                        result += "";
                    }

                    if (errors[9].Equals('1'))
                    {
                        result += "";
                    }

                    // Position 10 gives ET77, which is out of sequence with the positions around
                    // it. Its text still lands in position order, before ET72 and ET76.
                    if (errors[10].Equals('1'))
                    {
                        result += "ET77 : " + myApp.myLanguageSettings.traductions.tableError77;
                    }

                    // Both position 11 and position 12 raise TomographyCancelled. A word with both set raises it
                    // twice in one call, once for each flag, so handlers must tolerate repeated
                    // raises.
                    if (errors[11].Equals('1'))
                    {
                        result += "ET72 : " + myApp.myLanguageSettings.traductions.tableError72;
                        if (TomographyCancelled != null)
                        {
                            TomographyCancelled(null, new EventArgs());
                        }
                    }

                    if (errors[12].Equals('1'))
                    {
                        result += "ET76 : " + myApp.myLanguageSettings.traductions.tableError76;
                        if (TomographyCancelled != null)
                        {
                            TomographyCancelled(null, new EventArgs());
                        }
                    }

                    // Positions 13 to 15 map to ET73 to ET75, so the code number is the position
                    // plus 60. For example, 13 + 60 = 73.
                    if (errors[13].Equals('1'))
                    {
                        result += "ET73 : " + myApp.myLanguageSettings.traductions.tableError73;
                    }

                    if (errors[14].Equals('1'))
                    {
                        result += "ET74 : " + myApp.myLanguageSettings.traductions.tableError74;
                    }

                    if (errors[15].Equals('1'))
                    {
                        result += "ET75 : " + myApp.myLanguageSettings.traductions.tableError75;
                    }
                    break;
                // Code 6 tests only positions 0 to 7, and the remaining 16 positions are not read.
                // Positions 3 to 7 use tableWarning fields, and their prefix numbers (ET110, ET106
                // to ET109) differ from the field numbers. Each prefix is paired with its field
                // only by sitting in the same statement, so editing one does not update the other.
                case 6:
                    if (errors[0].Equals('1'))
                    {
                        result += "ET78 : " + myApp.myLanguageSettings.traductions.tableError78;
                    }

                    if (errors[1].Equals('1'))
                    {
                        result += "ET83 : " + myApp.myLanguageSettings.traductions.tableError83;
                    }

                    // ET95 takes its text from a named field instead of a numbered tableError
                    // field.
                    if (errors[2].Equals('1'))
                    {
                        result += "ET95 : " + myApp.myLanguageSettings.traductions.positionNotReachedTableError;
                    }

                    if (errors[3].Equals('1'))
                    {
                        result += "ET110 : " + myApp.myLanguageSettings.traductions.tableWarning100;
                    }

                    if (errors[4].Equals('1'))
                    {
                        result += "ET106 : " + myApp.myLanguageSettings.traductions.tableWarning95;
                    }

                    if (errors[5].Equals('1'))
                    {
                        result += "ET107 : " + myApp.myLanguageSettings.traductions.tableWarning96;
                    }

                    if (errors[6].Equals('1'))
                    {
                        result += "ET108 : " + myApp.myLanguageSettings.traductions.tableWarning97;
                    }

                    if (errors[7].Equals('1'))
                    {
                        result += "ET109 : " + myApp.myLanguageSettings.traductions.tableWarning99;
                    }

                    break;
            }

            // Every path that passes the length check reaches this return, including H codes with
            // no case, so the result is never null.
            return result;
        }

        /// <summary>
        /// Reports two inputs taken from a status string. Position 1 drives ServiceKey and position 14
        /// drives DirectModeInputEvent. A '0' at a position produces true in the BoolEventArgs, and any other
        /// character produces false. Unlike getErrors, this method does not check the length first:
        /// a string shorter than 15 characters throws IndexOutOfRangeException, and a null string
        /// throws NullReferenceException.
        /// </summary>
        public void translateInputEvents(string bits)
        {
            // Each event is guarded by its own null test, and bits is indexed only inside the
            // guard. With no subscriber on either event, the method returns without touching bits,
            // so a short or null string does not throw.
            if (ServiceKey != null)
            {
                // The extra true argument is passed on unchanged to every ServiceKey subscriber. The
                // sender is this, while getErrors raises TomographyCancelled with a null sender.
                ServiceKey(this, new BoolEventArgs(bits[1].Equals('0')), true);
            }

            // ServiceKey has already been raised by this point. For example, a string of length 10
            // reads bits[1], runs the ServiceKey subscribers, and then throws
            // IndexOutOfRangeException on bits[14], so DirectModeInputEvent is never raised.
            if (DirectModeInputEvent != null)
            {
                // The value is inverted in the same way as for ServiceKey: '0' at position 14 becomes
                // true.
                DirectModeInputEvent(this, new BoolEventArgs(bits[14].Equals('0')), true);
            }
        }

    }
}
