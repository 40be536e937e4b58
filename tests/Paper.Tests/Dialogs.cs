using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Paper.Tests
{
    /// <summary>
    /// Answers the next modal dialog of this thread, so that no test waits on one: a file name is
    /// typed into a file dialog's name box, then the button with the given text is clicked, or
    /// the dialog is cancelled when it has none. Seen holds the titles of the dialogs answered.
    /// </summary>
    static class Dialogs
    {
        public static List<string> Seen = new List<string>();

        public static void Answer(string buttonText, string fileName = null)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            int ticks = 0;
            int shown = 0;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                // A dialog is answered after it has been open for a second: Mono's file
                // dialog deadlocks when it closes while its thread still makes thumbnails.
                shown = dialog == null ? 0 : shown + 1;
                if (shown < 20)
                {
                    if (++ticks > 400)
                    {
                        timer.Dispose();
                    }
                    return;
                }
                timer.Dispose();
                Seen.Add(dialog.Text);
                if (fileName != null)
                {
                    AllControls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                }
                Button button = AllControls(dialog).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == buttonText);
                if (button != null)
                {
                    button.PerformClick();
                }
                else
                {
                    dialog.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
        }

        static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in AllControls(control))
                {
                    yield return child;
                }
            }
        }
    }
}
