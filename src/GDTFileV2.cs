using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace caldeRa
{
    public class GDTFileV2 :GDTFile
    {
        private List<GDTRecord> GDTrecords = new List<GDTRecord>();
        private Encoding encodingToUse;
        
        // Constructor for writing
        public GDTFileV2(string outputFileName, ref List<GDTRecord> GDTrecords) : base( outputFileName)
        {
            this.GDTrecords = GDTrecords;
            encodingToUse = Globals.getEncodingForGdtCharsetName(Properties.Settings.Default.GdtCharset);
        }
        
        public GDTFileV2(ref FileStream fs, string defaultEncodingCharsetName):base(ref fs, defaultEncodingCharsetName)
        {
            // check if charset is specified. If so, use that to creates the encoding
            Encoding encoding;
            // The charset lookup reads from the start of the stream, and the stream is rewound
            // again before the records are read.
            fs.Position = 0;

            string specifiedCharset = GDTFile.getSingleFieldContentsFromFile(ref fs, "9206");
            // A declared charset in field 9206 is used unless the IgnoreFileCharset setting is on;
            // otherwise the caller's default charset name applies.
            if (!Properties.Settings.Default.IgnoreFileCharset && specifiedCharset != null)
            {
                // Only the codes 1, 2 and 3 pass, so int.Parse below always gets a plain integer
                // code for the charset lookup.
                if (!Regex.IsMatch(specifiedCharset, "^(1|2|3)$"))
                {
                    string msg = "Unbekannter Zeichensatzcode \"" + specifiedCharset + "\".";
                    throw new GDTUserException( ref msg);
                }

                encoding = Globals.getEncodingForGdtCharset(int.Parse(specifiedCharset));
            }
            else
            {
                // if nothing was specified, use CP437. This somewhat compliant with the GDT standard. The standard says not to use CP437
                // but at least lanveRia currently still sends files in CP437, even if it says CP850 in file 0123 when generating test reports.
                encoding = Globals.getEncodingForGdtCharsetName( defaultEncodingCharsetName);
            }

            // read records
            fs.Position = 0;

            // read all records. For files of regular size (ie. a few kilobytes) this shouldn't cause any issues performance-wise
            StreamReader sr = null;
            List<GDTRecord> fileRecords = null;

            try
            {
                sr = new StreamReader(fs, encoding);

                fileRecords = new List<GDTRecord>();
                // Reads every field of the file into memory before any validation, one parsed
                // record per loop pass.
                while (sr.Peek() != -1)
                {
                    fileRecords.Add(GDTRecord.parseFrom(ref sr));
                }

                sr.Close();
                sr = null;
                fs = null;
                
            }
            catch (Exception ex)
            {
                // The stream is closed and the read error is passed on, so no partly read file is
                // accepted.
                Globals.Err = ex;
                
                if (sr != null)
                {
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

            // parse to GDT-Records and validate
            GDTFileParsingParameters fpp = new GDTFileParsingParameters(ref fileRecords, encoding);

            // The first field must be 8000, and its contents give the Satzart. Only 6302 is
            // accepted unless ExplicitRequestNotRequired is set.
            GDTRecord record = fpp.getNextRecord();
            string fieldCode = record.fieldCode;
            string contents = record.contents;

            if (string.Compare(fieldCode, "8000") != 0)
            {
                string msg = "Initial field code is \"" + fieldCode + "\" instead of \"8000\".";
                throw new GDTUserException( ref msg);
            }

            // A single '&' evaluates both sides; the result is the same as '&&' here.
            if (string.Compare( contents ,"6302") != 0 & !Properties.Settings.Default.ExplicitRequestNotRequired)
            {
                string msg = "Satzart \"" + contents + "\" gefunden, nur Satzart 6302 ist implementiert.";
                throw new GDTUserException( ref msg);
            }

            // The second field must be the record length 8100 with numeric contents. The value is
            // only parsed and is not compared with the real file size.
            record = fpp.getNextRecord();
            fieldCode = record.fieldCode;
            contents = record.contents;
            if (string.Compare(fieldCode, "8100") != 0)
            {
                string msg = "Keine Satzlänge 8100 gefunden.";
                throw new GDTUserException( ref msg);
            }

            int length = 0;
            try
            {
                length = int.Parse(contents);
            }
            catch (Exception ex)
            {
                Globals.Err = ex;
                string msg = "Satzlänge \"" + contents + "\" ist keine gültige Angabe.";
                throw new GDTUserException( ref msg);
            }
            // At this point we are done with checking the important things. There *may* be more errors in the file,
            // however.

            GDTrecords = new List<GDTRecord>();
            // Every field after 8100 is kept in file order; the lookups below return the first
            // field that matches a code.
            record = fpp.getNextRecord();

            while (record != null)
            {
                GDTrecords.Add(record);
                record = fpp.getNextRecord();
            }
        }


        public override int getMajorVersionNumber()
        {
            return 2;
        }

        /// <summary>
        /// Splits at the first space. Both parts must be non-empty, so " 12345" and "12345 " are
        /// both rejected. For "12345 Berlin" the PLZ is "12345" and the Ort is "Berlin".
        /// </summary>
        private bool seperatePlzFromOrt(string input, ref string outputPlz, ref string outputOrt)
        {
            if (input == null)
            {
                return false;
            }

            int indexOfSpace = input.IndexOf( ' ');
            if ( indexOfSpace < 1 || input.Length < indexOfSpace + 2)
            {
                return false;
            }

            outputPlz = input.Substring(0, indexOfSpace);
            outputOrt = input.Substring(indexOfSpace + 1);

            return true;
        }

        public override string getFieldValue(GdtFieldType fieldtype)
        {    
            switch (fieldtype)
            {
                case  GdtFieldType.Anrede  :
                {
                    // Only code 1 maps to Herr and 2 to Frau; any other code gives null.
                    string contents = getGdtRecordValue("3110");
                    if (string.IsNullOrEmpty(contents))
                    {
                        return null;
                    }

                    if (contents.Equals("1"))
                    {
                        return "Herr";
                    }
                    else if (contents.Equals("2"))
                    {
                        return "Frau";
                    }

                    return null;
                }
                    
                case  GdtFieldType.Vorname  :
                {
                    return getGdtRecordValue("3102");
                }
                    
                case GdtFieldType.Namenzusatz:
                {
                    return getGdtRecordValue("3100");
                }

                case GdtFieldType.Nachname:
                {
                    return getGdtRecordValue("3101");
                }

                case  GdtFieldType.Geburtsdatum  :
                {
                    // date is in form TTMMJJJJ
                    try
                    {
                        string date = getGdtRecordValue("3103");
                        // Expects TTMMJJJJ and drops leading zeros, so "05031970" becomes
                        // "5.3.1970". Characters after the eighth are ignored, and a non-numeric
                        // part returns null.
                        if (date == null || date.Length < 8 )
                        {
                            return null;
                        }

                        int day = Convert.ToInt32(date.Substring(0, 2));
                        int month = Convert.ToInt32(date.Substring(2, 2));
                        int year = Convert.ToInt32(date.Substring(4, 4));

                        return Convert.ToString(day) + "." + Convert.ToString(month) + "." + Convert.ToString(year);
                    }
                    catch (Exception ex)
                    {
                        Globals.Err = ex;
                        Globals.Err = null;
                        return null;
                    }
                }

                case  GdtFieldType.Strasse  :
                {
                    return getGdtRecordValue("3107");
                }

                case  GdtFieldType.PLZ  :
                {
                    string plz = null;
                    string ort = null;

                    if (seperatePlzFromOrt(getGdtRecordValue("3106"), ref plz, ref ort))
                    {
                        return plz;
                    }

                    return null;
                }
                    
                case  GdtFieldType.Ort  :
                {
                    string plz = null;
                    string ort = null;

                    if (seperatePlzFromOrt(getGdtRecordValue("3106"), ref plz, ref ort))
                    {
                        return ort;
                    }

                    return null;
                }

                default:
                {
                    return null;
                }
            }
        }
        
        public override bool enthaeltTerminanfrage()
        {
            return true;
        }

        public GDTRecord getGdtRecord(string fieldCode)
        {
            // Returns the first field with this code, or null if none is found. Throws if a stored
            // field code is null.
            foreach (GDTRecord record in GDTrecords)
            {
                if (record.fieldCode.Equals(fieldCode))
                {
                    return record;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns a record's value
        /// </summary>
        /// <param name="fieldCode"></param>
        /// <returns>null if no record with that code was found</returns>
        public string getGdtRecordValue(string fieldCode)
        {
            foreach (GDTRecord record in GDTrecords)
            {
                if (record.fieldCode.Equals(fieldCode))
                {
                    return record.contents;
                }
            }

            return null;
        }

        public void writeToFile()
        {
            GDTRecord recordLength = null;
            long calculatedLength = 0;

            // calculate length itself and set fieldcode 8100 with recordlength.
            foreach (GDTRecord record in GDTrecords)
            {
                // Exactly one 8100 field must be present. A second one throws here, and none at
                // all throws after the loop.
                if (record.fieldCode.Equals("8100"))
                {
                    if (recordLength != null)
                    {
                        throw new Exception("Doppeltes Feld mit Code 8100.");
                    }
                    recordLength = record;
                }
                // 7 Byte sind für Länge, Feldcode und 2 CRLF                
                calculatedLength += 7;

                // plus Contents, wenn vorhanden
                if (record.contents != null)
                {
                    // This counts characters, not bytes, so the total only matches the byte count
                    // when every character is written as one byte.
                    calculatedLength += record.contents.Length;
                }

                // 2 Byte zum Schluss sind für die letzten CRLF
                calculatedLength += 2;

            }

            if (recordLength == null)
            {
                throw new Exception("Kein Record mit Code 8100 gefunden.");
            }


            // Length im Record "8100" ist ANZAHL DER BYTES, nicht der Zeichen - leider ...
            // Byteweise allerdings wollen wir wieder nicht arbeiten ....


            // a+Format steht auf 5 Zeichen auffüllen mit vorangehenden Nullen.
            // recordLength -> calculated from which value n will be converted, to fill
            //                  5 chars with zeroes
            string neededCharactersString = calculatedLength.ToString("00000");

            // Adding the five length digits can push the total to one more digit; the loop widens
            // the length field until it holds the total. Example: 99998 + 5 = 100003 needs six
            // digits, so the total becomes 99998 + 6 = 100004.
            long tempCalculatedLength = calculatedLength + neededCharactersString.Length;

            // Compares the digit count of the total with the width of the length field; the loop
            // ends once the field is wide enough for the total.
            while (tempCalculatedLength.ToString("00000").Length > neededCharactersString.Length)
            {
                neededCharactersString = tempCalculatedLength.ToString("00000");
                tempCalculatedLength = calculatedLength + neededCharactersString.Length;
            }

            // The stored value is the full total including the length field itself, padded to at
            // least five digits.
            recordLength.contents = tempCalculatedLength.ToString("00000");

            // CreateNew throws if the output file already exists, so an earlier file is never
            // overwritten.
            FileStream fs = File.Open(this.outputFileName, FileMode.CreateNew, FileAccess.Write);
            StreamWriter writer = new StreamWriter(fs, encodingToUse);
            
            foreach (GDTRecord record in GDTrecords)
            {
                record.writeToStream(ref writer);
            }

            writer.Close();
            fs.Close();
        }
    }
}
