/*
 * Converts between bytes and base32hex text, using digits 0-9 and then A-V with five bits per
 * character. Bits are taken from the low end of each byte first. Decoding ignores trailing '=',
 * accepts either letter case, and drops leftover bits that do not fill a byte.
 */
using System;
using System.Text;

namespace Ixrodor
{
	public sealed class Base32
    {
	    public static Byte[] FromBase32HexString(String str)
		{
	        // After this loop and the increment below, len counts only the characters before any
	        // trailing '=' padding.
	        var len = str.Length - 1;
	        while (len >= 0 && str[len] == '=')
				len--;
	        len++;
	
	        // Eight characters give 40 bits, which is 5 bytes. Three characters give 15 bits,
	        // which is 1 byte, and the last 7 bits are dropped.
	        var buffer = new Byte[len * 5 / 8];
	        for(int i = 0; i < len; i++) {
	        	var val = FromBase32HexChar(str[i]);
				var bn = (i * 5) / 8;
	        	var bo = (i * 5) % 8;
				// For i = 1, bn = 0 and bo = 5, so the low 3 bits of val fill the top of byte 0.
				// The Byte cast discards the rest, and the next line shifts those into byte 1.
				if (bn < buffer.Length)
					buffer[bn + 0] |= (Byte)(val << bo);
				if (bn + 1 < buffer.Length)
					buffer[bn + 1] |= (Byte)(val >> (8 - bo));
			}
			
			return buffer;
		}

		static Int32 FromBase32HexChar(Char ch)
		{
			if('0' <= ch && ch <= '9')        return ch - '0';
			if('A' <= ch && ch <= 'V')        return ch - 'A' + 10;
			if('a' <= ch && ch <= 'v')        return ch - 'a' + 10;
			throw new FormatException();
		}

	    public static String ToBase32HexString(Byte[] data)
		{
			// The capacity is the exact character count. For 2 bytes, 16 bits / 5 rounds up to 4
			// characters.
			var sb = new StringBuilder((Int32)Math.Ceiling(((Double)data.Length * 8) / 5));

	        var u5 = 0;
			var offset = 0;
	        for (int i = 0; i < data.Length; i++) {
	        	u5 |= data[i] << offset;
				offset += 8;
	        	while(offset >= 5) {
	        		sb.Append(ToBase32HexChar(u5 & 0x1f));
	        		u5 = u5 >> 5;
	        		offset -= 5;
	        	}
			}
	        // Leftover bits become one last character with zero high bits. No '=' padding is
	        // added, so 2 bytes encode to 4 characters.
	        if (offset > 0)
	    		sb.Append(ToBase32HexChar(u5));

			return sb.ToString();
		}

		static Char ToBase32HexChar(Int32 value)
		{
			if (value >= 0 && value < 10)
				return (Char)('0' + value);
			if (value >= 10 && value < 32)
				return (Char)('A' + (value - 10));
			throw new ArgumentOutOfRangeException();
		}
	}
}
