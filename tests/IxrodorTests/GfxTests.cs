/*
 * Draws through the graphics layer's device, canvas, surface and context objects and checks the
 * results, mostly by reading pixels back. Pixel and CountPixels cast the canvas's NativeObject to
 * a GDI+ Bitmap, so they suit canvases from GdiDevice; the DirectX byte test instead locks the
 * imaging bitmap and copies its raw bytes. Each drawing test opens a context from a surface,
 * issues its calls, disposes the context and only then asserts. The HSI test checks colour
 * conversion with no device at all.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Ixrodor;
using Ixrodor.Gfx;
using Ixrodor.Gfx.DirectX.CodePack;
using Ixrodor.Gfx.Gdi;
using Xunit;

namespace IxrodorTests
{
	public class GfxTests
	{
		/// <summary>
		/// Throws InvalidCastException for any canvas whose native object is not a Bitmap.
		/// </summary>
		internal static Color Pixel(Canvas canvas, int x, int y) { return ((Bitmap)canvas.NativeObject).GetPixel(x, y); }

		/// <summary>
		/// Visits every pixel once with GetPixel, row by row, and counts those the predicate
		/// accepts; this is slow, so it suits small canvases.
		/// </summary>
		internal static int CountPixels(Canvas canvas, Func<Color, bool> pred)
		{
			var bitmap = (Bitmap)canvas.NativeObject;
			int count = 0;
			for (int y = 0; y < bitmap.Height; y++)
				for (int x = 0; x < bitmap.Width; x++)
					if (pred(bitmap.GetPixel(x, y))) count++;
			return count;
		}

		[Fact]
		public void GdiDeviceDrawingReadsBackFromTheCanvas()
		{
			using (var device = new GdiDevice())
			using (var canvas = device.CreateCanvas(new Size(80, 40))) {
				using (var source = new Bitmap(4, 4))
				using (var surface = canvas.CreateSurface()) {
					using (var g = Graphics.FromImage(source)) g.Clear(Color.Lime);
					var texture = surface.CreateTexture(source);
					var font = device.CreateTextFormat("DejaVu Sans", FontWeight.Bold, 14);
					using (var context = surface.BeginDraw()) {
						// Pixel (5,5) later reads as opaque black, so the first argument acts as
						// alpha and the other three set every colour channel to zero.
						context.Clear(1f, 0f, 0f, 0f);
						// The origin shifts later drawing 10 pixels right: the red 10×10 square
						// lands on x 10 to 19, which is why (15,5) is red and (5,5) stays black.
						context.SetOrigin(10, 0);
						context.FillRectangle(surface.CreateSharedBrush(Color.Red), new Rectangle(0, 0, 10, 10));
						// After the shift the line runs from (10,20) to (40,20); the check at
						// (25,20) only asks for a blue channel of at least 128, which allows for
						// antialiasing.
						context.DrawLine(surface.CreateSharedPen(Color.Blue), new Point(0, 20), new Point(30, 20));
						// Inside the bracket the 5×5 square is doubled and moved down 25, so with
						// the origin it covers x 10 to 19 and y 25 to 34: (18,33) falls inside and
						// (22,33) outside.
						context.BeginTransform();
						context.TranslateTransform(0, 25);
						context.ScaleTransform(2, 2);
						context.FillRectangle(surface.Toolkit.GreenBrush, new Rectangle(0, 0, 5, 5));
						context.EndTransform();
						// Drawn after EndTransform, this 1×1 square lands at (10,0): the
						// translation and scale are gone, but the origin of 10 still applies.
						context.FillRectangle(surface.CreateSharedBrush(Color.Yellow), new Rectangle(0, 0, 1, 1));
						// Resetting the origin makes the image rectangle absolute, at x 60 to 63.
						context.SetOrigin(0, 0);
						// Lime at half opacity over black gives a green channel near 128, hence
						// the 100 to 200 range checked at (61,1).
						context.DrawImage(texture, new Rectangle(60, 0, 4, 4), 0, 0, 4, 4, GraphicsUnit.Pixel, 0.5f);
						context.DrawString("W", font, surface.Toolkit.WhiteBrush, 40, 10);
						// The device context is taken and released while the drawing context is
						// still open; GetDC must return a non-zero handle.
						Assert.NotEqual(IntPtr.Zero, context.GetDC());
						context.ReleaseDC();
					}
					Assert.Equal(14f, font.SizeInPoints, 3);
					Assert.True(font.MeasureText("WWWW", 1000, 1000).Width > font.MeasureText("W", 1000, 1000).Width);
					// A 40-pixel limit forces the spaced Ws to wrap; a height greater than two
					// single-line heights means at least three lines.
					var wrapped = font.MeasureText("W W W W W W", 40, 1000);
					Assert.True(wrapped.Width <= 40 && wrapped.Height > 2 * font.MeasureText("W").Height);
				}
				// Pixels are read only after the surface's using block has ended.
				Assert.Equal(Color.Red.ToArgb(), Pixel(canvas, 15, 5).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), Pixel(canvas, 5, 5).ToArgb());
				Assert.Equal(Color.Yellow.ToArgb(), Pixel(canvas, 10, 0).ToArgb());
				Assert.True(Pixel(canvas, 18, 33).G > 100 && Pixel(canvas, 18, 33).R == 0);
				Assert.Equal(Color.Black.ToArgb(), Pixel(canvas, 22, 33).ToArgb());
				Assert.True(Pixel(canvas, 25, 20).B >= 128 && Pixel(canvas, 25, 20).R == 0);
				Assert.Equal(0, Pixel(canvas, 25, 25).B);
				Assert.InRange(Pixel(canvas, 61, 1).G, 100, 200);
				Assert.True(CountPixels(canvas, c => c.R > 200 && c.G > 200 && c.B > 200) > 5);
			}
		}

		[Fact]
		public void HsiRoundTripKeepsColoursAndGraysHaveNoSaturation()
		{
			// Primaries plus three mixed colours; a summed channel error of up to 6 allows for
			// rounding in the two conversions.
			foreach (var c in new[] { Color.Red, Color.Lime, Color.Blue, Color.FromArgb(200, 120, 40), Color.FromArgb(10, 250, 130), Color.FromArgb(90, 30, 220) }) {
				var back = c.ToHsiColor().ToRgbColor();
				Assert.InRange(Math.Abs(back.R - c.R) + Math.Abs(back.G - c.G) + Math.Abs(back.B - c.B), 0, 6);
			}
			// A gray with equal channels has no saturation, and its intensity equals the shared
			// channel value, 128.
			var gray = Color.FromArgb(128, 128, 128).ToHsiColor();
			Assert.Equal(0, gray.S);
			Assert.Equal(128, gray.I);
			// The argument of ToRgbColor becomes the alpha, here 80.
			Assert.Equal(Color.FromArgb(80, 128, 128, 128), gray.ToRgbColor(80));
			// Cyan's hue must be 180.
			Assert.Equal(0, Color.Cyan.ToHsiColor().H - 180);
			// The red channel of this bright, saturated value must come out at exactly 255.
			var bright = HsiColor.FromAhsi(0, 255, 255).ToRgbColor();
			Assert.Equal(255, bright.R);
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void DirectXDevicesRunTheDrawingCallsOnTheStandIn(int kind)
		{
			// Each theory case runs the same calls on one of the two DirectX device types.
			using (Device device = kind == 1 ? (Device)new DxDevice1() : new DxDevice2())
			using (var canvas = device.CreateCanvas(64, 32))
			using (var other = device.CreateCanvas(8, 8))
			using (var source = new Bitmap(8, 8))
			using (var surface = canvas.CreateSurface(true)) {
				Assert.Equal(new Size(64, 32), canvas.Size);
				var font = device.CreateTextFormat("DejaVu Sans", FontWeight.Bold, 12);
				// 16 equals 12 × 96 / 72, the pixel size of 12 points at 96 DPI.
				Assert.Equal(16f, font.Height, 3);
				Assert.True(font.MeasureText("abcd", 1000, 1000).Width > font.MeasureText("a", 1000, 1000).Width);
				var texture = surface.CreateTexture(source);
				Assert.Equal(new Size(8, 8), texture.Size);
				// A texture made from another canvas takes that canvas's 8×8 size, not the
				// target's.
				Assert.Equal(new Size(8, 8), surface.CreateTexture(other).Size);
				using (var context = surface.BeginDraw()) {
					// Both Clear overloads are called, the second with the same alpha-first
					// arguments as the GDI test.
					context.Clear();
					context.Clear(1f, 0f, 0f, 0f);
					context.DrawLine(surface.CreatePen(Color.Blue, 2), new Point(0, 0), new Point(10, 10));
					context.DrawRectangle(surface.CreateSharedPen(Color.Red), new Rectangle(1, 1, 5, 5));
					context.Fill(surface.Toolkit.GreenBrush, new Rectangle(2, 2, 4, 4));
					context.DrawString("text", font, surface.Toolkit.WhiteBrush, 1, 1);
					context.DrawEdgedText("edge", font, surface.Toolkit.WhiteBrush, surface.Toolkit.BlackBrush, 1, 1);
					// The rotation is bracketed by BeginTransform and EndTransform, so it affects
					// only the image drawn inside.
					context.BeginTransform();
					context.RotateTransform(90);
					context.DrawImage(texture, new Rectangle(0, 0, 8, 8));
					context.EndTransform();
					Assert.NotEqual(IntPtr.Zero, context.GetDC());
					context.ReleaseDC();
				}
				// Runs after the context is disposed, while the surface and both canvases are
				// still alive.
				device.Flush();
			}
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void DirectXUnboundedMeasureKeepsTheTextOnOneLine(int kind)
		{
			using (Device device = kind == 1 ? (Device)new DxDevice1() : new DxDevice2()) {
				var font = device.CreateTextFormat("DejaVu Sans", FontWeight.Bold, 12);
				// Measuring with no bounds must equal measuring in a 1000×1000 box, which is wide
				// enough that "abcd" stays on one line.
				Assert.Equal(font.MeasureText("abcd", 1000, 1000), font.MeasureText("abcd"));
			}
		}

		[Fact]
		public void DxDevice1CopiesAnImageIntoItsCanvas()
		{
			using (var device = new DxDevice1())
			using (var source = new Bitmap(3, 2, PixelFormat.Format32bppPArgb)) {
				source.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
				using (var canvas = device.CreateCanvas(source)) {
					var bitmap = (Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent.ImagingBitmap)canvas.NativeObject;
					using (var data = bitmap.Lock(new Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent.BitmapRectangle(0, 0, 3, 2), Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent.BitmapLockOptions.Read)) {
						var bytes = new byte[data.DataSize];
						System.Runtime.InteropServices.Marshal.Copy(data.DataPointer, bytes, 0, bytes.Length);
						// Row 1 starts Stride bytes in, and pixel 2 is 2 × 4 = 8 bytes further;
						// the bytes read back as blue, green, red, alpha, so colour 10,20,30
						// appears as 30,20,10,255.
						Assert.Equal(new byte[] { 30, 20, 10, 255 }, bytes.Skip((int)data.Stride + 8).Take(4).ToArray());
					}
				}
			}
		}
	}
}
