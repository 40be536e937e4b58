/*
 * Converts between the paper's XML format and PieceOfPaper objects. Loading parses a string or
 * file with external resource resolution turned off; GetPieceOfPaperFromXmlDoc then walks the
 * <node> children of the <paper> element, building Node and Link objects and adding each node's
 * problems to lastError. Saving goes the other way: GetNodesInXmlFromPaper writes the nodes of
 * Paper.CurrentPieceOfPaper, each with its outgoing links nested inside it, and SavePaperToFile
 * wraps that text in GlobalXmlHeader, a <paper> element carrying the origin, and GlobalXmlBottom.
 * The static XmlDoc and lastError are shared and overwritten by every file load.
 */
namespace Paper
{
	using System;
    using System.IO;
	using System.Xml;
    using System.Drawing;

	/// <summary>
	/// Summary description for XmlDataLayer.
	/// </summary>
	internal class XmlDataLayer
	{


		/// <summary>
		/// "шапка" любого хмл файла, который будет генерироваться в программе. Подробности в DTD файле.
		/// </summary> 
		public static string GlobalXmlHeader = 
		"<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n" +
		"\r\n" +
		"<!DOCTYPE paper [\r\n" +
		"\r\n" +
		"\t<!ELEMENT paper (node*)>\r\n" +
		"\t<!ATTLIST paper\r\n" +
		"\t\tx CDATA \"0\"\r\n" +
		"\t\ty CDATA \"0\"\r\n" +
		"\t>\r\n" +
		"\r\n" +
		"\t<!ELEMENT node (text,comment?,link*)>\r\n" +
		"\t<!ATTLIST node \r\n" +
		"\t\tid ID #REQUIRED\r\n" +
		"\t\tx CDATA #REQUIRED\r\n" +
		"\t\ty CDATA #REQUIRED\r\n" +
		"\t\ttext CDATA \"\"\r\n" +
		"\t\tfontsize CDATA \"\"\r\n" +
		"\t\tfontname CDATA \"\"\r\n" +
		"\t\tfontcolor CDATA \"\"\r\n" +
        "        fontcolorAlpha CDATA \"\"\r\n" +
        "        backgroundColor CDATA \"\"\r\n" +
        "        backgroundColorAlpha CDATA \"\"\r\n" +
		"\t\tbold CDATA \"\"\r\n" +
		"\t\tunderline CDATA \"\"\r\n" +
		"\t\titalic CDATA \"\"\r\n" +
		"\t\tstrikeout CDATA \"\"\r\n" +
		"\t\ticon CDATA \"\"\r\n" +
		"\t\tcomment CDATA \"\"\r\n" +
		"\t\tstatus CDATA \"\"\r\n" +
        "        shortcut CDATA \"\"\r\n" +
		"\t>\r\n" +
		"\r\n" +
		"\t<!ELEMENT text (#PCDATA)>\r\n" +
		"\t<!ELEMENT comment (#PCDATA)>\r\n" +
        "    <!ELEMENT shortcut (#PCDATA)>\r\n" +
		"\t<!ELEMENT link (text?)>\r\n" +
		"\t<!ATTLIST link\r\n" +
		"\t\tto IDREF #REQUIRED\r\n" +
        "        fontname CDATA \"\"\r\n" +
        "        fontsize CDATA \"\"\r\n" +
        "        fontcolor CDATA \"\"\r\n" +
        "        fontcolorAlpha CDATA \"\"\r\n" +
        "        backgroundColor CDATA \"\"\r\n" +
        "        backgroundColorAlpha CDATA \"\"\r\n" +      
        "        width CDATA \"\"\r\n" +
        "        bold CDATA \"\"\r\n" +
        "        underline CDATA \"\"\r\n" +
        "        italic CDATA \"\"\r\n" +
        "        strikeout CDATA \"\"\r\n" +
		"\t>\r\n" +
		"\t\r\n" +
		"]>\r\n" +
		"\r\n";
		
		/// <summary>
		/// Окончание ксмл файла Paper. 
		/// </summary>
		public const string GlobalXmlBottom = "\n</paper>";
        
        /// <summary>
        /// последнее сообщение об ошибке
        /// </summary>
        public static string lastError = "";

		/// <summary>
		/// xml документ
		/// </summary>
		public static XmlDocument XmlDoc;

