/*
 * Unpacks Windows message values held in pointer-sized integers. They are cut to 32 bits, split
 * into low and high 16-bit words, and read as signed coordinates to build a Point.
 */
using System;
using System.Drawing;


namespace DRADELIN.Controls.Utils
{
    /// <summary>
    /// расширение для вызова UNMANAGED процессов системы (Cтаринный метод)
    /// </summary>
    public static class WinApiUtils
    {
        public static int ToInt(this IntPtr instance)
        {
            // In 64-bit processes only the low 32 bits are kept, without an overflow exception;
            // for example, 0x1_0000_0005 gives 5.
            if (IntPtr.Size == 8)
            {
                return unchecked((int)instance.ToInt64());
            }
            return instance.ToInt32();
        }

        public static uint ToUint(this IntPtr instance)
        {
            if (IntPtr.Size == 8)
            {
                return unchecked((uint)instance.ToInt64());
            }

            return (uint)instance.ToInt32();
        }

        public static ushort GetLow16(this nint instance) =>
            (ushort)instance.ToUint();

        /// <summary>
        /// Shifting right by 16 keeps the upper word; for example, 0x00C8_0064 gives 200 here and
        /// 100 from GetLow16.
        /// </summary>
        public static ushort GetHigh16(this nint instance) =>
            (ushort)(instance.ToUint() >> 16);

        /// <summary>
        /// Coordinates are signed, in the range -32768–32767. For example, 0xFFFF gives -1, not 65535.
        /// </summary>
        public static int GetX(this nint instance) =>
            unchecked((short)instance.GetLow16());

        public static int GetY(this nint instance) =>
            unchecked((short)instance.GetHigh16());

        /// <summary>
        /// X comes from the low word and Y from the high word, so 0x00C8_0064 gives Point(100,
        /// 200).
        /// </summary>
        public static Point GetPoint(this nint instance) =>
            new Point(instance.GetX(), instance.GetY());
    }
}
