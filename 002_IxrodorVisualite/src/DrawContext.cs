/*
 * Carries the per-paint state handed down the visual tree. The device, canvas, surface, drawing
 * context, time and alpha flag stay fixed for the whole paint, while CursorPos and Origin are
 * mutable and are rewritten as traversal moves into each child's coordinates.
 */
using System.Drawing;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite {
    public sealed class DrawContext {
        public readonly Device Device;
        public readonly Canvas Canvas;
        public readonly Surface Surface;
        public readonly Context Context;
        public readonly long Time;
        public readonly bool Alpha;
        public PointF CursorPos;
        /// <summary>
        /// Internal so that only this library's paint and render code moves it; it holds the
        /// accumulated offset of the node being drawn.
        /// </summary>
        internal PointF Origin;
        public DrawContext(
            Device device, Canvas canvas, Surface surface, Context context, long time, bool alpha) {
            this.Device = device;
            this.Canvas = canvas;
            this.Surface = surface;
            this.Context = context;
            this.Time = time;
            this.Alpha = alpha;
        }
    }
}
