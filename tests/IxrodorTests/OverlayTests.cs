/*
 * Exercises the overlay layer: frame timing, pushing a frame to a layered window, the animator's
 * render thread, hit testing and mouse capture on the form, and the tracker. RunForm hosts a
 * form's message loop on an STA thread, waits until the form is shown, runs the checks on the test
 * thread and closes the form through Invoke. Any check that touches the form directly must also go
 * through Invoke. Because rendering and disposal happen on other threads, their results are polled
 * with WaitFor rather than read once.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Gfx.Gdi;
using Ixrodor.Overlay;
using Ixrodor.Visualite;
using Kernel32 = Ixrodor.Win32.Kernel32;
using User32 = Ixrodor.Win32.User32;
using WM = Ixrodor.Win32.WM;
using Xunit;
using static IxrodorTests.VisualiteTests;

namespace IxrodorTests
{
	public class OverlayTests
	{
		/// <summary>
		/// Send passes a built message straight to WndProc on the calling thread and returns its
		/// Result, skipping the message queue; callers run it on the UI thread through Invoke.
		/// </summary>
		sealed class TestForm : LayeredForm
		{
			public TestForm(Visualet root) : base(root) { }
			public IntPtr Send(int msg, int wparam, int lparam)
			{
				var m = Message.Create(Handle, msg, new IntPtr(wparam), new IntPtr(lparam));
				WndProc(ref m);
				return m.Result;
			}
		}

		/// <summary>Records the size of the canvas it is bound to.</summary>
		sealed class Probe : Visualet
		{
			/// <summary>
			/// Written from the render side and polled from the test thread, hence volatile; it
			/// holds a boxed Size, so null means no canvas has been bound yet.
			/// </summary>
			public volatile object BoundSize;
			/// <summary>
			/// Calls with a null canvas are ignored, so BoundSize records only real bindings.
			/// </summary>
			protected override void BindSurface(Device device, Canvas canvas, Surface surface) { if (canvas != null) BoundSize = canvas.Size; }
		}

		/// <summary>Runs the form's message loop on its own thread until the action returns, then closes it there.</summary>
		static void RunForm(Form form, Action action)
		{
			var shown = new ManualResetEvent(false);
			form.Shown += (s, e) => shown.Set();
			var ui = new Thread(() => Application.Run(form));
			// The Windows Forms message loop needs a single-threaded apartment.
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			try {
				// Waiting for Shown makes sure the handle exists before the action uses it, with
				// 10 seconds as the limit.
				Assert.True(shown.WaitOne(10000));
				action();
			}
			finally {
				// Close must run on the UI thread; once it ends Application.Run, the thread can be
				// joined.
				form.Invoke(new MethodInvoker(form.Close));
				Assert.True(ui.Join(10000));
			}
		}

		static bool WaitFor(Func<bool> cond)
		{
			// Polls up to 200 times, 25 ms apart, for about 5 seconds, then evaluates the
			// condition once more so the answer reflects the final state.
			for (int i = 0; i < 200 && !cond(); i++) Thread.Sleep(25);
			return cond();
		}

		[Fact]
		public void PerformanceWatchMeasuresRealIntervals()
		{
			// With a 100 ms update interval, twelve frames of about 20 ms span about 240 ms, so at
			// least two updates are expected.
			var watch = new PerformanceWatch(TimeSpan.FromMilliseconds(100), 1);
			int updates = 0;
			watch.PerformanceUpdated += w => updates++;
			for (int i = 0; i < 12; i++) {
				watch.Start();
				Thread.Sleep(20);
				watch.Finish();
			}
			Assert.True(updates >= 2);
			// CurrentPerformance is in performance-counter ticks; dividing by the counter
			// frequency gives seconds per frame, about 0.02, and the range allows for sleep
			// overrun.
			double seconds = (double)watch.CurrentPerformance / Kernel32.PerformanceFrequency;
			Assert.InRange(seconds, 0.018, 0.1);
			// About 20 ms per frame is 50 frames a second; the range leaves room on either side.
			Assert.InRange(watch.CurrentFrameRate, 10, 56);
		}

		[Fact]
		public void OverlayContextPushesAFrameThroughUpdateLayeredWindow()
		{
			using (var form = new LayeredForm(new Visualet()))
			using (var device = new GdiDevice())
			using (var canvas = device.CreateCanvas(form.Size))
			using (var surface = canvas.CreateSurface(true))
			using (var oc = new OverlayContext()) {
				// A zero window handle is refused.
				Assert.False(oc.UpdateOverlayPrep(IntPtr.Zero, surface));
				Assert.True(oc.UpdateOverlayPrep(form.Handle, surface));
				// This call reports false, yet the window's rectangle still becomes the one
				// passed, as the next check shows.
				Assert.False(oc.UpdateOverlayExec(new Rectangle(0, 0, 200, 100)));
				Assert.Equal(new Rectangle(0, 0, 200, 100), User32.GetWindowRect(form.Handle));
				// Prep is called again before each Exec.
				Assert.True(oc.UpdateOverlayPrep(form.Handle, surface));
				Assert.True(oc.UpdateOverlayExec(Rectangle.Empty));
				// GetWindowRect throws for an unknown handle, which is why later polls wrap it in
				// try/catch.
				Assert.Throws<System.ComponentModel.Win32Exception>(() => User32.GetWindowRect(new IntPtr(12345)));
			}
		}

		[Fact]
		public void AnimatorRendersFramesRoundsSizesAndClosesWithTheForm()
		{
			var root = new Visualet();
			var probe = new Probe();
			root.AddChild(0, probe);
			var device = new GdiDevice();
			var form = new TestForm(root);
			var animator = new OverlayAnimator(form, device, root) { Vsync = true };
			string callbackThread = null;
			RunForm(form, () => {
				Assert.True(WaitFor(() => probe.BoundSize != null));
				// The callback records the name of the thread that ran it, and that name must be
				// Animator:Render.
				animator.InvokeAsync((a, d) => callbackThread = Thread.CurrentThread.Name);
				Assert.True(WaitFor(() => callbackThread != null));
				Assert.Equal("Animator:Render", callbackThread);
				// 704 × 256 is 650 × 200 with each side rounded up to a multiple of 64 (11 × 64
				// and 4 × 64).
				form.Invoke(new MethodInvoker(() => form.ClientSize = new Size(650, 200)));
				Assert.True(WaitFor(() => new Size(704, 256).Equals(probe.BoundSize)));
				// The root node follows the form's outer size.
				Assert.True(WaitFor(() => root.Width == form.Width && root.Height == form.Height));
				// Frames reach the window: the stand-in knows the window from UpdateLayeredWindow.
				Assert.True(WaitFor(() => { try { return User32.GetWindowRect(form.CachedHandle).Size == form.Size; } catch { return false; } }));
				// Composition stays on with the stand-in's DWM, so vsync stays in effect.
				Assert.True(animator.Vsync);
			});
			// Closing the form disposes the root, device and animator, but not at once, so this is
			// polled too.
			Assert.True(WaitFor(() => root.Disposed && device.Disposed && animator.Disposed));
		}

		[Fact]
		public void FormAnswersHitTestsAndRoutesMouseWithCapture()
		{
			var root = new Visualet();
			var box = new Box();
			box.MoveTo(10, 10);
			box.SizeTo(20, 20);
			root.AddChild(0, box);
			root.SizeTo(100, 100);
			using (var form = new TestForm(root)) {
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point(100, 50);
				RunForm(form, () => form.Invoke(new MethodInvoker(() => {
					// lParam packs screen coordinates as y << 16 | x; with the form at (100,50),
					// screen (115,65) is client (15,15), inside the box's 10 to 30 square, so the
					// box's type 7 is returned, while (100,50) is client (0,0) and gets -1.
					Assert.Equal(7, (int)form.Send(WM.NCHITTEST, 0, (65 << 16) | 115));
					Assert.Equal(-1, (int)form.Send(WM.NCHITTEST, 0, (50 << 16) | 100));
					// 0x0201 is a left-button down, with the left button flagged in wParam;
					// handling it returns zero, captures the mouse on the form and records the box
					// as the capturing child.
					Assert.Equal(IntPtr.Zero, form.Send(0x0201, 1, (15 << 16) | 15));
					Assert.Equal(1, box.Downs);
					Assert.True(form.Capture);
					Assert.Same(box, root.MouseCapturingChild);
					// The matching up at (90,90) is outside the box but still reaches it through
					// capture, which then ends.
					form.Send(0x0202, 0, (90 << 16) | 90);
					Assert.Equal(1, box.Ups);
					Assert.Null(root.MouseCapturingChild);
					// A fresh down, then 0x0200, a mouse move with no buttons pressed, drops the
					// capture and tells the box it lost it.
					form.Send(0x0201, 1, (15 << 16) | 15);
					form.Send(0x0200, 0, (90 << 16) | 90);
					Assert.False(form.Capture);
					Assert.True(box.CaptureLost);
				})));
			}
		}

		[Fact]
		public void TrackerKeepsTheFormOnTopWithNothingToAttachTo()
		{
			// The four edges are expected to resolve to left 10, top 0, right 200 and bottom 100
			// inside a 400×200 container.
			var rel = new RelativeRectange();
			rel.L.Set(10, 200);
			rel.R.Set(100, 200);
			rel.T.Set(0, 100);
			rel.B.Set(50, 100);
			Assert.Equal(Rectangle.FromLTRB(10, 0, 200, 100), rel.GetAbsoluteRect(new Rectangle(0, 0, 400, 200)));

			var root = new Visualet();
			var device = new GdiDevice();
			var form = new LayeredForm(root);
			var animator = new OverlayAnimator(form, device, root) { FrameRate = 60 };
			using (var tracker = new OverlayTracker(form)) {
				int attached = 0;
				tracker.Attached += t => attached++;
				RunForm(form, () => {
					// Waits until frames have given the window a non-empty rectangle.
					Assert.True(WaitFor(() => { try { return User32.GetWindowRect(form.CachedHandle).Width > 0; } catch { return false; } }));
					form.Invoke(new MethodInvoker(() => tracker.WindowAttachEnabled = true));
					// Half a second gives the tracker time to look for a window; with none to
					// attach to, Attached never fires and nothing overlays the form.
					Thread.Sleep(500);
					Assert.True(tracker.WindowAttachEnabled);
					Assert.Equal(0, attached);
					Assert.Empty(User32.GetOverlayingWindows(form.CachedHandle));
				});
			}
		}
	}
}
