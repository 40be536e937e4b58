/*
 * Keeps the application's options as static fields with built-in defaults and copies them to and
 * from a per-user XML file of param elements, each with a name and a value attribute. The private
 * SettingsXmlFilename property finds that file, copying a template from the program folder the
 * first time. AssignGlobalVariablesFromXmlFile reads each param into its field.
 * SaveSettingsToXmlFile writes the current field values back into the params already in the file.
 * Both methods collect problems into one returned string rather than stopping at the first bad
 * entry, and colors travel as an HTML color string plus a separate Alpha entry.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Paper
{
    /// <summary>
    /// Every member is static, so each value is shared by the whole process and any code that
    /// assigns a field changes it for all readers at once; nothing here locks, so the fields are
    /// plain shared state.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Resolves the settings file path each time it is read, so both methods re-run these
        /// checks on every Load and Save call. The result is the per-user copy under the roaming
        /// application data folder, created from the template in the program folder when it does
        /// not exist yet.
        /// </summary>
        private static string SettingsXmlFilename
        {
            get
            {
                // The per-user file is the normal target: once it exists, every later call returns
                // at the next check and the template is no longer consulted.
                string result = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MindMapPaper\PaperSettings.xml";
                // When the per-user file already exists nothing is created or copied, which also
                // keeps the File.Copy below from ever meeting an existing target on this path.
                if (File.Exists(result))
                    return result;

                // The template lives next to the executable; it is only needed to seed the
                // per-user file, so its absence matters only when that file is missing too.
                string s = Application.StartupPath + @"\PaperSettings.xml.copy";
                // With neither the per-user file nor the template present there is nothing to
                // load, so the getter throws; both callers catch this in their Load try block and
                // return its message as the error text.
                if (!File.Exists(s))
                    throw new Exception("PaperSettings.xml.copy not found. Please reinstall the application. Application can be downloaded from http://app.example/");

                // The subfolder must exist before the copy, because File.Copy does not create
                // missing directories.
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\MindMapPaper";
                // Directory.CreateDirectory does nothing when the folder is already there, so this
                // step is harmless on repeated runs.
                Directory.CreateDirectory(folder);

                // File.Copy is called without the overwrite flag; that is fine here because the
                // check above returned early if the target existed. If the copy fails it throws,
                // and the exception reaches the caller's try block.
                File.Copy(s, result);
                // Re-checks the target so that a successful copy is returned as the per-user path,
                // which then becomes the file that later saves write to.
                if (File.Exists(result))
                    return result;

                // Falls back to the template itself when the per-user copy is still not found, so
                // settings can at least be read from the program folder.
                if (File.Exists(s))
                    return s;

                // Reached only when neither file can be seen after the copy attempt; the message
                // becomes the caller's error string.
                throw new Exception("Failed to read settings from PaperSettings.xml. File not found. Please report bug at support@app.example");
            }
        }

        /// <summary>
        /// Text shown as the about information; it contains line breaks made with \n and has no
        /// entry in the settings file, so it is never loaded or saved.
        /// </summary>
        public static string AboutText = " MindMapPaper version 2009.11.23 (Beta)\n\n http://app.example/\n\n Copyright support@app.example\n";
        /// <summary>
        /// Persisted as a plain integer under the same name; a non-numeric value in the file makes
        /// Convert.ToInt32 throw and the default of 100 stays.
        /// </summary>
        public static int NodeTextWordWrapMaxCharsLength = 100;
        /// <summary>
        /// Persisted as an integer; the default of 0 is kept whenever the file has no non-empty
        /// entry for it.
        /// </summary>
        public static int ShortcutMaxCharsLength = 0;
        /// <summary>
        /// Persisted through bool.ToString, which writes True or False, and read back with
        /// Convert.ToBoolean.
        /// </summary>
        public static bool UseLargeIconsForDragAndDrop = false;
        /// <summary>
        /// Has no case in either method, so it always keeps this value of 800 unless other code
        /// assigns it.
        /// </summary>
        public static int DoubleClickLengthInMilliseconds = 800;
        /// <summary>
        /// Static field initializers run in the order they are written, so IconPath must stay above
        /// ShortcutIcon and the two hyperlink icons; moved below them, it would still be null when
        /// they are built and they would start with a bare backslash.
        /// </summary>
        public static string IconPath = Application.StartupPath + @"\Images";
        /// <summary>
        /// Built once during type initialization from IconPath; assigning IconPath later does not
        /// change this string, which keeps the path it had at startup.
        /// </summary>
        public static string ShortcutIcon = IconPath + @"\{Shortcut}.png";
        public static string DefaultHyperlinkIcon16 = IconPath + @"\{Hyperlink16}.png";
        public static string DefaultHyperlinkIcon32 = IconPath + @"\{Hyperlink32}.png";
        /// <summary>
        /// Built from Application.StartupPath directly rather than from IconPath, and like IconPath
        /// it must stay above the four default file and folder icons that are composed from it.
        /// </summary>
        public static string FileIconsPath = Application.StartupPath + @"\Images\FileExtensions";
        /// <summary>
        /// The 16 and 32 suffixes pair a small and a large icon of each kind, matching
        /// UseLargeIconsForDragAndDrop which chooses between sizes.
        /// </summary>
        public static string DefaultFileIcon16 = FileIconsPath + @"\{File16}.png";
        public static string DefaultFileIcon32 = FileIconsPath + @"\{File32}.png";
        public static string DefaultFolderIcon16 = FileIconsPath + @"\{Folder16}.png";
        public static string DefaultFolderIcon32 = FileIconsPath + @"\{Folder32}.png";
        /// <summary>
        /// Not stored in the settings file; both methods skip it, so it keeps the value 5.
        /// </summary>
        public static int DistanceToLinkToHover = 5;

        /// <summary>
        /// Fixed name used for display; it is separate from the settings folder name, which is
        /// written out in SettingsXmlFilename.
        /// </summary>
        public static string ApplicationName = "MindMapPaper";
        public static string UntitledFilename = "Untitled";

        /// <summary>
        /// Placeholder text with a leading and trailing space; it has no settings entry.
        /// </summary>
        public static string NoShortcutText = " (Input Shortcut or Hyperlink here) ";

        /// <summary>
        /// Startup default that AssignGlobalVariablesFromXmlFile replaces whenever the file holds a
        /// non-empty LastFile value; SaveSettingsToXmlFile writes it back under LastFile.
        /// </summary>
        public static string CurrentFilename = "C:\\Me\\My C#\\Paper\\Paper\\Data.paper";
        /// <summary>
        /// Used only as the fallback for LastFile when saving: if CurrentFilename is empty at save
        /// time, this value is written instead.
        /// </summary>
        public static string PreviousFilename = "";

        /// <summary>
        /// Not touched by either settings method; it starts empty and has no settings entry.
        /// </summary>
        public static string CommandLineArgument = "";

        /// <summary>
        /// The X and Y borders have no settings entries and keep 5 unless other code assigns them.
        /// </summary>
        public static int BorderForArrowKeysX = 5;
        public static int BorderForArrowKeysY = 5;

        /// <summary>
        /// Persisted as an integer under UndoSteps; the default is 0.
        /// </summary>
        public static int UndoSteps = 0;

        /// <summary>
        /// GridStep, GridStepSmall and the UseGridStep switch are all persisted under their own
        /// names, the steps as integers and the switch as True or False.
        /// </summary>
        public static int GridStep = 5;
        public static int GridStepSmall = 1;
        public static bool UseGridStep = true;

        /// <summary>
        /// These four switches are persisted as True or False; Convert.ToBoolean accepts those
        /// words in any letter case when reading them back.
        /// </summary>
        public static bool UseGradientHover = true;
        public static bool UseControlWheelForZoom = false;
        public static bool UseLinkLineForHoverLink = true;
        public static bool UseLinkTextForHoverLink = true;

        /// <summary>
        /// Persisted as True or False under the same name.
        /// </summary>
        public static bool AllowSelectLinkOnSelectedNode = false;

        /// <summary>
        /// Persisted as True or False under the same name.
        /// </summary>
        public static bool HoverLinksWhenHoverNode = true;

        /// <summary>
        /// The three child-node hover switches are independent booleans, each persisted under its
        /// own name, so any combination of underline, color and background can be stored.
        /// </summary>
        public static bool HoverLinkedChildNodesByUnderline = false;
        public static bool HoverLinkedChildNodesByColor = false;
        public static bool HoverLinkedChildNodesByBackgroundColor = true;
        /// <summary>
        /// Persisted as two entries: HoverLinkedChildNodesColor holds the HTML color and
        /// HoverLinkedChildNodesColorAlpha holds the alpha from 0 to 255.
        /// </summary>
        public static Color HoverLinkedChildNodesColor = Color.DarkRed;
        /// <summary>
        /// Alpha 20 out of 255 is about 8 percent opacity, giving a faint blue tint; both the color
        /// and its alpha are persisted as separate entries.
        /// </summary>
        public static Color HoverLinkedChildNodesBackgroundColor = Color.FromArgb(20, 0, 85, 255);

        /// <summary>
        /// The parent-node switches mirror the child-node ones and are persisted the same way.
        /// </summary>
        public static bool HoverLinkedParentNodesByUnderline = false;
        public static bool HoverLinkedParentNodesByColor = false;
        public static bool HoverLinkedParentNodesByBackgroundColor = true;
        public static Color HoverLinkedParentNodesColor = Color.DarkRed;
        /// <summary>
        /// Alpha 20 with red 255, green 85, blue 0 gives a faint orange tint; persisted as a color
        /// entry plus an Alpha entry.
        /// </summary>
        public static Color HoverLinkedParentNodesBackgroundColor = Color.FromArgb(20, 255, 85, 0);

        /// <summary>
        /// A float: loading converts the text with StringLayer.GetDouble and casts to float, saving
        /// writes float.ToString.
        /// </summary>
        public static float HoverLinkWidthCoef = 2;
        /// <summary>
        /// Persisted as an integer under DefaultLinkWidth.
        /// </summary>
        public static int DefaultLinkWidth = 10;

        /// <summary>
        /// LinkOpacityStep and LinkMinOpacity have no settings entries and keep 200 and 10.
        /// </summary>
        public static int LinkOpacityStep = 200;
        public static int LinkMinOpacity = 10;

        /// <summary>
        /// Persisted as a float under LinkBreakCoef, read through StringLayer.GetDouble and written
        /// with float.ToString.
        /// </summary>
        public static float LinkBreakCoef = 0.382f;

        /// <summary>
        /// Persisted as an integer under FontIncrement.
        /// </summary>
        public static int FontIncrement = 2;

        /// <summary>
        /// Persisted as an integer under CommentLengthInChars.
        /// </summary>
        public static int CommentLengthInChars = 40;

        /// <summary>
        /// Has no settings entry, so it keeps 10.
        /// </summary>
        public static int LinkWidthIncrement = 10;

        /// <summary>
        /// Both switches are persisted as True or False under their own names.
        /// </summary>
        public static bool UseHoverEffect = true;
        public static bool UseMouseScrollForZoom = true;
        /// <summary>
        /// Private, so only the settings loader and the two properties below touch it; the file's
        /// ZoomMultiply entry is the only way to change it from outside.
        /// </summary>
        private static int ZoomMultiply = 5;
        /// <summary>
        /// Returns the stored factor unchanged, so with the default of 5 one zoom-out step uses a
        /// factor of 5.
        /// </summary>
        public static int ZoomOutMultiply { get { return ZoomMultiply; } }
        /// <summary>
        /// Returns the reciprocal as a float: with ZoomMultiply 5 this is 1 / 5 = 0.2. If
        /// ZoomMultiply were loaded as 0, the float division gives positive infinity rather than
        /// throwing.
        /// </summary>
        public static float ZoomInMultiply { get { return 1f / ZoomMultiply; }
        }
        
        /// <summary>
        /// A bare file name with no folder; it is saved and loaded as text without any path
        /// handling.
        /// </summary>
        public static string DefaultIcon = "GrayDot2.png";

        /// <summary>
        /// DeleteHoverNode and DeleteHoverLink are persisted as True or False.
        /// </summary>
        public static bool DeleteHoverNode = false;
        public static bool DeleteHoverLink = true;

        /// <summary>
        /// Persisted as True or False under CloseCommentWindowOnDeactivate.
        /// </summary>
        public static bool CloseCommentWindowOnDeactivate = false;

        /// <summary>
        /// Each font is stored in the file as two entries, a family name and a size, and loading
        /// always replaces the Font object with a new one, since a Font cannot be changed after it
        /// is built.
        /// </summary>
        public static Font DefaultFontForComment = new Font("Microsoft Sans Serif", 10);
        /// <summary>
        /// Size 8 here is in points, the unit the Font(string, float) constructor uses.
        /// </summary>
        public static Font DefaultFont = new Font("Microsoft Sans Serif", 8);
        public static Font DefaultFontForShortcut = new Font("Microsoft Sans Serif", 8);
        public static Font DefaultLinkFont = new Font("Microsoft Sans Serif", 7);

        /// <summary>
        /// CursorHorizontalCoef and CursorVerticalCoef are doubles with no settings entries.
        /// </summary>
        public static double CursorHorizontalCoef = 5;
        public static double CursorVerticalCoef = 20;

        /// <summary>
        /// The menu and Ctrl+Enter offsets are persisted as integers; OffsetForInsertX and
        /// OffsetForInsertY have no entries and keep 50 and 20.
        /// </summary>
        public static int OffsetForMenuX = 10;
        public static int OffsetForMenuY = 10;
        public static int OffsetForCtrlEnterX = 0;
        public static int OffsetForCtrlEnterY = 20;
        public static int OffsetForInsertX = 50;
        public static int OffsetForInsertY = 20;

        /// <summary>
        /// StatusWidth and StatusHeight are persisted as integers.
        /// </summary>
        public static int StatusWidth = 70;
        public static int StatusHeight = 3;


        #region colors

        /// <summary>
        /// Three-argument FromArgb values are fully opaque (alpha 255). Most colors here are stored
        /// as an HTML color entry plus a name ending in Alpha holding a number from 0 to 255.
        /// </summary>
        public static Color DefaultFontColorForNewNode = Color.FromArgb(50, 50, 50);
        public static Color DefaultFontColorForNewLink = Color.Gray;

        /// <summary>
        /// Both new-node and new-link background defaults start as Color.Empty; they are persisted
        /// like the other colors, and an empty value in the file is skipped on load, leaving Empty
        /// in place.
        /// </summary>
        public static Color DefaultBackgroundColorForNewNode = Color.Empty;
        public static Color DefaultBackgroundColorForNewLink = Color.Empty;


        /// <summary>
        /// Opaque blue; persisted as ColorShortcut plus ColorShortcutAlpha.
        /// </summary>
        public static Color ColorShortcut = Color.FromArgb(15, 122, 249);
        /// <summary>
        /// The selection background (alpha 26) and border (alpha 68) share one RGB and differ only
        /// in opacity; each has its own color and Alpha entries.
        /// </summary>
        public static Color ColorSelectedBackground = Color.FromArgb(26, 0, 85, 255);
        public static Color ColorSelectedBorder = Color.FromArgb(68, 0, 85, 255);
        /// <summary>
        /// Opaque light gray; persisted with an Alpha entry like the other colors.
        /// </summary>
        public static Color ColorBackground = Color.FromArgb(240, 240, 240);
        public static Color ColorHover = Color.FromArgb(26, 0, 85, 255);

        /// <summary>
        /// Alpha 200 makes the selection rectangle nearly opaque dark gray; persisted as a color
        /// entry and an Alpha entry.
        /// </summary>
        public static Color ColorRectangleForSelect = Color.FromArgb(200, 50, 50, 50);

        /// <summary>
        /// The link begin and end colors have no Alpha entries: their alpha of 70 is kept from
        /// these defaults, because loading reapplies the current alpha to the RGB read from the
        /// file.
        /// </summary>
        public static Color ColorLinkBegin = Color.FromArgb(70, 255, 50, 0);
        public static Color ColorLinkEnd = Color.FromArgb(70, 0, 50, 255);

        /// <summary>
        /// The hover variants, at alpha 120, are more opaque than the plain link colors at 70, and
        /// unlike them each has its own Alpha entry in the file.
        /// </summary>
        public static Color ColorLinkHoverBegin = Color.FromArgb(120, 255, 50, 0);
        public static Color ColorLinkHoverEnd = Color.FromArgb(120, 0, 50, 255);

        /// <summary>
        /// Like the link begin and end colors, ColorArrow is saved without an Alpha entry and keeps
        /// its alpha of 50 when loaded.
        /// </summary>
        public static Color ColorArrow = Color.FromArgb(50, 50, 50, 50);
        public static Color ColorSmallNodeImage = Color.FromArgb(100, 50, 50, 50);

        /// <summary>
        /// The comment background, text and border colors are opaque and each is persisted with its
        /// own Alpha entry.
        /// </summary>
        public static Color ColorCommentBackground = Color.FromArgb(250, 250, 230);
        public static Color ColorCommentText = Color.FromArgb(50, 50, 50);
        public static Color ColorCommentBorder = Color.FromArgb(210, 210, 210);

        /// <summary>
        /// The status border and foreground are opaque and persisted with Alpha entries.
        /// </summary>
        public static Color ColorStatusBorder = Color.FromArgb(120, 120, 120);
        public static Color ColorStatusForeground = Color.FromArgb(90, 240, 90);

        /// <summary>
        /// The comment icon fill is opaque, while its border has alpha 220; both are persisted with
        /// Alpha entries.
        /// </summary>
        public static Color ColorCommentIcon = Color.FromArgb(250, 250, 250);
        public static Color ColorCommentIconBorder = Color.FromArgb(220, 90, 90, 90);

        #endregion colors

        /// <summary>
        /// Persisted as True or False under ShowID.
        /// </summary>
        public static bool ShowID = true;
        /// <summary>
        /// Writes current field values into the existing settings file and returns the collected
        /// error text, which is empty when nothing failed. Only param elements already present are
        /// updated: names the file lacks are not added, and names not handled below keep whatever
        /// value they had.
        /// </summary>
        public static string SaveSettingsToXmlFile()
        {
            // The whole file is loaded and modified in memory, so comments, unknown params and
            // element order survive the save.
            XmlDocument xmlDocument = new XmlDocument();

            // Errors are gathered into one string so that a single bad param does not stop the
            // others from being written.
            string errors = "";

            try
            {
                // Reading SettingsXmlFilename can create the per-user file from the template
                // before the load, or throw when neither file exists; either failure lands in the
                // catch below.
                xmlDocument.Load(SettingsXmlFilename);
            }
            catch (Exception ex)
            {
                // Without a loaded document there is nothing to update or save, so the load error
                // alone is returned.
                errors += ex.Message;
                return errors;
            }

            // GetElementsByTagName searches the whole document, and indexing past the end of an
            // XmlNodeList yields null rather than throwing, so this check catches a file with no
            // PaperSettings element.
            if (xmlDocument.GetElementsByTagName("PaperSettings")[0] == null)
            {
                errors += "Element <PaperSettings>...</PaperSettings> not found.";
                return errors;
            }

            // Only the direct children of the first PaperSettings element are visited; params
            // nested deeper, or inside a second PaperSettings element, are ignored.
            foreach (XmlNode xmlNode in xmlDocument.GetElementsByTagName("PaperSettings")[0].ChildNodes)
            {
                // The element name is compared in lower case, so Param and PARAM match too; XML
                // comments and text nodes have other names and are skipped.
                if (xmlNode.Name.ToLower() == "param")
                {
                    string name = "";
                    try
                    {
                        // A missing name attribute makes the indexer return null and the Value
                        // access throw; the message is recorded and name stays empty, so the
                        // switch matches nothing for this element.
                        name = xmlNode.Attributes["name"].Value;
                    }
                    catch (Exception ex)
                    {
                        errors += "\n " + ex.Message;
                    }

                    string val = "";
                    try
                    {
                        // In this method val is read only to show the old value in an error line;
                        // the switch below overwrites the attribute regardless.
                        val = xmlNode.Attributes["value"].Value;
                    }
                    catch (Exception ex)
                    {
                        errors += "\n " + ex.Message;
                    }

                    try
                    {
                        // Each matching case writes through Attributes["value"]; if the element
                        // has no value attribute that access throws and the catch records the
                        // param, so the attribute is never created here.
                        switch (name)
                        {
                            case "LastFile":
                                // Writes the open file, or the previous one when nothing is open:
                                // with CurrentFilename empty and PreviousFilename set to a file
                                // path, that previous path is stored.
                                xmlNode.Attributes["value"].Value = CurrentFilename.Length > 0 ? CurrentFilename : PreviousFilename;
                                break;
                            case "ShowID":
                                // bool.ToString writes True or False with a capital first letter,
                                // which Convert.ToBoolean reads back case-insensitively on load.
                                xmlNode.Attributes["value"].Value = ShowID.ToString();
                                break;
                            case "NodeTextWordWrapMaxCharsLength":
                                xmlNode.Attributes["value"].Value = NodeTextWordWrapMaxCharsLength.ToString();
                                break;
                            case "ShortcutMaxCharsLength":
                                xmlNode.Attributes["value"].Value = ShortcutMaxCharsLength.ToString();
                                break;
                            case "UseLargeIconsForDragAndDrop":
                                xmlNode.Attributes["value"].Value = UseLargeIconsForDragAndDrop.ToString();
                                break;
                            case "UseGridStep":
                                xmlNode.Attributes["value"].Value = UseGridStep.ToString();
                                break;
                            case "UseGradientHover":
                                xmlNode.Attributes["value"].Value = UseGradientHover.ToString();
                                break;
                            case "UseControlWheelForZoom":
                                xmlNode.Attributes["value"].Value = UseControlWheelForZoom.ToString();
                                break;
                            case "UseLinkLineForHoverLink":
                                xmlNode.Attributes["value"].Value = UseLinkLineForHoverLink.ToString();
                                break;
                            case "UseLinkTextForHoverLink":
                                xmlNode.Attributes["value"].Value = UseLinkTextForHoverLink.ToString();
                                break;
                            case "GridStep":
                                xmlNode.Attributes["value"].Value = GridStep.ToString();
                                break;
                            case "GridStepSmall":
                                xmlNode.Attributes["value"].Value = GridStepSmall.ToString();
                                break;
                            case "AllowSelectLinkOnSelectedNode":
                                xmlNode.Attributes["value"].Value = AllowSelectLinkOnSelectedNode.ToString();
                                break;
                            case "HoverLinksWhenHoverNode":
                                xmlNode.Attributes["value"].Value = HoverLinksWhenHoverNode.ToString();
                                break;
                            case "HoverLinkedChildNodesByColor":
                                xmlNode.Attributes["value"].Value = HoverLinkedChildNodesByColor.ToString();
                                break;
                            case "HoverLinkedChildNodesByBackgroundColor":
                                xmlNode.Attributes["value"].Value = HoverLinkedChildNodesByBackgroundColor.ToString();
                                break;
                            case "HoverLinkedChildNodesByUnderline":
                                xmlNode.Attributes["value"].Value = HoverLinkedChildNodesByUnderline.ToString();
                                break;
                            case "HoverLinkedParentNodesByColor":
                                xmlNode.Attributes["value"].Value = HoverLinkedParentNodesByColor.ToString();
                                break;
                            case "HoverLinkedParentNodesByBackgroundColor":
                                xmlNode.Attributes["value"].Value = HoverLinkedParentNodesByBackgroundColor.ToString();
                                break;
                            case "HoverLinkedParentNodesByUnderline":
                                xmlNode.Attributes["value"].Value = HoverLinkedParentNodesByUnderline.ToString();
                                break;
                            case "HoverLinkWidthCoef":
                                // float.ToString uses the current culture's number format, and the
                                // loader reads this text back through StringLayer.GetDouble.
                                xmlNode.Attributes["value"].Value = HoverLinkWidthCoef.ToString();
                                break;
                            case "DefaultLinkWidth":
                                xmlNode.Attributes["value"].Value = DefaultLinkWidth.ToString();
                                break;
                            case "LinkBreakCoef":
                                xmlNode.Attributes["value"].Value = LinkBreakCoef.ToString();
                                break;
                            case "FontIncrement":
                                xmlNode.Attributes["value"].Value = FontIncrement.ToString();
                                break;
                            case "CommentLengthInChars":
                                xmlNode.Attributes["value"].Value = CommentLengthInChars.ToString();
                                break;
                            case "UseHoverEffect":
                                xmlNode.Attributes["value"].Value = UseHoverEffect.ToString();
                                break;
                            case "UseMouseScrollForZoom":
                                xmlNode.Attributes["value"].Value = UseMouseScrollForZoom.ToString();
                                break;
                            case "ZoomMultiply":
                                // The private ZoomMultiply field is written directly, since both
                                // zoom properties are derived from it.
                                xmlNode.Attributes["value"].Value = ZoomMultiply.ToString();
                                break;
                            case "DefaultIcon":
                                // Written as the bare file name, with no conversion.
                                xmlNode.Attributes["value"].Value = DefaultIcon;
                                break;
                            case "DeleteHoverNode":
                                xmlNode.Attributes["value"].Value = DeleteHoverNode.ToString();
                                break;
                            case "DeleteHoverLink":
                                xmlNode.Attributes["value"].Value = DeleteHoverLink.ToString();
                                break;
                            case "CloseCommentWindowOnDeactivate":
                                xmlNode.Attributes["value"].Value = CloseCommentWindowOnDeactivate.ToString();
                                break;
                            case "DefaultFontFamilyForComment":
                                // Only the family name is written here; the size goes to a
                                // separate entry so each can be changed in the file on its own.
                                xmlNode.Attributes["value"].Value = DefaultFontForComment.FontFamily.Name;
                                break;
                            case "DefaultFontSizeForComment":
                                // Font.Size is a float in the font's unit, points for these fonts,
                                // so the default comment font writes 10.
                                xmlNode.Attributes["value"].Value = DefaultFontForComment.Size.ToString();
                                break;
                            case "DefaultFontFamily":
                                xmlNode.Attributes["value"].Value = DefaultFont.FontFamily.Name;
                                break;
                            case "DefaultFontSize":
                                xmlNode.Attributes["value"].Value = DefaultFont.Size.ToString();
                                break;
                            case "DefaultLinkFontFamily":
                                xmlNode.Attributes["value"].Value = DefaultLinkFont.FontFamily.Name;
                                break;
                            case "DefaultLinkFontSize":
                                xmlNode.Attributes["value"].Value = DefaultLinkFont.Size.ToString();
                                break;
                            case "DefaultFontFamilyForShortcut":
                                xmlNode.Attributes["value"].Value = DefaultFontForShortcut.FontFamily.Name;
                                break;
                            case "DefaultFontSizeForShortcut":
                                xmlNode.Attributes["value"].Value = DefaultFontForShortcut.Size.ToString();
                                break;
                            case "OffsetForMenuX":
                                xmlNode.Attributes["value"].Value = OffsetForMenuX.ToString();
                                break;
                            case "OffsetForMenuY":
                                xmlNode.Attributes["value"].Value = OffsetForMenuY.ToString();
                                break;
                            case "OffsetForCtrlEnterX":
                                xmlNode.Attributes["value"].Value = OffsetForCtrlEnterX.ToString();
                                break;
                            case "OffsetForCtrlEnterY":
                                xmlNode.Attributes["value"].Value = OffsetForCtrlEnterY.ToString();
                                break;
                            case "StatusWidth":
                                xmlNode.Attributes["value"].Value = StatusWidth.ToString();
                                break;
                            case "StatusHeight":
                                xmlNode.Attributes["value"].Value = StatusHeight.ToString();
                                break;
                            case "HoverLinkedChildNodesColor":
                                // ColorTranslator.ToHtml writes the RGB part as #RRGGBB or a known
                                // color name and drops the alpha, which is why every such color is
                                // paired with an Alpha entry.
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(HoverLinkedChildNodesColor);
                                break;
                            case "HoverLinkedChildNodesColorAlpha":
                                // Color.A is a byte, so the written alpha is always between 0 and
                                // 255; for the child-node hover color it is 255.
                                xmlNode.Attributes["value"].Value = HoverLinkedChildNodesColor.A.ToString();
                                break;
                            case "HoverLinkedChildNodesBackgroundColor":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(HoverLinkedChildNodesBackgroundColor);
                                break;
                            case "HoverLinkedChildNodesBackgroundColorAlpha":
                                xmlNode.Attributes["value"].Value = HoverLinkedChildNodesBackgroundColor.A.ToString();
                                break;
                            case "HoverLinkedParentNodesColor":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(HoverLinkedParentNodesColor);
                                break;
                            case "HoverLinkedParentNodesColorAlpha":
                                xmlNode.Attributes["value"].Value = HoverLinkedParentNodesColor.A.ToString();
                                break;
                            case "HoverLinkedParentNodesBackgroundColor":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(HoverLinkedParentNodesBackgroundColor);
                                break;
                            case "HoverLinkedParentNodesBackgroundColorAlpha":
                                xmlNode.Attributes["value"].Value = HoverLinkedParentNodesBackgroundColor.A.ToString();
                                break;
                            case "DefaultFontColorForNewNode":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(DefaultFontColorForNewNode);
                                break;
                            case "DefaultFontColorForNewNodeAlpha":
                                xmlNode.Attributes["value"].Value = DefaultFontColorForNewNode.A.ToString();
                                break;
                            case "DefaultFontColorForNewLink":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(DefaultFontColorForNewLink);
                                break;
                            case "DefaultFontColorForNewLinkAlpha":
                                xmlNode.Attributes["value"].Value = DefaultFontColorForNewLink.A.ToString();
                                break;
                            case "DefaultBackgroundColorForNewLink":
                                // Both new-link colors and both new-node colors are written here
                                // in the same color-then-alpha form as the rest.
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(DefaultBackgroundColorForNewLink);
                                break;
                            case "DefaultBackgroundColorForNewLinkAlpha":
                                xmlNode.Attributes["value"].Value = DefaultBackgroundColorForNewLink.A.ToString();
                                break;
                            case "DefaultBackgroundColorForNewNode":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(DefaultBackgroundColorForNewNode);
                                break;
                            case "DefaultBackgroundColorForNewNodeAlpha":
                                xmlNode.Attributes["value"].Value = DefaultBackgroundColorForNewNode.A.ToString();
                                break;
                            case "ColorShortcut":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorShortcut);
                                break;
                            case "ColorShortcutAlpha":
                                xmlNode.Attributes["value"].Value = ColorShortcut.A.ToString();
                                break;
                            case "ColorSelectedBackground":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorSelectedBackground);
                                break;
                            case "ColorSelectedBackgroundAlpha":
                                xmlNode.Attributes["value"].Value = ColorSelectedBackground.A.ToString();
                                break;
                            case "ColorSelectedBorder":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorSelectedBorder);
                                break;
                            case "ColorSelectedBorderAlpha":
                                xmlNode.Attributes["value"].Value = ColorSelectedBorder.A.ToString();
                                break;
                            case "ColorBackground":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorBackground);
                                break;
                            case "ColorBackgroundAlpha":
                                xmlNode.Attributes["value"].Value = ColorBackground.A.ToString();
                                break;
                            case "ColorHover":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorHover);
                                break;
                            case "ColorHoverAlpha":
                                xmlNode.Attributes["value"].Value = ColorHover.A.ToString();
                                break;
                            case "ColorRectangleForSelect":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorRectangleForSelect);
                                break;
                            case "ColorRectangleForSelectAlpha":
                                xmlNode.Attributes["value"].Value = ColorRectangleForSelect.A.ToString();
                                break;
                            case "ColorLinkBegin":
                                // ColorLinkBegin and ColorLinkEnd are saved without their alpha;
                                // the loader keeps the alpha already in memory when it reads them.
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorLinkBegin);
                                break;
                            case "ColorLinkEnd":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorLinkEnd);
                                break;
                            case "ColorLinkHoverBegin":
                                // The hover link colors differ from the plain link colors: their
                                // alpha is saved in ColorLinkHoverBeginAlpha and
                                // ColorLinkHoverEndAlpha.
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorLinkHoverBegin);
                                break;
                            case "ColorLinkHoverBeginAlpha":
                                xmlNode.Attributes["value"].Value = ColorLinkHoverBegin.A.ToString();
                                break;
                            case "ColorLinkHoverEnd":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorLinkHoverEnd);
                                break;
                            case "ColorLinkHoverEndAlpha":
                                xmlNode.Attributes["value"].Value = ColorLinkHoverEnd.A.ToString();
                                break;
                            case "ColorArrow":
                                // ColorArrow, like the link begin and end colors, is saved as RGB
                                // only.
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorArrow);
                                break;
                            case "ColorSmallNodeImage":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorSmallNodeImage);
                                break;
                            case "ColorSmallNodeImageAlpha":
                                xmlNode.Attributes["value"].Value = ColorSmallNodeImage.A.ToString();
                                break;
                            case "ColorCommentBackground":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorCommentBackground);
                                break;
                            case "ColorCommentBackgroundAlpha":
                                xmlNode.Attributes["value"].Value = ColorCommentBackground.A.ToString();
                                break;
                            case "ColorCommentText":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorCommentText);
                                break;
                            case "ColorCommentTextAlpha":
                                xmlNode.Attributes["value"].Value = ColorCommentText.A.ToString();
                                break;
                            case "ColorCommentBorder":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorCommentBorder);
                                break;
                            case "ColorCommentBorderAlpha":
                                xmlNode.Attributes["value"].Value = ColorCommentBorder.A.ToString();
                                break;
                            case "ColorStatusBorder":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorStatusBorder);
                                break;
                            case "ColorStatusBorderAlpha":
                                xmlNode.Attributes["value"].Value = ColorStatusBorder.A.ToString();
                                break;
                            case "ColorStatusForeground":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorStatusForeground);
                                break;
                            case "ColorStatusForegroundAlpha":
                                xmlNode.Attributes["value"].Value = ColorStatusForeground.A.ToString();
                                break;
                            case "ColorCommentIcon":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorCommentIcon);
                                break;
                            case "ColorCommentIconAlpha":
                                xmlNode.Attributes["value"].Value = ColorCommentIcon.A.ToString();
                                break;
                            case "ColorCommentIconBorder":
                                xmlNode.Attributes["value"].Value = ColorTranslator.ToHtml(ColorCommentIconBorder);
                                break;
                            case "ColorCommentIconBorderAlpha":
                                xmlNode.Attributes["value"].Value = ColorCommentIconBorder.A.ToString();
                                break;
                            case "UndoSteps":
                                // UndoSteps is the last handled name; params with any other name
                                // are left exactly as they were.
                                xmlNode.Attributes["value"].Value = UndoSteps.ToString();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Records the failing param with its old value, for example UndoSteps =
                        // abc followed by the exception message; the loop then carries on with the
                        // next element.
                        errors += "\n " + name + " = " + val + "  -  " + ex.Message;
                    }
                }
            }

            try
            {
                // The getter is evaluated again for the save; it then returns the per-user file if
                // that file was found or copied during the load, so the save goes to the same
                // place.
                xmlDocument.Save(SettingsXmlFilename);
            }
            catch (Exception ex)
            {
                // A failed save is appended rather than returned at once, so the caller also sees
                // any per-param errors collected above.
                errors += "\n Error while saving settings file: " + ex.Message;
            }

            // An empty string means the file was loaded, every matching param was written and the
            // save succeeded.
            return errors;
        }

        /// <summary>
        /// Fills the static fields from the settings file and returns the collected error text,
        /// empty on full success. Fields whose names are missing, empty or invalid in the file keep
        /// their current values, so the defaults above act as the fallback.
        /// </summary>
        public static string AssignGlobalVariablesFromXmlFile()
        {
            // Nothing is written back in this method; the document is only read.
            XmlDocument xmlDocument = new XmlDocument();

            string errors = "";

            try
            {
                // As in the save method, reading SettingsXmlFilename may first copy the template
                // to the per-user folder.
                xmlDocument.Load(SettingsXmlFilename);
            }
            catch (Exception ex)
            {
                // A failed load returns at once, leaving every field at its current value.
                errors += ex.Message;
                return errors;
            }

            // Same check as in the save method: without a PaperSettings element no field is
            // touched.
            if (xmlDocument.GetElementsByTagName("PaperSettings")[0] == null)
            {
                errors += "Element <PaperSettings>...</PaperSettings> not found.";
                return errors;
            }

            // Params are applied in document order, so when a name appears twice the later value
            // wins, and a color's Alpha entry only takes effect if it comes after that color's own
            // entry.
            foreach (XmlNode xmlNode in xmlDocument.GetElementsByTagName("PaperSettings")[0].ChildNodes)
            {
                // The lower-case comparison accepts any letter case of param; other child nodes
                // are skipped.
                if (xmlNode.Name.ToLower() == "param")
                {
                    string name = "";
                    try
                    {
                        // A missing name attribute leaves name empty and records the exception
                        // message; the length check below then skips the element.
                        name = xmlNode.Attributes["name"].Value;
                    }
                    catch (Exception ex)
                    {
                        errors += "\n " + ex.Message;
                    }

                    string val = "";
                    try
                    {
                        // A missing value attribute leaves val empty and records the message, so
                        // the element is skipped as well.
                        val = xmlNode.Attributes["value"].Value;
                    }
                    catch (Exception ex)
                    {
                        errors += "\n " + ex.Message;
                    }

                    // Both attributes must be non-empty: an entry such as value with nothing in it
                    // leaves the field at its default instead of failing a conversion.
                    if (name.Length > 0 && val.Length > 0)
                    {
                        try
                        {
                            // Names are matched exactly and case-sensitively, and any name without
                            // a case is ignored silently, without adding to the errors.
                            switch (name)
                            {
                                case "LastFile":
                                    // The stored path is taken as-is; nothing here checks that the
                                    // file still exists.
                                    CurrentFilename = val;
                                    break;
                                case "ShowID":
                                    // Convert.ToBoolean accepts True or False in any letter case
                                    // and throws FormatException for other text, which the catch
                                    // records while ShowID keeps its value.
                                    ShowID = Convert.ToBoolean(val);
                                    break;
                                case "NodeTextWordWrapMaxCharsLength":
                                    // Convert.ToInt32 throws FormatException for non-numeric text
                                    // and OverflowException for numbers outside the int range;
                                    // either way the field keeps its value and the error is
                                    // recorded.
                                    NodeTextWordWrapMaxCharsLength = Convert.ToInt32(val);
                                    break;
                                case "ShortcutMaxCharsLength":
                                    ShortcutMaxCharsLength = Convert.ToInt32(val);
                                    break;
                                case "UseLargeIconsForDragAndDrop":
                                    UseLargeIconsForDragAndDrop = Convert.ToBoolean(val);
                                    break;
                                case "UseGridStep":
                                    UseGridStep = Convert.ToBoolean(val);
                                    break;
                                case "UseGradientHover":
                                    UseGradientHover = Convert.ToBoolean(val);
                                    break;
                                case "UseControlWheelForZoom":
                                    UseControlWheelForZoom = Convert.ToBoolean(val);
                                    break;
                                case "UseLinkLineForHoverLink":
                                    UseLinkLineForHoverLink = Convert.ToBoolean(val);
                                    break;
                                case "UseLinkTextForHoverLink":
                                    UseLinkTextForHoverLink = Convert.ToBoolean(val);
                                    break;
                                case "GridStep":
                                    GridStep = Convert.ToInt32(val);
                                    break;
                                case "GridStepSmall":
                                    GridStepSmall = Convert.ToInt32(val);
                                    break;
                                case "AllowSelectLinkOnSelectedNode":
                                    AllowSelectLinkOnSelectedNode = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinksWhenHoverNode":
                                    HoverLinksWhenHoverNode = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkedChildNodesByColor":
                                    HoverLinkedChildNodesByColor = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkedChildNodesByBackgroundColor":
                                    HoverLinkedChildNodesByBackgroundColor = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkedChildNodesByUnderline":
                                    HoverLinkedChildNodesByUnderline = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkedParentNodesByColor":
                                    HoverLinkedParentNodesByColor = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkedParentNodesByBackgroundColor":
                                    HoverLinkedParentNodesByBackgroundColor = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkedParentNodesByUnderline":
                                    HoverLinkedParentNodesByUnderline = Convert.ToBoolean(val);
                                    break;
                                case "HoverLinkWidthCoef":
                                    // StringLayer.GetDouble turns the text into a double, which is
                                    // narrowed to float to fit the field.
                                    HoverLinkWidthCoef = (float)StringLayer.GetDouble(val);
                                    break;
                                case "DefaultLinkWidth":
                                    DefaultLinkWidth = Convert.ToInt32(val);
                                    break;
                                case "LinkBreakCoef":
                                    LinkBreakCoef = (float)StringLayer.GetDouble(val);
                                    break;
                                case "FontIncrement":
                                    FontIncrement = Convert.ToInt32(val);
                                    break;
                                case "CommentLengthInChars":
                                    CommentLengthInChars = Convert.ToInt32(val);
                                    break;
                                case "UseHoverEffect":
                                    UseHoverEffect = Convert.ToBoolean(val);
                                    break;
                                case "UseMouseScrollForZoom":
                                    UseMouseScrollForZoom = Convert.ToBoolean(val);
                                    break;
                                case "ZoomMultiply":
                                    // Changing this one field changes both derived factors: a
                                    // value of 4 gives 4 for zooming out and 0.25 for zooming in.
                                    ZoomMultiply = Convert.ToInt32(val);
                                    break;
                                case "DefaultIcon":
                                    DefaultIcon = val;
                                    break;
                                case "DeleteHoverNode":
                                    DeleteHoverNode = Convert.ToBoolean(val);
                                    break;
                                case "DeleteHoverLink":
                                    DeleteHoverLink = Convert.ToBoolean(val);
                                    break;
                                case "CloseCommentWindowOnDeactivate":
                                    CloseCommentWindowOnDeactivate = Convert.ToBoolean(val);
                                    break;
                                case "DefaultFontFamilyForComment":
                                    // Keeps the current size and swaps the family, so the family
                                    // and size entries can come in either order:
                                    // DefaultFontFamilyForComment Arial then
                                    // DefaultFontSizeForComment 12 yields Arial at 12 points, and
                                    // the reverse order gives the same result.
                                    DefaultFontForComment = new Font(val, DefaultFontForComment.Size);
                                    break;
                                case "DefaultFontSizeForComment":
                                    // Keeps the current family and changes only the size, the size
                                    // text going through StringLayer.GetDouble and a cast to
                                    // float.
                                    DefaultFontForComment = new Font(DefaultFontForComment.FontFamily, (float)StringLayer.GetDouble(val));
                                    break;
                                case "DefaultFontFamily":
                                    // Same pattern as the comment font: the family changes and the
                                    // size of the current DefaultFont is kept.
                                    DefaultFont = new Font(val, DefaultFont.Size);
                                    break;
                                case "DefaultFontSize":
                                    // Same pattern: the size changes and the current family is
                                    // kept.
                                    DefaultFont = new Font(DefaultFont.FontFamily, (float)StringLayer.GetDouble(val));
                                    break;
                                case "DefaultLinkFontFamily":
                                    DefaultLinkFont = new Font(val, DefaultLinkFont.Size);
                                    break;
                                case "DefaultLinkFontSize":
                                    DefaultLinkFont = new Font(DefaultLinkFont.FontFamily, (float)StringLayer.GetDouble(val));
                                    break;
                                case "DefaultFontFamilyForShortcut":
                                    DefaultFontForShortcut = new Font(val, DefaultFontForShortcut.Size);
                                    break;
                                case "DefaultFontSizeForShortcut":
                                    DefaultFontForShortcut = new Font(DefaultFontForShortcut.FontFamily, (float)StringLayer.GetDouble(val));
                                    break;
                                case "OffsetForMenuX":
                                    OffsetForMenuX = Convert.ToInt32(val);
                                    break;
                                case "OffsetForMenuY":
                                    OffsetForMenuY = Convert.ToInt32(val);
                                    break;
                                case "OffsetForCtrlEnterX":
                                    OffsetForCtrlEnterX = Convert.ToInt32(val);
                                    break;
                                case "OffsetForCtrlEnterY":
                                    OffsetForCtrlEnterY = Convert.ToInt32(val);
                                    break;
                                case "StatusWidth":
                                    StatusWidth = Convert.ToInt32(val);
                                    break;
                                case "StatusHeight":
                                    StatusHeight = Convert.ToInt32(val);
                                    break;
                                case "HoverLinkedChildNodesColor":
                                    // ColorTranslator.FromHtml with #RRGGBB or a color name gives
                                    // an opaque color, so any alpha set before this entry is lost,
                                    // which is why the Alpha entry has to follow the color entry.
                                    HoverLinkedChildNodesColor = ColorTranslator.FromHtml(val);
                                    break;
                                case "HoverLinkedChildNodesColorAlpha":
                                    // Reapplies an alpha to the color just loaded: #8B0000
                                    // followed by an alpha of 128 gives ARGB 128, 139, 0, 0.
                                    // Values outside 0 to 255 make Color.FromArgb throw, and the
                                    // error is recorded.
                                    HoverLinkedChildNodesColor = Color.FromArgb(Convert.ToInt32(val), HoverLinkedChildNodesColor);
                                    break;
                                case "HoverLinkedChildNodesBackgroundColor":
                                    // Same two-step pattern for the child-node background: the
                                    // color first, then its Alpha entry.
                                    HoverLinkedChildNodesBackgroundColor = ColorTranslator.FromHtml(val);
                                    break;
                                case "HoverLinkedChildNodesBackgroundColorAlpha":
                                    HoverLinkedChildNodesBackgroundColor = Color.FromArgb(Convert.ToInt32(val), HoverLinkedChildNodesBackgroundColor);
                                    break;
                                case "HoverLinkedParentNodesColor":
                                    // The parent-node hover colors follow the same
                                    // color-then-alpha order.
                                    HoverLinkedParentNodesColor = ColorTranslator.FromHtml(val);
                                    break;
                                case "HoverLinkedParentNodesColorAlpha":
                                    HoverLinkedParentNodesColor = Color.FromArgb(Convert.ToInt32(val), HoverLinkedParentNodesColor);
                                    break;
                                case "HoverLinkedParentNodesBackgroundColor":
                                    HoverLinkedParentNodesBackgroundColor = ColorTranslator.FromHtml(val);
                                    break;
                                case "HoverLinkedParentNodesBackgroundColorAlpha":
                                    HoverLinkedParentNodesBackgroundColor = Color.FromArgb(Convert.ToInt32(val), HoverLinkedParentNodesBackgroundColor);
                                    break;
                                case "DefaultFontColorForNewNode":
                                    // From here to the end of the colors, each color entry sets
                                    // RGB at full opacity and its Alpha entry then adjusts the
                                    // opacity.
                                    DefaultFontColorForNewNode = ColorTranslator.FromHtml(val);
                                    break;
                                case "DefaultFontColorForNewNodeAlpha":
                                    DefaultFontColorForNewNode = Color.FromArgb(Convert.ToInt32(val), DefaultFontColorForNewNode);
                                    break;
                                case "DefaultBackgroundColorForNewNode":
                                    // A non-empty background color here replaces the Color.Empty
                                    // default; an empty value is skipped and Empty stays.
                                    DefaultBackgroundColorForNewNode = ColorTranslator.FromHtml(val);
                                    break;
                                case "DefaultBackgroundColorForNewNodeAlpha":
                                    DefaultBackgroundColorForNewNode = Color.FromArgb(Convert.ToInt32(val), DefaultBackgroundColorForNewNode);
                                    break;
                                case "DefaultBackgroundColorForNewLink":
                                    // Same handling for the new-link background: only a non-empty
                                    // entry replaces Color.Empty.
                                    DefaultBackgroundColorForNewLink = ColorTranslator.FromHtml(val);
                                    break;
                                case "DefaultBackgroundColorForNewLinkAlpha":
                                    DefaultBackgroundColorForNewLink = Color.FromArgb(Convert.ToInt32(val), DefaultBackgroundColorForNewLink);
                                    break;
                                case "DefaultFontColorForNewLink":
                                    DefaultFontColorForNewLink = ColorTranslator.FromHtml(val);
                                    break;
                                case "DefaultFontColorForNewLinkAlpha":
                                    DefaultFontColorForNewLink = Color.FromArgb(Convert.ToInt32(val), DefaultFontColorForNewLink);
                                    break;
                                case "ColorShortcut":
                                    ColorShortcut = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorShortcutAlpha":
                                    ColorShortcut = Color.FromArgb(Convert.ToInt32(val), ColorShortcut);
                                    break;
                                case "ColorSelectedBackground":
                                    // Loading the color first and its alpha second reproduces the
                                    // default: #0055FF then 26 gives ARGB 26, 0, 85, 255.
                                    ColorSelectedBackground = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorSelectedBackgroundAlpha":
                                    ColorSelectedBackground = Color.FromArgb(Convert.ToInt32(val), ColorSelectedBackground);
                                    break;
                                case "ColorSelectedBorder":
                                    ColorSelectedBorder = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorSelectedBorderAlpha":
                                    ColorSelectedBorder = Color.FromArgb(Convert.ToInt32(val), ColorSelectedBorder);
                                    break;
                                case "ColorBackground":
                                    ColorBackground = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorBackgroundAlpha":
                                    ColorBackground = Color.FromArgb(Convert.ToInt32(val), ColorBackground);
                                    break;
                                case "ColorHover":
                                    ColorHover = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorHoverAlpha":
                                    ColorHover = Color.FromArgb(Convert.ToInt32(val), ColorHover);
                                    break;
                                case "ColorRectangleForSelect":
                                    ColorRectangleForSelect = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorRectangleForSelectAlpha":
                                    ColorRectangleForSelect = Color.FromArgb(Convert.ToInt32(val), ColorRectangleForSelect);
                                    break;
                                case "ColorLinkBegin":
                                    // Only the RGB comes from the file; the alpha already in
                                    // ColorLinkBegin is kept, so with the default a file value of
                                    // #FF3200 gives ARGB 70, 255, 50, 0.
                                    ColorLinkBegin = Color.FromArgb(ColorLinkBegin.A, ColorTranslator.FromHtml(val));
                                    break;
                                case "ColorLinkEnd":
                                    // Same as the begin color: the stored alpha of 70 is kept and
                                    // only the RGB is taken from the file.
                                    ColorLinkEnd = Color.FromArgb(ColorLinkEnd.A, ColorTranslator.FromHtml(val));
                                    break;
                                case "ColorLinkHoverBegin":
                                    // The hover link colors, unlike the plain ones, are reset to
                                    // full opacity here and get their alpha from their own Alpha
                                    // entries.
                                    ColorLinkHoverBegin = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorLinkHoverBeginAlpha":
                                    ColorLinkHoverBegin = Color.FromArgb(Convert.ToInt32(val), ColorLinkHoverBegin);
                                    break;
                                case "ColorLinkHoverEnd":
                                    ColorLinkHoverEnd = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorLinkHoverEndAlpha":
                                    ColorLinkHoverEnd = Color.FromArgb(Convert.ToInt32(val), ColorLinkHoverEnd);
                                    break;
                                case "ColorArrow":
                                    // Keeps ColorArrow's current alpha of 50 and takes only the
                                    // RGB from the file.
                                    ColorArrow = Color.FromArgb(ColorArrow.A, ColorTranslator.FromHtml(val));
                                    break;
                                case "ColorSmallNodeImage":
                                    ColorSmallNodeImage = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorSmallNodeImageAlpha":
                                    ColorSmallNodeImage = Color.FromArgb(Convert.ToInt32(val), ColorSmallNodeImage);
                                    break;
                                case "ColorCommentBackground":
                                    ColorCommentBackground = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorCommentBackgroundAlpha":
                                    ColorCommentBackground = Color.FromArgb(Convert.ToInt32(val), ColorCommentBackground);
                                    break;
                                case "ColorCommentText":
                                    // The comment colors follow the usual order: the color entry
                                    // first, then its Alpha entry.
                                    ColorCommentText = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorCommentTextAlpha":
                                    ColorCommentText = Color.FromArgb(Convert.ToInt32(val), ColorCommentText);
                                    break;
                                case "ColorCommentBorder":
                                    ColorCommentBorder = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorCommentBorderAlpha":
                                    ColorCommentBorder = Color.FromArgb(Convert.ToInt32(val), ColorCommentBorder);
                                    break;
                                case "ColorStatusBorder":
                                    ColorStatusBorder = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorStatusBorderAlpha":
                                    ColorStatusBorder = Color.FromArgb(Convert.ToInt32(val), ColorStatusBorder);
                                    break;
                                case "ColorStatusForeground":
                                    ColorStatusForeground = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorStatusForegroundAlpha":
                                    ColorStatusForeground = Color.FromArgb(Convert.ToInt32(val), ColorStatusForeground);
                                    break;
                                case "ColorCommentIcon":
                                    ColorCommentIcon = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorCommentIconAlpha":
                                    ColorCommentIcon = Color.FromArgb(Convert.ToInt32(val), ColorCommentIcon);
                                    break;
                                case "ColorCommentIconBorder":
                                    // The comment icon border default has alpha 220, which is kept
                                    // only if the file's ColorCommentIconBorderAlpha entry follows
                                    // this color entry.
                                    ColorCommentIconBorder = ColorTranslator.FromHtml(val);
                                    break;
                                case "ColorCommentIconBorderAlpha":
                                    ColorCommentIconBorder = Color.FromArgb(Convert.ToInt32(val), ColorCommentIconBorder);
                                    break;
                                case "UndoSteps":
                                    // Any name after this case falls through the switch with no
                                    // effect.
                                    UndoSteps = Convert.ToInt32(val);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Records the param and the rejected value, for example ShowID = yes
                            // followed by the FormatException message; the field keeps its
                            // previous value and the loop continues.
                            errors += "\n " + name + " = " + val + "  -  " + ex.Message;
                        }
                    }
                }
            }

            // An empty string means every non-empty param was read without an exception; unknown
            // names are not reported.
            return errors;
        }
    }
}
