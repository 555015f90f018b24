/*
 * An internal pair of public fields: a uint id and a byte patientType.
 */
namespace PlatinumView {
    internal class ProtocolMap {	
        public uint id;
        public byte patientType;
    }
}
