/*
 * Points the shared VersionServerUrl setting at a file URI, shows the changelog form and reads the
 * text of its rtbChangelog control. A temp file's contents must appear, and for a URI to a file
 * that does not exist the test expects some text but not that content.
 */
using System;
using System.IO;
using caldeRa;
using Xunit;

namespace GdtTests
{
    public class ChangelogTests
    {
        static string ShownText(string url)
        {
            caldeRa.Properties.Settings.Default.VersionServerUrl = url;
            using (frmChangelog form = new frmChangelog())
            {
                form.Show();
                return form.Controls["rtbChangelog"].Text;
            }
        }

        [Fact]
        public void ShowsTheVersionHistoryOrWhyNoneCame()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "Version 9.9\nNeu: Versionshistorie");
            try
            {
                Assert.Contains("Neu: Versionshistorie", ShownText(new Uri(path).AbsoluteUri));
            }
            finally
            {
                File.Delete(path);
            }

            // A fresh GUID name makes sure no such file exists.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            string shown = ShownText(new Uri(missing).AbsoluteUri);
            Assert.False(string.IsNullOrEmpty(shown));
            Assert.DoesNotContain("Version 9.9", shown);
        }
    }
}
