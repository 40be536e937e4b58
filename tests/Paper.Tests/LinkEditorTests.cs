/*
 * Works the link context menu and the link keys on the sample paper's link from n1 to n2, labelled
 * leads: editing its text and width, typing a width, deleting and undoing, converting it into a
 * node, and changing its font size and width from the keyboard.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    public class LinkEditorTests : TestPaper
    {
        void RightClickLinkText()
        {
            Link link = Links[0];
            // The centre of the link's text box is in paper coordinates, so the screen origin is
            // added to get the panel point; the mouse moves there first so the link is hovered
            // when the right click comes.
            int x = (int)(link.TextSelectX + link.TextSelectWidth / 2) + GraphicScreen.ZeroX;
            int y = (int)(link.TextSelectY + link.TextSelectHeight / 2) + GraphicScreen.ZeroY;
            Mouse("MouseMove", MouseButtons.None, x, y);
            Click(MouseButtons.Right, x, y);
        }

        [Fact]
        public void TheLinkEditorChangesTextAndWidthAndDeletes()
        {
            StartProgram(WriteSamplePaper());
            RightClickLinkText();
            Assert.True(Form.contextMenuLink.Visible);
            Assert.Equal("leads", Form.contextMenuLinkTextBoxText.Text);
            Assert.Equal("10", Form.toolStripLinkWidthComboBox.Text);

            Form.contextMenuLinkTextBoxText.Text = "goes to";
            Form.toolStripLinkWidthComboBox.SelectedItem = "50";
            // Enter in the text box applies both the new text and the width picked in the combo
            // box, then closes the menu.
            KeyDown(Form.contextMenuLinkTextBoxText, Keys.Return);
            Assert.False(Form.contextMenuLink.Visible);
            Assert.Equal("goes to", Links[0].Text);
            Assert.Equal(50, Links[0].LinkWidth);

            RightClickLinkText();
            ClickItem(Form.contextMenuLink, "Delete");
            Assert.Empty(Links);
            // Undo brings the deleted link back with its edited text, so the edit was recorded as
            // a step of its own.
            PieceOfPaperQueue.Undo();
            Assert.Equal("goes to", Links[0].Text);
        }

        [Fact]
        public void AWidthTypedIntoTheBoxIsAppliedByEnter()
        {
            StartProgram(WriteSamplePaper());
            RightClickLinkText();
            Form.toolStripLinkWidthComboBox.ComboBox.Text = "30";
            // Under Mono the menu takes the keys typed into the box.
            Message enter = Message.Create(Form.contextMenuLink.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);
            Form.contextMenuLink.PreProcessControlMessage(ref enter);
            Assert.Equal(30, Links[0].LinkWidth);
        }

        [Fact]
        public void ConvertToNodePutsANodeWhereTheLinkBreaks()
        {
            StartProgram(WriteSamplePaper());
            RightClickLinkText();
            ClickItem(Form.contextMenuLink, "Convert to Node");
            Node made = Nodes.Last();
            // The link is split in two through the new node n3, and the node's context menu is
            // then open.
            Assert.Equal(new[] { "n1>n3", "n3>n2" }, Links.Select(l => l.FromNodeID + ">" + l.ToNodeID));
            Assert.Equal(new[] { 175, 140 }, new[] { made.X, made.Y });
            Assert.True(Form.contextMenuNode.Visible);
        }

        [Fact]
        public void KeysChangeTheFontSizeAndWidthOfTheHoveredLink()
        {
            StartProgram(WriteSamplePaper());
            Link link = Links[0];
            Mouse("MouseMove", MouseButtons.None, (int)link.TextSelectX + 12, (int)link.TextSelectY + 22);
            Form.ProcessKey(Keys.Control | Keys.Oemplus);
            Form.ProcessKey(Keys.Control | Keys.Shift | Keys.OemMinus);
            Assert.Equal(Settings.DefaultLinkFont.Size + Settings.FontIncrement, Links[0].Font.Size);
            Assert.Equal(5, Links[0].LinkWidth);
            Assert.Equal(Settings.DefaultFont.Size, Nodes[0].TextFont.Size);
            // One undo takes back only the width change and leaves the larger font, so each key
            // press is its own history step.
            PieceOfPaperQueue.Undo();
            Assert.Equal(new object[] { 10, Settings.DefaultLinkFont.Size + Settings.FontIncrement },
                new object[] { Links[0].LinkWidth, Links[0].Font.Size });

            // A font as small as the increment keeps its size.
            link = Links[0];
            link.Font = new System.Drawing.Font(link.Font.FontFamily, Settings.FontIncrement);
            // Coordinates are recomputed after the font change so the text box, and the hover
            // point taken from it, fit the smaller font.
            link.AssignAllDependentCoordinates();
            Mouse("MouseMove", MouseButtons.None, (int)link.TextSelectX + 12, (int)link.TextSelectY + 22);
            // Lowering the size by one increment would bring it to 0, so the size stays as it is.
            Form.ProcessKey(Keys.Control | Keys.OemMinus);
            Assert.Equal(Settings.FontIncrement, Links[0].Font.Size);
        }
    }
}
