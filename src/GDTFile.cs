/*
 * Opens a GDT or BDT file for exclusive read/write access, decides which concrete subclass should
 * parse it, and builds that subclass by reflection. parseFromFile retries the open for about ten
 * seconds and returns null if every attempt fails. A .BDT extension selects BDTFile directly.
 * Otherwise field 9218 is read, its major version is found, and a type named GDTFileV plus that
 * number is looked up. The chosen type must expose a constructor taking (ref FileStream, String).
 * That constructor receives the still-open stream and the configured charset name, and does the
 * actual reading.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace caldeRa
{
    abstract public class GDTFile
    {
        /// <summary>
        /// Abstract field kinds that each subclass maps to its own GDT field codes in
        /// getFieldValue; the enum numbers are not field codes.
        /// </summary>
        public enum GdtFieldType { Anrede = 1, Vorname = 2, Nachname = 3, Geburtsdatum = 4, Strasse = 5, PLZ = 6, Ort = 7, Telefon = 8, EMail = 9, Namenzusatz = 10 }
        /// <summary>
        /// Output path; stays null for instances created through the stream constructor.
        /// </summary>
        public String outputFileName;
        abstract public int getMajorVersionNumber();
        abstract public string getFieldValue(GdtFieldType fieldtype);
        abstract public bool enthaeltTerminanfrage();

        /// <summary>
        /// Base part of the parsing constructor reached via reflection in parseFromFile; it ignores
        /// both arguments and leaves outputFileName null, so subclasses do all reading themselves.
        /// </summary>
        public GDTFile(ref FileStream fs, String defaultEncodingCharsetName)
        {
            this.outputFileName = null;
        }
        public GDTFile(String outputFileName)
        {
            this.outputFileName = outputFileName;
        }
        /// <summary>
        /// Rewinds fs and reads records in order with a default-encoding reader, returning the
        /// contents of the first record whose code equals fieldCodeToFind (for example "9218"), or
        /// null if none matches. The reader is not closed, so fs stays open but its position has
        /// moved; callers rewind before reading again.
        /// </summary>
        protected static string getSingleFieldContentsFromFile(ref FileStream fs, String fieldCodeToFind)
        {
            if (fieldCodeToFind == null) throw new Exception("Fieldcode to find must not be empty.");
            if (!Regex.IsMatch(fieldCodeToFind, "^[0-9]{4}$")) throw new Exception("Fieldcodes must contains 4 digits only.");

            fs.Position = 0;
            StreamReader streamReader = new StreamReader(fs);
            while (streamReader.Peek() != -1)
            {
                GDTRecord curRec = GDTRecord.parseFrom(ref streamReader);
                if (curRec.fieldCode.Equals(fieldCodeToFind))
                {
                    return curRec.contents;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null when the file could not be opened; otherwise returns the constructed
        /// subclass or throws, using GDTUserException for unsupported versions and missing types or
        /// constructors.
        /// </summary>
        public static GDTFile parseFromFile(FileSystemInfo filename)
        {
            FileStream fs = null;
            // Each failed open waits one second and bumps the counter; success before the tenth
            // failure leaves the loop with fs set.
            int fileOpenTrialCounter = 0;
            do {
                try {
                    fs = File.Open(filename.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                } catch (Exception ex) { // Die "exception" ist normal wenn eine Datei gerade gelockt ist.
                    Globals.Err = ex;
                    Thread.Sleep(1000);
                    fileOpenTrialCounter++;
                    Globals.Err = null;
                }
            } while (fs == null && fileOpenTrialCounter != 10);
            if (fileOpenTrialCounter == 10) {
                return null;
            }
            else {

                Type gdtVersionClass = null;
                // The extension comparison ignores case, so ".bdt" also selects BDTFile, and no
                // version field is read in that branch.
                if (!String.IsNullOrEmpty(filename.Extension) && String.Compare(filename.Extension, ".BDT", true) == 0) { // BDT file
                    gdtVersionClass = Type.GetType(MethodBase.GetCurrentMethod().DeclaringType.Namespace + ".BDTFile");
                }
                else { // GDT File
                    String gdtVersion = null;
                    try {
                        gdtVersion = getSingleFieldContentsFromFile(ref fs, "9218");
                    } catch (Exception) { // Ungültige Zeile: die Datei nicht gesperrt lassen.
                        fs.Close();
                        throw;
                    }
                    // The version patterns accept an optional leading zero and an optional dot
                    // before two digits, so "02.10", "2.10" and "0210" all yield 2.
                    int gdtMajorVersion = 0;
                    if (String.IsNullOrWhiteSpace(gdtVersion) || gdtVersion.Length == 0)
                    {
                        gdtMajorVersion = 2; // Muss Version 2 sein da ansonsten das Feld vorhanden sein müsste.
                    }
                    else if (Regex.IsMatch(gdtVersion, "^0?1\\.?[0-9]{2}$"))
                    {
                        gdtMajorVersion = 1;
                    }
                    else if (Regex.IsMatch(gdtVersion, "^0?2\\.?[0-9]{2}$"))
                    {
                        gdtMajorVersion = 2;
                    }
                    else if (Regex.IsMatch(gdtVersion, "^0?3\\.?[0-9]{2}$"))
                    {
                        gdtMajorVersion = 3;
                    }
                    // A version string that matches none of the patterns leaves the value at 0 and
                    // takes this error branch.
                    if (gdtMajorVersion < 1 || gdtMajorVersion > 3)
                    {
                        fs.Close();
                        String errorMsgLocalized = "Unsupported GDT file version " + Convert.ToString(gdtMajorVersion) + ".";
                        throw new GDTUserException(ref errorMsgLocalized);
                    }
                    else
                    {
                        try
                        {
                            // Resolves a name such as caldeRa.GDTFileV1; a name that cannot be
                            // resolved comes back as null rather than throwing and is caught by
                            // the null check below.
                            gdtVersionClass = Type.GetType(MethodBase.GetCurrentMethod().DeclaringType.Namespace + ".GDTFileV" + Convert.ToString(gdtMajorVersion));
                        }
                        catch (Exception ex)
                        {
                            Globals.Err = ex;
                            MessageBox.Show(ex.Message);
                            String errorMsgLocalized = "Klasse GDTFileV" + Convert.ToString(gdtMajorVersion) + " nicht gefunden.";
                            throw new GDTUserException(ref errorMsgLocalized);
                        }
                    }
                }
                if (gdtVersionClass == null)
                {
                    fs.Close();
                    String errorMsgLocalized = "Typ für \"" + filename.Name + "\" nicht gefunden.";
                    throw new GDTUserException(ref errorMsgLocalized);
                }
                else
                {
                    // The signature must be (ref FileStream, String); without MakeByRefType the
                    // ref parameter would not match and no constructor would be found.
                    Type[] paramTypes = { typeof(FileStream).MakeByRefType(), typeof(String) };
                    ConstructorInfo cnst = gdtVersionClass.GetConstructor(paramTypes);

                    if (cnst == null)
                    {
                        fs.Close();
                        String errorMsgLocalized = "Internal error, could not find constructor.";
                        throw new GDTUserException(ref errorMsgLocalized);
                    }
                    else
                    {
                        try
                        {
                            // The stream is passed on still open. A ref write-back from the
                            // constructor lands in the argument array, not in the local fs, so
                            // the catch closes fs in case the constructor threw before closing it.
                            return (GDTFile)cnst.Invoke(new object[] { fs, Properties.Settings.Default.GdtCharset });
                        }
                        catch (TargetInvocationException ex)
                        {
                            // Reflection wraps exceptions thrown by the constructor; rethrowing
                            // the inner one lets callers catch GDTUserException and the like
                            // directly.
                            Globals.Err = ex;
                            fs.Close();
                            throw ex.InnerException;
                        }
                    }
                }
            }
        }
    }
}
