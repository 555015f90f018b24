using System.Text;
using CRC = PlatinumView.CRC;
using InitialCrcValue = PlatinumView.InitialCrcValue;
using Xunit;

namespace Tests.PlatinumView
{
    // CRC-16 (poly 0x1021) that frames the joystick board packets (RennotoJoysticksProtocol, JoysticksSimulator2).
    public class CrcTests
    {
        // CCITT from 0x1D0F gives 0xE5CC for the standard check string, sent high byte first
        [Fact]
        public void ChecksumOfTheStandardCheckStringMatchesCcittFrom1D0FHighByteFirst()
        {
            var crc = new CRC(InitialCrcValue.NonZero2);
            Assert.Equal(new byte[] { 0xE5, 0xCC }, crc.ComputeChecksumBytes(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
