/*
 * Draws onto one Direct2D render target between a BeginDraw issued by the constructor and the
 * EndDraw issued on dispose, so each context must be disposed before the target is drawn on again.
 * Transform calls compose onto the target's current matrix. BeginTransform and EndTransform
 * bracket a saved drawing state and the base class's origin, which BeginTransform folds into the
 * matrix. The DrawXxxImpl methods cast the pen, brush, texture and format wrappers' NativeObject
 * back to Code Pack types and nudge coordinates to pixel centres.
 */
using System;
using System.Drawing;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxContext : Context {
    private readonly RenderTarget               target;
    private readonly GdiInteropRenderTarget     render;
    private          DrawingStateBlock          dsb = null;
    private          PointF                     oldorigin;

    internal DxContext(RenderTarget target, GdiInteropRenderTarget render) {
      this.target   = target;
      this.render   = render;
      this.target.BeginDraw();
    }

    protected override void DisposeImpl() {
      this.target.EndDraw();
      // Restores and releases a drawing state still saved by a BeginTransform that had no matching
      // EndTransform.
      if (this.dsb != null) { this.target.RestoreDrawingState(this.dsb); this.dsb.Dispose(); }
    }


    public override IntPtr GetDC() {
      // render is null unless the surface was created GDI-compatible, so this needs such a
      // surface; Copy mode gives the DC the target's current contents, and ReleaseDC must follow
      // before more Direct2D drawing.
      return this.render.GetDC(DCInitializeMode.Copy);
    }

    public override void ReleaseDC() {
      this.render.ReleaseDC();      
    }

    public override void BeginTransform() {
      // Saves the current transform and related state so EndTransform can put it back exactly.
      dsb = target.Factory.CreateDrawingStateBlock();
      target.SaveDrawingState(dsb);
      oldorigin = origin;
      origin = PointF.Empty; // ★origin を 0,0 にしておいて、自身で 原点を移動させて変形した後、元の原点分の Translate を変換行列にかける。
      // Folding the old origin into the matrix means later scales and rotations are applied around
      // the point that was the origin, not around 0,0.
      TranslateTransform(oldorigin.X, oldorigin.Y);
    }

    public override void EndTransform() {
      // Calling EndTransform without a prior BeginTransform is rejected, because there is no saved
      // state to restore.
      if (dsb == null) throw new InvalidOperationException();
      target.RestoreDrawingState(dsb);
      dsb.Dispose();
      dsb = null;
      origin = oldorigin;
    }

    public override void ResetTransform() {
      target.Transform = Matrix3x2F.Identity;
    }

    public override void TranslateTransform(float dx, float dy) {
      // Combines the new translation with the existing matrix instead of replacing it, so
      // successive calls accumulate until ResetTransform or EndTransform.
      var mtx0 = target.Transform;
      var mtx1 = Matrix3x2F.Translation(dx, dy);
      mtx1.Multiply(mtx0);
      target.Transform = mtx1;
    }

    public override void ScaleTransform  (float sx, float sy) {
      var mtx0 = target.Transform;
      var mtx1 = Matrix3x2F.Scale(sx, sy);
      mtx1.Multiply(mtx0);
      target.Transform = mtx1;
    }

    public override void RotateTransform(float angle) {
      var mtx0 = target.Transform;
      var mtx1 = Matrix3x2F.Rotation(angle);
      mtx1.Multiply(mtx0);
      target.Transform = mtx1;
    }

    public override void Clear() {
      this.target.Clear();
    }

    public override void Clear(float a, float r, float g, float b) {
      // ColorF takes red, green, blue, alpha, so the alpha-first arguments are reordered here.
      this.target.Clear(new ColorF(r,g,b,a));
    }

    protected override void DrawLineImpl(Pen pen, PointF p0, PointF p1) {
      // Shifting by half a pixel puts an integer coordinate on a pixel centre, so a 1-wide line at
      // y=10 covers row 10 fully instead of half of rows 9 and 10.
      p0.X += 0.5f; p0.Y += 0.5f;
      p1.X += 0.5f; p1.Y += 0.5f;
      this.target.DrawLine(p0.AsPoint2F(), p1.AsPoint2F(), (Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush)pen.NativeObject, pen.Width);
    }
    
    protected override void DrawRectangleImpl(Pen pen, RectangleF rectangle) {
      // Insetting by half a pixel keeps the 1-wide stroke inside the rectangle: (0,0,10,10)
      // becomes (0.5,0.5,9.5,9.5), whose stroke covers exactly pixels 0 through 9.
      rectangle.Inflate(-0.5f, -0.5f);
      this.target.DrawRectangle(rectangle.AsRectF(), (Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush)pen.NativeObject, 1f);
    }

    protected override void FillRectangleImpl(Brush brush, RectangleF rectangle) {
      this.target.FillRectangle(rectangle.AsRectF(), (Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush)brush.NativeObject);
    }
    
    protected override void DrawTextureImpl(Texture bitmap, RectangleF src, RectangleF dst, float alpha) {
      // The texture must wrap a D2DBitmap, as DxTexture does; Direct2D takes the destination
      // rectangle before the source rectangle, and linear interpolation smooths scaled copies.
      this.target.DrawBitmap((D2DBitmap)bitmap.NativeObject, alpha, BitmapInterpolationMode.Linear, dst.AsRectF(), src.AsRectF());
    }

    protected override void DrawTextImpl(string text, TextFormat format, RectangleF layout, Brush brush) {
      // NoSnap leaves glyphs at fractional positions; AsciiArtCompatible selects GDI-classic glyph
      // metrics instead of natural ones.
      this.target.DrawText(text, (Microsoft.WindowsAPICodePack.DirectX.DirectWrite.TextFormat)format.NativeObject, layout.AsRectF(), (Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Brush)brush.NativeObject, DrawTextOptions.NoSnap, this.AsciiArtCompatible ? MeasuringMode.GdiClassic : MeasuringMode.Natural);
    }
  }
}
