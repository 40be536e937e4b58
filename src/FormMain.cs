/*
 * The main window: the drawing panel, the menus, the node and link editors (context menus) and
 * the dialogs. On load it hands its controls to the action classes, reads the settings and opens
 * the paper; the panel's mouse and the keys are turned into the actions here. Every menu item
 * that shows a key is run by that key too, through ProcessKey, while no editor is open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using ColorPicker;

namespace Paper
{
    /// <summary>
    /// The main form of the program. The panel's mouse handlers form a small state machine:
    /// MouseDown chooses a MouseMode, MouseMove acts on it, and MouseUp finishes the gesture and
    /// sets the mode back to None. The handlers share state with drawing and editing through the
    /// static members of GraphicScreen and Paper. Keys reach the actions through keyActions and
    /// ProcessCmdKey, not through the menu items' ShortcutKeys.
    /// </summary>
    class FormMain : Form
    {
        /// <summary>
        /// The panel is declared as Panel but built as DoubleBufferedPanel, whose style makes it
        /// able to take the focus that MouseDown and Load give it.
        /// </summary>
        internal Panel panelGraphics = new DoubleBufferedPanel();
        internal MenuStrip menuStrip = new MenuStrip();

        /// <summary>
        /// This is the node editor. The text, status and shortcut boxes are passed to
        /// ActionsForNode on Load.
        /// </summary>
        internal ContextMenuStrip contextMenuNode = new ContextMenuStrip();
        internal ToolStripTextBox contextMenuTextBoxText = new ToolStripTextBox();
        internal ToolStripComboBox contextMenuTextBoxStatus = new ToolStripComboBox();
        internal ToolStripTextBox contextMenuTextBoxShortcut = new ToolStripTextBox();
        internal ToolStripMenuItem toolStripMenuItemShortcut = new ToolStripMenuItem("Shortcut...");
        internal ToolStripMenuItem toolStripMenuItemDeleteShortcut = new ToolStripMenuItem("Delete shortcut");
        internal ToolStripMenuItem toolStripMenuItemID = new ToolStripMenuItem("ID");

        /// <summary>
        /// This is the link editor, with a text box and a width box. It is handed to ActionsForLink
        /// on Load.
        /// </summary>
        internal ContextMenuStrip contextMenuLink = new ContextMenuStrip();
        internal ToolStripTextBox contextMenuLinkTextBoxText = new ToolStripTextBox();
        internal ToolStripComboBox toolStripLinkWidthComboBox = new ToolStripComboBox();

        internal SaveFileDialog saveFileDialogSaveFileAs = new SaveFileDialog();
        internal OpenFileDialog openFileDialogOpenXml = new OpenFileDialog();
        internal OpenFileDialog openFileDialogIcon = new OpenFileDialog();
        internal OpenFileDialog openFileDialogShortcut = new OpenFileDialog();
        internal FontDialog fontDialog = new FontDialog();
        internal ColorPickerDialog colorDialog = new ColorPickerDialog();

        /// <summary>
        /// The find window is kept so that Ctrl+F brings back the same window while it is open.
        /// </summary>
        internal FormFind formFind;

        /// <summary>
        /// These three items are kept so that the Edit menu can enable or disable them each time it
        /// opens.
        /// </summary>
        ToolStripMenuItem toolStripMenuItemPasteStyle;
        ToolStripMenuItem toolStripMenuItemPasteIcon;
        ToolStripMenuItem toolStripMenuItemPasteStyleAndIcon;

        /// <summary>
        /// The key of every menu item that shows one, and what it runs.
        /// </summary>
        Dictionary<Keys, Action> keyActions = new Dictionary<Keys, Action>();

        /// <summary>
        /// The mode is chosen on MouseDown, is what MouseMove acts on, and is set back to None at
        /// the start of MouseUp.
        /// </summary>
        enum MouseMode { None, MoveNodes, SelectRectangle, CreateLink, Scroll }
        MouseMode mouseMode = MouseMode.None;
        /// <summary>
        /// These are the panel coordinates where the button went down. Node drags are measured from
        /// this point, not from the previous move.
        /// </summary>
        int mouseDownX;
        int mouseDownY;
        /// <summary>
        /// This becomes true once the pointer has strayed more than 2 pixels from mouseDownX or
        /// mouseDownY on either axis. It separates a click from a drag.
        /// </summary>
        bool mouseMoved;

        class DoubleBufferedPanel : Panel
        {
            public DoubleBufferedPanel()
            {
                // Drawing off screen first keeps the paper from flickering while it is redrawn on
                // every mouse move.
                DoubleBuffered = true;
                ResizeRedraw = true;
                // A plain Panel does not take the focus. Being selectable lets Focus() give it the
                // keys and the mouse wheel.
                SetStyle(ControlStyles.Selectable, true);
            }
        }

        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each AddItem call with a key also registers that key in keyActions. The arrow keys are
        /// registered directly without a menu item. When two registrations use the same key, the
        /// later one wins.
        /// </summary>
        void InitializeComponent()
        {
            Text = Settings.ApplicationName;
            ClientSize = new Size(900, 650);
            StartPosition = FormStartPosition.CenterScreen;

            panelGraphics.Dock = DockStyle.Fill;
            panelGraphics.AllowDrop = true;
            panelGraphics.Paint += delegate(object sender, PaintEventArgs e) { GraphicScreen.Draw(e.Graphics); };
            panelGraphics.MouseDown += PanelGraphics_MouseDown;
            panelGraphics.MouseMove += PanelGraphics_MouseMove;
            panelGraphics.MouseUp += PanelGraphics_MouseUp;
            panelGraphics.MouseDoubleClick += PanelGraphics_MouseDoubleClick;
            panelGraphics.MouseWheel += PanelGraphics_MouseWheel;
            panelGraphics.MouseLeave += PanelGraphics_MouseLeave;
            panelGraphics.DragEnter += PanelGraphics_DragEnter;
            panelGraphics.DragDrop += PanelGraphics_DragDrop;

            ToolStripMenuItem menuFile = AddMenu("File");
            AddItem(menuFile, "New", Keys.Control | Keys.N, ActionsForFile.FileNew);
            AddItem(menuFile, "Open...", Keys.Control | Keys.O, ActionsForFile.FileOpen);
            AddItem(menuFile, "Save", Keys.Control | Keys.S, delegate { ActionsForFile.FileSave(false); });
            AddItem(menuFile, "Save As...", Keys.Control | Keys.Shift | Keys.S, delegate { ActionsForFile.FileSaveAs(false); });
            AddItem(menuFile, "Save As with Images Copied...", Keys.None, delegate { ActionsForFile.FileSaveAs(true); });
            menuFile.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuFile, "Exit", Keys.None, Close);

            ToolStripMenuItem menuEdit = AddMenu("Edit");
            AddItem(menuEdit, "Undo", Keys.Control | Keys.Z, PieceOfPaperQueue.Undo);
            AddItem(menuEdit, "Redo", Keys.Control | Keys.Y, PieceOfPaperQueue.Redo);
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuEdit, "Cut", Keys.Control | Keys.X, ActionsForClipboard.CutToClipboard);
            AddItem(menuEdit, "Copy", Keys.Control | Keys.C, ActionsForClipboard.CopyToClipboard);
            AddItem(menuEdit, "Paste", Keys.Control | Keys.V, ActionsForClipboard.PasteFromClipboard);
            AddItem(menuEdit, "Delete", Keys.Delete, DeleteHoverLinkOrNode);
            AddItem(menuEdit, "Select All", Keys.Control | Keys.A, ActionsForNode.SelectAllNodes);
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuEdit, "Find and Replace...", Keys.Control | Keys.F, ShowFindWindow);
            AddItem(menuEdit, "Find Next", Keys.F3, delegate { ActionsForFindAndReplace.FindNext(ActionsForFindAndReplace.LastSearchInput); });
            menuEdit.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuEdit, "Copy Style", Keys.None, ActionsForNode.CopyStyle);
            toolStripMenuItemPasteStyle = AddItem(menuEdit, "Paste Style", Keys.None, ActionsForNode.PasteStyle);
            AddItem(menuEdit, "Copy Icon", Keys.None, ActionsForNode.CopyIcon);
            toolStripMenuItemPasteIcon = AddItem(menuEdit, "Paste Icon", Keys.None, ActionsForNode.PasteIcon);
            AddItem(menuEdit, "Copy Style and Icon", Keys.None, ActionsForNode.CopyStyleAndIcon);
            toolStripMenuItemPasteStyleAndIcon = AddItem(menuEdit, "Paste Style and Icon", Keys.None, ActionsForNode.PasteStyleAndIcon);
            menuEdit.DropDownOpening += delegate
            {
                toolStripMenuItemPasteStyle.Enabled = ActionsForNode.CanPasteStyle();
                toolStripMenuItemPasteIcon.Enabled = ActionsForNode.CanPasteIcon();
                toolStripMenuItemPasteStyleAndIcon.Enabled = ActionsForNode.CanPasteStyleAndIcon();
            };

            ToolStripMenuItem menuNode = AddMenu("Node");
            AddItem(menuNode, "Insert Child", Keys.Insert, ActionsForNode.InsertNode);
            AddItem(menuNode, "Insert Sibling", Keys.Control | Keys.Enter, ActionsForNode.InsertBrotherNode);
            AddItem(menuNode, "Edit", Keys.F2, ActionsForNode.EditSelectedNodeOrNodeUnderMouse);
            menuNode.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuNode, "Bold", Keys.Control | Keys.B, delegate { ActionsForNode.SwitchFontStyleForSelectedNodes(true, false, false, false); });
            AddItem(menuNode, "Italic", Keys.Control | Keys.I, delegate { ActionsForNode.SwitchFontStyleForSelectedNodes(false, true, false, false); });
            AddItem(menuNode, "Underline", Keys.Control | Keys.U, delegate { ActionsForNode.SwitchFontStyleForSelectedNodes(false, false, true, false); });
            AddItem(menuNode, "Strikeout", Keys.Control | Keys.T, delegate { ActionsForNode.SwitchFontStyleForSelectedNodes(false, false, false, true); });
            AddItem(menuNode, "Font Size +", Keys.Control | Keys.Oemplus, delegate { ChangeFontSize(true); }, "Ctrl++");
            AddItem(menuNode, "Font Size -", Keys.Control | Keys.OemMinus, delegate { ChangeFontSize(false); }, "Ctrl+-");
            AddItem(menuNode, "Link Width +", Keys.Control | Keys.Shift | Keys.Oemplus, delegate { ActionsForLink.ChangeLinkWidth(true); }, "Ctrl+Shift++");
            AddItem(menuNode, "Link Width -", Keys.Control | Keys.Shift | Keys.OemMinus, delegate { ActionsForLink.ChangeLinkWidth(false); }, "Ctrl+Shift+-");
            menuNode.DropDownItems.Add(new ToolStripSeparator());
            AddItem(menuNode, "Align Horizontal", Keys.None, ActionsForNode.AlignHorizontal);
            AddItem(menuNode, "Align Vertical", Keys.None, ActionsForNode.AlignVertical);
            AddItem(menuNode, "Remove Intersections", Keys.None, ActionsForNode.AlignRemoveIntersections);
            keyActions[Keys.Up] = ActionsForNode.SelectNodeUp;
            keyActions[Keys.Down] = ActionsForNode.SelectNodeDown;
            keyActions[Keys.Left] = ActionsForNode.SelectNodeLeft;
            keyActions[Keys.Right] = ActionsForNode.SelectNodeRight;

            ToolStripMenuItem menuView = AddMenu("View");
            AddItem(menuView, "Schematic", Keys.None, GraphicScreen.ZoomToSchematic);
            AddItem(menuView, "Normal", Keys.None, GraphicScreen.ZoomToNormal);

            ToolStripMenuItem menuHelp = AddMenu("Help");
            AddItem(menuHelp, "About", Keys.None, delegate { MessageBox.Show(Settings.AboutText, "About " + Settings.ApplicationName); });

            InitializeContextMenuNode();
            InitializeContextMenuLink();

            saveFileDialogSaveFileAs.Filter = "Paper files (*.paper)|*.paper|All files (*.*)|*.*";
            saveFileDialogSaveFileAs.DefaultExt = "paper";
            openFileDialogOpenXml.Filter = saveFileDialogSaveFileAs.Filter;
            openFileDialogIcon.Filter = "Images (*.png;*.gif;*.jpg;*.bmp;*.ico)|*.png;*.gif;*.jpg;*.bmp;*.ico|All files (*.*)|*.*";
            openFileDialogShortcut.Filter = "All files (*.*)|*.*";

            Controls.Add(panelGraphics);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;

            Load += FormMain_Load;
            FormClosing += FormMain_FormClosing;
            // The editors are no children of the window, so they go with it here; under Mono the
            // finalizer of an undisposed ToolStripTextBox crashes the process at exit.
            Disposed += delegate
            {
                contextMenuNode.Dispose();
                contextMenuLink.Dispose();
            };
        }

        /// <summary>
        /// This fills the node editor. The label box gets both ActionsForNode's key handlers and
        /// the local workarounds.
        /// </summary>
        void InitializeContextMenuNode()
        {
            contextMenuTextBoxText.Size = new Size(250, 23);
            contextMenuTextBoxText.KeyDown += ActionsForNode.ContextMenuNodeTextBoxText_KeyDown;
            // This handler is added after ActionsForNode's KeyDown handler, so it runs second and
            // only sets SuppressKeyPress on Ctrl+Enter.
            contextMenuTextBoxText.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                // Under Mono Ctrl+Enter types a character 13 too, whose KeyPress would close the
                // editor of the sibling just made.
                e.SuppressKeyPress = e.KeyCode == Keys.Return && e.Control;
            };
            contextMenuTextBoxText.KeyPress += ActionsForNode.ContextMenuNodeTextBoxText_KeyPress;
            contextMenuTextBoxText.KeyUp += ActionsForNode.ContextMenuNodeTextBoxText_KeyUp;
            // Under Mono an item's TextChanged comes before its box holds the new text, so the
            // label, status and shortcut handlers listen to the box itself.
            contextMenuTextBoxText.TextBox.TextChanged += delegate
            {
                // Index -1 means no node is being edited. In that case text put into the box, for
                // example when the editor is filled, changes no node.
                if (Paper.CurrentEditedNodeIndex != -1)
                {
                    Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex].ChangeText(contextMenuTextBoxText.Text);
                    GraphicScreen.RenderScreen();
                }
            };

            // The list offers the eleven values 0, 10, 20, up to 100. The box text itself is what
            // its TextChanged handler passes on.
            for (int status = 0; status <= 100; status += 10)
            {
                contextMenuTextBoxStatus.Items.Add(status.ToString());
            }
            contextMenuTextBoxStatus.ToolTipText = "Status";
            // Redrawing after the handler shows the new status at once.
            contextMenuTextBoxStatus.ComboBox.TextChanged += delegate(object sender, EventArgs e)
            {
                ActionsForNode.ContextMenuNodeTextBoxStatus_TextChanged(sender, e);
                GraphicScreen.RenderScreen();
            };
            // The status box has its own KeyDown and KeyPress handlers in ActionsForNode, apart
            // from the label box's handlers.
            contextMenuTextBoxStatus.KeyDown += ActionsForNode.ContextMenuNodeTextBoxStatus_KeyDown;
            contextMenuTextBoxStatus.KeyPress += ActionsForNode.ContextMenuTextBoxStatus_KeyPress;
            // Under Mono, Enter in the label or status box under the mouse clicks its item: the editor
            // closes before any KeyPress and keeps the edited node. The edit ends here, as KeyPress ends it.
            contextMenuTextBoxStatus.Click += delegate { ActionsForNode.CancelEditNode(); };
            contextMenuTextBoxText.Click += delegate { ActionsForNode.CancelEditNode(); };

            contextMenuTextBoxShortcut.Size = new Size(250, 23);
            // Every change to the shortcut text, one keystroke at a time, is submitted at once.
            contextMenuTextBoxShortcut.TextBox.TextChanged += delegate { ActionsForNode.SubmitShortcutChanges(); };
            // Mono raises no Enter for the box; its text box's GotFocus comes on a click or Tab.
            contextMenuTextBoxShortcut.TextBox.GotFocus += delegate { ActionsForNode.PrepareContextMenuTextBoxShortcut(); };
            // A click also prepares the box, together with GotFocus, so the preparation can run
            // twice for one click.
            contextMenuTextBoxShortcut.Click += delegate { ActionsForNode.PrepareContextMenuTextBoxShortcut(); };
            // Return or Escape in the shortcut box ends the edit.
            contextMenuTextBoxShortcut.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape)
                {
                    ActionsForNode.CancelEditNode();
                }
            };
            // The shortcut item and the delete-shortcut item call ActionsForNode directly, without
            // AddEditorItem's CancelEditNode afterwards.
            toolStripMenuItemShortcut.Click += delegate { ActionsForNode.ChangeShortcut(); };
            toolStripMenuItemDeleteShortcut.Click += delegate { ActionsForNode.DeleteShortcut(); };
            // Clicking the ID item does nothing but end the edit.
            toolStripMenuItemID.Click += delegate { ActionsForNode.CancelEditNode(); };

            // The order of the items here is the order shown in the editor. The editor items after
            // the separator are appended below these.
            contextMenuNode.Items.AddRange(new ToolStripItem[] { contextMenuTextBoxText, contextMenuTextBoxStatus,
                contextMenuTextBoxShortcut, toolStripMenuItemShortcut, toolStripMenuItemDeleteShortcut, toolStripMenuItemID,
                new ToolStripSeparator() });
            AddEditorItem(contextMenuNode, "Font...", ActionsForNode.ChangeFont);
            AddEditorItem(contextMenuNode, "Colour...", ActionsForNode.ChangeColor);
            AddEditorItem(contextMenuNode, "Background...", ActionsForNode.ChangeBackground);
            AddEditorItem(contextMenuNode, "Icon...", delegate { ActionsForNode.ContextMenuNodeChangeIcon_Click(null, EventArgs.Empty); });
            AddEditorItem(contextMenuNode, "Comment...", ShowCommentWindow);
            contextMenuNode.Items.Add(new ToolStripSeparator());
            // Delete is added directly, so unlike the AddEditorItem entries it is not followed by
            // CancelEditNode.
            contextMenuNode.Items.Add("Delete", null, delegate { ActionsForNode.DeleteNode(); });
            contextMenuNode.PreviewKeyDown += ActionsForNode.ContextMenuNode_PreviewKeyDown;
            // CloseContextMenu receives the close reason first. Only then are the keyboard and the
            // focus handed back to the panel.
            contextMenuNode.Closed += delegate(object sender, ToolStripDropDownClosedEventArgs e)
            {
                ActionsForNode.CloseContextMenu(e);
                GiveKeysBackToPanel(contextMenuNode);
            };
        }

        /// <summary>
        /// An item of the node editor; after its action the edit ends and the paper is redrawn.
        /// </summary>
        void AddEditorItem(ContextMenuStrip menu, string text, Action action)
        {
            // The action runs while the edit is still open. ShowCommentWindow relies on this,
            // since it only opens a window when Paper.CurrentEditedNodeIndex is not -1.
            menu.Items.Add(text, null, delegate
            {
                action();
                ActionsForNode.CancelEditNode();
            });
        }

        void InitializeContextMenuLink()
        {
            contextMenuLinkTextBoxText.Size = new Size(250, 23);
            // The link text is applied on every change to the box, not only when the edit ends.
            contextMenuLinkTextBoxText.TextChanged += delegate { ActionsForLink.ChangeTextForActiveLink(contextMenuLinkTextBoxText.Text); };
            contextMenuLinkTextBoxText.KeyDown += ActionsForLink.ContextMenuTextBoxText_KeyDown;
            contextMenuLinkTextBoxText.KeyPress += ActionsForLink.ContextMenuTextBoxText_KeyPress;

            // These are nine preset widths. Picking one raises SelectedIndexChanged. A typed width
            // is applied on Return through the menu's PreviewKeyDown handler below.
            foreach (int width in new int[] { 1, 5, 10, 15, 20, 25, 50, 75, 100 })
            {
                toolStripLinkWidthComboBox.Items.Add(width.ToString());
            }
            toolStripLinkWidthComboBox.ToolTipText = "Width";
            toolStripLinkWidthComboBox.SelectedIndexChanged += delegate { ActionsForLink.ChangeLinkWidth(); };
            // Under Mono the width box in the menu raises no KeyDown; the menu's PreviewKeyDown sees its keys.
            contextMenuLink.PreviewKeyDown += delegate(object sender, PreviewKeyDownEventArgs e)
            {
                if (e.KeyCode == Keys.Return)
                {
                    ActionsForLink.ChangeLinkWidth();
                }
            };

            // The text box and the width box come first, so they sit at the top of the link
            // editor.
            contextMenuLink.Items.Add(contextMenuLinkTextBoxText);
            contextMenuLink.Items.Add(toolStripLinkWidthComboBox);
            contextMenuLink.Items.Add(new ToolStripSeparator());
            // Each link item redraws the paper after its action, so the change shows at once.
            contextMenuLink.Items.Add("Font...", null, delegate { ActionsForLink.ChangeFont(); GraphicScreen.RenderScreen(); });
            contextMenuLink.Items.Add("Text Colour...", null, delegate { ActionsForLink.ChangeTextColor(); GraphicScreen.RenderScreen(); });
            contextMenuLink.Items.Add("Background...", null, delegate { ActionsForLink.ChangeBackgroundColor(); GraphicScreen.RenderScreen(); });
            contextMenuLink.Items.Add("Convert to Node", null, delegate { ActionsForLink.ConvertLinkToNode(); GraphicScreen.RenderScreen(); });
            contextMenuLink.Items.Add("Delete", null, delegate { ActionsForLink.DeleteLink(); GraphicScreen.RenderScreen(); });
            // This runs in the same order as the node editor's Closed handler: ActionsForLink
            // first, then the keys go back to the panel.
            contextMenuLink.Closed += delegate
            {
                ActionsForLink.CloseContextMenu();
                GiveKeysBackToPanel(contextMenuLink);
            };
        }

        /// <summary>
        /// Under Mono a context menu shut by Close() keeps the keyboard captured and focused on
        /// its text box, so no key would reach the window; this hands both back to the panel.
        /// </summary>
        void GiveKeysBackToPanel(ContextMenuStrip menu)
        {
            // The property is looked up by name as a non-public static member of Application.
            // Where no such property exists, GetProperty returns null and only the focus is moved.
            PropertyInfo keyboardCapture = typeof(Application).GetProperty("KeyboardCapture", BindingFlags.NonPublic | BindingFlags.Static);
            // The capture is cleared only when it is held by this menu. A capture held by another
            // menu is left alone.
            if (keyboardCapture != null && keyboardCapture.GetValue(null, null) == menu)
            {
                keyboardCapture.SetValue(null, null, null);
            }
            // The panel gets the focus back so that ProcessCmdKey and the wheel work again without
            // a click.
            panelGraphics.Focus();
        }

        ToolStripMenuItem AddMenu(string text)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            menuStrip.Items.Add(menu);
            return menu;
        }

        /// <summary>
        /// This overload is for items whose shortcut text comes from KeysConverter.
        /// </summary>
        ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, Keys keys, Action action)
        {
            return AddItem(menu, text, keys, action, null);
        }

        /// <summary>
        /// keysText, when it is not null, replaces the converter's text. It is used for the plus
        /// and minus keys, which are shown as "Ctrl++" and "Ctrl+-".
        /// </summary>
        ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, Keys keys, Action action, string keysText)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Click += delegate { action(); };
            // ShortcutKeys is never set, so the menu does not handle any key itself. A key is run
            // only through keyActions in ProcessKey, which skips it while an editor is open. Items
            // with Keys.None get neither a dictionary entry nor any displayed key text.
            if (keys != Keys.None)
            {
                keyActions[keys] = action;
                // For example, Keys.Control | Keys.Shift | Keys.S is shown as "Ctrl+Shift+S".
                item.ShortcutKeyDisplayString = keysText ?? new KeysConverter().ConvertToString(keys);
            }
            menu.DropDownItems.Add(item);
            return item;
        }

        #region load and close

        void FormMain_Load(object sender, EventArgs e)
        {
            // The action classes get their controls and dialogs first, before any settings are
            // read or any file is opened.
            ActionsForFile.Initialize(this, saveFileDialogSaveFileAs, openFileDialogOpenXml);
            ActionsForNode.Initialize(contextMenuTextBoxText, contextMenuTextBoxStatus, contextMenuNode, fontDialog, colorDialog,
                openFileDialogIcon, openFileDialogShortcut, toolStripMenuItemShortcut, toolStripMenuItemDeleteShortcut,
                contextMenuTextBoxShortcut, toolStripMenuItemID, this);
            ActionsForLink.Initialize(contextMenuLink, fontDialog, colorDialog, toolStripLinkWidthComboBox);
            // GraphicScreen gets the panel before FileNew and file opening run below.
            GraphicScreen.PanelGraphics = panelGraphics;

            // Reading the settings comes before the ID item's visibility and the last file name
            // are read from Settings.
            ShowSettingsErrors(Settings.AssignGlobalVariablesFromXmlFile);
            toolStripMenuItemID.Visible = Settings.ShowID;
            // The wheel goes to the control that has the focus.
            ActiveControl = panelGraphics;

            // Settings put the last file into CurrentFilename, which FileNew empties.
            string lastFile = Settings.CurrentFilename;
            // FileNew always runs first, so there is a paper even when no file opens or opening
            // one fails.
            ActionsForFile.FileNew();
            // A file named on the command line wins over the last file. The last file is reopened
            // only when its name is not empty and it still exists.
            if (Settings.CommandLineArgument.Length > 0)
            {
                ActionsForFile.OpenFileWithoutDialog(Settings.CommandLineArgument);
            }
            else if (lastFile.Length > 0 && File.Exists(lastFile))
            {
                ActionsForFile.OpenFileWithoutDialog(lastFile);
            }
        }

        /// <summary>
        /// FileClose gets the event arguments and may set Cancel. The settings are written only
        /// when the window really closes.
        /// </summary>
        void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When FileClose sets e.Cancel, the form stays open and the settings are not saved.
            ActionsForFile.FileClose(e);
            if (!e.Cancel)
            {
                ShowSettingsErrors(Settings.SaveSettingsToXmlFile);
            }
        }

        /// <summary>
        /// Reads or writes the settings file and shows what went wrong, if anything; a missing
        /// PaperSettings.xml.copy makes Settings throw.
        /// </summary>
        static void ShowSettingsErrors(Func<string> readOrWrite)
        {
            // Both a returned error text and a thrown exception end up in errors. An exception
            // gives its Message.
            string errors;
            try
            {
                errors = readOrWrite();
            }
            catch (Exception ex)
            {
                errors = ex.Message;
            }
            // An empty string means success, and then no box is shown.
            if (errors.Length > 0)
            {
                MessageBox.Show(errors, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion load and close

        #region keys and commands

        /// <summary>
        /// This runs before the focused control gets the key, so keys in keyActions, such as Delete
        /// and the arrows, are taken from the panel. Other keys, and every key while an editor is
        /// open, go on to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return ProcessKey(keyData) || base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Runs the action of the key when no editor is open; returns true when it did.
        /// </summary>
        internal bool ProcessKey(Keys keyData)
        {
            Action action;
            // keyData includes the modifiers, so only an exact match runs an action. For example,
            // Shift+Up is not Up and does nothing here.
            if (contextMenuNode.Visible || contextMenuLink.Visible || !keyActions.TryGetValue(keyData, out action))
            {
                return false;
            }
            action();
            return true;
        }

        /// <summary>
        /// A hovered link is deleted first. Only when DeleteHoverLink returns false is the node
        /// deleted instead.
        /// </summary>
        void DeleteHoverLinkOrNode()
        {
            if (!ActionsForLink.DeleteHoverLink())
            {
                ActionsForNode.DeleteNode();
            }
        }

        /// <summary>
        /// The choice goes in this order: the hovered link, then the hovered node, then the
        /// selected nodes. A hover index of -1 means nothing is hovered.
        /// </summary>
        void ChangeFontSize(bool increase)
        {
            if (Paper.CurrentHoverLinkIndex >= 0)
            {
                ActionsForLink.ChangeFontSizeForHoverLink(increase);
            }
            else if (Paper.CurrentHoverNodeIndex >= 0)
            {
                ActionsForNode.ChangeFontSizeForHoverNode(increase);
            }
            else
            {
                ActionsForNode.ChangeFontSizeForSelectedNodes(increase);
            }
        }

        void ShowFindWindow()
        {
            // A closed find window is disposed, so it is built again. An open one is only shown
            // and brought to the front.
            if (formFind == null || formFind.IsDisposed)
            {
                formFind = new FormFind();
                formFind.Owner = this;
                formFind.StartPosition = FormStartPosition.Manual;
                // The window is placed near the main window's top-right corner. For example, if
                // Right is 1000 and the find window is 406 wide, x is 1000-406-20 = 574, and y is
                // 60 below the main window's top.
                formFind.Location = new Point(Right - formFind.Width - 20, Top + 60);
            }
            formFind.Show();
            formFind.Activate();
        }

        /// <summary>
        /// This opens a new comment window each time, for the node being edited. It does nothing
        /// while no node is being edited.
        /// </summary>
        void ShowCommentWindow()
        {
            if (Paper.CurrentEditedNodeIndex != -1)
            {
                FormComment formComment = new FormComment(Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentEditedNodeIndex]);
                formComment.Owner = this;
                formComment.Show();
            }
        }

        #endregion keys and commands

        #region mouse

        void PanelGraphics_MouseDown(object sender, MouseEventArgs e)
        {
            GraphicScreen.PanelMouseX = e.X;
            GraphicScreen.PanelMouseY = e.Y;
            mouseDownX = e.X;
            mouseDownY = e.Y;
            mouseMoved = false;
            // The panel takes the focus so that keys and the wheel reach ProcessCmdKey and this
            // form after the click.
            panelGraphics.Focus();
            // Here -1 means no node is under the mouse, and it decides between the node path and
            // the empty-paper path.
            int nodeIndex = GraphicScreen.GetNodeIndexUnderMouse();

            if (e.Button == MouseButtons.Left)
            {
                if (nodeIndex >= 0)
                {
                    DoubleClickCatcher.MouseDownOnNode(nodeIndex);
                    Node node = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
                    // Ctrl+click toggles one node. A plain click on an unselected node selects
                    // only that node. A plain click on a node that is already selected keeps the
                    // whole group, so the drag moves all of them.
                    if ((ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        node.IsSelected = !node.IsSelected;
                    }
                    else if (!node.IsSelected)
                    {
                        Paper.CurrentPieceOfPaper.DeselectAllNodes();
                        node.IsSelected = true;
                    }
                    // These are the start positions that MoveSelectedNodes adds its offsets to.
                    Paper.CurrentPieceOfPaper.SaveCoordinatesForAllNodes();
                    mouseMode = MouseMode.MoveNodes;
                }
                else
                {
                    DoubleClickCatcher.MouseDownOnEmpty();
                    // Without Ctrl the old selection is cleared. With Ctrl the rectangle adds to
                    // it.
                    if ((ModifierKeys & Keys.Control) != Keys.Control)
                    {
                        Paper.CurrentPieceOfPaper.DeselectAllNodes();
                    }
                    GraphicScreen.SelectFromX = e.X;
                    GraphicScreen.SelectFromY = e.Y;
                    GraphicScreen.DrawSelectRectangle = true;
                    mouseMode = MouseMode.SelectRectangle;
                }
            }
            else if (e.Button == MouseButtons.Right && nodeIndex >= 0)
            {
                // A right press on a node starts a possible link. A right press on empty paper
                // leaves the mode at None.
                Paper.CreatingLinkFromNodeIndex = nodeIndex;
                mouseMode = MouseMode.CreateLink;
            }
            else if (e.Button == MouseButtons.Middle && nodeIndex < 0)
            {
                // A middle press scrolls only on empty paper. Over a node the mode stays None.
                mouseMode = MouseMode.Scroll;
            }
            GraphicScreen.RenderScreen();
        }

        void PanelGraphics_MouseMove(object sender, MouseEventArgs e)
        {
            // The previous pointer position gives the scroll step of this event alone.
            int previousX = GraphicScreen.PanelMouseX;
            int previousY = GraphicScreen.PanelMouseY;
            GraphicScreen.PanelMouseX = e.X;
            GraphicScreen.PanelMouseY = e.Y;
            // Once the pointer has moved 3 or more pixels on either axis, the flag stays set until
            // the next MouseDown.
            if (Math.Abs(e.X - mouseDownX) > 2 || Math.Abs(e.Y - mouseDownY) > 2)
            {
                mouseMoved = true;
            }

            switch (mouseMode)
            {
                case MouseMode.MoveNodes:
                    // The offset is measured from the press. For example, a press at (100,50) and
                    // a pointer at (130,45) move each selected node to SaveX+30, SaveY-5. Node
                    // dragging does not wait for the 2-pixel threshold.
                    MoveSelectedNodes(e.X - mouseDownX, e.Y - mouseDownY);
                    break;
                case MouseMode.CreateLink:
                    if (mouseMoved)
                    {
                        Paper.DrawCreatingLink = true;
                        // The loose end of the link is stored in paper coordinates, that is, panel
                        // coordinates minus the scroll origin.
                        Paper.CreatingLinkToX = e.X - GraphicScreen.ZeroX;
                        Paper.CreatingLinkToY = e.Y - GraphicScreen.ZeroY;
                        int toIndex = GraphicScreen.GetNodeIndexUnderMouse();
                        // Pointing back at the source node shows no target node.
                        Paper.CreatingLinkToNodeIndex = toIndex == Paper.CreatingLinkFromNodeIndex ? -1 : toIndex;
                    }
                    break;
                case MouseMode.Scroll:
                    // Adding the pointer's movement to the origin makes the paper follow the
                    // pointer.
                    GraphicScreen.ZeroX += e.X - previousX;
                    GraphicScreen.ZeroY += e.Y - previousY;
                    break;
                case MouseMode.None:
                    // When UpdateHover returns false, the method returns without redrawing.
                    if (!GraphicScreen.UpdateHover())
                    {
                        return;
                    }
                    break;
            }
            GraphicScreen.RenderScreen();
        }

        /// <summary>
        /// Moves every selected node by (dx, dy) from where it was when the button went down,
        /// snapped to the grid when UseGridStep is on.
        /// </summary>
        void MoveSelectedNodes(int dx, int dy)
        {
            // The schematic view snaps to the small grid step, and the normal view to the regular
            // one.
            int gridStep = Paper.IsSchematicView ? Settings.GridStepSmall : Settings.GridStep;
            for (int i = 0; i < Paper.CurrentPieceOfPaper.CountOfNodes; i++)
            {
                Node node = Paper.CurrentPieceOfPaper.Nodes[i];
                if (node != null && node.IsSelected)
                {
                    if (Settings.UseGridStep)
                    {
                        node.ChangeCoordinates(node.SaveX + dx, node.SaveY + dy, gridStep);
                    }
                    else
                    {
                        node.ChangeCoordinates(node.SaveX + dx, node.SaveY + dy);
                    }
                }
            }
        }

        void PanelGraphics_MouseUp(object sender, MouseEventArgs e)
        {
            GraphicScreen.PanelMouseX = e.X;
            GraphicScreen.PanelMouseY = e.Y;
            // The mode is reset before anything else, so every path below leaves it at None.
            MouseMode mode = mouseMode;
            mouseMode = MouseMode.None;
            int nodeIndex = GraphicScreen.GetNodeIndexUnderMouse();

            if (e.Button == MouseButtons.Left)
            {
                if (nodeIndex >= 0)
                {
                    DoubleClickCatcher.MouseUpOnNode(nodeIndex);
                }
                else
                {
                    DoubleClickCatcher.MouseUpOnEmpty();
                }

                // The new positions become the start positions for the next drag. Undo gets an
                // entry only when the pointer passed the 2-pixel threshold, so a plain click adds
                // none.
                if (mode == MouseMode.MoveNodes && mouseMoved)
                {
                    Paper.CurrentPieceOfPaper.SaveCoordinatesForAllNodes();
                    PieceOfPaperQueue.Add();
                }
                else if (mode == MouseMode.SelectRectangle)
                {
                    // The rectangle is applied on release, from SelectFromX and SelectFromY to the
                    // release point.
                    SelectNodesInRectangle();
                }

                // Double-clicks on nodes are detected through DoubleClickCatcher's down and up
                // calls, not through MouseDoubleClick.
                if (nodeIndex >= 0 && DoubleClickCatcher.IsDoubleClickSuccessful)
                {
                    OpenShortcutOrEditor(nodeIndex);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A link is made only when the right drag passed the threshold. A still right
                // click on a node opens its editor instead.
                if (mode == MouseMode.CreateLink && Paper.DrawCreatingLink)
                {
                    CreateLinkToMouse();
                }
                else if (nodeIndex >= 0)
                {
                    ActionsForNode.EditNodeUnderMouse(nodeIndex);
                }
                else if (Paper.CurrentHoverLinkIndex >= 0)
                {
                    ActionsForLink.CurrentLinkIndexForContextMenu = Paper.CurrentHoverLinkIndex;
                    // A link with text and a link without text open the editor in different ways.
                    // Only the link without text gets the click point.
                    if (Paper.CurrentPieceOfPaper.Links[Paper.CurrentHoverLinkIndex].Text.Length > 0)
                    {
                        ActionsForLink.ShowContextMenuIfText(panelGraphics);
                    }
                    else
                    {
                        ActionsForLink.ShowContextMenuIfNoText(panelGraphics, e.X, e.Y);
                    }
                }
                // The link gesture state is cleared after every right release, whatever happened
                // above.
                Paper.DrawCreatingLink = false;
                Paper.CreatingLinkFromNodeIndex = -1;
                Paper.CreatingLinkToNodeIndex = -1;
            }
            GraphicScreen.DrawSelectRectangle = false;
            GraphicScreen.RenderScreen();
        }

        void SelectNodesInRectangle()
        {
            // Min and Max make a drag in any direction work. Subtracting the origin gives paper
            // coordinates. For example, a start at (200,100), a release at (50,150) and an origin
            // of (10,20) give x 40 to 190 and y 80 to 130.
            int x1 = Math.Min(GraphicScreen.SelectFromX, GraphicScreen.PanelMouseX) - GraphicScreen.ZeroX;
            int y1 = Math.Min(GraphicScreen.SelectFromY, GraphicScreen.PanelMouseY) - GraphicScreen.ZeroY;
            int x2 = Math.Max(GraphicScreen.SelectFromX, GraphicScreen.PanelMouseX) - GraphicScreen.ZeroX;
            int y2 = Math.Max(GraphicScreen.SelectFromY, GraphicScreen.PanelMouseY) - GraphicScreen.ZeroY;
            for (int i = 0; i < Paper.CurrentPieceOfPaper.CountOfNodes; i++)
            {
                Node node = Paper.CurrentPieceOfPaper.Nodes[i];
                // The nodes array can hold null entries, which are skipped. Nodes inside are
                // selected, and nodes outside keep their state.
                if (node != null && GraphicScreen.PointBelongsToRectangle(node.X, node.Y, x1, y1, x2, y2))
                {
                    node.IsSelected = true;
                }
            }
        }

        void OpenShortcutOrEditor(int nodeIndex)
        {
            Node node = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
            // A node without a shortcut opens its editor instead.
            if (node.ShortcutTo.Length == 0)
            {
                ActionsForNode.EditNodeUnderMouse(nodeIndex);
                return;
            }
            // Under Mono on Linux, Process.Start's shell execute opens no document or web page;
            // xdg-open, the desktop's opener, does.
            ProcessStartInfo startInfo = new ProcessStartInfo(node.ShortcutTo);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The path is quoted so that a path with spaces reaches xdg-open as one argument.
                // UseShellExecute is false because xdg-open is started as a program.
                startInfo = new ProcessStartInfo("xdg-open", "\"" + node.ShortcutTo + "\"");
                startInfo.UseShellExecute = false;
            }
            // A failed start, for example a missing file or program, shows its message instead of
            // ending the program.
            try
            {
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Ends a right-drag from a node: links it to the node under the mouse or, over empty
        /// paper, to a new node there styled like it.
        /// </summary>
        void CreateLinkToMouse()
        {
            PieceOfPaper paper = Paper.CurrentPieceOfPaper;
            string fromID = paper.Nodes[Paper.CreatingLinkFromNodeIndex].ID;
            int toIndex = GraphicScreen.GetNodeIndexUnderMouse();
            string toID;
            // Dropping back on the source node makes no link and no undo entry.
            if (toIndex == Paper.CreatingLinkFromNodeIndex)
            {
                return;
            }
            if (toIndex >= 0)
            {
                toID = paper.Nodes[toIndex].ID;
            }
            else
            {
                paper.DeselectAllNodes();
                // The new node is placed at the mouse in paper coordinates. It gets the source
                // node's index and the flag true.
                toID = ActionsForNode.AddNodeToPaper(GraphicScreen.PanelMouseX - GraphicScreen.ZeroX,
                    GraphicScreen.PanelMouseY - GraphicScreen.ZeroY, true, Paper.CreatingLinkFromNodeIndex).ID;
            }
            paper.AddLink(fromID, toID);
            // The link coordinates attached to the target node are recomputed once the new link
            // exists.
            paper.AssignAllDependentCoordinatesForLinksAttachedToNode(toID);
            // The whole gesture, including any new node, becomes one undo entry.
            PieceOfPaperQueue.Add();
        }

        void PanelGraphics_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            GraphicScreen.PanelMouseX = e.X;
            GraphicScreen.PanelMouseY = e.Y;
            // Double-clicks on empty paper create a node. Double-clicks on nodes are handled in
            // MouseUp.
            if (e.Button == MouseButtons.Left && GraphicScreen.GetNodeIndexUnderMouse() < 0)
            {
                // The first press of the double-click began a rectangle selection, so that
                // rectangle is cancelled before a node is created.
                mouseMode = MouseMode.None;
                GraphicScreen.DrawSelectRectangle = false;
                GraphicScreen.CreateNodeUnderMouse(true);
                PieceOfPaperQueue.Add();
            }
        }

        void PanelGraphics_MouseWheel(object sender, MouseEventArgs e)
        {
            GraphicScreen.PanelMouseX = e.X;
            GraphicScreen.PanelMouseY = e.Y;
            // The wheel zooms when zooming by wheel is on and Ctrl is either not required or held.
            // Otherwise it scrolls.
            if (Settings.UseMouseScrollForZoom && (!Settings.UseControlWheelForZoom || (ModifierKeys & Keys.Control) == Keys.Control))
            {
                // Turning the wheel forward zooms to the normal view, and turning it back zooms to
                // the schematic view.
                if (e.Delta > 0)
                {
                    GraphicScreen.ZoomToNormalByMouse(true);
                }
                else
                {
                    GraphicScreen.ZoomToSchematicByMouse(true);
                }
            }
            else
            {
                if ((ModifierKeys & Keys.Shift) == Keys.Shift)
                {
                    // Scrolling moves by half the delta, so one notch of 120 moves 60 pixels.
                    // Shift scrolls horizontally.
                    GraphicScreen.ZeroX += e.Delta / 2;
                }
                else
                {
                    GraphicScreen.ZeroY += e.Delta / 2;
                }
                GraphicScreen.RenderScreen();
            }
        }

        void PanelGraphics_MouseLeave(object sender, EventArgs e)
        {
            // While a drag is running or an editor is open, the hover state is kept.
            if (mouseMode == MouseMode.None && !contextMenuNode.Visible && !contextMenuLink.Visible)
            {
                Paper.CurrentHoverNodeIndex = -1;
                Paper.CurrentHoverLinkIndex = -1;
                GraphicScreen.SetHoverEffects();
                GraphicScreen.RenderScreen();
            }
        }

        void PanelGraphics_DragEnter(object sender, DragEventArgs e)
        {
            // Files and text are accepted as a copy. Any other data leaves the effect at None,
            // which refuses the drop.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        void PanelGraphics_DragDrop(object sender, DragEventArgs e)
        {
            // The drop position arrives in screen coordinates and is turned into panel coordinates
            // before anything is placed.
            Point point = panelGraphics.PointToClient(new Point(e.X, e.Y));
            GraphicScreen.PanelMouseX = point.X;
            GraphicScreen.PanelMouseY = point.Y;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                GraphicScreen.DropFilesToPaper((string[])e.Data.GetData(DataFormats.FileDrop));
                return;
            }
            // Dropped files are handled above, so this is dropped text, trimmed before it is
            // parsed.
            string text = ((string)e.Data.GetData(DataFormats.Text)).Trim();
            Uri uri;
            // An absolute file URI is placed as a file, using the trimmed text as it is. Any other
            // absolute URI becomes a hyperlink, with its string passed as both arguments. Text
            // that is not an absolute URI leaves uri null and adds nothing.
            if (Uri.TryCreate(text, UriKind.Absolute, out uri) && uri.IsFile)
            {
                GraphicScreen.DropFileToPaper(text);
            }
            else if (uri != null)
            {
                GraphicScreen.DropHyperlinkToPaper(uri.ToString(), uri.ToString());
            }
        }

        #endregion mouse
    }
}
