/*
 * Writes one finished test run to an XML file at the given path. createResultFile opens the writer
 * and keeps it in m_writer, and the private helpers append to it in order: the root element with
 * start-time attributes, a Header with client data, a setup element for the test type, and a
 * ResultItemList. The helpers work only while that writer is open inside createResultFile's using
 * block, and their order fixes the order of the root's children. The test type picks both the root
 * tag and the setup writer, and any type other than the three handled throws
 * NotImplementedException.
 */
using ZentralAudiometer.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;


namespace ZentralAudiometer.Helper
{
	/// <summary>
	/// Holds no state between calls except m_writer, which is replaced on every createResultFile
	/// call.
	/// </summary>
	class XMLWriter
	{
		/// <summary>
		/// Set by createResultFile and used by every private write method, so those methods are
		/// valid only during that call; after the using block it refers to a disposed writer.
		/// </summary>
		XmlWriter m_writer;


		/// <summary>
		/// Creates a XML resultfile.
		/// The resultfile contains all results of the current running test
		/// </summary>
		public void createResultFile(string fullFilePath,
									 CentralAudiometerTest.TestType type,
									 CentralAudiometerSetup setup,
									 Client client,
									 List<ResultItem> results)
		{
			// init writer
			XmlWriterSettings settings = new XmlWriterSettings();
			// Tab indentation and a UTF-8 encoding without byte order mark shape the file layout;
			// they do not change the XML content.
			settings.Indent = true;
			settings.IndentChars = ("\t");
			settings.Encoding = new UTF8Encoding(false);
			// XmlWriter.Create creates or overwrites the file here. If any later step throws, the
			// using block still disposes the writer, and the file written so far stays on disk.
			using (m_writer = XmlWriter.Create(fullFilePath, settings))
			{
				// write head
				m_writer.WriteStartDocument();

				// write test type
				string tag = "";
				// The root tag depends only on the test type; writeSetup repeats the same
				// three-way choice for the setup element.
				switch (type)
				{
					case CentralAudiometerTest.TestType.OrderAuditiv: tag = "BrainboyAuditivDataset"; break;
					case CentralAudiometerTest.TestType.Pitch: tag = "SoundboyDataset"; break;
					case CentralAudiometerTest.TestType.Sequence: tag = "TrioboyDataset"; break;
					// Reached after WriteStartDocument, so an unsupported type leaves a file with
					// only the XML declaration.
					default: throw new NotImplementedException();
				}

				// write start tag
				m_writer.WriteStartElement(tag);
				// The start time is read once per attribute. Only year, month, hour, day and
				// second are written here; the full timestamp appears in the Header's
				// creationdate.
				m_writer.WriteAttributeString("time_year", setup.getStartTestTime().Year.ToString());
				m_writer.WriteAttributeString("time_month", setup.getStartTestTime().Month.ToString());
				m_writer.WriteAttributeString("time_hour", setup.getStartTestTime().Hour.ToString());
				m_writer.WriteAttributeString("time_day", setup.getStartTestTime().Day.ToString());
				m_writer.WriteAttributeString("time_sec", setup.getStartTestTime().Second.ToString());

				// write the specific type of test
				writeHeader(type, client, setup.getStartTestTime());
				// Must come after writeHeader and before writeResultList, because they all write
				// children of the still-open root element in document order.
				writeSetup(type, setup);

				// write result data
				writeResultList(type, results);

				// finish document
				m_writer.WriteEndElement();
				// WriteEndDocument closes any elements still open; Flush pushes buffered output
				// before the using block disposes the writer.
				m_writer.WriteEndDocument();
				m_writer.Flush();
			}
		}

