/*
 * Check the XML layer that saves and reads paper files. One test makes a full round trip of every
 * node and link field, one opens a broken file through the main window, and one reads a node whose
 * icon file is missing. Errors are returned as strings, from SavePaperToFile and in
 * XmlDataLayer.lastError, and both are empty when nothing failed.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    public class XmlDataLayerTests : TestPaper
    {
        [Fact]
        public void NodesAndLinksKeepEveryFieldThroughAFile()
        {
            StartProgram();
            string iconFolder = Path.Combine(Folder, "icons");
            Directory.CreateDirectory(iconFolder);
            string icon = Path.Combine(iconFolder, "big.png");
            File.Copy(Path.Combine(Application.StartupPath, "Images", "{Hyperlink32}.png"), icon);
            // The comment and the shortcut hold characters that XML must escape, and both colours
            // carry alpha values.
            Node alpha = new Node(50, 60, "Alpha", new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold | FontStyle.Italic),
                Color.FromArgb(128, 10, 20, 30), Color.FromArgb(200, 1, 2, 3), icon, "a <comment>", 40, "http://x.example/a?b=1&c=2");
            PaperNow.AddNode(alpha);
            // Beta keeps the default font, so the read can be checked for Settings.DefaultFont.
            Node beta = new Node(150, 160, "Beta");
            PaperNow.AddNode(beta);
            Link link = new Link(alpha.ID, beta.ID, "relates", new Font(FontFamily.GenericSerif, 9, FontStyle.Underline | FontStyle.Strikeout),
                Color.FromArgb(100, 5, 6, 7), Color.FromArgb(255, 250, 240, 10));
            link.LinkWidth = 30;
            PaperNow.AddLink(link);
            string file = Path.Combine(Folder, "round.paper");

            // 3 and 4 are saved as the paper's offset, which GetZeroXYFromFile reads back.
            Assert.Equal("", XmlDataLayer.SavePaperToFile(file, 3, 4, false));
            PieceOfPaper read = XmlDataLayer.GetNodesFromFile(file);

            Assert.Equal("", XmlDataLayer.lastError);
            Assert.Equal(new[] { 3, 4 }, XmlDataLayer.GetZeroXYFromFile(file));
            Node readAlpha = read.Nodes[0];
            Assert.Equal(new object[] { alpha.ID, 50, 60, "Alpha", "a <comment>", 40, "http://x.example/a?b=1&c=2", icon, 32 },
                new object[] { readAlpha.ID, readAlpha.X, readAlpha.Y, readAlpha.Text, readAlpha.Comment, readAlpha.Status,
                    readAlpha.ShortcutTo, readAlpha.IconFilename, readAlpha.IconWidth });
            // Fonts are compared whole and colours by ARGB, so the alpha is checked too.
            Assert.Equal(alpha.TextFont, readAlpha.TextFont);
            Assert.Equal(alpha.TextColor.ToArgb(), readAlpha.TextColor.ToArgb());
            Assert.Equal(alpha.BackgroundColor.ToArgb(), readAlpha.BackgroundColor.ToArgb());
            Assert.Equal(Settings.DefaultFont, read.Nodes[1].TextFont);
            Link readLink = read.Links[0];
            Assert.Equal(new object[] { alpha.ID, beta.ID, "relates", 30 },
                new object[] { readLink.FromNodeID, readLink.ToNodeID, readLink.Text, readLink.LinkWidth });
            Assert.Equal(link.Font, readLink.Font);
            Assert.Equal(link.TextColor.ToArgb(), readLink.TextColor.ToArgb());
            Assert.Equal(link.BackgroundColor.ToArgb(), readLink.BackgroundColor.ToArgb());
        }

        [Fact]
        public void ABrokenFileIsReportedAndThePaperStaysUntitled()
        {
            string file = Path.Combine(Folder, "broken.paper");
            File.WriteAllText(file, "<paper><node id=\"n1\"");
            StartProgram();
            Dialogs.Seen.Clear();
            // The OK answer closes the error message, and only one Error dialog is expected.
            Dialogs.Answer("OK");
            ActionsForFile.OpenFileWithoutDialog(file);
            Assert.Equal(new[] { "Error" }, Dialogs.Seen);
            // The failed open leaves the title and the current file of an untitled paper.
            Assert.Equal("Untitled - " + Settings.ApplicationName, Form.Text);
            Assert.Equal("", Settings.CurrentFilename);
        }

        [Fact]
        public void ANodeWhoseIconIsMissingGetsTheDefaultIconAndTheErrorNamesIt()
        {
            string file = Path.Combine(Folder, "missing.paper");
            File.WriteAllText(file, "<paper><node id=\"n1\" icon=\"gone.png\" x=\"1\" y=\"2\" status=\"0\"><text>A</text></node></paper>");
            PieceOfPaper read = XmlDataLayer.GetNodesFromFile(file);
            // The error names the node ID and the missing file, and the read still returns the
            // node with the default gray icon.
            Assert.Contains("Error in `n1` node : File not found: gone.png", XmlDataLayer.lastError);
            Assert.EndsWith("GrayDot2.png", read.Nodes[0].IconFilename);
        }
    }
}
