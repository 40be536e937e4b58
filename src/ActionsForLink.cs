/*
 * Static handlers for a link's context menu and for keyboard-driven changes to the link under the
 * mouse, all acting on Paper.CurrentPieceOfPaper. Initialize must run first, because the other
 * methods use the menu, font dialog, colour picker and width combo box it stores. Menu actions
 * target CurrentLinkIndexForContextMenu, which the caller sets before showing the menu. The hover
 * actions and both ChangeLinkWidth overloads use Paper.CurrentHoverLinkIndex instead. Opening the
 * menu saves the link's text in previousText, and CloseContextMenu compares the link's text
 * with it to decide whether to call PieceOfPaperQueue.Add.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using ColorPicker;


namespace Paper
{
    static class ActionsForLink
    {
        /// <summary>
        /// Index into Paper.CurrentPieceOfPaper.Links of the link whose menu is open. A value of -1
        /// means none, and the delete, convert, text, font and colour actions then return without
        /// effect. Nothing in this class resets it after use.
        /// </summary>
        public static int CurrentLinkIndexForContextMenu = -1;

        public static ContextMenuStrip ContextMenuLink;

        static FontDialog fontDialog1;
        static ColorPickerDialog colorDialog;
        static ToolStripComboBox toolStripLinkWidthComboBox;
        /// <summary>
        /// The link's text captured when the menu opens; TextChanged compares the link's current
        /// text against it.
        /// </summary>
        static string previousText = string.Empty;

        /// <summary>
        /// Every member that touches the menu, the dialogs or the combo box dereferences these
        /// static fields, so this must be called before any of them.
        /// </summary>
        public static void Initialize(ContextMenuStrip contextMenuLink, FontDialog fontDialog,
            ColorPickerDialog colorDialog, ToolStripComboBox toolStripLinkWidthComboBox)
        {
            ContextMenuLink = contextMenuLink;
            fontDialog1 = fontDialog;
            ActionsForLink.colorDialog = colorDialog;
            ActionsForLink.toolStripLinkWidthComboBox = toolStripLinkWidthComboBox;
        }

        /// <summary>
        /// Splits a link in two: a new node goes at the break point and is linked to both former
        /// ends. Returns false without any change for a negative index.
        /// </summary>
        static bool ConvertLinkToNode(int linkIndex)
        {
            if (linkIndex >= 0)
            {
                // The link at this index is about to be removed, so the hover index is cleared to
                // keep it from pointing at a different or missing link.
                Paper.CurrentHoverLinkIndex = -1;

                int x, y;
                GetCoordinatesForHoverLink(linkIndex, out x, out y);

                Paper.CurrentPieceOfPaper.DeselectAllNodes();
                Node newNode = ActionsForNode.AddNodeToPaper(x, y, true);

                string newID = newNode.ID;
                // Both ends are read through linkIndex, so the original link is deleted only after
                // the two replacement links are added. For example, a link A→B becomes A→N and
                // N→B.
                Paper.CurrentPieceOfPaper.AddLink(Paper.CurrentPieceOfPaper.Links[linkIndex].FromNodeID, newID);
                Paper.CurrentPieceOfPaper.AddLink(newID, Paper.CurrentPieceOfPaper.Links[linkIndex].ToNodeID);

                Paper.CurrentPieceOfPaper.DeleteOneLink(linkIndex);

                return true;
            }
            return false;
        }
        

        static void GetCoordinatesForHoverLink(int linkIndex, out int x, out int y)
        {
            GetCoordinatesOnHoverLink(linkIndex, Settings.LinkBreakCoef, out x, out y);
        }

        /// <summary>
        /// Uses the same break coefficient as GetCoordinatesForHoverLink, so the menu opens at the
        /// same point where a split would place its node.
        /// </summary>
        static void GetCoordinatesForHoverLinkText(int linkIndex, out int x, out int y)
        {
            GetCoordinatesOnHoverLink(linkIndex, Settings.LinkBreakCoef, out x, out y);
        }

        /// <summary>
        /// Returns the point at fraction coef along the link, from its from-node to its to-node, in
        /// paper coordinates. Each end node is looked up by ID through GetNodeIndexByID.
        /// </summary>
        static void GetCoordinatesOnHoverLink(int linkIndex, double coef, out int x, out int y)
        {
            int x1 = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentPieceOfPaper.GetNodeIndexByID(
                Paper.CurrentPieceOfPaper.Links[linkIndex].FromNodeID)].X;
            int y1 = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentPieceOfPaper.GetNodeIndexByID(
                Paper.CurrentPieceOfPaper.Links[linkIndex].FromNodeID)].Y;
            int x2 = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentPieceOfPaper.GetNodeIndexByID(
                Paper.CurrentPieceOfPaper.Links[linkIndex].ToNodeID)].X;
            int y2 = Paper.CurrentPieceOfPaper.Nodes[Paper.CurrentPieceOfPaper.GetNodeIndexByID(
                Paper.CurrentPieceOfPaper.Links[linkIndex].ToNodeID)].Y;

            // Linear interpolation with rounding. From (0,0) to (100,51) with coef 0.5 gives 50
            // and 25.5, and Convert.ToInt32 rounds half to even, so y becomes 26.
            x = Convert.ToInt32(x1 + coef * (x2 - x1));
            y = Convert.ToInt32(y1 + coef * (y2 - y1));
        }

        /// <summary>
        /// Удаление линка под указателем
        /// </summary>
        public static void DeleteLink()
        {
            // Acts on the menu's link, then clears the hover index, because the removed link's
            // index no longer refers to it.
            if (CurrentLinkIndexForContextMenu >= 0)
            {
                Paper.CurrentPieceOfPaper.DeleteOneLink(CurrentLinkIndexForContextMenu);
                Paper.CurrentHoverLinkIndex = -1;
                PieceOfPaperQueue.Add();
            }
        }
        /// <summary>
        /// проверяет глобальные переменные, удаляет линк в текущей бумаге
        /// </summary>
        /// <returns></returns>
        public static bool DeleteHoverLink()
        {
            // Active only when the DeleteHoverLink setting is on and the mouse is over a link.
            // Returns true only when DeleteOneLink reports success; in that case the change is
            // also recorded and the screen redrawn, so callers can tell whether anything was
            // deleted.
            if (Settings.DeleteHoverLink && Paper.CurrentHoverLinkIndex >= 0)
            {
                if (Paper.CurrentPieceOfPaper.DeleteOneLink(Paper.CurrentHoverLinkIndex))
                {
                    Paper.CurrentHoverLinkIndex = -1;
                    PieceOfPaperQueue.Add();
                    GraphicScreen.RenderScreen();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// добавляем вершину на место линка с активным контекстным меню,
        /// если активного контекстного меню не было, то ничего не делаем
        /// </summary>
        public static void ConvertLinkToNode()
        {
            // Delegates to the private overload and records the change; the overload's return
            // value is not used.
            if (CurrentLinkIndexForContextMenu >= 0)
            {
                ConvertLinkToNode(CurrentLinkIndexForContextMenu);
                PieceOfPaperQueue.Add();
            }
        }
        /// <summary>
        /// закрывает контекстное меню для линка и записывает изменения в PieceOfPaper
        /// </summary>
        public static void CloseContextMenu()
        {
            // The text comparison runs before the menu closes, so it catches edits applied through
            // ChangeTextForActiveLink while the menu was open. Closing the menu records nothing by
            // itself.
            if (TextChanged())
                PieceOfPaperQueue.Add();

            try
            {
                // Any exception thrown while closing the menu is ignored.
                ContextMenuLink.Close();
            }
            catch { }
        }
        /// <summary>
        /// если нажат Enter на редактировании текста линка, то 
        /// закрываем контексное меню и записываем изменения в PieceOfPaper
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ContextMenuTextBoxText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                CloseContextMenu();
            }
        }
        /// <summary>
        /// обработка ESCAPE клавиши при редактировании текста линка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ContextMenuTextBoxText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape closes the menu and records a changed caption, just as Enter does.
            if (e.KeyChar == (char)Keys.Escape)
                CloseContextMenu();
        }

        /// <summary>
        /// Updates and redraws the link without recording the change. The record is made later by
        /// CloseContextMenu, when TextChanged finds that the text differs from previousText.
        /// </summary>
        public static void ChangeTextForActiveLink(string text)
        {
            if (CurrentLinkIndexForContextMenu >= 0)
            {
                Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu].ChangeText(text);
                GraphicScreen.RenderScreen();
            }
        }

        public static void ShowContextMenuIfText(Panel panelGraphics)
        {
            int x, y;
            // The point is in paper coordinates; adding ZeroX and ZeroY turns it into panel
            // coordinates for ContextMenuStrip.Show.
            GetCoordinatesForHoverLinkText(CurrentLinkIndexForContextMenu, out x, out y);
            x += GraphicScreen.ZeroX;
            y += GraphicScreen.ZeroY;

            Link link = Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu];
            SizeF textSize = GraphicScreen.MeasureStringNew(link.Text, link.Font);

            // The menu opens 0.7 of the caption's height below the point. For example, a caption
            // measured 20 pixels high puts the menu 14 pixels lower.
            ContextMenuLink.Show(panelGraphics, x, Convert.ToInt32(y + 0.7 * textSize.Height));

            ToolStripTextBox toolStripTextBox = ContextMenuLink.Items[0] as ToolStripTextBox;
            // The menu's first item is used as a ToolStripTextBox. Line breaks are shown as the
            // two characters backslash and n, because the box holds a single line.
            toolStripTextBox.Text = Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu].Text.Replace("\n", "\\n");
            toolStripLinkWidthComboBox.Text = link.LinkWidth.ToString();
            // previousText keeps the link's raw text, which TextChanged compares with.
            previousText = link.Text;
            toolStripTextBox.Focus();
        }

        public static void ShowContextMenuIfNoText(Panel panelGraphics, int panelMouseX, int panelMouseY)
        {
            // For a link without a caption: the menu opens at the mouse position with an empty
            // box, and previousText is cleared to match.
            ToolStripTextBox toolStripTextBox = ContextMenuLink.Items[0] as ToolStripTextBox;
            toolStripTextBox.Text = string.Empty;
            previousText = string.Empty;
            Link link = Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu];
            toolStripLinkWidthComboBox.Text = link.LinkWidth.ToString();
            ContextMenuLink.Show(panelGraphics, panelMouseX, panelMouseY);
            toolStripTextBox.Focus();
        }

        /// <summary>
        /// Returns true when a menu link is set and its text differs from previousText. Any
        /// exception while reading the link, such as an index past the end of Links, yields false.
        /// </summary>
        public static bool TextChanged()
        {
            try
            {
                if (CurrentLinkIndexForContextMenu >= 0
                    && Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu].Text != previousText)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static void ChangeFont()
        {
            if (CurrentLinkIndexForContextMenu == -1)
                return;


            Link link = Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu];

            fontDialog1.Font = link.Font;
            // In schematic view the dialog shows the stored size times ZoomOutMultiply, and the
            // chosen size is multiplied by ZoomInMultiply before storing. For example, with
            // factors 0.5 and 2, a stored 20 shows as 10, and a choice of 12 is stored as 24.
            if (Paper.IsSchematicView)
            {
                fontDialog1.Font = new Font(fontDialog1.Font.Name,
                    fontDialog1.Font.Size * Settings.ZoomOutMultiply, fontDialog1.Font.Style);
            }
            if (fontDialog1.ShowDialog() != DialogResult.Cancel)
            {
                link.Font = fontDialog1.Font;
                if (Paper.IsSchematicView)
                {
                    link.Font = new Font(link.Font.Name,
                        link.Font.Size * Settings.ZoomInMultiply, link.Font.Style);
                }
                // The caption's size depends on the font, so the link's dependent coordinates are
                // recomputed before the change is recorded.
                link.AssignAllDependentCoordinates();
                PieceOfPaperQueue.Add();
            }

            // The menu closes whether or not the dialog was cancelled; CloseContextMenu may record
            // again if the caption text also changed.
            CloseContextMenu();
        }

        public static void ChangeTextColor()
        {
            if (CurrentLinkIndexForContextMenu == -1)
                return;

            Link link = Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu];

            // The link is fetched before the menu closes, and the menu is closed before the modal
            // colour picker opens.
            CloseContextMenu();

            colorDialog.SelectedColor = link.TextColor;
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                link.TextColor = colorDialog.SelectedColor;
                 PieceOfPaperQueue.Add();
            }
        }

        public static void ChangeBackgroundColor()
        {
            if (CurrentLinkIndexForContextMenu == -1)
                return;

            Link link = Paper.CurrentPieceOfPaper.Links[CurrentLinkIndexForContextMenu];

            CloseContextMenu();

            colorDialog.SelectedColor = link.BackgroundColor;
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                // A fully transparent pick is stored as Color.Empty, the same value Node uses as
                // its default background.
                if (colorDialog.SelectedColor.A == 0)
                {
                    link.BackgroundColor = Color.Empty;
                }
                else
                {
                    link.BackgroundColor = colorDialog.SelectedColor;
                }
                PieceOfPaperQueue.Add();
            }
        }

        internal static void ChangeFontSizeForHoverLink(bool increase)
        {
            // Works on the link under the mouse rather than the menu's link.
            if (Paper.CurrentHoverLinkIndex < 0)
                return;       
            Link link = Paper.CurrentPieceOfPaper.Links[Paper.CurrentHoverLinkIndex];
            if (link == null)
                return;

            Font currentFont = link.Font;
            float newSize = currentFont.Size;
            if (increase)
                newSize += Settings.FontIncrement;
            else
                newSize -= Settings.FontIncrement;

            // A decrease that would reach zero or go below is ignored. For example, size 2 with an
            // increment of 2 gives 0 and leaves the font unchanged.
            if (newSize <= 0)
                return;

            // The new Font keeps the family and the style returned by GetFontStyleForFont. For
            // example, size 10 with an increment of 2 becomes 12.
            link.Font = new Font(currentFont.FontFamily, newSize, ActionsForNode.GetFontStyleForFont(currentFont));
            link.AssignAllDependentCoordinates();

            GraphicScreen.RenderScreen();
            PieceOfPaperQueue.Add(); 
        }

        internal static void ChangeLinkWidth()
        {
            // Parses the width typed into the combo box and applies it to the hover link. Text
            // that Convert.ToInt32 cannot parse, or a negative hover index, throws; the exception
            // is ignored and no change is recorded.
            try
            {
                Link link = Paper.CurrentPieceOfPaper.Links[Paper.CurrentHoverLinkIndex];
                link.LinkWidth = Convert.ToInt32(toolStripLinkWidthComboBox.Text);
                // Writing the stored width back makes the box show the value actually held, for
                // example " 3" becomes "3".
                toolStripLinkWidthComboBox.Text = link.LinkWidth.ToString();
                GraphicScreen.RenderScreen();
                PieceOfPaperQueue.Add(); 
            }
            catch { }
        }

        internal static void ChangeLinkWidth(bool increase)
        {
            if (Paper.CurrentHoverLinkIndex < 0)
                return;
            Link link = Paper.CurrentPieceOfPaper.Links[Paper.CurrentHoverLinkIndex];
            if (link == null)
                return;

            
            // Changes the hover link's width by Settings.LinkWidthIncrement, redraws the screen
            // and records the change.
            if (increase)
                link.LinkWidth += Settings.LinkWidthIncrement;
            else
                link.LinkWidth -= Settings.LinkWidthIncrement;

            GraphicScreen.RenderScreen();
            PieceOfPaperQueue.Add();
        }
    }
}
