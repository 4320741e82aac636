/*
 * Two concrete devices with their canvases. DxDevice1 makes premultiplied BGRA WIC bitmaps in
 * system memory and draws on them through WIC bitmap render targets. DxDevice2 creates a hardware
 * Direct3D 10.1 device, makes BGRA textures that can be render targets, shader resources and
 * GDI-compatible, and draws on their DXGI surfaces. Each canvas builds its own render target in
 * CreateSurface and passes itself to DxSurface, which turns canvases into textures. DxSurface
 * recognises DxCanvas2 by type and shares its surface; every other canvas is treated as a WIC
 * bitmap.
 */
using System;
using System.Drawing;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxCanvas1 : DxCanvas {
    private readonly D2DFactory           d2factory;
    private readonly ImagingFactory       wifactory;
    private readonly ImagingBitmap        bitmap;
    internal readonly Microsoft.WindowsAPICodePack.DirectX.Direct3D10.Texture2D     texture = null; // not used.
    internal readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Surface         surface = null; // not used.
    
    /// <summary>
    /// Width and height come from the WIC bitmap's own size.
    /// </summary>
    internal DxCanvas1(D2DFactory d2factory, ImagingFactory wifactory, ImagingBitmap bitmap)
      : base(bitmap.Size)
    {
      this.d2factory = d2factory;
      this.wifactory = wifactory;
      this.bitmap    = bitmap;
    }

    protected override void DisposeImpl() {
      // Only the bitmap is owned here; the factories belong to the device.
      this.bitmap.DisposeIfNotNull();
    }
    
    internal override object NativeObject {
      get { return this.bitmap; }
    }

    public override Surface CreateSurface(bool gdiCompatible) {
      // GDI compatibility is set on the render target so DxSurface can obtain the interop view.
      var usage = gdiCompatible ? RenderTargetUsages.GdiCompatible : RenderTargetUsages.None;
      // Premultiplied BGRA matches the Pbgra32 bitmap; DPI 0 selects the default.
      var rtp = new RenderTargetProperties(RenderTargetType.Default, new PixelFormat(Microsoft.WindowsAPICodePack.DirectX.Graphics.Format.B8G8R8A8UNorm, AlphaMode.Premultiplied), 0f, 0f, usage, Microsoft.WindowsAPICodePack.DirectX.Direct3D.FeatureLevel.Default);
      var rt  = d2factory.CreateWicBitmapRenderTarget(this.bitmap, rtp);
      return new DxSurface(this, rt, gdiCompatible);
    }
  }

  internal sealed class DxCanvas2 : DxCanvas {
    private readonly D2DFactory           d2factory;
    private readonly Microsoft.WindowsAPICodePack.DirectX.Direct3D10.Texture2D     texture;
    private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Surface         surface;

    internal DxCanvas2(D2DFactory d2factory, Microsoft.WindowsAPICodePack.DirectX.Direct3D10.Texture2D texture)
      : base(texture.Description.Width, texture.Description.Height)
    {
      this.d2factory = d2factory;
      this.texture   = texture;
      // The DXGI surface view of the texture is what Direct2D draws on and what DxSurface shares
      // as a bitmap.
      this.surface   = texture.GraphicsSurface;
    }

    protected override void DisposeImpl() {
      // The surface view is released before the texture it was taken from.
      this.surface.Dispose();
      this.texture.Dispose();
    }

    internal override object NativeObject {
      get { return this.surface; }
    }

    public override Surface CreateSurface(bool gdiCompatible) {
      var usage = gdiCompatible ? RenderTargetUsages.GdiCompatible : RenderTargetUsages.None;
      var rtp = new RenderTargetProperties(RenderTargetType.Default, new PixelFormat(Microsoft.WindowsAPICodePack.DirectX.Graphics.Format.B8G8R8A8UNorm, AlphaMode.Premultiplied), 0f, 0f, usage, Microsoft.WindowsAPICodePack.DirectX.Direct3D.FeatureLevel.Default);
      var rt  = d2factory.CreateGraphicsSurfaceRenderTarget(this.surface, rtp);
      return new DxSurface(this, rt, gdiCompatible);
    }
  }

  public sealed class DxDevice2 : DxDevice {
    private readonly Microsoft.WindowsAPICodePack.DirectX.Direct3D10.D3DDevice    d3ddevice;
    private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Device         dxgdevice;
    private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Adapter        giadapter;
    private readonly Microsoft.WindowsAPICodePack.DirectX.Graphics.Factory        gifactory;

    public DxDevice2() {
      // BGRA support is required for Direct2D to draw on the device's textures; a hardware driver
      // at feature level 10.1 is requested.
      this.d3ddevice  = Microsoft.WindowsAPICodePack.DirectX.Direct3D10.D3DDevice1.CreateDevice1(
        null,
        Microsoft.WindowsAPICodePack.DirectX.Direct3D10.DriverType.Hardware,
        null,
        Microsoft.WindowsAPICodePack.DirectX.Direct3D10.CreateDeviceOptions.BgraSupport,
        Microsoft.WindowsAPICodePack.DirectX.Direct3D.FeatureLevel.Level_10_1
      );
      this.dxgdevice   = this.d3ddevice.GraphicsDevice;
      this.giadapter   = this.dxgdevice.Adapter;
      // The DXGI factory is the adapter's parent, reached through device, then adapter.
      this.gifactory   = this.giadapter.GetParent<Microsoft.WindowsAPICodePack.DirectX.Graphics.Factory>();
    }

    protected override void DisposeImpl() {
      // Released in reverse order of acquisition, before the base factories.
      this.gifactory.Dispose();
      this.giadapter.Dispose();
      this.dxgdevice.Dispose();
      this.d3ddevice.Dispose();
      base.DisposeImpl();
    }

    public override void Flush() {
      this.d3ddevice.Flush();
    }

    public override Canvas CreateCanvas(int width, int height) {
      // Negative sizes wrap to huge unsigned values, for example -1 becomes 4294967295.
      uint uwidth  = (uint)width;
      uint uheight = (uint)height;
      // One mip level, no multisampling and the GdiCompatible flag, with B8G8R8A8 matching the
      // render target format, so the texture can be drawn on, sampled and opened for GDI.
      var texture = d3ddevice.CreateTexture2D(new Microsoft.WindowsAPICodePack.DirectX.Direct3D10.Texture2DDescription {
        ArraySize               = 1,
        BindingOptions          = Microsoft.WindowsAPICodePack.DirectX.Direct3D10.BindingOptions.RenderTarget | Microsoft.WindowsAPICodePack.DirectX.Direct3D10.BindingOptions.ShaderResource,
        Format                  = Microsoft.WindowsAPICodePack.DirectX.Graphics.Format.B8G8R8A8UNorm,
        Width                   = uwidth,
        Height                  = uheight,
        MipLevels               = 1,
        SampleDescription       = new Microsoft.WindowsAPICodePack.DirectX.Graphics.SampleDescription(1, 0),
        MiscellaneousResourceOptions = Microsoft.WindowsAPICodePack.DirectX.Direct3D10.MiscellaneousResourceOptions.GdiCompatible,
      });
      return new DxCanvas2(this.d2factory, texture);
    }
  }

  public sealed class DxDevice1 : DxDevice {
    private readonly ImagingFactory       wifactory;

    public DxDevice1() {
      this.wifactory = ImagingFactory.Create();
    }

    protected override void DisposeImpl() {
      this.wifactory.Dispose();
      base.DisposeImpl();
    }

    /// <summary>
    /// Creates a premultiplied BGRA WIC bitmap of the given pixel size and wraps it with this
    /// device's factories.
    /// </summary>
    public override Canvas CreateCanvas(int width, int height) {
      ImagingBitmap bitmap;
      try {
        // 内部で wifactory.Props.TrueObject.SourceInfo が NULL 参照になって、例外が発生する。
        // CreateImagingBitmap(width, height, PixelFormats.Bgr32Bpp, BitmapCreateCacheOption.OnDemand) ではなぜか問題がない。
        bitmap = wifactory.CreateImagingBitmap(
           (uint)width,
           (uint)height,
           PixelFormats.Pbgra32Bpp,
           BitmapCreateCacheOption.OnLoad);
      }
      catch (NullReferenceException ex) {
        // The null reference is rethrown as ObjectDisposedException, keeping the original as the
        // inner exception.
        throw new ObjectDisposedException("ImagingFactory.CreateImagingBitmap が例外を送出しました。", ex);
      }
      return new DxCanvas1(this.d2factory, this.wifactory, bitmap);
    }
  }
}
