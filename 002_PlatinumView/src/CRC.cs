/*
 * Computes a 16-bit CRC with polynomial 0x1021, handling bits most significant first through a
 * 256-entry table that the constructor fills once; results come as a ushort or as two bytes.
 */
namespace PlatinumView
{
    /// <summary>
    /// Start value of the CRC register (NonZero2 is the CCITT variant starting at 0x1D0F).
    /// </summary>
    public enum InitialCrcValue : ushort
    {
        NonZero2 = 0x1D0F
    }

    public class CRC
    {
        const ushort poly = 0x1021;
        ushort initialValue;
        ushort[] table = new ushort[256];

        public CRC(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;

            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                // Puts the index in the high byte so each of its 8 bits, top bit first, is tested
                // against the remainder.
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // XORs the register's high byte with the input byte to pick a table entry, then
                // shifts the low byte up; an empty array returns the initial value.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // High byte first.
            return new byte[2] { (byte)(crc >> 8), (byte)(crc & 0xff) };
        }
    }
}
