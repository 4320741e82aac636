using Ixrodor.Gfx;
using Drawing = System.Drawing;

namespace Ixrodor
{
    /// <summary>
    /// Extensions of System.Drawing primitive & structure type.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// 色をHSI形式に変換します。
        /// </summary>
        /// <returns></returns>
        public static HsiColor ToHsiColor(this Drawing.Color argb)
        {
            int h, s, i;
            // Only R, G and B reach the converter; the alpha of argb is dropped, so pass it back
            // through ToRgbColor(alpha) to keep it.
            HsiColorConverter.RGBToHSI(argb.R, argb.G, argb.B, out h, out s, out i);
            return HsiColor.FromAhsi(h, s, i);
        }
    }
}
