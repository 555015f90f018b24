/*
 * Plain data: two int fields, both zero until assigned.
 */
namespace PlatinumView
{
    public class CalibUnits
    {
        public int inches;
        public int centimeters;

        public CalibUnits() { }
    }
}
