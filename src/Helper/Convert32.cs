/*
 * Converts non-negative numbers to and from base-32 text, most significant digit first: 1000 = 31
 * * 32 + 8 becomes "V8", and "V8" reads back as 1000.
 */
using System;

namespace ZentralAudiometer.Helper
{
    /// <summary>
    /// Zahlen zur Basis 32 (Ziffern 0-9, A-V).
    /// </summary>
    public static class Convert32
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUV";

        public static string convertInto32(long value)
        {
            string code = "";
            // The do-while runs at least once, so 0 becomes "0" rather than an empty string.
            do
            {
                code = Digits[(int)(value % 32)] + code;
                value /= 32;
            }
            while (value > 0);
            return code;
        }

        public static long convertFrom32(string code)
        {
            long value = 0;
            foreach (char digit in code)
            {
                value = value * 32 + Digits.IndexOf(digit);
            }
            return value;
        }
    }
}
