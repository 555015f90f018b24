/*
 * Static command strings sent to the joystick board; getSize returns a query's character count
 * plus 8, so "SGO" gives 11.
 */
using System;
using System.Linq;

namespace PlatinumView
{
    public static class JoysticksProtocol
    {
        public static uint getSize(string query)
        {
            return Convert.ToUInt32(query.Count()) + 8;
        }

        public static string getRevision = "QV";
        public static string setLED = "SL";
        public static string setBeep = "SB";
        public static string startGenerator = "SGO";
        public static string stopGenerator = "SGF";
        public static string getStatus = "Q1";
   }
}
