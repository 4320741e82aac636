/*
 * Creates GDI+ resources. A blank canvas is a premultiplied 32-bit ARGB bitmap, an image canvas
 * owns a clone of the given image, and text formats wrap a font sized in points.
 */
using Drawing = System.Drawing;

namespace Ixrodor.Gfx.Gdi
{
    /// <summary>
    /// 描画デバイスを表します。
    /// </summary>
    public sealed class GdiDevice : Device
    {
        /// <summary>
        /// GDI+ を使用する描画デバイスを初期化します。
        /// </summary>
        public GdiDevice() {
        }

        /// <summary>
        /// この描画デバイス用のオフスクリーンキャンバスを作成します。
        /// </summary>
        public override Canvas CreateCanvas(int width, int height) {
            return new GdiCanvas(
                new Drawing.Bitmap(width, height, Drawing.Imaging.PixelFormat.Format32bppPArgb)
            );
        }

        /// <summary>
        /// この描画デバイス用のオフスクリーンキャンバスを作成し、引数で指定された画像を
        /// 描画の初期値として登録します。
        /// </summary>
        public override Canvas CreateCanvas(Drawing.Image image) {
            // Clones while holding a lock on the image. The canvas disposes the clone, and the
            // caller still owns the original.
            lock (image) {
                return new GdiCanvas((Drawing.Image) image.Clone());
            }
        }

        public override TextFormat CreateTextFormat(string familyName,
            FontWeight weight, float size) {
            return new GdiTextFormat(
                new Drawing.Font(
                    familyName,
                    size,
                    weight == FontWeight.Normal ? Drawing.FontStyle.Regular : Drawing.FontStyle.Bold,
                    Drawing.GraphicsUnit.Point
                )
            );
        }
    }
}
