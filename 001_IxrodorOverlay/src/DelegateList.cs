/*
 * Declares the overlay's callback signatures: animation with an animator and device, window
 * attaching, hit tests returning an int, window messages by reference, and size, number and
 * position changes.
 */
using System.Drawing;
using System.Windows.Forms;
using Ixrodor.Gfx;

namespace Ixrodor.Overlay
{
	public delegate void CallbackHandler(OverlayAnimator controller, Device device);
	public delegate void WindowAttachHandler(OverlayTracker tracker);
	public delegate int HitTestHandler(int x, int y);
	public delegate bool WndMsgHandler(Form form, ref Message msg);

	public delegate void SizeValueChangedHandler(Size size);
	public delegate void IntValueChangedHandler(int value);
	public delegate void PointValueChangedHandler(Point location);
}
