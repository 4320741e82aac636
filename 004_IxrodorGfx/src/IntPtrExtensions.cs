using System;
using System.Runtime.CompilerServices;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// Microsoft .NET Framework による構造体 <see cref="IntPtr"/> 拡張メソッド クラスです。
    /// </summary>
    public static class IntPtrExtensions
    {
        /// <summary>
        /// アドレスオフセットを使って新しい <see cref="IntPtr"/> 構造体を構築します。
        /// </summary>
        public static IntPtr Offset(this IntPtr self, int offset)
        {
            // Summed as a 64-bit value; in a 32-bit process an out-of-range result throws
            // OverflowException.
            return new IntPtr(self.ToInt64() + offset);
        }
    }
}
