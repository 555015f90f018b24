using System;
using System.Linq;
using PV = PlatinumView;
using Xunit;

namespace Tests.PlatinumView
{
    // Mover frame values as SetPacket writes them and the decoders read them (TableTools), and the
    // answers TableService's processes wait for. (SetPacket/GetPacket/SetWSPacket.getBytes name Logs,
    // whose App field Mono cannot load, so the frames are checked through the code they call.)
    public class PacketsTests
    {
        [Fact]
        public void ThreeByteValuesAreBigEndianTwosComplementAndReadBack()
        {
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFE }, PV.TableTools.toSignedBytes(-2));
            Assert.Equal(new byte[] { 0x00, 0x01, 0x2C }, PV.TableTools.toSignedBytes(300));
            Assert.Equal(-2, PV.TableTools.toInt32(new byte[] { 52, 4, 48, 0xFF, 0xFF, 0xFE }, 3, 3));
            Assert.Equal(300, PV.TableTools.toInt32(new byte[] { 0x00, 0x01, 0x2C }));
            Assert.Equal(-8388608, PV.TableTools.toInt32(PV.TableTools.toSignedBytes(-8388608)));
        }

        [Fact]
        public void OneByteJogValuesKeepTheSignedByteRange()
        {
            Assert.Equal(0x80, PV.TableTools.toSignedByte(-128));
            Assert.Equal(0xFF, PV.TableTools.toSignedByte(-1));
            Assert.Equal(127, PV.TableTools.toSignedByte(127));
            // 128 has no signed byte: sent as 0x80 it would be -128, full speed the other way
            Assert.ThrowsAny<Exception>(() => PV.TableTools.toSignedByte(128));
            Assert.ThrowsAny<Exception>(() => PV.TableTools.toSignedByte(-129));
        }

        [Fact]
        public void JoysticksCountAsReleasedOnlyWithAxesAtZeroAndButtonsUp()
        {
            // jog frame: type 55, length, then (code, value) pairs; code 23 holds the buttons (1 = up)
            Assert.True(PV.TableTools.areJoysticksReleased(new byte[] { 55, 4, 4, 0, 23, 31 }));
            Assert.False(PV.TableTools.areJoysticksReleased(new byte[] { 55, 4, 4, 0xFD, 23, 31 }));
            Assert.False(PV.TableTools.areJoysticksReleased(new byte[] { 55, 4, 4, 0, 23, 30 }));
            Assert.ThrowsAny<Exception>(() => PV.TableTools.areJoysticksReleased(new byte[] { 56, 0 }));
        }

        [Fact]
        public void WorkstationPacketsWaitForTheAnswersOfTheirType()
        {
            Assert.Single(new PV.SetWSPacket(PV.RennotoProtocol.PacketIDs.Detector, PV.RennotoProtocol.PacketTypes.Event).getRequiredAnswers());
            // an update (type 0) waits for its own echo and for both acknowledges <100,1> and <100,2>
            var upd = new PV.SetWSPacket(5, 0).getRequiredAnswers();
            Assert.Equal(new byte[] { 5, 100, 100 }, upd.Select(a => a.requiredID).OrderBy(i => i).ToArray());
            Assert.Equal(new byte?[] { null, 1, 2 }, upd.Select(a => a.data).OrderBy(d => d).ToArray());
        }

        [Fact]
        public void CruiseFailureCodesKeepTheConditionInTheLowNibble()
        {
            // a failure code is 0x80 plus the condition of FailureCodes; 0x8F is the generic failure
            Assert.Equal("ROI is too large", PV.CruiseProtocol.getFailureTranslation(0x80 | PV.CruiseProtocol.FailureCodes.ADC_ROI_tooLarge));
            Assert.Equal("Workstation received invalid parameters", PV.CruiseProtocol.getFailureTranslation(0x81));
        }
    }
}
