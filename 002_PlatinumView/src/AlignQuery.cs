/*
 * Groups two distinct integer constants, 1 and 2, under one class.
 */
namespace PlatinumView
{
    public class AlignQuery
    {
        public const int AlignAxis = 1;
        public const int APR = 2;
    }
}
