/*
 * Runs the file commands of the main form against papers written into the test folder: starting
 * with a file, Open, Save, New, closing with unsaved changes, files that hold no nodes, and Save
 * As with images. Modal dialogs are answered through Dialogs, whose answer is queued before the
 * command that opens them. Results are read from the window title, Settings.CurrentFilename, the
 * nodes and the saved XML.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Paper.Tests
{
    public class FileTests : TestPaper
    {
        [Fact]
        public void StartWithAFileShowsItsNameAndItsNodes()
        {
            StartProgram(WriteSamplePaper());
            Assert.Equal("sample.paper - " + Settings.ApplicationName, Form.Text);
            Assert.Equal(new[] { "Root", "Child" }, Nodes.Select(n => n.Text));
            Assert.Single(Links);
            Assert.Equal(10, GraphicScreen.ZeroX);
        }

        [Fact]
        public void OpenAsksForTheFile()
        {
            string file = WriteSamplePaper();
            StartProgram();
            // While Ctrl+O is still inside the modal file dialog, the timer types the path into it
            // and clicks Open.
            Dialogs.Answer("Open", file);
            Assert.True(Form.ProcessKey(Keys.Control | Keys.O));
            Assert.Equal("sample.paper - " + Settings.ApplicationName, Form.Text);
            Assert.Equal(2, Nodes.Length);
        }

        [Fact]
        public void SaveWritesTheNewNodeToTheOpenFile()
        {
            string file = WriteSamplePaper();
            StartProgram(file);
            GraphicScreen.PanelMouseX = 400;
            GraphicScreen.PanelMouseY = 300;
            GraphicScreen.CreateNodeUnderMouse(false);
            // No dialog answer is queued here, so Ctrl+S has to write to the file already open
            // without asking for a name.
            Form.ProcessKey(Keys.Control | Keys.S);
            XmlDocument saved = new XmlDocument();
            // With no resolver, the document loads without fetching any external resource it
            // names.
            saved.XmlResolver = null;
            saved.Load(file);
            Assert.Equal(3, saved.GetElementsByTagName("node").Count);
            Assert.Equal("sample.paper - " + Settings.ApplicationName, Form.Text);
        }

        [Fact]
        public void NewEmptiesThePaperWithoutAskingWhenNothingChanged()
        {
            StartProgram(WriteSamplePaper());
            // No change has been made since the file opened, so New asks nothing and no dialog
            // needs an answer.
            Form.ProcessKey(Keys.Control | Keys.N);
            Assert.Empty(Nodes);
            Assert.Equal("Untitled - " + Settings.ApplicationName, Form.Text);
            Assert.Equal("", Settings.CurrentFilename);
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksAndCancelKeepsTheWindow()
        {
            StartProgram(WriteSamplePaper());
            GraphicScreen.CreateNodeUnderMouse(false);
            PieceOfPaperQueue.Add();
            Dialogs.Seen.Clear();
            Dialogs.Answer("Cancel");
            // Cancel in the question stops the close, so the form is not disposed; No then closes
            // it without saving.
            Form.Close();
            Assert.False(Form.IsDisposed);
            Assert.Equal(new[] { "Save File?" }, Dialogs.Seen);
            Dialogs.Answer("No");
            Form.Close();
            Assert.True(Form.IsDisposed);
        }

        [Fact]
        public void ASaveCancelledAfterYesKeepsTheUnsavedPaperAndTheWindow()
        {
            StartProgram();
            GraphicScreen.CreateNodeUnderMouse(false);
            PieceOfPaperQueue.Add();
            // Yes asks for a file name; the save dialog is left to the watchdog, which cancels it.
            Dialogs.Answer("Yes");
            // Because the save that follows Yes is cancelled, New is abandoned and the single node
            // stays; the later close is stopped the same way.
            Form.ProcessKey(Keys.Control | Keys.N);
            Assert.Single(Nodes);
            Dialogs.Answer("Yes");
            Form.Close();
            Assert.False(Form.IsDisposed);
            Dialogs.Answer("No");
            Form.Close();
        }

        [Fact]
        public void AFileThatOpensNoNodesLeavesTheOpenPaperUnderItsOwnName()
        {
            string file = WriteSamplePaper();
            StartProgram(file);
            string empty = Path.Combine(Folder, "empty.paper");
            File.WriteAllText(empty, "<paper x=\"0\" y=\"0\"></paper>");
            string other = Path.Combine(Folder, "other.paper");
            File.WriteAllText(other, "<notes/>");
            // empty.paper has a paper element but no nodes and needs no answer; other.paper has no
            // paper element and brings up a dialog that is answered OK. Neither one replaces the
            // open sample.
            ActionsForFile.OpenFileWithoutDialog(empty);
            Dialogs.Answer("OK");
            ActionsForFile.OpenFileWithoutDialog(other);
            Assert.Equal("sample.paper - " + Settings.ApplicationName, Form.Text);
            Assert.Equal(file, Settings.CurrentFilename);
            Assert.Equal(2, Nodes.Length);
        }

        [Fact]
        public void SaveAsWithImagesCopiesTheIconsAndTheCopyOpensWithThem()
        {
            string iconFolder = Path.Combine(Folder, "icons");
            Directory.CreateDirectory(iconFolder);
            // A bundled icon is copied in as star.png, into a folder of its own, so the saved copy
            // can only find it if Save As copies it beside the paper.
            File.Copy(Path.Combine(Application.StartupPath, "Images", "FileExtensions", "{Folder32}.png"), Path.Combine(iconFolder, "star.png"));
            StartProgram(WriteSamplePaper());
            Assert.True(Nodes[1].ChangeIcon(Path.Combine(iconFolder, "star.png")));
            // An icon file that is gone by the time of saving keeps its path, and the rest is saved.
            string gone = Path.Combine(iconFolder, "gone.png");
            File.Copy(Path.Combine(iconFolder, "star.png"), gone);
            Assert.True(Nodes[0].ChangeIcon(gone));
            File.Delete(gone);
            string copyFolder = Path.Combine(Folder, "copy");
            Directory.CreateDirectory(copyFolder);
            string copy = Path.Combine(copyFolder, "copy.paper");

            Dialogs.Answer("Save", copy);
            Form.menuStrip.Items.OfType<ToolStripMenuItem>().First().DropDownItems.OfType<ToolStripMenuItem>()
                .First(i => i.Text.StartsWith("Save As with")).PerformClick();

            Assert.Equal("copy.paper - " + Settings.ApplicationName, Form.Text);
            Assert.True(File.Exists(Path.Combine(copyFolder, "star.png")));
            Assert.Contains("icon=\"star.png\"", File.ReadAllText(copy));
            // star.png is stored by its bare name beside the copy, while the missing gone.png
            // keeps the full path it had.
            Assert.Contains("icon=\"" + gone + "\"", File.ReadAllText(copy));
            // With the icon folder deleted, the reopened paper can find star.png only in the
            // copy's folder.
            Directory.Delete(iconFolder, true);
            Assert.True(ActionsForFile.OpenFileWithoutDialog(copy));
            // Backslashes in the stored path are turned into slashes before GetFullPath, so the
            // path compares equal on systems that use slashes.
            Assert.Equal(Path.Combine(copyFolder, "star.png"), Path.GetFullPath(Nodes[1].IconFilename.Replace('\\', '/')));
            Assert.Equal(32, Nodes[1].IconWidth);
        }
    }
}
