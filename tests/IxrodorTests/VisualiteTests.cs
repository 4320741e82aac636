/*
 * Covers the Visualite node tree: adding and queuing children, painting them at their positions,
 * dropping nodes whose layout says so, routing mouse messages with capture, the Label component,
 * bitmap caching, centring and grid bitmaps. Box is a test node that fills its area, reports
 * interaction type 7 everywhere, counts button downs and ups, and records capture loss and
 * disposal. NewBox makes 10×10 Boxes that draw with the Surface kept in Tag. Mouse builds a
 * MouseContext from a raw message, and DrawGrid renders a scene bitmap into a GridBitmap so the
 * two can be compared pixel for pixel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Gfx.Gdi;
using Ixrodor.Visualite;
using Ixrodor.Visualite.Components;
using Xunit;
using static IxrodorTests.GfxTests;
using MouseButtons = Ixrodor.Visualite.MouseButtons;
using Label = Ixrodor.Visualite.Components.Label;

namespace IxrodorTests
{
	public class VisualiteTests
	{
		/// <summary>A node that fills its box, answers one interaction type and handles mouse buttons.</summary>
		internal class Box : Visualet
		{
			/// <summary>
			/// Public fields let tests steer the node and read what happened to it.
			/// </summary>
			public Color Color = Color.Red;
			/// <summary>
			/// Disposed2 records DisposeSelf separately from the base class's Disposed.
			/// </summary>
			public bool Keep = true, Handles = true, Disposed2, CaptureLost;
			public int Downs, Ups;
			/// <summary>
			/// Returning false drops the node: the parent removes it on its next Paint and disposes
			/// it.
			/// </summary>
			protected override bool LayoutSelf(Visualet mother, long time) { return Keep; }
			protected override void Draw(Ixrodor.Gfx.Context g, PointF cursorpos, long time)
			{
				// Tag must hold a Surface whenever the Box is painted; the mouse-only Boxes have a
				// null Tag and are never drawn. The rectangle starts at 0,0, so the parent's
				// placement supplies the offset.
				using (var brush = ((Surface)Tag).CreateBrush(Color)) g.FillRectangle(brush, new RectangleF(0, 0, Width, Height));
			}
			public object Tag;
			protected override int GetInteractionTypeAt(float x, float y) { return 7; }
			/// <summary>
			/// Returning Handles lets a Box decline a message, and a Box that declines gets no
			/// capture.
			/// </summary>
			public override bool OnMouseButtonDown(MouseContext context, float lx, float ly) { Downs++; return Handles; }
			public override bool OnMouseButtonUp(MouseContext context, float lx, float ly) { Ups++; return Handles; }
			protected override void OnMouseCaptureLost() { CaptureLost = true; }
			protected override void DisposeSelf() { Disposed2 = true; }
		}

		static Box NewBox(Surface surface, float x, float y, Color color)
		{
			var box = new Box { Color = color, Tag = surface };
			box.MoveTo(x, y);
			box.SizeTo(10, 10);
			return box;
		}

		internal static MouseContext Mouse(int msg, int x, int y, int buttons)
		{
			// lParam holds y in the high word and x in the low 16 bits; masking x keeps a negative
			// value from spilling into y, so -3 is stored as 0xFFFD and decoded back as -3.
			return new MouseContext(null, Message.Create(IntPtr.Zero, msg, new IntPtr(buttons), new IntPtr((y << 16) | (x & 0xffff))));
		}

		[Fact]
		public void PaintRendersChildrenAtTheirOriginsAndRemovesThoseThatLeave()
		{
			using (var device = new GdiDevice())
			using (var canvas = device.CreateCanvas(60, 30))
			using (var surface = canvas.CreateSurface()) {
				var root = new Visualet();
				var red = NewBox(surface, 5, 5, Color.Red);
				var gone = NewBox(surface, 40, 5, Color.Blue);
				// red is added at once, while gone and inner are queued and appear only after
				// AcceptNewChildren; gone, queued with key 0, then sits at index 0 ahead of red,
				// which has key 1.
				root.AddChild(1, red);
				root.EnqueueChild(0, gone);
				var inner = NewBox(surface, 2, 2, Color.Lime);
				inner.SizeTo(3, 3);
				red.EnqueueChild(0, inner);
				Assert.Equal(1, root.ChildCount);
				// Accepting on the root also takes in red's queued inner child.
				root.AcceptNewChildren(device, canvas, surface);
				Assert.Same(gone, root.GetChildAt(0));
				Assert.Equal(1, red.ChildCount);

				double measured = -1;
				// With measurement on, Paint reports its layout and draw times through
				// PerformanceMeasured.
				root.MeasurePerformance = true;
				root.PerformanceMeasured += (layout, draw) => measured = layout + draw;
				root.Paint(device, canvas, surface, Point.Empty, 0, true);
				Assert.True(measured >= 0);
				Assert.Equal(Color.Red.ToArgb(), Pixel(canvas, 5, 5).ToArgb());
				// inner at (2,2) inside red at (5,5) covers (7,7) to (9,9) on the canvas, so (8,8)
				// is lime.
				Assert.Equal(Color.Lime.ToArgb(), Pixel(canvas, 8, 8).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), Pixel(canvas, 45, 5).ToArgb());
				// (30,5) lies between the two boxes and keeps alpha 0.
				Assert.Equal(0, Pixel(canvas, 30, 5).A);

				// With Keep false, the next Paint removes gone and calls its DisposeSelf.
				gone.Keep = false;
				root.Paint(device, canvas, surface, Point.Empty, 1, true);
				Assert.Equal(1, root.ChildCount);
				Assert.True(gone.Disposed2);

				// Purging takes effect at AcceptNewChildren and leaves the removed children
				// undisposed.
				root.PurgeAllChildren();
				root.AcceptNewChildren(device, canvas, surface);
				Assert.Equal(0, root.ChildCount);
				Assert.False(red.Disposed);

				var late = new Visualet();
				// late already has a queued child when it is added; accepting on the root also
				// accepts late's queue.
				late.EnqueueChild(0, new Visualet());
				root.AddChild(0, late);
				root.AcceptNewChildren(device, canvas, surface);
				Assert.Equal(1, late.ChildCount);
			}
		}

		[Fact]
		public void MouseMessagesAreDecodedAndRoutedWithCapture()
		{
			// 0x0204 is a right-button down, and 0x2 in wParam marks the right button as pressed.
			var m = Mouse(0x0204, -3, 40, 0x2);
			Assert.Equal(-3, m.X);
			Assert.Equal(40, m.Y);
			Assert.Equal(MouseEvents.Down, m.Event);
			Assert.Equal(MouseButtons.Right, m.ActionButton);
			Assert.Equal(MouseButtons.Right, m.PressedButtons);
			// 0x0209, a middle double click, maps to DoubleClick; 0x020A, the wheel, maps to no
			// event.
			Assert.Equal(MouseEvents.DoubleClick, Mouse(0x0209, 0, 0, 0).Event);
			Assert.Equal(MouseEvents.None, Mouse(0x020A, 0, 0, 0).Event);

			var root = new Visualet();
			root.SizeTo(100, 100);
			// These Boxes are never painted, so a null surface is enough.
			var box = NewBox(null, 10, 10, Color.Red);
			var deaf = NewBox(null, 50, 50, Color.Red);
			deaf.Handles = false;
			root.AddChild(0, box);
			root.AddChild(1, deaf);
			// (15,15) is inside box, which spans 10 to 20, and (30,30) is outside both boxes.
			Assert.Equal(7, root.QueryInteractionTypeAt(15, 15));
			Assert.Equal(-1, root.QueryInteractionTypeAt(30, 30));

			IntPtr result = new IntPtr(5);
			// deaf declines the down, so the message is not handled and no capture starts.
			Assert.False(root.ProcessMouseMessage(Mouse(0x0201, 55, 55, 1), 55, 55, ref result));
			Assert.Null(root.MouseCapturingChild);
			Assert.True(root.ProcessMouseMessage(Mouse(0x0201, 15, 15, 1), 15, 15, ref result));
			// Handling the message sets result to zero, replacing the 5 it held.
			Assert.Equal(IntPtr.Zero, result);
			Assert.Same(box, root.MouseCapturingChild);
			// While captured, an up outside the box still reaches it.
			Assert.True(root.ProcessMouseMessage(Mouse(0x0202, 90, 90, 0), 90, 90, ref result));
			Assert.Equal(1, box.Ups);
			Assert.Null(root.MouseCapturingChild);

			// 0x0203, a left double click, does not reach OnMouseButtonDown, so Downs stays at 1.
			root.ProcessMouseMessage(Mouse(0x0203, 15, 15, 1), 15, 15, ref result);
			Assert.Equal(1, box.Downs);
			root.ProcessMouseMessage(Mouse(0x0201, 15, 15, 1), 15, 15, ref result);
			Assert.Same(box, root.MouseCapturingChild);
			// Losing capture from outside clears the capturing child and notifies it.
			root.ProcessMouseCaptureLost();
			Assert.Null(root.MouseCapturingChild);
			Assert.True(box.CaptureLost);
		}

		[Fact]
		public void LabelDrawsItsTextInTheForeColour()
		{
			using (var device = new GdiDevice())
			using (var canvas = device.CreateCanvas(200, 60))
			using (var surface = canvas.CreateSurface()) {
				var root = new Visualet();
				var label = new Label();
				label.SetFont("DejaVu Sans", FontWeight.Bold, 20);
				label.SetForeColor(Color.Yellow);
				label.SetFillColor(Color.Navy);
				root.AddChild(0, label);
				// With no text set yet, nothing is drawn, not even the fill.
				root.Paint(device, canvas, surface, Point.Empty, 0, true);
				Assert.Equal(0, CountPixels(canvas, c => c.A > 0));

				// Text set between paints is laid out on the next Paint, which gives the label a
				// size and draws yellow glyphs over a navy fill.
				label.SetText("Hi");
				root.Paint(device, canvas, surface, Point.Empty, 1, true);
				Assert.True(label.Width > 0 && label.Height > 0);
				Assert.True(CountPixels(canvas, c => c.R > 200 && c.G > 200 && c.B < 50) > 10);
				Assert.Equal(Color.Navy.ToArgb(), Pixel(canvas, 1, 1).ToArgb());

				var width = label.Width;
				// A larger font widens the label on the next Paint.
				label.SetFont("DejaVu Sans", FontWeight.Bold, 30);
				root.Paint(device, canvas, surface, Point.Empty, 2, true);
				Assert.True(label.Width > width);
			}
		}

		[Fact]
		public void BitmapCacheReusesAReturnedBitmap()
		{
			using (var device = new GdiDevice())
			using (var cache = new BitmapCache(device)) {
				// first is 20×10; once returned, a 10×10 request reuses it because it is large
				// enough, while a second request made with first still leased gets a new bitmap.
				var first = cache.LeaseBitmap(20, 10);
				cache.ReturnBitmap(first);
				Assert.Same(first, cache.LeaseBitmap(10, 10));
				Assert.NotSame(first, cache.LeaseBitmap(10, 10));
				cache.ReturnBitmap(first);
				// Nothing returned is large enough for 30×10, so a new bitmap of exactly that size
				// is made.
				var bigger = cache.LeaseBitmap(30, 10);
				Assert.NotSame(first, bigger);
				Assert.Equal(new Size(30, 10), bigger.Size);
			}
		}

		[Fact]
		public void MoveToCenterMiddleCentresInTheParentsOwnBox()
		{
			var parent = new Visualet();
			parent.MoveTo(10, 20);
			parent.SizeTo(100, 60);
			var child = new Visualet();
			child.SizeTo(20, 10);
			parent.AddChild(0, child);
			child.MoveToCenterMiddle(true, true);
			// (100 − 20) / 2 = 40 and (60 − 10) / 2 = 25; the parent's own position (10,20) is not
			// added, so the result is relative to the parent.
			Assert.Equal(new PointF(40, 25), child.Location);
		}

		static GridBitmap DrawGrid(Device device, GridBitmapCache cache, Bitmap scene)
		{
			// Without a cache, the grid gets one 16×16 canvas per cell: CalcCount cells across
			// times CalcCount cells down.
			var grid = cache != null ? cache.LeaseBitmap(scene.Width, scene.Height) : new GridBitmap(scene.Width, scene.Height,
				Enumerable.Range(0, GridBitmap.CalcCount(scene.Width, 16) * GridBitmap.CalcCount(scene.Height, 16)).Select(i => device.CreateCanvas(16, 16)).ToArray(), null);
			using (var source = device.CreateCanvas(scene))
				grid.Draw(context => {
					// Clearing first removes whatever a leased grid held before.
					context.Clear();
					// The scene is drawn unscaled, at its full size, through a texture of a canvas
					// copied from it.
					using (var s = source.CreateSurface()) context.DrawImageUnscaled(s.CreateTexture(source), new Rectangle(0, 0, scene.Width, scene.Height));
				});
			return grid;
		}

		[Theory]
		[InlineData(32, 32, 40, 20, 6)]
		[InlineData(40, 24, 50, 30, 8)]
		[InlineData(0, 0, 40, 20, 6)]
		public void GridBitmapDrawnOntoGraphicsMatchesItsSource(int bufWidth, int bufHeight, int width, int height, int cells)
		{
			using (var device = new GdiDevice())
			using (var cache = bufWidth == 0 ? null : new GridBitmapCache(device, 16, 16, bufWidth, bufHeight))
			using (var expected = new Bitmap(width, height))
			using (var actual = new Bitmap(width, height)) {
				using (var g = Graphics.FromImage(expected)) {
					g.Clear(Color.Transparent);
					g.FillRectangle(Brushes.Red, 3, 2, 30, 5);
					// The shapes cross cell borders, and the lime strip lies in the partly filled
					// last column, so seams and edge cells are both compared.
					g.FillRectangle(Brushes.Blue, 10, 12, width - 11, height - 13);
					g.FillRectangle(Brushes.Lime, width - 4, 0, 4, height);
				}
				using (var grid = DrawGrid(device, cache, expected))
				using (var g = Graphics.FromImage(actual)) {
					Assert.Equal(cells, grid.CellCountX * grid.CellCountY);
					// The cast settles which DrawImage overload the null argument selects.
					g.DrawImage(grid, (System.Drawing.Imaging.ImageAttributes)null);
				}
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						Assert.True(expected.GetPixel(x, y) == actual.GetPixel(x, y), x + "," + y + " " + actual.GetPixel(x, y));
			}
		}

		[Fact]
		public void GridBitmapLandsAtTheDestinationOnGraphics()
		{
			using (var device = new GdiDevice())
			using (var cache = new GridBitmapCache(device, 16, 16, 32, 32))
			using (var scene = new Bitmap(40, 20))
			using (var actual = new Bitmap(100, 60)) {
				using (var g = Graphics.FromImage(scene)) g.FillRectangle(Brushes.Red, 0, 0, 4, 4);
				using (var grid = DrawGrid(device, cache, scene))
				using (var g = Graphics.FromImage(actual)) {
					// Drawn unscaled at (5,7), the red 4×4 corner covers (5,7) to (8,10).
					g.DrawImage(grid, 5, 7, null);
					Assert.Equal(Color.Red.ToArgb(), actual.GetPixel(5, 7).ToArgb());
					Assert.Equal(0, actual.GetPixel(4, 6).A);
					g.Clear(Color.Transparent);
					// Drawing 40×20 into 80×40 doubles everything: red spans (10,10) to (17,17),
					// so (16,16) is red and (20,20) is not, and (8,8) lies outside the
					// destination.
					g.DrawImage(grid, new Rectangle(10, 10, 80, 40), new Rectangle(0, 0, 40, 20));
					Assert.Equal(Color.Red.ToArgb(), actual.GetPixel(11, 11).ToArgb());
					Assert.Equal(Color.Red.ToArgb(), actual.GetPixel(16, 16).ToArgb());
					Assert.Equal(0, actual.GetPixel(20, 20).A);
					Assert.Equal(0, actual.GetPixel(8, 8).A);
					g.Clear(Color.Transparent);
					// This is a 1:1 copy starting at source (2,2): the red pixels at source 2 and
					// 3 land on 10 and 11, and (12,12) shows source (4,4), which is empty.
					g.DrawImage(grid, new Rectangle(10, 10, 20, 20), new Rectangle(2, 2, 20, 20));
					Assert.Equal(Color.Red.ToArgb(), actual.GetPixel(10, 10).ToArgb());
					Assert.Equal(0, actual.GetPixel(9, 9).A);
					Assert.Equal(0, actual.GetPixel(12, 12).A);
				}
			}
		}
	}
}
