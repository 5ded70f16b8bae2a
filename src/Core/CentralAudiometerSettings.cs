/*
 * Holds the contact and address details, the logo and signature file and placement, the salutation
 * texts and the audio output device description as mutable properties. Every setter raises
 * PropertyChanged through NotifyPropertyChanged, and only when the new value differs from the
 * stored one, so a bound view gets one notification per real change. The Equal* methods each
 * compare one group of settings (contact data, logo, signature, salutations, audio device), so a
 * caller can tell which group differs between two instances, and Clone produces an independent
 * copy of every property.
 */
namespace ZentralAudiometer.Core {
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class CentralAudiometerSettings : ICloneable, INotifyPropertyChanged {
        /// <summary>
        /// All strings start as empty rather than null, which lets the Equal* methods call Equals
        /// on this instance's values without a null check, as long as no setter has been given
        /// null.
        /// </summary>
        private string m_name = "";
        private string m_organization = "";
        private string m_street = "";
        private string m_housenumber = "";
        private string m_zipCode = "";
        private string m_city = "";
        private string m_phone = "";
        private string m_fax = "";
        private string m_mail = "";
        private string m_distributor = "";
        private string m_mailComment = "";
        private string m_audioOutputDeviceDescription = "";
        /// <summary>
        /// Backs LogoFilename despite the different name; m_signaturePath likewise backs
        /// SignatureFilename.
        /// </summary>
        private string m_logoPath = "";
        /// <summary>
        /// Logo geometry starts at left 0, width 15, height 0, and the signature fields below use
        /// the same defaults, so a fresh instance has matching logo and signature sizes.
        /// </summary>
        private double m_logoLeft = 0;
        private double m_logoWidth = 15;
        private double m_logoHeight = 0;
        private string m_signaturePath = "";
        private double m_signatureLeft = 0;
        private double m_signatureWidth = 15;
        private double m_signatureHeight = 0;
        private string m_salutationAddressMale = "";
        private string m_salutationAddressFemale = "";
        private string m_salutationAddressChild = "";
        private string m_salutationLetterMale = "";
        private string m_salutationLetterFemale = "";
        private string m_salutationLetterChild = "";

        public string Name {
            get {
                return m_name;
            }

            set {
                // String != compares contents, so assigning an equal string held in a different
                // object raises no event, while null and the empty default count as different.
                if(value != m_name) {
                    m_name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Organization {
            get {
                return m_organization;
            }

            set {
                if(value != m_organization) {
                    m_organization = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Street {
            get {
                return m_street;
            }

            set {
                if(value != m_street) {
                    m_street = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Housenumber {
            get {
                return m_housenumber;
            }

            set {
                if(value != m_housenumber) {
                    m_housenumber = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string ZipCode {
            get {
                return m_zipCode;
            }

            set {
                if(value != m_zipCode) {
                    m_zipCode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string City {
            get {
                return m_city;
            }

            set {
                if(value != m_city) {
                    m_city = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Phone {
            get {
                return m_phone;
            }

            set {
                if(value != m_phone) {
                    m_phone = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Fax {
            get {
                return m_fax;
            }

            set {
                if(value != m_fax) {
                    m_fax = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Mail {
            get {
                return m_mail;
            }

            set {
                if(value != m_mail) {
                    m_mail = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Distributor and MailComment are copied by Clone but are not checked by any of the Equal*
        /// methods, so changing only these leaves every comparison true.
        /// </summary>
        public string Distributor {
            get {
                return m_distributor;
            }

            set {
                if (value != m_distributor) {
                    m_distributor = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string MailComment {
            get {
                return m_mailComment;
            }

            set {
                if(value != m_mailComment) {
                    m_mailComment = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// EqualAudioSettings checks this value alone.
        /// </summary>
        public string AudioOutputDeviceDescription {
            get {
                return m_audioOutputDeviceDescription;
            }

            set {
                if(value != m_audioOutputDeviceDescription) {
                    m_audioOutputDeviceDescription = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string LogoFilename {
            get {
                return m_logoPath;
            }

            set {
                if(value != m_logoPath) {
                    m_logoPath = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double LogoLeft {
            get {
                return m_logoLeft;
            }

            set {
                // For doubles, != is true whenever either side is NaN, so assigning NaN raises
                // PropertyChanged every time, even when NaN is already stored.
                if(value != m_logoLeft) {
                    m_logoLeft = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double LogoWidth {
            get {
                return m_logoWidth;
            }

            set {
                if(value != m_logoWidth) {
                    m_logoWidth = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double LogoHeight {
            get {
                return m_logoHeight;
            }

            set {
                if(value != m_logoHeight) {
                    m_logoHeight = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string SignatureFilename {
            get {
                return m_signaturePath;
            }

            set {
                if(value != m_signaturePath) {
                    m_signaturePath = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double SignatureLeft {
            get {
                return m_signatureLeft;
            }

            set {
                if(value != m_signatureLeft) {
                    m_signatureLeft = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double SignatureWidth {
            get {
                return m_signatureWidth;
            }

            set {
                if(value != m_signatureWidth) {
                    m_signatureWidth = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double SignatureHeight {
            get {
                return m_signatureHeight;
            }

            set {
                if(value != m_signatureHeight) {
                    m_signatureHeight = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The six salutation texts, address and letter forms for male, female and child, are
        /// compared together by EqualSalutation.
        /// </summary>
        public string SalutationAddressMale {
            get {
                return m_salutationAddressMale;
            }

            set {
                if(value != m_salutationAddressMale) {
                    m_salutationAddressMale = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string SalutationAddressFemale {
            get {
                return m_salutationAddressFemale;
            }

            set {
                if(value != m_salutationAddressFemale) {
                    m_salutationAddressFemale = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string SalutationAddressChild {
            get {
                return m_salutationAddressChild;
            }

            set {
                if(value != m_salutationAddressChild) {
                    m_salutationAddressChild = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string SalutationLetterMale {
            get {
                return m_salutationLetterMale;
            }

            set {
                if(value != m_salutationLetterMale) {
                    m_salutationLetterMale = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string SalutationLetterFemale {
            get {
                return m_salutationLetterFemale;
            }

            set {
                if(value != m_salutationLetterFemale) {
                    m_salutationLetterFemale = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string SalutationLetterChild {
            get {
                return m_salutationLetterChild;
            }

            set {
                if(value != m_salutationLetterChild) {
                    m_salutationLetterChild = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns false for a null argument; otherwise compares the nine contact fields with
        /// string.Equals, which is ordinal and case-sensitive, stopping at the first mismatch. For
        /// example, City "A" against "a" gives false. Distributor and MailComment take no part.
        /// </summary>
        public bool EqualUserData(CentralAudiometerSettings other) {
            if(other == null) {
                return false;
            }

            return City.Equals(other.City) &&
                    Fax.Equals(other.Fax) &&
                    Housenumber.Equals(other.Housenumber) &&
                    Mail.Equals(other.Mail) &&
                    Name.Equals(other.Name) &&
                    Organization.Equals(other.Organization) &&
                    Phone.Equals(other.Phone) &&
                    Street.Equals(other.Street) &&
                    ZipCode.Equals(other.ZipCode);
        }

        /// <summary>
        /// Unlike EqualUserData there is no null check on other, so it must not be null because its
        /// LogoFilename is read first. One filename null and the other set is unequal; otherwise
        /// the filename and all three dimensions must match, e.g. the same file with width 15
        /// against 20 returns false.
        /// </summary>
        public bool EqualLogo(CentralAudiometerSettings other) {
            if(LogoFilename == null && other.LogoFilename != null) {
                return false;
            } else if(LogoFilename != null && other.LogoFilename == null) {
                return false;
            } else if(LogoFilename == null && other.LogoFilename == null) {
                // Reached only when both filenames are null; the position and size values are
                // ignored in this case, so two instances with no logo are equal whatever their
                // geometry.
                return true;
            } else if(LogoFilename.Equals(other.LogoFilename) &&
                    LogoHeight.Equals(other.LogoHeight) &&
                    LogoLeft.Equals(other.LogoLeft) &&
                    LogoWidth.Equals(other.LogoWidth)) {
                // Reached when both filenames are set and equal and height, left and width match
                // by double.Equals, which, unlike the setters' !=, treats two NaN values as equal.
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Follows the same rules as EqualLogo for the signature file and geometry: other must not
        /// be null, two null filenames are equal regardless of size and position, and otherwise
        /// filename, height, left and width must all match.
        /// </summary>
        public bool EqualSignature(CentralAudiometerSettings other) {
            if (SignatureFilename == null && other.SignatureFilename != null) {
                return false;
            } else if (SignatureFilename != null && other.SignatureFilename == null) {
                return false;
            } else if (SignatureFilename == null && other.SignatureFilename == null) {
                return true;
            } else if (SignatureFilename.Equals(other.SignatureFilename) &&
                    SignatureHeight.Equals(other.SignatureHeight) &&
                    SignatureLeft.Equals(other.SignatureLeft) &&
                    SignatureWidth.Equals(other.SignatureWidth)) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Compares all six salutation strings ordinally and case-sensitively, stopping at the
        /// first mismatch; other must not be null and this instance's strings must be non-null.
        /// </summary>
        public bool EqualSalutation(CentralAudiometerSettings other) {
            return SalutationAddressMale.Equals(other.SalutationAddressMale) &&
                SalutationAddressFemale.Equals(other.SalutationAddressFemale) &&
                SalutationAddressChild.Equals(other.SalutationAddressChild) &&
                SalutationLetterMale.Equals(other.SalutationLetterMale) &&
                SalutationLetterFemale.Equals(other.SalutationLetterFemale) &&
                SalutationLetterChild.Equals(other.SalutationLetterChild);
        }

        /// <summary>
        /// The output device description alone decides the result, compared ordinally and
        /// case-sensitively; other must not be null.
        /// </summary>
        public bool EqualAudioSettings(CentralAudiometerSettings other) {
            return AudioOutputDeviceDescription.Equals(other.AudioOutputDeviceDescription);
        }

        /// <summary>
        /// Builds the copy through the public setters, copying every property. The new object has
        /// no subscribers yet, so none of these assignments raise PropertyChanged, and handlers
        /// attached to this instance are not carried over. Since setters replace references and
        /// strings are immutable, later edits on either instance never show in the other. Callers
        /// get an object and must cast it back.
        /// </summary>
        public object Clone() {
            return new CentralAudiometerSettings() {
                AudioOutputDeviceDescription = AudioOutputDeviceDescription,
                LogoFilename = LogoFilename,
                LogoLeft = LogoLeft,
                LogoHeight = LogoHeight,
                LogoWidth = LogoWidth,
                SignatureFilename = SignatureFilename,
                SignatureLeft = SignatureLeft,
                SignatureHeight = SignatureHeight,
                SignatureWidth = SignatureWidth,
                City = City,
                Fax = Fax,
                Housenumber = Housenumber,
                Mail = Mail,
                Distributor = Distributor,
                MailComment = MailComment,
                Name = Name,
                Organization = Organization,
                Phone = Phone,
                Street = Street,
                ZipCode = ZipCode,
                SalutationAddressMale = SalutationAddressMale,
                SalutationAddressFemale = SalutationAddressFemale,
                SalutationAddressChild = SalutationAddressChild,
                SalutationLetterMale = SalutationLetterMale,
                SalutationLetterFemale = SalutationLetterFemale,
                SalutationLetterChild = SalutationLetterChild
            };
        }

        /// <summary>
        /// Raised by each setter after its backing field has changed, carrying that property's
        /// name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling setter, e.g. "LogoWidth", so setters
        /// pass no argument; with no handlers attached the null check turns the call into a no-op.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
