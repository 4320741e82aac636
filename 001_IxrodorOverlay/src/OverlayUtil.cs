/*
 * Rounds values and sizes up to a multiple of an alignment.
 */
using System.Drawing;

namespace Ixrodor.Overlay
{
    public static class OverlayUtil
    {
        public static int Ceiling(int value, int align)
        {
            // e.g. value 100, align 64: (100 + 63) / 64 = 2, times 64 gives 128; exact multiples
            // are unchanged.
            return ((value + (align - 1)) / align) * align;
        }

        public static Size Ceiling(Size sz, int align)
        {
            return new Size(Ceiling(sz.Width, align), Ceiling(sz.Height, align));
        }
    }
}
