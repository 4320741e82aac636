/*
 * Stores each edge's padding as pixels or as a share of the size, then insets a rectangle by it.
 */
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;

namespace Ixrodor.Overlay
{
	public struct RelativeRectange
	{
		public struct RelativeValue
		{
			public float Weight;
			public float Length;

			public int Get(int length)
			{
				return (int)(this.Length + length * Weight);
			}

			public void Set(int padding, int length)
			{
				// Padding under a fifth of length stays fixed pixels, otherwise it scales: with
				// length 200, padding 50 gives Weight 0.25.
				if (padding < length * 20 / 100)
				{
					Weight = 0;
					Length = padding;
				}
				else
				{
					Weight = (float)padding / length;
					Length = 0;
				}
			}
		}

		public RelativeValue L;
		public RelativeValue T;
		public RelativeValue R;
		public RelativeValue B;

		public Rectangle GetAbsoluteRect(Rectangle rc)
		{
			// Left and right padding scale with width, top and bottom with height.
			int l = rc.Left + L.Get(rc.Width);
			int r = rc.Right - R.Get(rc.Width);
			int t = rc.Top + T.Get(rc.Height);
			int b = rc.Bottom - B.Get(rc.Height);
			return new Rectangle(l, t, r - l, b - t);
		}
	}
}
