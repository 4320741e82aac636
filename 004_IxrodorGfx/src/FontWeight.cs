/*
 * Font weights on the 100–950 scale, which DxDevice casts directly to DirectWrite weights.
 */
namespace Ixrodor.Gfx {
  public enum FontWeight : int {
    Thin       = 100,
    ExtraLight = 200,
    Light      = 300,
    Normal     = 400,
    Medium     = 500,
    SemiBold   = 600,
    Bold       = 700,
    ExtraBold  = 800,
    Black      = 900,
    ExtraBlack = 950,
  }
}
