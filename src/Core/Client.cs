/*
 * Holds a bindable record of one person: names, birthday, gender, address and an edit flag. Each
 * is kept in a field behind a property whose setter raises PropertyChanged only when the value
 * really changes. The name, birthday and gender setters also re-evaluate the derived IsEmpty and
 * IsValid and raise events for them when they flip, and the Birthday setter recomputes Age.
 * Equality through ==, Equals and GetHashCode looks only at first name, last name and birthday.
 * reset restores the blank state that the constructor starts from, and FillWith copies another
 * client through the same setters, so every change is announced.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZentralAudiometer.Core
{
    // https://docs.microsoft.com/en-us/dotnet/csharp/programming-guide/statements-expressions-operators/how-to-define-value-equality-for-a-type

    /// <summary>
    /// A client in a Central Audiometer Test
    /// </summary>
    public class Client : System.ComponentModel.INotifyPropertyChanged
    {
        // The following three attributes are used to decide if two Client objects are equal.
        // Other attributes are used, too, but only those three form the equality criterion.
        private String m_firstname;
        private String m_lastname;
        private DateTime m_birthday;
        /// <summary>
        /// Sentinel meaning "no birthday entered": reset assigns it, and IsValid stays false while
        /// Birthday equals it.
        /// </summary>
        private static DateTime InvalidDateTime = new DateTime(1900, 1, 1);

        private GenderType m_gender;

        private bool m_isEditable;

        /// <summary>
        /// Stored rather than computed on read; only the Birthday setter updates it, through the
        /// private Age setter.
        /// </summary>
        private int m_age;

        private String m_street, m_housenumber, m_city, m_zipCode;


        /// <summary>
        /// True only when both names are non-null and empty. A null name makes this false; after
        /// reset both names are "", so a new Client counts as empty.
        /// </summary>
        public Boolean IsEmpty { get { return m_firstname != null && m_firstname.Length <= 0 && m_lastname != null && m_lastname.Length <= 0; } }

        /// <summary>
        /// Needs at least one name filled, a gender other than Unknown (value 0) and a birthday
        /// other than the sentinel. For example, first name "A", empty last name, Female and any
        /// real birthday give true.
        /// </summary>
        public Boolean IsValid { get { return !IsEmpty && m_gender != 0 && !m_birthday.Equals(InvalidDateTime); } }


        public string Firstname
        {
            get { return m_firstname; }
            set
            {
                if (value != m_firstname)
                {
                    // Both values are captured before assigning, so the extra events fire only
                    // when this change actually flips IsEmpty or IsValid.
                    var wasEmpty = IsEmpty;
                    var wasValid = IsValid;

                    m_firstname = value;
                    // With no name passed, CallerMemberName supplies "Firstname".
                    NotifyPropertyChanged(this);

                    if (IsEmpty != wasEmpty)
                    {
                        NotifyPropertyChanged(this, "IsEmpty");
                    }
                    if (IsValid != wasValid)
                    {
                        NotifyPropertyChanged(this, "IsValid");
                    }
                }
            }
        }

        public string Lastname
        {
            get { return m_lastname; }
            set
            {
                if (value != m_lastname)
                {
                    // Same pattern as Firstname: snapshot, assign, notify, then notify the derived
                    // properties that flipped.
                    var wasEmpty = IsEmpty;
                    var wasValid = IsValid;

                    m_lastname = value;
                    NotifyPropertyChanged(this);

                    if (IsEmpty != wasEmpty)
                    {
                        NotifyPropertyChanged(this, "IsEmpty");
                    }
                    if (IsValid != wasValid)
                    {
                        NotifyPropertyChanged(this, "IsValid");
                    }
                }
            }
        }

        public DateTime Birthday
        {
            get { return m_birthday; }
            set
            {
                if (value != m_birthday)
                {
                    // Birthday does not enter IsEmpty, so only IsValid is tracked here.
                    var wasValid = IsValid;

                    m_birthday = value;
                    NotifyPropertyChanged(this);

                    if (IsValid != wasValid)
                    {
                        NotifyPropertyChanged(this, "IsValid");
                    }

                    var nowDateTime = DateTime.Now;

                    // Age in whole years is the year difference, reduced by one if this year's
                    // birthday has not come yet. With the current month 3 and the birth month 5,
                    // or the same month with day 10 against birth day 15, it is reduced; on the
                    // birthday itself it is not. Since DateTime.Now is read only here, Age does
                    // not advance later unless Birthday is assigned again.
                    var age = nowDateTime.Year - Birthday.Year;

                    if (nowDateTime.Month < Birthday.Month || (nowDateTime.Month == Birthday.Month && nowDateTime.Day < Birthday.Day))
                    {
                        age--;
                    }

                    // Going through the property raises an Age event only when the number actually
                    // changes.
                    Age = age;
                }
            }
        }

        public GenderType Gender
        {
            get { return m_gender; }
            set
            {
                if (value != m_gender)
                {
                    // Gender feeds only IsValid, so IsEmpty is not rechecked.
                    var wasValid = IsValid;

                    m_gender = value;
                    NotifyPropertyChanged(this);

                    if (IsValid != wasValid)
                    {
                        NotifyPropertyChanged(this, "IsValid");
                    }

                }
            }
        }

        public bool IsEditable
        {
            get { return m_isEditable; }
            set
            {
                // The edit flag affects neither IsEmpty nor IsValid, so only its own event is
                // raised.
                if (value != m_isEditable)
                {

                    m_isEditable = value;
                    NotifyPropertyChanged(this);

                }
            }
        }

        /// <summary>
        /// Unknown must stay 0: it is the field's default, and IsValid tests m_gender against 0.
        /// </summary>
        public enum GenderType
        {
            Unknown = 0,
            Male = 1,
            Female = 2
        }

        public static String genderTypeToString(GenderType type)
        {
            // Values outside the enum, such as a cast integer, fall to the default branch and get
            // the same text as Unknown.
            switch (type)
            {
                case GenderType.Unknown:
                    return Properties.Resources.S00105;
                case GenderType.Male:
                    return Properties.Resources.S00106;
                case GenderType.Female:
                    return Properties.Resources.S00107;
                default:
                    return Properties.Resources.S00105;
            }
        }

        public static GenderType stringToGenderType(String input)
        {
            // Unknown is recognised by containment, while Male and Female need an exact match.
            // input must be non-null, and any unmatched text gives Unknown.
            if (input.Contains(Properties.Resources.S00105))
            {
                return GenderType.Unknown;
            }
            if (input == Properties.Resources.S00106)
            {
                return GenderType.Male;
            }
            if (input == Properties.Resources.S00107)
            {
                return GenderType.Female;
            }
            return GenderType.Unknown;
        }

        /// <summary>
        /// Return a string representation of the gender type.
        /// </summary>
        public String GenderString
        {
            get { return Client.genderTypeToString(m_gender); }
        }

        /// <summary>
        /// Calculated age in years
        /// </summary>
        public int Age
        {
            get { return m_age; }
            private set
            {
                // The private setter is reached only from the Birthday setter.
                if (value != m_age)
                {
                    m_age = value;
                    NotifyPropertyChanged(this);
                }
            }
        }

        public String Street
        {
            get { return m_street; }
            set
            {
                // Address fields do not influence IsEmpty or IsValid, so only their own property
                // event is raised.
                if (value != m_street) {
                    m_street = value;
                    NotifyPropertyChanged(this);
                }
            }
        }

        public String Housenumber
        {
            get { return m_housenumber; }
            set
            {
                if (value != m_housenumber)
                {
                    m_housenumber = value;
                    NotifyPropertyChanged(this);
                }
            }
        }

        public String City
        {
            get { return m_city; }
            set
            {
                if (value != m_city)
                {
                    m_city = value;
                    NotifyPropertyChanged(this);
                }
            }
        }

        public String ZipCode
        {
            get { return m_zipCode; }
            set
            {
                if (value != m_zipCode)
                {
                    m_zipCode = value;
                    NotifyPropertyChanged(this);
                }
            }
        }

        #region Equality operators.
        // The following three methods and operators are used to
        // test a newly created client for equality against existing ones.

        public override int GetHashCode()
        {
            // Sums the hash codes of the three equality fields, with null and empty names both
            // contributing 0. The sum wraps on overflow in C#'s default unchecked context. Clients
            // that compare equal with == have equal fields and so equal hashes. The hash changes
            // whenever a name or the birthday changes, so a Client must not be altered while it is
            // a key in a hash-based collection.
            return (String.IsNullOrEmpty(Firstname) ? 0 : Firstname.GetHashCode()) +
                (String.IsNullOrEmpty(Lastname) ? 0 : Lastname.GetHashCode()) +
                Birthday.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A non-Client argument, including null, goes to object.Equals, which compares
            // references and so yields false here.
            if (!(obj is Client c))
            {
                return base.Equals(obj);
            }

            // Delegates to the operator so that Equals and == always agree.
            return this == c;
        }


        public static bool operator ==(Client left, Client right)
        {
            // If either object is null, treat it as a new Client.
            Client c1 = left ?? new Client();
            // As a result, null == null is true, and null compared with a freshly constructed or
            // reset Client is also true, because both have empty names and the sentinel birthday.
            Client c2 = right ?? new Client();

            // Gender, address, age and IsEditable are ignored, and names compare with ordinal,
            // case-sensitive string equality.
            return c1.Birthday == c2.Birthday &&
                c1.Firstname == c2.Firstname &&
                c1.Lastname == c2.Lastname;
        }

        public static bool operator !=(Client a, Client b)
        {
            // Defined through == so the two operators can never disagree.
            return !(a == b);
        }

        #endregion

        public override string ToString()
        {
            // ToShortDateString formats with the current culture, so the output varies with
            // regional settings.
            return
                String.Format("{0} {1} {2}", Firstname, Lastname, Birthday.ToShortDateString());
        }

        #region Initialization
        /// <summary>
        /// Constructor expects a new and empty client
        /// </summary>
        public Client()
        {
            // Before reset, the names are null and the birthday is default(DateTime), so those
            // setters see a change and assign "" and the sentinel. Gender is already 0, so its
            // setter does nothing. No handler can be attached yet, so no event reaches anyone.
            reset();
        }

        public void reset()
        {
            // Assigning through the setters makes subscribers see an event for every field that
            // changes, plus any IsEmpty or IsValid flip, and the birthday assignment recomputes
            // Age from the sentinel.
            this.Firstname = "";
            this.Lastname = "";
            this.Birthday = InvalidDateTime;
            this.Gender = GenderType.Unknown;
            this.City = "";
            this.ZipCode = "";
            this.Street = "";
            this.Housenumber = "";
            IsEditable = true;
        }

        /// <summary>
        /// other must be non-null. Fields are copied through setters, so each changed property
        /// raises its event and Age is recomputed from the copied birthday rather than copied
        /// directly.
        /// </summary>
        internal void FillWith(Client other)
        {
            Firstname = other.Firstname;
            Lastname = other.Lastname;
            Birthday = other.Birthday;
            Gender = other.Gender;
            City = other.City;
            ZipCode = other.ZipCode;
            Street = other.Street;
            Housenumber = other.Housenumber;
            IsEditable = other.IsEditable;
        }

        #endregion

        #region PropertyChanged Event

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event sender is always this, and with no subscriber the ?. makes the call do
        /// nothing.
        /// </summary>
        private void NotifyPropertyChanged(Client client, [CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        }

        #endregion
    }
}
