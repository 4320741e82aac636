using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// Extensions of <see cref="Drawing.Rectangle"/> and <see cref="Drawing.RectangleF"/>.
    /// </summary>
    public static class RectangleExtensions
    {
        /// <summary>
        /// 座標を指定して、<see cref="System.Drawing.Point"/>を <see cref="System.Drawing.PointF"/> に変換して
        /// 座標を移動します。
        /// </summary>
        public static Drawing.RectangleF Add(this Drawing.Rectangle r, Drawing.PointF o)
        {
            // Only the location moves and the size is copied unchanged: (2, 3, 10, 5) plus (0.5,
            // 1) gives (2.5, 4, 10, 5).
            return new Drawing.RectangleF(r.X + o.X, r.Y + o.Y, r.Width, r.Height);
        }

        /// <summary>
        /// 座標を指定して、<see cref="System.Drawing.Point"/>を <see cref="System.Drawing.PointF"/> に変換して
        /// 座標を移動します。
        /// </summary>
        public static Drawing.RectangleF Add(this Drawing.RectangleF r, Drawing.PointF o)
        {
            return new Drawing.RectangleF(r.X + o.X, r.Y + o.Y, r.Width, r.Height);
        }
    }
}
