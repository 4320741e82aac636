/*
 * Wraps a DirectWrite text format together with the family, point size and weight it was created
 * from. It reports a line height from the format's line spacing and measures strings by building a
 * temporary text layout with the stored factory.
 */
using System;
using System.Drawing;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;

namespace Ixrodor.Gfx.DirectX.CodePack {
  internal sealed class DxTextFormat : TextFormat {
    /// <summary>
    /// Kept so MeasureText can create text layouts with this format.
    /// </summary>
    private readonly DWriteFactory            factory;
    private readonly Microsoft.WindowsAPICodePack.DirectX.DirectWrite.TextFormat  format;
    private readonly string                   familyName;
    private readonly float                    sizeInPoint;
    private readonly FontWeight               weight;

    public DxTextFormat(DWriteFactory factory, Microsoft.WindowsAPICodePack.DirectX.DirectWrite.TextFormat format, string familyName, float sizeInPoint, Ixrodor.Gfx.FontWeight weight) {
      this.factory        = factory;
      this.format         = format;
      this.familyName     = familyName;
      // Stored in points as requested; the native format holds the DIP size.
      this.sizeInPoint    = sizeInPoint;
      this.weight         = weight;
    }

    protected override void DisposeImpl() {
      this.format.Dispose();
    }

    internal override object NativeObject {
      get { return this.format; }
    }

    public override string FamilyName {
      get { return this.familyName; }
    }

    public override float SizeInPoints {
      get { return this.sizeInPoint; }
    }

    /// <summary>
    /// Height is in DIPs. With uniform spacing it is the spacing height, which is already in DIPs.
    /// </summary>
    public override float Height {
      get {
        var ls = this.format.LineSpacing;
        switch (ls.LineSpacingMethod) {
        case LineSpacingMethod.Default:
          // With default spacing the font size in DIPs stands in for the line height, for example
          // 16 for a 12 pt font.
          return this.format.FontSize;
        case LineSpacingMethod.Uniform:
          return this.format.LineSpacing.Height;
        default:
          // Any other spacing method, such as proportional, is not handled and throws.
          throw new NotSupportedException();
        }
      }
    }

    public override Ixrodor.Gfx.FontWeight Weight {
      get { return this.weight; }
    }

    public override SizeF MeasureText(string text, float maxWidth, float maxHeight) {
      // The layout wraps text within maxWidth and maxHeight and is disposed after its metrics are
      // read; the result is in DIPs.
      using (var layout = this.factory.CreateTextLayout(text, this.format, maxWidth, maxHeight)) {
        var metrics = layout.Metrics;
        return new SizeF(metrics.Width, metrics.Height);
      }
    }
  }
}
