/*
 * Stand-in for Microsoft.WindowsAPICodePack.DirectX.Direct2D1 (Direct2D): DirectX can't run here.
 * Only the members Ixrodor.Gfx calls. Drawing calls do nothing; what the caller reads back
 * (transform, DPI, bitmap sizes, brush colour and opacity) is kept.
 */
using System;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;

namespace Microsoft.WindowsAPICodePack.DirectX.Direct2D1
{
	public enum D2DFactoryType { SingleThreaded, MultiThreaded }
	public enum AlphaMode { Unknown, Premultiplied, Straight, Ignore }
	public enum RenderTargetType { Default, Software, Hardware }
	[Flags] public enum RenderTargetUsages { None = 0, ForceBitmapRemoting = 1, GdiCompatible = 2 }
	public enum DCInitializeMode { Copy, Clear }
	public enum BitmapInterpolationMode { NearestNeighbor, Linear }
	[Flags] public enum DrawTextOptions { None = 0, NoSnap = 1, Clip = 2 }

	public struct Point2F { public float X, Y; public Point2F(float x, float y) { X = x; Y = y; } }
	public struct SizeF { public float Width, Height; public SizeF(float width, float height) { Width = width; Height = height; } }
	public struct SizeU { public uint Width, Height; public SizeU(uint width, uint height) { Width = width; Height = height; } }
	public struct DpiF { public float X, Y; public DpiF(float x, float y) { X = x; Y = y; } }
	public struct RectF
	{
		public float Left, Top, Right, Bottom;
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}
	public struct ColorF
	{
		public float Red, Green, Blue, Alpha;
		public ColorF(float red, float green, float blue, float alpha) { Red = red; Green = green; Blue = blue; Alpha = alpha; }
	}
	public struct PixelFormat
	{
		public Graphics.Format Format; public AlphaMode AlphaMode;
		public PixelFormat(Graphics.Format format, AlphaMode alphaMode) { Format = format; AlphaMode = alphaMode; }
	}
	public struct BitmapProperties
	{
		public PixelFormat PixelFormat; public float DpiX, DpiY;
		public BitmapProperties(PixelFormat pixelFormat, float dpiX, float dpiY) { PixelFormat = pixelFormat; DpiX = dpiX; DpiY = dpiY; }
	}
	public struct RenderTargetProperties
	{
		public RenderTargetType Type; public PixelFormat PixelFormat; public float DpiX, DpiY;
		public RenderTargetUsages Usage; public Direct3D.FeatureLevel MinLevel;
		public RenderTargetProperties(RenderTargetType type, PixelFormat pixelFormat, float dpiX, float dpiY, RenderTargetUsages usage, Direct3D.FeatureLevel minLevel)
		{
			Type = type; PixelFormat = pixelFormat; DpiX = dpiX; DpiY = dpiY; Usage = usage; MinLevel = minLevel;
		}
	}

	/// <summary>3x2 affine matrix; Multiply sets this to this * other (row vectors).</summary>
	public struct Matrix3x2F
	{
		public float M11, M12, M21, M22, M31, M32;
		public Matrix3x2F(float m11, float m12, float m21, float m22, float m31, float m32) { M11 = m11; M12 = m12; M21 = m21; M22 = m22; M31 = m31; M32 = m32; }
		public static Matrix3x2F Identity { get { return new Matrix3x2F(1, 0, 0, 1, 0, 0); } }
		public static Matrix3x2F Translation(float x, float y) { return new Matrix3x2F(1, 0, 0, 1, x, y); }
		public static Matrix3x2F Scale(float x, float y) { return new Matrix3x2F(x, 0, 0, y, 0, 0); }
		/// <summary>angle in degrees, clockwise on a y-down surface</summary>
		public static Matrix3x2F Rotation(float angle)
		{
			double r = angle * Math.PI / 180.0;
			float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
			return new Matrix3x2F(c, s, -s, c, 0, 0);
		}
		public void Multiply(Matrix3x2F o)
		{
			this = new Matrix3x2F(
				M11 * o.M11 + M12 * o.M21, M11 * o.M12 + M12 * o.M22,
				M21 * o.M11 + M22 * o.M21, M21 * o.M12 + M22 * o.M22,
				M31 * o.M11 + M32 * o.M21 + o.M31, M31 * o.M12 + M32 * o.M22 + o.M32);
		}
	}

