/*
 * Wraps a Direct2D bitmap as the library's Texture and caches its size; disposing the wrapper
 * disposes the bitmap.
 */
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxTexture : Texture {
    private readonly D2DBitmap    bitmap;
    private readonly int          w, h;

    internal DxTexture(D2DBitmap bitmap) {
      this.bitmap = bitmap;
      // D2DBitmap.Size is in DIPs and is truncated to ints here, so it equals the pixel size only
      // at 96 DPI.
      var sz = bitmap.Size;
      this.w = (int)sz.Width;
      this.h = (int)sz.Height;
    }

    protected override void DisposeImpl() {
      this.bitmap.Dispose();
    }

    internal override object NativeObject {
      get { return this.bitmap; }
    }

    public override int Width {
      get { return this.w; }
    }

    public override int Height {
      get { return this.h; }
    }

  }
}
