using System.Collections.Generic;
namespace PlatinumView
{
    /// <summary>
    /// WS For Workstation class which contains commands to send to Platinum.
    /// </summary>
    public class WSPacket
    {
        /// <summary>
        /// Byte Array containing the command to send.
        /// </summary>
        public byte[] myToSendCmd;

        /// <summary>
        /// HashSet containing the required for the commands. TCP.
        /// </summary>
        public HashSet<RequiredAnswer> myWaitedAnswerType = new HashSet<RequiredAnswer>();

        /// <summary>
        /// The answer set is copied, so later changes to the caller's set do not reach this packet.
        /// The command array is kept by reference, so both sides share it. Passing null leaves
        /// myWaitedAnswerType null, replacing the empty default set.
        /// </summary>
        public WSPacket(byte[] toSendCmd, HashSet<RequiredAnswer> waitedAnswerTypes)
        {
            myToSendCmd = toSendCmd;
            if (waitedAnswerTypes != null)
                myWaitedAnswerType = new HashSet<RequiredAnswer>(waitedAnswerTypes);
            else
                myWaitedAnswerType = null;
        }
    }

    /// <summary>
    /// Class containing a required answer for a command, the the TCP command to get. TCP.
    /// </summary>
    public class RequiredAnswer
    {
        public byte requiredID;
        public byte requiredType;
        /// <summary>
        /// Null means any data byte is accepted. A value means the answer's data must also match.
        /// </summary>
        public byte? data = null;
    }
}
