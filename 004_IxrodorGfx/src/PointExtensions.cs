using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// Extensions of <see cref="System.Drawing.Point"/> and <see cref="System.Drawing.PointF"/>.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// <see cref="System.Drawing.PointF"/> 構造体のペアを追加します。
        /// </summary>
        public static Drawing.PointF Add(this Drawing.Point p, Drawing.PointF o)
        {
            // The integer point is widened to float, so the sum keeps fractions: (3, 4) plus (0.5,
            // 0.5) gives (3.5, 4.5).
            return new Drawing.PointF(p.X + o.X, p.Y + o.Y);
        }

        /// <summary>
        /// <see cref="System.Drawing.PointF"/> 構造体のペアを追加します。
        /// </summary>
        public static Drawing.PointF Add(this Drawing.PointF p, Drawing.PointF o)
        {
            return new Drawing.PointF(p.X + o.X, p.Y + o.Y);
        }
    }
}
