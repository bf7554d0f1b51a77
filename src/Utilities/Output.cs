/*
 * Sends text through ControlHelper to the single RichTextBox given to Initialise. Until Initialise
 * is called, every method does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    class Output
    {
        private static RichTextBox _output;

        public static void Initialise(RichTextBox output)
        {
            _output = output;
        }

        public static void Clear()
        {
            if(_output != null)
                ControlHelper.Clear(_output);
        }

        public static void AddNewLine()
        {
            AddLine("");
        }

        public static void AddLine(string line)
        {
            // The text is passed as an argument rather than as the format, so braces in it are
            // written literally. AddNewLine therefore writes a single newline.
            AddLine("{0}\n", line);
        }

        public static void ReplaceLastLine(string format, params Object[] args)
        {
            // Here the caller's string is the format, so its braces are interpreted.
            ReplaceLastLine(String.Format(format, args));
        }

        public static void ReplaceLastLine(string newContent)
        {
            ReplaceLastLine(newContent, Color.Black);
        }

        public static void ReplaceLastLine(string newContent, Color fontColour)
        {
            if (_output != null)
            {
                int numberOfLines = 0;
                int firstCharIndex = 0;
                int lineLength = 0;

                // Should return the number of lines in the text box starting at 1.
                numberOfLines = ControlHelper.GetNumberOfLines(_output);
                // With three lines, line index 2 is selected and replaced. With no lines, the
                // selection is position 0 with length 0, so the text is inserted at the start.
                if (numberOfLines > 0)
                {
                    firstCharIndex = ControlHelper.GetFirstCharIndexFromLine(_output, numberOfLines - 1);
                    lineLength = ControlHelper.GetLineLength(_output, numberOfLines - 1);
                }

                ControlHelper.SelectText(_output, firstCharIndex, lineLength);
                ControlHelper.SetSelectedText(_output, newContent, fontColour);
            }
        }

        public static void AddLine(string format, params Object[] args)
        {
            if (_output != null)
            {
                string line = String.Format(format, args);
                ControlHelper.AppendText(_output, line);
            }
        }
    }
}
