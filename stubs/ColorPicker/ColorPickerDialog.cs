/*
 * Stand-in for the outside ColorPicker library's ColorPickerDialog, which no package registry
 * serves. It has only the members that Paper calls, SelectedColor and ShowDialog(), and lets the
 * user pick the colour with WinForms' own ColorDialog. That dialog has no alpha channel, so a
 * picked colour is always opaque.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ColorPicker
{
    public class ColorPickerDialog
    {
        public Color SelectedColor;

        public DialogResult ShowDialog()
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                colorDialog.FullOpen = true;
                colorDialog.Color = SelectedColor;
                DialogResult result = colorDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    SelectedColor = colorDialog.Color;
                }
                return result;
            }
        }
    }
}
