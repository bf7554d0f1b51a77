using System.Windows.Forms;

namespace CircleReaderUpdateTool
{
    /// <summary>
    /// The progress output box of the main window.
    /// </summary>
    class MyRichTextBox : RichTextBox
    {
    }
}
