using System.Linq;
using System.Drawing;

namespace Ixrodor.Gfx {
    /// <summary>
    /// Represents HSI color space.
    /// </summary>
    public struct HsiColor {
        /// <summary>
        /// Values are stored as given with no range check. There is no alpha; it is supplied when
        /// converting back.
        /// </summary>
        public int H, S, I;

        /// <summary>
        /// Creates new <see cref="HsiColor"/> structure from ahsi.
        /// </summary>
        public static HsiColor FromAhsi(int h, int s, int i)
        {
            HsiColor hsi;
            hsi.H = h;
            hsi.S = s;
            hsi.I = i;
            return hsi;
        }

        /// <summary>
        /// 指定されたアルファ値を使用して、RGB色に変換します。
        /// </summary>
        public Color ToRgbColor(int alpha)
        {
            int r, g, b;
            HsiColorConverter.HSIToRGB(H, S, I, out r, out g, out b);
            // Color.FromArgb throws ArgumentException when alpha or a converted channel lies
            // outside 0..255.
            return Color.FromArgb(alpha, r, g, b);
        }

        /// <summary>
        /// 不透明色として、RGB色に変換します。
        /// </summary>
        /// <returns></returns>
        public Color ToRgbColor()
        {
            return ToRgbColor(255);
        }
    }
}
