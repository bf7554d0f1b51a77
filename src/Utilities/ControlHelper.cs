/*
 * Lets code on any thread read and change WinForms controls. Each public method, directly or
 * through its overload, checks InvokeRequired on the control it touches. Off the UI thread it
 * wraps itself in one of the private delegates and calls Control.Invoke, which blocks until the UI
 * thread re-enters the same method. There InvokeRequired is false and the control is touched
 * directly. Getters pass their result back through Invoke as an object that is cast to the
 * declared type, and no state is kept between calls.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    internal static class ControlHelper
    {
        #region Delegates
        /// <summary>
        /// Each delegate mirrors the signature of a public method so that method can hand itself to
        /// Invoke; GenericControlDelegate, GetIndexDelegate and SetSelectedTextDelegate each serve
        /// two methods of the same shape.
        /// </summary>
        private delegate void AddItemDelegate(ComboBox comboBox, string text);
        private delegate void AppendTextDelegate(RichTextBox control, string text);
        private delegate DialogResult BackgroundThreadMessageBoxDelegate(Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        private delegate void GenericControlDelegate(Control control);
        private delegate int GetIndexDelegate(RichTextBox control, int lineIndex);
        private delegate int GetNumberOfLinesDelegate(RichTextBox control);
        private delegate string GetSelectedItemStringDelegate(ComboBox comboBox);
        private delegate string GetTextDelegate(Control control);
        private delegate int ItemCountDelegate(ComboBox comboBox);
        private delegate void SelectDelegate(RichTextBox control, int start, int length);
        private delegate void SelectedIndexDelegate(ComboBox comboBox, int index);
        private delegate void SetEnabledDelegate(Control control, bool enabled);
        private delegate void SetImageDelegate(Label label, Image image);
        private delegate void SetSelectedItemDelegate(ComboBox comboBox, string item);
        private delegate void SetSelectedTextDelegate(RichTextBox control, string text, Color fontColour);
        private delegate void SetSelectionFontDelegate(RichTextBox control, Font font);
        private delegate void SetTextDelegate(Control control, string text);
        private delegate void SetToolTipTextDelegate(Control control, ToolTip toolTipControl, string text);
        #endregion
        #region Static public methods
        public static void Clear(Control control)
        {
            if (control.InvokeRequired)
            {
                // Invoke is synchronous, so the caller returns only after the UI thread has
                // cleared the control, and an exception thrown there surfaces on the calling
                // thread.
                control.Invoke(new GenericControlDelegate(Clear), control);
            }
            else
            {
                // A ComboBox loses its list entries but keeps its Text; any other control has its
                // Text set to empty.
                ComboBox comboBox = control as ComboBox;
                if (comboBox != null)
                {
                    comboBox.Items.Clear();
                }
                else
                {
                    control.Text = string.Empty;
                }
            }
        }

        public static void SetEnabled(Control control, bool enabled)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetEnabledDelegate(SetEnabled), control, enabled);
            }
            else
            {
                control.Enabled = enabled;
            }
        }

        public static void ResetText(Control control)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new GenericControlDelegate(ResetText), control);
            }
            else
            {
                control.ResetText();
            }
        }

        public static string GetText(Control control)
        {
            if (control.InvokeRequired)
            {
                return (string)(control.Invoke(new GetTextDelegate(GetText), control));
            }

            return control.Text;
        }

        public static void SetText(Control control, string text)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetTextDelegate(SetText), control, text);
            }
            else
            {
                control.Text = text;
            }
        }

        public static void SelectedIndex(ComboBox comboBox, int index)
        {
            if (comboBox.InvokeRequired)
            {
                comboBox.Invoke(new SelectedIndexDelegate(SelectedIndex), comboBox, index);
            }
            else
            {
                // Setting -1 clears the selection, while an index below -1 or at or beyond the
                // item count makes the ComboBox throw ArgumentOutOfRangeException.
                comboBox.SelectedIndex = index;
            }
        }

        public static void AddItem(ComboBox comboBox, string item)
        {
            if (comboBox.InvokeRequired)
            {
                comboBox.Invoke(new AddItemDelegate(AddItem), comboBox, item);
            }
            else
            {
                // Items are stored as strings, which GetSelectedItemString later returns through
                // ToString.
                comboBox.Items.Add(item);
            }
        }

        public static int ItemCount(ComboBox comboBox)
        {
            if (comboBox.InvokeRequired)
            {
                return (int)(comboBox.Invoke(new ItemCountDelegate(ItemCount), comboBox));
            }

            return comboBox.Items.Count;
        }

        public static string GetSelectedItemString(ComboBox comboBox)
        {
            if (comboBox.InvokeRequired)
            {
                return (string)(comboBox.Invoke(new GetSelectedItemStringDelegate(GetSelectedItemString), comboBox));
            }

            // With nothing selected SelectedItem is null, so an empty string stands for no
            // selection.
            if (comboBox.SelectedItem != null)
            {
                return comboBox.SelectedItem.ToString();
            }

            return string.Empty;
        }

        public static void SetSelectedItem(ComboBox comboBox, string item)
        {
            if (comboBox.InvokeRequired)
            {
                comboBox.Invoke(new SetSelectedItemDelegate(SetSelectedItem), comboBox, item);
            }
            else
            {
                comboBox.SelectedItem = item;
            }
        }

        public static void SetImage(Label label, Image image)
        {
            if (label.InvokeRequired)
            {
                label.Invoke(new SetImageDelegate(SetImage), label, image);
            }
            else
            {
                label.Image = image;
            }
        }

        public static void SetToolTipText(Control control, ToolTip toolTipControl, string text)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetToolTipTextDelegate(SetToolTipText), control, toolTipControl, text);
            }
            else
            {
                // The tip is registered on the ToolTip against this control, so it is the
                // control's thread, not the ToolTip's, that decides whether to marshal.
                toolTipControl.SetToolTip(control, text);
            }
        }

        public static void AppendText(RichTextBox control, string text)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new AppendTextDelegate(AppendText), control, text);
            }
            else
            {
                control.AppendText(text);
                // AppendText leaves the caret at the end of the text, so scrolling to the caret
                // brings the newly added text into view.
                control.ScrollToCaret();
            }
        }

        public static void SetSelectedText(RichTextBox control, string text, Color fontColour)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetSelectedTextDelegate(SetSelectedText), control, text, fontColour);
            }
            else
            {
                // The colour is set first so that it applies to the text inserted by the next
                // line; setting it afterwards would recolour only the empty selection left behind.
                control.SelectionColor = fontColour;
                control.SelectedText = text;
            }
        }

        public static void SetSelectionFont(RichTextBox control, Font font)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetSelectionFontDelegate(SetSelectionFont), control, font);
            }
            else
            {
                control.SelectionFont = font;
            }
        }

        public static void AddToSelectedText(RichTextBox control, string text, Color fontColour)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetSelectedTextDelegate(AddToSelectedText), control, text, fontColour);
            }
            else
            {
                control.SelectionColor = fontColour;
                // Reads the current selection and replaces it with itself plus the new text, all
                // in fontColour; with no selection this inserts at the caret.
                control.SelectedText += text;
            }
        }

        public static int GetNumberOfLines(RichTextBox control)
        {
            if (control.InvokeRequired)
            {
                return (int)(control.Invoke(new GetNumberOfLinesDelegate(GetNumberOfLines), control));
            }

            // Lines builds a new array from the full text on each call; an empty box gives 0.
            return control.Lines.Length;
        }

        public static int GetFirstCharIndexFromLine(RichTextBox control, int lineIndex)
        {
            if (control.InvokeRequired)
            {
                return (int)(control.Invoke(new GetIndexDelegate(GetFirstCharIndexFromLine), control, lineIndex));
            }

            // Returns -1 when lineIndex is past the last line.
            return control.GetFirstCharIndexFromLine(lineIndex);
        }

        public static int GetLineLength(RichTextBox control, int lineIndex)
        {
            if (control.InvokeRequired)
            {
                return (int)(control.Invoke(new GetIndexDelegate(GetLineLength), control, lineIndex));
            }

            // This indexes Lines directly, so a lineIndex outside 0 to count-1 throws
            // IndexOutOfRangeException instead of returning -1. The length excludes the line
            // break.
            return control.Lines[lineIndex].Length;
        }

        public static void SelectText(RichTextBox control, int start, int length)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SelectDelegate(SelectText), control, start, length);
            }
            else
            {
                control.Select(start, length);
            }
        }

        public static DialogResult BackgroundThreadMessageBox(Form owner, string text, string caption,
                                      MessageBoxButtons buttons)
        {
            // Shorthand for the overload below with MessageBoxIcon.None.
            return BackgroundThreadMessageBox(owner, text, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult BackgroundThreadMessageBox(Form owner, string text, string caption,
                                      MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The owner form decides the thread. Marshalling through it shows the modal box on the
            // UI thread, parented to owner, while the background caller blocks in Invoke until the
            // user answers and then receives the DialogResult.
            if (owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke(new BackgroundThreadMessageBoxDelegate(BackgroundThreadMessageBox), owner, text, caption, buttons, icon);
            }

            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
        #endregion
    }
}
