namespace PlatinumView
{
    /// <summary>
    /// Class containing protocol ID and patient type for forwarding. TCP.
    /// </summary>
    public class RequiredProtocolSettings
    {
        /// <summary>
        /// Holds only the protocol's identifier; RequiredProtocol holds the protocol object itself.
        /// </summary>
        public uint protocolID;
        public byte patientType;
    }

    /// <summary>
    /// Class containing a protocol object and patient type associated. UDP.
    /// </summary>
    public class RequiredProtocol
    {
        public Protocol protocol;
        public byte patientType;

        /// <summary>
        /// Stores the given protocol reference as is, so changes to it through other references
        /// show here too.
        /// </summary>
        public RequiredProtocol(Protocol p, byte patient)
        {
            protocol = p;
            patientType = patient;
        }
    }
}
