/*
 * Converts between .NET values and the forms XPT files use: big-endian shorts and ints, eight-byte
 * IBM hexadecimal floating-point numbers, and upper-case timestamp strings. Each method is a
 * standalone static helper.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    public static class XptDataConverter
    {
        private const int IbmBase = 16;
        private const byte ExponentBias = 64;
        
        /// <summary>
        /// The pattern is a two-digit day, a three-letter month abbreviation, a two-digit year and
        /// 24-hour time in the invariant culture; ConvertFromDateTime writes the same pattern
        /// upper-cased.
        /// </summary>
        public static DateTime ConvertToDateTime(string dateTimeString)
        {
            return DateTime.ParseExact(dateTimeString, "ddMMMyy:HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ConvertFromDateTime(DateTime date)
        {
            return date.ToString("ddMMMyy:HH:mm:ss", CultureInfo.InvariantCulture).ToUpperInvariant();
        }

        public static short ConvertToShort(byte[] bytes, int startIndex)
        {
            // The bytes are swapped so that the big-endian value from the file reads correctly
            // through BitConverter on a little-endian host.
            byte[] dataBytes = new byte[] { bytes[startIndex + 1], bytes[startIndex] };
            return BitConverter.ToInt16(dataBytes, 0);
        }

        public static byte[] ConvertFromShort(short value)
        {
            var bytes = BitConverter.GetBytes(value);
            return new byte[] { bytes[1], bytes[0] };
        }

        public static int ConvertToInt(byte[] bytes, int startIndex)
        {
            byte[] dataBytes = new byte[] { bytes[startIndex + 3], bytes[startIndex + 2], bytes[startIndex + 1], bytes[startIndex] };
            return BitConverter.ToInt32(dataBytes, 0);
        }

        public static byte[] ConvertFromInt(int value)
        {
            var bytes = BitConverter.GetBytes(value);
            return new byte[] { bytes[3], bytes[2], bytes[1], bytes[0] };
        }
        
        /// <summary>
        /// Byte 0 holds a sign bit and a base-16 exponent biased by 64, and the remaining bytes
        /// hold a 56-bit fraction; a length under 8 is padded with zero bytes. E.g. 41 10 00 00 00
        /// 00 00 00 gives exponent 65-64=1 and fraction 2^52/2^56=1/16, so the value is 1/16*16=1.
        /// </summary>
        public static double ConvertToDouble(byte[] bytes, int startIndex, int length)
        {
            byte[] doubleBytes = new byte[8];
            for (int i = 0; i < length; i++)
            {
                doubleBytes[i] = bytes[startIndex + i];
            }
            int sign = doubleBytes[0] >> 7 == 1 ? -1 : 1;
            int exponent = (doubleBytes[0] & 0x7F) - ExponentBias;
            doubleBytes[0] = 0;
            double fraction = BitConverter.ToInt64(doubleBytes.Reverse().ToArray(), 0) / Math.Pow(2, 56);
            return sign * fraction * Math.Pow(IbmBase, exponent);
        }

        public static byte[] ConvertFromDouble(double value)
        {
            var ret = new byte[8];
            if (value == 0)
            {
                return ret;
            }
            if (value < 0)
            {
                ret[0] = 0x80;
            }

            var absValue = Math.Abs(value);
            // a is an exponent with the value below 16^a. E.g. 1.0 gives a=1 and fraction
            // 1/16*2^56=2^52, which is stored big-endian in bytes 1 to 7 as 10 00 00 00 00 00 00,
            // with byte 0 = 1+64 = 0x41.
            var a = (int) Math.Log(absValue, IbmBase) + 1;
            var bytes = BitConverter.GetBytes((long) (absValue / Math.Pow(IbmBase, a) * Math.Pow(2, 56)));
            ret[7] = bytes[0];
            ret[6] = bytes[1];
            ret[5] = bytes[2];
            ret[4] = bytes[3];
            ret[3] = bytes[4];
            ret[2] = bytes[5];
            ret[1] = bytes[6];

            var exponent = a + ExponentBias;
            ret[0] |= (byte) exponent;
            return ret;
        }

        public static string RemoveNullCharacters(string source)
        {
            return source.Replace("\0", "");
        }
    }
}
