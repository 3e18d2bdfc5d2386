/*
 * Parses each file named on the command line and prints its GDT major version, whether it holds an
 * appointment request and the value of every GdtFieldType. When the first argument is --changelog,
 * it shows the changelog form instead. A GDTUserException is printed under the file's name and the
 * loop goes on with the next file, while any other exception ends the program.
 */
using System;
using System.IO;
using caldeRa;

namespace GdtDemo
{
    /// <summary>
    /// Prints what the library reads from GDT files, or opens the changelog dialog.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the dialog shown below.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: GdtDemo FILE... | GdtDemo --changelog");
                return;
            }
            if (args[0] == "--changelog")
            {
                new frmChangelog().ShowDialog();
                return;
            }
            foreach (string name in args)
            {
                Console.WriteLine(name + ":");
                try
                {
                    GDTFile file = GDTFile.parseFromFile(new FileInfo(name));
                    if (file == null)
                    {
                        Console.WriteLine("  could not be opened in ten tries");
                        continue;
                    }
                    Console.WriteLine("  GDT version: " + file.getMajorVersionNumber());
                    Console.WriteLine("  appointment request: " + file.enthaeltTerminanfrage());
                    foreach (GDTFile.GdtFieldType type in Enum.GetValues(typeof(GDTFile.GdtFieldType)))
                    {
                        Console.WriteLine("  " + type + ": " + file.getFieldValue(type));
                    }
                }
                catch (GDTUserException ex)
                {
                    Console.WriteLine("  " + ex.Message);
                }
            }
        }
    }
}