		/// <summary>
		/// возвразает PieceOfPaper из хмл строки.
		/// данная функция используется для Drag'n'Drop классов, когда PieceOfPaper был сливается со строкой.
		/// </summary>
		public static PieceOfPaper GetNodesFromString(string StringSource)
		{
			XmlDocument Doc = new XmlDocument();
			// With a null resolver the parser fetches no external resources; the DTD written
			// inline in the header is still read.
			Doc.XmlResolver = null;
			try
			{
				// The drag-and-drop string holds only <node> elements, so it is wrapped in the
				// header, an opening <paper> tag and the closing bottom to form a whole document.
				Doc.LoadXml(GlobalXmlHeader + "<paper>" + StringSource + GlobalXmlBottom);
			}
			catch
			{
				// Any parse failure gives an empty piece instead of an exception, and lastError is
				// not touched here.
				return new PieceOfPaper();
			}
			return GetPieceOfPaperFromXmlDoc(Doc);
		}

		/// <summary>
		/// функции же производят затравку файла.
		/// </summary>
        public static PieceOfPaper GetNodesFromFile(string Filename)
        {
            PieceOfPaper result = new PieceOfPaper();
            XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            try
            {
                // Loading replaces the static XmlDoc, the same field GetZeroXYFromFile fills.
                XmlDoc.Load(Filename);
            }
            catch (Exception ex)
            {
                lastError = "Failed to open " + Filename + "\n" + ex.Message;
                return result;
            }
            // Cleared only after a successful load; GetPieceOfPaperFromXmlDoc appends node errors
            // with +=, so old text must be gone first.
            lastError = "";

            return GetPieceOfPaperFromXmlDoc(XmlDoc);
        }

