/*
 * Turns a numeric error code reported by the generator into readable text in either English or the
 * user's chosen language. The single method picks a translation set and switches on the code.
 * Known codes map to a matching translation field, mostly behind an "EG<code> : " prefix. Codes
 * with no case are written to the log and answered with a generic unknown-error text, so callers
 * always get a string back and never an exception for an unlisted code.
 */
using System;
using System.Net.Sockets;
using System.Windows.Threading;

namespace PlatinumView
{
    public partial class GeneratorService : IDisposable
    {
        /// <summary>
        /// Returns the message for error code `error`. When `inEnglish` is true the text comes from
        /// the English settings; otherwise it comes from the user's current language settings. For
        /// example, `error` = 12 with `inEnglish` true yields "EG12 : " followed by
        /// `englishLanguageSettings.traductions.geneIQError12`. The same call with `inEnglish`
        /// false yields the same prefix but takes the field from `myLanguageSettings`. The
        /// numbering is sparse, so only the exact values listed in the switch are recognised, and
        /// every other integer takes the default branch.
        /// </summary>
        private string get_IQ_MessageFromErrorNumber(int error, bool inEnglish)
        {
            // Holds the translation table for the whole call. Every case below reads its text from
            // this one object, so a message never mixes languages.
            LangModel lang;
            // The choice is made once, before the switch. A caller can ask for English regardless
            // of the interface language, for example to get the same text in both forms, by
            // calling twice with different flags.
            if (inEnglish) lang = myApp.englishLanguageSettings.traductions; else lang = myApp.myLanguageSettings.traductions;
            // Every branch of the switch assigns this variable, including the default.
            string strError = "";

            // The switch is on the exact integer, and there is no range matching. Negative values,
            // zero and any number not listed go to the default branch.
            switch (error)
            {
                // The prefix is built by concatenating the literal, the code in decimal and " : ".
                // Code 7 therefore reads "EG7 : …", with no zero padding. If the translation field
                // is null, string concatenation treats it as empty, so the result is still just
                // the prefix rather than null.
                case 1: strError = "EG" + error + " : " + lang.geneIQError1; break;
                case 2: strError = "EG" + error + " : " + lang.geneIQError2; break;
                case 3: strError = "EG" + error + " : " + lang.geneIQError3; break;
                case 4: strError = "EG" + error + " : " + lang.geneIQError4; break;
                case 5: strError = "EG" + error + " : " + lang.geneIQError5; break;
                case 6: strError = "EG" + error + " : " + lang.geneIQError6; break;
                case 7: strError = "EG" + error + " : " + lang.geneIQError7; break;
                case 8: strError = "EG" + error + " : " + lang.geneIQError8; break;
                case 9: strError = "EG" + error + " : " + lang.geneIQError9; break;
                case 10: strError = "EG" + error + " : " + lang.geneIQError10; break;
                case 11: strError = "EG" + error + " : " + lang.geneIQError11; break;
                case 12: strError = "EG" + error + " : " + lang.geneIQError12; break;
                case 13: strError = "EG" + error + " : " + lang.geneIQError13; break;
                case 14: strError = "EG" + error + " : " + lang.geneIQError14; break;
                case 15: strError = "EG" + error + " : " + lang.geneIQError15; break;
                case 16: strError = "EG" + error + " : " + lang.geneIQError16; break;
                case 17: strError = "EG" + error + " : " + lang.geneIQError17; break;
                case 18: strError = "EG" + error + " : " + lang.geneIQError18; break;
                case 19: strError = "EG" + error + " : " + lang.geneIQError19; break;
                case 20: strError = "EG" + error + " : " + lang.geneIQError20; break;
                case 21: strError = "EG" + error + " : " + lang.geneIQError21; break;
                case 22: strError = "EG" + error + " : " + lang.geneIQError22; break;
                case 23: strError = "EG" + error + " : " + lang.geneIQError23; break;
                case 24: strError = "EG" + error + " : " + lang.geneIQError24; break;
                case 25: strError = "EG" + error + " : " + lang.geneIQError25; break;
                case 26: strError = "EG" + error + " : " + lang.geneIQError26; break;
                case 27: strError = "EG" + error + " : " + lang.geneIQError27; break;
                case 28: strError = "EG" + error + " : " + lang.geneIQError28; break;
                // Codes 101 to 122 form an unbroken run, with one case per value and the same
                // prefixed format.
                case 101: strError = "EG" + error + " : " + lang.geneIQError101; break;
                case 102: strError = "EG" + error + " : " + lang.geneIQError102; break;
                case 103: strError = "EG" + error + " : " + lang.geneIQError103; break;
                case 104: strError = "EG" + error + " : " + lang.geneIQError104; break;
                case 105: strError = "EG" + error + " : " + lang.geneIQError105; break;
                case 106: strError = "EG" + error + " : " + lang.geneIQError106; break;
                case 107: strError = "EG" + error + " : " + lang.geneIQError107; break;
                case 108: strError = "EG" + error + " : " + lang.geneIQError108; break;
                case 109: strError = "EG" + error + " : " + lang.geneIQError109; break;
                case 110: strError = "EG" + error + " : " + lang.geneIQError110; break;
                case 111: strError = "EG" + error + " : " + lang.geneIQError111; break;
                case 112: strError = "EG" + error + " : " + lang.geneIQError112; break;
                case 113: strError = "EG" + error + " : " + lang.geneIQError113; break;
                case 114: strError = "EG" + error + " : " + lang.geneIQError114; break;
                case 115: strError = "EG" + error + " : " + lang.geneIQError115; break;
                case 116: strError = "EG" + error + " : " + lang.geneIQError116; break;
                case 117: strError = "EG" + error + " : " + lang.geneIQError117; break;
                case 118: strError = "EG" + error + " : " + lang.geneIQError118; break;
                case 119: strError = "EG" + error + " : " + lang.geneIQError119; break;
                case 120: strError = "EG" + error + " : " + lang.geneIQError120; break;
                case 121: strError = "EG" + error + " : " + lang.geneIQError121; break;
                case 122: strError = "EG" + error + " : " + lang.geneIQError122; break;
                // Codes 201 to 227 are not continuous. 207, 209, 211 and 219 have no case here, so
                // they are logged and reported as unknown errors.
                case 201: strError = "EG" + error + " : " + lang.geneIQError201; break;
                case 202: strError = "EG" + error + " : " + lang.geneIQError202; break;
                case 203: strError = "EG" + error + " : " + lang.geneIQError203; break;
                case 204: strError = "EG" + error + " : " + lang.geneIQError204; break;
                case 205: strError = "EG" + error + " : " + lang.geneIQError205; break;
                case 206: strError = "EG" + error + " : " + lang.geneIQError206; break;
                case 208: strError = "EG" + error + " : " + lang.geneIQError208; break;
                case 210: strError = "EG" + error + " : " + lang.geneIQError210; break;
                case 212: strError = "EG" + error + " : " + lang.geneIQError212; break;
                case 213: strError = "EG" + error + " : " + lang.geneIQError213; break;
                case 214: strError = "EG" + error + " : " + lang.geneIQError214; break;
                case 215: strError = "EG" + error + " : " + lang.geneIQError215; break;
                case 216: strError = "EG" + error + " : " + lang.geneIQError216; break;
                case 217: strError = "EG" + error + " : " + lang.geneIQError217; break;
                case 218: strError = "EG" + error + " : " + lang.geneIQError218; break;
                case 220: strError = "EG" + error + " : " + lang.geneIQError220; break;
                case 221: strError = "EG" + error + " : " + lang.geneIQError221; break;
                case 222: strError = "EG" + error + " : " + lang.geneIQError222; break;
                case 223: strError = "EG" + error + " : " + lang.geneIQError223; break;
                case 224: strError = "EG" + error + " : " + lang.geneIQError224; break;
                case 225: strError = "EG" + error + " : " + lang.geneIQError225; break;
                // Code 226 returns the translation text alone, without the "EG226 : " prefix. A
                // null field would be returned as null here, unlike the prefixed cases.
                case 226: strError = lang.geneIQError226; break;
                // Code 227 goes back to the usual prefixed format, so 226 is the only unprefixed
                // code in the 200 range.
                case 227: strError = "EG" + error + " : " + lang.geneIQError227; break;
                // Codes 301 to 320 form an unbroken run, all prefixed.
                case 301: strError = "EG" + error + " : " + lang.geneIQError301; break;
                case 302: strError = "EG" + error + " : " + lang.geneIQError302; break;
                case 303: strError = "EG" + error + " : " + lang.geneIQError303; break;
                case 304: strError = "EG" + error + " : " + lang.geneIQError304; break;
                case 305: strError = "EG" + error + " : " + lang.geneIQError305; break;
                case 306: strError = "EG" + error + " : " + lang.geneIQError306; break;
                case 307: strError = "EG" + error + " : " + lang.geneIQError307; break;
                case 308: strError = "EG" + error + " : " + lang.geneIQError308; break;
                case 309: strError = "EG" + error + " : " + lang.geneIQError309; break;
                case 310: strError = "EG" + error + " : " + lang.geneIQError310; break;
                case 311: strError = "EG" + error + " : " + lang.geneIQError311; break;
                case 312: strError = "EG" + error + " : " + lang.geneIQError312; break;
                case 313: strError = "EG" + error + " : " + lang.geneIQError313; break;
                case 314: strError = "EG" + error + " : " + lang.geneIQError314; break;
                case 315: strError = "EG" + error + " : " + lang.geneIQError315; break;
                case 316: strError = "EG" + error + " : " + lang.geneIQError316; break;
                case 317: strError = "EG" + error + " : " + lang.geneIQError317; break;
                case 318: strError = "EG" + error + " : " + lang.geneIQError318; break;
                case 319: strError = "EG" + error + " : " + lang.geneIQError319; break;
                case 320: strError = "EG" + error + " : " + lang.geneIQError320; break;
                // Code 402 has no case between 401 and 403, so it falls through to the default
                // branch and is logged as unknown.
                case 401: strError = "EG" + error + " : " + lang.geneIQError401; break;
                case 403: strError = "EG" + error + " : " + lang.geneIQError403; break;
                case 404: strError = "EG" + error + " : " + lang.geneIQError404; break;
                case 405: strError = "EG" + error + " : " + lang.geneIQError405; break;
                // Codes 501 to 510 are prefixed, but 507 is absent and is treated as unknown.
                case 501: strError = "EG" + error + " : " + lang.geneIQError501; break;
                case 502: strError = "EG" + error + " : " + lang.geneIQError502; break;
                case 503: strError = "EG" + error + " : " + lang.geneIQError503; break;
                case 504: strError = "EG" + error + " : " + lang.geneIQError504; break;
                case 505: strError = "EG" + error + " : " + lang.geneIQError505; break;
                case 506: strError = "EG" + error + " : " + lang.geneIQError506; break;
                case 508: strError = "EG" + error + " : " + lang.geneIQError508; break;
                case 509: strError = "EG" + error + " : " + lang.geneIQError509; break;
                case 510: strError = "EG" + error + " : " + lang.geneIQError510; break;
                // Codes 511, 512, 525 and 526 all return the bare translation text with no "EG"
                // prefix. The values 513 to 524 in between have no case and take the default
                // branch.
                case 511: strError = lang.geneIQError511; break;
                case 512: strError = lang.geneIQError512; break;
                case 525: strError = lang.geneIQError525; break;
                case 526: strError = lang.geneIQError526; break;
                // Codes 601 to 609 form an unbroken run, all prefixed.
                case 601: strError = "EG" + error + " : " + lang.geneIQError601; break;
                case 602: strError = "EG" + error + " : " + lang.geneIQError602; break;
                case 603: strError = "EG" + error + " : " + lang.geneIQError603; break;
                case 604: strError = "EG" + error + " : " + lang.geneIQError604; break;
                case 605: strError = "EG" + error + " : " + lang.geneIQError605; break;
                case 606: strError = "EG" + error + " : " + lang.geneIQError606; break;
                case 607: strError = "EG" + error + " : " + lang.geneIQError607; break;
                case 608: strError = "EG" + error + " : " + lang.geneIQError608; break;
                case 609: strError = "EG" + error + " : " + lang.geneIQError609; break;
                // Codes 901 to 952 are prefixed, with gaps at 907 and 919, which are reported as
                // unknown.
                case 901: strError = "EG" + error + " : " + lang.geneIQError901; break;
                case 902: strError = "EG" + error + " : " + lang.geneIQError902; break;
                case 903: strError = "EG" + error + " : " + lang.geneIQError903; break;
                case 904: strError = "EG" + error + " : " + lang.geneIQError904; break;
                case 905: strError = "EG" + error + " : " + lang.geneIQError905; break;
                case 906: strError = "EG" + error + " : " + lang.geneIQError906; break;
                case 908: strError = "EG" + error + " : " + lang.geneIQError908; break;
                case 909: strError = "EG" + error + " : " + lang.geneIQError909; break;
                case 910: strError = "EG" + error + " : " + lang.geneIQError910; break;
                case 911: strError = "EG" + error + " : " + lang.geneIQError911; break;
                case 912: strError = "EG" + error + " : " + lang.geneIQError912; break;
                case 913: strError = "EG" + error + " : " + lang.geneIQError913; break;
                case 914: strError = "EG" + error + " : " + lang.geneIQError914; break;
                case 915: strError = "EG" + error + " : " + lang.geneIQError915; break;
                case 916: strError = "EG" + error + " : " + lang.geneIQError916; break;
                case 917: strError = "EG" + error + " : " + lang.geneIQError917; break;
                case 918: strError = "EG" + error + " : " + lang.geneIQError918; break;
                case 920: strError = "EG" + error + " : " + lang.geneIQError920; break;
                case 921: strError = "EG" + error + " : " + lang.geneIQError921; break;
                case 922: strError = "EG" + error + " : " + lang.geneIQError922; break;
                case 923: strError = "EG" + error + " : " + lang.geneIQError923; break;
                case 924: strError = "EG" + error + " : " + lang.geneIQError924; break;
                case 925: strError = "EG" + error + " : " + lang.geneIQError925; break;
                case 926: strError = "EG" + error + " : " + lang.geneIQError926; break;
                case 927: strError = "EG" + error + " : " + lang.geneIQError927; break;
                case 928: strError = "EG" + error + " : " + lang.geneIQError928; break;
                case 929: strError = "EG" + error + " : " + lang.geneIQError929; break;
                case 930: strError = "EG" + error + " : " + lang.geneIQError930; break;
                case 931: strError = "EG" + error + " : " + lang.geneIQError931; break;
                case 932: strError = "EG" + error + " : " + lang.geneIQError932; break;
                case 933: strError = "EG" + error + " : " + lang.geneIQError933; break;
                case 934: strError = "EG" + error + " : " + lang.geneIQError934; break;
                case 935: strError = "EG" + error + " : " + lang.geneIQError935; break;
                case 936: strError = "EG" + error + " : " + lang.geneIQError936; break;
                case 937: strError = "EG" + error + " : " + lang.geneIQError937; break;
                case 938: strError = "EG" + error + " : " + lang.geneIQError938; break;
                case 939: strError = "EG" + error + " : " + lang.geneIQError939; break;
                case 940: strError = "EG" + error + " : " + lang.geneIQError940; break;
                case 941: strError = "EG" + error + " : " + lang.geneIQError941; break;
                case 942: strError = "EG" + error + " : " + lang.geneIQError942; break;
                case 943: strError = "EG" + error + " : " + lang.geneIQError943; break;
                case 944: strError = "EG" + error + " : " + lang.geneIQError944; break;
                case 945: strError = "EG" + error + " : " + lang.geneIQError945; break;
                case 946: strError = "EG" + error + " : " + lang.geneIQError946; break;
                case 947: strError = "EG" + error + " : " + lang.geneIQError947; break;
                case 948: strError = "EG" + error + " : " + lang.geneIQError948; break;
                case 949: strError = "EG" + error + " : " + lang.geneIQError949; break;
                case 950: strError = "EG" + error + " : " + lang.geneIQError950; break;
                case 951: strError = "EG" + error + " : " + lang.geneIQError951; break;
                case 952: strError = "EG" + error + " : " + lang.geneIQError952; break;
                // Codes 953 and 954 are skipped, so the run starts again at 955 and continues to
                // 963.
                case 955: strError = "EG" + error + " : " + lang.geneIQError955; break;
                case 956: strError = "EG" + error + " : " + lang.geneIQError956; break;
                case 957: strError = "EG" + error + " : " + lang.geneIQError957; break;
                case 958: strError = "EG" + error + " : " + lang.geneIQError958; break;
                case 959: strError = "EG" + error + " : " + lang.geneIQError959; break;
                case 960: strError = "EG" + error + " : " + lang.geneIQError960; break;
                case 961: strError = "EG" + error + " : " + lang.geneIQError961; break;
                case 962: strError = "EG" + error + " : " + lang.geneIQError962; break;
                case 963: strError = "EG" + error + " : " + lang.geneIQError963; break;
                // Codes 990 to 992 are a separate group. Anything from 964 to 989 has no case and
                // takes the default branch.
                case 990: strError = "EG" + error + " : " + lang.geneIQError990; break;
                case 991: strError = "EG" + error + " : " + lang.geneIQError991; break;
                case 992: strError = "EG" + error + " : " + lang.geneIQError992; break;
                // For an unlisted code, the code is written to the application log together with
                // the value 1, and the user sees the generic `unknownGeneratorError` text without
                // any code number. The number is recorded only in the log entry. The log text is a
                // fixed English literal whatever the value of `inEnglish`.
                default: myLogs.addLogEntry("Generator sent an unknown error number : " + error, 1); strError = lang.unknownGeneratorError; break;
            }
            // Exactly one branch of the switch has run by this point, so the value returned is
            // either a translated message, with or without its prefix, or the unknown-error text.
            return strError;
        }
    }
}
