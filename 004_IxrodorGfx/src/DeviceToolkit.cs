/*
 * Holds one 16-point, normal-weight message font made by the given device, and disposes that font
 * together with the toolkit.
 */
using Drawing = System.Drawing;

namespace Ixrodor.Gfx {
    public sealed class DeviceToolkit : DisposableImpl {
        public readonly TextFormat MessageFont;

        #region ctor/dctor
        public DeviceToolkit(Device device) {
            MessageFont = device.CreateTextFormat("ＭＳ Ｐゴシック", FontWeight.Normal, 16);
        }

        protected override void DisposeImpl() {
            MessageFont.Dispose();
        }
        #endregion
    }
}
