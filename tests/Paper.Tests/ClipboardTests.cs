/*
 * Drives copy, cut and paste through the main form's key handling and checks the paper afterwards:
 * copied nodes come back with fresh IDs and their link, a cut takes nodes away with their links,
 * and three kinds of clipboard text each become a new node.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    public class ClipboardTests : TestPaper
    {
        [Fact]
        public void CopiedNodesArePastedAtTheMouseWithNewIDsAndTheirLink()
        {
            StartProgram(WriteSamplePaper());
            Form.ProcessKey(Keys.Control | Keys.A);
            Form.ProcessKey(Keys.Control | Keys.C);
            // The paste lands where the mouse is, so the mouse moves first: Root comes down at
            // (400, 300), and Child lands 200 to the right of it and 100 below it.
            Mouse("MouseMove", MouseButtons.None, 410, 320);
            Form.ProcessKey(Keys.Control | Keys.V);

            Assert.Equal(new[] { "n1", "n2", "n3", "n4" }, Nodes.Select(n => n.ID));
            Assert.Equal(new[] { "Root", "Child" }, Nodes.Skip(2).Select(n => n.Text));
            Assert.Equal(new[] { 400, 300, 600, 400 }, new[] { Nodes[2].X, Nodes[2].Y, Nodes[3].X, Nodes[3].Y });
            Assert.Contains(Links, l => l.FromNodeID == "n3" && l.ToNodeID == "n4" && l.Text == "leads");
            Assert.Equal(1, PieceOfPaperQueue.Pointer);

            // Pasted nodes whose new ID the pasted nodes hold already take the next free one.
            Clipboard.SetText("<node id=\"n1\" icon=\"GrayDot2.png\" x=\"0\" y=\"0\" status=\"0\"><text>A</text><link to=\"n5\"/></node>"
                + "<node id=\"n5\" icon=\"GrayDot2.png\" x=\"0\" y=\"50\" status=\"0\"><text>B</text></node>");
            // Clipboard n1 clashes with the paper's n1, and the next free number, n5, is held by
            // the other pasted node, so it becomes n6 while n5 keeps its ID, and the link follows
            // the renamed node.
            Form.ProcessKey(Keys.Control | Keys.V);
            Assert.Equal(new[] { "n1", "n2", "n3", "n4", "n6", "n5" }, Nodes.Select(n => n.ID));
            Assert.Contains(Links, l => l.FromNodeID == "n6" && l.ToNodeID == "n5");
        }

        [Fact]
        public void CutRemovesTheSelectedNodesThatPasteBrings()
        {
            StartProgram(WriteSamplePaper());
            // A left click on Child selects it alone, so the cut takes Child and the link that
            // ended on it.
            Click(MouseButtons.Left, 310, 220);
            Form.ProcessKey(Keys.Control | Keys.X);
            Assert.Equal(new[] { "Root" }, Nodes.Select(n => n.Text));
            Assert.Empty(Links);
            Form.ProcessKey(Keys.Control | Keys.V);
            Assert.Equal(new[] { "Root", "Child" }, Nodes.Select(n => n.Text));
        }

        [Fact]
        public void AUrlAPathAndPlainTextArePastedAsNodes()
        {
            StartProgram();
            string file = Path.Combine(Folder, "notes.txt");
            // An empty notes.txt is written first so the second text names a file on disk; its
            // label becomes the file name and its shortcut the full path.
            File.WriteAllText(file, "");
            foreach (string text in new[] { "http://example.com/page", file, "just some words" })
            {
                Clipboard.SetText(text);
                Form.ProcessKey(Keys.Control | Keys.V);
            }
            Assert.Equal(new[] { "http://example.com/page", "notes.txt", "just some words" }, Nodes.Select(n => n.Text));
            Assert.Equal(new[] { "http://example.com/page", file, "" }, Nodes.Select(n => n.ShortcutTo));
            Assert.EndsWith("{Hyperlink16}.png", Nodes[0].IconFilename);
        }
    }
}
