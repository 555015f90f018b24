namespace PlatinumView
{
    /// <summary>
    /// Exposure modes as the int code the cuts converters compare with (values[5]).
    /// </summary>
    public static class PlatinumEnums
    {
        public enum ExposureModeEnum
        {
            BURST,
            DIGITAL_SUBTRACTED_ANGIOGRAPHY
        }
    }
}
