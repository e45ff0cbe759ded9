/*
 * Declares the structures and the P/Invoke signature for calling GDI GradientFill in coredll.dll
 * on Windows CE. A caller builds TRIVERTEX corners with their colours, then GRADIENT_RECT pairs
 * that index those vertices, and passes both arrays with their counts and a fill mode.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ModulusIISetupCE
{
    /// <summary>
    /// Windows CE GDI declarations used by GradientFill.
    /// </summary>
    public sealed class Win32Helper
    {
        /// <summary>
        /// Sequential layout keeps the fields in declared order, so native code reads them at the
        /// offsets it expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            public TRIVERTEX(int x, int y, Color color)
            {
                this.x = x;
                this.y = y;
                // TRIVERTEX colour channels are 16 bits wide, so the 8-bit value is moved into the
                // high byte: 255 becomes 0xFF00.
                Red = (ushort)(color.R << 8);
                Green = (ushort)(color.G << 8);
                Blue = (ushort)(color.B << 8);
                Alpha = (ushort)(color.A << 8);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct GRADIENT_RECT
        {
            /// <summary>
            /// Both are indexes into the vertex array passed with the rectangles, not coordinates.
            /// </summary>
            public uint UpperLeft;
            public uint LowerRight;

            public GRADIENT_RECT(uint upperLeft, uint lowerRight)
            {
                UpperLeft = upperLeft;
                LowerRight = lowerRight;
            }
        }

        [DllImport("coredll.dll", SetLastError = true, EntryPoint = "GradientFill")]
        public static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex,
            GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);
    }
}
