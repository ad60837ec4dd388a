/*
 * Plain holder pairing a byte array with the integers form, w and h.
 */
namespace HotFix_Project
{
    public class WzImageData
    {
        public int form;
        public byte[] data;
        public int w;
        public int h;
    }
}
