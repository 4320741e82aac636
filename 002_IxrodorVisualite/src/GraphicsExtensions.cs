/*
 * Adds GridBitmap drawing overloads to System.Drawing's Graphics. Every overload saves the
 * graphics state and moves the image into place with a translation, adding a clip and a scale when
 * source and destination rectangles are given. It then calls the DrawImage(g, self, ia) overload
 * and restores the saved state, so the caller's clip and transform are unchanged afterwards.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Imaging = System.Drawing.Imaging;

namespace Ixrodor.Visualite {
    public static partial class GraphicsExtensions {
        public static void DrawImage(
            this Graphics g, GridBitmap self,
            Rectangle dst,
            int srcX, int srcY, int srcW, int srcH, GraphicsUnit unit,
            ImageAttributes ia) {
            GraphicsState s = g.Save();
            // Clips to the destination, scales by the destination-to-source ratio and shifts by the
            // source offset; unit does not enter the transform.
            g.IntersectClip(dst);
            g.TranslateTransform(dst.X, dst.Y);
            // Worked example: dst at (10,20) sized 200x100 and src at (50,0) sized 100x100 give
            // scale (2,1). Source point (50,0) then lands at (10,20), and (150,100) lands at
            // (210,120).
            g.ScaleTransform(dst.Width*1.0f/srcW, dst.Height*1.0f/srcH);
            g.TranslateTransform(-srcX, -srcY);
            DrawImage(g, self, ia);
            g.Restore(s);
        }
        public static void DrawImage(
            this Graphics g, GridBitmap self,
            Rectangle dst,
            int srcX, int srcY, int srcW, int srcH, GraphicsUnit unit) {
            DrawImage(g, self, dst,
                srcX, srcY, srcW, srcH, unit,
                (ImageAttributes)null);
        }
        /// <summary>
        /// Passes null image attributes, so the image is drawn with no colour adjustment.
        /// </summary>
        public static void DrawImage(
            this Graphics g, GridBitmap self,
            Rectangle dst, Rectangle src) {
            DrawImage(g, self, dst, src, (ImageAttributes)null);
        }
        public static void DrawImage(
            this Graphics g, GridBitmap self,
            Rectangle dst, Rectangle src,
            ImageAttributes ia) {
            // Splits the source rectangle into its parts and fixes the unit to Pixel before
            // calling the full overload.
            DrawImage(g, self, dst,
                src.X, src.Y, src.Width, src.Height,
                GraphicsUnit.Pixel,
                ia);
        }
        /// <summary>
        /// Translates to the position before delegating to the two-argument overload.
        /// </summary>
        public static void DrawImage(
            this Graphics g, GridBitmap self,
            int dstX, int dstY,
            ImageAttributes ia) {
            GraphicsState s = g.Save();
            g.TranslateTransform(dstX, dstY);
            DrawImage(g, self, ia);
            g.Restore(s);
        }
    }
}
