using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Paper.Tests
{
    /// <summary>
    /// Each test starts from fresh settings, a new paper and a new temporary folder; StartProgram
    /// starts the main window as Program.Main does. A modal dialog that no test answers is
    /// cancelled after five seconds, so that no test waits on it.
    /// </summary>
    public abstract class TestPaper : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "paper-tests-" + Guid.NewGuid().ToString("N"));
        internal FormMain Form;
        Timer watchdog = new Timer();

        protected static string SettingsFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Settings.ApplicationName, "PaperSettings.xml"); }
        }

        protected TestPaper()
        {
            Directory.CreateDirectory(Folder);
            File.Delete(SettingsFile);
            Settings.CurrentFilename = "";
            Settings.CommandLineArgument = "";
            Paper.CurrentPieceOfPaper = null;
            Paper.IsSchematicView = false;
            Paper.CurrentHoverNodeIndex = -1;
            Paper.CurrentHoverLinkIndex = -1;
            Paper.CurrentEditedNodeIndex = -1;
            GraphicScreen.ZeroX = 0;
            GraphicScreen.ZeroY = 0;
            DoubleClickCatcher.MouseDownOnEmpty();
        }

        internal FormMain StartProgram(string file = "")
        {
            // The watchdog ticks in the modal loops of this thread, where the test runs.
            watchdog.Interval = 1000;
            Form lastDialog = null;
            int seconds = 0;
            watchdog.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                seconds = dialog != null && dialog == lastDialog ? seconds + 1 : 0;
                lastDialog = dialog;
                if (seconds >= 5)
                {
                    dialog.DialogResult = DialogResult.Cancel;
                }
            };
            watchdog.Start();
            Settings.CommandLineArgument = file;
            Form = new FormMain();
            Form.Show();
            Application.DoEvents();
            return Form;
        }

        /// <summary>
        /// Sends a mouse event (MouseDown, MouseMove, MouseUp, MouseDoubleClick, MouseWheel) to the
        /// drawing panel at (x, y) on the panel.
        /// </summary>
        internal void Mouse(string mouseEvent, MouseButtons button, int x, int y, int delta = 0)
        {
            typeof(Control).GetMethod("On" + mouseEvent, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Form.panelGraphics, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
        }

        internal void Click(MouseButtons button, int x, int y)
        {
            Mouse("MouseDown", button, x, y);
            Mouse("MouseUp", button, x, y);
        }

        internal void Drag(MouseButtons button, int fromX, int fromY, int toX, int toY)
        {
            Mouse("MouseMove", MouseButtons.None, fromX, fromY);
            Mouse("MouseDown", button, fromX, fromY);
            Mouse("MouseMove", button, (fromX + toX) / 2, (fromY + toY) / 2);
            Mouse("MouseMove", button, toX, toY);
            Mouse("MouseUp", button, toX, toY);
        }

        /// <summary>
        /// Sends a key down to a text box or combo box of an editor, as typing it there does.
        /// </summary>
        internal static void KeyDown(ToolStripControlHost item, Keys keys)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(item.Control, new object[] { new KeyEventArgs(keys) });
        }

        internal void ClickMenu(string menu, string item)
        {
            Form.menuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == menu)
                .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
        }

        internal static void ClickItem(ContextMenuStrip menu, string item)
        {
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
        }

        internal static PieceOfPaper PaperNow
        {
            get { return Paper.CurrentPieceOfPaper; }
        }

        internal static Node[] Nodes
        {
            get { return PaperNow.Nodes.Take(PaperNow.CountOfNodes).Where(n => n != null).ToArray(); }
        }

        internal static Link[] Links
        {
            get { return PaperNow.Links.Take(PaperNow.CountOfLinks).Where(l => l != null).ToArray(); }
        }

        /// <summary>
        /// A paper of two linked nodes, "Root" at (100, 100) and "Child" at (300, 200).
        /// </summary>
        protected string WriteSamplePaper(string name = "sample.paper")
        {
            string file = Path.Combine(Folder, name);
            File.WriteAllText(file, "<paper x=\"10\" y=\"20\">"
                + "<node id=\"n1\" icon=\"GrayDot2.png\" x=\"100\" y=\"100\" status=\"0\"><text>Root</text><comment></comment>"
                + "<link to=\"n2\"><text>leads</text></link></node>"
                + "<node id=\"n2\" icon=\"GrayDot2.png\" x=\"300\" y=\"200\" status=\"0\"><text>Child</text><comment></comment></node>"
                + "</paper>");
            return file;
        }

        public virtual void Dispose()
        {
            watchdog.Dispose();
            if (Form != null)
            {
                Form.Dispose();
            }
            Directory.Delete(Folder, true);
        }
    }
}
