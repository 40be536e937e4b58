/*
 * Check how the program creates, reads and applies its settings file in the user's application
 * data folder. EditSettings rewrites chosen values in the saved XML, so that a later start or a
 * direct read sees them. The tests then compare the settings, the window title and the menu items.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace Paper.Tests
{
    public class SettingsTests : TestPaper
    {
        /// <summary>
        /// Takes names and values in pairs; each name selects the param element whose value
        /// attribute is replaced.
        /// </summary>
        static void EditSettings(params string[] namesAndValues)
        {
            XmlDocument settings = new XmlDocument();
            settings.Load(SettingsFile);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                ((XmlElement)settings.SelectSingleNode("//param[@name='" + namesAndValues[i] + "']")).SetAttribute("value", namesAndValues[i + 1]);
            }
            settings.Save(SettingsFile);
        }

        [Fact]
        public void TheFirstStartCopiesTheShippedSettings()
        {
            StartProgram();
            // The constructor deletes the settings file, so the first start writes a copy of the
            // shipped settings.
            Assert.Equal(File.ReadAllText(Path.Combine(System.Windows.Forms.Application.StartupPath, "PaperSettings.xml.copy")),
                File.ReadAllText(SettingsFile));
            Assert.Equal("Untitled - " + Settings.ApplicationName, Form.Text);
        }

        [Fact]
        public void TheNextStartReopensTheLastFileWithTheEditedSettings()
        {
            string file = WriteSamplePaper();
            StartProgram(file);
            Form.Close();
            Assert.True(Form.IsDisposed);
            // The values are edited after the form has closed, so the next start reads them.
            EditSettings("GridStep", "7", "ShowID", "False", "DefaultFontSize", "12");

            // With no current file and no paper, a start without an argument reopens the file
            // remembered in the settings.
            Settings.CurrentFilename = "";
            Paper.CurrentPieceOfPaper = null;
            StartProgram();

            Assert.Equal("sample.paper - " + Settings.ApplicationName, Form.Text);
            Assert.Equal(file, Settings.CurrentFilename);
            Assert.Equal(7, Settings.GridStep);
            Assert.Equal(12, Settings.DefaultFont.Size);
            // ShowID False hides the ID item of the editor.
            Assert.False(Form.toolStripMenuItemID.Available);
        }

        [Fact]
        public void AValueThatCannotBeReadIsNamedAndTheOthersStillApply()
        {
            StartProgram();
            EditSettings("GridStep", "seven", "GridStepSmall", "3", "ColorBackground", "#102030", "ColorBackgroundAlpha", "128",
                "LinkBreakCoef", "-0,5");
            // Reading returns an error text that names each unreadable value, while the readable
            // ones are still assigned.
            string errors = Settings.AssignGlobalVariablesFromXmlFile();
            Assert.Contains("GridStep = seven", errors);
            Assert.Equal(3, Settings.GridStepSmall);
            // -0,5 written with a comma is read as -0.5.
            Assert.Equal(-0.5f, Settings.LinkBreakCoef);
            // ColorBackgroundAlpha 128 becomes the alpha of ColorBackground #102030.
            Assert.Equal(System.Drawing.Color.FromArgb(128, 0x10, 0x20, 0x30).ToArgb(), Settings.ColorBackground.ToArgb());
        }
    }
}
