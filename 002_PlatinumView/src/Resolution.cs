/*
 * Holds a width and a height and formats them as text; for example, 1024 and 768 give 1024x768.
 */
namespace PlatinumView
{
    public class Resolution
    {
        public int width;
        public int height;

        public Resolution(int w, int h)
        {
            width = w;
            height = h;
        }

        /// <summary>
        /// Declared with new rather than override, so only calls made through a Resolution-typed
        /// reference use this format.
        /// </summary>
        public new string ToString()
        {
            return width + "x" + height;
        }
    }
}
