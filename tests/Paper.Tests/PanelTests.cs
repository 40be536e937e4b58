/*
 * Exercise the drawing panel of the main window: drawing into a bitmap, clicks, drags,
 * double-clicks, the wheel, hovering, Delete and drag-and-drop, sent by reflection to the panel's
 * protected handlers. Expected points come from the sample paper's node coordinates plus its ZeroX
 * 10 and ZeroY 20. Snapping to the grid shows in values such as 125 and 85. Some tests change
 * state shared by the whole process, such as PATH and static Settings flags, and set it back in a
 * finally block so that later tests start the same way.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    /// <summary>
    /// The sample paper is shown with ZeroX 10 and ZeroY 20: Root is at (110, 120) on the panel
    /// and Child at (310, 220).
    /// </summary>
    public class PanelTests : TestPaper
    {
        [Fact]
        public void ThePaperIsDrawnWithItsNodesAndLinks()
        {
            StartProgram(WriteSamplePaper());
            Node root = Nodes[0];
            root.Status = 100;
            root.Comment = "note";
            // Hovering Root makes the draw include Root's comment box.
            Paper.CurrentHoverNodeIndex = 0;
            // The size of the comment text locates a point inside the drawn comment box.
            SizeF comment = GraphicScreen.MeasureStringClassic("note", Settings.DefaultFontForComment);
            using (Bitmap bitmap = new Bitmap(500, 400))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    GraphicScreen.Draw(g);
                }
                // (450, 350) is empty paper, so that pixel shows the background colour.
                Assert.Equal(Settings.ColorBackground.ToArgb(), bitmap.GetPixel(450, 350).ToArgb());
                // (110, 120) is where Root sits on the panel; it holds the gray icon pixel.
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bitmap.GetPixel(110, 120).ToArgb());
                // (210, 170) is halfway between Root and Child, on the link line.
                Assert.NotEqual(Settings.ColorBackground.ToArgb(), bitmap.GetPixel(210, 170).ToArgb());
                // StatusX and StatusY are paper coordinates, so ZeroX 10 and ZeroY 20 are added to
                // reach the bitmap pixel.
                Assert.Equal(Settings.ColorStatusForeground.ToArgb(), bitmap.GetPixel(root.StatusX + 10 + 30, root.StatusY + 20 + 1).ToArgb());
                // The comment mark sits 4 pixels inside Root's top right corner.
                Assert.Equal(Settings.ColorCommentIcon.ToArgb(), bitmap.GetPixel(root.SelectX + 10 + root.SelectWidth - 4, root.SelectY + 20 + 4).ToArgb());
                Assert.Equal(Settings.ColorCommentBackground.ToArgb(), bitmap.GetPixel(root.SelectX + root.SelectWidth + 14 + (int)comment.Width + 4,
                    root.SelectY + 20 + (int)comment.Height + 2).ToArgb());
            }
        }

        [Fact]
        public void DoubleClickOnEmptyPaperAddsANodeOnTheGridWithItsEditor()
        {
            // With no file opened, ZeroX and ZeroY stay 0, so panel and paper points are the same.
            StartProgram();
            Mouse("MouseDoubleClick", MouseButtons.Left, 123, 87);
            Node node = Nodes.Single();
            // The double-click at 123 and 87 lands on the grid points 125 and 85.
            Assert.Equal(new[] { 125, 85 }, new[] { node.X, node.Y });
            Assert.True(Form.contextMenuNode.Visible);
            Form.contextMenuTextBoxText.Text = "typed";
            // Text typed in the editor box reaches the node at once, before any Enter.
            Assert.Equal("typed", node.Text);
        }

        [Fact]
        public void DraggingANodeMovesItOnTheGridAndItsLinkFollows()
        {
            StartProgram(WriteSamplePaper());
            float linkTextX = Links[0].TextX;
            // The drag moves 33 right and 17 down, so Root goes from (100, 100) to (133, 117) and
            // snaps to (135, 115).
            Drag(MouseButtons.Left, 110, 120, 143, 137);
            Assert.Equal(new[] { 135, 115 }, new[] { Nodes[0].X, Nodes[0].Y });
            Assert.NotEqual(linkTextX, Links[0].TextX);
            // The whole drag, with its several moves, leaves the undo queue at two entries.
            Assert.Equal(2, PieceOfPaperQueue.Queue.Count);
        }

        [Fact]
        public void ARectangleOnEmptyPaperSelectsTheNodesInIt()
        {
            StartProgram(WriteSamplePaper());
            // The rectangle from (250, 150) to (400, 300) holds Child at (310, 220) but not Root
            // at (110, 120).
            Drag(MouseButtons.Left, 250, 150, 400, 300);
            Assert.Equal(new[] { false, true }, Nodes.Select(n => n.IsSelected));
            // A plain click on Root selects it alone and clears the rectangle's selection.
            Click(MouseButtons.Left, 110, 120);
            Assert.Equal(new[] { true, false }, Nodes.Select(n => n.IsSelected));
        }

        [Fact]
        public void RightDragLinksTwoNodesOrMakesANewLinkedNodeStyledLikeTheSource()
        {
            StartProgram(WriteSamplePaper());
            // A right drag from Child that ends on Root adds a link from n2 to n1.
            Drag(MouseButtons.Right, 310, 220, 110, 120);
            Assert.Contains(Links, l => l.FromNodeID == "n2" && l.ToNodeID == "n1");

            Nodes[1].TextColor = Color.Red;
            // A right drag that ends on empty paper makes a new node. (412, 331) less the offset
            // (10, 20) is (402, 311), which snaps to (400, 310).
            Drag(MouseButtons.Right, 310, 220, 412, 331);
            Node made = Nodes.Last();
            Assert.Equal(new[] { 400, 310 }, new[] { made.X, made.Y });
            Assert.Equal(Color.Red, made.TextColor);
            Assert.Contains(Links, l => l.FromNodeID == "n2" && l.ToNodeID == made.ID);
            Assert.True(Form.contextMenuNode.Visible);
            // The editor opens for the new node, and the link line that followed the drag is no
            // longer drawn.
            Assert.False(Paper.DrawCreatingLink);
        }

        [Fact]
        public void DoubleClickOnANodeOpensItsShortcutOrElseItsEditor()
        {
            string opener = Path.Combine(Folder, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(Folder, "opened") + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Folder + ":" + path);
            try
            {
                StartProgram(WriteSamplePaper());
                Nodes[0].ShortcutTo = "/some where/file.txt";
                for (int i = 0; i < 2; i++)
                {
                    // Two clicks in a row make a double-click on Root.
                    Click(MouseButtons.Left, 110, 120);
                }
                // The opener runs as a separate process, so the test polls up to 50 times, 100 ms
                // apart, for its output file.
                for (int wait = 0; wait < 50 && !File.Exists(Path.Combine(Folder, "opened")); wait++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal("/some where/file.txt", File.ReadAllText(Path.Combine(Folder, "opened")).Trim());
                // Root has a shortcut, so the double-click opens the shortcut and not the editor.
                Assert.False(Form.contextMenuNode.Visible);

                for (int i = 0; i < 2; i++)
                {
                    // Child has no shortcut, so its double-click opens the editor instead.
                    Click(MouseButtons.Left, 310, 220);
                }
                Assert.True(Form.contextMenuNode.Visible);
                Assert.Equal("Child", Form.contextMenuTextBoxText.Text);
            }
            finally
            {
                // PATH is process-wide, so it is restored even if an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void TheWheelZoomsToSchematicViewAroundTheMouseAndBack()
        {
            StartProgram(WriteSamplePaper());
            Mouse("MouseMove", MouseButtons.None, 310, 220);
            // A wheel step of -120 over Child switches to schematic view around the mouse. Child
            // goes from (300, 200) to one fifth, (60, 40). ZeroX and ZeroY become 250 and 180,
            // which keeps Child under the pointer at (310, 220).
            Mouse("MouseWheel", MouseButtons.None, 310, 220, -120);
            Assert.True(Paper.IsSchematicView);
            Assert.Equal(new[] { 60, 40 }, new[] { Nodes[1].X, Nodes[1].Y });
            Assert.Equal(new[] { 310, 220 }, new[] { Nodes[1].X + GraphicScreen.ZeroX, Nodes[1].Y + GraphicScreen.ZeroY });
            Assert.Equal(Settings.DefaultFont.Size / 5, Nodes[1].TextFont.Size, 3);

            // The opposite step brings back the normal scale, Child's place at (300, 200) and the
            // offset (10, 20).
            Mouse("MouseWheel", MouseButtons.None, 310, 220, 120);
            Assert.False(Paper.IsSchematicView);
            Assert.Equal(new[] { 300, 200, 10, 20 }, new[] { Nodes[1].X, Nodes[1].Y, GraphicScreen.ZeroX, GraphicScreen.ZeroY });
            Assert.Equal(Settings.DefaultFont.Size, Nodes[1].TextFont.Size, 3);
        }

        [Fact]
        public void TheWheelScrollsWhenItDoesNotZoom()
        {
            StartProgram(WriteSamplePaper());
            // With zoom off, the wheel scrolls instead: one step of -120 moves ZeroY from 20 to
            // -40, that is 60 pixels.
            Settings.UseMouseScrollForZoom = false;
            try
            {
                Mouse("MouseWheel", MouseButtons.None, 200, 200, -120);
                Assert.Equal(20 - 60, GraphicScreen.ZeroY);
                Assert.False(Paper.IsSchematicView);
            }
            finally
            {
                // Settings are static, so the flag is set back for the tests that follow.
                Settings.UseMouseScrollForZoom = true;
            }
        }

        [Fact]
        public void MiddleDragScrollsThePaperAndTheOffsetIsSavedAndRestored()
        {
            string file = WriteSamplePaper();
            StartProgram(file);
            // The middle drag moves 50 left and 40 down, so the offset (10, 20) becomes (-40, 60).
            Drag(MouseButtons.Middle, 400, 300, 350, 340);
            Assert.Equal(new[] { -40, 60 }, new[] { GraphicScreen.ZeroX, GraphicScreen.ZeroY });
            Form.ProcessKey(Keys.Control | Keys.S);
            // Saving writes the offset as the x and y of the paper element.
            Assert.Contains("<paper x=\"-40\" y=\"60\" >", File.ReadAllText(file));
            // ZeroX is reset first, so the reopened file must supply -40 again.
            GraphicScreen.ZeroX = 0;
            ActionsForFile.OpenFileWithoutDialog(file);
            Assert.Equal(-40, GraphicScreen.ZeroX);
        }

        [Fact]
        public void SavingInSchematicViewWritesTheNormalScale()
        {
            string file = WriteSamplePaper();
            StartProgram(file);
            // The first item of the View menu switches to schematic view.
            Form.menuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "View").DropDownItems[0].PerformClick();
            Assert.True(Paper.IsSchematicView);
            Nodes[1].Text = "changed";
            Form.ProcessKey(Keys.Control | Keys.S);
            // The file keeps the normal-scale place (300, 200) and the default font size, not the
            // scaled schematic values.
            Assert.Contains("x=\"300\" y=\"200\"", File.ReadAllText(file));
            Assert.Contains("fontsize=\"" + Settings.DefaultFont.Size + "\"", File.ReadAllText(file));
        }

        [Fact]
        public void HoverFollowsTheMouseOverNodesLinkLinesAndLinkTexts()
        {
            StartProgram(WriteSamplePaper());
            Link link = Links[0];
            // (210, 173) is 3 pixels below the middle of the link line from (110, 120) to (310,
            // 220), close enough to hover the link. (210, 180) is 10 pixels off and hovers
            // nothing.
            Mouse("MouseMove", MouseButtons.None, 210, 173);
            Assert.Equal(new[] { -1, 0 }, new[] { Paper.CurrentHoverNodeIndex, Paper.CurrentHoverLinkIndex });
            Mouse("MouseMove", MouseButtons.None, 210, 180);
            Assert.Equal(-1, Paper.CurrentHoverLinkIndex);
            // Link text boxes are in paper coordinates, so 10 and 20 are added. The point lies 2
            // pixels inside the text box's right and top edges.
            Mouse("MouseMove", MouseButtons.None, (int)(link.TextSelectX + link.TextSelectWidth - 2) + 10, (int)link.TextSelectY + 2 + 20);
            Assert.Equal(0, Paper.CurrentHoverLinkIndex);

            Mouse("MouseMove", MouseButtons.None, 110, 120);
            Assert.Equal(new[] { 0, -1 }, new[] { Paper.CurrentHoverNodeIndex, Paper.CurrentHoverLinkIndex });
            // Hovering Root marks its child with the hover-child background. Hovering Child then
            // marks Root as the parent.
            Assert.True(Nodes[1].UseHoverChildBackgroundColor);
            Mouse("MouseMove", MouseButtons.None, 310, 220);
            Assert.False(Nodes[1].UseHoverChildBackgroundColor);
            Assert.True(Nodes[0].UseHoverParentBackgroundColor);
        }

        [Fact]
        public void DeleteRemovesTheHoveredLinkElseTheSelectedNodes()
        {
            StartProgram(WriteSamplePaper());
            // Child is selected first, but with the link hovered, Delete removes only the link.
            Click(MouseButtons.Left, 310, 220);
            Mouse("MouseMove", MouseButtons.None, 210, 173);
            Form.ProcessKey(Keys.Delete);
            Assert.Empty(Links);
            Assert.Equal(2, Nodes.Length);
            Mouse("MouseMove", MouseButtons.None, 450, 350);
            // Over empty paper, Delete removes the selected Child.
            Form.ProcessKey(Keys.Delete);
            Assert.Equal(new[] { "Root" }, Nodes.Select(n => n.Text));
        }

        [Fact]
        public void DroppedFoldersFilesAndLinksBecomeNodesWithShortcuts()
        {
            StartProgram();
            string folder = Path.Combine(Folder, "a folder");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(Folder, "notes.txt");
            File.WriteAllText(file, "");
            DataObject data = new DataObject(DataFormats.FileDrop, new[] { folder, file });
            // The drop event carries screen coordinates, so the panel point (100, 50) is converted
            // first.
            Point screen = Form.panelGraphics.PointToScreen(new Point(100, 50));
            // OnDragDrop is protected, so it is invoked by reflection, in the same way TestPaper
            // sends mouse events.
            typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Form.panelGraphics, new object[] { new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.Copy) });

            Assert.Equal(new[] { "a folder", "notes.txt" }, Nodes.Select(n => n.Text));
            Assert.Equal(new[] { folder, file }, Nodes.Select(n => n.ShortcutTo));
            Assert.EndsWith("{Folder16}.png", Nodes[0].IconFilename);
            Assert.EndsWith("{File16}.png", Nodes[1].IconFilename);
            // Several dropped items are stacked: the second sits Settings.OffsetForInsertY below
            // the first.
            Assert.Equal(new[] { 100, 50, 100, 50 + Settings.OffsetForInsertY }, new[] { Nodes[0].X, Nodes[0].Y, Nodes[1].X, Nodes[1].Y });

            // A file URI is turned back into the local path for the shortcut.
            GraphicScreen.DropFileToPaper(new Uri(file).AbsoluteUri);
            Assert.Equal(file, Nodes[2].ShortcutTo);
            // With large icons switched on, the hyperlink node gets the 32-pixel icon.
            Settings.UseLargeIconsForDragAndDrop = true;
            try
            {
                GraphicScreen.DropHyperlinkToPaper("http://example.com/page", "Example");
                Assert.Equal(new[] { "Example", "http://example.com/page" }, new[] { Nodes[3].Text, Nodes[3].ShortcutTo });
                Assert.EndsWith("{Hyperlink32}.png", Nodes[3].IconFilename);
            }
            finally
            {
                Settings.UseLargeIconsForDragAndDrop = false;
            }
            // Each of the three drops counts as one step, the drop of two items included.
            Assert.Equal(3, PieceOfPaperQueue.Pointer);
        }
    }
}
