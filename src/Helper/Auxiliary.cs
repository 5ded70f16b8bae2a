/*
 * Static helpers that other code calls directly: time-stamped lines into the Trace listeners,
 * string reads and writes under HKEY_CURRENT_USER, random numbers, UTF-8 bytes, window positions
 * kept in the visual settings, and the screen scaling factor. The only state they share is one
 * Random instance.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace ZentralAudiometer.Helper
{
    /// <summary>
    /// Hilfsfunktionen: Protokoll, Registry, Zufallszahlen, Fensterpositionen.
    /// </summary>
    public static class Auxiliary
    {
        public enum LogEntryType { TestHeader1 }

        private static Random m_random = new Random();

        // one time-stamped line in the trace log (App adds the tracelog listener)
        public static void logprintLine(string text)
        {
            // Uses a fixed pattern and the invariant culture, so log lines look the same whatever
            // culture App selects.
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text);
        }

        public static void logprintLine(int level, string text)
        {
            logprintLine("[" + level + "] " + text);
        }

        public static void logprintLine(LogEntryType type, string text)
        {
            // Prints the enum member's name, e.g. "[TestHeader1] text".
            logprintLine("[" + type + "] " + text);
        }

        // Registry values under HKEY_CURRENT_USER; null when the key or the value is missing
        public static string GetRegistryValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                object value = (key == null) ? null : key.GetValue(name);
                // Non-string values come back through ToString, so a DWORD of 5 reads as "5".
                return (value == null) ? null : value.ToString();
            }
        }

        public static void SetRegistryValue(string subKey, string name, string value)
        {
            // Creates any missing keys along the path, so writing to a new path needs no earlier
            // existence check.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }

        public static bool IsRegistryKeyExisting(string subKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        // Zufallszahl von 0 bis n-1
        public static int GenerateRandomNumber(int n)
        {
            // Random.Next returns 0 for n = 0 and throws for negative n; for n = 6 the results run
            // from 0 to 5.
            return m_random.Next(n);
        }

        public static byte[] GetBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        // Fensterposition in VisualSettings.<name>Location merken
        public static void LocationToProperty(Window window, string name)
        {
            // Stores "left;top" with a dot as the decimal separator, e.g. "120.5;80", so the
            // German comma cannot clash with the parse below.
            Properties.VisualSettings.Default[name + "Location"] = String.Format(CultureInfo.InvariantCulture, "{0};{1}", window.Left, window.Top);
        }

        // Fenster an die gemerkte Position setzen; false, wenn keine gemerkt ist
        public static bool LocationFromProperty(Window window, string name)
        {
            string location = (string)Properties.VisualSettings.Default[name + "Location"];
            if (String.IsNullOrEmpty(location))
            {
                return false;
            }
            string[] token = location.Split(';');
            // Manual placement makes WPF use Left and Top instead of its own start position.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = double.Parse(token[0], CultureInfo.InvariantCulture);
            window.Top = double.Parse(token[1], CultureInfo.InvariantCulture);
            return true;
        }

        // WPF units per device pixel
        public static double getScalingFactor()
        {
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // A zero handle measures the screen; at 144 DPI the factor is 96 / 144 = 0.667.
                return 96.0 / graphics.DpiX;
            }
        }
    }
}
