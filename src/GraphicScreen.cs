/*
 * The drawing panel and what is drawn on it. A point on the panel is the point on the paper plus
 * (ZeroX, ZeroY). RenderScreen asks the panel to repaint, and the panel's Paint handler calls
 * Draw: the background, the links in two parts with their arrows and texts, the link being
 * created, the nodes, the selection rectangle and the comment of the node under the mouse. The
 * hover, selection and zoom helpers here work from PanelMouseX and PanelMouseY, the last mouse
 * position on the panel. Schematic view is the paper scaled by Settings.ZoomInMultiply.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace Paper
{
    /// <summary>
    /// Keeps all view state in static fields, so every caller shares one panel, one offset and one
    /// mouse position. The paper itself and the hover indices are read from Paper.
    /// </summary>
    static class GraphicScreen
    {
        public static Panel PanelGraphics;

        /// <summary>
        /// To get a panel coordinate, this offset is added to a paper coordinate; to turn the mouse
        /// position back into paper coordinates, it is subtracted. For example, a node at X 100
        /// with ZeroX -40 is drawn at panel X 60.
        /// </summary>
        public static int ZeroX = 0;
        public static int ZeroY = 0;

        /// <summary>
        /// These are panel coordinates, not paper ones. Every helper that needs a paper point
        /// subtracts ZeroX and ZeroY first.
        /// </summary>
        public static int PanelMouseX = 0;
        public static int PanelMouseY = 0;

        /// <summary>
        /// The selection rectangle runs from (SelectFromX, SelectFromY) to the mouse, in panel
        /// coordinates, while DrawSelectRectangle is true.
        /// </summary>
        public static bool DrawSelectRectangle = false;
        public static int SelectFromX;
        public static int SelectFromY;

        /// <summary>
        /// A Graphics over a 1x1 bitmap, created once and kept for the whole run. It lets text be
        /// measured with GDI+ without a panel or a Paint event.
        /// </summary>
        static Graphics measureGraphics = Graphics.FromImage(new Bitmap(1, 1));

        /// <summary>
        /// Measures with GDI+ Graphics.MeasureString, the same engine that DrawString uses in Draw,
        /// so the sizes match what is painted. MeasureStringNew uses GDI TextRenderer, which can
        /// give a different size for the same text.
        /// </summary>
        public static SizeF MeasureStringClassic(string text, Font font)
        {
            return measureGraphics.MeasureString(text, font);
        }

        public static SizeF MeasureStringNew(string text, Font font)
        {
            return TextRenderer.MeasureText(text, font);
        }

        /// <summary>
        /// Only marks the panel for repainting; the drawing happens later, when Windows raises
        /// Paint. Several calls before then cost a single repaint.
        /// </summary>
        public static void RenderScreen()
        {
            if (PanelGraphics != null)
            {
                PanelGraphics.Invalidate();
            }
        }

        /// <summary>
        /// Returns zero while no panel is attached, so centring and scrolling then behave as if the
        /// panel had no size.
        /// </summary>
        static int PanelWidth
        {
            get { return PanelGraphics == null ? 0 : PanelGraphics.ClientSize.Width; }
        }

        static int PanelHeight
        {
            get { return PanelGraphics == null ? 0 : PanelGraphics.ClientSize.Height; }
        }

        #region drawing

        /// <summary>
        /// The order of steps is the z-order: later steps paint over earlier ones. Nodes therefore
        /// cover links, the selection rectangle covers nodes, and the comment box is on top.
        /// </summary>
        public static void Draw(Graphics g)
        {
            // Clearing happens before the null check, so a view with no paper still shows the
            // background.
            g.Clear(Settings.ColorBackground);
            PieceOfPaper paper = Paper.CurrentPieceOfPaper;
            if (paper == null)
            {
                return;
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Looked up once, because both the link loop and the comment box below need it.
            Node hoverNode = Paper.CurrentHoverNodeIndex >= 0 ? paper.Nodes[Paper.CurrentHoverNodeIndex] : null;
            for (int i = 0; i < paper.CountOfLinks; i++)
            {
                Link link = paper.Links[i];
                if (link != null)
                {
                    // A link is highlighted when it is itself under the mouse. With
                    // HoverLinksWhenHoverNode on, it is also highlighted when either end is the
                    // hovered node, so hovering a node lights all its incoming and outgoing links.
                    bool hover = i == Paper.CurrentHoverLinkIndex || (Settings.HoverLinksWhenHoverNode && hoverNode != null
                        && (link.FromNodeID == hoverNode.ID || link.ToNodeID == hoverNode.ID));
                    DrawLink(g, link, hover);
                }
            }

            // Draws the link being dragged out, from the start node's centre to the paper point in
            // CreatingLinkToX and CreatingLinkToY. It uses the default pens because it has no Link
            // object yet.
            if (Paper.DrawCreatingLink && Paper.CreatingLinkFromNodeIndex >= 0)
            {
                Node from = paper.Nodes[Paper.CreatingLinkFromNodeIndex];
                DrawLinkLine(g, from.X + ZeroX, from.Y + ZeroY, Paper.CreatingLinkToX + ZeroX, Paper.CreatingLinkToY + ZeroY,
                    Link.DefaultPenForLinkBegin, Link.DefaultPenForLinkEnd, Link.DefaultPenForLinkArrow);
            }

            // Nodes are drawn in index order, so a later node paints over an earlier one.
            // GetNodeIndexUnderMouse scans backwards for that reason, so it picks the node on top.
            for (int i = 0; i < paper.CountOfNodes; i++)
            {
                if (paper.Nodes[i] != null)
                {
                    DrawNode(g, paper.Nodes[i], i == Paper.CurrentHoverNodeIndex);
                }
            }

            if (DrawSelectRectangle)
            {
                using (Pen pen = new Pen(Settings.ColorRectangleForSelect))
                {
                    // Min and Abs normalise the corners so the rectangle is drawn whichever way
                    // the mouse was dragged. For example, from (50, 80) to the mouse at (20, 100)
                    // gives x 20, y 80, width 30 and height 20.
                    g.DrawRectangle(pen, Math.Min(SelectFromX, PanelMouseX), Math.Min(SelectFromY, PanelMouseY),
                        Math.Abs(PanelMouseX - SelectFromX), Math.Abs(PanelMouseY - SelectFromY));
                }
            }

            if (hoverNode != null && !string.IsNullOrEmpty(hoverNode.Comment))
            {
                DrawComment(g, hoverNode);
            }
        }

        static void DrawLink(Graphics g, Link link, bool hover)
        {
            // Links refer to their nodes by ID, not by index. A link with an end ID that is not
            // found is skipped without drawing anything.
            int fromIndex = Paper.CurrentPieceOfPaper.GetNodeIndexByID(link.FromNodeID);
            int toIndex = Paper.CurrentPieceOfPaper.GetNodeIndexByID(link.ToNodeID);
            if (fromIndex < 0 || toIndex < 0)
            {
                return;
            }
            Node from = Paper.CurrentPieceOfPaper.Nodes[fromIndex];
            Node to = Paper.CurrentPieceOfPaper.Nodes[toIndex];

            Pen penBegin = link.PenForLinkBegin;
            Pen penEnd = link.PenForLinkEnd;
            // When hovered, the pens take the hover colours and multiply the link's own widths by
            // HoverLinkWidthCoef. For example, width 2 with a coefficient of 1.5 gives 3.
            if (hover)
            {
                penBegin = new Pen(Settings.ColorLinkHoverBegin, penBegin.Width * Settings.HoverLinkWidthCoef);
                penEnd = new Pen(Settings.ColorLinkHoverEnd, penEnd.Width * Settings.HoverLinkWidthCoef);
            }
            // The arrow pen is not swapped on hover, so the arrow keeps the link's own look.
            DrawLinkLine(g, from.X + ZeroX, from.Y + ZeroY, to.X + ZeroX, to.Y + ZeroY, penBegin, penEnd, link.PenForLinkArrow);

            // The background box uses the TextSelect bounds, while the text is drawn at TextX and
            // TextY. Both are paper coordinates stored on the Link.
            if (link.Text.Length > 0)
            {
                // An alpha of zero means no background, so a fully transparent colour skips the
                // fill.
                if (link.BackgroundColor.A > 0)
                {
                    using (SolidBrush brush = new SolidBrush(link.BackgroundColor))
                    {
                        g.FillRectangle(brush, link.TextSelectX + ZeroX, link.TextSelectY + ZeroY,
                            link.TextSelectWidth, link.TextSelectHeight);
                    }
                }
                using (SolidBrush brush = new SolidBrush(link.TextColor))
                {
                    g.DrawString(link.Text, link.Font, brush, link.TextX + ZeroX, link.TextY + ZeroY);
                }
            }
        }

        /// <summary>
        /// Draws a link from (x1, y1) to (x2, y2) in panel coordinates: the begin pen up to the
        /// break point at Settings.LinkBreakCoef, the end pen after it, and an arrow at the break
        /// point that shows the direction.
        /// </summary>
        static void DrawLinkLine(Graphics g, float x1, float y1, float x2, float y2, Pen penBegin, Pen penEnd, Pen penArrow)
        {
            // The break point is found by linear interpolation along the line. With LinkBreakCoef
            // 0.5, a link from (0, 0) to (100, 40) breaks at (50, 20), its midpoint.
            float breakX = x1 + Settings.LinkBreakCoef * (x2 - x1);
            float breakY = y1 + Settings.LinkBreakCoef * (y2 - y1);
            g.DrawLine(penBegin, x1, y1, breakX, breakY);
            g.DrawLine(penEnd, breakX, breakY, x2, y2);

            // Below one pixel, both ends practically coincide and the direction cannot be
            // normalised. The arrow is then skipped, but the two line parts have already been
            // drawn.
            double length = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            if (length < 1)
            {
                return;
            }
            // Forms the unit vector from the start to the end of the link.
            float dx = (float)((x2 - x1) / length);
            float dy = (float)((y2 - y1) / length);
            // The arrowhead grows with the arrow pen's width: a pen 2 wide gives size 10.
            float size = 6 + penArrow.Width * 2;
            // Each arm goes back along the link by size and sideways by half of size, using the
            // perpendiculars (-dy, dx) and (dy, -dx). For a link pointing right (dx 1, dy 0) with
            // size 10, the arms end 10 to the left and 5 below or above the break point, so the
            // head points toward the end node.
            g.DrawLine(penArrow, breakX, breakY, breakX - size * dx - size * 0.5f * dy, breakY - size * dy + size * 0.5f * dx);
            g.DrawLine(penArrow, breakX, breakY, breakX - size * dx + size * 0.5f * dy, breakY - size * dy - size * 0.5f * dx);
        }

        static void DrawNode(Graphics g, Node node, bool hover)
        {
            // Converts the selection rectangle from paper to panel coordinates. This is the same
            // area that GetNodeIndexUnderMouse tests.
            Rectangle selectRectangle = new Rectangle(node.SelectX + ZeroX, node.SelectY + ZeroY, node.SelectWidth, node.SelectHeight);

            // Background layers paint in this order: child, parent, selected, hover. Where a later
            // layer's colour is opaque, it covers the earlier ones.
            if (node.UseHoverChildBackgroundColor)
            {
                FillRectangle(g, Settings.HoverLinkedChildNodesBackgroundColor, selectRectangle);
            }
            if (node.UseHoverParentBackgroundColor)
            {
                FillRectangle(g, Settings.HoverLinkedParentNodesBackgroundColor, selectRectangle);
            }
            if (node.IsSelected)
            {
                FillRectangle(g, Settings.ColorSelectedBackground, selectRectangle);
                DrawRectangle(g, Settings.ColorSelectedBorder, selectRectangle);
            }
            // Checking the width keeps LinearGradientBrush away from a zero-width rectangle, which
            // GDI+ rejects.
            if (hover && Settings.UseHoverEffect && selectRectangle.Width > 0)
            {
                if (Settings.UseGradientHover)
                {
                    // The gradient fades from left to right, from the hover colour to the same
                    // colour at alpha zero.
                    using (LinearGradientBrush brush = new LinearGradientBrush(selectRectangle, Settings.ColorHover,
                        Color.FromArgb(0, Settings.ColorHover), LinearGradientMode.Horizontal))
                    {
                        g.FillRectangle(brush, selectRectangle);
                    }
                }
                else
                {
                    FillRectangle(g, Settings.ColorHover, selectRectangle);
                }
            }

            // An underlined copy of the node's font is built only when the node is a child or
            // parent of the hovered node.
            Font font = node.TextFont;
            if (node.UseHoverChildUnderline || node.UseHoverParentUnderline)
            {
                font = new Font(font, font.Style | FontStyle.Underline);
            }
            Color textColor = node.TextColor;
            if (node.UseHoverChildColor)
            {
                textColor = Settings.HoverLinkedChildNodesColor;
            }
            // The parent colour is checked after the child colour, so a node that is both child
            // and parent of the hovered node shows the parent colour.
            if (node.UseHoverParentColor)
            {
                textColor = Settings.HoverLinkedParentNodesColor;
            }
            if (node.Text.Length > 0)
            {
                if (node.BackgroundColor.A > 0)
                {
                    // The background box is sized from the plain TextFont, not the underlined
                    // font, and measured with GDI+ so it fits what DrawString paints.
                    SizeF textSize = MeasureStringClassic(node.Text, node.TextFont);
                    FillRectangle(g, node.BackgroundColor, new Rectangle(node.TextX + ZeroX, node.TextY + ZeroY,
                        (int)textSize.Width, (int)textSize.Height));
                }
                using (SolidBrush brush = new SolidBrush(textColor))
                {
                    g.DrawString(node.Text, font, brush, node.TextX + ZeroX, node.TextY + ZeroY);
                }
            }

            // Centres the icon on the node's point (X, Y). For example, X 100 with a 16-wide icon
            // gives a left edge at 92 plus ZeroX.
            Rectangle iconRectangle = new Rectangle(Convert.ToInt32(node.X - node.IconWidth * 0.5) + ZeroX,
                Convert.ToInt32(node.Y - node.IconHeight * 0.5) + ZeroY, node.IconWidth, node.IconHeight);
            g.DrawImage(IconsCollection.GetImage(node.IconFilename), iconRectangle);
            // In schematic view the icon also gets an outline, in ColorSmallNodeImage.
            if (Paper.IsSchematicView)
            {
                DrawRectangle(g, Settings.ColorSmallNodeImage, iconRectangle);
            }

            // Status is drawn as a progress bar. In schematic view its size is multiplied by
            // ZoomInMultiply, and Math.Max keeps its height at one pixel or more.
            if (node.Status > 0)
            {
                float scale = Paper.IsSchematicView ? Settings.ZoomInMultiply : 1;
                Rectangle status = new Rectangle(node.StatusX + ZeroX, node.StatusY + ZeroY,
                    (int)(Settings.StatusWidth * scale), Math.Max(1, (int)(Settings.StatusHeight * scale)));
                // The fill width is proportional to the status: a bar 40 wide with Status 25 fills
                // 40*25/100 = 10 pixels. Values over 100 fill the whole bar, and integer division
                // rounds down.
                FillRectangle(g, Settings.ColorStatusForeground,
                    new Rectangle(status.X, status.Y, status.Width * Math.Min(node.Status, 100) / 100, status.Height));
                DrawRectangle(g, Settings.ColorStatusBorder, status);
            }

            if (!string.IsNullOrEmpty(node.Comment))
            {
                // A 6x6 mark just inside the top-right corner of the selection rectangle shows
                // that the node has a comment.
                Rectangle commentMark = new Rectangle(selectRectangle.Right - 7, selectRectangle.Top + 1, 6, 6);
                FillRectangle(g, Settings.ColorCommentIcon, commentMark);
                DrawRectangle(g, Settings.ColorCommentIconBorder, commentMark);
            }

            if (!string.IsNullOrEmpty(node.ShortcutTo))
            {
                // The shortcut overlay is drawn only when the icon file exists on disk. It covers
                // the bottom-left quarter of the node's icon.
                if (File.Exists(Settings.ShortcutIcon))
                {
                    g.DrawImage(IconsCollection.GetImage(Settings.ShortcutIcon), iconRectangle.Left,
                        iconRectangle.Top + iconRectangle.Height / 2, iconRectangle.Width / 2, iconRectangle.Height / 2);
                }
                // Shortcut text appears only in normal view. Text containing "://" is shortened as
                // a URI, and anything else is shortened as a file name. For URIs, a
                // ShortcutMaxCharsLength of zero or less leaves the text whole.
                if (!Paper.IsSchematicView)
                {
                    string shortcut = node.ShortcutTo.Contains("://")
                        ? (Settings.ShortcutMaxCharsLength > 0 ? StringLayer.GetShortenUri(node.ShortcutTo, Settings.ShortcutMaxCharsLength) : node.ShortcutTo)
                        : StringLayer.GetShortenFilename(node.ShortcutTo, Settings.ShortcutMaxCharsLength);
                    // The text starts at the bottom of the selection rectangle, moved down by
                    // StatusHeight plus 4 when the node has a status.
                    int shortcutY = selectRectangle.Bottom + (node.Status > 0 ? Settings.StatusHeight + 4 : 0);
                    using (SolidBrush brush = new SolidBrush(Settings.ColorShortcut))
                    {
                        g.DrawString(shortcut, Settings.DefaultFontForShortcut, brush, node.TextX + ZeroX, shortcutY);
                    }
                }
            }
        }

        static void DrawComment(Graphics g, Node node)
        {
            string comment = node.Comment;
            // Comments longer than CommentLengthInChars are cut and end in "...". For example, a
            // limit of 10 turns a 25-character comment into 13 characters.
            if (comment.Length > Settings.CommentLengthInChars)
            {
                comment = comment.Substring(0, Settings.CommentLengthInChars) + "...";
            }
            SizeF size = MeasureStringClassic(comment, Settings.DefaultFontForComment);
            // The box starts 4 pixels right of the selection rectangle and level with its top. The
            // extra 6 and 4 give 3 pixels of padding on each side and 2 above and below the
            // measured text.
            Rectangle rectangle = new Rectangle(node.SelectX + node.SelectWidth + ZeroX + 4, node.SelectY + ZeroY,
                (int)size.Width + 6, (int)size.Height + 4);
            FillRectangle(g, Settings.ColorCommentBackground, rectangle);
            DrawRectangle(g, Settings.ColorCommentBorder, rectangle);
            using (SolidBrush brush = new SolidBrush(Settings.ColorCommentText))
            {
                g.DrawString(comment, Settings.DefaultFontForComment, brush, rectangle.X + 3, rectangle.Y + 2);
            }
        }

        /// <summary>
        /// Creates and disposes its own pen on every call, so callers pass a plain Color.
        /// </summary>
        static void DrawRectangle(Graphics g, Color color, Rectangle rectangle)
        {
            using (Pen pen = new Pen(color))
            {
                g.DrawRectangle(pen, rectangle);
            }
        }

        static void FillRectangle(Graphics g, Color color, Rectangle rectangle)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, rectangle);
            }
        }

        #endregion drawing

        #region hover and selection

        /// <summary>
        /// The bounds are inclusive, so a point on an edge counts. It expects x1 &lt;= x2 and y1
        /// &lt;= y2; otherwise no point matches.
        /// </summary>
        public static bool PointBelongsToRectangle(int x, int y, int x1, int y1, int x2, int y2)
        {
            return x >= x1 && x <= x2 && y >= y1 && y <= y2;
        }

        /// <summary>
        /// Works in paper coordinates and scans from the last node down, so when rectangles
        /// overlap, the node drawn on top wins. Returns -1 when no node is under the mouse.
        /// </summary>
        public static int GetNodeIndexUnderMouse()
        {
            int x = PanelMouseX - ZeroX;
            int y = PanelMouseY - ZeroY;
            for (int i = Paper.CurrentPieceOfPaper.CountOfNodes - 1; i >= 0; i--)
            {
                Node node = Paper.CurrentPieceOfPaper.Nodes[i];
                if (node != null && PointBelongsToRectangle(x, y, node.SelectX, node.SelectY,
                    node.SelectX + node.SelectWidth, node.SelectY + node.SelectHeight))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The link under the mouse: over its text (UseLinkTextForHoverLink) or within
        /// DistanceToLinkToHover of its line (UseLinkLineForHoverLink); -1 for none.
        /// </summary>
        public static int GetLinkIndexUnderMouse()
        {
            int x = PanelMouseX - ZeroX;
            int y = PanelMouseY - ZeroY;
            PieceOfPaper paper = Paper.CurrentPieceOfPaper;
            // Scans backwards like the node search. For each link, its text is tested before its
            // line, and the line runs between the centres of its two nodes.
            for (int i = paper.CountOfLinks - 1; i >= 0; i--)
            {
                Link link = paper.Links[i];
                if (link == null)
                {
                    continue;
                }
                if (Settings.UseLinkTextForHoverLink && link.Text.Length > 0 && PointBelongsToRectangle(x, y,
                    (int)link.TextSelectX, (int)link.TextSelectY,
                    (int)(link.TextSelectX + link.TextSelectWidth), (int)(link.TextSelectY + link.TextSelectHeight)))
                {
                    return i;
                }
                // A link with a missing end can still be hovered by its text, but not by its line.
                int fromIndex = paper.GetNodeIndexByID(link.FromNodeID);
                int toIndex = paper.GetNodeIndexByID(link.ToNodeID);
                if (Settings.UseLinkLineForHoverLink && fromIndex >= 0 && toIndex >= 0
                    && DistanceToSegment(x, y, paper.Nodes[fromIndex].X, paper.Nodes[fromIndex].Y,
                        paper.Nodes[toIndex].X, paper.Nodes[toIndex].Y) <= Settings.DistanceToLinkToHover)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Projects the point onto the segment and clamps t to 0..1, so beyond either end the
        /// distance is measured to that end point. For example, (5, 3) against (0,0)-(10,0) gives t
        /// 0.5 and distance 3, while (15, 0) clamps t to 1 and gives distance 5.
        /// </summary>
        static double DistanceToSegment(double x, double y, double x1, double y1, double x2, double y2)
        {
            double lengthSquared = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
            double t = 0;
            // When both ends coincide, t stays 0 and the result is the distance to that single
            // point, which avoids dividing by zero.
            if (lengthSquared > 0)
            {
                t = Math.Max(0, Math.Min(1, ((x - x1) * (x2 - x1) + (y - y1) * (y2 - y1)) / lengthSquared));
            }
            double nearX = x1 + t * (x2 - x1);
            double nearY = y1 + t * (y2 - y1);
            return Math.Sqrt((x - nearX) * (x - nearX) + (y - nearY) * (y - nearY));
        }

        /// <summary>
        /// Sets Paper.CurrentHoverNodeIndex and Paper.CurrentHoverLinkIndex from the mouse. A node
        /// hides the links under it, unless it is selected and AllowSelectLinkOnSelectedNode is
        /// on. Returns true when either changed; the hover effects of linked nodes are then set
        /// again.
        /// </summary>
        public static bool UpdateHover()
        {
            int nodeIndex = GetNodeIndexUnderMouse();
            int linkIndex = -1;
            // Links are hit-tested only when no node is under the mouse, or when the node is
            // selected and AllowSelectLinkOnSelectedNode is on.
            if (nodeIndex == -1 || (Settings.AllowSelectLinkOnSelectedNode && Paper.CurrentPieceOfPaper.Nodes[nodeIndex].IsSelected))
            {
                linkIndex = GetLinkIndexUnderMouse();
            }
            // Leaving early when neither index changed skips SetHoverEffects, which would
            // otherwise reset and re-mark every node on each mouse move.
            if (nodeIndex == Paper.CurrentHoverNodeIndex && linkIndex == Paper.CurrentHoverLinkIndex)
            {
                return false;
            }
            Paper.CurrentHoverNodeIndex = nodeIndex;
            Paper.CurrentHoverLinkIndex = linkIndex;
            SetHoverEffects();
            return true;
        }

        /// <summary>
        /// Clears every node's hover effects, then marks the children and parents of the node
        /// under the mouse as the HoverLinked* settings say.
        /// </summary>
        public static void SetHoverEffects()
        {
            PieceOfPaper paper = Paper.CurrentPieceOfPaper;
            // Every node is cleared first so marks from the previously hovered node do not linger.
            // This also runs when hover effects are turned off.
            for (int i = 0; i < paper.CountOfNodes; i++)
            {
                if (paper.Nodes[i] != null)
                {
                    paper.Nodes[i].RemoveHoverEffects();
                }
            }
            if (Paper.CurrentHoverNodeIndex < 0 || !Settings.UseHoverEffect)
            {
                return;
            }
            // Makes one pass over the links. A link out of the hovered node marks its end as a
            // child, and a link into it marks its start as a parent; a node linked both ways gets
            // both marks.
            string hoverID = paper.Nodes[Paper.CurrentHoverNodeIndex].ID;
            for (int i = 0; i < paper.CountOfLinks; i++)
            {
                Link link = paper.Links[i];
                if (link == null)
                {
                    continue;
                }
                // The index check makes sure the ID names an existing node before its flags are
                // set.
                if (link.FromNodeID == hoverID && paper.GetNodeIndexByID(link.ToNodeID) >= 0)
                {
                    Node child = paper.GetNodeByID(link.ToNodeID);
                    child.UseHoverChildUnderline = Settings.HoverLinkedChildNodesByUnderline;
                    child.UseHoverChildColor = Settings.HoverLinkedChildNodesByColor;
                    child.UseHoverChildBackgroundColor = Settings.HoverLinkedChildNodesByBackgroundColor;
                }
                if (link.ToNodeID == hoverID && paper.GetNodeIndexByID(link.FromNodeID) >= 0)
                {
                    Node parent = paper.GetNodeByID(link.FromNodeID);
                    parent.UseHoverParentUnderline = Settings.HoverLinkedParentNodesByUnderline;
                    parent.UseHoverParentColor = Settings.HoverLinkedParentNodesByColor;
                    parent.UseHoverParentBackgroundColor = Settings.HoverLinkedParentNodesByBackgroundColor;
                }
            }
        }

        #endregion hover and selection

        #region moving the view

        public static int GetNodeIndexInTheScreenCenter()
        {
            // Converts the panel centre to paper coordinates. Squared distances pick the same
            // nearest node as true distances, and the strict < keeps the lower index on a tie.
            // Returns -1 when there are no nodes.
            int centerX = PanelWidth / 2 - ZeroX;
            int centerY = PanelHeight / 2 - ZeroY;
            int result = -1;
            double resultDistance = 0;
            for (int i = 0; i < Paper.CurrentPieceOfPaper.CountOfNodes; i++)
            {
                Node node = Paper.CurrentPieceOfPaper.Nodes[i];
                if (node != null)
                {
                    double distance = Math.Pow(node.X - centerX, 2) + Math.Pow(node.Y - centerY, 2);
                    if (result == -1 || distance < resultDistance)
                    {
                        result = i;
                        resultDistance = distance;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scrolls just enough to bring the node's selection rectangle inside the panel, keeping
        /// BorderForArrowKeysX and BorderForArrowKeysY from its edges.
        /// </summary>
        public static void MoveScreenToSeeNode(int nodeIndex, bool renderScreen)
        {
            Node node = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
            int left = node.SelectX + ZeroX;
            int top = node.SelectY + ZeroY;
            // Each axis moves only as far as needed. For example, with a border of 20 and the
            // node's left edge at panel x 5, ZeroX grows by 15. For a node wider than the visible
            // area, the left or top test takes precedence.
            if (left < Settings.BorderForArrowKeysX)
            {
                ZeroX += Settings.BorderForArrowKeysX - left;
            }
            else if (left + node.SelectWidth > PanelWidth - Settings.BorderForArrowKeysX)
            {
                ZeroX -= left + node.SelectWidth - (PanelWidth - Settings.BorderForArrowKeysX);
            }
            if (top < Settings.BorderForArrowKeysY)
            {
                ZeroY += Settings.BorderForArrowKeysY - top;
            }
            else if (top + node.SelectHeight > PanelHeight - Settings.BorderForArrowKeysY)
            {
                ZeroY -= top + node.SelectHeight - (PanelHeight - Settings.BorderForArrowKeysY);
            }
            if (renderScreen)
            {
                RenderScreen();
            }
        }

        public static void CenterNodeToScreen(int nodeIndex)
        {
            Node node = Paper.CurrentPieceOfPaper.Nodes[nodeIndex];
            // Puts the node's point (X, Y) at the panel centre. It does not repaint.
            ZeroX = PanelWidth / 2 - node.X;
            ZeroY = PanelHeight / 2 - node.Y;
        }

        /// <summary>
        /// Only repaints; neither ZeroX nor ZeroY is changed.
        /// </summary>
        public static void MoveScreenToZeroXY()
        {
            RenderScreen();
        }

        #endregion moving the view

        #region zoom

        public static void ZoomToSchematic()
        {
            // Anchors the zoom at the panel centre, while the ByMouse variants anchor it at the
            // last mouse position.
            Zoom(true, PanelWidth / 2, PanelHeight / 2);
            RenderScreen();
        }

        public static void ZoomToNormal()
        {
            Zoom(false, PanelWidth / 2, PanelHeight / 2);
            RenderScreen();
        }

        public static void ZoomToSchematicByMouse(bool renderScreen)
        {
            Zoom(true, PanelMouseX, PanelMouseY);
            if (renderScreen)
            {
                RenderScreen();
            }
        }

        public static void ZoomToNormalByMouse(bool renderScreen)
        {
            Zoom(false, PanelMouseX, PanelMouseY);
            if (renderScreen)
            {
                RenderScreen();
            }
        }

        /// <summary>
        /// Scales the paper into or out of schematic view so that the paper point at (panelX,
        /// panelY) on the panel stays there.
        /// </summary>
        static void Zoom(bool toSchematicView, int panelX, int panelY)
        {
            // Does nothing when the view is already the one requested, so repeated calls never
            // scale the paper twice.
            if (Paper.IsSchematicView == toSchematicView)
            {
                return;
            }
            float scale = toSchematicView ? Settings.ZoomInMultiply : Settings.ZoomOutMultiply;
            Paper.IsSchematicView = toSchematicView;
            Paper.CurrentPieceOfPaper.ChangeScale(scale);
            // Keeps the anchor fixed on the panel. The paper offset of the anchor, panelX - ZeroX,
            // is multiplied by scale, and ZeroX is chosen to add back up to panelX. For example,
            // panelX 200, ZeroX 0 and scale 0.5 give ZeroX 200 - 100 = 100.
            ZeroX = panelX - Convert.ToInt32((panelX - ZeroX) * scale);
            ZeroY = panelY - Convert.ToInt32((panelY - ZeroY) * scale);
        }

        #endregion zoom

        #region new nodes

        public static void CreateNodeUnderMouse(bool editNodeAfterCreate)
        {
            // The selection is cleared first, then the node is placed at the mouse in paper
            // coordinates.
            Paper.CurrentPieceOfPaper.DeselectAllNodes();
            ActionsForNode.AddNodeToPaper(PanelMouseX - ZeroX, PanelMouseY - ZeroY, editNodeAfterCreate);
            RenderScreen();
        }

        public static void DropFileToPaper(string filename)
        {
            AddFileNode(filename, PanelMouseX - ZeroX, PanelMouseY - ZeroY);
            // PieceOfPaperQueue.Add runs after the node is added and before the repaint.
            PieceOfPaperQueue.Add();
            RenderScreen();
        }

        public static void DropFilesToPaper(string[] filenames)
        {
            for (int i = 0; i < filenames.Length; i++)
            {
                // Dropped files stack downward from the mouse point, OffsetForInsertY apart, so
                // the third file sits 2 × OffsetForInsertY below the first. PieceOfPaperQueue.Add
                // runs once, after the whole loop.
                AddFileNode(filenames[i], PanelMouseX - ZeroX, PanelMouseY - ZeroY + i * Settings.OffsetForInsertY);
            }
            PieceOfPaperQueue.Add();
            RenderScreen();
        }

        public static void DropHyperlinkToPaper(string uri, string text)
        {
            AddShortcutNode(PanelMouseX - ZeroX, PanelMouseY - ZeroY, text,
                Settings.UseLargeIconsForDragAndDrop ? Settings.DefaultHyperlinkIcon32 : Settings.DefaultHyperlinkIcon16, uri);
            PieceOfPaperQueue.Add();
            RenderScreen();
        }

        /// <summary>
        /// Adds a node for a file or folder, given as a path or a file: URI, with its name as the
        /// label and its path as the shortcut.
        /// </summary>
        static void AddFileNode(string filename, int x, int y)
        {
            // file: URIs become local paths first, so Directory.Exists and Path.GetFileName work
            // on a real path.
            if (filename.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                filename = new Uri(filename).LocalPath;
            }
            string icon;
            if (Directory.Exists(filename))
            {
                icon = Settings.UseLargeIconsForDragAndDrop ? Settings.DefaultFolderIcon32 : Settings.DefaultFolderIcon16;
            }
            else
            {
                icon = Settings.UseLargeIconsForDragAndDrop ? Settings.DefaultFileIcon32 : Settings.DefaultFileIcon16;
            }
            // Trailing separators are trimmed so a folder path ending in a slash still yields the
            // folder's name. When the name still comes out empty, the full path becomes the label.
            string name = Path.GetFileName(filename.TrimEnd('\\', '/'));
            AddShortcutNode(x, y, name.Length > 0 ? name : filename, icon, filename);
        }

        static void AddShortcutNode(int x, int y, string text, string icon, string shortcut)
        {
            // Everything except position, label, icon and shortcut comes from the new-node
            // settings or from fixed values.
            Paper.CurrentPieceOfPaper.AddNode(new Node(x, y, text, Settings.DefaultFont, Settings.DefaultFontColorForNewNode,
                Settings.DefaultBackgroundColorForNewNode, icon, "", 0, shortcut));
        }

        #endregion new nodes
    }
}
