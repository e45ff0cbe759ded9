/*
 * Maps byte reads and writes on 16-bit hardware I/O port addresses onto native exports of
 * ceddk.dll.
 */
using System.Runtime.InteropServices;

namespace Beltetro.DirectIO
{
    public class IOPort
    {
        [DllImport("ceddk.dll", EntryPoint = "READ_PORT_UCHAR")]
        public static extern byte ReadByte(ushort address);

        [DllImport("ceddk.dll", EntryPoint = "WRITE_PORT_UCHAR")]
        public static extern void WriteByte(ushort address, byte data);
    }
}
