/*
 * Plain data: two int fields that stay zero until set.
 */
namespace PlatinumView
{
    public class Languages
    {
        public int french;
        public int italian;

        public Languages() { }
    }
}
