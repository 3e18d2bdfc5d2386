using System;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace caldeRa
{
    public static class Globals
    {
        /// <summary>
        /// The error being handled, set when it is caught and cleared when it is dealt with.
        /// </summary>
        public static Exception Err;

        /// <summary>
        /// The encoding for a code of field 9206: 1 = 7 bit, 2 = IBM PC code page 437, 3 = ISO 8859-1.
        /// </summary>
        public static Encoding getEncodingForGdtCharset(int gdtCharsetCode)
        {
            switch (gdtCharsetCode)
            {
                case 1:
                    return Encoding.ASCII; // Mono has no DIN 66003 code page.
                case 2:
                    return Encoding.GetEncoding(437);
                case 3:
                    return Encoding.GetEncoding("ISO-8859-1");
                default:
                    throw new ArgumentOutOfRangeException("gdtCharsetCode");
            }
        }
        public static Encoding getEncodingForGdtCharsetName(String charsetName)
        {
            return Encoding.GetEncoding(charsetName);
        }
        /// <summary>
        /// Downloads the version history from the VersionServerUrl setting. On failure it returns
        /// the error's message unless throwOnError is set.
        /// </summary>
        public static String GetVersionFromServer(bool showErrorMessage, bool throwOnError)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(Properties.Settings.Default.VersionServerUrl);
                }
            }
            catch (Exception ex)
            {
                Err = ex;
                if (showErrorMessage) MessageBox.Show(ex.Message);
                if (throwOnError) throw;
                Err = null;
                return ex.Message;
            }
        }
    }
}
