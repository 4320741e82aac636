/*
 * Drives the overlay with two background threads: DoAnimate draws each frame into a Surface, and
 * DoFlipSurface pushes finished surfaces to the layered window through an OverlayContext. The
 * threads hand frames over by swapping a FlipContext with Interlocked.Exchange; signalFlip wakes
 * the flipper, and signalDone tells the animator that the previous flip is finished. With double
 * buffering, the animator draws into a second surface while the first is being flipped. Size
 * changes arrive as a DrawContext swapped into newcontext, and callbacks queued from other threads
 * run on the animator thread before drawing. Each frame's target time comes from DWM composition
 * timing when vsync is on and composition is enabled; otherwise it comes from the measured flip
 * time or the frame rate.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Concurrent;
using Ixrodor.Win32;
using Ixrodor.Gfx;
using Ixrodor.Visualite;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace Ixrodor.Overlay
{
    public sealed class OverlayAnimator : DisposableImpl
    {
        readonly LayeredForm form;
        readonly Device device;
        readonly Visualet motherlet;

        readonly EventWaitHandle signalAnimate = Chronos.CreateAutoResetEvent(false);
        readonly ConcurrentQueue<CallbackHandler> callbacks = new ConcurrentQueue<CallbackHandler>();
        readonly Thread animator;

        /// <summary>
        /// Latest requested window size. The window thread writes it, and the animator takes and
        /// clears it in AcceptUpdatedObjects, so only the newest size is ever applied.
        /// </summary>
        DrawContext newcontext;
        /// <summary>
        /// True while DWM composition is enabled; vsync and alpha blending are used only when it
        /// is.
        /// </summary>
        volatile bool alphaCapable;
        volatile bool alphaEnabled = true;
        /// <summary>
        /// Either thread turns this off when a DWM call fails, and it stays off until it is set
        /// again.
        /// </summary>
        bool vsync;
        bool dblbuf;
        /// <summary>
        /// Frames per second used when vsync is not in effect; zero is treated as one frame per
        /// second.
        /// </summary>
        int framerate;
        /// <summary>
        /// Milliseconds before the target time at which WaitAt stops sleeping and starts spinning
        /// on the performance counter.
        /// </summary>
        int spinslice;

        // フリップスレッド・アニメータースレッド間の同期変数
        // シグナル信号とExchange変数で待ち合わせる
        volatile bool immediately; // VSYNC次第で継続判定が不正確になった場合に参照する回避策の変数
        /// <summary>
        /// Hand-over slot. The animator exchanges in a filled FlipContext, and the flipper
        /// exchanges back the one it used before, so two objects circulate without allocation; null
        /// tells the flipper to stop.
        /// </summary>
        FlipContext flipcontext;
        readonly EventWaitHandle signalFlip = Chronos.CreateAutoResetEvent(false);
        /// <summary>
        /// Set by the flipper when a flip ends or is skipped. AcceptUpdatedObjects also sets it
        /// when it creates a second surface, so the first wait passes.
        /// </summary>
        readonly EventWaitHandle signalDone = Chronos.CreateAutoResetEvent(false);
        readonly Thread flipper;

        public OverlayAnimator(LayeredForm form, Device device, Visualet motherlet)
        {
            this.DoubleBuffered = true;
            this.form = form;
            this.device = device;
            this.motherlet = motherlet;
            this.form.Load += OverlayForm_Load;
            this.form.FormClosed += OverlayForm_FormClosed;
            this.form.WindowSizeChanged += OverlayForm_WindowSizeChanged;
            this.form.WindowCompositionChanged += OverlayForm_WindowCompositionChanged;
            animator = Chronos.CreateThread(DoAnimate);
            flipper = Chronos.CreateThread(DoFlipSurface);
            // A form that already has a size queues its first DrawContext now; otherwise the first
            // resize queues it.
            if (form.Width > 0 && form.Height > 0)
                Interlocked.Exchange(ref newcontext, new DrawContext(form.Size));
        }

        protected override void DisposeImpl()
        {
            Utility.JoinSafely(animator, signalAnimate, this);
            motherlet.Dispose();
            device.Dispose();
        }

        void OverlayForm_Load(object sender, EventArgs e)
        {
            // MMCSS registration and the composition check happen only when DWM is present;
            // otherwise alphaCapable stays false, so vsync and alpha are never used.
            if (DwmApi.Available)
            {
                DwmApi.DwmEnableMMCSS_NoThrow(true);
                OverlayForm_WindowCompositionChanged();
            }

            // The threads start on Load, after the form's handle exists, so CachedHandle is
            // already set when the flipper first reads it.
            animator.Start();
            flipper.Start();
        }
        private void OverlayForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the form disposes the animator; both thread loops run only while it is not
            // disposed.
            base.Dispose();
        }


        public Visualet Motherlet { get { return motherlet; } }

        public bool AlphaBlendingEnabled
        {
            get { return alphaEnabled; }
            set { alphaEnabled = value; }
        }

        public bool Vsync
        {
            get { return vsync; }
            set { vsync = value; }
        }

        public int FrameRate
        {
            get { return framerate; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                framerate = value;
            }
        }

        public int SpinSlice
        {
            get { return spinslice; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                spinslice = value;
            }
        }

        public bool DoubleBuffered
        {
            get { return dblbuf; }
            set
            {
                dblbuf = value;
                // Wakes the animator so that AcceptUpdatedObjects creates or drops the second
                // surface on its next pass.
                UpdateImmediately();
            }
        }

        void OverlayForm_WindowCompositionChanged()
        {
            alphaCapable = Win32.DwmApi.IsCompositionEnabled();
        }

        void OverlayForm_WindowSizeChanged(Size size)
        {
            // Only the newest size is kept; an earlier one the animator has not yet taken is
            // replaced.
            Interlocked.Exchange(ref newcontext, new DrawContext(size));
            UpdateImmediately();
        }

        public void InvokeAsync(CallbackHandler handler)
        {
            // Handlers run on the animator thread with the device, before the next frame is drawn.
            this.callbacks.Enqueue(handler);
            UpdateImmediately();
        }

        public void UpdateImmediately()
        {
            if (this.Disposed)
                return;
            this.signalAnimate.Set();
        }

        #region Animator implement
        /// <summary>
        /// Raises priority only on multicore machines. The flip thread also asks Windows for
        /// time-critical priority and logs the error code if that fails.
        /// </summary>
        static void PromoteThreadPriority(bool timeCritical)
        {
            if (ProcessorInfo.MulticoreAvailable)
            {
                Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                if (timeCritical) // VSYNC使用時にはスレッド優先度をできるだけ上げる
                {
                    // windowsで優先度最高に近い優先度をスレッドに設定する.
                    if (!Kernel32.SetThreadPriority(Kernel32.GetCurrentThread(), Win32.ThreadPriority.TimeCritical))
                    {
                        Console.WriteLine("FAILED TO CALL SetThreadPriority: Error = 0x{0:X}", Marshal.GetLastWin32Error());
                    }
                }
            }
        }
        static void Swap<T>(ref T left, ref T right)
        {
            T tmp = left;
            left = right;
            right = tmp;
        }
        void DoAnimate()
        {
            Thread.CurrentThread.Name = "Animator:Render";
            Thread.CurrentThread.IsBackground = true;
            PromoteThreadPriority(false);
            // Keeps the display awake while frames are produced; the finally block resets this.
            Kernel32.SetThreadExecutionState(ExecutionState.CONTINUOUS | ExecutionState.DISPLAY_REQUIRED);

            Surface psurface = null, ssurface = null; // 描画対象サーフェイス
            try
            {
                // Measures a whole animator pass. Its estimate becomes the frame interval when the
                // last flip set immediately.
                PerformanceWatch fpswatch = new PerformanceWatch(TimeSpan.FromSeconds(2), 50);
                Win32.Dwm.DWM_TIMING_INFO timing_info = new Win32.Dwm.DWM_TIMING_INFO();
                timing_info.cbSize = Marshal.SizeOf(timing_info);

                FlipContext fpobj = new FlipContext();
                while (!this.Disposed)
                {
                    fpswatch.Start();
                    long cnow = Kernel32.QueryPerformanceCounter();
                    // 新規サーフェスを受け入れる
                    AcceptUpdatedObjects(device, ref psurface, ref ssurface);
                    // 非同期タスクを実行する
                    ProcessAsyncCallbacks(device);
                    // There is no surface until a size arrives, so the loop waits up to 20 ms or
                    // until UpdateImmediately signals, then tries again.
                    if (psurface == null)
                    {
                        signalAnimate.WaitOne(TimeSpan.FromMilliseconds(20));
                        fpswatch.Finish();
                        continue;
                    }

                    long targetTime;
                    if (vsync && alphaCapable)
                    {
                        // コンポジションが有効な場合のみ VSYNCを使用する
                        var hr = DwmApi.DwmGetCompositionTimingInfo_NoThrow(IntPtr.Zero, ref timing_info);
                        if (hr != HRESULT.S_OK)
                        {
                            // どうやらデスクトップの構成が変わったらしい
                            vsync = false;
                            // continue skips fpswatch.Finish, so this pass is not counted in the
                            // estimate.
                            continue;
                        }
                        // Aims at the refresh after the last composition, e.g. qpcCompose
                        // 1,000,000 plus a period of 166,667 gives 1,166,667.
                        targetTime = (long)(timing_info.qpcCompose + timing_info.qpcRefreshPeriod);
                    }
                    else if (immediately)
                    {
                        targetTime = cnow + fpswatch.CurrentPerformance;
                    }
                    else
                    {
                        int fps = framerate;
                        if (fps == 0)
                            fps = 1;
                        // Counter ticks per frame, e.g. with a 10,000,000 Hz counter at 60 fps the
                        // target is 166,666 ticks ahead.
                        targetTime = cnow + (Kernel32.PerformanceFrequency / fps);
                    }

                    // Alpha blending needs both the user setting and active composition.
                    bool alpha = alphaEnabled && alphaCapable;
                    // 新規サーフェスを受け入れ終わったので、描画を開始する
                    motherlet.AcceptNewChildren(device, psurface.Canvas, psurface); // 古いViewは使用が完了しているので破棄しておく
                    RenderSurface(device, psurface.Canvas, psurface, targetTime, alpha);
                    // フリップスレッドでは新規サーフェスを受け入れる必要がある
                    // ゆえ、分割バッファに双方を渡しておく
                    // ただし、フリップスレッドですでに受け入れ済みの場合には次の周期まで送らない
                    if (ssurface != null)
                        signalDone.WaitOne();
                    // 分割バッファは単一ステップで交換する
                    fpobj.Surface = psurface;
                    // With two surfaces, the wait before hand-over is for the previous frame's
                    // flip, whose surface becomes the drawing target after the swap below. With
                    // one surface, the wait comes after hand-over, because the same surface is
                    // drawn next.
                    fpobj.TargetTime = targetTime;
                    // Puts the filled context into the shared slot and gets back whatever was
                    // there: the flipper's last used context, or null early on, in which case a
                    // new one is made.
                    fpobj = Interlocked.Exchange(ref this.flipcontext, fpobj);
                    signalFlip.Set(); // フリップスレッドを起床させる
                    if (fpobj == null)
                        fpobj = new FlipContext();
                    // 直前のフリップ操作が完了するまで待機する.
                    // ただし、非ダブルバッファリング時には交換しない
                    if (ssurface == null)
                        signalDone.WaitOne();
                    else
                        Swap(ref psurface, ref ssurface);
                    fpswatch.Finish();
                }
            }
            catch (Exception cause)
            {
                Console.WriteLine("ANIMATER DETECTED AN UNEXPECTED EXCEPTION!!!");
                Console.Write(cause);
            }
            finally
            {
                // Shutdown puts null in the slot and wakes the flipper so it leaves its loop. It
                // then waits up to a second for the flipper's final signal before disposing the
                // surfaces it may still be using.
                Kernel32.SetThreadExecutionState(ExecutionState.CONTINUOUS);
                // Unbinds the Visualet before the surfaces it was bound to are disposed.
                motherlet.Bind(null, null, null);
                Interlocked.Exchange(ref this.flipcontext, null);
                signalFlip.Set(); // フリップスレッドを起床させる
                signalDone.WaitOne(1000);
                if (psurface != null)
                {
                    Utility.DisposeIfNotNull(psurface);
                    Utility.DisposeIfNotNull(psurface.Canvas);
                    psurface = null;
                }
                if (ssurface != null)
                {
                    Utility.DisposeIfNotNull(ssurface);
                    Utility.DisposeIfNotNull(ssurface.Canvas);
                    ssurface = null;
                }
            }
        }
        void DoFlipSurface()
        {
            Thread.CurrentThread.Name = "Animator:Flip";
            Thread.CurrentThread.IsBackground = true;
            PromoteThreadPriority(true);
            // Created on this thread and used only here.
            OverlayContext oc = new OverlayContext();

            // Times only the window update. Its estimate is subtracted from the target time so the
            // update finishes near that time.
            PerformanceWatch fpswatch = new PerformanceWatch(TimeSpan.FromSeconds(2), 1);
            FlipContext fpobj = null;
            while (!this.Disposed)
            {
                signalFlip.WaitOne();
                // 交換
                FlipContext cpobj = Interlocked.Exchange(ref flipcontext, fpobj);
                if (cpobj == null)
                    break;
                fpobj = cpobj;

                Surface surface = cpobj.Surface;
                long time = cpobj.TargetTime;
                bool vsync = this.vsync && alphaCapable;

                // With no window handle yet, nothing is drawn: the animator is released and the
                // flipper backs off for 33 ms.
                if (!oc.UpdateOverlayPrep(form.CachedHandle, surface))
                {
                    signalDone.Set();
                    Thread.Sleep(33);
                    continue;
                }

                if (vsync)
                {
                    // DwmFlush blocks until the next composition, which paces flips to the
                    // refresh; a failure turns vsync off for both threads.
                    var hr = DwmApi.DwmFlush_NoThrow();
                    if (hr != HRESULT.S_OK)
                    {
                        this.vsync = false; // 以降のVSYNCを使わない
                    }
                }
                else if (!immediately)
                {
                    // フリップ時間分を減らして合戻す
                    time -= fpswatch.CurrentPerformance;
                    // e.g. a target of 1,166,666 with a measured update of 20,000 ticks waits
                    // until 1,146,666.
                    WaitAt(time, Kernel32.PerformanceFrequency);
                }
                fpswatch.Start();
                // A failed update sets immediately. Both threads then skip frame-rate waiting
                // until an update succeeds.
                immediately = oc.UpdateOverlayExec(form.CachedBounds);
                fpswatch.Finish();

                signalDone.Set();
            }

            // ここまで来る場合には、正常に解放されなかった場合がある
            signalDone.Set();
        }
        void AcceptUpdatedObjects(Device device, ref Surface psurface, ref Surface ssurface)
        {
            if (newcontext != null)
            {
                // Exchange takes the size and clears the slot in one step, so a size written
                // meanwhile is kept for the next pass. The surface is rounded up to multiples of
                // 64, e.g. 650 × 480 becomes 704 × 512, and the canvas is rebuilt only when that
                // rounded size changes.
                Size wndsize = Interlocked.Exchange(ref newcontext, null).wndsize;
                // テクスチャサイズを計算する
                Size surfsize = OverlayUtil.Ceiling(wndsize, 64);
                // 必要に応じてサーフェスを作る
                if (psurface == null || psurface.Canvas.Size != surfsize)
                {
                    if (psurface != null)
                    {
                        Utility.DisposeIfNotNull(psurface);
                        Utility.DisposeIfNotNull(psurface.Canvas);
                    }
                    psurface = device.CreateCanvas(surfsize.Width, surfsize.Height).CreateSurface(true);
                    // Only the primary surface is bound to the Visualet.
                    this.motherlet.Bind(device, psurface.Canvas, psurface);
                }
                // The Visualet always gets the exact window size, not the rounded surface size.
                this.motherlet.SizeTo(wndsize.Width, wndsize.Height);
            }

            // The second surface follows the first: it is dropped when double buffering is off or
            // the sizes differ, and recreated at the primary's size when needed.
            if (psurface != null)
            {
                Size surfsize = psurface.Canvas.Size;
                if (ssurface != null)
                {
                    // 双バッファ要求がすでに満たせない場合は破棄する.
                    if (!this.DoubleBuffered || ssurface.Canvas.Size != surfsize)
                    {
                        // 描画完了まで待つ
                        signalDone.WaitOne(1000);
                        Utility.DisposeIfNotNull(ssurface);
                        Utility.DisposeIfNotNull(ssurface.Canvas);
                        ssurface = null;
                    }
                }
                if (this.DoubleBuffered && ssurface == null)
                {
                    ssurface = device.CreateCanvas(surfsize.Width, surfsize.Height).CreateSurface(true);
                    // 「描画待ち」をセットして次のループへ
                    signalDone.Set();
                }
            }
        }
        void ProcessAsyncCallbacks(Device device)
        {
            // The count check skips the loop when nothing is queued; handlers enqueued while the
            // loop runs are run in the same pass.
            if (0 < this.callbacks.Count)
            {
                CallbackHandler handler;
                while (this.callbacks.TryDequeue(out handler))
                {
                    // A failing handler is ignored so the remaining handlers still run and the
                    // animator keeps going.
                    try { handler(this, device); } catch (Exception) { }
                }
            }
        }
        void RenderSurface(Device device, Canvas canvas, Surface surface, long time, bool alpha)
        {
            // The cursor position is made form-relative with the cached bounds, e.g. cursor (500,
            // 300) over a form at (400, 250) gives (100, 50).
            Point mouseLocation = System.Windows.Forms.Cursor.Position;
            Point formLocation = form.CachedBounds.Location;
            mouseLocation.X -= formLocation.X;
            mouseLocation.Y -= formLocation.Y;
            try
            {
                this.motherlet.Paint(device, canvas, surface, mouseLocation, time, alpha);
            }
            catch (InvalidOperationException ex)
            {
                Console.Error.Write(ex.ToString());
                // またレイアウト中に操作された場合が呼ばれる可能性がある
            }
        }

        /// <summary>
        /// Sleeps on signalAnimate until spinslice milliseconds before t2, then spins on the
        /// counter until t2; with spinslice zero it only sleeps. For example, 10 ms left with
        /// spinslice 2 sleeps 8 ms and then spins. A past target gives a negative ms, so nothing
        /// waits, and a signal on signalAnimate ends the sleep early.
        /// </summary>
        void WaitAt(long t2, long freq)
        {
            long t1 = Kernel32.QueryPerformanceCounter();
            int ms = (int)((t2 - t1) * 1000 / freq);
            if (ms >= 0)
            {
                int slice = spinslice;
                if (ms > slice)
                {
                    signalAnimate.WaitOne(ms - slice);
                }
                if (slice > 0)
                {
                    do
                    {
                        Kernel32.QueryPerformanceCounter(out t1);
                    }
                    while (t1 < t2);
                }
            }
        }
        #endregion

        #region サブクラス
        /// <summary>
        /// Immutable, so it can be published through newcontext with a single reference exchange.
        /// </summary>
        class DrawContext
        {
            public readonly Size wndsize;

            public DrawContext(Size sz)
            {
                this.wndsize = sz;
            }
        }
        /// <summary>
        /// Passed between the threads only through the flipcontext slot, so each instance is in use
        /// by one thread at a time.
        /// </summary>
        class FlipContext
        {
            public Surface Surface;
            public long TargetTime;

            public FlipContext() { }
            public FlipContext(Surface surface, long time)
            {
                this.Surface = surface;
                this.TargetTime = time;
            }
        }
        #endregion
    }
}
