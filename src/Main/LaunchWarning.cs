/*
 * Start-up dialog whose OK and Cancel buttons return the matching DialogResult. Its title is the
 * application title, and clicking the disclaimer link shows the disclaimer text in a warning box
 * owned by the form.
 */
#region Using directives

using System.Windows.Forms;
using System.Resources;
using CircleReaderUpdateTool.Properties;

#endregion

namespace Main
{
    public partial class LaunchWarning : Form
    {
        public LaunchWarning()
        {
            InitializeComponent();
            this.Text = Utilities.Helper.GetApplicationTitle();
        }

        private void linkLabelDisclaimer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MessageBox.Show(this,
                            Utilities.LanguageHelper.GetString("Disclaimer"),
                            Utilities.Helper.GetApplicationTitle(),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
        }
    }
}
