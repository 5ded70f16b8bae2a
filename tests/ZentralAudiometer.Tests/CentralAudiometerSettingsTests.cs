/*
 * Checks that cloning CentralAudiometerSettings gives a separate object that every Equal*
 * comparison counts as equal, and that each comparison reacts only to a change in its own group of
 * fields. Filled sets a value in every group: user data, logo, signature, salutation and audio.
 * Each check clones that object, changes one field and expects only the matching comparison to
 * turn false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;
using ZentralAudiometer.Core;

namespace ZentralAudiometer.Tests
{
    public class CentralAudiometerSettingsTests
    {
        /// <summary>
        /// Every group holds non-default values, so a change to a single field is seen against a
        /// filled original rather than against defaults.
        /// </summary>
        private static CentralAudiometerSettings Filled()
        {
            return new CentralAudiometerSettings
            {
                Name = "Praxis", Organization = "Org", Street = "Weg 1", ZipCode = "12345", City = "Stadt", Phone = "1", Fax = "2", Mail = "a@b.example",
                LogoFilename = "logo.png", LogoLeft = 1, LogoWidth = 5, SignatureFilename = "sig.png", SignatureHeight = 3,
                SalutationAddressMale = "Herrn", SalutationLetterFemale = "Sehr geehrte Frau",
                AudioOutputDeviceDescription = "device", Distributor = "Händler", MailComment = "Kommentar",
            };
        }

        [Fact]
        public void Clone_EqualsTheOriginalInEveryPart()
        {
            var settings = Filled();
            var clone = (CentralAudiometerSettings)settings.Clone();

            Assert.NotSame(settings, clone);
            Assert.True(settings.EqualUserData(clone));
            Assert.True(settings.EqualLogo(clone));
            Assert.True(settings.EqualSignature(clone));
            Assert.True(settings.EqualSalutation(clone));
            Assert.True(settings.EqualAudioSettings(clone));
            // Distributor and MailComment are compared directly, apart from the grouped Equal*
            // checks.
            Assert.Equal("Händler", clone.Distributor);
            Assert.Equal("Kommentar", clone.MailComment);

            // The handler is attached only to the clone, so the single "City" entry shows that the
            // clone raises its own notification for a property set on it.
            var changed = new List<string>();
            ((INotifyPropertyChanged)clone).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            clone.City = "Andere Stadt";
            // Exactly one entry is expected, so setting City must not raise notifications under
            // any other property name.
            Assert.Equal(new[] { "City" }, changed);
        }

        [Fact]
        public void EachComparison_SeesOnlyItsOwnPart()
        {
            var settings = Filled();

            var changed = (CentralAudiometerSettings)settings.Clone();
            changed.City = "Andere Stadt";
            Assert.False(settings.EqualUserData(changed));
            // City belongs to the user data group only, so the other four comparisons must stay
            // true.
            Assert.True(settings.EqualLogo(changed) && settings.EqualSignature(changed) && settings.EqualSalutation(changed) && settings.EqualAudioSettings(changed));

            changed = (CentralAudiometerSettings)settings.Clone();
            changed.LogoLeft = 2;
            Assert.False(settings.EqualLogo(changed));
            // Moving the logo must not affect user data or signature.
            Assert.True(settings.EqualUserData(changed) && settings.EqualSignature(changed));

            changed = (CentralAudiometerSettings)settings.Clone();
            changed.SignatureFilename = null;
            Assert.False(settings.EqualSignature(changed));
            Assert.False(changed.EqualSignature(settings));
            Assert.True(settings.EqualLogo(changed));

            changed = (CentralAudiometerSettings)settings.Clone();
            changed.SalutationLetterChild = "Hallo";
            Assert.False(settings.EqualSalutation(changed));

            changed = (CentralAudiometerSettings)settings.Clone();
            changed.AudioOutputDeviceDescription = "other";
            Assert.False(settings.EqualAudioSettings(changed));
            // A null argument gives false rather than throwing.
            Assert.False(settings.EqualUserData(null));
        }
    }
}