	public abstract class DirectObject : IDisposable
	{
		public bool Disposed { get; private set; }
		public virtual void Dispose() { Disposed = true; }
	}

	public sealed class D2DFactory : DirectObject
	{
		D2DFactory() { }
		public static D2DFactory CreateFactory(D2DFactoryType type) { return new D2DFactory(); }
		public DrawingStateBlock CreateDrawingStateBlock() { return new DrawingStateBlock(); }
		/// <summary>
		/// The target bitmap is ignored, so nothing drawn reaches its pixels, unlike Direct2D,
		/// which renders into the WIC bitmap.
		/// </summary>
		public RenderTarget CreateWicBitmapRenderTarget(ImagingBitmap target, RenderTargetProperties properties) { return new RenderTarget(this, properties); }
		public RenderTarget CreateGraphicsSurfaceRenderTarget(Graphics.Surface surface, RenderTargetProperties properties) { return new RenderTarget(this, properties); }
	}

	public sealed class DrawingStateBlock : DirectObject
	{
		internal Matrix3x2F Transform = Matrix3x2F.Identity;
	}

	public abstract class Brush : DirectObject
	{
		public float Opacity = 1f;
	}

	public sealed class SolidColorBrush : Brush
	{
		public ColorF Color;
		internal SolidColorBrush(ColorF color) { Color = color; }
	}

	public sealed class D2DBitmap : DirectObject
	{
		public SizeF Size { get; private set; }
		internal D2DBitmap(float width, float height) { Size = new SizeF(width, height); }
	}

	public sealed class GdiInteropRenderTarget : DirectObject
	{
		static int lastHandle = 0x1000;
		readonly IntPtr hdc = new IntPtr(System.Threading.Interlocked.Increment(ref lastHandle));
		/// <summary>
		/// The handle is a counter value and not a real device context, so GDI calls made on it
		/// fail, unlike Direct2D, which hands out a usable HDC; each read of GdiInteropRenderTarget
		/// also gives a new object with a new handle.
		/// </summary>
		public IntPtr GetDC(DCInitializeMode mode) { return hdc; }
		public void ReleaseDC() { }
	}

	public sealed class RenderTarget : DirectObject
	{
		internal RenderTarget(D2DFactory factory, RenderTargetProperties properties)
		{
			this.Factory = factory;
			// A DPI of 0 becomes a fixed 96 here, where Direct2D takes 0 to mean the system DPI,
			// so scaled desktops measure differently.
			this.Dpi = new DpiF(properties.DpiX == 0f ? 96f : properties.DpiX, properties.DpiY == 0f ? 96f : properties.DpiY);
		}
		public D2DFactory Factory { get; private set; }
		public DpiF Dpi { get; private set; }
		public Matrix3x2F Transform { get; set; } = Matrix3x2F.Identity;
		public GdiInteropRenderTarget GdiInteropRenderTarget { get { return new GdiInteropRenderTarget(); } }
		public void BeginDraw() { }
		public void EndDraw() { }
		public void SaveDrawingState(DrawingStateBlock block) { block.Transform = Transform; }
		public void RestoreDrawingState(DrawingStateBlock block) { Transform = block.Transform; }
		public void Clear() { }
		public void Clear(ColorF color) { }
		public void DrawLine(Point2F p0, Point2F p1, Brush brush, float strokeWidth) { }
		public void DrawRectangle(RectF rect, Brush brush, float strokeWidth) { }
		public void FillRectangle(RectF rect, Brush brush) { }
		public void DrawBitmap(D2DBitmap bitmap, float opacity, BitmapInterpolationMode mode, RectF dst, RectF src) { }
		public void DrawText(string text, TextFormat format, RectF layout, Brush brush, DrawTextOptions options, MeasuringMode mode) { }
		public SolidColorBrush CreateSolidColorBrush(ColorF color) { return new SolidColorBrush(color); }
		public D2DBitmap CreateSharedBitmap(Graphics.Surface surface, BitmapProperties properties) { return new D2DBitmap(surface.Width, surface.Height); }
		public D2DBitmap CreateSharedBitmap(BitmapLock bitmapLock) { return new D2DBitmap(bitmapLock.Size.Width, bitmapLock.Size.Height); }
		public D2DBitmap CreateBitmap(SizeU size, IntPtr data, uint pitch, BitmapProperties properties) { return new D2DBitmap(size.Width, size.Height); }
	}
}