		/// <summary>
		/// Writes the xml header for selected test
		/// </summary>
		private void writeHeader(CentralAudiometerTest.TestType type, Client client, DateTime startTime)
		{
			m_writer.WriteStartElement("Header");
			// The ':' in a custom DateTime format is the current culture's time separator, and 'H'
			// gives the 0–23 hour without a leading zero, e.g. 9 rather than 09.
			m_writer.WriteAttributeString("creationdate", startTime.ToString("dd.MM.yyyy H:mm:ss"));
			m_writer.WriteAttributeString("authorid", App.AppName);
			m_writer.WriteAttributeString("comment", "created by " + App.AppName +" " + App.Version);
			m_writer.WriteAttributeString("version", "");
			// Takes the first two characters of the language ID, e.g. "de" from "de-DE"; an ID
			// shorter than two characters makes Substring throw.
			m_writer.WriteAttributeString("locale", BelreriaDemand.m_langID.Substring(0, 2));

			// check required client data
			string checkString = "";
			// Fails only when both names are empty, so one name alone passes. Both properties must
			// be non-null, or Length throws.
			if (client.Lastname.Length == 0 && client.Firstname.Length == 0)
			{
				checkString += "• " + ZentralAudiometer.Properties.Resources.S00128 + Environment.NewLine;
			}
			// A birth year of 1900 or earlier counts as no birthday entered.
			if (client.Birthday.Year <= 1900)
			{
				checkString += "• " + ZentralAudiometer.Properties.Resources.S00129 + Environment.NewLine;
			}
			// All failed checks are gathered first, so one exception lists every missing item as a
			// bullet line. It is thrown after the Header start tag and some attributes are already
			// written.
			if (checkString != null && checkString.Length > 0)
			{
				throw new Exception(checkString);
			}

			// write client data
			if (client.Lastname.Length == 0)
			{
				m_writer.WriteAttributeString("surname", "");
			}
			else
			{
				m_writer.WriteAttributeString("surname", client.Lastname);
			}

			if (client.Firstname.Length == 0)
			{
				m_writer.WriteAttributeString("christianname", "");
			}
			else
			{
				m_writer.WriteAttributeString("christianname", client.Firstname);
			}

			// The date keeps the dd.MM.yyyy layout, so it uses dots whatever the culture.
			m_writer.WriteAttributeString("birthdate", client.Birthday.ToString("dd.MM.yyyy"));

			// gender
			if (client.Gender == Client.GenderType.Male)
			{
				// A gender that is neither Male nor Female writes no sex attribute at all.
				m_writer.WriteAttributeString("sex", "male");
			}
			else if (client.Gender == Client.GenderType.Female)
			{
				m_writer.WriteAttributeString("sex", "female");
			}

			m_writer.WriteAttributeString("documentid", "1277111092535");

			m_writer.WriteEndElement(); // Header
		}

