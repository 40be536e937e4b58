/*
 * Checks keyboard commands of the main form: undo and redo walking the history, the cap that
 * Settings.UndoSteps puts on it, arrow keys moving the selection, keys ignored while a node editor
 * is open, and the About menu item showing its dialog.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    public class CommandTests : TestPaper
    {
        [Fact]
        public void UndoAndRedoTakeTheLabelAndTheMoveBackAndForth()
        {
            StartProgram(WriteSamplePaper());
            ActionsForNode.EditNodeUnderMouse(1);
            Form.contextMenuTextBoxText.Text = "Renamed";
            KeyDown(Form.contextMenuTextBoxText, Keys.Return);
            Drag(MouseButtons.Left, 110, 120, 160, 120);

            // The rename and the drag made two records after the opening one; the first undo takes
            // back only the drag, the second the rename, and a third at Pointer 0 changes nothing.
            Form.ProcessKey(Keys.Control | Keys.Z);
            Assert.Equal(new[] { 100, 300 }, Nodes.Select(n => n.X));
            Assert.Equal("Renamed", Nodes[1].Text);
            Form.ProcessKey(Keys.Control | Keys.Z);
            Assert.Equal("Child", Nodes[1].Text);
            Form.ProcessKey(Keys.Control | Keys.Z);
            Assert.Equal(0, PieceOfPaperQueue.Pointer);
            Form.ProcessKey(Keys.Control | Keys.Y);
            Form.ProcessKey(Keys.Control | Keys.Y);
            Assert.Equal(new[] { 150, 300 }, Nodes.Select(n => n.X));
            Assert.Equal("Renamed", Nodes[1].Text);
            Assert.Single(Links);
        }

        [Fact]
        public void TheHistoryKeepsUndoStepsAndANewChangeDropsTheRedo()
        {
            StartProgram(WriteSamplePaper());
            // With a cap of 2, three records are kept: after a, b and c the oldest is dropped,
            // leaving a, b, c with Pointer 2, so three undos stop at a.
            Settings.UndoSteps = 2;
            try
            {
                PieceOfPaperQueue.Add();
                Assert.Single(PieceOfPaperQueue.Queue);
                foreach (string label in new[] { "a", "b", "c" })
                {
                    Nodes[0].ChangeText(label);
                    PieceOfPaperQueue.Add();
                }
                Assert.Equal(new[] { 3, 2 }, new[] { PieceOfPaperQueue.Queue.Count, PieceOfPaperQueue.Pointer });
                PieceOfPaperQueue.Undo();
                PieceOfPaperQueue.Undo();
                PieceOfPaperQueue.Undo();
                Assert.Equal("a", Nodes[0].Text);
                // Adding d at Pointer 0 drops b and c, leaving two records with Pointer 1, so the
                // Redo that follows has nothing ahead of it.
                Nodes[0].ChangeText("d");
                PieceOfPaperQueue.Add();
                PieceOfPaperQueue.Redo();
                Assert.Equal(new[] { 2, 1 }, new[] { PieceOfPaperQueue.Queue.Count, PieceOfPaperQueue.Pointer });
                Assert.Equal("d", Nodes[0].Text);
            }
            finally
            {
                // Settings is static and shared by every test, so the cap goes back to 0, where
                // Add trims nothing.
                Settings.UndoSteps = 0;
            }
        }

        [Fact]
        public void ArrowKeysMoveTheSelectionToTheNearestNodeThatWay()
        {
            StartProgram(WriteSamplePaper());
            Click(MouseButtons.Left, 110, 120);
            Form.ProcessKey(Keys.Right);
            Assert.Equal(new[] { false, true }, Nodes.Select(n => n.IsSelected));
            Form.ProcessKey(Keys.Up);
            Assert.Equal(new[] { true, false }, Nodes.Select(n => n.IsSelected));
        }

        [Fact]
        public void NoKeyActsWhileAnEditorIsOpen()
        {
            StartProgram(WriteSamplePaper());
            ActionsForNode.EditNodeUnderMouse(0);
            Assert.False(Form.ProcessKey(Keys.Delete));
            Assert.Equal(2, Nodes.Length);
        }

        [Fact]
        public void AboutShowsTheAboutText()
        {
            StartProgram();
            Dialogs.Seen.Clear();
            // The answer is queued before the menu click because the About box is modal and holds
            // up the click until it closes.
            Dialogs.Answer("OK");
            ClickMenu("Help", "About");
            Assert.Equal(new[] { "About " + Settings.ApplicationName }, Dialogs.Seen);
        }
    }
}
