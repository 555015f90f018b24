using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;

namespace PlatinumView
{
    public class MoverPacket
    {
        /// <summary>
        /// the packet
        /// </summary>
        public byte[] myToSendCmd;
        /// <summary>
        /// the answer expected from the mover for this cmd
        /// may be null if none
        /// </summary>
        public HashSet<Int32> myWaitedAnswerType=new HashSet<int>();

        /// <summary>
        /// The wait set is copied, so later changes to the caller's set have no effect here.
        /// Passing null stores null rather than an empty set, so readers must check for null.
        /// </summary>
        public MoverPacket(byte[] toSendCmd, HashSet<Int32> waitedAnswerType)
        {
            this.myToSendCmd = toSendCmd;
            if (waitedAnswerType != null)
                this.myWaitedAnswerType = new HashSet<Int32>(waitedAnswerType);
            else myWaitedAnswerType = null;
        }

    }
}
