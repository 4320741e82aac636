/*
 * A borderless, top-most form that, when built with a Visualet, gets the layered extended style
 * and sends hit-testing and mouse messages to that Visualet. It caches its handle and bounds so
 * the render, flip and tracker threads can read them without touching the control. It raises
 * events when it moves, resizes or the desktop composition setting changes. When the Visualet
 * handles a press or double tap, the form takes mouse capture; it releases capture on a move with
 * no button held, and tells the Visualet when capture is lost.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Ixrodor.Win32;
using Ixrodor.Gfx;
using Ixrodor.Visualite;

namespace Ixrodor.Overlay
{
    public partial class LayeredForm : Form
    {
        /// <summary>
        /// Set only by the constructors; it decides whether CreateParams adds the layered style.
        /// </summary>
        readonly bool layered;
        readonly Visualet motherlet;

        IntPtr handle;
        Rectangle bounds;

        /// <summary>
        /// Plain form with no layered style and no Visualet, so WndProc passes every message to the
        /// base handler.
        /// </summary>
        public LayeredForm()
        {
            layered = false;
            InitializeComponent();
        }

        public LayeredForm(Visualet motherlet)
        {
            layered = true;
            this.motherlet = motherlet;
            InitializeComponent();
        }

        public Visualet Motherlet { get { return motherlet; } }
        /// <summary>
        /// Stored when the handle is created and set back to zero before it is destroyed, so a
        /// reader sees zero once the window is gone.
        /// </summary>
        public IntPtr CachedHandle { get { return handle; } }
        /// <summary>
        /// Refreshed in the Move and Resize handlers; it stays empty until one of them runs.
        /// </summary>
        public Rectangle CachedBounds { get { return bounds; } }
        protected override void CreateHandle()
        {
            base.CreateHandle();
            handle = this.Handle;
        }

        protected override void DestroyHandle()
        {
            handle = IntPtr.Zero;
            base.DestroyHandle();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (this.layered)
                {
                    cp.ExStyle |= (int)ExWindowStyles.LAYERED;
                }
                return cp;
            }
        }

        /// <summary>
        /// True for the client and non-client mouse message ranges and for two further message
        /// codes.
        /// </summary>
        static bool IsMouseRelatedMessage(int msg)
        {
            if ((WM.MOUSEFIRST <= msg && msg <= WM.MOUSELAST)
             || (WM.NCMOUSEFIRST <= msg && msg <= WM.NCMOUSELAST))
                return true;
            if (msg == WM.MOUSEFIRST || msg == 0x02A1)
                return true;
            return false;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
            case WM.NCHITTEST:
                if (motherlet != null)
                {
                    // Hit-test coordinates arrive in screen space. Subtracting the form location
                    // makes them form-relative, e.g. screen (300, 200) on a form at (100, 50)
                    // becomes (200, 150). The Visualet's answer becomes the hit-test result.
                    int x = Windowsx.GET_X_LPARAM(m), y = Windowsx.GET_Y_LPARAM(m);
                    x -= this.Location.X;
                    y -= this.Location.Y;
                    m.Result = (IntPtr)motherlet.QueryInteractionTypeAt(x, y);
                }
                else
                {
                    base.WndProc(ref m);
                }
                break;
            case WM.DWMCOMPOSITIONCHANGED:
                if (this.WindowCompositionChanged != null)
                    this.WindowCompositionChanged();
                base.WndProc(ref m);
                break;
            default:
                if (IsMouseRelatedMessage(m.Msg) && motherlet != null)
                {
                    MouseContext mc = new MouseContext(this, m);
                    // A move with no button held means any drag is over, so capture left over from
                    // an earlier press is released.
                    if (mc.Event == MouseEvents.Move && mc.PressedButtons == 0)
                    {
                        // The form may already be disposed while a message is still being handled;
                        // that exception is ignored.
                        try
                        {
                            if (this.Capture) this.Capture = false;
                        }
                        catch (ObjectDisposedException)
                        {
                            ;
                        }
                    }
                    IntPtr result = m.Result;
                    // When the Visualet handles the message, its result replaces m.Result and the
                    // base handler is skipped; otherwise default processing runs.
                    if (motherlet.ProcessMouseMessage(mc, mc.X, mc.Y, ref result))
                    {
                        m.Result = result;
                        switch (mc.Event)
                        {
                        // Capture keeps mouse messages coming to this form while the button is
                        // held, even when the cursor is outside its bounds.
                        case MouseEvents.Down:
                        case MouseEvents.DoubleClick:
                            try
                            {
                                this.Capture = true;
                            }
                            catch (ObjectDisposedException)
                            {
                                ;
                            }
                            break;
                        }
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }
                }
                else
                {
                    base.WndProc(ref m);
                }
                break;
            }
        }
        private void LayeredForm_MouseCaptureChanged(object sender, EventArgs e)
        {
            // Only the loss of capture is reported to the Visualet.
            if (this.Capture)
                ; // nop
            else if (motherlet != null)
                motherlet.ProcessMouseCaptureLost();
        }

        private void OverlayForm_Move(object sender, EventArgs e)
        {
            bounds = this.Bounds;
            // Move発生前に書き込まれたメモリ値がすべて参照可能になることを保証する
            // (ターゲット: .NET 4.0 以上)
            Thread.MemoryBarrier();
            // Handlers get the location from the freshly cached bounds.
            if (WindowPositionChanged != null)
                WindowPositionChanged(bounds.Location);
        }

        private void OverlayForm_Resize(object sender, EventArgs e)
        {
            // Caches the full bounds, not only the size, so CachedBounds stays current for the
            // flip and render threads.
            bounds = this.Bounds;
            if (this.WindowSizeChanged != null)
                this.WindowSizeChanged(bounds.Size);
        }

        public event SizeValueChangedHandler WindowSizeChanged;
        public event PointValueChangedHandler WindowPositionChanged;
        /// <summary>
        /// Raised on the window thread before default processing of the composition-change message.
        /// </summary>
        public event MethodInvoker WindowCompositionChanged;
    }
}
