/*
 * Keeps the overlay form above other windows and, when attaching is enabled, pins it to the window
 * beneath it. AttachGroundWindow walks top-level windows to find the first visible, titled one
 * that overlaps the form, narrows it to a child that fully contains the form, and stores the
 * form's margins to it. A background thread polls every 50 ms while attached and every 200 ms
 * otherwise. Each poll moves the form when the attached window's rectangle changes, drops the
 * attachment when that window is minimized, and otherwise brings the form to the top when
 * something covers it and no mouse button is held.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Ixrodor.Win32;

namespace Ixrodor.Overlay
{
    public sealed class OverlayTracker : DisposableImpl
    {
        readonly LayeredForm form;
        readonly Thread worker;

        IntPtr wndDesktop = IntPtr.Zero;
        IntPtr wndAttached = IntPtr.Zero;
        /// <summary>
        /// Last rectangle seen for the attached window; a change means it moved or resized.
        /// </summary>
        Rectangle rectAttached = Rectangle.Empty;
        RelativeRectange relative;

        bool _windowAttachEnabled;

        public OverlayTracker(LayeredForm form)
        {
            this.form = form;
            this.worker = new Thread(DoTrackWindow);
            this.form.Shown += Form_Shown;
            this.form.ResizeEnd += Form_ResizeEnd;
            this.worker.Start();
        }

        protected override void DisposeImpl()
        {
            // Waits at most 500 ms for the polling loop, which checks Disposed between sleeps.
            this.worker.Join(500);
        }

        bool NowTracking { get { return wndAttached != IntPtr.Zero; } }

        public bool WindowAttachEnabled
        {
            get { return _windowAttachEnabled; }
            set
            {
                _windowAttachEnabled = value;
                // Enabling attaches at once; disabling only clears the handle, so polling falls
                // back to keeping the form on top.
                if (value)
                    AttachGroundWindow();
                else
                    wndAttached = IntPtr.Zero;
            }
        }

        public bool SuperTopMostEnabled { get; set; }

        void Form_ResizeEnd(object sender, EventArgs e)
        {
            AttachGroundWindow();
        }

        void Form_Shown(object sender, EventArgs e)
        {
            AttachGroundWindow();
        }

        public event WindowAttachHandler Attached;

        public void AttachGroundWindow()
        {
            if (!WindowAttachEnabled)
                return;
            IntPtr wndSelf = form.CachedHandle;
            Rectangle rectSelf = form.Bounds;
            IntPtr wndNext = IntPtr.Zero;
            Rectangle rectNext = Rectangle.Empty;
            // EnumWindows lists top-level windows in z-order, top first, and returning false stops
            // it, so the first overlapping window is kept.
            User32.EnumWindows(hwnd =>
            {
                if (hwnd == wndSelf)
                    return true;
                if (!User32.IsWindowVisible(hwnd))
                    return true;
                if (User32.GetWindowTextLength(hwnd) == 0)
                    return true;
                rectNext = User32.GetWindowRect(hwnd);
                if (!rectNext.IntersectsWith(rectSelf))
                    return true;
                wndNext = hwnd;
                return false;
            });
            // Any previous attachment is cleared before the checks, so a failed search leaves the
            // form unattached.
            this.wndAttached = IntPtr.Zero;
            if (wndNext == IntPtr.Zero)
                return;
            // The found window must fully contain the form, e.g. a form from (10,10) to (110,60)
            // fits inside a window from (0,0) to (800,600).
            if (!rectNext.Contains(rectSelf))
                return;
            if (wndNext == User32.GetDesktopWindow())
                return;
            if (User32.GetWindowText(wndNext) == "Program Manager")
                return;
            // 全画面ウィンドウでは子ウィンドウの一つのみを採用する
            User32.EnumChildWindows(wndNext, hwnd =>
            {
                if (!User32.IsWindowVisible(hwnd))
                    return true;
                Rectangle rect = User32.GetWindowRect(hwnd);
                if (!rect.Contains(rectSelf))
                    return true;
                wndNext = hwnd;
                rectNext = rect;
                return false;
            });
            try
            {
                // Margins from each side, e.g. a window at (0,0) sized 800×600 and a form at
                // (100,50) sized 300×200 give l=100, r=400, t=50, b=350.
                int l = rectSelf.Left - rectNext.Left;
                int r = rectNext.Right - rectSelf.Right;
                int t = rectSelf.Top - rectNext.Top;
                int b = rectNext.Bottom - rectSelf.Bottom;
                // Attached is raised before the new handle and rectangle are stored. The handle is
                // stored last, so the polling thread never sees it with the old rectangle or margins.
                if (Attached != null)
                    Attached(this);
                this.rectAttached = rectNext;
                relative.L.Set(l, rectNext.Width);
                relative.R.Set(r, rectNext.Width);
                relative.T.Set(t, rectNext.Height);
                relative.B.Set(b, rectNext.Height);
                this.wndAttached = wndNext;
            }
            catch
            {
                ;
            }
        }

        void DoTrackWindow()
        {
            Thread.CurrentThread.Name = "Tracker";
            Thread.CurrentThread.IsBackground = true;
            while (!this.Disposed)
            {
                if (this.WindowAttachEnabled || this.SuperTopMostEnabled)
                    UpdateWindowLocation();
                Chronos.Sleep(this.NowTracking ? 50 : 200);
            }
        }
        /// <summary>
        /// 接続先ウィンドウをトレースしてオーバーレイ側に反映する
        /// ※なお、接続先ウィンドウを追うことはWindowsUI等の固有領域にも触れるため良くない
        /// 　操作対象はオーバーレイ側のみとし、UIに干渉しないようにする.
        /// </summary>
        void UpdateWindowLocation()
        {
            IntPtr wndSelf = form.CachedHandle;
            if (wndAttached == IntPtr.Zero)
            {
                // When not attached, the form is brought to the top only when windows overlap it
                // and no mouse button is held, so a drag in progress is not disturbed.
                if (User32.GetOverlayingWindows(wndSelf).Length == 0)
                    return;
                if (Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
                    return;
                User32.BringWindowToTop(wndSelf);
            }
            else
            {
                try
                {
                    Rectangle rectNext = User32.GetWindowRect(wndAttached);
                    if (rectNext == rectAttached)
                    {
                        if (User32.GetOverlayingWindows(wndSelf).Length == 0)
                            return;
                        if (Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
                            return;
                        User32.BringWindowToTop(wndSelf);
                    }
                    else if (User32.IsIconicMaybe(wndAttached))
                    {
                        this.wndAttached = IntPtr.Zero;
                        this.rectAttached = Rectangle.Empty;
                    }
                    else
                    {
                        // The stored relative margins are applied to the window's new rectangle.
                        Rectangle rectSelf = relative.GetAbsoluteRect(rectNext);

                        int wndL = rectSelf.Left, wndR = rectSelf.Right;
                        int wndT = rectSelf.Top, wndB = rectSelf.Bottom;

                        this.rectAttached = rectNext;
                        // Moves and resizes the form and keeps it top-most in one call.
                        User32.SetWindowPos(wndSelf, User32.HWND_TOPMOST,
                                            wndL, wndT, wndR - wndL, wndB - wndT,
                                            (uint)SetWindowPosFlags.None);
                    }
                }
                catch
                {
                    // Any failure while tracking drops the attachment.
                    wndAttached = IntPtr.Zero;
                }
            }
        }
    }
}
