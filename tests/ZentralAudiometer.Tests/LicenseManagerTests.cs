/*
 * Checks that LicenseManager turns an expiry date into a 16-character code and back, and that a
 * changed code is refused.
 */
using System;
using Xunit;
using ZentralAudiometer.License;

namespace ZentralAudiometer.Tests
{
    public class LicenseManagerTests
    {
        [Fact]
        public void ExpiryDateCode_DecodesToTheSameDate()
        {
            var manager = new LicenseManager("ZentralAudiometer", "1.0.3.0", "ZA");
            // The date includes seconds, so the round trip must keep the full time, not just the
            // day.
            var date = new DateTime(2027, 3, 14, 9, 26, 53);

            string code = manager.encodeDate(date);

            Assert.Equal(16, code.Length);
            Assert.Equal(date, manager.decodeDate(code));
        }

        [Fact]
        public void ChangedExpiryDateCode_IsRefusedWithChecksumError()
        {
            var manager = new LicenseManager("ZentralAudiometer", "1.0.3.0", "ZA");
            string code = manager.encodeDate(new DateTime(2027, 3, 14));
            // The character at index 11 is swapped between '0' and another digit to change the
            // code by one place. decodeDate must then throw a plain Exception with the message
            // "Checksum error".
            char last = code[11];
            string changed = code.Substring(0, 11) + (last == '0' ? '1' : '0') + code.Substring(12);

            var error = Assert.Throws<Exception>(() => manager.decodeDate(changed));
            Assert.Equal("Checksum error", error.Message);
        }
    }
}
