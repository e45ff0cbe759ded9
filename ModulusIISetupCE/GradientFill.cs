/*
 * Paints a two-color linear gradient over a rectangle by passing corner vertices and one rectangle
 * mesh to Win32Helper.GradientFill on the Graphics' device context.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModulusIISetupCE
{
    public sealed class GradientFill
    {
        public static bool Fill(Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDir)
        {
            // The top-left vertex carries startColor and the bottom-right vertex carries endColor;
            // the single GRADIENT_RECT joins vertex 0 to vertex 1.
            Win32Helper.TRIVERTEX[] tva = new Win32Helper.TRIVERTEX[2];
            tva[0] = new Win32Helper.TRIVERTEX(rc.X, rc.Y, startColor);
            tva[1] = new Win32Helper.TRIVERTEX(rc.Right, rc.Bottom, endColor);
            Win32Helper.GRADIENT_RECT[] gra = new Win32Helper.GRADIENT_RECT[] { new Win32Helper.GRADIENT_RECT(0, 1) };

            IntPtr hdc = gr.GetHdc();
            bool b = Win32Helper.GradientFill(hdc, tva, (uint)tva.Length, gra, (uint)gra.Length, (uint)fillDir);
            gr.ReleaseHdc(hdc);

            return b;
        }

        public enum FillDirection
        {
            LeftToRight = 0,
            TopToBottom = 1
        }
    }
}
