using System;
using System.Collections.Generic;
using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// <see cref="Gfx.Canvas"/> 上で描画を行うインターフェイスを表します。
    /// </summary>
    public abstract class Surface : DisposableImpl
    {
        private readonly Canvas canvas;
        private SurfaceToolkit toolkit;

        /// <summary>
        /// このサーフェスへの描画を定義する <see cref="Gfx.Context"/> を初期化します。
        /// </summary>
        public abstract Context BeginDraw();
        /// <summary>
        /// ペンオブジェクトを作成します。
        /// </summary>
        public abstract Pen CreatePen(float a, float r, float g, float b, float width);
        /// <summary>
        /// 塗りつぶしに使用する単色のブラシを作成します。
        /// </summary>
        public abstract Brush CreateBrush(float a, float r, float g, float b);
        /// <summary>
        /// テクスチャを作成します。
        /// </summary>
        public abstract Texture CreateTexture(Canvas original);
        /// <summary>
        /// テクスチャを作成します。
        /// </summary>
        public abstract Texture CreateTexture(Drawing.Bitmap original);

        /// <summary>
        /// Keyed by Color, whose equality also compares name and known-colour state, so Color.Red
        /// and Color.FromArgb(255, 255, 0, 0) get separate entries.
        /// </summary>
        private readonly Dictionary<Drawing.Color, Brush> sharedBrushes = new Dictionary<Drawing.Color, Brush>();
        private readonly Dictionary<Drawing.Color, Pen> sharedPens = new Dictionary<Drawing.Color, Pen>();

        /// <summary>
        /// 指定されたキャンバスを対象とする、特定の描画のためのサーフェスを定義します。
        /// </summary>
        protected Surface(Canvas canvas) {
            this.canvas = canvas;
        }

        /// <summary>
        /// Shared resources belong to the surface: they are disposed here and the maps cleared, so
        /// anything returned by CreateSharedPen or CreateSharedBrush is invalid afterwards.
        /// </summary>
        protected override void DisposeImpl() {
            foreach (Pen p in sharedPens.Values)
                p.Dispose();
            sharedPens.Clear();
            foreach (Brush b in sharedBrushes.Values)
                b.Dispose();
            sharedBrushes.Clear();
            Utility.DisposeIfNotNull(toolkit);
        }

        /// <summary>
        /// このサーフェスの描画先となる <see cref="Gfx.Canvas"/> を取得します。
        /// </summary>
        public Canvas Canvas {
            get { return canvas; }
        }

        /// <summary>
        /// サーフェスに定義された共有リソースの使用を容易にするインフラを定義する
        /// <see cref="Gfx.SurfaceToolkit"/> を取得します。
        /// </summary>
        public SurfaceToolkit Toolkit {
            get {
                if (toolkit == null) {
                    // No toolkit may be created once disposed; DisposeImpl has already run and
                    // would never release it.
                    if (Disposed)
                        throw new ObjectDisposedException("Surface Toolkit is required after disposed.");
                    toolkit = new SurfaceToolkit(this);
                }
                return toolkit;
            }
        }

        public Pen CreatePen(Drawing.Color c, float width) {
            // Channels are scaled from 0..255 into 0..1 for the float overload, so 255 becomes 1
            // and 0 stays 0.
            return CreatePen(c.A / 255f, c.R / 255f, c.G / 255f, c.B / 255f, width);
        }

        /// <summary>
        /// 塗りつぶしに使用する単色のブラシを作成します。
        /// </summary>
        public Brush CreateBrush(Drawing.Color c) {
            return CreateBrush(c.A / 255f, c.R / 255f, c.G / 255f, c.B / 255f);
        }

        /// <summary>
        /// サーフェスに共有される <see cref="Gfx.Pen"/> を参照します。
        /// 指定した色のペンが存在しない場合は新規に作成します。
        /// 使用済みの <see cref="Gfx.Pen"/> は <see cref="Gfx.Surface.Dispose"/> が呼ばれると同時に
        /// 解放されます。
        /// </summary>
        public Pen CreateSharedPen(Drawing.Color c) {
            Pen result;
            // Shared pens always have width 1. Callers must not dispose them; the surface does.
            if (sharedPens.TryGetValue(c, out result))
                return result;
            else
                return sharedPens[c] = CreatePen(c, 1);
        }

        /// <summary>
        /// サーフェスに共有される <see cref="Gfx.Brush"/> を参照します。
        /// 指定した色のブラシが存在しない場合は新規に作成します。
        /// 使用済みの <see cref="Gfx.Brush"/> は <see cref="Gfx.Surface.Dispose"/> が呼ばれると同時に
        /// 解放されます。
        /// </summary>
        public Brush CreateSharedBrush(Drawing.Color c) {
            Brush result;
            if (sharedBrushes.TryGetValue(c, out result))
                return result;
            else
                return sharedBrushes[c] = CreateBrush(c);
        }
    }
}
