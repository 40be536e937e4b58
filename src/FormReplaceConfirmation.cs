/*
 * The non-modal window that asks whether to replace the match that
 * ActionsForFindAndReplace.ReplaceNext has selected. Each button hides the window first; the
 * replace actions show it again when they find the next match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Paper
{
    class FormReplaceConfirmation : Form
    {
        Label labelConfirmation = new Label();

        public string ConfirmationText
        {
            get { return labelConfirmation.Text; }
            set { labelConfirmation.Text = value; }
        }

        public FormReplaceConfirmation()
        {
            Text = "Replace";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(400, 90);
            labelConfirmation.SetBounds(10, 10, 380, 40);
            Controls.Add(labelConfirmation);
            AddButton("Replace", 10, ActionsForFindAndReplace.ButtonReplaceClick);
            AddButton("Replace all", 105, ActionsForFindAndReplace.ButtonReplaceAllClick);
            AddButton("Skip", 200, ActionsForFindAndReplace.ButtonSkipClick);
            AddButton("Cancel", 295, delegate { });
        }

        void AddButton(string text, int x, Action action)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, 55, 90, 25);
            button.Click += delegate
            {
                Hide();
                action();
            };
            Controls.Add(button);
        }
    }
}
