/*
 * Exercise the node editor context menu and the node style commands of the main window, each test
 * starting from the two-node sample paper. Tests click or hover on the panel, press keys through
 * Form.ProcessKey or KeyDown on an editor box, then read back the nodes, links, undo queue and
 * editor items. Panel points are node coordinates plus the paper's ZeroX 10 and ZeroY 20, so (110,
 * 120) hits Root and (300 + 10, 200 + 20) = (310, 220) hits Child. A dialog is answered before the
 * click that shows it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    public class NodeEditorTests : TestPaper
    {
        [Fact]
        public void InsertAndCtrlEnterBuildATreeWhoseLabelsAreTypedInTheEditor()
        {
            StartProgram(WriteSamplePaper());
            // The click on Root selects it, so the Insert that follows adds the new nodes under
            // Root.
            Click(MouseButtons.Left, 110, 120);
            Form.ProcessKey(Keys.Insert);
            Assert.True(Form.contextMenuNode.Visible);
            Form.contextMenuTextBoxText.Text = "First";
            // Ctrl+Enter stores this node and keeps the editor open on another new node with the
            // same parent, as the links n1>n3 and n1>n4 show; plain Enter then stores the last one
            // and closes the editor.
            KeyDown(Form.contextMenuTextBoxText, Keys.Control | Keys.Return);
            Form.contextMenuTextBoxText.Text = "Second";
            KeyDown(Form.contextMenuTextBoxText, Keys.Return);

            Assert.False(Form.contextMenuNode.Visible);
            Assert.Equal(new[] { "Root", "Child", "First", "Second" }, Nodes.Select(n => n.Text));
            Assert.Equal(new[] { "n1>n2", "n1>n3", "n1>n4" }, Links.Select(l => l.FromNodeID + ">" + l.ToNodeID));
            // The second inserted node keeps the first one's X and sits Settings.OffsetForInsertY
            // lower.
            Assert.Equal(Nodes[2].X, Nodes[3].X);
            Assert.Equal(Nodes[2].Y + Settings.OffsetForInsertY, Nodes[3].Y);
        }

        [Fact]
        public void F2OpensTheEditorWhereStatusShortcutAndIDAreSet()
        {
            StartProgram(WriteSamplePaper());
            // Clicking Child selects it, so F2 opens the editor on node n2.
            Click(MouseButtons.Left, 310, 220);
            Form.ProcessKey(Keys.F2);
            Assert.Equal("Child", Form.contextMenuTextBoxText.Text);
            Assert.Equal("ID: n2", Form.toolStripMenuItemID.Text);
            // With no shortcut, the box shows Settings.NoShortcutText and Delete shortcut is
            // disabled.
            Assert.Equal(Settings.NoShortcutText, Form.contextMenuTextBoxShortcut.Text);
            Assert.False(Form.toolStripMenuItemDeleteShortcut.Enabled);

            Form.contextMenuTextBoxStatus.Text = "70";
            Form.contextMenuTextBoxShortcut.Text = "http://example.com";
            // Enter in the shortcut box stores both the status and the shortcut, then closes the
            // editor.
            KeyDown(Form.contextMenuTextBoxShortcut, Keys.Return);
            Assert.False(Form.contextMenuNode.Visible);
            Assert.Equal(70, Nodes[1].Status);
            Assert.Equal("http://example.com", Nodes[1].ShortcutTo);

            Form.ProcessKey(Keys.F2);
            Assert.True(Form.toolStripMenuItemDeleteShortcut.Enabled);
            // Deleting the shortcut empties ShortcutTo but leaves the status of 70 as it was.
            ClickItem(Form.contextMenuNode, "Delete shortcut");
            Assert.Equal("", Nodes[1].ShortcutTo);
            Assert.Equal(70, Nodes[1].Status);

            string file = WriteSamplePaper("target.paper");
            Form.ProcessKey(Keys.F2);
            // The Open answer is given first because the Shortcut... click shows the dialog, and
            // the chosen file becomes the shortcut.
            Dialogs.Answer("Open", file);
            ClickItem(Form.contextMenuNode, "Shortcut...");
            Assert.Equal(file, Nodes[1].ShortcutTo);
        }

        [Fact]
        public void AShortcutTypedIntoTheClickedBoxIsSaved()
        {
            StartProgram(WriteSamplePaper());
            Mouse("MouseMove", MouseButtons.None, 310, 220);
            // The move first makes Child the hovered node, so the right-click opens the editor on
            // Child.
            Click(MouseButtons.Right, 310, 220);
            TextBox box = Form.contextMenuTextBoxShortcut.TextBox;
            // A click focuses the box and puts the caret in it, where the typed text goes.
            box.Focus();
            Application.DoEvents();
            // Whatever the box showed before it had focus, only the typed path is expected to be
            // saved.
            box.Select(3, 0);
            box.SelectedText = "/tmp/notes.txt";
            KeyDown(Form.contextMenuTextBoxShortcut, Keys.Return);
            Assert.Equal("/tmp/notes.txt", Nodes[1].ShortcutTo);
        }

        [Fact]
        public void TheNextNodeEditedGetsNoShortcutOrStatusOfTheLastOne()
        {
            StartProgram(WriteSamplePaper());
            ActionsForNode.EditNodeUnderMouse(1);
            Form.contextMenuTextBoxStatus.Text = "40";
            Form.contextMenuTextBoxShortcut.Text = "/tmp/notes.txt";
            KeyDown(Form.contextMenuTextBoxShortcut, Keys.Return);
            // Root is edited right after Child and left with Escape; it must not take over Child's
            // status or shortcut.
            ActionsForNode.EditNodeUnderMouse(0);
            KeyDown(Form.contextMenuTextBoxText, Keys.Escape);
            Assert.Equal(new[] { "", "/tmp/notes.txt" }, Nodes.Select(n => n.ShortcutTo));
            // The undo history holds no record of the first node with the status of the last.
            Form.ProcessKey(Keys.Control | Keys.Z);
            // After the undo, Root still has status 0 and Child keeps 40.
            Assert.Equal(new[] { 0, 40 }, Nodes.Select(n => n.Status));
        }

        [Fact]
        public void EnterInTheStatusBoxEndsTheEditSoANewNodeLeavesTheNodeAsItWas()
        {
            StartProgram(WriteSamplePaper());
            Mouse("MouseMove", MouseButtons.None, 310, 220);
            Click(MouseButtons.Right, 310, 220);
            // The mouse over the box selects its item, so Mono's menu takes the Enter.
            Form.contextMenuTextBoxStatus.Select();
            Form.contextMenuTextBoxStatus.Text = "40";
            // 0x100 is the Win32 WM_KEYDOWN message, so the Enter goes through the menu's own
            // PreProcessMessage, the path a real key press takes.
            Message enter = Message.Create(Form.contextMenuNode.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);
            Form.contextMenuNode.PreProcessMessage(ref enter);
            Assert.False(Form.contextMenuNode.Visible);
            // A double-click on empty paper adds a node and opens its editor. Child keeping its
            // text and status 40 shows that the earlier edit was already closed.
            Mouse("MouseDoubleClick", MouseButtons.Left, 500, 400);
            Assert.Equal(new object[] { "Child", 40 }, new object[] { Nodes[1].Text, Nodes[1].Status });
        }

        [Fact]
        public void TheEditorsItemsChangeTheIconAndOpenTheColourDialog()
        {
            StartProgram(WriteSamplePaper());
            string icon = Path.Combine(Folder, "big.png");
            // A copy of the 32-pixel hyperlink image is used as the icon, so IconWidth 32 is
            // expected.
            File.Copy(Path.Combine(Application.StartupPath, "Images", "{Hyperlink32}.png"), icon);
            Mouse("MouseMove", MouseButtons.None, 310, 220);
            Click(MouseButtons.Right, 310, 220);
            Dialogs.Answer("Open", icon);
            ClickItem(Form.contextMenuNode, "Icon...");
            Assert.Equal(icon, Nodes[1].IconFilename);
            Assert.Equal(32, Nodes[1].IconWidth);

            // Mono's colour dialog gives a transparent colour when OK is clicked before a colour
            // is picked, so here the dialog is only opened and cancelled.
            ActionsForNode.EditNodeUnderMouse(1);
            // Only the dialogs shown from here on are counted.
            Dialogs.Seen.Clear();
            Dialogs.Answer("Cancel");
            ClickItem(Form.contextMenuNode, "Colour...");
            Assert.Equal(new[] { "Color" }, Dialogs.Seen);
            // After the cancel, no node is being edited, and the undo queue holds two entries.
            Assert.Equal(-1, Paper.CurrentEditedNodeIndex);
            Assert.Equal(2, PieceOfPaperQueue.Queue.Count);
        }

        [Fact]
        public void TheFontDialogKeepsTheStyleOfTheNodeInSchematicView()
        {
            StartProgram(WriteSamplePaper());
            Nodes[1].TextFont = new Font(Nodes[1].TextFont, FontStyle.Bold | FontStyle.Italic);
            // The bold and italic style set above must survive the font dialog's OK while the
            // paper is in schematic view.
            ClickMenu("View", "Schematic");
            ActionsForNode.EditNodeUnderMouse(1);
            Dialogs.Answer("OK");
            ClickItem(Form.contextMenuNode, "Font...");
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, Nodes[1].TextFont.Style);
        }

        [Fact]
        public void TheCommentWindowEditsTheCommentThatIsSavedAndShownOnHover()
        {
            string file = WriteSamplePaper();
            StartProgram(file);
            ActionsForNode.EditNodeUnderMouse(0);
            ClickItem(Form.contextMenuNode, "Comment...");
            // The comment window is a separate form, looked up among the open forms; Single fails
            // unless exactly one is open.
            FormComment window = Application.OpenForms.OfType<FormComment>().Single();
            Assert.Equal(Settings.DefaultFontForComment, window.textBoxComment.Font);
            window.textBoxComment.Text = "remember this";
            // Closing the window writes the text back to Root and records one undo step, which
            // moves the pointer to 1.
            window.Close();
            Assert.Equal("remember this", Nodes[0].Comment);
            Assert.Equal(1, PieceOfPaperQueue.Pointer);
            Form.ProcessKey(Keys.Control | Keys.S);
            // The saved file keeps the comment inside a CDATA section.
            Assert.Contains("<comment><![CDATA[remember this]]></comment>", File.ReadAllText(file));
        }

        [Fact]
        public void StyleKeysSwitchTheStyleOfTheSelectedNodes()
        {
            StartProgram(WriteSamplePaper());
            Form.ProcessKey(Keys.Control | Keys.A);
            Form.ProcessKey(Keys.Control | Keys.B);
            Form.ProcessKey(Keys.Control | Keys.U);
            Form.ProcessKey(Keys.Control | Keys.T);
            Form.ProcessKey(Keys.Control | Keys.I);
            Form.ProcessKey(Keys.Control | Keys.U);
            Assert.All(Nodes, n => Assert.Equal(FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout, n.TextFont.Style));
        }

        [Fact]
        public void FontSizeKeysChangeTheHoveredNodeElseTheSelectedNodes()
        {
            StartProgram(WriteSamplePaper());
            float size = Settings.DefaultFont.Size;
            // With Child hovered, Ctrl+Plus grows only Child, by 2 points.
            Mouse("MouseMove", MouseButtons.None, 310, 220);
            Form.ProcessKey(Keys.Control | Keys.Oemplus);
            Assert.Equal(new[] { size, size + 2 }, Nodes.Select(n => n.TextFont.Size));
            // Over empty paper the selection is used instead, and both nodes shrink by 2. Root
            // ends 2 below the default size and Child ends back at it.
            Mouse("MouseMove", MouseButtons.None, 450, 350);
            Form.ProcessKey(Keys.Control | Keys.A);
            Form.ProcessKey(Keys.Control | Keys.OemMinus);
            Assert.Equal(new[] { size - 2, size }, Nodes.Select(n => n.TextFont.Size));
        }

        [Fact]
        public void CopiedStyleAndIconArePastedOnTheSelectedNodes()
        {
            StartProgram(WriteSamplePaper());
            Nodes[0].TextFont = new Font(FontFamily.GenericSerif, 14, FontStyle.Bold);
            Nodes[0].TextColor = Color.Green;
            Nodes[0].IconFilename = Settings.DefaultHyperlinkIcon32;
            Nodes[0].AssignAllDependentCoordinates();
            Nodes[0].IsSelected = true;
            ClickMenu("Edit", "Copy Style");
            ClickMenu("Edit", "Copy Icon");
            Nodes[0].IsSelected = false;
            Nodes[1].IsSelected = true;
            // Paste Style carries the colour and the font size but not the icon: Child keeps its
            // default icon file until Paste Icon.
            ClickMenu("Edit", "Paste Style");
            Assert.Equal(new object[] { Color.Green, 14f, Settings.DefaultIcon },
                new object[] { Nodes[1].TextColor, Nodes[1].TextFont.Size, Path.GetFileName(Nodes[1].IconFilename) });
            ClickMenu("Edit", "Paste Icon");
            Assert.Equal(Settings.DefaultHyperlinkIcon32, Nodes[1].IconFilename);
            Assert.Equal(32, Nodes[1].IconWidth);
        }

        [Fact]
        public void AlignAndRemoveIntersectionsMoveTheSelectedNodes()
        {
            StartProgram(WriteSamplePaper());
            Form.ProcessKey(Keys.Control | Keys.A);
            // Align Horizontal puts both nodes at Y 150, halfway between 100 and 200.
            ClickMenu("Node", "Align Horizontal");
            Assert.Equal(new[] { 150, 150 }, Nodes.Select(n => n.Y));
            ClickMenu("Node", "Align Vertical");
            // Align Vertical gives both nodes the same X. The nodes are then apart, so their
            // selection boxes don't overlap vertically.
            Assert.Equal(Nodes[0].X, Nodes[1].X);
            Assert.True(Nodes[1].SelectY >= Nodes[0].SelectY + Nodes[0].SelectHeight || Nodes[0].SelectY >= Nodes[1].SelectY + Nodes[1].SelectHeight);
        }
    }
}
