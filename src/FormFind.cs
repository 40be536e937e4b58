/*
 * The find and replace window. The search box completes from
 * ActionsForFindAndReplace.AutocompleteList; the four options are handed to
 * ActionsForFindAndReplace before each search.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Paper
{
    /// <summary>
    /// A modeless tool window that does no searching itself. Each of its three buttons first copies
    /// the four check boxes and the find text into the static fields of ActionsForFindAndReplace,
    /// then calls that class with the box contents. The text boxes and check boxes are internal
    /// fields, so other code can read them.
    /// </summary>
    class FormFind : Form
    {
        internal TextBox textBoxFind = new TextBox();
        internal TextBox textBoxReplace = new TextBox();
        internal CheckBox checkBoxSearchInText = new CheckBox();
        internal CheckBox checkBoxSearchInComments = new CheckBox();
        internal CheckBox checkBoxSearchInID = new CheckBox();
        internal CheckBox checkBoxIgnoreCase = new CheckBox();

        public FormFind()
        {
            Text = "Find and Replace";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(390, 150);

            AddLabel("Find:", 10);
            textBoxFind.SetBounds(80, 10, 300, 23);
            // The box starts with the text of the last search. The main window builds a new
            // instance whenever the previous one was closed, so the input survives closing the
            // window.
            textBoxFind.Text = ActionsForFindAndReplace.LastSearchInput;
            textBoxFind.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            textBoxFind.AutoCompleteSource = AutoCompleteSource.CustomSource;
            // ToArray copies the list as it is when the window is built. Words searched later
            // reach this box only through the Contains and Add step in AddButton's click handler.
            textBoxFind.AutoCompleteCustomSource.AddRange(ActionsForFindAndReplace.AutocompleteList.ToArray());
            AddLabel("Replace:", 40);
            textBoxReplace.SetBounds(80, 40, 300, 23);
            Controls.Add(textBoxFind);
            Controls.Add(textBoxReplace);

            // All four boxes sit in one row at y 70, through AddCheckBox. Their x positions and
            // widths place them side by side: 10+85 ends at 95, and 95+105 ends at 200. Only the
            // ID search starts unchecked.
            AddCheckBox(checkBoxSearchInText, "In labels", 10, 85, true);
            AddCheckBox(checkBoxSearchInComments, "In comments", 95, 105, true);
            AddCheckBox(checkBoxSearchInID, "In IDs", 200, 75, false);
            AddCheckBox(checkBoxIgnoreCase, "Ignore case", 275, 110, true);

            AddButton("Find Next", 10, delegate { ActionsForFindAndReplace.FindNext(textBoxFind.Text); });
            AddButton("Replace", 135, delegate { ActionsForFindAndReplace.ReplaceNext(textBoxFind.Text, textBoxReplace.Text); });
            AddButton("Replace All", 260, delegate { ActionsForFindAndReplace.StartReplaceAll(textBoxFind.Text, textBoxReplace.Text); });
            // The three buttons are the last three controls added, in the order Find Next,
            // Replace, Replace All, so Count - 3 picks Find Next as the Enter key's button. Adding
            // a control after the buttons would make Enter press a different control.
            AcceptButton = (Button)Controls[Controls.Count - 3];
        }

        void AddLabel(string text, int y)
        {
            Label label = new Label();
            label.Text = text;
            // The label is moved 3 pixels below its text box's y so that its text lines up with
            // the text inside the 23-pixel box.
            label.SetBounds(10, y + 3, 70, 20);
            Controls.Add(label);
        }

        void AddCheckBox(CheckBox checkBox, string text, int x, int width, bool isChecked)
        {
            checkBox.Text = text;
            checkBox.Checked = isChecked;
            checkBox.SetBounds(x, 70, width, 24);
            Controls.Add(checkBox);
        }

        void AddButton(string text, int x, Action action)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, 110, 120, 28);
            // Every button runs the same preparation before its own action.
            button.Click += delegate
            {
                // The options and the input are stored before action() runs, because the find and
                // replace calls read them from the static fields. LastSearchInput is also what F3
                // in the main window searches for.
                ActionsForFindAndReplace.SearchInText = checkBoxSearchInText.Checked;
                ActionsForFindAndReplace.SearchInComments = checkBoxSearchInComments.Checked;
                ActionsForFindAndReplace.SearchInID = checkBoxSearchInID.Checked;
                ActionsForFindAndReplace.IgnoreCase = checkBoxIgnoreCase.Checked;
                ActionsForFindAndReplace.LastSearchInput = textBoxFind.Text;
                ActionsForFindAndReplace.AutocompleteList_Add(textBoxFind.Text);
                // The Contains test keeps a repeated search from adding a duplicate to this
                // window's completion list.
                if (!textBoxFind.AutoCompleteCustomSource.Contains(textBoxFind.Text))
                {
                    textBoxFind.AutoCompleteCustomSource.Add(textBoxFind.Text);
                }
                action();
            };
            Controls.Add(button);
        }
    }
}
