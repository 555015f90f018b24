/*
 * Builds outgoing byte frames. Each class collects entries, then getBytes writes a header and the
 * payload. StringPacket, BytesPacket, SetPacket and GetPacket are sets that write a type byte, a
 * size byte, and each entry as an H code byte followed by its value bytes. SetWSPacket is a byte
 * list framed as ID, type and count, and it also lists the answers to wait for. PingPacket is a
 * fixed 11-byte frame. The size checks log through Logs.Instance and then throw, so callers must
 * be ready to catch the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlatinumView
{
    public class StringPacket : HashSet<StringData>
    {
        /// <summary>
        /// Written as the first frame byte, so Convert.ToByte throws OverflowException for any
        /// value above 255.
        /// </summary>
        private ushort m_Type;
        /// <summary>
        /// Running payload total, grown by Add and written by getBytes as the size byte.
        /// </summary>
        private int m_dataSize = 0;

        public StringPacket(ushort Type)
        {
            m_Type = Type;
        }

        /// <summary>
        /// The new modifier hides HashSet.Add, so the size is only counted when Add is called
        /// through a StringPacket-typed reference; calls made through HashSet&lt;StringData&gt; or
        /// ICollection add the entry without counting it.
        /// </summary>
        public new void Add(StringData s)
        {
            base.Add(s);
            // Count() on a string counts its characters, so "ABC" adds 3 + 1 = 4 to the total.
            int inThisNumber = s.GetField().Count();
            /* One more for the end of string */
            m_dataSize += inThisNumber + 1;
        }

        public byte[] getBytes()
        {
            // The largest total accepted is 254, giving a frame of 2 + 254 = 256 bytes; anything
            // larger is logged and throws.
            if (m_dataSize > Byte.MaxValue - 1)
            {
                string toLog = "Unable to send packets greater than " + (Byte.MaxValue + 1) + " bits (type " + m_Type + ")";
                Logs.Instance.addLogEntry(toLog, 1);
                throw new Exception(toLog);
            }
            /* One more : for the size byte */
            int nbBytes = 2 + m_dataSize;
            byte[] toReturn = new byte[nbBytes];
            toReturn[0] = Convert.ToByte(m_Type);
            toReturn[1] = Convert.ToByte(m_dataSize);
            int ind = 2;
            // HashSet defines no enumeration order, so entries appear in whatever order the set
            // yields, not necessarily the order they were added.
            foreach (StringData data in this)
            {
                // An H code above 255 makes Convert.ToByte throw OverflowException partway through
                // building the frame.
                toReturn[ind] = Convert.ToByte(data.GetHCode());
                ind++;
                /* We convert our ascii string into an array of bytes, including the end \0 */
                byte[] sentence = TableTools.toBytes(data.GetField());
                for (int j = 0; j < sentence.Count(); j++)
                {
                    toReturn[ind] = sentence[j];
                    ind++;
                }
            }
            return toReturn;
        }
    }

    //use this class for more specific meanings of the data, if it makes it simpler for the programmer
    public class BytesData
    {
        private LinkedList<byte> m_Field;
        private ushort m_HCode;

        public BytesData(ushort HCode, LinkedList<byte> Field)
        {
            m_Field = Field;
            m_HCode = HCode;
        }

        public LinkedList<byte> GetField()
        {
            return m_Field;
        }
        public ushort GetHCode()
        {
            return m_HCode;
        }
    }

    public class BytesPacket : HashSet<BytesData>
    {
        private ushort m_Type;
        private int m_dataSize = 0;

        public BytesPacket(ushort Type)
        {
            m_Type = Type;
        }

        /// <summary>
        /// Same hiding of HashSet.Add as StringPacket, so only calls typed as BytesPacket update
        /// the size.
        /// </summary>
        public new void Add(BytesData s)
        {
            base.Add(s);
            int inThisNumber = s.GetField().Count();
            // The extra 1 covers the H code byte written before each field, so a 3-byte field adds
            // 4; this matches what getBytes writes per entry.
            m_dataSize += inThisNumber + 1;
        }

        public byte[] getBytes()
        {
            // Same 254-byte payload limit as StringPacket, giving a 256-byte frame at most.
            if (m_dataSize > Byte.MaxValue - 1)
            {
                string toLog = "Unable to send packets greater than " + (Byte.MaxValue + 1) + " bits (type " + m_Type + ")";
                Logs.Instance.addLogEntry(toLog, 1);
                throw new Exception(toLog);
            }
            /* One more : for the size byte */
            int nbBytes = 2 + m_dataSize;
            byte[] toReturn = new byte[nbBytes];
            toReturn[0] = Convert.ToByte(m_Type);
            toReturn[1] = Convert.ToByte(m_dataSize);
            int ind = 2;
            foreach (BytesData data in this)
            {
                toReturn[ind] = Convert.ToByte(data.GetHCode());
                ind++;
                // ToArray copies the linked list so the loop below can index it; the bytes are
                // written in list order.
                byte[] sentence = data.GetField().ToArray();
                for (int j = 0; j < sentence.Count(); j++)
                {
                    toReturn[ind] = sentence[j];
                    ind++;
                }
            }
            return toReturn;
        }
    }

    /* This packet is used only by the ORTHO application. It can send small messages to the X-ray table */
    public class SetWSPacket : LinkedList<byte>
    {
        /// <summary>
        /// Written as the second frame byte, after the ID.
        /// </summary>
        private byte m_Type;
        private byte m_ID;

        /// <summary>
        /// The parameters come as id then Type, and the frame keeps that order in its first two
        /// bytes.
        /// </summary>
        public SetWSPacket(byte id, byte Type)
        {
            m_ID = id;
            m_Type = Type;
        }

        /// <summary>
        /// TableTools.toSignedBytes turns val into nbBytes bytes, which are appended in the order
        /// returned; a count of 0 is rejected before any conversion.
        /// </summary>
        public void Add(int val, ushort nbBytes)
        {
            if(nbBytes == 0) throw new Exception("Could not add WS packet data on 0 bytes!");
            byte[] conversion = TableTools.toSignedBytes(val, nbBytes);
            for (int i = 0; i < conversion.Count(); i++)
            {
                AddLast(conversion[i]);
            }
        }

        /// <summary>
        /// Raw bytes are appended unchanged. An empty array is rejected, and a null array makes
        /// Count() throw ArgumentNullException.
        /// </summary>
        public void Add(byte[] msgWithComma)
        {
            if (msgWithComma.Count() == 0) throw new Exception("Could not add WS packet data on 0 bytes!");
            for (int i = 0; i < msgWithComma.Count(); i++)
            {
                AddLast(msgWithComma[i]);
            }
        }

        public byte[] getBytes()
        {
            // At most 253 data bytes are accepted, so the 3 header bytes plus the data never
            // exceed 256.
            if (this.Count() > (Byte.MaxValue - 2))
            {
                string toLog = "Unable to send packets greater than " + (Byte.MaxValue + 1) + " bits (ID " + m_ID + " ; type " + m_Type + ")";
                Logs.Instance.addLogEntry(toLog, 1);
                throw new Exception(toLog);
            }
            /* data and header size header*/
            int nbBytes = 3 + this.Count();
            byte[] toReturn = new byte[nbBytes];
            toReturn[0] = Convert.ToByte(m_ID);
            toReturn[1] = Convert.ToByte(m_Type);
            // The count byte holds only the data length, not the 3 header bytes; for example, 4
            // data bytes give a 7-byte frame with 4 here.
            toReturn[2] = Convert.ToByte(this.Count());
            int ind = 3;
            foreach (byte element in this) 
            {
                toReturn[ind] = element;
                ind++;
            }
            return toReturn;
        }

        /// <summary>
        /// Type 0 yields three expected answers: the same ID and type with null data, and ID 0x64
        /// with data 1 and with data 2. Any other type yields a single ID 0x64 answer with null
        /// data. Every answer carries this packet's type.
        /// </summary>
        public HashSet<RequiredAnswer> getRequiredAnswers()
        {
            HashSet<RequiredAnswer> toReturn = new HashSet<RequiredAnswer>();
            //it an update like <UPD,1>; answer expected would be the same as the sent data (if okay, should be an UPD,1) + an acknowledge <INF,2>;
            if (m_Type == 0x0)
            {
                RequiredAnswer toAdd = new RequiredAnswer();
                toAdd.requiredID = m_ID;
                toAdd.requiredType = m_Type;
                toAdd.data = null;

                toReturn.Add(toAdd);

                RequiredAnswer toAdd2 = new RequiredAnswer();
                toAdd2.requiredID = 0x64;
                toAdd2.requiredType = m_Type;
                toAdd2.data = 0x1;

                toReturn.Add(toAdd2);

                RequiredAnswer toAdd3 = new RequiredAnswer();
                toAdd3.requiredID = 0x64;
                toAdd3.requiredType = m_Type;
                toAdd3.data = 0x2;

                toReturn.Add(toAdd3);
            }
            else
            {
                RequiredAnswer toAdd2 = new RequiredAnswer();
                toAdd2.requiredID = 0x64;
                toAdd2.requiredType = m_Type;
                toAdd2.data = null;

                toReturn.Add(toAdd2);
            }

            return toReturn;
        }
    }

    /* Used by the BELVEVEX only UNDER ORTHO EXCLUSION! */
    /* But still functional in case I screw things up... */
    public class SetPacket : HashSet<Data>
    {
        private ushort m_Type;
        private short m_dataSize;
        /// <summary>
        /// When null, getBytes derives the total from the entry count; when set by setDataSize, it
        /// replaces that total.
        /// </summary>
        private uint? overweightSize = null;

        /// <summary>
        /// Any size below 4 is accepted. Only 1 selects one value byte per entry, and every other
        /// accepted size writes three value bytes.
        /// </summary>
        public SetPacket(ushort Type, short dataSize)
        {
            /* Weird test */
            if (dataSize >= 4) throw new Exception("Data size can't be superior than 3 bytes in this protocol");
            m_Type = Type;
            m_dataSize = dataSize;
        }

        /// <summary>
        /// The override feeds both the size byte and the buffer length, while getBytes still writes
        /// the same bytes per entry.
        /// </summary>
        public void setDataSize(uint newSize)
        {
            overweightSize = newSize;
        }

        public byte[] getBytes()
        {
            int datasize;
            // Each entry takes 1 H code byte plus its value bytes (1 for a size of 1, otherwise 3),
            // unless setDataSize overrides the total.
            if (overweightSize == null) datasize = this.Count * ((m_dataSize == 1 ? 1 : 3) + 1);
            else datasize = Convert.ToInt32(overweightSize);
            // Example: 3 entries with size 1 give 3 × (1 + 1) = 6, an 8-byte frame; with size 3
            // they give 3 × (3 + 1) = 12, a 14-byte frame. A total above 254 throws.
            if (datasize > Byte.MaxValue - 1)
            {
                string toLog = "Unable to send packets greater than " + (Byte.MaxValue + 1) + " bits (type " + m_Type + ")";
                Logs.Instance.addLogEntry(toLog, 1);
                throw new Exception(toLog);
            }
            int nbBytes = 2 + datasize;
            byte[] toReturn = new byte[nbBytes];
            toReturn[0] = Convert.ToByte(m_Type);
            toReturn[1] = Convert.ToByte(datasize);
            int ind = 2;
            foreach (Data data in this)
            {
                toReturn[ind] = Convert.ToByte(data.GetHCode());
                ind++;
                if (m_dataSize == 1)
                {
                    // TableTools.toSignedByte packs the int field into a single byte.
                    byte trueValue = TableTools.toSignedByte(data.GetField());
                    toReturn[ind] = trueValue;
                    ind++;
                }
                else
                {
                    // Only the first three bytes returned by TableTools.toSignedBytes are written,
                    // matching the 3 counted per entry.
                    byte[] tmp = TableTools.toSignedBytes(data.GetField());
                    toReturn[ind] = tmp[0];
                    ind++;
                    toReturn[ind] = tmp[1];
                    ind++;
                    toReturn[ind] = tmp[2];
                    ind++;
                }
            }
            return toReturn;
        }
    }

    /* Same for this */
    public class GetPacket : HashSet<ushort>
    {
        private ushort m_Type;

        public GetPacket(ushort Type)
        {
            m_Type = Type;
        }

        /// <summary>
        /// The frame is the type, the number of H codes, then one byte per code. For example, type
        /// 3 with codes {1, 5} gives 03 02 01 05, in the set's order.
        /// </summary>
        public byte[] getBytes()
        {
            // At most 254 codes are accepted, keeping the frame within 256 bytes.
            if (this.Count > Byte.MaxValue - 1)
            {
                string toLog = "Unable to send packets greater than " + (Byte.MaxValue + 1) + " bits (type " + m_Type + ")";
                Logs.Instance.addLogEntry(toLog, 1);
                throw new Exception(toLog);
            }
            int nbBytes = 2 + this.Count;
            int datasize = this.Count;
            byte[] toReturn = new byte[nbBytes];
            toReturn[0] = Convert.ToByte(m_Type);
            toReturn[1] = Convert.ToByte(datasize);
            int ind = 2;
            foreach (ushort data in this)
            {
                // Codes above 255 make Convert.ToByte throw OverflowException.
                toReturn[ind] = Convert.ToByte(data);
                ind++;
            }
            return toReturn;
        }
    }

    public class PingPacket
    {
        private ushort m_Type;
        private short m_dataSize;
        private int m_role;

        public PingPacket(int role)
        {
            // The type is fixed at 127 with a declared data size of 9, whatever the role.
            m_Type = 127;
            m_dataSize = 9;
            m_role = role;
        }

        public byte[] getBytes()
        {
            // The 11 bytes are 2 header bytes plus the 9 data bytes declared in the size byte.
            byte[] toReturn = new byte[11];
            toReturn[0] = Convert.ToByte(m_Type);
            toReturn[1] = Convert.ToByte(m_dataSize);
            // Data bytes 0 to 7 are zero, and the ninth data byte carries the role.
            for (int i = 2; i < 10; i++) toReturn[i] = 0x0;
            // The role must be between 0 and 255, or Convert.ToByte throws OverflowException.
            toReturn[10] = Convert.ToByte(m_role);
            return toReturn;
        }
    }
}
