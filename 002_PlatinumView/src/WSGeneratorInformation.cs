namespace PlatinumView
{
    /// <summary>
    /// Contains a certain quantity of information used only when exposing (time, generator status, prep button pressed). UDP.
    /// </summary>
    public class WSGeneratorInformation
    {
        public double exposureTime;
        public byte generatorStatus;
        public bool prepPressed;

        /// <summary>
        /// The parameter name suggests the time is in milliseconds; the status byte is stored
        /// without any check.
        /// </summary>
        public WSGeneratorInformation(double ms, byte status, bool prep)
        {
            exposureTime = ms;
            generatorStatus = status;
            prepPressed = prep;
        }
    }
}
