/*
 * Writes small GDT files into a temporary directory per test and reads them with
 * GDTFile.parseFromFile. The tests check which reader field 9218 picks, where the charset comes
 * from, which broken inputs raise GDTUserException, how patient fields and appointment requests
 * come out, and that the V1 and V2 writers fill 8100 with the file's length. The constructor
 * resets the shared settings before each test, and Dispose deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using caldeRa;
using Xunit;

// The tests change the shared settings, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GdtTests
{
    public class GdtFileTests : IDisposable
    {
        static readonly Encoding Cp437 = Encoding.GetEncoding(437), Latin1 = Encoding.GetEncoding("ISO-8859-1");
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly caldeRa.Properties.Settings settings = caldeRa.Properties.Settings.Default;

        public GdtFileTests()
        {
            Directory.CreateDirectory(dir);
            settings.GdtCharset = "IBM437";
            settings.ExplicitRequestNotRequired = false;
            settings.IgnoreFileCharset = false;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Writes one GDT line per field, each given as field code and contents.
        FileInfo Write(Encoding encoding, params string[] fields)
        {
            // Files are named by how many already exist, 0.gdt, 1.gdt and so on, so several files
            // in one test do not overwrite each other.
            string path = Path.Combine(dir, Directory.GetFiles(dir).Length + ".gdt");
            // The length counts three length digits, the field text and CRLF: "3101Meier" has 9
            // characters, so its line is 014 followed by 3101Meier.
            File.WriteAllText(path, string.Concat(fields.Select(f => (f.Length + 5).ToString("000") + f + "\r\n")), encoding);
            return new FileInfo(path);
        }

        // A request of Satzart 6302, with the version in 9218 where one is given.
        GDTFile Read(string version, params string[] fields)
        {
            var all = new List<string> { "80006302", "810000000" };
            // Leaving 9218 out is how a file without a version is made, and
            // Field9218PicksTheReader expects the V2 reader for it.
            if (version != null) all.Add("9218" + version);
            return GDTFile.parseFromFile(Write(Cp437, all.Concat(fields).ToArray()));
        }

        [Theory]
        [InlineData("01.00", typeof(GDTFileV1), 1)]
        [InlineData("02.10", typeof(GDTFileV2), 2)]
        [InlineData(null, typeof(GDTFileV2), 2)]
        public void Field9218PicksTheReader(string version, Type reader, int major)
        {
            GDTFile file = Read(version, "3101Meier");
            Assert.IsType(reader, file);
            Assert.Equal(major, file.getMajorVersionNumber());
        }

        [Fact]
        public void UnsupportedVersionIsUserError()
        {
            Assert.Throws<GDTUserException>(() => Read("04.00", "3101Meier"));
        }

        [Theory]
        [InlineData("01.00")]
        [InlineData("02.10")]
        public void Field9206OrTheSettingPicksTheCharset(string version)
        {
            // Each file is written in the encoding that its 9206 code or the setting names, 2 for
            // code page 437 and 3 for ISO 8859-1. Since ü is a different byte in each, Müller
            // reads back only if the parser picks the same one.
            string v = "9218" + version;
            Assert.Equal("Müller", GDTFile.parseFromFile(Write(Cp437, "80006302", "810000000", v, "92062", "3101Müller")).getFieldValue(GDTFile.GdtFieldType.Nachname));
            Assert.Equal("Müller", GDTFile.parseFromFile(Write(Latin1, "80006302", "810000000", v, "92063", "3101Müller")).getFieldValue(GDTFile.GdtFieldType.Nachname));
            settings.GdtCharset = "ISO-8859-1";
            Assert.Equal("Müller", GDTFile.parseFromFile(Write(Latin1, "80006302", "810000000", v, "3101Müller")).getFieldValue(GDTFile.GdtFieldType.Nachname));
        }

        [Fact]
        public void IgnoreFileCharsetMakesV2UseTheSetting()
        {
            settings.IgnoreFileCharset = true;
            // 9206 names ISO 8859-1 but the bytes are code page 437, matching the IBM437 setting
            // from the constructor, so Müller shows the setting won; with no 9218 this goes
            // through the V2 reader.
            GDTFile file = GDTFile.parseFromFile(Write(Cp437, "80006302", "810000000", "92063", "3101Müller"));
            Assert.Equal("Müller", file.getFieldValue(GDTFile.GdtFieldType.Nachname));
        }

        [Theory]
        [InlineData("01.00", "810000000", "80006302")]
        [InlineData(null, "810000000", "80006302")]
        [InlineData("01.00", "80006301", "810000000")]
        [InlineData(null, "80006301", "810000000")]
        [InlineData("01.00", "80006302", "8100abc")]
        [InlineData(null, "80006302", "8100abc")]
        [InlineData("01.00", "80006302", "3101Meier")]
        [InlineData(null, "80006302", "3101Meier")]
        [InlineData(null, "80006302", "")]
        public void BadHeaderIsUserError(string version, string first, string second)
        {
            var fields = new List<string> { first, second, "3102Anna" };
            if (version != null) fields.Add("9218" + version);
            Assert.Throws<GDTUserException>(() => GDTFile.parseFromFile(Write(Cp437, fields.ToArray())));
        }

        [Theory]
        [InlineData("01.00", "12")]
        [InlineData(null, "12")]
        public void UnknownCharsetCodeIsUserError(string version, string code)
        {
            // Code 12 is outside 1 to 3, where getEncodingForGdtCharset throws
            // ArgumentOutOfRangeException, yet the test expects a GDTUserException.
            Assert.Throws<GDTUserException>(() => Read(version, "9206" + code));
        }

        [Fact]
        public void BrokenLineAfterTheHeaderIsUserError()
        {
            Assert.Throws<GDTUserException>(() => Read("01.00", "92062", "12", "3101Meier"));
        }

        [Fact]
        public void FewerThanThreeLinesIsUserError()
        {
            Assert.Throws<GDTUserException>(() => GDTFile.parseFromFile(Write(Cp437, "80006302", "810000000")));
        }

        [Fact]
        public void FileThatCannotBeOpenedGivesNull()
        {
            // A file that cannot be opened is expected to give null, not an exception.
            Assert.Null(GDTFile.parseFromFile(new FileInfo(Path.Combine(dir, "missing.gdt"))));
        }

        [Theory]
        [InlineData("01.00")]
        [InlineData("02.10")]
        public void PatientFields(string version)
        {
            // 3110 code 2 should give Frau, 3103 05031970 the date without leading zeros, and 3106
            // splits at its space into PLZ 12345 and Ort Bad Soden; an absent field gives null.
            GDTFile file = Read(version, "31102", "3102Anna", "3101Müller", "3100von", "3107Hauptstr. 1", "310305031970", "310612345 Bad Soden");
            Assert.Equal("Frau", file.getFieldValue(GDTFile.GdtFieldType.Anrede));
            Assert.Equal("Anna", file.getFieldValue(GDTFile.GdtFieldType.Vorname));
            Assert.Equal("Müller", file.getFieldValue(GDTFile.GdtFieldType.Nachname));
            Assert.Equal("von", file.getFieldValue(GDTFile.GdtFieldType.Namenzusatz));
            Assert.Equal("Hauptstr. 1", file.getFieldValue(GDTFile.GdtFieldType.Strasse));
            Assert.Equal("5.3.1970", file.getFieldValue(GDTFile.GdtFieldType.Geburtsdatum));
            Assert.Equal("12345", file.getFieldValue(GDTFile.GdtFieldType.PLZ));
            Assert.Equal("Bad Soden", file.getFieldValue(GDTFile.GdtFieldType.Ort));
            Assert.Null(file.getFieldValue(GDTFile.GdtFieldType.Telefon));

            file = Read(version, "31101", "31030503197", "310612345");
            Assert.Equal("Herr", file.getFieldValue(GDTFile.GdtFieldType.Anrede));
            Assert.Null(file.getFieldValue(GDTFile.GdtFieldType.Geburtsdatum));
            Assert.Null(file.getFieldValue(GDTFile.GdtFieldType.PLZ));
            Assert.Null(file.getFieldValue(GDTFile.GdtFieldType.Ort));

            file = Read(version, "31103", "31030503l970");
            Assert.Null(file.getFieldValue(GDTFile.GdtFieldType.Anrede));
            Assert.Null(file.getFieldValue(GDTFile.GdtFieldType.Geburtsdatum));
        }

        [Fact]
        public void AppointmentRequest()
        {
            // A V1 file counts as an appointment request only with 8402 TERM, while a V2 file is
            // expected to count as one without it.
            Assert.True(Read("01.00", "8402TERM").enthaeltTerminanfrage());
            Assert.False(Read("01.00", "8402Befund").enthaeltTerminanfrage());
            Assert.False(Read("01.00", "3101Meier").enthaeltTerminanfrage());
            Assert.True(Read("02.10", "3101Meier").enthaeltTerminanfrage());

            // With this setting a 6301 header, refused in BadHeaderIsUserError, is accepted, and a
            // V1 file without 8402 counts as a request.
            settings.ExplicitRequestNotRequired = true;
            GDTFile other = GDTFile.parseFromFile(Write(Cp437, "80006301", "810000000", "921801.00", "3101Meier"));
            Assert.True(other.enthaeltTerminanfrage());
        }

        /// <summary>
        /// Returns writeToFile as a delegate so Assert.Throws can call it; the ref parameter needs
        /// the records in a variable.
        /// </summary>
        static Action Writer(int version, string path, List<GDTRecord> records)
        {
            if (version == 1) return new GDTFileV1(path, ref records).writeToFile;
            return new GDTFileV2(path, ref records).writeToFile;
        }

        // 936 characters of 6220 bring the file to 996 characters before the five length digits.
        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 0)]
        [InlineData(1, 936)]
        [InlineData(2, 936)]
        public void WrittenFileHoldsItsLengthAndReadsBack(int version, int padding)
        {
            string path = Path.Combine(dir, "out.gdt");
            var records = new List<GDTRecord> {
                new GDTRecord("8000", "6302"), new GDTRecord("8100", null),
                new GDTRecord("9218", "0" + version + ".00"), new GDTRecord("3101", "Müller"), new GDTRecord("6220", new string('x', padding)) };
            Writer(version, path, records)();

            // records[1] is the object the writer was given, so the writer must store there the
            // file's size in five digits, counting those digits. Without padding the lines come to
            // 60 characters besides them, giving 00065 at one byte per character, and the padding
            // of 936 gives 01001.
            Assert.Equal(new FileInfo(path).Length.ToString("00000"), records[1].contents);
            GDTFile file = GDTFile.parseFromFile(new FileInfo(path));
            Assert.Equal(version, file.getMajorVersionNumber());
            Assert.Equal("Müller", file.getFieldValue(GDTFile.GdtFieldType.Nachname));

            // Writing again to the same path is expected to throw IOException, so an existing file
            // is not overwritten.
            Assert.Throws<IOException>(Writer(version, path, records));
        }

        [Theory]
        [InlineData(1, 2)]
        [InlineData(2, 2)]
        [InlineData(1, 0)]
        [InlineData(2, 0)]
        public void WritingNeedsExactlyOne8100(int version, int count)
        {
            var records = new List<GDTRecord> { new GDTRecord("8000", "6302"), new GDTRecord("3101", "Meier") };
            // Repeat adds the same record object count times; both no 8100 and two of them must
            // fail.
            records.AddRange(Enumerable.Repeat(new GDTRecord("8100", null), count));
            string path = Path.Combine(dir, "out.gdt");
            // Assert.Throws<Exception> passes only for exactly Exception, not a subclass, and no
            // file may be left behind.
            Assert.Throws<Exception>(Writer(version, path, records));
            Assert.False(File.Exists(path));
        }
    }
}