        /// <summary>
        /// получает зеро индексы из файла
        /// </summary>
        public static int[] GetZeroXYFromFile(string Filename)
        {
            lastError = "";
            int[] result;
            // Two elements, {x, y}; on any failure they keep their default 0, so the caller gets
            // (0, 0) and has to look at lastError.
            result = new int[2];
            XmlDoc = new XmlDocument();
            XmlDoc.XmlResolver = null;
            try
            {
                XmlDoc.Load(Filename);
            }
            catch (Exception ex)
            {
                lastError = "Failed to open xml file : " + ex.Message;
                return result;
            }
            try
            {
                // A missing paper element or attribute, or a non-numeric value, is caught below;
                // if x converts and y fails, result[0] is already set and result[1] stays 0.
                result[0] = Convert.ToInt32(XmlDoc.GetElementsByTagName("paper")[0].Attributes["x"].Value);
                result[1] = Convert.ToInt32(XmlDoc.GetElementsByTagName("paper")[0].Attributes["y"].Value);
            }
            catch(Exception ex)
            {
                lastError = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// возвращает "путь к файлу": всё до последнего \ или / (под Mono диалоги дают пути с /)
        /// </summary>
        public static string GetFilePath(string Filename)
        {
            try
            {
                // Everything before the last slash or backslash, without it: "C:\docs\a.xml" gives
                // "C:\docs", "/home/u/a.xml" gives "/home/u". A bare name has no separator,
                // LastIndexOfAny returns -1, Substring throws and "" comes back.
                return Filename.Substring(0, Filename.LastIndexOfAny(new char[] { '\\', '/' }));
            }
            catch
            {
                return "";
            }
        }

		/// <summary>
		/// ксмл документ превращает в класс PieceOfPaper
		/// </summary>
		public static PieceOfPaper GetPieceOfPaperFromXmlDoc(XmlDocument XmlDoc) 
		{
			PieceOfPaper result = new PieceOfPaper();
			
			// Only direct children of the paper element are read; the name test ignores case, and
			// whitespace or comment children are skipped.
			foreach(XmlNode nwNode in XmlDoc.GetElementsByTagName("paper")[0].ChildNodes)
			{
				if (nwNode.Name.ToLower() == "node")
				{
					// нужно достать из ноды смысл.
					try
					{
						string text = "";
						string comment = "";
                        string shortcut = "";
                        try
                        {
                            // A missing shortcut attribute throws and is ignored; a <shortcut>
                            // child, which is what the writer emits, overrides this value below.
                            shortcut = nwNode.Attributes["shortcut"].Value;
                        }
                        catch { }

                        foreach (XmlNode childNode in nwNode.ChildNodes)
                        {
                            if (childNode.Name.ToLower() == "text")
                            {
                                text = childNode.InnerText;
                            }
                            else if (childNode.Name.ToLower() == "comment")
                            {
                                comment = childNode.InnerText;
                            }
                            else if (childNode.Name.ToLower() == "shortcut")
                            {
                                shortcut = childNode.InnerText;
                            }
                        }

                        // Each StringLayer helper is given a fallback value from Settings plus the
                        // element, and for colors the attribute name.
                        Font font = StringLayer.GetFontByXmlAttributes(Settings.DefaultFont, nwNode);
                        Color fontColor = StringLayer.GetColorFromXmlAttribute(Settings.DefaultFontColorForNewNode, nwNode, "fontcolor");
                        int fontColorAlpha = StringLayer.GetColorAlphaFromXmlAttribute(255, nwNode, "fontcolorAlpha");
                        // Alpha is applied only below 255: a fontcolorAlpha of "128" on #FF0000
                        // gives Color.FromArgb(128, 255, 0, 0), keeping the RGB.
                        if (fontColorAlpha < 255)
                        {
                            fontColor = Color.FromArgb(fontColorAlpha, fontColor);
                        }

                        Color backgroundColor = StringLayer.GetColorFromXmlAttribute(Settings.DefaultBackgroundColorForNewNode, nwNode, "backgroundColor");
                        int backgroundColorAlpha = StringLayer.GetColorAlphaFromXmlAttribute(255, nwNode, "backgroundColorAlpha");
                        if (backgroundColorAlpha < 255)
                        {
                            backgroundColor = Color.FromArgb(backgroundColorAlpha, backgroundColor);
                        }

                        // A missing id, x or y attribute, or a non-numeric x, y or status, throws
                        // here, and the catch below skips this node and records its id in
                        // lastError.
                        Node nd = new Node(
							nwNode.Attributes["id"].Value, 
							Convert.ToInt32(nwNode.Attributes["x"].Value), 
							Convert.ToInt32(nwNode.Attributes["y"].Value),
							text, 
                            font,
                            fontColor,
							nwNode.Attributes["icon"].Value,
							comment, 
							Convert.ToInt32(nwNode.Attributes["status"].Value),
                            shortcut,
                            backgroundColor);
                        // The node is added before its links are read, so a throw in a later link
                        // leaves the node in the result but loses that link and the ones after it.
                        result.AddNode(nd);
						if (nwNode.HasChildNodes)
						{
							foreach(XmlNode link in nwNode.ChildNodes)
							{
								if (link.Name.ToLower() == "link")
								{
                                    // create link object
									Link nwLink = new Link(nwNode.Attributes["id"].Value, link.Attributes["to"].Value);
                                    // The width is optional; a missing or non-numeric value leaves
                                    // the width the Link was created with.
                                    try
                                    {
                                        nwLink.LinkWidth = Convert.ToInt32(link.Attributes["width"].Value);
                                    }
                                    catch
                                    { }; // если не удалось получить инфу о ширины линка, оставляем дефолтное значение.

                                    Font linkFont = StringLayer.GetFontByXmlAttributes(Settings.DefaultLinkFont, link);
                                    // The font is assigned only when it differs from the one the
                                    // Link constructor set.
                                    if (nwLink.Font.Equals(linkFont) == false)
                                    {
                                        nwLink.Font = linkFont;
                                    }
                                    // Link text color follows the same fallback-and-alpha steps as
                                    // the node colors above.
                                    Color textColorForNewLink = StringLayer.GetColorFromXmlAttribute(Settings.DefaultFontColorForNewLink, link, "fontcolor");
                                    int linkColorAlpha = StringLayer.GetColorAlphaFromXmlAttribute(255, link, "fontcolorAlpha");
                                    if (linkColorAlpha < 255)
                                    {
                                        textColorForNewLink = Color.FromArgb(linkColorAlpha, textColorForNewLink);
                                    }
                                    if (nwLink.TextColor.Equals(textColorForNewLink) == false)
                                    {
                                        nwLink.TextColor = textColorForNewLink;
                                    }

                                    Color backgroundColorForNewLink = StringLayer.GetColorFromXmlAttribute(Settings.DefaultBackgroundColorForNewLink, link, "backgroundColor");
                                    int backgroundLinkColorAlpha = StringLayer.GetColorAlphaFromXmlAttribute(255, link, "backgroundColorAlpha");
                                    if (backgroundLinkColorAlpha < 255)
                                    {
                                        backgroundColorForNewLink = Color.FromArgb(backgroundLinkColorAlpha, backgroundColorForNewLink);
                                    }
                                    if (nwLink.BackgroundColor.Equals(backgroundColorForNewLink) == false)
                                    {
                                        nwLink.BackgroundColor = backgroundColorForNewLink;
                                    }


									// Only text children give the link's text; if several exist,
									// the last one wins.
									foreach(XmlNode linkChildNode in link.ChildNodes)
									{
										if (linkChildNode.Name.ToLower() == "text")
										{
											nwLink.Text = linkChildNode.InnerText;
										}
									}
									result.AddLink(nwLink);
								}
							}
						}
						// The Node constructor reports problems through LastError rather than
						// throwing; this turns them into an exception so they reach lastError,
						// though the node and its links are already in the result.
						if (nd.LastError.Length > 0)
						{
							throw new Exception(nd.LastError);
						}
					}
					catch(Exception e)
					{
                        // One line per failed node, with an empty id when the attribute is absent;
                        // the loop then goes on with the next node.
                        lastError += "Error in `" + (nwNode.Attributes["id"] == null ? "" : nwNode.Attributes["id"].Value) + "` node : " + e.Message + "\n";                            
					}
					// ошибка достачи из ХМЛ
				}
			}
			return result;
		}

		
		/// <summary>
		/// возвращает строку из всех Node в PieceOfPaper, на выходе XML формат
		/// </summary>
		public static string GetNodesInXmlFromPaper(bool onlySelectedNodes, bool copyAllImages)
		{
			// преобразовывает CurrentPieceOfPaper в xml строку
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Walks the slots up to CountOfNodes and skips null entries.
			for (int i = 0; i < Paper.CurrentPieceOfPaper.CountOfNodes; i++)
			{
				Node nd = Paper.CurrentPieceOfPaper.Nodes[i];
				if (nd != null)
				{
					if ((onlySelectedNodes == true && nd.IsSelected == true) || (onlySelectedNodes == false))
					{
						// создаем строку
						// для начала узнаем, нужно ли копировать файлы?

						string icoFilename = nd.IconFilename;
						// The folder of the current document, used to decide how icon paths are
						// stored.
						string paperPath = GetFilePath(Settings.CurrentFilename);
						// по умолчанию, все будет так, как было раньше
						if (copyAllImages == true)
						{
							string filePath = GetFilePath(icoFilename);	
							string filenameOnly = Path.GetFileName(icoFilename);
							// если файла нет рядом с документом, копируем
							try
							{
								// The icon is copied next to the document unless a file of that
								// name is already there; the target path is joined with a
								// backslash. Example: icon "D:\img\x.png" with document
								// "C:\docs\p.xml" is copied to "C:\docs\x.png".
								if (string.IsNullOrEmpty(filenameOnly) == false && File.Exists(paperPath + "\\" + filenameOnly) == false)
								{
									File.Copy(icoFilename, paperPath + "\\" + filenameOnly);
								}
								// Reached when the copy worked or was not needed, so the node
								// refers to the icon by its name alone, e.g. "x.png".
								icoFilename = filenameOnly;
							}
							catch { } // an icon that can't be copied keeps its own path
						}
						else
						{
							// для файлов из той же директории оставляем только имя
							if (paperPath == GetFilePath(icoFilename))
							{
								// Without copying, an icon in the document's own folder is stored
								// by name alone and any other keeps its full path.
								icoFilename = Path.GetFileName(icoFilename);
								// отрезаем 
							}
						}


						// ColorTranslator.ToHtml drops the alpha channel, so it is written in its
						// own fontcolorAlpha and backgroundColorAlpha attributes, which the reader
						// applies when below 255. The icon path is escaped with
						// SecurityElement.Escape because a file name may contain characters such
						// as & or quotes.
						sb.Append("<node id=\"" + nd.ID + "\"" +
							" fontsize=\"" + nd.TextFont.Size + "\"" +
							" fontname=\"" + nd.TextFont.Name + "\"" +
                            " fontcolor=\"" + System.Drawing.ColorTranslator.ToHtml(nd.TextColor) + "\"" +
                            " fontcolorAlpha=\"" + nd.TextColor.A + "\"" +
                            " backgroundColor=\"" + System.Drawing.ColorTranslator.ToHtml(nd.BackgroundColor) + "\"" +
                            " backgroundColorAlpha=\"" + nd.BackgroundColor.A + "\"" +
							" icon=\"" + System.Security.SecurityElement.Escape(icoFilename) + "\"" +
							" x=\"" + nd.X + "\"" +
							" y=\"" + nd.Y + "\"" +
							" status=\"" + nd.Status + "\""
							);
						// Booleans are written with bool.ToString, i.e. "True" or "False".
						sb.Append(" bold=\"" + nd.TextFont.Bold + "\"");
						sb.Append(" italic=\"" + nd.TextFont.Italic + "\"");
						sb.Append(" underline=\"" + nd.TextFont.Underline + "\"");
						sb.Append(" strikeout=\"" + nd.TextFont.Strikeout + "\"");
						// Text, comment and shortcut go into CDATA sections after passing through
						// StringLayer.GetStringForCdata.
						sb.Append(">"
							+ "\n\t<text><![CDATA[" + StringLayer.GetStringForCdata(nd.Text) + "]]></text>"
							+ "\n\t<comment><![CDATA[" + StringLayer.GetStringForCdata(nd.Comment) + "]]></comment>"
							+ "\n\t<shortcut><![CDATA[" + StringLayer.GetStringForCdata(nd.ShortcutTo) + "]]></shortcut>");

						// добавляем линки
						for (int j = 0; j < Paper.CurrentPieceOfPaper.CountOfLinks; j++)
						{
							// All links are scanned for each written node and those starting at it
							// are nested inside it; with onlySelectedNodes, a link whose target is
							// not selected is still written.
							Link lk = Paper.CurrentPieceOfPaper.Links[j];
							if (lk != null)
							{
								if (lk.FromNodeID == nd.ID)
								{
									sb.Append("\n\t");
									sb.Append("<link to=\"" + lk.ToNodeID + "\"");
                                    // Links store the font family name, while nodes store
                                    // TextFont.Name.
                                    sb.Append(string.Format(" fontname=\"{0}\"", lk.Font.FontFamily.Name ));
                                    sb.Append(string.Format(" fontsize=\"{0}\"", lk.Font.Size));
                                    sb.Append(string.Format(" width=\"{0}\"", lk.LinkWidth));
                                    sb.Append(string.Format(" bold=\"{0}\"", lk.Font.Bold));
                                    sb.Append(string.Format(" italic=\"{0}\"", lk.Font.Italic));
                                    sb.Append(string.Format(" underline=\"{0}\"", lk.Font.Underline));
                                    sb.Append(string.Format(" strikeout=\"{0}\"", lk.Font.Strikeout));
                                    // An empty link color is replaced by the default for new
                                    // links, which changes the Link object itself, not only the
                                    // output.
                                    if (lk.TextColor.Equals(System.Drawing.Color.Empty))
                                    {
                                        lk.TextColor = Settings.DefaultFontColorForNewLink;
                                    }
                                    sb.Append(string.Format(" fontcolor=\"{0}\"", System.Drawing.ColorTranslator.ToHtml(lk.TextColor)));
                                    sb.Append(string.Format(" fontcolorAlpha=\"{0}\"", lk.TextColor.A));
                                    sb.Append(string.Format(" backgroundColor=\"{0}\"", System.Drawing.ColorTranslator.ToHtml(lk.BackgroundColor)));
                                    sb.Append(string.Format(" backgroundColorAlpha=\"{0}\"", lk.BackgroundColor.A));               
                  
                                    sb.Append(" >");
									{
										// The text element is written for every link, even when
										// its text is empty.
										sb.Append("<text><![CDATA[" 
											+ StringLayer.GetStringForCdata(lk.Text) + "]]></text>");
									}
									sb.Append("</link>");
								}
							}
						}
						sb.Append("\n</node>"
							+ "\n\n"); // завершение ноды
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// сохраняет PieceOfPaper в файл.
		/// </summary>
		public static string SavePaperToFile(string filename, int zeroX, int zeroY, bool copyLocalAllImages)
		{
			// An empty string means success; otherwise the exception message is returned.
			string result = "";
			
			try
			{
				string XmlCode = "";

				XmlCode += XmlDataLayer.GlobalXmlHeader;
				// The origin is stored on the paper element, where GetZeroXYFromFile reads it
				// back.
				XmlCode += "<paper x=\"" + zeroX + "\" y=\"" + zeroY + "\" >";
				// Every node is written, not only selected ones.
				XmlCode += GetNodesInXmlFromPaper(false, copyLocalAllImages);
				XmlCode += XmlDataLayer.GlobalXmlBottom;

				// CreateText overwrites an existing file and writes UTF-8, matching the encoding
				// declared in the header.
				using (StreamWriter xmlFile = File.CreateText(filename))
				{
					xmlFile.Write(XmlCode);
					xmlFile.Close();
				}
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
			return result;
		}
	}
}
