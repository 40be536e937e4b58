/*
 * Runs the node commands of the paper editor: editing a node through its context menu, adding
 * child and sibling nodes, moving the selection with the arrow keys, deleting, changing fonts,
 * colours and icons, copying and pasting styles, and aligning selected nodes. Every method works
 * on the shared static state of Paper (the current piece of paper, the edited, hovered and
 * selected nodes) and redraws through GraphicScreen. Initialize must run first, because it stores
 * the form controls that almost every method uses. Most changes end with PieceOfPaperQueue.Add, so
 * each edit leaves one entry in that queue.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using ColorPicker;

namespace Paper
{
    /// <summary>
    /// Static holder for node commands; all of its state lives in static fields, so it serves one
    /// form and one context menu at a time.
    /// </summary>
    static class ActionsForNode
    {
        /// <summary>
        /// Controls of the node context menu, set by Initialize; the text, status and shortcut
        /// boxes show the edited node's values, and FillContextMenu fills them.
        /// </summary>
        private static System.Windows.Forms.ToolStripTextBox ContextMenuTextBoxText;
        private static System.Windows.Forms.ToolStripTextBox ContextMenuTextBoxShortcut;
        private static System.Windows.Forms.ToolStripComboBox ContextMenuTextBoxStatus;
        /// <summary>
        /// Public so that other code can show or close the same menu; CancelEditNode and the edit
        /// methods position and show it.
        /// </summary>
        public static System.Windows.Forms.ContextMenuStrip ContextMenuNode;



        /// <summary>
        /// Dialogs are shared and reused: each command first loads the current node value into the
        /// dialog and only writes back when the user confirms.
        /// </summary>
        private static System.Windows.Forms.FontDialog fontDialog1;

        private static ColorPickerDialog colorDialog;

        private static System.Windows.Forms.OpenFileDialog OpenFileDialogIcon;

        private static System.Windows.Forms.OpenFileDialog OpenFileDialogShortcut;

        /// <summary>
        /// Menu items whose state follows the edited node: the delete-shortcut item is enabled only
        /// when a shortcut is set, and the ID item shows the node ID when visible.
        /// </summary>
        private static System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShortcut;
        private static System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemDeleteShortcut;
        private static System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemID;
        /// <summary>
        /// Main form, read by GetContextMenuXY to turn the form position into room left on the
        /// screen.
        /// </summary>
        private static System.Windows.Forms.Form FormMain;

        /// <summary>
        /// Style copied by CopyStyle and written back by PasteStyle; it lasts until the next
        /// CopyStyle.
        /// </summary>
        private static Color copyStyleColor;
        private static Font copyStyleFont;
        private static Color copyStyleBackgroundColor;

        /// <summary>
        /// Icon copied by CopyIcon and pasted by PasteIcon, kept apart from the style values so the
        /// two kinds of copy do not overwrite each other.
        /// </summary>
        private static Image copyIconImage;
        private static String copyIconFilename;
        private static int copyIconWidth;
        private static int copyIconHeight;

        /// <summary>
        /// Third, independent copy buffer used only by CopyStyleAndIcon and PasteStyleAndIcon,
        /// holding style and icon together.
        /// </summary>
        private static Color copyStyleAndIconTextColor;
        private static Color copyStyleAndIconTextBackgroundColor;
        private static Font copyStyleAndIconTextFont;

        private static Image copyStyleAndIconIconImage;
        private static String copyStyleAndIconIconFilename;
        private static int copyStyleAndIconIconWidth;
        private static int copyStyleAndIconIconHeight;

        /// <summary>
        /// Node text at the moment editing started; CloseContextMenu and TextChanged compare the
        /// current text against it to decide whether the text was edited.
        /// </summary>
        private static String PreviousText;



        /// <summary>
        /// Stores the form's controls in the static fields; any other member that touches a menu
        /// control or dialog throws NullReferenceException if this has not run.
        /// </summary>
        public static void Initialize
            (
                System.Windows.Forms.ToolStripTextBox ContextMenuTextBoxText,
                System.Windows.Forms.ToolStripComboBox ContextMenuTextBoxStatus,
                System.Windows.Forms.ContextMenuStrip ContextMenuNode,
                System.Windows.Forms.FontDialog fontDialog1,
                ColorPickerDialog colorDialog,
                System.Windows.Forms.OpenFileDialog OpenFileDialogIcon,
                System.Windows.Forms.OpenFileDialog OpenFileDialogShortcut,
                System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShortcut,
                System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemDeleteShortcut,
                System.Windows.Forms.ToolStripTextBox ContextMenuTextBoxShortcut,
                System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemID,
                System.Windows.Forms.Form formMain
            )
        {
            ActionsForNode.ContextMenuTextBoxText = ContextMenuTextBoxText;
            ActionsForNode.ContextMenuTextBoxStatus = ContextMenuTextBoxStatus;
            ActionsForNode.ContextMenuNode = ContextMenuNode;
            ActionsForNode.fontDialog1 = fontDialog1;
            ActionsForNode.colorDialog = colorDialog;
            ActionsForNode.OpenFileDialogIcon = OpenFileDialogIcon;
            ActionsForNode.OpenFileDialogShortcut = OpenFileDialogShortcut;
            ActionsForNode.ToolStripMenuItemShortcut = ToolStripMenuItemShortcut;
            ActionsForNode.ToolStripMenuItemDeleteShortcut = ToolStripMenuItemDeleteShortcut;
            ActionsForNode.ContextMenuTextBoxShortcut = ContextMenuTextBoxShortcut;
            ActionsForNode.ToolStripMenuItemID = ToolStripMenuItemID;
            ActionsForNode.FormMain = formMain;

        }


        /// <summary>
        /// Lets the user pick a new text colour for the node being edited; does nothing when no
        /// node is in edit (index -1).
        /// </summary>
        public static void ChangeColor()
        {

            if (Paper.CurrentEditedNodeIndex == -1)
            {
                return;
            }


            Node node = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex];

            // The menu is closed before the modal dialog so it does not stay open over it; the
            // second Close after the dialog covers a menu reopened while the dialog was up.
            ContextMenuNode.Close();

            // Seeds the dialog with the current colour so that cancelling or confirming without a
            // change keeps the node as it was.
            colorDialog.SelectedColor = node.TextColor;

            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                node.TextColor = colorDialog.SelectedColor;
                // Queued only when the user confirms, so a cancelled dialog leaves no queue entry.
                PieceOfPaperQueue.Add();
            }

            ContextMenuNode.Close();
        }



        /// <summary>
        /// Picks a background colour for the edited node; Color.Empty on a node means it has no
        /// background of its own.
        /// </summary>
        public static void ChangeBackground()
        {
            if (Paper.CurrentEditedNodeIndex == -1)
            {
                return;
            }


            Node node = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex];

            ContextMenuNode.Close();

            // A node without its own background starts the dialog from the paper background
            // colour; a node with one overrides this on the next lines.
            colorDialog.SelectedColor = Settings.ColorBackground;


            if (node.BackgroundColor != Color.Empty)
            {
                colorDialog.SelectedColor = node.BackgroundColor;
            }

            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                // A fully transparent choice (alpha 0) is stored as Color.Empty, which turns the
                // node back into one without a background rather than keeping an invisible colour.
                if (colorDialog.SelectedColor.A == 0)
                {
                    node.BackgroundColor = Color.Empty;
                }
                else
                {
                    node.BackgroundColor = colorDialog.SelectedColor;
                }

                PieceOfPaperQueue.Add();
            }
        }


        /// <summary>
        /// Changes the edited node's font through the font dialog; in schematic view the size is
        /// converted so the dialog shows the size as seen on screen.
        /// </summary>
        public static void ChangeFont()
        {
            if (Paper.CurrentEditedNodeIndex == -1)
            {
                return;
            }

            fontDialog1.Font = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].TextFont;

            if (Paper.IsSchematicView)
            {
                // The node keeps its normal-view size; here it is scaled by ZoomOutMultiply for
                // display. If, for example, ZoomOutMultiply were 0.5, a stored 12 pt font would
                // show as 6 pt.
                fontDialog1.Font = new Font(fontDialog1.Font.Name, fontDialog1.Font.Size * Settings.ZoomOutMultiply, fontDialog1.Font.Style);
            }

            // Any result except Cancel is taken as acceptance.
            if (fontDialog1.ShowDialog() != DialogResult.Cancel)
            {
                Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].TextFont = fontDialog1.Font;



                if (Paper.IsSchematicView)
                {
                    // Scales the chosen size back with ZoomInMultiply, so with a multiplier of 2 a
                    // 6 pt choice is stored as 12 pt, matching the conversion made before the
                    // dialog opened.
                    Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].TextFont =
                        new Font
                        (
                            Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].TextFont.Name,
                            Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].TextFont.Size * Settings.ZoomInMultiply,
                            Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].TextFont.Style
                        );
                }


                // A new font changes the node's text size, so its dependent coordinates (selection
                // box and the like) are recomputed before the queue entry is made.
                Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].AssignAllDependentCoordinates();

                PieceOfPaperQueue.Add();
            }
            ContextMenuNode.Close();
        }


        /// <summary>
        /// Writes the status box into the edited node on each text change; text that
        /// Convert.ToInt32 cannot parse (empty, "-", letters, or out of int range) throws and is
        /// ignored, so the node keeps its last valid status.
        /// </summary>
        public static void ContextMenuNodeTextBoxStatus_TextChanged(object sender, EventArgs e)
        {
            try
            {
                Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].Status = Convert.ToInt32(ContextMenuTextBoxStatus.Text);
                // Runs on every parsed keystroke, so typing "12" adds two queue entries, one for 1
                // and one for 12.
                PieceOfPaperQueue.Add();
            }
            catch
            {
                
            }
        }



        /// <summary>
        /// Lets the user pick a new icon file for the edited node; errors from Node.ChangeIcon are
        /// shown in a message box and nothing is queued.
        /// </summary>
        public static void ContextMenuNodeChangeIcon_Click(object sender, EventArgs e)
        {

            // Start in the configured icon folder; replaced below by the folder of the node's
            // current icon when that file still exists.
            OpenFileDialogIcon.InitialDirectory = Settings.IconPath;

            String currentIconFilename = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].IconFilename;

            FileInfo currentIconFileInfo = new FileInfo(currentIconFilename);

            if (currentIconFileInfo.Exists)
            {
                OpenFileDialogIcon.InitialDirectory = currentIconFileInfo.DirectoryName;
            }



            if (OpenFileDialogIcon.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Node.ChangeIcon loads the chosen file; if it throws, the node is left to
                    // whatever that method did and no queue entry is made.
                    Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].ChangeIcon(OpenFileDialogIcon.FileName);
                    PieceOfPaperQueue.Add();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error");
                }
            }
            ContextMenuNode.Close();


        }



        /// <summary>
        /// Chooses a file for the edited node's shortcut. Only the shortcut text box is set here;
        /// the node's ShortcutTo is written later by SubmitShortcutChanges, which copies the box
        /// into the node.
        /// </summary>
        public static void ChangeShortcut()
        {
            // Hidden, not closed, so that the box keeps the value that will be written to the
            // node.
            ContextMenuNode.Hide();

            String currentShortcutToFilename = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].ShortcutTo;

            // A node with no shortcut yet has no file to start from, and FileInfo throws on ""
            if (File.Exists(currentShortcutToFilename))
            {
                FileInfo currentIconFileInfo = new FileInfo(currentShortcutToFilename);
                OpenFileDialogShortcut.InitialDirectory = currentIconFileInfo.DirectoryName;
                OpenFileDialogShortcut.FileName = currentIconFileInfo.Name;
            }



            // On OK the chosen path goes into the text box and the delete-shortcut item becomes
            // available; on Cancel the box keeps its old value.
            if (OpenFileDialogShortcut.ShowDialog() == DialogResult.OK)
            {
                ContextMenuTextBoxShortcut.Text = OpenFileDialogShortcut.FileName;

                if (OpenFileDialogShortcut.FileName.Length > 0)
                {
                    ToolStripMenuItemDeleteShortcut.Enabled = true;
                }
                else
                {
                    SubDeleteShortcut();
                }


                PieceOfPaperQueue.Add();

            }

            // Ends the edit in all cases, clearing CurrentEditedNodeIndex and redrawing.
            CancelEditNode();
        }



        private static void SubDeleteShortcut()
        {
        }


        /// <summary>
        /// Clears the shortcut box; the node's ShortcutTo becomes empty when SubmitShortcutChanges
        /// copies the empty box into it, since "" does not start with a space.
        /// </summary>
        public static void DeleteShortcut()
        {

            ContextMenuTextBoxShortcut.Text = "";
            PieceOfPaperQueue.Add();

            CancelEditNode();
        }


        /// <summary>
        /// Adds a sibling of the given node by adding a child to its first parent; a node with no
        /// parent (GetFirstParentNodeIndex returns -1) gets no sibling.
        /// </summary>
        public static void InsertBrotherNode(int cNodeIndex)
        {

            int parentNodeIndex = Paper.CurrentPieceOfPaper.GetFirstParentNodeIndex(cNodeIndex);

            if (parentNodeIndex == -1)
            {
                return;
            }

            AddSubNode(parentNodeIndex);

        }


        /// <summary>
        /// Chooses the node to add a sibling to: the first selected node if any, else the node
        /// under the mouse, else nothing happens.
        /// </summary>
        public static void InsertBrotherNode()
        {

            int selectedNodeIndex = Paper.CurrentPieceOfPaper.GetFirstSelectedNodeIndex();

            if (selectedNodeIndex != -1)
            {
                InsertBrotherNode(selectedNodeIndex);
                return;
            }


            int nodeIndexUnderMouse = GraphicScreen.GetNodeIndexUnderMouse();

            if (nodeIndexUnderMouse != -1)
            {
                InsertBrotherNode(nodeIndexUnderMouse);
                return;
            }

        }


        /// <summary>
        /// Adds a child to the first selected node, else to the node under the mouse; with neither,
        /// creates a free node at the mouse position.
        /// </summary>
        public static void InsertNode()
        {
            int cNodeIndex = Paper.CurrentPieceOfPaper.GetFirstSelectedNodeIndex();

            if (cNodeIndex != -1)
            {
                AddSubNode(cNodeIndex);
                return;
            }

            int nodeIndexUnderMouse = GraphicScreen.GetNodeIndexUnderMouse();

            if (nodeIndexUnderMouse != -1)
            {
                AddSubNode(nodeIndexUnderMouse);
                return;
            }

            // The free node gets no link, so it is the only branch here that queues after the
            // change itself; AddSubNode queues on its own.
            GraphicScreen.CreateNodeUnderMouse(true);
            PieceOfPaperQueue.Add();
        }


        /// <summary>
        /// Creates a child of the given node, links it, opens it for editing and returns its index.
        /// The queue entry is made before any change, then the menu is closed and the selection and
        /// hover cleared, so the new node ends up the only selected one.
        /// </summary>
        public static int AddSubNode(int cNodeIndex)
        {
            PieceOfPaperQueue.Add();

            CloseContextMenu();
            Paper.CurrentPieceOfPaper.DeselectAllNodes();
            Paper.CurrentHoverNodeIndex = -1;

            String cNodeID = Paper.CurrentPieceOfPaper.Nodes[cNodeIndex].ID;

            // An empty ID means the node has no children yet, which selects the default position
            // below.
            String belowChildNodeId = Paper.CurrentPieceOfPaper.GetLowerChildNodeID(cNodeID);

            // Default place is offset from the parent. For example, a parent at (100, 50) with
            // offsets 40 and 30 gives (140, 80).
            int newX = Paper.CurrentPieceOfPaper.Nodes[cNodeIndex].X + Settings.OffsetForInsertX;
            int newY = Paper.CurrentPieceOfPaper.Nodes[cNodeIndex].Y + Settings.OffsetForInsertY;

            // With children present, the new node goes one vertical offset below the lowest child
            // and in its column; a lowest child at (140, 110) with offset 30 places the new node
            // at (140, 140).
            if (belowChildNodeId != "")
            {
                Node belowNode = Paper.CurrentPieceOfPaper.GetNodeByID(belowChildNodeId);
                newX = belowNode.X;
                newY = belowNode.Y + Settings.OffsetForInsertY;
            }


            // true makes AddNodeToPaper open the new node in the context menu right away.
            Node newNode = AddNodeToPaper(newX, newY, true);


            //Link:
            Paper.CurrentPieceOfPaper.AddLink(cNodeID, newNode.ID);


            // The index is taken again by ID after linking and is what the caller gets back, also
            // leaving this node as the edited one.
            Paper.CurrentEditedNodeIndex = Paper.CurrentPieceOfPaper.GetNodeIndexByID(newNode.ID);
            GraphicScreen.RenderScreen();
            return Paper.CurrentEditedNodeIndex;
        }




        /// <summary>
        /// Each arrow wrapper maps to a direction code for SelectNodeByArrow: 0 up, 1 right, 2
        /// down, 3 left.
        /// </summary>
        public static void SelectNodeUp()
        {
            SelectNodeByArrow(0);
        }


        public static void SelectNodeDown()
        {
            SelectNodeByArrow(2);
        }

        public static void SelectNodeLeft()
        {

            SelectNodeByArrow(3);
        }

        public static void SelectNodeRight()
        {
            SelectNodeByArrow(1);
        }


        /// <summary>
        /// Moves the selection one node in the given direction, scrolls it into view and redraws.
        /// With no node selected it selects the node at the screen centre instead of moving.
        /// </summary>
        private static void SelectNodeByArrow(int arrowDirection)
        {
            // With one node or none there is nowhere to move, so nothing is queued or changed.
            if (Paper.CurrentPieceOfPaper.CountOfNodes <= 1)
            {
                return;
            }

            PieceOfPaperQueue.Add();

            int selectedNodeIndex = Paper.CurrentPieceOfPaper.GetFirstSelectedNodeIndex();

            int nodeIndexToSelect = -1;


            // Setting selectedNodeIndex to the same centre node makes the deselect below undo
            // nothing, and that node simply becomes selected.
            if (selectedNodeIndex == -1)
            {
                nodeIndexToSelect = GraphicScreen.GetNodeIndexInTheScreenCenter();
                selectedNodeIndex = nodeIndexToSelect;
            }
            else
            {
                // Only the first selected node is used as the start; any other selected nodes stay
                // selected.
                if (arrowDirection == 0)
                {
                    nodeIndexToSelect = Paper.CurrentPieceOfPaper.GetFirstUpNodeIndex(selectedNodeIndex);
                }

                if (arrowDirection == 2)
                {
                    nodeIndexToSelect = Paper.CurrentPieceOfPaper.GetFirstDownNodeIndex(selectedNodeIndex);
                }

                if (arrowDirection == 3)
                {
                    nodeIndexToSelect = Paper.CurrentPieceOfPaper.GetFirstLeftNodeIndex(selectedNodeIndex);
                }

                if (arrowDirection == 1)
                {
                    nodeIndexToSelect = Paper.CurrentPieceOfPaper.GetFirstRightNodeIndex(selectedNodeIndex);
                }
            }

            // -1 means no node in that direction (or none at the centre); the selection stays as
            // it was, though the queue entry above was already made.
            if (nodeIndexToSelect == -1)
            {
                return;
            }

            Paper.CurrentPieceOfPaper.Nodes[selectedNodeIndex].IsSelected = false;


            Paper.CurrentPieceOfPaper.Nodes[nodeIndexToSelect].IsSelected = true;

            GraphicScreen.MoveScreenToSeeNode(nodeIndexToSelect, false);

            GraphicScreen.RenderScreen();

        }



        /// <summary>
        /// Keys in the node text box: Insert adds a child, Ctrl+Enter a sibling, Enter or Escape
        /// end editing, Tab closes the menu and clears selection and hover.
        /// </summary>
        public static void ContextMenuNodeTextBoxText_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.KeyCode == Keys.Insert)
            {
                AddSubNode(Paper.CurrentEditedNodeIndex);
                return;
            }


            // Must stay before the plain Return test, which ignores modifiers and would otherwise
            // end editing on Ctrl+Enter.
            if (e.KeyCode == Keys.Return && e.Control)
            {

                InsertBrotherNode(Paper.CurrentEditedNodeIndex);
                return;

            }


            if (e.KeyCode == Keys.Return)
            {
                CancelEditNode();
                return;
            }


            if (e.KeyCode == Keys.Escape)
            {
                CancelEditNode();
                return;
            }


            if (e.KeyCode == Keys.Tab)
            {
                int currentEditedNodeIndex = Paper.CurrentEditedNodeIndex;

                String currentEditedNodeID = Paper.CurrentPieceOfPaper.Nodes[currentEditedNodeIndex].ID;

                CloseContextMenu();
                Paper.CurrentPieceOfPaper.DeselectAllNodes();
                Paper.CurrentHoverNodeIndex = -1;


            }
        }
        /// <summary>
        /// Escape is also caught on key up, since the menu may take the key before KeyDown reaches
        /// the box.
        /// </summary>
        internal static void ContextMenuNodeTextBoxText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                CancelEditNode();
                return;
            }
        }



        /// <summary>
        /// The same end-of-edit keys compared as characters: (char)Keys.Escape is 27 and
        /// (char)Keys.Enter is 13, the ASCII codes KeyPress reports.
        /// </summary>
        public static void ContextMenuNodeTextBoxText_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                CancelEditNode();
                return;
            }

            if (e.KeyChar == (char)Keys.Enter)
            {
                CancelEditNode();
            }
        }


        /// <summary>
        /// The shortcut box shows Settings.NoShortcutText in grey when the node has none; this
        /// clears that placeholder and restores normal text colour before the user types.
        /// </summary>
        public static void PrepareContextMenuTextBoxShortcut()
        {

            if (ContextMenuTextBoxShortcut.Text == Settings.NoShortcutText)
            {
                ContextMenuTextBoxShortcut.Text = "";
                ContextMenuTextBoxShortcut.ForeColor = SystemColors.WindowText;
            }
            
        }
        public static void ContextMenuNode_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {

            if (e.KeyCode == Keys.Escape)
            {
                CancelEditNode();
                return;
            }
        }

        public static void ContextMenuNodeTextBoxStatus_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.KeyCode == Keys.Escape)
            {
                CancelEditNode();
                return;
            }
        }


        /// <summary>
        /// Ends editing: closes the menu if shown, marks no node as edited and redraws so the edit
        /// highlight goes away.
        /// </summary>
        public static void CancelEditNode()
        {
            if (ContextMenuNode.Visible)
            {
                ContextMenuNode.Close();
            }

            Paper.CurrentEditedNodeIndex = -1;

            GraphicScreen.RenderScreen();
        }


        /// <summary>
        /// Creates a node with the default style at (x, y) and adds it to the current paper,
        /// selected and with hover cleared; optionally opens it for editing.
        /// </summary>
        public static Node AddNodeToPaper(int x, int y, bool EditNodeAfterCreate)
        {
            Node newNode;

            // Both branches build the same node; they differ only in grid step, the small step
            // being used in schematic view.
            if (Paper.IsSchematicView)
            {
                newNode = new Node(x, y, "", Settings.DefaultFont, Settings.DefaultFontColorForNewNode, Settings.DefaultBackgroundColorForNewNode, Settings.DefaultIcon, "", 0, "");
                if (Settings.UseGridStep)
                {
                    // The given grid step is passed to ChangeCoordinates only when UseGridStep is
                    // set; otherwise the node keeps (x, y) from the constructor.
                    newNode.ChangeCoordinates(x, y, Settings.GridStepSmall);
                }
            }
            else
            {
                newNode = new Node(x, y, "", Settings.DefaultFont, Settings.DefaultFontColorForNewNode, Settings.DefaultBackgroundColorForNewNode, Settings.DefaultIcon, "", 0, "");
                if (Settings.UseGridStep)
                {
                    newNode.ChangeCoordinates(x, y, Settings.GridStep);
                }
            }

            Paper.CurrentPieceOfPaper.AddNode(newNode);
            newNode.IsSelected = true;
            Paper.CurrentHoverNodeIndex = -1;

            if (EditNodeAfterCreate)
            {
                // The index is found by ID after AddNode, since EditNodeUnderMouse works with
                // indexes.
                int newNodeIndex = Paper.CurrentPieceOfPaper.GetNodeIndexByID(newNode.ID);
                EditNodeUnderMouse(newNodeIndex);
            }
            return newNode;
        }
        /// <summary>
        /// Same as the other overload, but font, text colour, background and icon file come from
        /// the node at nodeIndexToGetStyleFrom; text, shortcut and status start empty or zero.
        /// </summary>
        public static Node AddNodeToPaper(int x, int y, bool editNodeAfterCreate, int nodeIndexToGetStyleFrom)
        {
            Node tNode = Paper.CurrentPieceOfPaper.Nodes[nodeIndexToGetStyleFrom];

            Node newNode = new Node(x, y, "", tNode.TextFont, tNode.TextColor, tNode.BackgroundColor, tNode.IconFilename, "", 0, "");

            if (Settings.UseGridStep)
            {
                if (Paper.IsSchematicView)
                {
                    newNode.ChangeCoordinates(x, y, Settings.GridStepSmall);
                }
                else 
                {
                    newNode.ChangeCoordinates(x, y, Settings.GridStep);
                }
            }

            Paper.CurrentPieceOfPaper.AddNode(newNode);
            newNode.IsSelected = true;
            int newNodeIndex = Paper.CurrentPieceOfPaper.GetNodeIndexByID(newNode.ID);

            Paper.CurrentHoverNodeIndex = -1;

            if (editNodeAfterCreate)
            {
                EditNodeUnderMouse(newNodeIndex);
            }

            return newNode;
        }



        /// <summary>
        /// Handler for the menu closing: queues when the text changed since editing began, writes
        /// any shortcut change to the node, and ends the edit unless the menu closed because an
        /// item was clicked.
        /// </summary>
        public static void CloseContextMenu(ToolStripDropDownClosedEventArgs e)
        {
            if (Paper.CurrentEditedNodeIndex != -1)
            {
                if (Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].Text != PreviousText)
                {
                    PieceOfPaperQueue.Add();
                }
            }

            SubmitShortcutChanges();

            // On ItemClicked the index is kept so that the item's own handler, such as
            // ChangeColor, which returns early on -1, still finds the edited node.
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked)
            {
                Paper.CurrentEditedNodeIndex = -1;
            }
        }


        /// <summary>
        /// Copies the shortcut box into the edited node when it differs; text beginning with a
        /// space is never written, and an empty box does clear the shortcut.
        /// </summary>
        public static void SubmitShortcutChanges()
        {
            if (Paper.CurrentEditedNodeIndex != -1 && Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].ShortcutTo != ContextMenuTextBoxShortcut.Text && !ContextMenuTextBoxShortcut.Text.StartsWith(" "))
            {
                Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].ShortcutTo = ContextMenuTextBoxShortcut.Text;
                PieceOfPaperQueue.Add();
            }
        }




        // перемещаем контекстное меню под рамку выделения узла -----------------------------------------------------------
        public static void CloseContextMenu()
        {
            try
            {
                // Close failures are ignored, so callers can use this whether or not the menu is
                // in a state that can close.
                ContextMenuNode.Close();
            }
            catch
            { 
            
            }
        }
        /// <summary>
        /// Shows the menu again at the spot GetContextMenuXY computes for the edited node; does
        /// nothing without an edited node, and any exception is ignored.
        /// </summary>
        public static void MoveContextMenuUnderNodeSelectBorder()
        {
            try
            {


                if (Paper.CurrentEditedNodeIndex == -1)
                {
                    return;
                }
                Point ContextMenuXY = GetContextMenuXY(Paper.CurrentEditedNodeIndex);

                ContextMenuNode.Show(GraphicScreen.PanelGraphics, ContextMenuXY.X, ContextMenuXY.Y);
            }
            catch
            { 
            }
        }



        private static bool MouseIsInContextMenu = false;




        /// <summary>
        /// Deletes nodes and reports whether any went. With DeleteHoverNode on, a hovered node wins
        /// and is deleted alone; otherwise all selected nodes go, and if none were selected the
        /// node in edit is deleted instead.
        /// </summary>
        public static bool DeleteNode()
        {
            bool NodeDeleted = false;

            if (Settings.DeleteHoverNode)
            {
                if (Paper.CurrentHoverNodeIndex >= 0)
                {
                    Paper.CurrentPieceOfPaper.DeleteOneNode(Paper.CurrentHoverNodeIndex);
                    NodeDeleted = true;
                }
                else
                {
                    int CountOfDeletedNodes = Paper.CurrentPieceOfPaper.DeleteAllSelectedNodes();
                    if (CountOfDeletedNodes == 0 && Paper.CurrentEditedNodeIndex >= 0)
                    {
                        Paper.CurrentPieceOfPaper.DeleteOneNode(Paper.CurrentEditedNodeIndex);
                        CountOfDeletedNodes = 1;
                    }
                    NodeDeleted = (CountOfDeletedNodes > 0);
                }
            }
            else
            {
                int CountOfDeletedNodes = Paper.CurrentPieceOfPaper.DeleteAllSelectedNodes();
                if (CountOfDeletedNodes == 0 && Paper.CurrentEditedNodeIndex >= 0)
                {
                    Paper.CurrentPieceOfPaper.DeleteOneNode(Paper.CurrentEditedNodeIndex);
                    CountOfDeletedNodes = 1;
                }
                NodeDeleted = (CountOfDeletedNodes > 0);
            }

            // After a deletion the stored indexes may point at other nodes or past the array, so
            // edit and hover are reset before redrawing.
            if (NodeDeleted)
            {
                PieceOfPaperQueue.Add();
                Paper.CurrentEditedNodeIndex = -1;
                Paper.CurrentHoverNodeIndex = -1;
                ContextMenuNode.Close();
                GraphicScreen.RenderScreen();
            }
            return NodeDeleted;
        }



        /// <summary>
        /// True when the edited node's text differs from PreviousText; needs a valid
        /// CurrentEditedNodeIndex, as -1 would throw on the array access.
        /// </summary>
        public static bool TextChanged()
        {

            if (Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].Text != PreviousText)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enter in the status box closes the menu, which runs the close handler and its shortcut
        /// and text checks.
        /// </summary>
        public static void ContextMenuTextBoxStatus_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            {
                CloseContextMenu();
            }
        }



        /// <summary>
        /// Edits the first selected node, else the node under the mouse; with neither there is
        /// nothing to edit.
        /// </summary>
        public static void EditSelectedNodeOrNodeUnderMouse()
        {
            int CurrentNodeIndexUnderMouse = Paper.CurrentPieceOfPaper.GetFirstSelectedNodeIndex();

            if (CurrentNodeIndexUnderMouse == -1)
            {
                CurrentNodeIndexUnderMouse = GraphicScreen.GetNodeIndexUnderMouse();
            }

            if (CurrentNodeIndexUnderMouse == -1)
            {
                return;
            }

            EditNodeUnderMouse(CurrentNodeIndexUnderMouse);
        }


        /// <summary>
        /// Passes the first selected index on; -1 (nothing selected) is ignored by
        /// EditNodeUnderMouse.
        /// </summary>
        public static void EditSelectedNode()
        {
            int SelectedNodeIndex = Paper.CurrentPieceOfPaper.GetFirstSelectedNodeIndex();
            EditNodeUnderMouse(SelectedNodeIndex);
        }

        public static void EditNodeUnderMouse()
        {
            int CurrentNodeIndexUnderMouse = GraphicScreen.GetNodeIndexUnderMouse();
            EditNodeUnderMouse(CurrentNodeIndexUnderMouse);
        }


        /// <summary>
        /// Opens the context menu next to the node, marks it as edited, fills the boxes from it,
        /// records its text for later comparison and focuses the text box.
        /// </summary>
        public static void EditNodeUnderMouse(int CurrentNodeIndexUnderMouse)
        {
            if (CurrentNodeIndexUnderMouse == -1)
            {
                return;
            }
            //Выхываем контекстное меню рядом с редактируемым узлом -------------------------------------
            Point ContextMenuXY = GetContextMenuXY(CurrentNodeIndexUnderMouse);

            ContextMenuNode.Show(GraphicScreen.PanelGraphics, ContextMenuXY.X, ContextMenuXY.Y);

            //Мы вызвали контекстное меню для этого узла:
            // set before the boxes are filled, as their TextChanged handlers write to this node
            Paper.CurrentEditedNodeIndex = CurrentNodeIndexUnderMouse;
            FillContextMenu(CurrentNodeIndexUnderMouse);


            // Read after FillContextMenu so PreviousText matches what the box now shows.
            PreviousText = Paper.CurrentPieceOfPaper.Nodes[CurrentNodeIndexUnderMouse].Text;
            ContextMenuTextBoxText.Focus();
        }

        /// <summary>
        /// Places the menu just under the node's selection box, flipping it left or above when the
        /// screen's work area has no room.
        /// </summary>
        private static Point GetContextMenuXY(int nodeIndex)
        {
            Node tNode = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];

            // Node coordinates plus ZeroX/ZeroY give panel coordinates. For example, X 200, ZeroX
            // 10 and OffsetForMenuX 0 give 200 + 10 + 0 - 4 = 206.
            int ContextMenuX = tNode.X + GraphicScreen.ZeroX + Settings.OffsetForMenuX - 4;
            int ContextMenuY = tNode.SelectY + tNode.SelectHeight + GraphicScreen.ZeroY + Settings.OffsetForMenuY;

            int ScreenWidth;
            int MarginLeftScreen;

            int ScreenHeight;
            int MarginTopScreen;

            int WidthToRightscreen;
            int HeightToBottomscreen;

            ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            MarginLeftScreen = FormMain.Location.X;


            ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            MarginTopScreen = FormMain.Location.Y;

            // Room to the right of the node, measured from the form's left edge; with a 1920-wide
            // work area, the form at X 100 and SelectX + ZeroX = 1710, the room is 110.
            WidthToRightscreen = ScreenWidth - MarginLeftScreen - (tNode.SelectX + GraphicScreen.ZeroX);
            // Room below the node's bottom edge, with 55 more taken off the free height.
            HeightToBottomscreen = ScreenHeight - MarginTopScreen - (tNode.SelectY + tNode.SelectHeight + GraphicScreen.ZeroY) - 55;

            // Shifts left just enough to fit plus 7; with room 110 and a 300-wide menu, X moves by
            // 300 - 110 + 7 = 197, so 206 becomes 9.
            if (WidthToRightscreen < ContextMenuNode.Width)
            {
                ContextMenuX -= ContextMenuNode.Width - WidthToRightscreen + 7;
            }

            // Not enough room below puts the menu above the node instead, 4 above its selection
            // box.
            if (HeightToBottomscreen < ContextMenuNode.Height)
            {
                ContextMenuY = tNode.SelectY - ContextMenuNode.Height - 4 + GraphicScreen.ZeroY;
            }

            return new Point(ContextMenuX, ContextMenuY);
        }

        /// <summary>
        /// Loads a node's text, status and shortcut into the menu; an empty shortcut shows the grey
        /// placeholder and disables the delete-shortcut item.
        /// </summary>
        private static void FillContextMenu(int NodeIndex)
        {
            if (NodeIndex == -1)
            {
                return;
            }

            Node tNode = Paper.CurrentPieceOfPaper.Nodes[NodeIndex];

            ContextMenuTextBoxText.Text = tNode.Text;
            // Setting these boxes raises their TextChanged handlers, which is why the edited index
            // is set before this call.
            ContextMenuTextBoxStatus.Text = tNode.Status.ToString();


            if (tNode.ShortcutTo.Length > 0)
            {
                ContextMenuTextBoxShortcut.Text = tNode.ShortcutTo;
                ContextMenuTextBoxShortcut.ForeColor = SystemColors.WindowText;
                ToolStripMenuItemDeleteShortcut.Enabled = true;
            }
            else
            {
                ContextMenuTextBoxShortcut.Text = Settings.NoShortcutText;
                ContextMenuTextBoxShortcut.ForeColor = Color.Gray;
                ToolStripMenuItemDeleteShortcut.Enabled = false;
            }

            if (ToolStripMenuItemID.Visible)
            {
                ToolStripMenuItemID.Text = "ID: " + tNode.ID;
            }
        }



        /// <summary>
        /// Deletes all selected nodes and redraws only if at least one went; no queue entry is made
        /// here.
        /// </summary>
        public static void DeleteAllSelectedNodes()
        {
            if (Paper.CurrentPieceOfPaper.DeleteAllSelectedNodes() > 0)
            {
                GraphicScreen.RenderScreen();
            }
        }


        public static void SelectAllNodes()
        {
            Paper.CurrentPieceOfPaper.SelectAllNodes();
            GraphicScreen.RenderScreen();
        }



        /// <summary>
        /// Toggles the chosen styles on every selected node: a flag set to true flips that style, a
        /// false flag keeps it, so a bold node with SwitchBold becomes regular and a regular one
        /// becomes bold.
        /// </summary>
        public static void SwitchFontStyleForSelectedNodes(bool SwitchBold, bool SwitchItalic, bool SwitchUnderline, bool SwitchStrikeout)
        {

            int countOfSelectedNodes = Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes();

            if (countOfSelectedNodes <= 0)
            {
                return;
            }

            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                if (Paper.CurrentPieceOfPaper.Nodes[nodeIndex] != null && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected)
                {
                    Font tFont = Paper.CurrentPieceOfPaper.Nodes[nodeIndex].TextFont;

                    // The style is rebuilt from Regular, so each of the four styles must be
                    // carried over by its own branch below.
                    FontStyle tStyle = FontStyle.Regular;
                    if (SwitchStrikeout)
                    {
                        if (!tFont.Strikeout)
                        {
                            tStyle = tStyle | FontStyle.Strikeout;
                        }
                    }
                    else
                    {
                        if (tFont.Strikeout)
                        {
                            tStyle = tStyle | FontStyle.Strikeout;
                        }
                    }

                    if (SwitchUnderline)
                    {
                        if (!tFont.Underline)
                        {
                            tStyle = tStyle | FontStyle.Underline;
                        }
                    }
                    else
                    {
                        if (tFont.Underline)
                        {
                            tStyle = tStyle | FontStyle.Underline;
                        }
                    }



                    if (SwitchItalic)
                    {
                        if (!tFont.Italic)
                        {
                            tStyle = tStyle | FontStyle.Italic;
                        }
                    }
                    else
                    {
                        if (tFont.Italic)
                        {
                            tStyle = tStyle | FontStyle.Italic;
                        }
                    }





                    if (SwitchBold)
                    {
                        if (!tFont.Bold)
                        {
                            tStyle = tStyle | FontStyle.Bold;
                        }
                    }
                    else
                    {
                        if (tFont.Bold)
                        {
                            tStyle = tStyle | FontStyle.Bold;
                        }

                    }

                    // This Font constructor keeps family and size and changes only the style.
                    // Coordinates are not recomputed here, unlike the size-changing methods.
                    tFont = new Font(tFont, tStyle);
                    Paper.CurrentPieceOfPaper.Nodes[nodeIndex].TextFont = tFont;
                }
            }

            PieceOfPaperQueue.Add();
            GraphicScreen.RenderScreen();

        }


        /// <summary>
        /// Grows or shrinks the font of each selected node by Settings.FontIncrement; does nothing
        /// in schematic view.
        /// </summary>
        public static void ChangeFontSizeForSelectedNodes(bool Increase)
        {

            if (Paper.IsSchematicView)
            {
                return;
            }


            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() > 0)
            {
                for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
                {
                    if (Paper.CurrentPieceOfPaper.Nodes[nodeIndex] != null && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected)
                    {
                        Font tFont = Paper.CurrentPieceOfPaper.Nodes[nodeIndex].TextFont;
                        float fSize = tFont.Size;

                        if (Increase)
                        {
                            fSize = fSize + Settings.FontIncrement;
                        }
                        else
                        {
                            fSize = fSize - Settings.FontIncrement;
                        }

                        // Sizes below 1 are skipped for that node only; with an increment of 2, a
                        // 2 pt font would go to 0 and stays at 2 pt while the others still change.
                        if (fSize < 1)
                        {
                            continue;
                        }


                        // The style is rebuilt from the old font's flags so bold, italic and the
                        // like survive the size change.
                        Paper.CurrentPieceOfPaper.Nodes[nodeIndex].TextFont = new Font
                        (
                            tFont.FontFamily,
                            fSize,
                            GetFontStyleForFont(tFont)
                        );

                        Paper.CurrentPieceOfPaper.Nodes[nodeIndex].AssignAllDependentCoordinates();
                    }
                }

                GraphicScreen.RenderScreen();

                PieceOfPaperQueue.Add();
            }
        }


        /// <summary>
        /// Combines the font's Italic, Bold, Underline and Strikeout flags into one FontStyle
        /// value, starting from Regular.
        /// </summary>
        public static FontStyle GetFontStyleForFont(Font CurrentFont)
        {
            //Не поддерживаются стили "Выделенный цветом" и "Заключенный в контур" (не знаю, что это значит)
            FontStyle tStyle = FontStyle.Regular;
            if (CurrentFont.Italic)
            {
                tStyle = tStyle | FontStyle.Italic;
            }

            if (CurrentFont.Bold)
            {
                tStyle = tStyle | FontStyle.Bold;
            }

            if (CurrentFont.Underline)
            {
                tStyle = tStyle | FontStyle.Underline;
            }

            if (CurrentFont.Strikeout)
            {
                tStyle = tStyle | FontStyle.Strikeout;
            }

            return tStyle;
        }
        //Копируем стиль
        public static void CopyStyle()
        {

            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() != 1)
            {
                return;
            }

            // The values are read in normal view; schematic view, if it was on, is switched back
            // on after the copy.
            bool wasInSchematicView = false;
            if (Paper.IsSchematicView)
            {
                wasInSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }


            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                if (Paper.CurrentPieceOfPaper.Nodes[nodeIndex] != null && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected)
                {
                    try
                    {
                        Node tNode = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];

                        copyStyleColor = tNode.TextColor;
                        copyStyleFont = tNode.TextFont;
                        copyStyleBackgroundColor = tNode.BackgroundColor;
                    }
                    catch
                    {
                    }

                    // Only the first selected node is used; since exactly one is selected, the
                    // loop stops there.
                    break;
                }
            }

            if (wasInSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }
        }


        /// <summary>
        /// Copies the single selected node's icon file name and size into the icon buffer, under
        /// the same one-node and normal-view rules as CopyStyle.
        /// </summary>
        public static void CopyIcon()
        {
            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() != 1)
            {
                return;
            }


            bool wasInSchematicView = false;
            if (Paper.IsSchematicView)
            {
                wasInSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }



            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                if (Paper.CurrentPieceOfPaper.Nodes[nodeIndex] != null && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected)
                {
                    try
                    {
                        copyIconFilename = Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IconFilename;
                        copyIconWidth = Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IconWidth;
                        copyIconHeight = Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IconHeight;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            if (wasInSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }
        }
        /// <summary>
        /// Copies both icon and style of the single selected node into the combined buffer, which
        /// PasteStyleAndIcon alone reads.
        /// </summary>
        public static void CopyStyleAndIcon()
        {
            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() != 1)
            {
                return;
            }


            bool wasInSchematicView = false;
            if (Paper.IsSchematicView)
            {
                wasInSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }

            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                if (Paper.CurrentPieceOfPaper.Nodes[nodeIndex] != null && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected)
                {
                    try
                    {
                        Node tNode = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
                        copyStyleAndIconIconFilename = tNode.IconFilename;
                        copyStyleAndIconIconWidth = tNode.IconWidth;
                        copyStyleAndIconIconHeight = tNode.IconHeight;


                        copyStyleAndIconTextColor = tNode.TextColor;
                        copyStyleAndIconTextBackgroundColor = tNode.BackgroundColor;
                        copyStyleAndIconTextFont = tNode.TextFont;
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            if (wasInSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }
        }



        /// <summary>
        /// Reports whether PasteStyle has something to paste; copyStyleFont stays null until
        /// CopyStyle has found one selected node.
        /// </summary>
        public static bool CanPasteStyle()
        {
            //Все ли необходимое есть в буфере обмена
            if (copyStyleColor == null)
            {
                return false;
            }

            if (copyStyleFont == null)
            {
                return false;
            }

            if (copyStyleBackgroundColor == null)
            {
                return false;
            }

            return true;
        }

        //можно ли вставить иконку
        public static bool CanPasteIcon()
        {
            if ((copyIconFilename == null) || (copyIconFilename == ""))
            {
                return false;
            }
            

            return true;
        }


        /// <summary>
        /// Checks the combined buffer; copyStyleAndIconIconFilename and the font stay null until
        /// CopyStyleAndIcon has run with one selected node.
        /// </summary>
        public static bool CanPasteStyleAndIcon()
        {
            //Все ли необходимое есть в буфере обмена

            if (copyStyleAndIconIconFilename == null)
            {
                return false;
            }

            if (copyStyleAndIconTextColor == null)
            {
                return false;
            }

            if (copyStyleAndIconTextFont == null)
            {
                return false;
            }

            if (copyStyleAndIconTextBackgroundColor == null)
            {
                return false;
            }



            return true;
        }

        //Вставляем стиль
        public static void PasteStyle()
        {
            if (!CanPasteStyle())
            {
                return;
            }

            bool wasInSchematicView = false;
            if (Paper.IsSchematicView)
            {
                wasInSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }


            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                Node tNode = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
                if (tNode != null && tNode.IsSelected)
                {
                    tNode.TextColor = copyStyleColor;
                    tNode.TextFont = copyStyleFont;
                    tNode.BackgroundColor = copyStyleBackgroundColor;
                    tNode.AssignAllDependentCoordinates();
                }
            }



            if (wasInSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }


            GraphicScreen.RenderScreen();
            PieceOfPaperQueue.Add();
        }


        //Вставляем иконку
        public static void PasteIcon()
        {
            if (!CanPasteIcon())
            {
                return;
            }



            bool wasInSchematicView = false;
            if (Paper.IsSchematicView)
            {
                wasInSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }



            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                if (Paper.CurrentPieceOfPaper.Nodes[nodeIndex] != null && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected)
                {
                    Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IconFilename = copyIconFilename;
                    Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IconHeight = copyIconHeight;
                    Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IconWidth = copyIconWidth;

                    Paper.CurrentPieceOfPaper.Nodes[nodeIndex].AssignAllDependentCoordinates();
                }
            }



            if (wasInSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }


            GraphicScreen.RenderScreen();
            PieceOfPaperQueue.Add();
        }


        //Вставляем стиль и иконку
        public static void PasteStyleAndIcon()
        {
            if (!CanPasteStyleAndIcon())
            {
                return;
            }


            bool wasInSchematicView = false;
            if (Paper.IsSchematicView)
            {
                wasInSchematicView = true;
                GraphicScreen.ZoomToNormalByMouse(false);
            }

            for (int nodeIndex = 0; nodeIndex < Paper.CurrentPieceOfPaper.CountOfNodes; nodeIndex++)
            {
                Node tNode = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
                if (tNode != null && tNode.IsSelected)
                {
                    
                    tNode.TextColor = copyStyleAndIconTextColor;
                    tNode.TextFont = copyStyleAndIconTextFont;
                    tNode.IconFilename = copyStyleAndIconIconFilename;
                    tNode.IconHeight = copyStyleAndIconIconHeight;
                    tNode.BackgroundColor = copyStyleAndIconTextBackgroundColor;
                    tNode.IconWidth = copyStyleAndIconIconWidth;



                    tNode.AssignAllDependentCoordinates();
                }
            }



            if (wasInSchematicView)
            {
                GraphicScreen.ZoomToSchematicByMouse(false);
            }


            GraphicScreen.RenderScreen();
            PieceOfPaperQueue.Add();
        }


        /// <summary>
        /// Grows or shrinks the hovered node's font by one increment; does nothing without a
        /// hovered node, in schematic view, or when the size would drop below 1.
        /// </summary>
        internal static void ChangeFontSizeForHoverNode(bool increase)
        {

            if (Paper.CurrentHoverNodeIndex < 0)
            {
                return;
            }

            if (Paper.IsSchematicView)
            {
                return;
            }


            Node tNode = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentHoverNodeIndex];

            if (tNode == null)
            {
                return;
            }



            Font tFont = tNode.TextFont;
            float fSize = tFont.Size;

            if (increase)
            {
                fSize = fSize + Settings.FontIncrement;
            }
            else
            {
                fSize = fSize - Settings.FontIncrement;
            }

            if (fSize < 1)
            {
                return;
            }

            tNode.TextFont = new Font
            (
                tFont.FontFamily,
                fSize,
                GetFontStyleForFont(tFont)
            );

            tNode.AssignAllDependentCoordinates();

            GraphicScreen.RenderScreen();

            PieceOfPaperQueue.Add();
        }


        /// <summary>
        /// Removes overlaps among selected nodes, moving them right or down as needed.
        /// </summary>
        internal static void AlignRemoveIntersections()
        {
            AlignRemoveIntersections(true, true);
        }
        /// <summary>
        /// Pushes selected nodes apart until a full pass finds no overlap. For each ordered pair,
        /// the top-left, bottom-left and top-right corners of nodeTwo's selection box are tested
        /// against nodeOne's box; the first corner found inside moves nodeTwo by the overlap plus
        /// one grid step.
        /// </summary>
        internal static void AlignRemoveIntersections(bool moveHorizontal, bool moveVertical)
        {
            if (!moveHorizontal && !moveVertical)
            {
                // At least one direction must be allowed; calling with both false throws.
                throw new Exception("AlignRemoveIntersections: moveHorizontal == false && moveVertical == false");
            }

            if (Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes() <= 1)
            {
                MessageBox.Show("Select few nodes to perform this operation");
                return;
            }

            int moveCounter = 0;

            // The gap added after each move is the small grid step in schematic view and the
            // normal grid step otherwise.
            int gridStep = Settings.GridStepSmall;

            if (!Paper.IsSchematicView)
            {
                gridStep = Settings.GridStep;
            }

            bool repeat;

            do
            {
                // repeat starts true and is cleared by any move, so the do-while runs another full
                // pass after every pass that moved something.
                repeat = true;
                for (int nodeIndexOne = 0; nodeIndexOne < Paper.CurrentPieceOfPaper.Nodes.Length; nodeIndexOne++)
                {
                    Node nodeOne = Paper.CurrentPieceOfPaper.Nodes[nodeIndexOne];
                    if (nodeOne != null && nodeOne.IsSelected)
                    {
                        for (int nodeIndexTwo = 0; nodeIndexTwo < Paper.CurrentPieceOfPaper.Nodes.Length; nodeIndexTwo++)
                        {
                            if (nodeIndexTwo != nodeIndexOne)
                            {
                                Node nodeTwo = Paper.CurrentPieceOfPaper.Nodes[nodeIndexTwo];
                                if (nodeTwo != null && nodeTwo.IsSelected)
                                {

                                    int twoX = nodeTwo.SelectX;
                                    int twoY = nodeTwo.SelectY;

                                    //Точка принадлежит узлу
                                    if 
                                    (
                                        GraphicScreen.PointBelongsToRectangle
                                        (
                                            twoX,
                                            twoY,
                                            nodeOne.SelectX,
                                            nodeOne.SelectY,
                                            nodeOne.SelectX + nodeOne.SelectWidth,
                                            nodeOne.SelectY + nodeOne.SelectHeight
                                        )
                                    )
                                    {
                                        repeat = false;

                                        if (moveHorizontal && moveVertical)
                                        {
                                            // When both directions are allowed, the shorter push
                                            // wins. For example, nodeOne's box at (0,0)-(100,40)
                                            // and nodeTwo's corner at (80,30) give moveX 20 and
                                            // moveY 10, so nodeTwo moves down by 10 plus the grid
                                            // step.
                                            int moveX = nodeOne.SelectX + nodeOne.SelectWidth - twoX;
                                            int moveY = nodeOne.SelectY + nodeOne.SelectHeight - twoY;

                                            // A tie goes to the horizontal move.
                                            if (moveX <= moveY)
                                            {
                                                nodeTwo.ChangeCoordinates(nodeTwo.X + moveX + gridStep, nodeTwo.Y);
                                            }
                                            else
                                            {

                                                nodeTwo.ChangeCoordinates(nodeTwo.X, nodeTwo.Y + moveY + gridStep);
                                            }
                                        }
                                        else if (moveHorizontal)
                                        {
                                            int moveX = nodeOne.SelectX + nodeOne.SelectWidth - twoX;
                                            nodeTwo.ChangeCoordinates(nodeTwo.X + moveX + gridStep, nodeTwo.Y);
                                        }
                                        else if (moveVertical)
                                        {
                                            int moveY = nodeOne.SelectY + nodeOne.SelectHeight - twoY;
                                            nodeTwo.ChangeCoordinates(nodeTwo.X, nodeTwo.Y + moveY + gridStep);
                                        }
                                        moveCounter++;
                                    }
                                    else //Нижняя точка
                                    {
                                        twoX = nodeTwo.SelectX;
                                        twoY = nodeTwo.SelectY + nodeTwo.SelectHeight;
                                        if 
                                        (
                                            GraphicScreen.PointBelongsToRectangle
                                            (
                                                twoX,
                                                twoY,
                                                nodeOne.SelectX,
                                                nodeOne.SelectY,
                                                nodeOne.SelectX + nodeOne.SelectWidth,
                                                nodeOne.SelectY + nodeOne.SelectHeight
                                            )
                                        )
                                        {
                                            repeat = false;

                                            if (moveHorizontal && moveVertical)
                                            {
                                                int moveX = nodeOne.SelectX + nodeOne.SelectWidth - twoX;
                                                // For the bottom-left corner the vertical push adds
                                                // nodeTwo's own height, so its top edge clears
                                                // nodeOne's bottom edge, not only its bottom-left
                                                // corner.
                                                int moveY = nodeTwo.SelectHeight + nodeOne.SelectY + nodeOne.SelectHeight - twoY;

                                                if (moveX <= moveY)
                                                {
                                                    nodeTwo.ChangeCoordinates(nodeTwo.X + moveX + gridStep, nodeTwo.Y);
                                                }
                                                else
                                                {

                                                    nodeTwo.ChangeCoordinates(nodeTwo.X, nodeTwo.Y + moveY + gridStep);
                                                }
                                            }
                                            else if (moveHorizontal)
                                            {
                                                int moveX = nodeOne.SelectX + nodeOne.SelectWidth - twoX;
                                                nodeTwo.ChangeCoordinates(nodeTwo.X + moveX + gridStep, nodeTwo.Y);
                                            }
                                            else if (moveVertical)
                                            {
                                                int moveY = nodeTwo.SelectHeight + nodeOne.SelectY + nodeOne.SelectHeight - twoY;

                                                nodeTwo.ChangeCoordinates(nodeTwo.X, nodeTwo.Y + moveY + gridStep);
                                            }
                                            moveCounter++;

                                        }
                                        else //Правый верхний угол
                                        {
                                            twoX = nodeTwo.SelectX + nodeTwo.SelectWidth;
                                            twoY = nodeTwo.SelectY;

                                            if 
                                            (
                                                GraphicScreen.PointBelongsToRectangle
                                                (
                                                    twoX,
                                                    twoY,
                                                    nodeOne.SelectX,
                                                    nodeOne.SelectY,
                                                    nodeOne.SelectX + nodeOne.SelectWidth,
                                                    nodeOne.SelectY + nodeOne.SelectHeight
                                                )
                                            )
                                            {
                                                repeat = false;
                                                if (moveHorizontal && moveVertical)
                                                {
                                                    int moveX = nodeOne.SelectX + nodeOne.SelectWidth - twoX;
                                                    int moveY = nodeOne.SelectY + nodeOne.SelectHeight - twoY;

                                                    if (moveX <= moveY)
                                                    {
                                                        nodeTwo.ChangeCoordinates(nodeTwo.X + moveX + gridStep, nodeTwo.Y);
                                                    }
                                                    else
                                                    {

                                                        nodeTwo.ChangeCoordinates(nodeTwo.X, nodeTwo.Y + moveY + gridStep);
                                                    }
                                                }
                                                else if (moveHorizontal)
                                                {
                                                    int moveX = nodeOne.SelectX + nodeOne.SelectWidth - twoX;
                                                    nodeTwo.ChangeCoordinates(nodeTwo.X + moveX + gridStep, nodeTwo.Y);
                                                }
                                                else if (moveVertical)
                                                {
                                                    int moveY = nodeOne.SelectY + nodeOne.SelectHeight - twoY;
                                                    nodeTwo.ChangeCoordinates(nodeTwo.X, nodeTwo.Y + moveY + gridStep);
                                                }
                                                moveCounter++;
                                            }
                                        }
                                    }
                                    // Stores nodeTwo's coordinates after each test, whether or not
                                    // it moved.
                                    nodeTwo.SaveCurrentCoordinates();
                                }
                            }
                        }
                    }
                }
            }while(!repeat);


            // The queue gets an entry and the screen is redrawn only when at least one node moved.
            if (moveCounter > 0)
            {
                PieceOfPaperQueue.Add();
                GraphicScreen.RenderScreen();
            }
        }




        /// <summary>
        /// Puts all selected nodes on the same Y, their mean, then removes overlaps by moving nodes
        /// only to the right; needs at least two selected nodes.
        /// </summary>
        internal static void AlignHorizontal()
        {
            int countOfSelectedNodes = Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes();

            if (countOfSelectedNodes <= 1)
            {
                MessageBox.Show("Select few nodes to perform this operation");
                return;
            }

            int sumOfY = 0;
            for (int nodeIndex1 = 0; nodeIndex1 < Paper.CurrentPieceOfPaper.Nodes.Length; nodeIndex1++)
            {
                Node node1 = Paper.CurrentPieceOfPaper.Nodes[nodeIndex1];

                if (node1 != null && node1.IsSelected)
                {
                    sumOfY = sumOfY + node1.Y;
                }
            }

            // Convert.ToInt32 rounds half to even, so Y values 10 and 11 (mean 10.5) give 10, and
            // 11 and 12 (mean 11.5) give 12.
            int resultY = Convert.ToInt32(((double)sumOfY) / countOfSelectedNodes);


            for (int nodeIndex1 = 0; nodeIndex1 < Paper.CurrentPieceOfPaper.Nodes.Length; nodeIndex1++)
            {
                Node node1 = Paper.CurrentPieceOfPaper.Nodes[nodeIndex1];

                if (node1 != null && node1.IsSelected)
                {
                    node1.ChangeCoordinates(node1.X, resultY);
                    node1.SaveCurrentCoordinates();
                }
            }

            GraphicScreen.RenderScreen();

            // Only horizontal moves are allowed here, so the shared Y stays; this method makes no
            // queue entry itself, and one comes from this call only if it moved a node.
            AlignRemoveIntersections(true, false);
        }

        /// <summary>
        /// Puts all selected nodes on the mean X, then removes overlaps by moving nodes only
        /// downward, keeping the shared column.
        /// </summary>
        internal static void AlignVertical()
        {
            int countOfSelectedNodes = Paper.CurrentPieceOfPaper.GetCountOfSelectedNodes();

            if (countOfSelectedNodes <= 1)
            {
                MessageBox.Show("Select few nodes to perform this operation");
                return;
            }

            int sumOfX = 0;
            for (int nodeIndex1 = 0; nodeIndex1 < Paper.CurrentPieceOfPaper.Nodes.Length; nodeIndex1++)
            {
                Node node1 = Paper.CurrentPieceOfPaper.Nodes[nodeIndex1];

                if (node1 != null && node1.IsSelected)
                {
                    sumOfX = sumOfX + node1.X;
                }
            }

            // Same half-to-even rounding as in AlignHorizontal: X values 20 and 21 give 20.
            int resultX = Convert.ToInt32(((double)sumOfX) / countOfSelectedNodes);


            for (int nodeIndex1 = 0; nodeIndex1 < Paper.CurrentPieceOfPaper.Nodes.Length; nodeIndex1++)
            {
                Node node1 = Paper.CurrentPieceOfPaper.Nodes[nodeIndex1];

                if (node1 != null && node1.IsSelected)
                {
                    node1.ChangeCoordinates(resultX, node1.Y);
                    node1.SaveCurrentCoordinates();
                }
            }

            GraphicScreen.RenderScreen();

            AlignRemoveIntersections(false, true);
        }

    }
}
