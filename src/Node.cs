/*
 * Holds a note's stored data (ID, position, caption, font, colours, icon path, comment, status,
 * shortcut) together with layout values derived from it: selection rectangle, caption position,
 * status position and icon size. Every constructor funnels into Initialize, which resolves the
 * icon file, throws if none exists and ends with AssignAllDependentCoordinates. Any change to
 * position, text, font or icon must be followed by that method. Moves also refresh the attached
 * links through Paper.CurrentPieceOfPaper. In schematic view, icon sizes are scaled by
 * Settings.ZoomInMultiply.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Paper
{
    /// <summary>
    /// Вершина на бумаге
    /// </summary>
    class Node
    {
        public string ID;
        /// <summary>
        /// координата X иконки
        /// </summary>
        public int X;
        /// <summary>
        /// координата Y иконки
        /// </summary>
        public int Y;
        /// <summary>
        /// SaveX and SaveY keep a copy of the position. Initialize, ChangeScale and
        /// SaveCurrentCoordinates set them, while both ChangeCoordinates overloads leave them
        /// untouched.
        /// </summary>
        public int SaveX;
        public int SaveY;
        string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // When Settings.NodeTextWordWrapMaxCharsLength is above zero, StringLayer wraps
                // the text. Otherwise every \n is removed, so "a\nb" becomes "ab".
                _text = string.Empty;
                if (Settings.NodeTextWordWrapMaxCharsLength > 0)
                {
                    _text = StringLayer.GetStringWithWordWrap(Settings.NodeTextWordWrapMaxCharsLength, value, true);
                }
                else
                {
                    _text = value.Replace("\n", "");
                }
            }
        }
        public Color TextColor = Color.DimGray;
        public Color BackgroundColor = Color.Empty;

        public Font TextFont;
        public string IconFilename;
        public string Comment;
        public int Status;

        public string ShortcutTo = "";

        ////////////////   properties (не хранятся в файле)   ///////////////

        /// <summary>
        /// координаты для выделения (того прямоугольника, который показывается когда узел выделен)
        /// </summary>
        public int SelectX;
        public int SelectY;
        public int SelectWidth;
        public int SelectHeight;
        /// <summary>
        /// координаты текста
        /// </summary>
        public int TextX;
        public int TextY;
        /// <summary>
        /// вершина выделена или нет
        /// </summary>
        public bool IsSelected;
        public int StatusX;
        public int StatusY;
        public bool IsOnScreenNow = true;

        /// <summary>
        /// These start at -1 until AssignAllDependentCoordinates reads the icon, which every
        /// constructor runs, so a constructed node has the real size.
        /// </summary>
        public int IconWidth = -1;
        public int IconHeight = -1;

        /// <summary>
        /// Initialize records missing icon files here even when it then finds a substitute.
        /// </summary>
        public string LastError = "";

        //////////////////////////////////
        ////////////// hover effects /////
        //////////////////////////////////

        public bool UseHoverChildUnderline;
        public bool UseHoverChildColor;
        public bool UseHoverChildBackgroundColor;

        public bool UseHoverParentUnderline;
        public bool UseHoverParentColor;
        public bool UseHoverParentBackgroundColor;

        public void RemoveHoverEffects()
        {
            UseHoverChildColor = false;
            UseHoverChildUnderline = false;
            UseHoverChildBackgroundColor = false;
            UseHoverParentColor = false;
            UseHoverParentUnderline = false;
            UseHoverParentBackgroundColor = false;
        }


        #region Создание вершин

        /// <summary>
        /// конструктор Узла
        /// используется при создании списка вершин из файла
        /// </summary>
        /// <param name="_ID"></param>
        /// <param name="_X"></param>
        /// <param name="_Y"></param>
        /// <param name="_Text"></param>
        /// <param name="_TextFont"></param>
        /// <param name="_TextColor"></param>
        /// <param name="_IconFilename"></param>
        public Node(string ID, int X, int Y, string Text, Font TextFont, Color TextColor,
            string IconFilename, string Comment, int Status, string Shortcut, Color backgroundColor)
        {
            Initialize(ID, X, Y, Text, TextFont, TextColor, IconFilename, Comment, Status, Shortcut, backgroundColor);
        }
        public Node(string ID, int X, int Y, string Text, Font TextFont, Color TextColor,
            string IconFilename, string Comment, int Status, string Shortcut)
        {
            Initialize(ID, X, Y, Text, TextFont, TextColor, IconFilename, Comment, Status, Shortcut,
                Settings.DefaultBackgroundColorForNewNode);
        }
        /// <summary>
        /// Конструктор для нового узла
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="text"></param>
        /// <param name="textFont"></param>
        /// <param name="textColor"></param>
        /// <param name="iconFilename"></param>
        public Node(int X, int Y, string text, Font textFont, Color textColor, Color backgroundColor,
            string iconFilename, string comment, int status, string shortcut)
        {
            // Takes the next ID from Paper.CurrentPieceOfPaper, so the current paper must exist
            // before this overload runs; the two overloads above take the ID from the caller.
            Initialize(Paper.CurrentPieceOfPaper.GetNextNodeID(), X, Y,
                text, textFont, textColor, iconFilename, comment, status, shortcut, backgroundColor);
        }
        /// <summary>
        /// конструктор, используемый при добавлении новой вершины по двойному щелчку мышью
        /// параметры для конструктора считаются автоматически
        /// </summary>
        /// <returns></returns>
        public Node(int x, int y, string text)
        {
            // Font, colours, icon and background come from Settings defaults, with an empty
            // comment and shortcut and status 0.
            Initialize(Paper.CurrentPieceOfPaper.GetNextNodeID(), x, y, text, Settings.DefaultFont, Settings.DefaultFontColorForNewNode,
                Settings.DefaultIcon, string.Empty, 0, string.Empty,
                Settings.DefaultBackgroundColorForNewNode);
        }

        void Initialize(string ID, int X, int Y, string Text, Font TextFont, Color TextColor,
            string IconFilename, string Comment, int Status, string Shortcut,
            Color BackgroundColor)
        {
            this.ID = ID;

            this.X = X;
            this.SaveX = X;
            this.Y = Y;
            this.SaveY = Y;

            // Assigning through the Text property applies word wrap or line-break removal.
            this.Text = Text;
            this.TextColor = TextColor;
            this.TextFont = TextFont;

            this.BackgroundColor = BackgroundColor;

            string _oldIconFilePath = XmlDataLayer.GetFilePath(IconFilename);
            string _currentFilePath = XmlDataLayer.GetFilePath(Settings.CurrentFilename);
            // When XmlDataLayer.GetFilePath returns an empty string for the icon name, the name is
            // looked for in the open paper's folder, where XmlDataLayer saves icons by name only,
            // then taken as relative to Settings.IconPath; otherwise the given path is kept.
            if (_oldIconFilePath.Length == 0 && _currentFilePath.Length > 0 && File.Exists(_currentFilePath + "\\" + IconFilename))
            {
                this.IconFilename = _currentFilePath + "\\" + IconFilename;
            }
            else if (_oldIconFilePath.Length == 0)
            {
                this.IconFilename = Settings.IconPath + "\\" + IconFilename;
            }
            else
            {
                this.IconFilename = IconFilename;
            }

            // Fallback order when the file is missing: first the same file name inside
            // Settings.IconPath (tried only when the given name had a path), then
            // Settings.DefaultIcon as given, then DefaultIcon inside IconPath. LastError is set as
            // soon as the IconPath substitute is missing, even if a default icon is found
            // afterwards.
            if (!File.Exists(this.IconFilename))
            {
                if (_oldIconFilePath.Length > 0 && File.Exists(Settings.IconPath + "\\" + Path.GetFileName(IconFilename)))
                {
                    this.IconFilename = Settings.IconPath + "\\" + Path.GetFileName(IconFilename);
                }
                else
                {
                    LastError = "File not found: " + Path.GetFileName(IconFilename);

                    if (XmlDataLayer.GetFilePath(Settings.DefaultIcon).Length > 0 && File.Exists(Settings.DefaultIcon))
                    {
                        this.IconFilename = Settings.DefaultIcon;
                    }
                    else if (File.Exists(Settings.IconPath + "\\" + Settings.DefaultIcon))
                    {
                        this.IconFilename = Settings.IconPath + "\\" + Settings.DefaultIcon;
                    }
                    else
                    {
                        LastError += "\n Default Icon not found : " + Settings.DefaultIcon;
                    }
                }
            }

            // If every fallback failed, the constructor throws, so a constructed Node always
            // refers to an existing icon file.
            if (!File.Exists(this.IconFilename))
            {
                throw new Exception("File " + this.IconFilename + " not found");
            }

            this.Comment = Comment;
            this.Status = Status;
            this.ShortcutTo = Shortcut;

            // This must come last, because it measures the icon, text and font set above.
            AssignAllDependentCoordinates();
        }

        #endregion

        /// <summary>
        /// переассигнует значения полей,
        /// которые должны вычисляться на основе данных которые лежат в файле
        /// </summary>
        public void AssignAllDependentCoordinates()
        {
            Image image = IconsCollection.GetImage(this.IconFilename);
            IconWidth = image.Width;
            IconHeight = image.Height;
            // In schematic view the icon's pixel size is multiplied by ZoomInMultiply, so all the
            // layout below uses the scaled size.
            if (Paper.IsSchematicView)
            {
                IconWidth = Convert.ToInt32(IconWidth * Settings.ZoomInMultiply);
                IconHeight = Convert.ToInt32(IconHeight * Settings.ZoomInMultiply);
            }
            image = null;

            SizeF size = GraphicScreen.MeasureStringClassic(Text, TextFont);
            SizeF sizeForOneChar = GraphicScreen.MeasureStringClassic("A", TextFont);
            // Worked example: a 32×32 icon at (100,100), a one-character height of 15 and a 60×15
            // caption. leftY1 is 84 and leftY2 is 92.5, so SelectY is 84 and then 82. SelectX is
            // 82, TextX is 118, and TextY is 92, because 92.5 rounds to even.
            double leftY1 = Y - IconHeight * 0.5;
            double leftY2 = Y - sizeForOneChar.Height * 0.5;
            SelectY = Convert.ToInt32(leftY1);

            // The selection top uses whichever is higher: the icon's top edge or the top of one
            // text line centred on Y.
            if (leftY2 < leftY1)
            {
                SelectY = Convert.ToInt32(leftY2);
            }

            SelectY -= 2;

            SelectX = Convert.ToInt32(X - IconWidth * 0.5 - 2);

            TextX = Convert.ToInt32(X + IconWidth * 0.5 + 2);
            TextY = Convert.ToInt32(Y - sizeForOneChar.Height * 0.5);


            if (Text.Length > 0)
            {

                // Continuing the example: SelectWidth is 32+60+10 = 102. SelectHeight is 15+16 =
                // 31, raised to the icon height of 32, then to 34.
                SelectWidth = Convert.ToInt32(IconWidth + size.Width + 10);
                SelectHeight = Convert.ToInt32(size.Height + IconHeight * 0.5);
                if (IconHeight > SelectHeight)
                {
                    SelectHeight = IconHeight;
                }

                SelectHeight += 2;
            }
            else
            {
                // With no caption the rectangle is the icon plus 2 pixels on each side: 36×36 with
                // SelectY 82 in the example, ignoring the text line height.
                SelectWidth = IconWidth + 4;
                SelectHeight = IconHeight + 4;
                SelectY = Convert.ToInt32(leftY1) - 2;
            }

            // The status sits just below the selection rectangle, at (84, 119) in the example.
            StatusX = SelectX + 2;
            StatusY = SelectY + SelectHeight + 3;
        }

        /// <summary>
        /// записывает в переменные X и Y новые значения координат, если координата X должна изменииться
        /// то записывает в это переменная число выранировнное под сетку,
        /// также делает для координаты Y
        /// при этом используется шаг сетки GridStep
        /// округляет координаты в сторону ближайшего узла сетки
        /// </summary>
        public void ChangeCoordinates(int NewX, int NewY, int GridStep)
        {
            bool IsChanged = false;
            // Snaps each coordinate to the nearest grid line, with exact halves rounding down.
            // With GridStep 10, NewX 37 has remainder 7, which is above 5, so X becomes 40. NewX
            // 35 has remainder 5, which is not above 5, so X becomes 30. The remainder is taken
            // from the grid line below, so NewX -7 has remainder 3 and X becomes -10.
            int gridBeginX = (NewX % GridStep + GridStep) % GridStep;
            int gridBeginY = (NewY % GridStep + GridStep) % GridStep;
            int gridNodeX = NewX - gridBeginX;
            int gridNodeY = NewY - gridBeginY;
            if (gridBeginX > GridStep / 2)
            {
                gridNodeX += GridStep;
            }
            if (gridBeginY > GridStep / 2)
            {
                gridNodeY += GridStep;
            }

            // The node's layout and the attached links are recomputed only when a snapped value
            // actually differs, so moves within the same cell change nothing.
            if (X != gridNodeX)
            {
                X = gridNodeX;
                IsChanged = true;
            }
            if (Y != gridNodeY)
            {
                Y = gridNodeY;
                IsChanged = true;
            }
            if (IsChanged)
            {
                AssignAllDependentCoordinates();
                Paper.CurrentPieceOfPaper.AssignAllDependentCoordinatesForLinksAttachedToNode(ID);
            }
        }

        /// <summary>
        /// изменяет x и y координаты
        /// </summary>
        /// <param name="NewX"></param>
        /// <param name="NewY"></param>
        public void ChangeCoordinates(int NewX, int NewY)
        {
            // Sets the exact position without snapping, and always recomputes the node and its
            // links.
            X = NewX;
            Y = NewY;
            AssignAllDependentCoordinates();
            Paper.CurrentPieceOfPaper.AssignAllDependentCoordinatesForLinksAttachedToNode(ID);
        }

        /// <summary>
        /// устанавливает новый размер вершины и пересчитывает координаты для вершины
        /// </summary>
        /// <param name="Scale"></param>
        /// <returns></returns>
        public bool ChangeScale(float Scale)
        {
            // A non-positive scale returns false and changes nothing.
            if (Scale <= 0)
                return false;

            // Position and font size are both multiplied, scaling about the paper origin. Scale
            // 1.5 moves (100, 40) to (150, 60) and turns a 10-point font into 15.
            X = Convert.ToInt32(X * Scale);
            Y = Convert.ToInt32(Y * Scale);
            TextFont = new Font(TextFont.FontFamily, TextFont.Size * Scale, TextFont.Style);

            AssignAllDependentCoordinates();
            Paper.CurrentPieceOfPaper.AssignAllDependentCoordinatesForLinksAttachedToNode(ID);
            // The scaled position also becomes the saved position.
            SaveCurrentCoordinates();

            return true;
        }

        public void SaveCurrentCoordinates()
        {
            SaveX = X;
            SaveY = Y;
        }

        /// <summary>
        /// изменяет текст на новый
        /// </summary>
        /// <param name="NewText">текст на который надо заменить старый</param>
        /// <returns></returns>
        public bool ChangeText(string newText)
        {
            // The Text setter applies wrapping; the method always returns true.
            Text = newText;
            AssignAllDependentCoordinates();
            return true;
        }

        /// <summary>
        /// изменяет текущий рисунок вершины,
        /// если изображения задбнного как NewFilename не существует,
        /// ничего не делаем
        /// если рисунок лежит в той же папке, что и программа,
        /// то заносим в переменную строку - только имя файла, без пути
        /// это делается для того чтобы можно было перенести папку с программой
        /// с диска на диск не меняя всех записей во всех файлах
        /// </summary>
        /// <param name="NewFileName"></param>
        /// <returns></returns>
        public bool ChangeIcon(string NewFileName)
        {
            // A missing file returns false and keeps the current icon.
            if (System.IO.File.Exists(NewFileName))
            {
                if (Path.GetFullPath(NewFileName) == System.Windows.Forms.Application.StartupPath)
                {
                    IconFilename = Path.GetFileName(NewFileName);
                }
                else
                {
                    IconFilename = NewFileName;
                }
                AssignAllDependentCoordinates();

                return true;
            }
            return false;
        }

        public void ReplaceInText(string oldText, string newText, bool ignoreCase)
        {
            // Rewrites the text through the Text setter, so wrapping applies again, then
            // recomputes the layout.
            Text = StringLayer.ReplaceText(Text, oldText, newText, ignoreCase);
            AssignAllDependentCoordinates();
        }

        public void ReplaceInComment(string oldText, string newText, bool ignoreCase)
        {
            Comment = StringLayer.ReplaceText(Comment, oldText, newText, ignoreCase);
            AssignAllDependentCoordinates();
        }
    }
}
