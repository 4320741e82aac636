/*
 * The caller's part of the four libraries: a GDI+ device, a root Visualet holding one Label, and a
 * LayeredForm driven by an OverlayAnimator and kept on top by an OverlayTracker. The label's text
 * comes from the command line. Closing the form ends the program.
 */
using System;
using System.Windows.Forms;
using Ixrodor.Gfx.Gdi;
using Ixrodor.Overlay;
using Ixrodor.Visualite;
using Label = Ixrodor.Visualite.Components.Label;

namespace Ixrodor.Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var device = new GdiDevice();
            var root = new Visualet();
            var label = new Label();
            label.SetText(args.Length > 0 ? string.Join(" ", args) : "Ixrodor Overlay");
            root.AddChild(0, label);
            using (var form = new LayeredForm(root))
            using (var animator = new OverlayAnimator(form, device, root))
            using (var tracker = new OverlayTracker(form))
            {
                Application.Run(form);
            }
        }
    }
}
