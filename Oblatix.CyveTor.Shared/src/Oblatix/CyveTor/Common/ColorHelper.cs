namespace Oblatix.CyveTor.Common
{
    public static class ColorHelper
    {
        /// <summary>
        /// An opaque colour as an ARGB integer.
        /// </summary>
        public static int FromRgb(byte r, byte g, byte b)
        {
            return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
        }
    }
}
