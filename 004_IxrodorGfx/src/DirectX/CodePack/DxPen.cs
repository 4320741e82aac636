/*
 * Wraps a Direct2D brush and a stroke width as the library's Pen; contexts read the brush through
 * NativeObject and the width through Width.
 */
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxPen : Pen {
    private readonly Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush        brush;
    private readonly float           strokeWidth;

    internal DxPen(Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush brush, float strokeWidth) {
      this.brush          = brush;
      this.strokeWidth    = strokeWidth;
    }

    protected override void DisposeImpl() {
      this.brush.Dispose();
    }

    internal override object NativeObject {
      get { return this.brush; }
    }

    public override float Width {
      // Returned as given at construction; DxContext uses it for lines.
      get { return this.strokeWidth; }
    }
  }
}
