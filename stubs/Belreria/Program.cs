// Stand-in for Belreria, the maker's separate client database and report program, which is not part of
// this project. It is a plain stand-in so that the project's own code (ZentralAudiometer.Core.BelreriaDemand
// and its callers) runs against it:
//   Belreria.exe                 registers it (registry values, service, log and data folders)
//   Belreria.exe <demand file>   carries out the demand's commands in order; exit code 0, or 1 on an error
// It keeps its data as plain files in <folder>\data and writes a plain text document as the report.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Belreria
{
    public static class Program
    {
        const string BelreriaKey = @"Software\Normefen\Belreria\CurrentVersion";
        const string CustomerKey = @"Software\NormeFen\Kundendaten";

        static readonly string[] CustomerValues = { "Name", "Mail", "Telefon", "Fax", "Organisation", "Strasse", "PLZ", "Stadt" };
        static readonly string[] SalutationNames = { "SalutationAddressMale", "SalutationAddressFemale", "SalutationAddressChild",
                                                     "SalutationLetterMale", "SalutationLetterFemale", "SalutationLetterChild" };
        static readonly string[] PictureKeys = { "Left", "Height", "Width", "PictureFilename" };

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        static string m_dataDirectory;
        static TextWriter m_out;
        // results files imported by the running demand: "<dataset name>: <number of answers> answers (<file>)"
        static List<string> m_imported = new List<string>();

        public static int Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            if (args.Length == 0)
            {
                Register(folder);
                return 0;
            }

            string logDirectory = Path.Combine(folder, "log");
            Directory.CreateDirectory(logDirectory);
            using (m_out = new StreamWriter(Path.Combine(logDirectory, "system_out.log"), true, Utf8))
            using (var err = new StreamWriter(Path.Combine(logDirectory, "system_err.log"), true, Utf8))
            {
                try
                {
                    m_dataDirectory = Path.Combine(folder, "data");
                    Directory.CreateDirectory(m_dataDirectory);
                    Log("demand " + args[0]);
                    foreach (var section in ReadSections(args[0]))
                    {
                        Log("[" + section.Key + "]");
                        Execute(section.Key, section.Value);
                    }
                    Log("done");
                    return 0;
                }
                catch (Exception e)
                {
                    Log("failed: " + e.Message);
                    err.WriteLine(DateTime.Now.ToString("s", Inv) + " " + args[0] + ": " + e);
                    return 1;
                }
            }
        }

        static void Log(string text)
        {
            m_out.WriteLine(DateTime.Now.ToString("s", Inv) + " " + text);
        }

        #region registry

        static void Register(string folder)
        {
            string service = Path.Combine(folder, "service");
            string log = Path.Combine(folder, "log");
            Directory.CreateDirectory(service);
            Directory.CreateDirectory(log);
            SetRegistryValue(BelreriaKey, "InstallDirectory", folder);
            SetRegistryValue(BelreriaKey, "ServiceDirectory", service);
            SetRegistryValue(BelreriaKey, "ErrorLogDirectory", log);
            foreach (string name in CustomerValues)
            {
                if (GetRegistryValue(CustomerKey, name) == null)
                    SetRegistryValue(CustomerKey, name, "");
            }
            if (GetRegistryValue(CustomerKey, "PictureChangeDateTime") == null)
                SetPictureChangeDateTime();
        }

        static void SetPictureChangeDateTime()
        {
            SetRegistryValue(CustomerKey, "PictureChangeDateTime", DateTime.Now.ToString("s", Inv));
        }

        static string GetRegistryValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                object value = (key == null) ? null : key.GetValue(name);
                return (value == null) ? null : value.ToString();
            }
        }

        static void SetRegistryValue(string subKey, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }

        #endregion

        #region demand

        // the sections of an ini-like file, in order: [Name] followed by Key=Value lines
        static List<KeyValuePair<string, Dictionary<string, string>>> ReadSections(string file)
        {
            var sections = new List<KeyValuePair<string, Dictionary<string, string>>>();
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    sections.Add(new KeyValuePair<string, Dictionary<string, string>>(line.Substring(1, line.Length - 2), new Dictionary<string, string>()));
                }
                else if (line.Contains("="))
                {
                    int idx = line.IndexOf('=');
                    sections[sections.Count - 1].Value[line.Substring(0, idx)] = line.Substring(idx + 1);
                }
            }
            return sections;
        }

        static void Execute(string command, Dictionary<string, string> keys)
        {
            switch (command)
            {
                case "Demand":
                    Log("language " + keys["Language"]);
                    break;
                case "ExportClientList":
                    ExportClientList(keys["File"]);
                    break;
                case "ExportSalutation":
                    ExportSalutation(keys["File"]);
                    break;
                case "ImportSalutation":
                    WriteKeys(DataFile("Salutation.txt"), SalutationNames, keys);
                    break;
                case "ImportLogo":
                    ImportPicture("Logo", keys);
                    break;
                case "ImportSignature":
                    ImportPicture("Signature", keys);
                    break;
                case "ExportPicture":
                    ExportPicture(keys["Tag"], keys["File"]);
                    break;
                case "Import":
                    Import(keys["File"]);
                    break;
                case "CreateAutoReportAndExport":
                    CreateAutoReportAndExport(keys);
                    break;
                default:
                    throw new Exception("unknown command [" + command + "]");
            }
        }

        static string DataFile(string name)
        {
            return Path.Combine(m_dataDirectory, name);
        }

        static Dictionary<string, string> ReadKeys(string file)
        {
            var keys = new Dictionary<string, string>();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int idx = line.IndexOf('=');
                    keys[line.Substring(0, idx)] = line.Substring(idx + 1);
                }
            }
            return keys;
        }

        static void WriteKeys(string file, string[] names, Dictionary<string, string> keys)
        {
            File.WriteAllLines(file, names.Select(name => name + "=" + keys[name]), Utf8);
        }

        #endregion

        #region clients

        // client list in data\Clients.txt, one client a line: Firstname, Lastname, Birthday (dd.MM.yyyy), Gender, tab separated
        static List<string[]> ReadClients()
        {
            string file = DataFile("Clients.txt");
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8).Select(line => line.Split('\t')).ToList() : new List<string[]>();
        }

        static void Import(string file)
        {
            XElement root = XDocument.Load(file).Root;
            XElement header = root.Element("Header");
            string firstname = (string)header.Attribute("christianname") ?? "";
            string lastname = (string)header.Attribute("surname") ?? "";
            string birthday = DateTime.ParseExact((string)header.Attribute("birthdate"), "dd.MM.yyyy", Inv).ToString("dd.MM.yyyy", Inv);
            string sex = (string)header.Attribute("sex");
            int gender = (sex == "male") ? 1 : (sex == "female") ? 2 : 0;

            var clients = ReadClients();
            if (!clients.Any(c => c[0] == firstname && c[1] == lastname && c[2] == birthday))
            {
                File.AppendAllText(DataFile("Clients.txt"), firstname + "\t" + lastname + "\t" + birthday + "\t" + gender + Environment.NewLine, Utf8);
                Log("new client " + firstname + " " + lastname + " " + birthday);
            }

            int answers = root.Descendants("ResultItem").Count();
            m_imported.Add(root.Name.LocalName + ": " + answers + " answers (" + file + ")");
            Log("imported " + m_imported[m_imported.Count - 1]);
        }

        static void ExportClientList(string file)
        {
            var clients = ReadClients();
            var lines = new List<string> { "[PersonList]", "Size=" + clients.Count };
            foreach (string[] c in clients)
            {
                lines.Add("[Client]");
                lines.Add("Firstname=" + c[0]);
                lines.Add("Lastname=" + c[1]);
                lines.Add("Birthday=" + c[2]);
                lines.Add("Gender=" + c[3]);
            }
            File.WriteAllLines(file, lines, Utf8);
            Log(clients.Count + " clients written to " + file);
        }

        #endregion

        #region salutation, pictures

        static void ExportSalutation(string file)
        {
            var keys = ReadKeys(DataFile("Salutation.txt"));
            File.WriteAllLines(file, SalutationNames.Select(name => name + "=" + (keys.ContainsKey(name) ? keys[name] : "")), Utf8);
        }

        // picture section in data\<tag>.txt; numbers in invariant culture
        static void ImportPicture(string tag, Dictionary<string, string> keys)
        {
            var picture = new Dictionary<string, string>();
            picture["PictureFilename"] = keys["PictureFilename"];
            foreach (string name in new[] { "Left", "Height", "Width" })
            {
                picture[name] = double.Parse(keys[name], Inv).ToString(Inv);
            }
            WriteKeys(DataFile(tag + ".txt"), PictureKeys, picture);
            SetPictureChangeDateTime();
        }

        static void ExportPicture(string tag, string file)
        {
            var picture = ReadKeys(DataFile(tag + ".txt"));
            var lines = new List<string> { "[" + tag + "Settings]" };
            foreach (string name in PictureKeys)
            {
                lines.Add(name + "=" + (picture.ContainsKey(name) ? picture[name] : (name == "PictureFilename") ? "" : "0"));
            }
            File.WriteAllLines(file, lines, Utf8);
        }

        #endregion

        #region report

        // plain text document (UTF-8 with byte order mark, so that a word processor recognises it)
        static void CreateAutoReportAndExport(Dictionary<string, string> keys)
        {
            var lines = new List<string>
            {
                "Report (Belreria stand-in)",
                "",
                "Client: " + keys["Firstname"] + " " + keys["Lastname"] + ", born " + keys["Birthday"] + ", gender " + keys["Gender"],
                "Form: " + keys["Form"],
                "Template: " + keys["TemplateID"],
                "",
                "Results:"
            };
            lines.AddRange(m_imported.Select(item => "  " + item));
            File.WriteAllLines(keys["File"], lines, Encoding.UTF8);
            Log("report written to " + keys["File"]);
        }

        #endregion
    }
}
