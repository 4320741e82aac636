/*
 * The overload every other GridBitmap DrawImage ends in: draws each cell's GDI+ image at its place
 * in the grid, cell (ix, iy) at (ix * CellWidth, iy * CellHeight), clipping the last row and
 * column to the grid's Width and Height.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Ixrodor.Visualite {
    public static partial class GraphicsExtensions {
        /// <summary>
        /// グリッドビットマップの各セルを原点に描画します。
        /// </summary>
        public static void DrawImage(
            this Graphics g, GridBitmap self,
            ImageAttributes ia) {
            int cntX = self.CellCountX, cntY = self.CellCountY;
            for (int iy = 0; iy < cntY; iy++) {
                for (int ix = 0; ix < cntX; ix++) {
                    int x = ix * self.CellWidth, y = iy * self.CellHeight;
                    int w = Math.Min(self.CellWidth, self.Width - x);
                    int h = Math.Min(self.CellHeight, self.Height - y);
                    Image image = (Image)self.Cells[iy * cntX + ix].NativeObject;
                    g.DrawImage(image, new Rectangle(x, y, w, h), 0, 0, w, h, GraphicsUnit.Pixel, ia);
                }
            }
        }
    }
}
