/*
 * Runs find and replace over the nodes of the current paper, driven by the static search flags.
 * The find and replace-next paths scan the nodes in a circle. While the search text stays the
 * same, each scan starts just after the index of the previous hit; the hit is then selected,
 * centered and redrawn. Replace-next only shows a confirmation form and stores the pending
 * operation in the r* fields. The form's buttons call ButtonReplaceClick, ButtonSkipClick or
 * ButtonReplaceAllClick, which read those fields back. Find and replace keep separate cursors, so
 * one does not move the other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Paper
{
    /// <summary>
    /// Static class for find and replace
    /// </summary>
    internal static class ActionsForFindAndReplace
    {
        /// <summary>
        /// Storring last search text
        /// </summary>
        public static string LastSearchInput = string.Empty;

        /// <summary>
        /// AutocompleteList
        /// </summary>
        public static List<string> AutocompleteList = new List<string>();

        /// <summary>
        /// Add value in AutocompleteList if it does not exist
        /// </summary>
        /// <param name="value"> value to add </param>
        public static void AutocompleteList_Add(string value)
        {
            // List.Contains is an exact, case-sensitive check, so "Abc" and "abc" are both kept,
            // while a repeat of the exact same string is skipped.
            if (!AutocompleteList.Contains(value))
                AutocompleteList.Add(value);
        }

        /// <summary>
        /// These flags are read by every search; find uses all three, but replace only checks
        /// SearchInText and SearchInComments, so IDs are never replaced.
        /// </summary>
        public static bool SearchInText { get; set; }
        public static bool SearchInComments { get; set; }
        public static bool SearchInID { get; set; }
        public static bool IgnoreCase { get; set; }

        private static FormReplaceConfirmation formReplaceConfirmation;
        /// <summary>
        /// Form for replace confirmation
        /// </summary>
        public static FormReplaceConfirmation FormReplaceConfirmation
        {
            get
            {
                // A closed WinForms form is disposed and cannot be shown again, so a new one is
                // created lazily whenever the old one is gone.
                if (formReplaceConfirmation == null || formReplaceConfirmation.IsDisposed)
                    formReplaceConfirmation = new FormReplaceConfirmation();
                return formReplaceConfirmation;
            }
            set { formReplaceConfirmation = value; }
        }



        #region find

        /// <summary>
        /// finding next node and comment
        /// </summary>
        /// <param name="textToFind">text to find</param>
        public static void FindNext(string textToFind)
        {
            // Empty text returns silently with no message; a null textToFind would throw at
            // Length.
            if (textToFind.Length <= 0)
                return;

            // The check here shows a message to the user; FindNodeByTextAndCommentAndID repeats it
            // silently for callers that go to it directly.
            if (!SearchInComments && !SearchInText && !SearchInID)
            {
                MessageBox.Show("Error - nowhere to search");
                return;
            }
            FindNodeByTextAndCommentAndID(textToFind);
        }

        /// <summary>
        /// last search string - is string being searching on this time
        /// </summary>
        private static string lastSearchStringC = "";

        /// <summary>
        /// storring last index of node found by this search
        /// </summary>
        private static int lastSearchNodeIndexC = -1;

        /// <summary>
        /// finding next node (will look in name, comments and ID)
        /// </summary>
        /// <param name="textToFind">text to find</param>
        public static void FindNodeByTextAndCommentAndID(string textToFind)
        {
            if (!SearchInText && !SearchInComments && !SearchInID)
                return;

            Paper.CurrentPieceOfPaper.DeselectAllNodes();
            int startIndex = 0;

            // The same text continues after the previous hit, and new text restarts at index 0.
            // For example, with 5 nodes and the last hit at 3, the start is 4 and i runs 4..8,
            // giving nodes 4,0,1,2,3. The previous hit is checked last, so a single match is found
            // again on every call.
            if (lastSearchStringC == textToFind)
                startIndex = lastSearchNodeIndexC + 1;


            for (int i = startIndex; i < startIndex + Paper.CurrentPieceOfPaper.CountOfNodes; i++)
            {

                // The subtraction loop reduces i modulo CountOfNodes, and it also copes with a
                // stored index that is larger than the current node count.
                int II = i;
                while (II >= Paper.CurrentPieceOfPaper.CountOfNodes)
                    II = II - Paper.CurrentPieceOfPaper.CountOfNodes;

                Node node = Paper.CurrentPieceOfPaper.Nodes[II];
                // Null slots are skipped but still count toward the CountOfNodes span, so gaps in
                // Nodes just shorten the search.
                if (node == null)
                    continue;

                bool found = false;

                // Fields are tried in the order text, comment, ID, and the first match stops the
                // rest. IgnoreCase lowers both sides with ToLower, which uses the current culture.
                if (!found && SearchInText)
                {
                    if (IgnoreCase && node.Text.ToLower().Contains(textToFind.ToLower()))
                        found = true;
                    else if (!IgnoreCase && node.Text.Contains(textToFind))
                        found = true;
                }

                if (!found && SearchInComments)
                {
                    if (IgnoreCase && node.Comment.ToLower().Contains(textToFind.ToLower()))
                        found = true;
                    else if (!IgnoreCase && node.Comment.Contains(textToFind))
                        found = true;
                }

                if (!found && SearchInID)
                {
                    if (IgnoreCase && node.ID.ToLower().Contains(textToFind.ToLower()))
                        found = true;
                    else if (!IgnoreCase && node.ID.Contains(textToFind))
                        found = true;
                }

                if (found)
                {
                    // DeselectAllNodes ran before the loop, so after this only the hit is
                    // selected; centering before rendering makes it visible on screen.
                    GraphicScreen.CenterNodeToScreen(II);
                    node.IsSelected = true;
                    GraphicScreen.RenderScreen();

                    // storring last index of node found by this search
                    lastSearchNodeIndexC = II;
                    // The cursor is saved only on success; when nothing is found it stays
                    // unchanged, so the next call retries from the same start.
                    lastSearchStringC = textToFind;

                    return;
                }
            }
            // Reached after a full circle without a match, including a paper with zero nodes,
            // where the loop body never runs.
            MessageBox.Show("Nothing found", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        #endregion find


        #region replace

        /// <summary>
        /// finding next node and comment to replace
        /// </summary>
        /// <param name="textToFind">text to find</param>
        /// <param name="newText">replace with this text</param>
        public static void ReplaceNext(string textToFind, string newText)
        {
            if (textToFind.Length <= 0)
                return;

            // Replace ignores SearchInID, so with only ID ticked this message appears even though
            // Find would work.
            if (!SearchInComments && !SearchInText)
            {
                MessageBox.Show("Error - nowhere to search");
                return;
            }
            ReplaceNextNodeByTextAndComment(textToFind, newText);
        }

        /// <summary>
        /// replace all nodes and comments - start multiselect
        /// </summary>
        /// <param name="textToFind">text to find</param>
        /// <param name="newText">replace with this text</param>
        public static void StartReplaceAll(string textToFind, string newText)
        {
            if (textToFind.Length <= 0)
                return;

            if (!SearchInComments && !SearchInText)
            {
                MessageBox.Show("Error - nowhere to search");
                return;
            }
            ReplaceAllNodesByTextAndComment(textToFind, newText);
        }

        /// <summary>
        /// last search string - is string being searching on this time
        /// </summary>
        private static string rLastSearchString = "";

        /// <summary>
        /// storring last index of node found by this search
        /// </summary>
        private static int rLastSearchNodeIndex = -1;

        /// <summary>
        /// The pending operation is remembered here because the confirmation buttons take no
        /// arguments and replay these values.
        /// </summary>
        private static string rTextToFind = "";
        private static string rTextReplaceWith = "";

        /// <summary>
        /// Set for each node scanned, so when a scan stops on a hit they describe that node's
        /// matching fields.
        /// </summary>
        private static bool rTextContainsSearchText = false;
        private static bool rCommentContainsSearchText = false;

        /// <summary>
        /// replace next node (by name or comment )
        /// </summary>
        /// <param name="textToFind">text to find</param>
        /// <param name="textReplaceWith">replace with this text</param>
        private static void ReplaceNextNodeByTextAndComment(string textToFind, string textReplaceWith)
        {
            if (!SearchInText && !SearchInComments)
                return;

            // Stored before scanning so Skip and Replace can rerun the same search even when
            // nothing is found.
            rTextToFind = textToFind;
            rTextReplaceWith = textReplaceWith;

            Paper.CurrentPieceOfPaper.DeselectAllNodes();

            int startIndex = 0;
            // Uses its own cursor, so alternating with Find does not move this position; the
            // wraparound works exactly as in FindNodeByTextAndCommentAndID.
            if (rLastSearchString == textToFind)
                startIndex = rLastSearchNodeIndex + 1;

            // Users see node Text called "label"; an example message is "Replace `a` with `b` in
            // label or comment for selected node?".
            string where = "";
            if (SearchInComments && SearchInText)
                where = "label or comment";
            else if (SearchInText)
                where = "label";
            else if (SearchInComments)
                where = "comment";


            string confirmationText = "Replace `" + textToFind + "` with `" + textReplaceWith + "` in " + where + " for selected node?";

            for (int i = startIndex; i < startIndex + Paper.CurrentPieceOfPaper.CountOfNodes; i++)
            {

                int ii = i;
                while (ii >= Paper.CurrentPieceOfPaper.CountOfNodes)
                    ii = ii - Paper.CurrentPieceOfPaper.CountOfNodes;

                Node node = Paper.CurrentPieceOfPaper.Nodes[ii];
                if (node == null)
                    continue;

                // Unlike find, both fields are always tested without short-circuit, so a node
                // matching in both has both replaced on confirm.
                rTextContainsSearchText = false;
                if (SearchInText)
                {
                    if (IgnoreCase && node.Text.ToLower().Contains(textToFind.ToLower()))
                        rTextContainsSearchText = true;
                    else if (!IgnoreCase && node.Text.Contains(textToFind))
                        rTextContainsSearchText = true;
                }

                rCommentContainsSearchText = false;
                if (SearchInComments)
                {
                    if (IgnoreCase && node.Comment.ToLower().Contains(textToFind.ToLower()))
                        rCommentContainsSearchText = true;
                    else if (!IgnoreCase && node.Comment.Contains(textToFind))
                        rCommentContainsSearchText = true;
                }

                if ((SearchInText && rTextContainsSearchText) || (SearchInComments && rCommentContainsSearchText))
                {
                    GraphicScreen.CenterNodeToScreen(ii);
                    node.IsSelected = true;

                    GraphicScreen.RenderScreen();

                    // Form.Show is non-modal, so this method returns at once; the actual change
                    // happens later in ButtonReplaceClick.
                    FormReplaceConfirmation.ConfirmationText = confirmationText;


                    FormReplaceConfirmation.Show();

                    // storring last index of node found by this search
                    rLastSearchNodeIndex = ii;
                    rLastSearchString = textToFind;

                    return;
                }

            }
            MessageBox.Show("Nothing found", "Notice", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// replace all nodes contains text or comment
        /// </summary>
        /// <param name="textToFind">text to find</param>
        /// <param name="textReplaceWith">replace with this text</param>
        private static void ReplaceAllNodesByTextAndComment(string textToFind, string textReplaceWith)
        {
            if (!SearchInText && !SearchInComments)
                return;

            rTextToFind = textToFind;
            rTextReplaceWith = textReplaceWith;

            Paper.CurrentPieceOfPaper.DeselectAllNodes();

            // storring last index of node found by this search
            rLastSearchNodeIndex = Paper.CurrentPieceOfPaper.CountOfNodes - 1;
            rLastSearchString = textToFind;

            int replaceInTextCount = 0;
            int replaceInCommentCount = 0;

            // A single straight pass with no wraparound, so each node is visited once regardless
            // of the cursor.
            for (int i = 0; i < Paper.CurrentPieceOfPaper.CountOfNodes; i++)
            {
                Node node = Paper.CurrentPieceOfPaper.Nodes[i];
                if (node != null)
                {
                    rTextContainsSearchText = false;
                    if (SearchInText)
                    {
                        if (IgnoreCase && node.Text.ToLower().Contains(textToFind.ToLower()))
                            rTextContainsSearchText = true;
                        else if (!IgnoreCase && node.Text.Contains(textToFind))
                            rTextContainsSearchText = true;
                    }

                    rCommentContainsSearchText = false;
                    if (SearchInComments)
                    {
                        if (IgnoreCase && node.Comment.ToLower().Contains(textToFind.ToLower()))
                            rCommentContainsSearchText = true;
                        else if (!IgnoreCase && node.Comment.Contains(textToFind))
                            rCommentContainsSearchText = true;
                    }

                    if ((SearchInText && rTextContainsSearchText) || (SearchInComments && rCommentContainsSearchText))
                    {
                        // Each match is centered in turn, so the last one ends up on screen;
                        // selection accumulates, so every changed node ends selected.
                        GraphicScreen.CenterNodeToScreen(i);
                        node.IsSelected = true;

                        if (SearchInText && rTextContainsSearchText)
                        {
                            node.ReplaceInText(rTextToFind, rTextReplaceWith, IgnoreCase);
                            // Counts go up once per node whose field matched, not per occurrence
                            // of the text inside it.
                            replaceInTextCount++;
                        }

                        if (SearchInComments && rCommentContainsSearchText)
                        {
                            node.ReplaceInComment(rTextToFind, rTextReplaceWith, IgnoreCase);
                            replaceInCommentCount++;
                        }
                    }

                }
            }
            // One redraw and one PieceOfPaperQueue.Add for the whole batch, whereas
            // ButtonReplaceClick calls Add for each field changed.
            GraphicScreen.RenderScreen();
            PieceOfPaperQueue.Add();

            // Only the searched fields are reported; for example, labels only with two hits shows
            // "Total labels replaced : 2" followed by a newline.
            MessageBox.Show((SearchInText ? "Total labels replaced : " + replaceInTextCount + "\n" : "") +
            (SearchInComments ? "Total comments replaced : " + replaceInCommentCount : ""));
        }

        /// <summary>
        /// Requires that a replace-next scan has set rLastSearchNodeIndex and the match flags for
        /// the node shown in the form. A node matched in both fields gets two PieceOfPaperQueue.Add
        /// calls. The method then moves on to the next match.
        /// </summary>
        public static void ButtonReplaceClick()
        {

            Node node = Paper.CurrentPieceOfPaper.Nodes[rLastSearchNodeIndex];

            if (SearchInText && rTextContainsSearchText)
            {
                node.ReplaceInText(rTextToFind, rTextReplaceWith, IgnoreCase);
                PieceOfPaperQueue.Add();
            }

            if (SearchInComments && rCommentContainsSearchText)
            {
                node.ReplaceInComment(rTextToFind, rTextReplaceWith, IgnoreCase);
                PieceOfPaperQueue.Add();
            }

            // rLastSearchString still equals rTextToFind, so this scan starts after the node just
            // changed instead of at 0.
            ReplaceNextNodeByTextAndComment(rTextToFind, rTextReplaceWith);
        }

        public static void ButtonReplaceAllClick()
        {
            // Uses the strings remembered by the last replace call rather than whatever is
            // currently typed.
            ReplaceAllNodesByTextAndComment(rTextToFind, rTextReplaceWith);
        }

        public static void ButtonSkipClick()
        {
            // Leaves the node unchanged; because the cursor still points at it, the next scan
            // starts just past the skipped node.
            ReplaceNextNodeByTextAndComment(rTextToFind, rTextReplaceWith);
        }

        #endregion replace

    }
}
