/*
 * A drawing target over one canvas: it owns a Direct2D render target, and when GDI-compatible also
 * its GDI interop view. It hands out DxContext objects for drawing and creates pens, brushes and
 * textures bound to that render target. Textures come from a DXGI surface shared without copying,
 * from a WIC bitmap lock, or from GDI+ bitmap bits.
 */
using System.Drawing;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxSurface : Surface {
    private readonly RenderTarget             target;
    private readonly GdiInteropRenderTarget   render;

    internal DxSurface(DxCanvas canvas, RenderTarget target, bool gdiCompatible) : base(canvas) {
      this.target  = target;
      // render stays null for non-GDI-compatible surfaces, which is why dispose uses
      // DisposeIfNotNull and GetDC needs a compatible surface.
      if (gdiCompatible) render = target.GdiInteropRenderTarget;
    }

    protected override void DisposeImpl() {
      this.render.DisposeIfNotNull();
      // The interop view is released before the render target it came from.
      this.target.Dispose();
      base.DisposeImpl();
    }
    
    public override Context BeginDraw() {
      // Each context starts a BeginDraw on the shared target, so a context must be disposed before
      // this is called again.
      return new DxContext(this.target, this.render);
    }

    public override Pen CreatePen(float a, float r, float g, float b, float width) {
      // A pen is a solid-colour brush plus a width; ColorF takes alpha last.
      var pen = target.CreateSolidColorBrush(new ColorF(r, g, b, a));
      return new DxPen(pen, width);
    }

    public override Brush CreateBrush(float a, float r, float g, float b) {
      var brush = target.CreateSolidColorBrush(new ColorF(r, g, b, a));
      return new DxBrush(brush);
    }

    public override Texture CreateTexture(Canvas original) {
      // Canvases backed by a Direct3D texture share their DXGI surface with this target instead of
      // copying pixels; DPI 0 selects the default.
      var canvas = original as DxCanvas2;
      if (canvas != null) {
        var os = (Microsoft.WindowsAPICodePack.DirectX.Graphics.Surface)canvas.NativeObject;
        var bp = new BitmapProperties(new PixelFormat(Microsoft.WindowsAPICodePack.DirectX.Graphics.Format.B8G8R8A8UNorm, AlphaMode.Premultiplied), 0f, 0f);
        return new DxTexture(target.CreateSharedBitmap(os, bp));
      }
      var bitmap = (ImagingBitmap)original.NativeObject;
      // Any other canvas is taken to wrap a WIC bitmap; it is locked for reading while the shared
      // bitmap is made, and the lock is released in finally even if creation throws.
      var blck = bitmap.Lock(new BitmapRectangle(0, 0, (int)bitmap.Size.Width, (int)bitmap.Size.Height), BitmapLockOptions.Read);
      try {
        return new DxTexture(target.CreateSharedBitmap(blck));
      }
      finally {
        blck.DisposeIfNotNull();
      }
    }

    public override Texture CreateTexture(Bitmap original) {
      // GDI+ converts to premultiplied BGRA, matching the B8G8R8A8 premultiplied format declared
      // below.
      var origlck = original.LockBits(new Rectangle(0, 0, original.Width, original.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      try {
        var pf = new PixelFormat(Microsoft.WindowsAPICodePack.DirectX.Graphics.Format.B8G8R8A8UNorm, AlphaMode.Premultiplied);
        // Using the target's DPI makes one bitmap pixel map to one device pixel when drawn at its
        // own size.
        var dpix = target.Dpi.X;
        var dpiy = target.Dpi.Y;
        var bp = new BitmapProperties(pf, dpix, dpiy);
        return new DxTexture(target.CreateBitmap(original.Size.AsSizeU(), origlck.Scan0, (uint)origlck.Stride, bp));
      }
      finally {
        // The bits stay locked only while CreateBitmap reads them from Scan0.
        original.UnlockBits(origlck);
      }
    }


  }
}
