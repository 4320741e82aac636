/*
 * Wraps a Direct2D brush as the library's Brush, so contexts can reach it through NativeObject;
 * disposing the wrapper disposes the brush.
 */
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxBrush : Brush {
    private readonly Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush        brush;

    internal DxBrush(Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush brush) {
      this.brush = brush;
    }

    protected override void DisposeImpl() {
      this.brush.Dispose();
    }

    internal override object NativeObject {
      get { return this.brush; }
    }
  }
}
