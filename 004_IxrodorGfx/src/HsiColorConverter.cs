/*
 * Converts between RGB and the HSI colour model. Hue is in degrees 0..359, saturation and
 * intensity are scaled to 0..255. Intensity is the mean of the channels and saturation is
 * 1 - min / intensity, so grays get saturation 0 and hue 0. The way back works per 120-degree
 * sector and clamps every channel to 0..255.
 */
using System;

namespace Ixrodor.Gfx {
    /// <summary>
    /// RGB と HSI の相互変換を行います。
    /// </summary>
    public static class HsiColorConverter {
        /// <summary>
        /// RGB色 (各 0..255) を HSI色 (H: 0..359, S/I: 0..255) に変換します。
        /// </summary>
        public static void RGBToHSI(int r, int g, int b, out int h, out int s, out int i)
        {
            double sum = r + g + b;
            double min = Math.Min(r, Math.Min(g, b));
            i = (int)Math.Round(sum / 3);
            if (sum == 0 || (r == g && g == b)) {
                h = 0;
                s = 0;
                return;
            }
            s = (int)Math.Round(255 * (1 - 3 * min / sum));
            double num = 0.5 * ((r - g) + (r - b));
            double den = Math.Sqrt((double)(r - g) * (r - g) + (double)(r - b) * (g - b));
            double theta = Math.Acos(Math.Max(-1, Math.Min(1, num / den))) * 180 / Math.PI;
            h = (int)Math.Round(b > g ? 360 - theta : theta) % 360;
        }

        /// <summary>
        /// HSI色 (H: 0..359, S/I: 0..255) を RGB色 (各 0..255) に変換します。
        /// </summary>
        public static void HSIToRGB(int h, int s, int i, out int r, out int g, out int b)
        {
            double hue = ((h % 360) + 360) % 360;
            double sat = s / 255.0, ins = i;
            double x = ins * (1 - sat);
            int sector = (int)(hue / 120);
            double rad = (hue - sector * 120) * Math.PI / 180;
            double y = ins * (1 + sat * Math.Cos(rad) / Math.Cos(Math.PI / 3 - rad));
            double z = 3 * ins - (x + y);
            double rr, gg, bb;
            switch (sector) {
            case 0: rr = y; gg = z; bb = x; break;
            case 1: rr = x; gg = y; bb = z; break;
            default: rr = z; gg = x; bb = y; break;
            }
            r = Clamp(rr);
            g = Clamp(gg);
            b = Clamp(bb);
        }

        static int Clamp(double value)
        {
            return (int)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
