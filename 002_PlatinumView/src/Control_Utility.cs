/*
 * Defines integer codes for modules and event kinds, plus two plain data holders that pair a log
 * message with an event code and time, or with a thread identifier.
 */
using System;
using System.Xml.Serialization;
using System.Windows;

namespace PlatinumView
{
    public class Modules
    {
        public const int platinumView = 1;
        public const int platinumGenerator = 2;
        public const int platinumTable = 3;
        public const int platinumJoysticks = 4;
    }

    /// <summary>
    /// Codes start at 1, so a default zero int matches no event type.
    /// </summary>
    public class EventTypes
    {
        public const int error = 1;
        public const int rad = 2;
        public const int scopy = 3;
        public const int tomography = 4;
        public const int angiography = 5;
        public const int information = 6;
    }

    public class LogsPack
    {
        public string myMessage;
        public int myEventType;
        public DateTime myTime;

        /// <summary>
        /// Stores arguments unchanged; eventType is not checked against EventTypes, and the time
        /// comes from the caller.
        /// </summary>
        public LogsPack(string message, int eventType, DateTime now)
        {
            myMessage = message;
            myEventType = eventType;
            myTime = now;
        }
    }


    public class ThreadStackTrace
    {
        public string myMessage;
        public int myThreadID;

        public ThreadStackTrace(int threadID, string toLog)
        {
            myMessage = toLog;
            myThreadID = threadID;
        }
    }



}
