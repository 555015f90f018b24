namespace PlatinumView
{
    /// <summary>
    /// Class containing the protocol revision number as well 
    /// as the Workstation's protocol version number and its workstation revision version number set by the author. TCP.
    /// </summary>
    public class WorkstationRevisions
    {
        /// <summary>
        /// A single byte, so the revision ranges 0 to 255.
        /// </summary>
        public byte ProtocolRevision;
        /// <summary>
        /// Free text, not parsed here.
        /// </summary>
        public string WorkstationRevision;
    }
}
