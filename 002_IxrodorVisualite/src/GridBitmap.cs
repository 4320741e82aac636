/*
 * Holds an image split into a row-major grid of equally sized cell canvases. The cells are usually
 * leased from a GridBitmapCache and handed back to it on disposal, or disposed directly when no
 * cache is given. Draw runs a caller's drawing action for the whole image. With a cache, it draws
 * into the cache's shared buffer one band at a time while holding a lock on that buffer, and
 * ImportImage copies each band into the cells it covers. Without a cache, the action draws
 * straight into each cell.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite {
    public class GridBitmap : DisposableImpl {
        /// <summary>
        /// Ceiling division for a positive divider: total 300 with divider 128 gives (300+127)/128
        /// = 3, and total 0 gives 0.
        /// </summary>
        public static int CalcCount(int total, int divider) {
            return (total + divider - 1) / divider;
        }
        /// <summary>
        /// Rounds up to a multiple of alignment: 300 aligned to 128 gives 3*128 = 384.
        /// </summary>
        public static int AlignSize(int total, int alignment) {
            return CalcCount(total, alignment) * alignment;
        }

        private readonly GridBitmapCache Cache;
        internal readonly Canvas[] Cells;
        internal readonly Size CellSize;

        public readonly int Width;
        public readonly int Height;

        /// <summary>
        /// Width and Height are the image's logical size and may be smaller than the area the cells
        /// cover. The cell size is read from the first cell and used for every cell.
        /// </summary>
        public GridBitmap(int width, int height, Canvas[] cells, GridBitmapCache cache) {
            if (cells == null || cells.Length == 0) {
                throw new ArgumentException();
            }
            this.Cache = cache;
            this.Width = width;
            this.Height = height;
            this.Cells = cells;
            this.CellSize = cells[0].Size;
        }

        /// <summary>
        /// Cells of a cached grid go back to the cache for reuse rather than being destroyed.
        /// </summary>
        protected override void DisposeImpl() {
            if (this.Cache == null) {
                foreach (Canvas c in this.Cells)
                    c.Dispose();
            }
            else {
                foreach (Canvas c in this.Cells)
                    this.Cache.ReturnBitmap(c);
            }
        }

        public Size Size { get { return new Size(this.Width, this.Height); } }

        public int CellWidth { get { return this.CellSize.Width; } }
        public int CellHeight { get { return this.CellSize.Height; } }

        public int CellCountX { get { return CalcCount(this.Width, this.CellSize.Width); } }
        public int CellCountY { get { return CalcCount(this.Height, this.CellSize.Height); } }

        /// <summary>
        /// Renders the whole image through the cache's shared buffer, one buffer-sized band at a
        /// time, then slices each band into cells.
        /// </summary>
        public void Draw(Action<Context> action) {
            if (this.Width == 0 || this.Height == 0)
                return;
            if (this.Cache == null) {
                // Without a cache there is no shared buffer, so the action draws into each cell in
                // turn, its origin shifted to the cell's place.
                for (int i = 0; i < this.CellCountX * this.CellCountY; i++) {
                    using (Surface srf = this.Cells[i].CreateSurface(false))
                    using (Context g = srf.BeginDraw()) {
                        g.SetOrigin(-(i % this.CellCountX) * this.CellWidth, -(i / this.CellCountX) * this.CellHeight);
                        action(g);
                    }
                }
                return;
            }
            // GetBufferBitmap returns the same single buffer to every caller, so the lock
            // serializes Draw across all grid bitmaps that share one cache.
            Canvas buffer = this.Cache.GetBufferBitmap(this.Width, this.Height);
            lock (buffer) {
                int bufCell_Width = buffer.Width / this.CellWidth;
                int bufCell_Height = buffer.Height / this.CellHeight;
                // Steps are the whole cells that fit in the buffer so band edges fall on cell edges,
                // e.g. buffer 300 wide with 128-wide cells steps by 256.
                int bufSize_Width = bufCell_Width * this.CellWidth;
                int bufSize_Height = bufCell_Height * this.CellHeight;
                int height_des = this.Height;
                int offy = 0;
                // Bands are taken top to bottom and then left to right. A height of 600 with a
                // 256-pixel band step gives bands of 256, 256 and 88 rows, and the loop ends once
                // the remaining height drops to zero or below.
                while (height_des > 0) {
                    int height = Math.Min(height_des, bufSize_Height);
                    int width_des = this.Width;
                    int offx = 0;
                    while (width_des > 0) {
                        int width = Math.Min(width_des, bufSize_Width);
                        using (Surface srf = buffer.CreateSurface(false)) {
                            int x = offx * bufSize_Width;
                            int y = offy * bufSize_Height;
                            using (Context g = srf.BeginDraw()) {
                                // Shifting the origin by the band's pixel offset lets the action
                                // draw in whole-image coordinates while only the current band
                                // lands in the buffer.
                                g.SetOrigin(-x, -y);
                                action(g);
                            }
                        }
                        // The band's position in cells is its band index times the cells per band.
                        // With 2 cells per band, the second horizontal band starts at grid column
                        // 2.
                        this.ImportImage(buffer, offx * bufCell_Width, offy * bufCell_Height);
                        width_des -= bufSize_Width;
                        ++offx;
                    }
                    height_des -= bufSize_Height;
                    ++offy;
                }
            }
        }
        /// <summary>
        /// Copies buffer content into grid cells starting at cell (ix0, iy0). The number of cells
        /// is limited both by the cells left in the grid and by the cells the buffer spans, rounded
        /// up. Each target cell is cleared and then filled from its cell-sized slice of the buffer
        /// at full opacity.
        /// </summary>
        private void ImportImage(Canvas surface, int ix0, int iy0) {
            int cntX_grid = this.CellCountX;
            int cntY_grid = this.CellCountY;
            int cntX_des = Math.Min(cntX_grid - ix0, CalcCount(surface.Width, this.CellWidth));
            int cntY_des = Math.Min(cntY_grid - iy0, CalcCount(surface.Height, this.CellHeight));
            Size cellSize = new Size(this.CellWidth, this.CellHeight);
            Rectangle dstRect = new Rectangle(Point.Empty, cellSize);
            for (int iy = iy0; iy < iy0 + cntY_des; ++iy) {
                for (int ix = ix0; ix < ix0 + cntX_des; ++ix) {
                    Rectangle srcRect = new Rectangle();
                    srcRect.X = (ix - ix0) * this.CellWidth;
                    srcRect.Y = (iy - iy0) * this.CellHeight;
                    srcRect.Size = cellSize;
                    // Row-major index into Cells, the same layout Draw uses when there is no
                    // cache.
                    using (Surface p = this.Cells[iy * cntX_grid + ix].CreateSurface(false)) {
                        Texture tex = p.CreateTexture(surface);
                        using (Context g = p.BeginDraw()) {
                            g.Clear();
                            g.DrawTexture(tex, srcRect, dstRect, 1.0f);
                        }
                    }
                }
            }
        }
    }
}
