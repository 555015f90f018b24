/*
 * Pairs a raw byte packet, stored as the caller's own array, with a mandatory-delivery flag.
 */
namespace PlatinumView
{
    public class MoverPacketType
    {
        public byte[] packet;
        public bool needsToBeDelivered;

        public MoverPacketType(byte[] message, bool deliveryMandatory)
        {
            packet = message;
            needsToBeDelivered = deliveryMandatory;
        }
    }
}
