/*
 * Shared base for both DirectX devices: it owns the Direct2D and DirectWrite factories, copies
 * GDI+ images into new canvases, and builds text formats. CreateCanvas(Image) locks the GDI+
 * bitmap as premultiplied 32-bit pixels, copies them into a managed buffer, then writes them row
 * by row into the WIC bitmap of a canvas made by the derived class.
 */
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using Microsoft.WindowsAPICodePack.DirectX.WindowsImagingComponent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Ixrodor.Gfx.DirectX.CodePack {
  public abstract class DxDevice : Device {
    protected readonly D2DFactory         d2factory;
    protected readonly DWriteFactory      dwfactory;

    public DxDevice() {
      // A multithreaded factory lets render targets it creates be used from more than one thread.
      this.d2factory = D2DFactory.CreateFactory(D2DFactoryType.MultiThreaded);
      this.dwfactory = DWriteFactory.CreateFactory(DWriteFactoryType.Isolated);
    }

    protected override void DisposeImpl() {
      this.dwfactory.Dispose();
      this.d2factory.Dispose();
      // The factories are released before the base class finishes its own disposal.
      base.DisposeImpl();
    }
    public override Canvas CreateCanvas(Image image) {
      var bitmap = (System.Drawing.Bitmap)image;
      // Requesting 32bppPArgb makes GDI+ convert to premultiplied BGRA, the same layout as the
      // canvas's Pbgra32 bitmap.
      var sourceLock = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
      var bytes = new byte[sourceLock.Stride * sourceLock.Height];
      Marshal.Copy(sourceLock.Scan0, bytes, 0, bytes.Length);
      bitmap.UnlockBits(sourceLock);
      var retval =  this.CreateCanvas(image.Width, image.Height);
      // The cast assumes the new canvas wraps a WIC bitmap, as DxCanvas1 does.
      var canvasBitmap = (ImagingBitmap)retval.NativeObject;
      var canvasLock = canvasBitmap.Lock(new BitmapRectangle(0,0,image.Width,image.Height), BitmapLockOptions.Write);
      var buffptr = canvasLock.DataPointer;
      var h = canvasLock.Size.Height;
      var stride =(int)canvasLock.Stride;
      for(int i = 0; i < h; ++i) {
        // Each row copies Width*4 bytes, four per 32-bit pixel, leaving any stride padding at the
        // row's end untouched.
        Marshal.Copy(bytes, i * stride, buffptr.Offset(i*stride), image.Width * 4);
      }
      canvasLock.Dispose();
      return retval;
    }

    public override TextFormat CreateTextFormat(string familyName, Ixrodor.Gfx.FontWeight weight, float sizeInPoints) {
      // Converts points to DIPs at 96 per inch: 12 pt becomes 12/72*96 = 16.
      var fsInDip = sizeInPoints / 72f * 96f;
      // The weight cast relies on both enums sharing the 100–950 numeric scale, for example Bold =
      // 700.
      var tf = this.dwfactory.CreateTextFormat(familyName, fsInDip, (Microsoft.WindowsAPICodePack.DirectX.DirectWrite.FontWeight)weight, Microsoft.WindowsAPICodePack.DirectX.DirectWrite.FontStyle.Normal, Microsoft.WindowsAPICodePack.DirectX.DirectWrite.FontStretch.Medium);
      return new DxTextFormat(dwfactory, tf, familyName, sizeInPoints, weight);
    }
  }
}
