/*
 * Builds seven solid brushes of fixed colours from a surface, and disposes them together with the
 * toolkit.
 */
using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// サーフェス上で利用する共有リソースの定義を提供します。
    /// このクラスのインスタンスが破棄されると、定義されていた共有リソースも自動的に破棄されます。
    /// 同じ定義に属する複数のサーフェスを用いて描画を行う場合に、共有リソースを用いることで
    /// 効率的な描画を実現します。
    /// </summary>
    public sealed class SurfaceToolkit : DisposableImpl
    {
        /// <summary>
        /// 白で塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush WhiteBrush;

        /// <summary>
        /// 黒で塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush BlackBrush;

        /// <summary>
        /// ダークグレーで塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush DGrayBrush;

        /// <summary>
        /// ライトグレーで塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush LGrayBrush;

        /// <summary>
        /// 赤で塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush RedBrush;

        /// <summary>
        /// 青で塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush BlueBrush;

        /// <summary>
        /// 緑で塗りつぶしを行うブラシを表します。
        /// </summary>
        public readonly Brush GreenBrush;

        public readonly TextFormat SystemFont;

        #region ctor/dctor

        /// <summary>
        /// 指定されたサーフェスを対象とする描画を定義するための、描画リソース
        /// ツールキットを作成します。
        /// </summary>
        public SurfaceToolkit(Surface surface) {
            // These are made with CreateBrush, not CreateSharedBrush, so they belong to the
            // toolkit rather than to the surface's shared caches and are freed only by this
            // toolkit's DisposeImpl. Surface disposes its toolkit in its own DisposeImpl.
            WhiteBrush = surface.CreateBrush(Drawing.Color.White);
            BlackBrush = surface.CreateBrush(Drawing.Color.Black);
            DGrayBrush = surface.CreateBrush(Drawing.Color.DarkGray);
            LGrayBrush = surface.CreateBrush(Drawing.Color.LightGray);
            RedBrush = surface.CreateBrush(Drawing.Color.Red);
            BlueBrush = surface.CreateBrush(Drawing.Color.Blue);
            GreenBrush = surface.CreateBrush(Drawing.Color.Green);
        }

        protected override void DisposeImpl() {
            // Each of the seven brushes is disposed here, so any brush handed out by the toolkit
            // is unusable once the toolkit or its surface is disposed.
            WhiteBrush.Dispose();
            BlackBrush.Dispose();
            DGrayBrush.Dispose();
            LGrayBrush.Dispose();
            RedBrush.Dispose();
            BlueBrush.Dispose();
            GreenBrush.Dispose();
        }
        #endregion
    }
}
