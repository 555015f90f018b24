/*
 * Integer codes for four jog restriction levels, numbered 0 to 3.
 */
namespace PlatinumView
{
    public class JogRestrictions
    {
        public const int none = 0;
        public const int partial = 1;
        public const int columnOnly = 2;
        public const int complete = 3;
    }
}
