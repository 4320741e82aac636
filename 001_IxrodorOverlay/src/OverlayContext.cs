/*
 * Copies a rendered Surface onto a layered window with UpdateLayeredWindow, using per-pixel alpha.
 * UpdateOverlayPrep must run first: it records the window and opens a draw context on the surface
 * to get its device context. UpdateOverlayExec then updates the window and releases that context
 * if one was opened. The screen and memory device contexts are taken on construction and freed on
 * disposal.
 */
using System;
using Ixrodor.Gfx;
using Ixrodor.Win32;

namespace Ixrodor.Overlay
{
    public sealed class OverlayContext : DisposableImpl
    {
        readonly IntPtr dcScreen;
        readonly IntPtr dcMemory;
        // 初期化時
        static BlendFunction AlphaBlendFunction;
        // 開始時に設定
        Surface surface;
        Context context;
        IntPtr wndhandle;
        IntPtr devcontext;


        static OverlayContext()
        {
            AlphaBlendFunction.BlendOp = 0; // AC_SRC_OVER
            AlphaBlendFunction.BlendFlags = 0;
            // Full constant alpha, so only the source's per-pixel alpha decides transparency.
            AlphaBlendFunction.SourceConstantAlpha = 0xFF;
            AlphaBlendFunction.AlphaFormat = 1; // AC_SRC_ALPHA
        }
        public OverlayContext()
        {
            dcScreen = User32.GetDC(IntPtr.Zero);
            dcMemory = Gdi32.CreateCompatibleDC(dcScreen);
        }

        protected override void DisposeImpl()
        {
            Gdi32.DeleteDC(dcMemory);
            User32.ReleaseDC(IntPtr.Zero, dcScreen);
        }

        /// <summary>
        /// オーバーレイスレッド: 初期化
        /// </summary>
        public bool UpdateOverlayPrep(IntPtr hwnd, Surface surface)
        {
            if (hwnd == IntPtr.Zero)
                return false;
            this.wndhandle = hwnd;
            this.surface = surface;
            this.context = this.surface.BeginDraw();
            if (this.context == null)
                this.devcontext = IntPtr.Zero;
            else
                this.devcontext = this.context.GetDC();
            return true;
        }

        /// <summary>
        /// オーバーレイスレッド: 更新実行
        /// </summary>
        public bool UpdateOverlayExec(System.Drawing.Rectangle wndBounds)
        {
            bool error = false;
            // Skipped when no handle was given or the surface gave no device context. The return
            // value is true only when the update call failed.
            if (wndhandle != IntPtr.Zero && devcontext != IntPtr.Zero)
            {
                Win32.Point pos = Win32.Point.Zero;
                Win32.Size size = new Win32.Size(wndBounds.Size);
                // A null destination point keeps the window's current position, while the size
                // comes from the window bounds.
                var result = User32.UpdateLayeredWindow(wndhandle, IntPtr.Zero, IntPtr.Zero, ref size, devcontext, ref pos, 0, ref AlphaBlendFunction, (int)UpdateLayeredWindowFlags.ULW_ALPHA);
                error |= result == false;
            }
            if (this.context != null)
            {
                this.context.ReleaseDC();
                this.context.Dispose();
                this.context = null;
            }
            return error;
        }
    }
}
