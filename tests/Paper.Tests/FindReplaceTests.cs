/*
 * Opens the find form on a paper of nodes labelled in order and checks Find Next and F3, the case
 * and ID options, a deleted node, the not-found notice, and the replace confirmation with its
 * Replace, Skip and Replace all buttons.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Paper.Tests
{
    public class FindReplaceTests : TestPaper
    {
        FormFind StartWithLabels(params string[] labels)
        {
            StartProgram();
            // The nodes go in a column 40 apart, starting at (100, 100), and the find form is
            // opened with Ctrl+F and returned for the test to fill in.
            for (int i = 0; i < labels.Length; i++)
            {
                PaperNow.AddNode(new Node(100, 100 + 40 * i, labels[i]));
            }
            Form.ProcessKey(Keys.Control | Keys.F);
            return Form.formFind;
        }

        static void Click(Form form, string button)
        {
            // Single throws unless exactly one button on the form has that text.
            form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        static string Selected
        {
            // Joins the labels of the selected nodes with commas; the result is empty when no node
            // is selected.
            get { return string.Join(",", Nodes.Where(n => n.IsSelected).Select(n => n.Text)); }
        }

        [Fact]
        public void FindNextReachesEachMatchInTurnAndWrapsRound()
        {
            FormFind find = StartWithLabels("alpha", "beta", "Alphabet");
            find.textBoxFind.Text = "alpha";
            // Case is ignored by default, so alpha and then Alphabet match, and F3 repeats the
            // search, wrapping back to alpha; the searched text joins the autocomplete list.
            Click(find, "Find Next");
            Assert.Equal("alpha", Selected);
            Click(find, "Find Next");
            Assert.Equal("Alphabet", Selected);
            Form.ProcessKey(Keys.F3);
            Assert.Equal("alpha", Selected);
            Assert.Contains("alpha", ActionsForFindAndReplace.AutocompleteList);
            Assert.Contains("alpha", find.textBoxFind.AutoCompleteCustomSource.Cast<string>());
        }

        [Fact]
        public void FindHonoursCaseAndIDsAndSkipsDeletedNodes()
        {
            FormFind find = StartWithLabels("alpha", "beta", "Alphabet");
            PaperNow.DeleteOneNode(0);
            find.checkBoxIgnoreCase.Checked = false;
            find.textBoxFind.Text = "Alpha";
            Click(find, "Find Next");
            Assert.Equal("Alphabet", Selected);

            find.checkBoxSearchInText.Checked = false;
            find.checkBoxSearchInComments.Checked = false;
            find.checkBoxSearchInID.Checked = true;
            // Deleting the first node did not renumber the others, so beta is still found as n2.
            find.textBoxFind.Text = "n2";
            Click(find, "Find Next");
            Assert.Equal("beta", Selected);

            Dialogs.Seen.Clear();
            // The notice for a search with no match is modal, so its answer is queued first.
            Dialogs.Answer("OK");
            find.textBoxFind.Text = "n9";
            Click(find, "Find Next");
            Assert.Equal(new[] { "Notice" }, Dialogs.Seen);
        }

        [Fact]
        public void ReplaceAsksForEachMatchAndReplaceAllChangesTheRest()
        {
            FormFind find = StartWithLabels("alpha one", "beta", "ALPHA two", "alpha three");
            find.textBoxFind.Text = "alpha";
            find.textBoxReplace.Text = "gamma";
            Click(find, "Replace");
            FormReplaceConfirmation confirmation = ActionsForFindAndReplace.FormReplaceConfirmation;
            Assert.True(confirmation.Visible);
            Assert.Equal("Replace `alpha` with `gamma` in label or comment for selected node?", confirmation.ConfirmationText);
            Click(confirmation, "Replace");
            Assert.Equal("gamma one", Nodes[0].Text);
            Assert.Equal("ALPHA two", Selected);
            // Skip leaves ALPHA two as it is, yet Replace all still changes it along with alpha
            // three, matching without regard to case and keeping the rest of each label.
            Click(confirmation, "Skip");
            Assert.Equal("alpha three", Selected);
            Dialogs.Answer("OK");
            Click(confirmation, "Replace all");
            Assert.Equal(new[] { "gamma one", "beta", "gamma two", "gamma three" }, Nodes.Select(n => n.Text));
            Assert.False(confirmation.Visible);
        }
    }
}
