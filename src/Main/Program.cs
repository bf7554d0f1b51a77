using System;
using System.Windows.Forms;
using CircleReaderUpdateTool;
using Utilities;

namespace Main
{
    static class Program
    {
        /// <summary>
        /// Sets the language, shows the launch warning and runs the main window only when the
        /// warning is answered with OK.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            LanguageHelper.SetLanguage(LanguageHelper.CurrentOSUILanguage);

            using (LaunchWarning launchWarning = new LaunchWarning())
            {
                if (launchWarning.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            Application.Run(new CircleReaderUpdateToolForm());
        }
    }
}
