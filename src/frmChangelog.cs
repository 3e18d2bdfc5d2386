/*
 * Dialog whose rich text box is filled on load with the string returned by
 * Globals.GetVersionFromServer(false, false).
 */
using System;
using System.Windows.Forms;

namespace caldeRa
{
    public partial class frmChangelog : Form
    {
        public frmChangelog()
        {
            InitializeComponent();
        }

        private void frmChangelog_Load(object sender, EventArgs e)
        {
            rtbChangelog.Text = Globals.GetVersionFromServer(false, false);
        }
    }
}
