/*
 * Win32 bindings: the user32, gdi32, kernel32 and dwmapi functions, constants and structures the
 * libraries call. Each entry point is a plain DllImport; the helpers wrap the callback and buffer
 * forms (EnumWindows, GetWindowText, GetWindowRect) into the shapes the callers use, and the
 * _NoThrow forms return the HRESULT instead of throwing.
 */
namespace Ixrodor.Win32
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// ウィンドウメッセージ
	/// </summary>
	public static class WM
	{
		/// <summary>
		/// Asked of a window to learn which part of it lies under the cursor; the answer decides
		/// where mouse input goes.
		/// </summary>
		public const int NCHITTEST = 0x0084;
		/// <summary>
		/// Each FIRST/LAST pair bounds a range of mouse message ids with both ends included, so m
		/// is a client-area mouse message when MOUSEFIRST &lt;= m &amp;&amp; m &lt;= MOUSELAST.
		/// </summary>
		public const int NCMOUSEFIRST = 0x00A0;
		public const int NCMOUSELAST = 0x00AD;
		public const int MOUSEFIRST = 0x0200;
		public const int MOUSELAST = 0x020E;
		/// <summary>
		/// Sent to top-level windows when desktop composition is switched on or off, so
		/// DwmApi.IsCompositionEnabled can be asked again.
		/// </summary>
		public const int DWMCOMPOSITIONCHANGED = 0x031E;
	}

	public static class Windowsx
	{
		/// <summary>
		/// Taking the low 16 bits as a short keeps coordinates signed, which matters left of or
		/// above the primary monitor: LParam 0x0005FFFE gives x = -2 and y = 5.
		/// </summary>
		public static int GET_X_LPARAM(System.Windows.Forms.Message m) { return unchecked((short)(long)m.LParam); }

		public static int GET_Y_LPARAM(System.Windows.Forms.Message m) { return unchecked((short)((long)m.LParam >> 16)); }
	}

	public static class ExWindowStyles
	{
		/// <summary>
		/// A window needs this extended style before UpdateLayeredWindow accepts it.
		/// </summary>
		public const int LAYERED = 0x00080000;
	}

	public enum HRESULT : int
	{
		/// <summary>
		/// Only success is named; any failure arrives as an unnamed value of this enum, so callers
		/// compare against S_OK.
		/// </summary>
		S_OK = 0,
	}

	[Flags]
	public enum ExecutionState : uint
	{
		/// <summary>
		/// CONTINUOUS | DISPLAY_REQUIRED keeps the display on until SetThreadExecutionState is
		/// called again with CONTINUOUS alone.
		/// </summary>
		DISPLAY_REQUIRED = 0x00000002,
		CONTINUOUS = 0x80000000,
	}

	public enum ThreadPriority : int
	{
		/// <summary>
		/// Same value as THREAD_PRIORITY_TIME_CRITICAL, the highest SetThreadPriority accepts
		/// outside the realtime class.
		/// </summary>
		TimeCritical = 15,
	}

	[Flags]
	public enum SetWindowPosFlags : uint
	{
		None = 0,
	}

	public enum UpdateLayeredWindowFlags : int
	{
		ULW_ALPHA = 0x00000002,
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BlendFunction
	{
		/// <summary>
		/// Field order and byte sizes match the native BLENDFUNCTION; for ULW_ALPHA with per-pixel
		/// alpha, AlphaFormat is AC_SRC_ALPHA (1) and the source pixels must be premultiplied.
		/// </summary>
		public byte BlendOp;
		public byte BlendFlags;
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Point
	{
		public int X;
		public int Y;

		public static readonly Point Zero = new Point();
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Size
	{
		public int cx;
		public int cy;

		/// <summary>
		/// Width goes to cx and Height to cy, the order the native SIZE expects.
		/// </summary>
		public Size(System.Drawing.Size size) { cx = size.Width; cy = size.Height; }
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Rect
	{
		public int Left, Top, Right, Bottom;
	}

	public static class User32
	{
		const string DllName = "user32.dll";

		/// <summary>
		/// Passed as hwndInsertAfter to SetWindowPos, this places a window above every non-topmost
		/// window.
		/// </summary>
		public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

		delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

		[DllImport(DllName)]
		public static extern IntPtr GetDC(IntPtr hwnd);

		[DllImport(DllName)]
		public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error tell why a false return happened.
		/// </summary>
		[DllImport(DllName, SetLastError = true)]
		public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, IntPtr pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BlendFunction pblend, int dwFlags);

		[DllImport(DllName, EntryPoint = "EnumWindows")]
		static extern bool EnumWindowsNative(EnumWindowsProc proc, IntPtr lParam);

		[DllImport(DllName, EntryPoint = "EnumChildWindows")]
		static extern bool EnumChildWindowsNative(IntPtr hwndParent, EnumWindowsProc proc, IntPtr lParam);

		[DllImport(DllName)]
		public static extern bool IsWindowVisible(IntPtr hwnd);

		[DllImport(DllName, CharSet = CharSet.Unicode)]
		public static extern int GetWindowTextLength(IntPtr hwnd);

		[DllImport(DllName, EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
		static extern int GetWindowTextNative(IntPtr hwnd, StringBuilder text, int maxCount);

		[DllImport(DllName, EntryPoint = "GetWindowRect", SetLastError = true)]
		static extern bool GetWindowRectNative(IntPtr hwnd, out Rect rect);

		[DllImport(DllName)]
		public static extern IntPtr GetDesktopWindow();

		[DllImport(DllName)]
		public static extern bool BringWindowToTop(IntPtr hwnd);

		[DllImport(DllName)]
		static extern bool IsIconic(IntPtr hwnd);

		[DllImport(DllName, SetLastError = true)]
		public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, uint flags);

		/// <summary>
		/// トップレベルウィンドウを Z オーダー順に列挙します。コールバックが false を返すと列挙を終了します。
		/// </summary>
		public static bool EnumWindows(Func<IntPtr, bool> callback)
		{
			// The wrapper lambda drops lParam; it stays reachable for the whole native call
			// because EnumWindows returns only after its last callback.
			return EnumWindowsNative((hwnd, lParam) => callback(hwnd), IntPtr.Zero);
		}

		/// <summary>
		/// 子ウィンドウを列挙します。コールバックが false を返すと列挙を終了します。
		/// </summary>
		public static bool EnumChildWindows(IntPtr hwndParent, Func<IntPtr, bool> callback)
		{
			return EnumChildWindowsNative(hwndParent, (hwnd, lParam) => callback(hwnd), IntPtr.Zero);
		}

		/// <summary>
		/// ウィンドウのタイトル文字列を取得します。
		/// </summary>
		public static string GetWindowText(IntPtr hwnd)
		{
			// One char more than the length leaves room for the terminating null, which
			// GetWindowTextW counts within maxCount.
			var text = new StringBuilder(GetWindowTextLength(hwnd) + 1);
			GetWindowTextNative(hwnd, text, text.Capacity);
			return text.ToString();
		}

		/// <summary>
		/// ウィンドウのスクリーン座標での矩形を取得します。失敗時は <see cref="Win32Exception"/> を送出します。
		/// </summary>
		public static System.Drawing.Rectangle GetWindowRect(IntPtr hwnd)
		{
			Rect rect;
			// The error code must be read right after the failing call, before another call with
			// SetLastError replaces it.
			if (!GetWindowRectNative(hwnd, out rect))
				throw new Win32Exception(Marshal.GetLastWin32Error());
			// Right and Bottom lie just past the window, so Left 10 and Right 110 give Width 100.
			return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		/// <summary>
		/// 指定ウィンドウより Z オーダーが上にあり、表示されていて重なっているトップレベルウィンドウを取得します。
		/// </summary>
		public static IntPtr[] GetOverlayingWindows(IntPtr hwnd)
		{
			var list = new List<IntPtr>();
			System.Drawing.Rectangle rectSelf = GetWindowRect(hwnd);
			// Enumeration runs from the top of the Z order down and stops on reaching hwnd, so
			// only windows above it are collected; if hwnd is never met, every visible window that
			// overlaps is returned.
			EnumWindows(h =>
			{
				if (h == hwnd)
					return false;
				// IntersectsWith is false for rectangles that only share an edge, so a window
				// touching the border does not count as overlaying.
				if (IsWindowVisible(h) && GetWindowRect(h).IntersectsWith(rectSelf))
					list.Add(h);
				return true;
			});
			return list.ToArray();
		}

		/// <summary>
		/// ウィンドウが最小化されているらしいかどうかを取得します。
		/// </summary>
		public static bool IsIconicMaybe(IntPtr hwnd) { return IsIconic(hwnd); }
	}

	public static class Gdi32
	{
		const string DllName = "gdi32.dll";

		[DllImport(DllName)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport(DllName)]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport(DllName)]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hobj);

		[DllImport(DllName)]
		public static extern bool DeleteObject(IntPtr hobj);
	}

	public static class Kernel32
	{
		const string DllName = "kernel32.dll";

		/// <summary>
		/// Kept public beside the parameterless wrapper below, which differs only by the out
		/// parameter.
		/// </summary>
		[DllImport(DllName)]
		public static extern bool QueryPerformanceCounter(out long count);

		[DllImport(DllName)]
		static extern bool QueryPerformanceFrequency(out long frequency);

		[DllImport(DllName)]
		public static extern ExecutionState SetThreadExecutionState(ExecutionState flags);

		[DllImport(DllName, SetLastError = true)]
		public static extern bool SetThreadPriority(IntPtr thread, ThreadPriority priority);

		/// <summary>
		/// The handle is a pseudo handle that always means the calling thread, so it is only valid
		/// there and needs no closing.
		/// </summary>
		[DllImport(DllName)]
		public static extern IntPtr GetCurrentThread();

		/// <summary>
		/// パフォーマンスカウンタの周波数 (1秒あたりのカウント数)
		/// </summary>
		public static readonly long PerformanceFrequency = GetPerformanceFrequency();

		/// <summary>
		/// Runs once during type initialisation; the frequency is fixed while the system runs. Tick
		/// differences divide by it to give seconds: 30000 ticks at 10,000,000 per second is 3 ms.
		/// </summary>
		static long GetPerformanceFrequency()
		{
			long frequency;
			QueryPerformanceFrequency(out frequency);
			return frequency;
		}

		/// <summary>
		/// パフォーマンスカウンタの現在値を取得します。
		/// </summary>
		public static long QueryPerformanceCounter()
		{
			long count;
			QueryPerformanceCounter(out count);
			return count;
		}
	}

	public static class Dwm
	{
		/// <summary>
		/// Pack = 1 matches the packed native layout; cbSize must be set to Marshal.SizeOf of this
		/// struct before DwmGetCompositionTimingInfo or the call fails.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct DWM_TIMING_INFO
		{
			public int cbSize;
			/// <summary>
			/// A rate is Numerator / Denominator in Hz, so 60000 / 1001 is about 59.94.
			/// </summary>
			public uint rateRefreshNumerator;
			public uint rateRefreshDenominator;
			/// <summary>
			/// The qpc fields are QueryPerformanceCounter ticks, comparable with
			/// Kernel32.QueryPerformanceCounter() and convertible with PerformanceFrequency.
			/// </summary>
			public ulong qpcRefreshPeriod;
			public uint rateComposeNumerator;
			public uint rateComposeDenominator;
			public ulong qpcVBlank;
			public ulong cRefresh;
			public uint cDXRefresh;
			public ulong qpcCompose;
			public ulong cFrame;
			public uint cDXPresent;
			public ulong cRefreshFrame;
			public ulong cFrameSubmitted;
			public uint cDXPresentSubmitted;
			public ulong cFrameConfirmed;
			public uint cDXPresentConfirmed;
			public ulong cRefreshConfirmed;
			public uint cDXRefreshConfirmed;
			public ulong cFramesLate;
			public uint cFramesOutstanding;
			public ulong cFrameDisplayed;
			public ulong qpcFrameDisplayed;
			public ulong cRefreshFrameDisplayed;
			public ulong cFrameComplete;
			public ulong qpcFrameComplete;
			public ulong cFramePending;
			public ulong qpcFramePending;
			public ulong cFramesDisplayed;
			public ulong cFramesComplete;
			public ulong cFramesPending;
			public ulong cFramesAvailable;
			public ulong cFramesDropped;
			public ulong cFramesMissed;
			public ulong cRefreshNextDisplayed;
			public ulong cRefreshNextPresented;
			public ulong cRefreshesDisplayed;
			public ulong cRefreshesPresented;
			public ulong cRefreshStarted;
			public ulong cPixelsReceived;
			public ulong cPixelsDrawn;
			public ulong cBuffersEmpty;
		}
	}

	public static class DwmApi
	{
		const string DllName = "dwmapi.dll";

		[DllImport(DllName, EntryPoint = "DwmIsCompositionEnabled")]
		static extern HRESULT DwmIsCompositionEnabledNative(out bool enabled);

		[DllImport(DllName, EntryPoint = "DwmEnableMMCSS")]
		static extern HRESULT DwmEnableMMCSSNative(bool enable);

		[DllImport(DllName, EntryPoint = "DwmGetCompositionTimingInfo")]
		static extern HRESULT DwmGetCompositionTimingInfoNative(IntPtr hwnd, ref Dwm.DWM_TIMING_INFO timingInfo);

		[DllImport(DllName, EntryPoint = "DwmFlush")]
		static extern HRESULT DwmFlushNative();

		/// <summary>
		/// dwmapi.dll が利用可能かどうか
		/// </summary>
		public static readonly bool Available = CheckAvailable();

		/// <summary>
		/// The HRESULT is ignored because only loading matters: a missing dwmapi.dll gives
		/// DllNotFoundException and a missing export gives EntryPointNotFoundException.
		/// </summary>
		static bool CheckAvailable()
		{
			try
			{
				bool enabled;
				DwmIsCompositionEnabledNative(out enabled);
				return true;
			}
			catch (DllNotFoundException) { return false; }
			catch (EntryPointNotFoundException) { return false; }
		}

		/// <summary>
		/// デスクトップコンポジションが有効かどうかを取得します。
		/// </summary>
		public static bool IsCompositionEnabled()
		{
			// A missing DLL and a failed call both give false, the same answer as composition
			// switched off.
			if (!Available)
				return false;
			bool enabled;
			return DwmIsCompositionEnabledNative(out enabled) == HRESULT.S_OK && enabled;
		}

		/// <summary>
		/// These three do not check Available, so on a system without dwmapi.dll they throw
		/// DllNotFoundException instead of returning an HRESULT.
		/// </summary>
		public static HRESULT DwmEnableMMCSS_NoThrow(bool enable) { return DwmEnableMMCSSNative(enable); }

		public static HRESULT DwmGetCompositionTimingInfo_NoThrow(IntPtr hwnd, ref Dwm.DWM_TIMING_INFO timingInfo) { return DwmGetCompositionTimingInfoNative(hwnd, ref timingInfo); }

		/// <summary>
		/// DwmFlush blocks until the next composition pass, which lets a caller pace its frames to
		/// the compositor.
		/// </summary>
		public static HRESULT DwmFlush_NoThrow() { return DwmFlushNative(); }
	}
}
