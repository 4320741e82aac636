/*
 * Base for canvases backed by a native bitmap or texture; it stores the pixel size once as ints
 * and seals Width and Height against override.
 */
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal abstract class DxCanvas : Canvas {
    private readonly int                  width, height;

    protected DxCanvas(uint width, uint height) {
      this.width   = (int)width;
      this.height  = (int)height;
    }

    protected DxCanvas(BitmapSize size) {
      this.width   = (int)size.Width;
      this.height  = (int)size.Height;
    }

    public sealed override int Width {
      get { return this.width; }
    }

    public sealed override int Height {
      get { return this.height; }
    }
  }
}
