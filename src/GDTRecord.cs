using System;
using System.IO;

namespace caldeRa
{
    /// <summary>
    /// One line of a GDT file: three digits giving the line's length, the four-digit field code,
    /// then the contents up to the line's end.
    /// </summary>
    public class GDTRecord
    {
        public String fieldCode;
        public String contents;

        public GDTRecord(String fieldCode, String contents)
        {
            this.fieldCode = fieldCode;
            this.contents = contents;
        }
        /// <summary>
        /// Reads the next line. A line too short for length and field code is a user error.
        /// </summary>
        public static GDTRecord parseFrom(ref StreamReader sr)
        {
            String line = sr.ReadLine();
            if (line == null || line.Length < 7)
            {
                String errorMsgLocalized = "Ungültige GDT-Zeile \"" + line + "\".";
                throw new GDTUserException(ref errorMsgLocalized);
            }
            return new GDTRecord(line.Substring(3, 4), line.Substring(7));
        }
        /// <summary>
        /// Writes the record as one line ending in CRLF. Its length is 9 plus the contents'
        /// length, as writeToFile counts it.
        /// </summary>
        public void writeToStream(ref StreamWriter sw)
        {
            String text = contents ?? "";
            sw.Write((9 + text.Length).ToString("000") + fieldCode + text + "\r\n");
        }
    }
}
