/*
 * Decides whether the program runs licensed by reading a key and an optional encoded expiration
 * date from one registry value, checking the key through Security11, and turning the flags it
 * carries into a license type, an expiration mode and a status text that the UI binds to through
 * PropertyChanged. InitializeFromRegistry must run first, because it sets the registry path that
 * every save writes to. Assigning a new LicenseKey stores it, starts a fresh time window when a
 * time flag is set, and checks the date again. The date check compares the remaining days with the
 * count kept in Settings.Default.RemainingDays and with the day the window began, so moving the
 * clock back makes it fail. The setters are chained: LicensedFlags copies into UserFlags, which
 * rebuilds UserString, and it also sets ExpirationMode.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Security.Cryptography;

using ZentralAudiometer.Helper;
using ZentralAudiometer.Properties;

namespace ZentralAudiometer.License
{
    public class LicenseManager : INotifyPropertyChanged
    {
        public enum Type
        {
            Unlicensed    = 0,
            FullLicense   = 0x0002
        };

        public bool IsFullLicense
        {
            get { return m_licenseType == Type.FullLicense; }
        }

        /// <summary>
        /// With only two Type values this equals IsFullLicense, but setLicenseType can store any
        /// value, and any value other than Unlicensed counts as valid.
        /// </summary>
        public bool IsLicenseValid
        {
            get { return m_licenseType != Type.Unlicensed; }
        }

        /// <summary>
        /// Bits 0x0001 to 0x4000 are generic feature flags and bits 0x8000 to 0x80000 select a time
        /// window; TimeUnlimited is the absence of every time bit, not a bit of its own.
        /// </summary>
        public enum Flags
        {
            TimeUnlimited = 0x0000,
            Flag_01       = 0x0001,
            Flag_02       = 0x0002,
            Flag_03       = 0x0004,
            Flag_04       = 0x0008,
            Flag_05       = 0x0010,
            Flag_06       = 0x0020,
            Flag_07       = 0x0040,
            Flag_08       = 0x0080,
            Flag_09       = 0x0100,
            Flag_10       = 0x0200,
            Flag_11       = 0x0400,
            Flag_12       = 0x0800,
            Flag_13       = 0x1000,
            Flag_14       = 0x2000,
            Flag_15       = 0x4000,
            Time030       = 0x8000,
            Time060       = 0x10000,
            Time090       = 0x20000,
            Time180       = 0x40000,
            Time360       = 0x80000,
            FlagMax       = 0xE1780
        }

        /// <summary>
        /// These are static but set by the instance constructor, so all instances share them and
        /// the last constructed instance decides their values.
        /// </summary>
        static string Prefix;
        public static string ProgramName;
        public static string ProgramVersion;

        private Flags m_flagsLicensed;
        private Flags m_flagsUser;
        private Type  m_licenseType;
        /// <summary>
        /// Holds at most one time flag, or TimeUnlimited; getMaximalDayLimit and
        /// IsTimeLimitedLicense read it.
        /// </summary>
        private Flags m_expirationMode;
        /// <summary>
        /// Only written at the end of checkExpirationDate's date checks; the early return for
        /// unlimited licenses leaves it unchanged.
        /// </summary>
        private bool  m_expirationDateIsOK;

        private string m_licenseKey      = "";
        private string m_userString      = "";
        private string m_registryPath    = "";
        private DateTime m_expirationDate = new DateTime();
        private string m_statusString    = "";

        public LicenseManager(string programName, string programVersion, string prefix)
        {
            Prefix         = prefix;
            ProgramName    = programName;
            ProgramVersion = programVersion;
        }

        private bool isEqualBase(string license)
        {
            return Security11.IsEqualBase(license);
        }

        private string getSecurityUserString(Flags flag)
        {
            return Security11.CreateBaseString((int)flag);
        }

        /// <summary>
        /// The int from Security11 is cast to Flags as is, so bits outside the named members
        /// survive in LicensedFlags.
        /// </summary>
        private Flags getDataFromCode(string license)
        {
            int flag = Security11.GetDataFromCode(license);
            return (Flags)flag;
        }

        public string UserString
        {
            get { return m_userString; }
            private set
            {
                if (value != m_userString)
                {
                    m_userString = value;
                    NotifyPropertyChanged("UserString");
                }
            }
        }

        public Flags LicensedFlags
        {
            get { return m_flagsLicensed; }
            set
            {
                if (value != m_flagsLicensed)
                {
                    m_flagsLicensed = value;
                    NotifyPropertyChanged("LicensedFlags");
                    // Copying into UserFlags triggers updateUserString through that setter, so
                    // UserString follows every change of licensed flags.
                    UserFlags = LicensedFlags;
                    // Must run whenever the flags change, because the later expiration checks read
                    // ExpirationMode rather than the flags themselves.
                    extractExpirationModeFromFlags(m_flagsLicensed);
                }
            }
        }

        public Flags UserFlags
        {
            get { return m_flagsUser; }
            set
            {
                if (value != m_flagsUser)
                {
                    m_flagsUser = value;
                    NotifyPropertyChanged("UserFlags");
                    updateUserString();
                }
            }
        }

        public Flags ExpirationMode
        {
            get { return m_expirationMode; }
            private set
            {
                if (value != m_expirationMode)
                {
                    m_expirationMode = value;
                    NotifyPropertyChanged("ExpirationMode");
                }
            }
        }

        private void updateUserString()
        {
            Auxiliary.logprintLine("updateUserString(): " + m_flagsUser);
            // Uses App.Version rather than the ProgramVersion passed to the constructor; the part
            // after the dash comes from Security11 for the current user flags.
            UserString = Prefix + App.Version + "-" + getSecurityUserString(m_flagsUser);
        }

        //--------------------------------------------------------------------------

        public void InitializeFromRegistry(string registryPath)
        {
            // The path is kept because saveBasicLicense, saveExpirationDate and
            // deleteExpirationDate all write back to it.
            m_registryPath = registryPath;

            string licenseKeyWithDate = Auxiliary.GetRegistryValue(m_registryPath, "License");

            string licenseKey = "";
            if (!String.IsNullOrEmpty(licenseKeyWithDate))
            {
                string[] splitter = new string[] { "---" };
                // The stored value is either the key alone or the key, the separator "---", and
                // the encoded date; an empty or missing value leaves licenseKey empty and
                // m_expirationDate at its default.
                string[] words = licenseKeyWithDate.Split(splitter, StringSplitOptions.None);
                licenseKey = words[0];
                if (words.Length >= 2)
                {
                    // Lizenzschlüssel zum Datum decodieren
                    try
                    {
                        // decodeDate throws on a string shorter than 12 characters, on a checksum
                        // mismatch, or on ticks outside DateTime's range; all of these land in the
                        // catch below.
                        m_expirationDate = decodeDate(words[1]);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(LicenseResource.S0005,
                                        LicenseResource.S0006,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Error);
                        // Clears both the property and the local copy, so the key check below
                        // fails and the registry value is rewritten without a date.
                        LicenseKey = licenseKey = "";
                        saveBasicLicense();
                    }
                }
            }

            //--- check license key ----

            if (isEqualBase(licenseKey))
            {
                // license is correct
                m_licenseKey = licenseKey;
                // Setting LicensedFlags already sets ExpirationMode, so checkExpirationDate below
                // sees the right time window.
                LicensedFlags = getDataFromCode(licenseKey);
                extractExpirationModeFromFlags(LicensedFlags);
                // we don't create the UserString, because we use the licensed flags as the user flags
                m_licenseType = Type.FullLicense;
            }
            else
            {
                // program is NOT licensed
                // we don't delete the empty m_licenseKey
                LicensedFlags  = 0;
                m_licenseType  = Type.Unlicensed;
            }

            //--- check time limit ----
            if (!checkExpirationDate())
            {
                // Runs after the key check on purpose: a valid key with a failed or expired window
                // still ends up Unlicensed.
                m_licenseType = Type.Unlicensed;
            }

            // Nachsehen welchen Status die Lizenz zur Zeit hat
            setStatusString();
            updateUserString();
        }

        public DateTime decodeDate(string code)
        {
            // Expects the layout produced by encodeDate: 12 characters of date code followed by
            // the checksum, each padded on the left with 'X'.
            string codeOf64 = code.Substring(0, 12);
            string checksum = code.Substring(12);

            // unnötige Buchstaben des XCODEs entfernen
            int i;
            // Strips only leading 'X' padding; the loop stops at the first other character.
            for (i = 0; i < checksum.Length; i++)
            {
                if (checksum[i] != 'X')
                    break;
            }
            checksum = checksum.Substring(i);

            // unnötige Buchstaben des XCODEs entfernen
            for (i = 0; i < codeOf64.Length; i++)
            {
                if (codeOf64[i] != 'X')
                    break;
            }
            codeOf64 = codeOf64.Substring(i);

            // Checksumme aus String ermitteln
            UInt16 checksium1;
            // The decoded checksum is cut to 16 bits to match the ushort returned by
            // CRC.CRC16S_ushort.
            checksium1 = (UInt16)Convert32.convertFrom32(checksum);

            // zu testenden String in Array von Bytes umwandeln
            byte[] testBytes = Auxiliary.GetBytes(codeOf64);

            // Checksumme für testBytes-Byte in UInt16 berechnen
            UInt16 checksum2;
            checksum2 = CRC.CRC16S_ushort(testBytes);

            // prüfen ob die zwei Checksummen übereinstimmen, wenn nicht wurden die Daten verfälscht
            if (checksium1 != checksum2)
                throw (new Exception("Checksum error"));

            // The code holds the raw Ticks of the date, so the DateTime is rebuilt exactly as it
            // was encoded, including its time of day.
            long ticks = Convert32.convertFrom32(codeOf64);
            DateTime date = new DateTime(ticks);
            return date;
        }

        public string encodeDate(DateTime date)
        {
            long ticks = date.Ticks;

            // Works on the date's Ticks, the inverse of the conversion in decodeDate.
            string codeOf64 = Convert32.convertInto32(ticks);

            // einen byte Array vom kompletten XCODE erstellen (ohne Checksummen)
            byte[] actBytes = Auxiliary.GetBytes(codeOf64);

            // CRC Checksumme aus diesem Array berechnen
            ushort checksum = CRC.CRC16S_ushort(actBytes);

            // Checksumme auf XCODEstring konvertieren
            string checksum2 = Convert32.convertInto32(checksum);

            // Checksumme links mit X auffüllen
            int dif = 4 - checksum2.Length;
            // Pads the checksum to 4 characters; longer results are left as they are, since dif is
            // then negative and the loop does not run.
            for (int ii = 0; ii < dif; ii++)
            {
                checksum2 = checksum2.Insert(0, "X");
            }

            //Auffüllen des XCODEs links mit X 
            dif = 12 - codeOf64.Length;
            // Pads the date code to 12 characters so decodeDate can split at a fixed position.
            for (int ii = 0; ii < dif; ii++)
            {
                codeOf64 = codeOf64.Insert(0, "X");
            }

            string codeWithChecksum = string.Format("{0}{1}", codeOf64, checksum2);
            return codeWithChecksum;
        }

        private void saveBasicLicense()
        {
            // Writes the key without any date part, which replaces a stored date.
            Auxiliary.SetRegistryValue(m_registryPath, "License", LicenseKey);
        }

        private void saveExpirationDate(DateTime date)
        {
            m_expirationDate = date;
            string dateWithChecksum = encodeDate(m_expirationDate);
            // Writes the same format that InitializeFromRegistry splits: key, "---", then 16
            // characters when both parts fit their padding.
            Auxiliary.SetRegistryValue(m_registryPath, "License", LicenseKey + "---" + dateWithChecksum);
        }

        private void deleteExpirationDate()
        {
            m_expirationDate = new DateTime();
            Auxiliary.SetRegistryValue(m_registryPath, "License", LicenseKey);
        }

        private void setStatusString()
        {
            if (!IsLicenseValid)
            {
                StatusString = LicenseResource.S0001;
            }
            else if (IsLicenseValid)
            {
                // Compares against TimeUnlimited, the zero value of Flags.
                if (ExpirationMode == 0)
                {
                    StatusString = LicenseResource.S0003;
                }
                else
                {
                    StatusString = String.Format(LicenseResource.S0004,
                                                 getRemainingDays(),
                                                 m_expirationDate.ToShortDateString());
                }
            }
            else
            {
                StatusString = "???";
            }
        }

        //---------------------------------------------------------------------

        public string LicenseKey
        {
            get { return m_licenseKey; }
            set
            {
                // An unchanged key returns early, so assigning the same key again does not restart
                // the time window.
                if (m_licenseKey == value)
                {
                    return;
                }
                m_licenseKey = value;
                NotifyPropertyChanged("LicenseKey");
                // An invalid key is still stored in memory and raises a notification, but it is
                // not saved and the license type stays as it was.
                if (isEqualBase(value))
                {
                    //Lizenz ist ok
                    LicensedFlags = getDataFromCode(value);

                    // create new expiration date
                    setLicenseType(Type.FullLicense);
                    updateUserString();
                    saveBasicLicense();
                    // Has to follow saveBasicLicense, because it overwrites the same registry
                    // value, either with the date appended or with the key alone.
                    createAndSaveExpirationDate();
                    setStatusString();
                }
            }
        }

        public Type getLicenseType()
        {
            return m_licenseType;
        }

        public void setLicenseType(Type type)
        {
            m_licenseType = type;
        }

        public bool IsTimeLimitedLicense
        {
            get { return ExpirationMode != 0; }
        }

        /// <summary>
        /// The checks run from the shortest to the longest window and each match overwrites the
        /// last one, so the largest time bit set wins; for example Time030 together with Time090
        /// gives Time090.
        /// </summary>
        private void extractExpirationModeFromFlags(Flags flag)
        {
            // default
            ExpirationMode = Flags.TimeUnlimited;

            // one of the expiration flags has to be set
            if ((flag & Flags.Time030) == Flags.Time030)
            {
                ExpirationMode = Flags.Time030;
            }

            if ((flag & Flags.Time060) == Flags.Time060)
            {
                ExpirationMode = Flags.Time060;
            }

            if ((flag & Flags.Time090) == Flags.Time090)
            {
                ExpirationMode = Flags.Time090;
            }

            if ((flag & Flags.Time180) == Flags.Time180)
            {
                ExpirationMode = Flags.Time180;
            }

            if ((flag & Flags.Time360) == Flags.Time360)
            {
                ExpirationMode = Flags.Time360;
            }
        }

        public bool checkExpirationDate()
        {
            // Zeitlimitierung gesetzt?
            if (!IsTimeLimitedLicense)
            {
                Auxiliary.logprintLine("Lizenzmanager: No time limit");
                return true;
            }

            bool ret = true;
            try
            {
                // compute the expiration day
                DateTime today = DateTime.Now;
                // createAndSaveExpirationDate sets the expiration to the start time plus limit
                // plus 1 days, so subtracting limit plus 1 gives back the day the window started;
                // for example, with Time030 the result is the expiration date minus 31 days.
                int d = -getMaximalDayLimit() - 1;
                DateTime lastLicenseDay = m_expirationDate.AddDays(d);
                // Brings the time down to midnight, so the check below allows any time on the
                // starting day itself.
                lastLicenseDay = lastLicenseDay.AddHours(-lastLicenseDay.Hour);
                lastLicenseDay = lastLicenseDay.AddMinutes(-lastLicenseDay.Minute);
                lastLicenseDay = lastLicenseDay.AddSeconds(-lastLicenseDay.Second);
                lastLicenseDay = lastLicenseDay.AddMilliseconds(-lastLicenseDay.Millisecond);

                int days = getRemainingDays();
                int lastTimeDays = Settings.Default.RemainingDays;

                // DEBUG output
                Auxiliary.logprintLine("Lizenzmanager: licensing day : " + lastLicenseDay);
                Auxiliary.logprintLine("Lizenzmanager: today         : " + today);
                Auxiliary.logprintLine("Lizenzmanager: expiration day: " + m_expirationDate + " ("+getMaximalDayLimit() + " days)");
                Auxiliary.logprintLine("Lizenzmanager: remaining days last time : " + lastTimeDays);
                Auxiliary.logprintLine("Lizenzmanager: remaining days now       : " + days);

                // The time counter has expired
                if (days <= 0)
                {
                    // getRemainingDays truncates toward zero, so a date less than one day past
                    // expiration also gives 0 and fails here.
                    ret = false;
                }

                // The user changed the time counter
                if (days > lastTimeDays)
                {
                    // The remaining days can only shrink as time passes; a larger value than the
                    // one stored last time means the clock now reads earlier than it did then.
                    ret = false;
                }

                // The computer time has been set back
                if (today < lastLicenseDay)
                {
                    ret = false;
                }

                // Store remaining time
                if (ret)
                {
                    // The stored count is only updated on success, so a failed check keeps the old
                    // reference value.
                    Settings.Default.RemainingDays = getRemainingDays();
                }
            }
            catch (Exception)
            {
                // Any exception, for example from date arithmetic, counts as an expired license.
                ret = false;
            }
            Auxiliary.logprintLine("License: checkExpirationDate returns: " + (ret ? "ok" : "NOT OK"));
            m_expirationDateIsOK = ret;

            return ret;
        }

        private bool createAndSaveExpirationDate()
        {
            if (IsTimeLimitedLicense)
            {
                DateTime date = DateTime.Now;
                // With Time030 the expiration is set 31 days ahead; because DateTime.Now is read
                // again inside getRemainingDays, TotalDays comes out just under 31 and 30 is
                // stored as RemainingDays.
                date = date.AddDays(getMaximalDayLimit() + 1);
                saveExpirationDate(date);
                Settings.Default.RemainingDays = getRemainingDays();
            }
            else  
            {
                deleteExpirationDate();
                // Zero is harmless for unlimited licenses, because checkExpirationDate returns
                // before it reads this setting.
                Settings.Default.RemainingDays = 0;
            }
            // Rechecks at once, so m_expirationDateIsOK and the return value reflect the window
            // that was just written.
            return checkExpirationDate();
        }

        public int getRemainingDays()
        {
            // The cast truncates the fraction: 30.6 days gives 30, and -0.4 days gives 0.
            int days = (int)(new TimeSpan(m_expirationDate.Ticks - DateTime.Now.Ticks).TotalDays);
            return days;
        }

        public int getMaximalDayLimit()
        {
            // Any value without exactly one time flag, including TimeUnlimited, gives 0.
            switch (m_expirationMode)
            {
                case Flags.Time030: return 30;
                case Flags.Time060: return 60;
                case Flags.Time090: return 90;
                case Flags.Time180: return 180;
                case Flags.Time360: return 360;
            }
            return 0;
        }

        public bool isTimeLimitOk()
        {
            // Holds the result of the last checkExpirationDate call that got past the
            // unlimited-license return; it stays false until then.
            return m_expirationDateIsOK;
        }

        //------------------------------------------------------
        public string StatusString
        {
            get { return m_statusString; }
            set
            {
                if (m_statusString != value)
                {
                    m_statusString = value;
                    NotifyPropertyChanged("StatusString");
                }
            }
        }

        //----------------------------------------
        // Property binding
        //----------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Returns without doing anything when no handler is subscribed; callers pass the
            // property name explicitly, so the CallerMemberName default is not used.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
