/*
 * Two small holders: receive state pairing a socket with a 257-byte buffer, and three jog packets
 * that start as empty packets with the released flag set.
 */
using System.Net.Sockets;
using System.Xml.XPath;

namespace PlatinumView
{
    public class StateObject
    {
        public Socket Socket = null;
        public const int BufferSize = 257;
        /// <summary>
        /// The literal length matches BufferSize.
        /// </summary>
        public byte[] buffer = new byte[257];
    }

    public class JogsStructure
    {
        public byte[] jogsWithButtons;
        public byte[] jogsWithoutButtons;
        public byte[] onlyButtons;
        public bool isReleased;

        public JogsStructure()
        {
            jogsWithButtons = ProtocolImplementation.getEmptyJogsPacket();
            jogsWithoutButtons = ProtocolImplementation.getEmptyJogsPacket();
            onlyButtons = ProtocolImplementation.getEmptyJogsPacket();
            isReleased = true;
        }
    }
}
