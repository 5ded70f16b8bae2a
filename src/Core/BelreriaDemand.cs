/*
 * Collects commands for the external Belreria.exe as ini-style sections in memory, one section for
 * each addCommand_ call, and hands them over together in execute(). execute() writes a [Demand]
 * section with the language, followed by the collected lines, into a time-stamped text file in the
 * service directory named in the registry. It then starts Belreria.exe from the registered install
 * directory with that file as its only argument and waits for it to exit. A nonzero exit code
 * becomes an exception, which is how callers learn that a demand failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

using ZentralAudiometer.Helper;

namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Auftrag an Belreria: sammelt Kommandos, schreibt sie als Demand-Datei in das Service-Verzeichnis
    /// und laesst Belreria.exe sie ausfuehren.
    /// </summary>
    public class BelreriaDemand
    {
        private const int _logLevel = 11;

        /// <summary>
        /// Both registry values this class reads, ServiceDirectory and InstallDirectory, come from
        /// this one key.
        /// </summary>
        private const string RegistrySubKey = @"Software\Normefen\Belreria\CurrentVersion";

        /// Sprache der Demand-Datei und der Ergebnis-XML (wird von App beim Start gesetzt)
        public static string m_langID = "de-DE";

        /// Zeilen der Kommando-Abschnitte
        private List<string> m_lines = new List<string>();

        /// <summary>
        /// The value is read from the registry on every access and is not cached; execute() appends
        /// a backslash and the file name to it.
        /// </summary>
        public static string ServiceDirectory
        {
            get { return Auxiliary.GetRegistryValue(RegistrySubKey, "ServiceDirectory"); }
        }

        public static string getResource(string name)
        {
            return BelreriaDemandResource.ResourceManager.GetString(name, BelreriaDemandResource.Culture);
        }

        #region Kommandos

        public void addCommand_ExportClientList(string file)
        {
            addSection("ExportClientList", "File", file);
        }

        public void addCommand_ExportSalutation(string file)
        {
            addSection("ExportSalutation", "File", file);
        }

        /// <summary>
        /// Each of the six texts becomes one key=value line, so a text must not contain a line
        /// break, which would split it across lines.
        /// </summary>
        public void addCommand_ImportSalutation(CentralAudiometerSettings settings)
        {
            addSection("ImportSalutation",
                       "SalutationAddressMale", settings.SalutationAddressMale,
                       "SalutationAddressFemale", settings.SalutationAddressFemale,
                       "SalutationAddressChild", settings.SalutationAddressChild,
                       "SalutationLetterMale", settings.SalutationLetterMale,
                       "SalutationLetterFemale", settings.SalutationLetterFemale,
                       "SalutationLetterChild", settings.SalutationLetterChild);
        }

        public void addCommand_ImportLogo(CentralAudiometerSettings settings)
        {
            addPictureSection("ImportLogo", settings.LogoFilename, settings.LogoLeft, settings.LogoWidth, settings.LogoHeight);
        }

        public void addCommand_ImportSignature(CentralAudiometerSettings settings)
        {
            addPictureSection("ImportSignature", settings.SignatureFilename, settings.SignatureLeft, settings.SignatureWidth, settings.SignatureHeight);
        }

        public void addCommand_ExportPicture(string tag, string directory, string file)
        {
            addSection("ExportPicture", "Tag", tag, "Directory", directory, "File", file);
        }

        public void addCommand_Import(string xmlFile)
        {
            addSection("Import", "File", xmlFile);
        }

        /// <summary>
        /// The birthday and gender are formatted with the invariant culture, so the file is the
        /// same under any regional setting; for example, 3 March 1950 becomes 03.03.1950, and the
        /// gender is written as the enum's integer value.
        /// </summary>
        public void addCommand_CreateAutoReportAndExport(Client client, string form, string templateID, string file)
        {
            addSection("CreateAutoReportAndExport",
                       "Firstname", client.Firstname,
                       "Lastname", client.Lastname,
                       "Birthday", client.Birthday.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture),
                       "Gender", ((int)client.Gender).ToString(CultureInfo.InvariantCulture),
                       "Form", form,
                       "TemplateID", templateID,
                       "File", file);
        }

        /// <summary>
        /// The numbers use the invariant culture, so a width of 12.5 is written as 12.5 even where
        /// the user's culture would give 12,5.
        /// </summary>
        private void addPictureSection(string section, string pictureFilename, double left, double width, double height)
        {
            addSection(section,
                       "PictureFilename", pictureFilename,
                       "Left", left.ToString(CultureInfo.InvariantCulture),
                       "Width", width.ToString(CultureInfo.InvariantCulture),
                       "Height", height.ToString(CultureInfo.InvariantCulture));
        }

        /// Abschnitt "[section]" mit den Zeilen key=value (keysAndValues: Schluessel, Wert, Schluessel, Wert, ...)
        private void addSection(string section, params string[] keysAndValues)
        {
            // keysAndValues must hold an even count: the loop reads ix as the key and ix+1 as its
            // value, so an odd count throws IndexOutOfRangeException on the last key.
            m_lines.Add("[" + section + "]");
            for (int ix = 0; ix < keysAndValues.Length; ix += 2)
            {
                m_lines.Add(keysAndValues[ix] + "=" + keysAndValues[ix + 1]);
            }
        }

        #endregion

        /// <summary>
        /// Schreibt die Demand-Datei und laesst Belreria sie ausfuehren; ohne Kommandos geschieht nichts.
        /// </summary>
        public void execute()
        {
            if (m_lines.Count == 0)
            {
                Auxiliary.logprintLine(_logLevel, "BelreriaDemand.execute: no commands");
                return;
            }

            string fileName = ServiceDirectory + @"\Demand-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".txt";

            var text = new StringBuilder();
            text.AppendLine("[Demand]");
            // The language comes from the static m_langID, so all instances share it, and it is
            // read at the moment of writing rather than when the commands were added.
            text.AppendLine("Language=" + m_langID);
            foreach (string line in m_lines)
            {
                text.AppendLine(line);
            }
            File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(false));

            string belreria = Auxiliary.GetRegistryValue(RegistrySubKey, "InstallDirectory") + @"\Belreria.exe";
            Auxiliary.logprintLine(_logLevel, "BelreriaDemand.execute: " + belreria + " \"" + fileName + "\"");

            // Quoting the path keeps a service directory that contains spaces together as a single
            // argument.
            var startInfo = new ProcessStartInfo(belreria, "\"" + fileName + "\"");
            startInfo.UseShellExecute = false;
            // CreateNoWindow only takes effect when UseShellExecute is false, so both settings are
            // needed to start Belreria.exe without a console window.
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                // WaitForExit has no timeout here, so the calling thread blocks for as long as
                // Belreria.exe runs.
                process.WaitForExit();
                Auxiliary.logprintLine(_logLevel, "BelreriaDemand.execute: exit code " + process.ExitCode);
                if (process.ExitCode != 0)
                {
                    // The demand file is deleted neither on success nor on failure; its name in
                    // the message lets the failed demand be found.
                    throw new Exception("Belreria could not carry out the demand " + fileName + " (exit code " + process.ExitCode + ")");
                }
            }
        }
    }
}
