namespace PlatinumView
{
    /// <summary>
    /// defines all TADD recognised Exceptions
    /// </summary>
    public class TableException
    {
        /// <summary>
        /// the ADD Mover detected an exception
        /// </summary>
        public int faultReason;

        /// <summary>
        /// faultReason starts at zero until a sender sets it.
        /// </summary>
        public TableException()
        { }
    }
}
