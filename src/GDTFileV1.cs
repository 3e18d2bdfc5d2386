/*
 * Represents a version 1 GDT record set, either parsed from an open stream or supplied by the
 * caller for output. Parsing reads field 9206 to pick the encoding, loads every line as a
 * GDTRecord, checks the 8000 and 8100 header records, and keeps only the records after them.
 * getFieldValue and enthaeltTerminanfrage answer their queries through getGdtRecordValue, which
 * returns the first record with a given code. writeToFile recomputes the 8100 length field over
 * the whole list, then writes it with the configured charset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace caldeRa
{
    public class GDTFileV1 : GDTFile
    {
        /// <summary>
        /// Records used by the lookups and by writeToFile; after parsing, this list lacks the two
        /// header records, while a list supplied for output must contain exactly one 8100 record.
        /// </summary>
        List<GDTRecord> GDTrecords = new List<GDTRecord>();
        /// <summary>
        /// Only the output constructor sets this; writeToFile uses it for its StreamWriter.
        /// </summary>
        Encoding encodingToUse = null;

        public GDTFileV1(String outputFileName, ref List<GDTRecord> GDTrecords)
            : base(outputFileName)
        {
            this.GDTrecords = GDTrecords;
            encodingToUse = Globals.getEncodingForGdtCharsetName(Properties.Settings.Default.GdtCharset);
        }
        public GDTFileV1(ref FileStream fs, String defaultEncodingCharsetName)
            : base(ref fs, defaultEncodingCharsetName)
        {
            encodingToUse = null;
            GDTrecords = new List<GDTRecord>();

            Encoding enc = null;
            fs.Position = 0;
            // A first pass with the reader's default encoding finds charset field 9206; only "1",
            // "2" or "3" are accepted, and an absent field falls back to
            // defaultEncodingCharsetName.
            String gdtCharsetCode = getSingleFieldContentsFromFile(ref fs, "9206");
            if (gdtCharsetCode != null) {
                if (!Regex.IsMatch(gdtCharsetCode, "^(1|2|3)$")) {
                    String errorMsgLocalized = "Unbekannter Zeichensatzcode \"" + gdtCharsetCode + "\".";
                    throw new GDTUserException(ref errorMsgLocalized);
                }
                else {
                    enc = Globals.getEncodingForGdtCharset(Int32.Parse(gdtCharsetCode));
                }
            }
            else {
                enc = Globals.getEncodingForGdtCharsetName(defaultEncodingCharsetName);
            }

            // Rewinds because the first pass left the position wherever its reader stopped.
            fs.Position = 0;
            StreamReader sr = null;
            List<GDTRecord> records = null;
            try {
                sr = new StreamReader(fs, enc);
                records = new List<GDTRecord>();
                while (sr.Peek() != -1)
                {
                    records.Add(GDTRecord.parseFrom(ref sr));
                }
                // Closing the reader also closes fs; both are then set to null so the catch block
                // cannot close them again, and the ref parameter passes that null back.
                sr.Close();
                sr = null;
                fs = null;
            }
            catch (Exception ex) {
                Globals.Err = ex;
                // Closes the reader if one exists, which closes fs along with it; otherwise closes
                // fs alone, so a failed parse does not keep the exclusive lock.
                if (sr != null) {
                    sr.Close();
                    sr = null;
                    fs = null;
                }
                else if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
                throw;
            }

            // Throws GDTUserException when fewer than three records were read.
            GDTFileParsingParameters parsingParams = new GDTFileParsingParameters(ref records, enc);

            // Erster Record
            GDTRecord rec = parsingParams.getNextRecord();
            String fieldCode = rec.fieldCode;
            String contents = rec.contents;
            // The first record must carry code 8000, and its contents must be "6302" unless the
            // ExplicitRequestNotRequired setting is on.
            if (String.Compare(fieldCode, "8000") != 0)
            {
                String errorMsgLocalized = "Initial field code is \"" + fieldCode + "\" instead of \"8000\".";
                throw new GDTUserException(ref errorMsgLocalized);
            }
            if (String.Compare(contents, "6302") != 0 &
                !Properties.Settings.Default.ExplicitRequestNotRequired) 
            {
                String errorMsgLocalized = "Satzart \"" + contents + "\" gefunden, nur Satzart 6302 ist implementiert.";
                throw new GDTUserException(ref errorMsgLocalized);
            }

            // Zweiter Record
            rec = parsingParams.getNextRecord();
            fieldCode = rec.fieldCode;
            contents = rec.contents;
            // The second record must be 8100 with an integer value such as "00123"; a non-numeric
            // value becomes a GDTUserException.
            if (String.Compare(fieldCode, "8100") != 0)
            {
                String errorMsgLocalized = "Keine Satzlänge 8100 gefunden.";
                throw new GDTUserException(ref errorMsgLocalized);
            }
            int recordLength = 0;
            try
            {
                recordLength = Int32.Parse(contents);
            }
            catch (Exception ex) {
                Globals.Err = ex;
                String errorMsgLocalized = "Satzlänge \"" + contents + "\" ist keine gültige Angabe.";
                throw new GDTUserException(ref errorMsgLocalized);
            }

            // Everything from the third record on is kept, so codes 8000 and 8100 are never found
            // by later lookups on a parsed file.
            GDTrecords = new List<GDTRecord>();
            // Dritter und alle weiteren Records
            rec = parsingParams.getNextRecord();
            while (rec != null)
            {
                GDTrecords.Add(rec);
                rec = parsingParams.getNextRecord();
            }
        }

        public override int getMajorVersionNumber()
        {
            return 1;
        }
		/// <summary>
		/// Splits at the first space and needs at least one character on each side. "12345 Berlin"
		/// gives "12345" and "Berlin". " Berlin" (space at index 0) and "12345 " (nothing after the
		/// space) return false and leave both outputs untouched.
		/// </summary>
		private bool seperatePlzFromOrt(String input, ref String outputPlz, ref String outputOrt) {
			if (input is null)
				return false;
			int idx = input.IndexOf(' ');
			if ( idx<1 || input.Length < (idx+2) )
				return false;
			outputPlz = input.Substring(0, idx);
			outputOrt = input.Substring(idx+1);
			return true;
		}

		// Kann PLZ von Ort trennen und zielgerecht ausgeben
		public override String getFieldValue(GdtFieldType fieldtype) {
			switch (fieldtype) {
			case GdtFieldType.Anrede:
				// Field 3110: "1" maps to Herr, "2" maps to Frau, and any other or missing value
				// gives null.
				String anrede = getGdtRecordValue("3110");
				if (anrede == null) return null;
				if (anrede.Equals("1")) return "Herr";
				else if (anrede.Equals("2")) return "Frau";
				else return null;
			case GdtFieldType.Vorname:
				return getGdtRecordValue("3102");
			case GdtFieldType.Namenzusatz:
				return getGdtRecordValue("3100");
			case GdtFieldType.Nachname:
				return getGdtRecordValue("3101");
			case GdtFieldType.Geburtsdatum:
				try {
					// Field 3103 is read as DDMMYYYY and rebuilt without leading zeros, so
					// "05031980" becomes "5.3.1980". Characters beyond the eighth are ignored, and
					// non-numeric parts throw and yield null.
					String geburtsdatum = getGdtRecordValue("3103");
					if (geburtsdatum is null || geburtsdatum.Length < 8)
						return null;
					int tag = Convert.ToInt32(geburtsdatum.Substring(0, 2));
					int monat = Convert.ToInt32(geburtsdatum.Substring(2, 2));
					int jahr = Convert.ToInt32(geburtsdatum.Substring(4, 4));
					return Convert.ToString(tag) + "." + Convert.ToString(monat) + "." + Convert.ToString(jahr);
				}
				catch (Exception ex) {
                    Globals.Err = ex;
                    Globals.Err = null;
					return null;
				}
			case GdtFieldType.Strasse:
				return getGdtRecordValue("3107");
			default:
				// PLZ and Ort both come from field 3106, split by seperatePlzFromOrt; Telefon,
				// EMail and any other type yield null.
				if (fieldtype == GdtFieldType.PLZ || fieldtype == GdtFieldType.Ort) {
					String plz = null;
					String ort = null;
					if (seperatePlzFromOrt(getGdtRecordValue("3106"), ref plz, ref ort)) {
						if (fieldtype == GdtFieldType.PLZ)
							return plz;
						else return ort;
					}
					else return null;
				}
				else return null;
			}
        }
        public override bool enthaeltTerminanfrage()
        {
            // With the setting on, every file counts as a request; otherwise field 8402 must equal
            // "Term" ignoring case, so "TERM" also passes.
            if (Properties.Settings.Default.ExplicitRequestNotRequired)
            {
                return true;
            }
            else
            {
                String reqType = getGdtRecordValue("8402");
                if (reqType == null) return false;
                else if (String.Compare(reqType, "Term", true) == 0) return true;
                else return false;
            }
        }
        public GDTRecord getGdtRecord(String fieldCode)
        {
            // Linear scan; when a code appears more than once, only the first record is returned.
            foreach (GDTRecord rec in this.GDTrecords)
            {
                if (rec.fieldCode.Equals(fieldCode))
                {
                    return rec;
                }
            }
            return null;
        }
        public String getGdtRecordValue(String fieldCode)
        {
            // Same first-match scan as getGdtRecord, returning only the contents, or null when the
            // code is absent.
            foreach (GDTRecord rec in this.GDTrecords)
            {
                if (rec.fieldCode.Equals(fieldCode))
                {
                    return rec.contents;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires exactly one 8100 record in GDTrecords and throws before any file is opened
        /// otherwise; that record's contents are overwritten with the computed total.
        /// </summary>
        public void writeToFile()
        {
            GDTRecord recordLength = null;
            long calcSize = 0;
            // Each line counts 3 length digits, 4 code digits, its contents and 2 for CRLF; the
            // 8100 line's current contents are included in this sum.
            foreach (GDTRecord rec in this.GDTrecords)
            {
                if (rec.fieldCode.Equals("8100"))
                {
                    if (recordLength != null) throw new Exception("Doppeltes Feld mit Code 8100.");
                    recordLength = rec;
                }
                calcSize += 7; // Zeilenanfang 3 Zeichen Länge, 4 Zeichen Code
                if (rec.contents != null) calcSize += rec.contents.Length;
                calcSize += 2; // \r\n
            }
            if (recordLength == null)
            {
                throw new Exception("Kein Record mit Code 8100 gefunden.");
            }

            // Calculate necessary character count to add
            String neededCharactersString = calcSize.ToString("00000");
            // The length value adds its own digit count to the total: with calcSize 120, "00120"
            // has 5 digits, giving 125.
            long sizeWithAddedCharacters = calcSize + neededCharactersString.Length;

            // Recalculate with additional necessary character count
            while (sizeWithAddedCharacters.ToString("00000").Length > neededCharactersString.Length)
            {
                // The loop runs only when the added digits push the total into a longer number.
                // With calcSize 99997, the first total is 100002; its six digits make the total
                // 100003, which stays six digits and ends the loop.
                neededCharactersString = sizeWithAddedCharacters.ToString("00000");
                sizeWithAddedCharacters = calcSize + neededCharactersString.Length;
            }

            // Record Length mit Puf
            recordLength.contents = sizeWithAddedCharacters.ToString("00000");

            // CreateNew throws IOException if the output file already exists, so an existing file
            // is never overwritten.
            FileStream fs = File.Open(this.outputFileName, FileMode.CreateNew, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, encodingToUse);

            // Alle Records schreiben
            foreach (GDTRecord rec in this.GDTrecords)
            {
                // Records are written in list order, with the 8100 value just computed.
                rec.writeToStream(ref sw);
            }

            sw.Close();
            fs.Close();
        }
    }
}