		/// <summary>
		/// Writes the setup tag for the selected test
		/// </summary>
		private void writeSetup(CentralAudiometerTest.TestType type, CentralAudiometerSetup setup)
		{
			// Must pick the same type branches as createResultFile's root-tag switch, or the setup
			// element would not match its root.
			switch (type)
			{
				case CentralAudiometerTest.TestType.OrderAuditiv: writeOrderAuditivSetup(setup); break;
				case CentralAudiometerTest.TestType.Pitch: writePitchSetup(setup); break;
				case CentralAudiometerTest.TestType.Sequence: writeSequenceSetup(setup); break;
				default: throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Writes the sequence setup tag
		/// </summary>
		private void writeSequenceSetup(CentralAudiometerSetup setup)
		{
			// create dictionary
			Dictionary<string, string> dict = new Dictionary<string, string>();

			// Every key is added once, because Dictionary.Add throws ArgumentException on a
			// duplicate key. Attributes are written in enumeration order, which follows insertion
			// order while nothing is removed.
			dict.Add("spiel", "TRIOBOY");
			dict.Add("setupNr", "7");
			dict.Add("tonart", "Sound");
			dict.Add("testart", BelreriaDemand.getResource("S_Xml_Normtest"));
			dict.Add("reizart", BelreriaDemand.getResource("S_Xml_Logarithm"));
			dict.Add("setupName", BelreriaDemand.getResource("S_Xml_Norm"));
			dict.Add("lautstaerke", "0");
			dict.Add("audio_visuell", BelreriaDemand.getResource("S_Xml_Auditive"));
			dict.Add("mastervolume", "0");
			dict.Add("bestaetigung", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("lernen", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("wdh", BelreriaDemand.getResource("S_Xml_On"));
			dict.Add("maxISI", "800");
			dict.Add("startwertSukz", "512");
			dict.Add("lob", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("fehlerSukzApp", "80");
			dict.Add("seitigkeit", "2");
			dict.Add("reizeProISI", "5");
			dict.Add("folgeZeitAbstand", "500");
			dict.Add("anzWdh", "4");
			dict.Add("raster", "10");
			dict.Add("rueckschritte", "4");

			// The duration is divided by 1000 before writing, e.g. 90000 becomes 90, and integer
			// division would drop any remainder.
			dict.Add("testdauer", (setup.getDurationTime() / 1000).ToString());
			dict.Add("reizAnz", setup.getNbMaxItems().ToString());
			dict.Add("maxFehler", setup.getNbMaxErrors().ToString());
			dict.Add("minISI", setup.getMinIsi().ToString());
			dict.Add("startwert", setup.getStartIsi().ToString());
			// startwert and startwertLog both take the same start ISI value.
			dict.Add("startwertLog", setup.getStartIsi().ToString());
			dict.Add("schrittweite", setup.getIsiIncreaseSteps().ToString());


			m_writer.WriteStartElement("TrioboySetup");

			// add all key/value pairs
			foreach (KeyValuePair<string, string> entry in dict)
			{
				// One attribute per dictionary entry, all on the single TrioboySetup element.
				m_writer.WriteAttributeString(entry.Key, entry.Value);
			}
			m_writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the pitch setup tag
		/// </summary>
		private void writePitchSetup(CentralAudiometerSetup setup)
		{
			// create dictionary
			Dictionary<string, string> dict = new Dictionary<string, string>();

			// Same keys as the sequence setup; only spiel, setupNr, maxISI (80) and startwertSukz
			// (32) differ among the fixed values.
			dict.Add("spiel", "SOUNDBOY");
			dict.Add("setupNr", "4");
			dict.Add("tonart", "Sound");
			dict.Add("testart", BelreriaDemand.getResource("S_Xml_Normtest"));
			dict.Add("reizart", BelreriaDemand.getResource("S_Xml_Logarithm"));
			dict.Add("setupName", BelreriaDemand.getResource("S_Xml_Norm"));
			dict.Add("lautstaerke", "0");
			dict.Add("audio_visuell", BelreriaDemand.getResource("S_Xml_Auditive"));
			dict.Add("mastervolume", "0");
			dict.Add("bestaetigung", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("lernen", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("wdh", BelreriaDemand.getResource("S_Xml_On"));
			dict.Add("maxISI", "80");
			dict.Add("startwertSukz", "32");
			dict.Add("lob", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("fehlerSukzApp", "80");
			dict.Add("seitigkeit", "2");
			dict.Add("reizeProISI", "5");
			dict.Add("folgeZeitAbstand", "500");
			dict.Add("anzWdh", "4");
			dict.Add("raster", "10");
			dict.Add("rueckschritte", "4");

			dict.Add("testdauer", (setup.getDurationTime() / 1000).ToString());
			dict.Add("reizAnz", setup.getNbMaxItems().ToString());
			dict.Add("maxFehler", setup.getNbMaxErrors().ToString());
			dict.Add("minISI", setup.getMinIsi().ToString());
			dict.Add("startwert", setup.getStartIsi().ToString());
			dict.Add("startwertLog", setup.getStartIsi().ToString());
			dict.Add("schrittweite", setup.getIsiIncreaseSteps().ToString());
			
			
			m_writer.WriteStartElement("SoundboySetup");

			// add all key/value pairs
			foreach (KeyValuePair<string, string> entry in dict)
			{
				m_writer.WriteAttributeString(entry.Key, entry.Value);
			}
			m_writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the order auditiv setup tag
		/// </summary>
		private void writeOrderAuditivSetup(CentralAudiometerSetup setup)
		{
			// create dictionary
			Dictionary<string, string> dict = new Dictionary<string, string>();

			// Same keys as the sequence setup; only spiel, setupNr and tonart ("Sweep") differ
			// among the fixed values.
			dict.Add("spiel", "BRAINBOY_A");
			dict.Add("setupNr", "1");
			dict.Add("tonart", "Sweep");
			dict.Add("testart", BelreriaDemand.getResource("S_Xml_Normtest"));
			dict.Add("reizart", BelreriaDemand.getResource("S_Xml_Logarithm"));
			dict.Add("setupName", BelreriaDemand.getResource("S_Xml_Norm"));
			dict.Add("lautstaerke", "0");
			dict.Add("audio_visuell", BelreriaDemand.getResource("S_Xml_Auditive"));
			dict.Add("mastervolume", "0");
			dict.Add("bestaetigung", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("lernen", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("wdh", BelreriaDemand.getResource("S_Xml_On"));
			dict.Add("maxISI", "800");
			dict.Add("startwertSukz", "512");
			dict.Add("lob", BelreriaDemand.getResource("S_Xml_Off"));
			dict.Add("fehlerSukzApp", "80");
			dict.Add("seitigkeit", "2");
			dict.Add("reizeProISI", "5");
			dict.Add("folgeZeitAbstand", "500");
			dict.Add("anzWdh", "4");
			dict.Add("raster", "10");
			dict.Add("rueckschritte", "4");

			dict.Add("testdauer", (setup.getDurationTime() / 1000).ToString());
			dict.Add("reizAnz", setup.getNbMaxItems().ToString());
			dict.Add("maxFehler", setup.getNbMaxErrors().ToString());
			dict.Add("minISI", setup.getMinIsi().ToString());
			dict.Add("startwert", setup.getStartIsi().ToString());
			dict.Add("startwertLog", setup.getStartIsi().ToString());
			dict.Add("schrittweite", setup.getIsiIncreaseSteps().ToString());
			
			
			m_writer.WriteStartElement("BrainboyAuditivSetup");

			// add all key/value pairs
			foreach (KeyValuePair<string, string> entry in dict)
			{
				m_writer.WriteAttributeString(entry.Key, entry.Value);
			}
			m_writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the xml results list after the test is finished
		/// </summary>
		private void writeResultList(CentralAudiometerTest.TestType type, List<ResultItem> results)
		{
			m_writer.WriteStartElement("ResultItemList");

			// The count is written before the items, so it always equals the number of ResultItem
			// children; an empty list gives "0" and no children.
			m_writer.WriteAttributeString("anzahl", results.Count.ToString());
			int tmpIdx = 0;
			foreach (var item in results)
			{
				m_writer.WriteStartElement("ResultItem");

				// Numbering starts at zero and follows list order: the first item gets 0, the
				// second 1.
				m_writer.WriteAttributeString("antwortNr", (tmpIdx++).ToString());
				m_writer.WriteAttributeString("isi", item.isi.ToString());
				m_writer.WriteAttributeString("seite", item.side.ToString());
				// The cast to int drops the fractional part of the delay, e.g. 1234.9 ms is
				// written as 1234.
				m_writer.WriteAttributeString("antwortzeit", ((int)item.answerDelay.TotalMilliseconds).ToString());
				m_writer.WriteAttributeString("wertung", item.result.ToString());

				m_writer.WriteAttributeString("wdhLinks", item.repeatLeft.ToString());
				m_writer.WriteAttributeString("wdhRechts", item.repeatRight.ToString());
				m_writer.WriteAttributeString("wdhMitte", item.repeatCenter.ToString());
				m_writer.WriteEndElement();
			}
			m_writer.WriteEndElement();
		}
	}
}
