/*
 * A node in a tree of visual elements, positioned relative to its parent and keeping its children
 * sorted by Order. The tree is built directly with AddChild, or from other threads with
 * EnqueueChild, which sets a flag on every node up the parent chain; AcceptNewChildren later
 * drains these queues top-down, attaching and binding the new children. Paint runs Layout and then
 * Render over the tree, translating cursor and origin into each child's coordinates and dropping
 * children whose layout returns false. Mouse messages go to the topmost child under the point, and
 * a child that handles a down or double-click captures later messages until all buttons are up.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Imaging = System.Drawing.Imaging;
using Ixrodor.Gfx;
using System.Diagnostics;

namespace Ixrodor.Visualite {
    public class Visualet : DisposableImpl {
        private readonly List<Visualet> children = new List<Visualet>();
        /// <summary>
        /// Created on first use. A null entry in the queue is a marker meaning remove all children.
        /// </summary>
        private ConcurrentQueue<Visualet> newchildren;
        /// <summary>
        /// Set to 1 when this node or a descendant has queued children not yet accepted.
        /// AcceptNewChildren reads and clears it atomically.
        /// </summary>
        private int hasQueuedChild;

        private Visualet parent;
        private int order;
        private float x;
        private float y;
        private float w;
        private float h;
        /// <summary>
        /// Child that receives every mouse message regardless of position until capture is
        /// released.
        /// </summary>
        private Visualet mouseCaptured;
        /// <summary>
        /// Non-null only while MeasurePerformance is on.
        /// </summary>
        private Stopwatch sw;

        public Visualet() : base() { }

        /// <summary>
        /// Disposes attached children last to first, then any children still queued, and finally
        /// calls DisposeSelf for subclass cleanup. The method is sealed, so subclasses clean up
        /// only through DisposeSelf.
        /// </summary>
        protected sealed override void DisposeImpl() {
            while (this.children.Count > 0) {
                int kill = this.children.Count - 1;
                Visualet v = this.children[kill];
                this.children.RemoveAt(kill);
                v.Dispose();
            }
            if (this.newchildren != null) {
                Visualet v;
                while(this.newchildren.TryDequeue(out v)) {
                    v.Dispose();
                }
            }
            this.DisposeSelf();
        }
        protected virtual void DisposeSelf() { }

        public Visualet Parent { get { return this.parent; } }

        public int Order { get { return this.order; } }

        public float X { get { return this.x; } }
        public float Y { get { return this.y; } }
        /// <summary>
        /// X1 and Y1 are exclusive right and bottom edges: hit tests accept x from X up to but not
        /// including X1.
        /// </summary>
        public float X1 { get { return this.x + this.w; } }
        public float Y1 { get { return this.y + this.h; } }
        public float Width { get { return this.w; } set { this.w = value; } }
        public float Height { get { return this.h; } set { this.h = value; } }
        public float Center { get { return this.x + this.w / 2; } }
        public float Middle { get { return this.y + this.h / 2; } }

        public PointF Location { get { return new PointF(this.x, this.y); } }
        public SizeF Size { get { return new SizeF(this.w, this.h); } }
        public RectangleF ContentBox { get { return new RectangleF(0, 0, this.w, this.h); } }
        public RectangleF BoundingBox {
            get { return new RectangleF(this.x, this.y, this.w, this.h); }
            set { this.x = value.X; this.y = value.Y; this.w = value.Width; this.h = value.Height; }
        }

        public int ChildCount { get { return this.children.Count; } }

        public bool MeasurePerformance {
            get { return this.sw != null; }
            // Setting true always installs a new stopwatch, even when one already exists.
            set { this.sw = value ? new Stopwatch() : null; }
        }
        /// <summary>
        /// Raised after a measured paint with layout milliseconds and render milliseconds, in that
        /// order.
        /// </summary>
        public event Action<double, double> PerformanceMeasured;

        public Visualet GetChildAt(int index) {
            return this.children[index];
        }

        /// <summary>
        /// Returns the live list, so adding or removing children while enumerating it throws, as
        /// with any List&lt;T&gt;.
        /// </summary>
        public IEnumerable<Visualet> Children {
            get {
                return this.children;
            }
        }

        public Visualet MouseCapturingChild { get { return this.mouseCaptured; } }

        /// <summary>
        /// The new child goes after every child whose order is equal or smaller, so equal orders
        /// keep insertion order and the later child draws on top. For orders [0,5,5,9], inserting 5
        /// lands at index 3. A disposed parent disposes the child instead of adding it, and a child
        /// that carries queued work raises the flag up this node's chain.
        /// </summary>
        public void AddChild(int order, Visualet visualet) {
            if (this.Disposed) {
                visualet.Dispose();
            }
            else {
                int at = 0;
                while (at < this.children.Count && order >= this.children[at].order)
                    ++at;
                visualet.order = order;
                this.children.Insert(at, visualet);
                visualet.parent = this;
                if (visualet.hasQueuedChild != 0)
                    RaiseQueuedChildFlag(this);
            }
        }
        /// <summary>
        /// Releases capture if it pointed at the removed child. The child is neither disposed nor
        /// detached from its parent field.
        /// </summary>
        public void RemoveChild(Visualet visualet) {
            if (this.mouseCaptured == visualet)
                this.mouseCaptured = null;
            this.children.Remove(visualet);
        }
        public void RemoveAllChildren() {
            this.mouseCaptured = null;
            this.children.Clear();
        }
        /// <summary>
        /// CompareExchange installs at most one queue when several threads race; a queue that loses
        /// the race is discarded.
        /// </summary>
        private void EnqueueChildAsync(int order, Visualet visualet) {
            if (this.newchildren == null) {
                Interlocked.CompareExchange(ref this.newchildren, new ConcurrentQueue<Visualet>(), null);
            }
            if (visualet != null)
                visualet.order = order;
            // The flag is raised from this node upward, so a node that queues children before it
            // is attached still carries the flag into AddChild.
            this.newchildren.Enqueue(visualet);
            // The flag is raised from this node upward, so a node that queues children before it is
            // attached still carries the flag into AddChild.
            RaiseQueuedChildFlag(this);
        }
        private static void RaiseQueuedChildFlag(Visualet p) {
            while (p != null) {
                p.hasQueuedChild = 1;
                p = p.parent;
            }
        }

        public void EnqueueChild(int order, Visualet visualet) {
            if (visualet == null)
                throw new ArgumentNullException();
            if (this.Disposed) {
                visualet.Dispose();
            }
            else {
                visualet.order = order;
                this.EnqueueChildAsync(order, visualet);
            }
        }
        /// <summary>
        /// The purge marker is queued in sequence with other entries. Children queued before it are
        /// attached and then removed, while those queued after it survive. Removed children are not
        /// disposed.
        /// </summary>
        public void PurgeAllChildren() {
            this.EnqueueChildAsync(0, null);
        }
        /// <summary>
        /// Drains this node's own queue first. After each addition it binds this node and every
        /// child again, so the newcomer receives the device, canvas and surface. It then descends
        /// only when the flag was set. Exchange clears the flag before descending, so a flag raised
        /// by another thread during the descent stays set for the next call.
        /// </summary>
        public void AcceptNewChildren(Device device, Canvas canvas, Surface surface) {
            if (this.newchildren != null && 0 < this.newchildren.Count) {
                Visualet v;
                while (this.newchildren.TryDequeue(out v)) {
                    if (v != null) {
                        this.AddChild(v.order, v);
                        this.Bind(device, canvas, surface);
                    }
                    else {
                        this.RemoveAllChildren();
                    }
                }
            }
            if (Interlocked.Exchange(ref this.hasQueuedChild, 0) == 1) {
                for (int i = 0; i < this.children.Count; ++i) {
                    this.children[i].AcceptNewChildren(device, canvas, surface);
                }
            }
        }

        /// <summary>
        /// Binds this node first and then recurses depth-first into every child.
        /// </summary>
        public void Bind(Device device, Canvas canvas, Surface surface) {
            this.BindSurface(device, canvas, surface);
            for (int i = 0; i < this.children.Count; ++i) {
                this.children[i].Bind(device, canvas, surface);
            }
        }
        protected virtual void BindSurface(Device device, Canvas canvas, Surface surface) { }

        public void MoveTo(PointF pt) { this.MoveTo(pt.X, pt.Y); }
        public void MoveTo(float x, float y) {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// A zero move returns early without touching the position.
        /// </summary>
        public void MoveBy(float dx, float dy) {
            if (dx == 0 && dy == 0)
                return;
            this.x += dx;
            this.y += dy;
        }
        /// <summary>
        /// Centres the node within the parent's size in parent-local coordinates, so the parent
        /// must be set. With parent width 200, x 10 and width 50, Center is 35, dx is 100 - 35 =
        /// 65, and the new x is 75.
        /// </summary>
        public void MoveToCenterMiddle(bool horizontal, bool vertical) {
            float dx = 0f;
            float dy = 0f;
            if (horizontal) dx = this.parent.Width / 2 - this.Center;
            if (vertical) dy = this.parent.Height / 2 - this.Middle;
            this.MoveBy(dx, dy);
        }

        public void SizeTo(SizeF sz) { this.SizeTo(sz.Width, sz.Height); }
        public void SizeTo(float width, float height) {
            this.w = width;
            this.h = height;
        }
        public void SizeBy(float dw, float dh) {
            if (dw == 0 && dh == 0)
                return;
            this.w += dw;
            this.h += dh;
        }

        /// <summary>
        /// Tests children topmost first, which is last in the list, passing each one child-local
        /// coordinates. The first result other than -1 wins; if no child answers, the node's own
        /// GetInteractionTypeAt decides, and -1 means nothing to report.
        /// </summary>
        public int QueryInteractionTypeAt(float x, float y) {
            for (int i = this.children.Count - 1; i >= 0; --i) {
                Visualet c = this.children[i];
                if (x >= c.x && c.X1 > x &&
                    y >= c.y && c.Y1 > y) {
                    int type = this.children[i].QueryInteractionTypeAt(
                        x - c.x,
                        y - c.y);
                    if (type != -1)
                        return type;
                }
            }
            return this.GetInteractionTypeAt(x, y);
        }
        protected virtual int GetInteractionTypeAt(float x, float y) {
            return -1;
        }

        /// <summary>
        /// Translates x and y into the child's coordinates only when the point lies inside the
        /// child; on failure they keep their original values.
        /// </summary>
        private static bool TestAndGetLocalPosition(Visualet child, ref float x, ref float y) {
            if (x < child.x || child.X1 <= x)
                return false;
            if (y < child.y || child.Y1 <= y)
                return false;
            x = x - child.x;
            y = y - child.y;
            return true;
        }
        public virtual Boolean ProcessMouseMessage(MouseContext context, float lx, float ly, ref IntPtr result) {
            Visualet c = this.mouseCaptured;
            // A captured child gets the message even when the point lies outside it, with
            // coordinates made relative to it.
            if (c != null) {
                float childx = lx - c.x;
                float childy = ly - c.y;
                var rslt = c.ProcessMouseMessage(context, childx, childy, ref result);

                // mouse captureは`Up`のタイミングでrelease
                if (context.Event == MouseEvents.Up && context.PressedButtons == 0) {
                    this.mouseCaptured = null;
                }
                return rslt;
            }

            //上下からすでに順序がissueされているので
            //一切の補正が必要がない！
            {
                // Walks children topmost first and stops at the first child that handles the
                // message. A down or double-click it handles makes that child the captured one.
                for (int i = this.children.Count - 1; i >= 0; --i) {
                    Visualet c1 = this.children[i];
                    float chx = lx, chy = ly;
                    if (TestAndGetLocalPosition(c1, ref chx, ref chy)) {
                        if (c1.ProcessMouseMessage(context, chx, chy, ref result)) {
                            switch (context.Event) {
                                case MouseEvents.Down:
                                case MouseEvents.DoubleClick:
                                    // down or dblclick でcapture開始
                                    this.mouseCaptured = c1;
                                    break;
                                    // up はcaptureが先に処理しているはず

                                default:
                                    break;
                            }
                            return true;
                        }
                    }
                }
            }
            // Reached only when no child handled the message, so the node's own handler runs for
            // the event kind. A handled message sets result to zero and returns true.
            Boolean processed;
            switch (context.Event) {
                case MouseEvents.Move: processed = this.OnMouseMove(context, lx, ly); break;
                case MouseEvents.Down: processed = this.OnMouseButtonDown(context, lx, ly); break;
                case MouseEvents.Up: processed = this.OnMouseButtonUp(context, lx, ly); break;
                case MouseEvents.DoubleClick: processed = this.OnMouseDoubleClick(context, lx, ly); break;
                default:
                    processed = false;
                    break;
            }
            if (processed) {
                result = IntPtr.Zero;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Notifies this node first and then passes the loss down the chain of captured children,
        /// clearing each capture with an atomic exchange.
        /// </summary>
        public virtual void ProcessMouseCaptureLost() {
            this.OnMouseCaptureLost();
            {
                Visualet v = Interlocked.Exchange(ref this.mouseCaptured, null);
                if (v != null) {
                    v.ProcessMouseCaptureLost();
                }
            }
        }
        public virtual Boolean OnMouseMove(MouseContext context, float lx, float ly) { return false; }
        public virtual Boolean OnMouseButtonDown(MouseContext context, float lx, float ly) { return false; }
        public virtual Boolean OnMouseButtonUp(MouseContext context, float lx, float ly) { return false; }
        public virtual Boolean OnMouseDoubleClick(MouseContext context, float lx, float ly) { return false; }
        protected virtual void OnMouseCaptureLost() { }

        /// <summary>
        /// Starts with a zero origin and the given cursor position. In measured mode, drawing time
        /// is stopped only after device.Flush, so it includes the flush. The event handler is
        /// copied to a local before it is checked and invoked. Layout's result for this root node
        /// is ignored.
        /// </summary>
        public void Paint(
            Device device, Canvas canvas, Surface surface,
            Point cursorpos, long time, bool alpha) {
            using (Context g = surface.BeginDraw()) {
                DrawContext c = new DrawContext(device, canvas, surface, g, time, alpha);
                c.Origin = PointF.Empty;
                c.CursorPos = cursorpos;
                Stopwatch _sw = this.sw;
                if (_sw == null) {
                    this.Layout(c);
                    this.Render(c);
                }
                else {
                    _sw.Restart();
                    this.Layout(c);
                    _sw.Stop();
                    double layoutMs = _sw.Elapsed.TotalMilliseconds;

                    _sw.Restart();
                    this.Render(c);
                    device.Flush();
                    _sw.Stop();
                    double drawMs = _sw.Elapsed.TotalMilliseconds;

                    {
                        Action<double, double> handler = this.PerformanceMeasured;
                        if (handler != null)
                            handler(layoutMs, drawMs);
                    }
                }
            }
        }
        /// <summary>
        /// Returns false when this node's own layout fails, which tells the parent to remove and
        /// dispose it. Each child sees the cursor in its own coordinates. Decrementing i after a
        /// removal keeps the loop from skipping the child that moves into the freed index. The
        /// original cursor is restored after the loop.
        /// </summary>
        public bool Layout(DrawContext context) {
            if (!this.LayoutSelf(context))
                return false;
            if (this.children.Count > 0) {
                PointF cursor = context.CursorPos;
                for (int i = 0; i < this.children.Count; ++i) {
                    Visualet c = this.children[i];
                    context.CursorPos.X = cursor.X - c.x;
                    context.CursorPos.Y = cursor.Y - c.y;
                    if (!c.Layout(context)) {
                        this.RemoveChild(c);
                        --i;
                        c.Dispose();
                    }
                }
                context.CursorPos = cursor;
            }
            return true;
        }
        /// <summary>
        /// By default defers to the overload that receives the parent and the paint time.
        /// </summary>
        protected virtual bool LayoutSelf(DrawContext context) {
            return this.LayoutSelf(this.parent, context.Time);
        }
        protected virtual bool LayoutSelf(Visualet mother, long time) { return true; }

        /// <summary>
        /// Draws this node before its children so the children appear above it. Origins accumulate
        /// down the tree: a child at (10,10) inside a parent whose origin is (20,0) draws at
        /// (30,10). The saved origin and cursor are restored after the children are done.
        /// </summary>
        public void Render(DrawContext context) {
            this.Draw(context);
            if (this.children.Count > 0) {
                PointF origin = context.Origin;
                PointF cursor = context.CursorPos;
                for (int i = 0; i < this.children.Count; ++i) {
                    Visualet c = this.children[i];
                    float childx = origin.X + c.x;
                    float childy = origin.Y + c.y;
                    context.Origin.X = childx;
                    context.Origin.Y = childy;
                    context.CursorPos.X = cursor.X - c.x;
                    context.CursorPos.Y = cursor.Y - c.y;
                    context.Context.SetOrigin(context.Origin);
                    c.Render(context);
                }
                context.Origin = origin;
                context.CursorPos = cursor;
            }
        }
        /// <summary>
        /// By default forwards the drawing context, the node-local cursor and the paint time to the
        /// simpler overload.
        /// </summary>
        protected virtual void Draw(DrawContext context) {
            this.Draw(context.Context, context.CursorPos, context.Time);
        }
        protected virtual void Draw(Context g, PointF cursorpos, long time) { }
    }
}
