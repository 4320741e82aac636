/*
 * Abstract base for a drawing backend. It creates canvases and text formats, and owns a toolkit of
 * shared resources that is made on first use and disposed together with the device.
 */
using System;
using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// 描画デバイスを表します。
    /// </summary>
    public abstract class Device : DisposableImpl
    {
        /// <summary>
        /// Null until Toolkit is first read.
        /// </summary>
        DeviceToolkit toolkit;

        /// <summary>
        /// この描画デバイス用のオフスクリーンキャンバスを作成します。
        /// </summary>
        public abstract Canvas CreateCanvas(int width, int height);
        /// <summary>
        /// この描画デバイス用のオフスクリーンキャンバスを作成し、引数で指定された画像を
        /// 描画の初期値として登録します。
        /// </summary>
        public abstract Canvas CreateCanvas(Drawing.Image image);

        /// <summary>
        /// フォントを作成します。
        /// </summary>
        public abstract TextFormat CreateTextFormat(string familyName, FontWeight weight, float sizeInPoints);

        #region ctor/dctor

        /// <summary>
        /// <see cref="Device"/> のインスタンスを初期化します。
        /// </summary>
        protected Device() {
        }

        protected override void DisposeImpl() {
            Utility.DisposeIfNotNull(toolkit);
        }
        #endregion

        /// <summary>
        /// デバイスに定義された共有リソースの使用を容易にするインフラを
        /// 定義する <see cref="Gfx.DeviceToolkit"/> を取得します。
        /// </summary>
        public DeviceToolkit Toolkit
        {
            get
            {
                // Created lazily. Once the device is disposed, a toolkit that was never created
                // can no longer be made and ObjectDisposedException is thrown, while an existing
                // toolkit is returned without this check.
                if (toolkit == null)
                {
                    if (Disposed)
                        throw new ObjectDisposedException("Device Toolkit is required after disposed.");
                    // The toolkit constructor calls back into this device's CreateTextFormat, so
                    // that member must already work at this point.
                    toolkit = new DeviceToolkit(this);
                }
                return toolkit;
            }
        }

        /// <summary>
        /// 現在のフレームで発行されたすべての描画コマンドを即座に実行します。
        /// </summary>
        public virtual void Flush() { }
        /// <summary>
        /// この描画デバイス用のオフスクリーンキャンバスを作成します。
        /// </summary>
        public Canvas CreateCanvas(Drawing.Size sz) {
            // Splits the size into width and height for the abstract overload.
            return CreateCanvas(sz.Width, sz.Height);
        }
    }
}
