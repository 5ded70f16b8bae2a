// Stand-in for the maker's licence-key library "Security11", which cannot be had.
// It refuses every key: IsEqualBase is always false, so the program runs as the demo.
// It only makes the request code the user sends to the maker (the requested flags as
// grouped hex digits plus a check group) and reads the flags back from such a code.
// There is no key generator here; a request code is not a key.

namespace System.Security.Cryptography
{
    public static class Security11
    {
        /// <summary>
        /// Checks a licence key. The stand-in refuses every key.
        /// </summary>
        public static bool IsEqualBase(string license)
        {
            return false;
        }

        /// <summary>
        /// Request code from the flags, e.g. 0x8000 -> "0000-8000-80":
        /// the flags as 8 hex digits in two groups, then the sum of their 4 bytes (mod 256) as check.
        /// </summary>
        public static string CreateBaseString(int flags)
        {
            string hex = flags.ToString("X8");
            return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + checkSum(flags).ToString("X2");
        }

        /// <summary>
        /// Reads the flags back from a request code made by CreateBaseString.
        /// </summary>
        public static int GetDataFromCode(string code)
        {
            string[] groups = code.Split('-');
            if (groups.Length != 3)
            {
                throw new FormatException("Invalid request code: " + code);
            }
            int flags = Convert.ToInt32(groups[0] + groups[1], 16);
            if (Convert.ToInt32(groups[2], 16) != checkSum(flags))
            {
                throw new FormatException("Invalid request code: " + code);
            }
            return flags;
        }

        private static int checkSum(int flags)
        {
            return ((flags & 0xFF) + ((flags >> 8) & 0xFF) + ((flags >> 16) & 0xFF) + ((flags >> 24) & 0xFF)) & 0xFF;
        }
    }
}
