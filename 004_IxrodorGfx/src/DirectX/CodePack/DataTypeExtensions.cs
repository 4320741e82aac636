/*
 * Extension methods convert System.Drawing points, sizes and rectangles into the Direct2D value
 * types that the DirectX wrappers pass to the Code Pack.
 */
using System.Drawing;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;

namespace Ixrodor.Gfx.DirectX.CodePack
{
  public static class DataTypeExtensions
  {
    public static Point2F AsPoint2F(this Point pt)
    {
      return new Point2F(pt.X, pt.Y);
    }
    public static Point2F AsPoint2F(this PointF pt)
    {
      return new Point2F(pt.X, pt.Y);
    }
    public static SizeU AsSizeU(this Size sz)
    {
      return new SizeU((uint)sz.Width, (uint)sz.Height);
    }
    public static RectF AsRectF(this Rectangle rc)
    {
      // RectF takes left, top, right and bottom, not a width and height, so (10,20,30,40) becomes
      // RectF(10,20,40,60).
      return new RectF(rc.X, rc.Y, rc.Right, rc.Bottom);
    }
    public static RectF AsRectF(this RectangleF rc) {
      return new RectF(rc.X, rc.Y, rc.Right, rc.Bottom);
    }
  }
}
