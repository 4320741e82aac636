/*
 * Hands out GridBitmaps whose cells come from an internal BitmapCache that accepts any cached
 * canvas, because cells are always leased at the fixed cell size. Disposed GridBitmaps send their
 * cells back through ReturnBitmap. The class also owns one buffer canvas, created when it is
 * constructed, which all its grid bitmaps share for banded drawing.
 */
using System.Drawing;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite {
    public class GridBitmapCache : DisposableImpl {
        /// <summary>
        /// Skips the size check: cells enter this cache through LeaseBitmap at cellWidth by
        /// cellHeight, so any entry can serve any request.
        /// </summary>
        class GridCellCache : BitmapCache {
            public GridCellCache(Device refsurface)
                : base(refsurface) { }
            protected override bool IsSuitable(CacheEntry entry, int minWidth, int minHeight) {
                return true; // always
            }
        }

        private readonly BitmapCache cache;
        private readonly int cellWidth;
        private readonly int cellHeight;
        
        private readonly Canvas buffer;
        private readonly int bufWidth;
        private readonly int bufHeight;

        public GridBitmapCache(Device refsurface, int cellWidth, int cellHeight, int bufWidth, int bufHeight)
            : base() {
            this.cache = new GridCellCache(refsurface);
            this.cellWidth = cellWidth;
            this.cellHeight = cellHeight;

            // Holds a lock on the device while creating the buffer, serializing this with other
            // code that locks the same device.
            lock (refsurface) {
                this.buffer = refsurface.CreateCanvas(bufWidth, bufHeight);
                this.bufWidth = bufWidth;
                this.bufHeight = bufHeight;
            }
        }

        /// <summary>
        /// Disposes the cell cache and the shared buffer together.
        /// </summary>
        protected override void DisposeImpl() {
            this.cache.Dispose();
            this.buffer.Dispose();
        }

        public Device ReferenceBitmap {
            get { return this.cache.ReferenceBitmap; }
        }

        public Canvas CreateCompatibleBitmap(Size size) {
            return this.CreateCompatibleBitmap(size.Width, size.Height);
        }
        public Canvas CreateCompatibleBitmap(int width, int height) {
            return this.cache.CreateCompatibleBitmap(width, height);
        }

        public GridBitmap LeaseBitmap(Size minSize) {
            return this.LeaseBitmap(minSize.Width, minSize.Height);
        }
        /// <summary>
        /// A request of 300x200 with 128x128 cells leases 3x2 = 6 cells, and the GridBitmap keeps
        /// 300x200 as its logical size. A zero width or height yields no cells, and the GridBitmap
        /// constructor then throws ArgumentException.
        /// </summary>
        public GridBitmap LeaseBitmap(int minWidth, int minHeight) {
            int cntCellX = GridBitmap.CalcCount(minWidth, this.cellWidth);
            int cntCellY = GridBitmap.CalcCount(minHeight, this.cellHeight);
            Canvas[] cells = new Canvas[cntCellX * cntCellY];
            for (int i = 0; i < cells.Length; ++i) {
                cells[i] = this.cache.LeaseBitmap(this.cellWidth, this.cellHeight);
            }
            return new GridBitmap(minWidth, minHeight, cells, this);
        }
        internal void ReturnBitmap(Canvas cell) {
            this.cache.ReturnBitmap(cell);
        }
        /// <summary>
        /// Ignores the size arguments and always returns the one shared buffer, so callers must
        /// lock it while drawing, as GridBitmap.Draw does.
        /// </summary>
        internal Canvas GetBufferBitmap(int minWidth, int minHeight) {
            return this.buffer;
        }
    }
}
