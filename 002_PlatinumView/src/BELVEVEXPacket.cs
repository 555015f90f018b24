/*
 * Pairs a command byte array with the nullable answer type expected back, and defines three
 * integer ping codes from 0 to 2.
 */
using PlatinumView;

namespace PlatinumView
{
    public class PingPacketType
    {
        public const int Initiator = 2;
        public const int Busy = 1;
        public const int Ready = 0;
    }

    public class BELVEVEXPacket
    {
        public byte[] myToSendCmd;
        public int? myWaitedAnswerType;

        public BELVEVEXPacket(byte[] toSendCmd, int? waitedAnswerType)
        {
            myToSendCmd = toSendCmd;
            myWaitedAnswerType = waitedAnswerType;
        }
    }
}
