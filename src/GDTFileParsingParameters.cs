/*
 * Forward-only cursor over a list of already parsed GDT records, paired with the encoding they
 * were read with. The constructor rejects lists with fewer than three records. getNextRecord hands
 * out records in order and returns null once the list is exhausted. The list is shared by
 * reference, not copied.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace caldeRa
{
    public class GDTFileParsingParameters
    {
        List<GDTRecord> inputRecords = null;
        int rowIndex = 0;
        Encoding currentEncoding = null;
        public GDTFileParsingParameters(ref List<GDTRecord> inputRecords, Encoding enc)
        {
            this.inputRecords = inputRecords;
            this.rowIndex = 0;
            this.currentEncoding = enc;

            if (inputRecords.Count < 3)
            {
                String errorMsgLocalized = "GDT-Datei hat zu wenig Zeilen.";
                throw new GDTUserException(ref errorMsgLocalized);
            }
       }
        public GDTRecord getNextRecord()
        {
            if (rowIndex < inputRecords.Count)
            {
                GDTRecord tor = inputRecords[rowIndex];
                rowIndex++;
                return tor;
            }
            else return null;
        }
        public int getCurrentRowIndex() { return rowIndex; }
        public Encoding getCurrentEncoding() { return currentEncoding; }
    }
}
