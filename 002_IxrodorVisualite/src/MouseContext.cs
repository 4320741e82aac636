/*
 * Decodes a Win32 mouse window message received by a form into client coordinates, an event kind,
 * the button that caused the event and the buttons currently held.
 */
using System.Windows.Forms;

namespace Ixrodor.Visualite {
    public sealed class MouseContext {
        public readonly Form Form;
        public readonly Message Message;
        public readonly int X;
        public readonly int Y;

        public readonly MouseEvents Event;
        public readonly MouseButtons ActionButton;
        public readonly MouseButtons PressedButtons;

        public MouseContext(Form form, Message msg) {
            this.Form = form;
            this.Message = msg;
            // The low word of LParam is x and the high word is y. Casting through ushort and then
            // short sign-extends each word, so a point left of or above the client area comes out
            // negative: 0xFFFF becomes -1.
            this.X = unchecked((short)(ushort)msg.LParam.ToInt32());
            this.Y = unchecked((short)(ushort)(msg.LParam.ToInt32() >> 16));
            // Messages outside 0x0200 to 0x0209, such as wheel messages, produce MouseEvents.None
            // here and MouseButtons.None in the next switch.
            switch (msg.Msg) {
                case 0x0200:  // WM_MOUSEFIRST
                    this.Event = MouseEvents.Move; break;
                case 0x0201:  // WM_LBUTTONDOWN
                case 0x0204:  // WM_RBUTTONDOWN
                case 0x0207:  // WM_MBUTTONDOWN
                    this.Event = MouseEvents.Down; break;
                case 0x0202:  // WM_LBUTTONUP
                case 0x0205:  // WM_RBUTTONUP
                case 0x0208:  // WM_MBUTTONUP
                    this.Event = MouseEvents.Up; break;
                case 0x0203:  // WM_LBUTTONDBLCLK
                case 0x0206:  // WM_RBUTTONDBLCLK
                case 0x0209:  // WM_MBUTTONDBLCLK
                    this.Event = MouseEvents.DoubleClick; break;
                default:
                    this.Event = MouseEvents.None; break;
            }
            // Each button's down, up and double-click messages map to that button; move reports no
            // action button.
            switch (msg.Msg) {
                case 0x0200:  // WM_MOUSEMOVE
                    this.ActionButton = MouseButtons.None; break;
                case 0x0201:  // WM_LBUTTONDOWN
                case 0x0202:  // WM_LBUTTONUP
                case 0x0203:  // WM_LBUTTONDBLCLK
                    this.ActionButton = MouseButtons.Left; break;
                case 0x0204:  // WM_RBUTTONDOWN
                case 0x0205:  // WM_RBUTTONUP
                case 0x0206:  // WM_RBUTTONDBLCLK
                    this.ActionButton = MouseButtons.Right; break;
                case 0x0207:  // WM_MBUTTONDOWN
                case 0x0208:  // WM_MBUTTONUP
                case 0x0209:  // WM_MBUTTONDBLCLK
                    this.ActionButton = MouseButtons.Middle; break;
                default:
                    this.ActionButton = MouseButtons.None; break;
            }
            // Only the low word of WParam is kept. Visualet compares this value with zero on an Up
            // event to decide when to release mouse capture.
            this.PressedButtons = (MouseButtons)(msg.WParam.ToInt32() & 0xFFFF);
        }
    };
}
