/*
 * The comment window of a node: edits the node's comment in Settings.DefaultFontForComment and
 * the comment colours. The change is recorded when the window closes, which it does on
 * deactivation when Settings.CloseCommentWindowOnDeactivate is on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Paper
{
    class FormComment : Form
    {
        internal TextBox textBoxComment = new TextBox();

        public FormComment(Node node)
        {
            Text = "Comment - " + node.Text;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 250);

            textBoxComment.Multiline = true;
            textBoxComment.AcceptsReturn = true;
            textBoxComment.ScrollBars = ScrollBars.Vertical;
            textBoxComment.Dock = DockStyle.Fill;
            textBoxComment.Font = Settings.DefaultFontForComment;
            textBoxComment.BackColor = Settings.ColorCommentBackground;
            textBoxComment.ForeColor = Settings.ColorCommentText;
            textBoxComment.Text = node.Comment;
            textBoxComment.TextChanged += delegate { node.Comment = textBoxComment.Text; };
            Controls.Add(textBoxComment);

            Deactivate += delegate
            {
                if (Settings.CloseCommentWindowOnDeactivate)
                {
                    Close();
                }
            };
            FormClosed += delegate
            {
                PieceOfPaperQueue.Add();
                GraphicScreen.RenderScreen();
            };
        }
    }
}
