/*
 * Recycles canvases created from a device. A caller leases a canvas at least a given size and gets
 * either a cached one that passes IsSuitable or a fresh one from the device. ReturnBitmap stores
 * the canvas so a later lease can reuse it. After the cache is disposed, returned canvases are
 * disposed instead of stored. Subclasses change which cached entries may serve a request by
 * overriding IsSuitable.
 */
using System;
using System.Threading;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite {
    public class BitmapCache : DisposableImpl {
        /// <summary>
        /// Records the canvas size when the entry is made, so suitability checks compare the stored
        /// width and height. Two entries are equal only when both sizes match and the Surface
        /// fields compare equal with ==.
        /// </summary>
        protected struct CacheEntry : IEquatable<CacheEntry>, IDisposable {
            public readonly Canvas Surface;
            public readonly int Width;
            public readonly int Height;
            public CacheEntry(Canvas surface) {
                this.Surface = surface;
                this.Width = surface.Width;
                this.Height = surface.Height;
            }
            public bool Equals(CacheEntry other) {
                return this.Width == other.Width &&
                    this.Height == other.Height &&
                    this.Surface == other.Surface;
            }
            public override bool Equals(object obj) {
                return
                    (obj is CacheEntry) &&
                    Equals((CacheEntry)obj);
            }
            public override int GetHashCode() {
                return this.Width << 4 + this.Height;
            }
            /// <summary>
            /// Disposing an entry disposes the canvas it holds.
            /// </summary>
            public void Dispose() {
                this.Surface.Dispose();
            }
        }

        private readonly CacheList<CacheEntry> cache;
        private readonly Device refsurface;
        private int leasing;

        public BitmapCache(Device device)
            : base() {
            this.cache = new CacheList<CacheEntry>(TimeSpan.FromSeconds(300.0), 64, "CACHE:Bitmap");
            this.refsurface = device;
        }

        protected override void DisposeImpl() {
            this.cache.Dispose();
        }

        public Device ReferenceBitmap {
            get { return this.refsurface; }
        }

        public void Clear() {
            this.cache.Clear();
        }

        public Canvas CreateCompatibleBitmap(int width, int height) {
            return this.refsurface.CreateCanvas(width, height);
        }

        /// <summary>
        /// Takes the most recent cached entry that IsSuitable accepts, so the canvas may be larger
        /// than asked: a 256x256 entry can serve a 100x50 request. Only when no entry fits is a new
        /// canvas created, exactly minWidth by minHeight.
        /// </summary>
        public Canvas LeaseBitmap(int minWidth, int minHeight) {
            Interlocked.Increment(ref this.leasing);
            CacheEntry entry;
            if (this.cache.PopLatest(
                (item) => { return this.IsSuitable(item, minWidth, minHeight); },
                out entry)) {
                return entry.Surface;
            }
            else {
                return CreateCompatibleBitmap(minWidth, minHeight);
            }
        }
        /// <summary>
        /// Both sides must reach the minimum, and equal sizes count, so a 128x64 entry fits a
        /// 128x64 request but not a 129x64 one.
        /// </summary>
        protected virtual bool IsSuitable(CacheEntry entry, int minWidth, int minHeight) {
            if (entry.Width < minWidth)
                return false;
            if (entry.Height < minHeight)
                return false;
            return true;
        }

        /// <summary>
        /// Checking Disposed here means a canvas handed back late is disposed at once rather than
        /// added to a cache that has already been released.
        /// </summary>
        public void ReturnBitmap(Canvas surface) {
            Interlocked.Decrement(ref this.leasing);
            if (this.Disposed) {
                surface.Dispose();
            }
            else {
                this.cache.Add(new CacheEntry(surface));
            }
        }
    }
}
