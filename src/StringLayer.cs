/*
 * Static helpers that read fonts, colors and alpha values from XML attributes, shorten file paths
 * and URIs for display, word-wrap text, convert encodings, strip CDATA markers, parse doubles
 * written with either decimal separator, and replace text without regard to case. Most methods
 * catch parse failures and return a default or their input unchanged instead of throwing. The
 * XmlNode font overload only collects raw attribute strings; the string overload does all the
 * parsing. No state is shared between calls.
 */
namespace Paper {
    using System;
    using System.Text;
    using System.Drawing;
    using System.IO;
using System.Xml;

    /// <summary>
    /// Contains helpfull string functions
    /// </summary>
    public static class StringLayer {
		/// <summary>
		/// A missing attribute makes .Value throw, which is caught and leaves the empty string,
		/// meaning "use the default font's setting".
		/// </summary>
		public static Font GetFontByXmlAttributes (Font defaultFont, XmlNode xmlNode) {
			string fontName = string.Empty;
			string fontSize = string.Empty;
			string fontIsBold = string.Empty;
			string fontIsUnderline = string.Empty;
            string fontIsItalic = string.Empty;
            string fontIsStrikeout = string.Empty;

			try { fontName = xmlNode.Attributes["fontname"].Value; } catch {}
			try { fontSize = xmlNode.Attributes["fontsize"].Value; } catch {}
			try { fontIsBold = xmlNode.Attributes["bold"].Value; } catch {}
			try { fontIsItalic = xmlNode.Attributes["italic"].Value; } catch {}
			try { fontIsUnderline = xmlNode.Attributes["underline"].Value; } catch {}
			try { fontIsStrikeout = xmlNode.Attributes["strikeout"].Value; } catch {}
			
			return GetFontByXmlAttributes (defaultFont, fontName, fontSize, fontIsBold, fontIsUnderline, fontIsItalic, fontIsStrikeout);
		}

		public static Font GetFontByXmlAttributes (Font defaultFont, string fontName, string fontSize, string fontIsBold, string fontIsUnderline, string fontIsItalic, string fontIsStrikeout) {
			float pointSize = defaultFont.Size;
			// Convert.ToSingle parses with the current culture; an empty or unparsable size keeps
			// the default size, and anything below 1 is raised to 1, so "0.5" gives 1.
			try { pointSize = Convert.ToSingle (fontSize); } catch {}
			if (pointSize<1) pointSize = 1;
			
			if (fontName.Length == 0) fontName = defaultFont.FontFamily.Name;
			
			FontStyle fontStyle = FontStyle.Regular;
			bool isBold = defaultFont.Bold;
			// Each style flag is set by "1" or "true" and cleared by "0" or "false", in any case;
			// any other text, such as "yes", keeps the default font's flag.
			if (fontIsBold.Length>0) {
				if (fontIsBold=="1" || fontIsBold.ToLower()=="true") isBold = true;
				else if (fontIsBold=="0" || fontIsBold.ToLower()=="false") isBold = false;
			}
			if (isBold) fontStyle |= FontStyle.Bold;

			bool isItalic = defaultFont.Italic;
			if (fontIsItalic.Length>0) {
				if (fontIsItalic=="1" || fontIsItalic.ToLower()=="true") isItalic = true;
				else if (fontIsItalic=="0" || fontIsItalic.ToLower()=="false") isItalic = false;
			}
			if (isItalic) fontStyle |= FontStyle.Italic;

			bool isUnderline = defaultFont.Underline;
			if (fontIsUnderline.Length>0) {
				if (fontIsUnderline=="1" || fontIsUnderline.ToLower()=="true") isUnderline = true;
				else if (fontIsUnderline=="0" || fontIsUnderline.ToLower()=="false") isUnderline = false;
			}
			if (isUnderline) fontStyle |= FontStyle.Underline;
			
			bool isStrikeout = defaultFont.Strikeout;
			if (fontIsStrikeout.Length>0) {
				if (fontIsStrikeout=="1" || fontIsStrikeout.ToLower()=="true") isStrikeout = true;
				else if (fontIsStrikeout=="0" || fontIsStrikeout.ToLower()=="false") isStrikeout = false;
			}
			if (isStrikeout) fontStyle |= FontStyle.Strikeout;

			// Returns a new Font, which the caller owns and should dispose.
			return new Font (fontName, pointSize, fontStyle);
		}

		public static Color GetColorFromXmlAttribute (Color defaultColor, XmlNode xmlNode, string attributeName) {
			try { 
				// A missing attribute throws and is caught, and so is a value FromHtml can't
				// parse; both return defaultColor.
				return ColorTranslator.FromHtml (xmlNode.Attributes[attributeName].Value);
			} catch {}
			return defaultColor;
		}

		public static int GetColorAlphaFromXmlAttribute (int defaultValue, XmlNode xmlNode, string attributeName) {
			try {
				// The value is clamped to 0..255, so "300" gives 255 and "-5" gives 0; non-integer
				// text falls back to defaultValue.
				int i = Convert.ToInt32 (xmlNode.Attributes[attributeName].Value);
				if (i>255) i = 255;
				if (i<0) i = 0;
				return i;
			} catch {}
			return defaultValue;
		}

		public static Color GetColorFromString (Color defaultColor, string stringColor) {
			try { 
				return ColorTranslator.FromHtml (stringColor);
			} catch {}
			return defaultColor;
		}

		public static string GetShortenFilename (string filenameWithPath, int maxChars) {
			// ie. shortens "c:\abc\de\very_long_name.exe" to "c:\abc\..\very_long_name.exe"
			
			if (filenameWithPath.Length == 0) return string.Empty;
			// Zero or a negative maxChars means no limit.
			if (maxChars <= 0) return filenameWithPath;
			
			try {
				string visibleFilename = string.Empty;
				// An invalid path makes FileInfo throw; the catch below then returns the input
				// unchanged.
				FileInfo fileInfo = new FileInfo (filenameWithPath);
				int newFilenameLength = fileInfo.Name.Length; 
				bool hasColon = false;
				bool canCheckForDoubleSlash = false;
				int pathLength = 0;
				
				string directory = fileInfo.DirectoryName;
				
				// 'c'  ':'  '\'  'a'  'b'  'c' 
				//   0    1    2    3    4    5
				for (int i=0; i<directory.Length; i++) {
					// The running length starts at the file name's length and grows by one per
					// directory character; pathLength counts non-separator characters after the
					// drive colon, so a path without a colon is never shortened.
					char character = directory[i];
					visibleFilename += character;
					newFilenameLength++;
					if (character == ':') hasColon = true;
					// don't use Path.DirectorySeparatorChar, always check for both methods, to make this routine usable accross platforms
					else if (hasColon) {
						if (!(character=='\\' || character=='/')) pathLength++;
						
						if (pathLength >= 3) canCheckForDoubleSlash = true;
					}

					// -3, to leave space for 3 dots, will change '\' we are currently at
					if (newFilenameLength >= (maxChars-3)) {
						// A cut happens only at a separator, after at least 3 path characters,
						// once the length reaches maxChars-3. Trace for
						// "c:\abc\de\very_long_name.exe" with maxChars 20: the length starts at
						// 18, reaches 24 at the second 'c', and is 25 at the following '\', giving
						// "c:\abc\..\very_long_name.exe".
						if (canCheckForDoubleSlash && (character=='\\' || character=='/')) {
							if (newFilenameLength < filenameWithPath.Length) return visibleFilename + "..\\" + fileInfo.Name;
							else return filenameWithPath;
						}
					}
				}
			} catch {}
			// means filename is shorter than maxlength, or input filename is in a wrong format
			return filenameWithPath;
		}

		public static string GetShortenUri (string uri, int maxChars) {
			StringBuilder sbVisibleUri = new StringBuilder ();
			int originalLength = uri.Length;
			
			try {	// protocol
				int indexOfFirst = uri.IndexOf ("://");
				sbVisibleUri.Append (uri.Substring (0, indexOfFirst+3));
				uri = uri.Substring (indexOfFirst+3);
			} catch {}

			try {	// domain
				// Without a slash, IndexOf returns -1, so nothing is appended and uri stays whole.
				int indexOfFirst = uri.IndexOf ("/");
				sbVisibleUri.Append (uri.Substring (0, indexOfFirst+1));
				uri = uri.Substring (indexOfFirst+1);
			} catch {}

			if (sbVisibleUri.Length < maxChars)	 
				for (int i=0; i<uri.Length && sbVisibleUri.Length < maxChars; i++)	sbVisibleUri.Append (uri[i]);
			if (sbVisibleUri.Length < originalLength) sbVisibleUri.Append ("...");
			return sbVisibleUri.ToString ();
		}

				
		/// <summary>
		/// Warps the text into new lines.
		/// </summary>
		/// <param name="maxCharsLength">Max chars in one line</param>
		/// <param name="text">Text for warping</param>
		/// <param name="clearNewLineBeforeStart">Turn all the existing new lines into spaces before start to process</param>
		/// <returns></returns>
		public static string GetStringWithWordWrap (int maxCharsLength, string text, bool clearNewLineBeforeStart) {
			// " \n" is replaced first so that a space already before a newline isn't doubled.
			if (clearNewLineBeforeStart) text = text.Replace (" \n", " ").Replace ("\n", " ");
			return GetStringWithWordWrap (maxCharsLength, text);
		}

		/// <summary>
		/// Warps the text into new lines.
		/// </summary>
		/// <param name="maxCharsLength">Max chars in one line</param>
		/// <param name="text">Text for warping</param>
		/// <returns></returns>
		public static string GetStringWithWordWrap (int maxCharsLength, string text) {
			if (maxCharsLength < 1) return text;
			if (text.Length < maxCharsLength) return text;
			// Text with no spaces or newlines can't be broken, so it is returned as is.
			if (!text.Contains ("\n") && !text.Contains (" ")) return text;
			
			string[] paragraphs = text.Split ("\n".ToCharArray ());
			string s = "";
			foreach (string paragraph in paragraphs) {
				// Paragraphs that already fit are kept whole.
				if (paragraph.Length <= maxCharsLength) {
					s = s + paragraph + "\n";
					continue;
				}
				string[] words = paragraph.Split (" ".ToCharArray ());
				int lineCharsAdded = 0;
				foreach (string w in words) {
					// A word joins the line only while count plus its length stays strictly below
					// the maximum, with each word counted with its trailing space. With max 10,
					// "aaaa bbbb cc": aaaa brings the count to 5, bbbb to 10, and cc (10+2) starts
					// a new line. Longer words aren't split.
					if (lineCharsAdded + w.Length < maxCharsLength) {
						s = s + w + " ";
						lineCharsAdded = lineCharsAdded + w.Length + 1;
					} else {
						s += "\n";
						s = s + w + " ";
						lineCharsAdded = w.Length + 1;
					}
				}
				s += "\n";
			} 
			// Trimming removes a leading newline, which is added when the first word alone is too
			// long, and the final newline and space; spaces ending inner lines stay.
			s = s.TrimStart ();
			s = s.TrimEnd ();
			return s;
		}

		public static string EncodingConvert (Encoding encodingFrom, Encoding encodingTo, string line) {
			// Characters the target encoding can't represent are handled by that encoding's
			// fallback during Convert.
			byte[] bytess = encodingFrom.GetBytes (line); 
			byte[] bytess2 = Encoding.Convert (encodingFrom, encodingTo, bytess); 
			char[] chars = new char[encodingTo.GetCharCount (bytess2, 0, bytess2.Length)]; 
			encodingTo.GetChars (bytess2, 0, bytess2.Length, chars, 0); 
			string transformedString = new string (chars); 
			return transformedString;
		}
		
		public static string GetStringForCdata (string line) {
			// Strings of two or fewer characters are returned unchanged; the markers are removed
			// wherever they appear, not only at the ends.
			if (line.Length > 2) {
				line = line.Replace ("<![CDATA[", "");
				line = line.Replace ("]]>", "");
			}
			return line;
		}

		/// <summary>
		/// Converts string value to Double value. If dot and comma are used to special using.
		/// ie "0,23" to 0.23 or "0.23" to 0.23.
		/// </summary>
		public static double GetDouble (string stringValue) {
			// Parses twice, first as written in the current culture and then with '.' and ','
			// swapped, and returns the smaller absolute value. Under a culture with a ',' decimal
			// separator, "0.23" first reads as 23 (dot taken as group separator) and then as 0.23,
			// so 0.23 is returned.
			double? returnedValueA = null;
			try {
				returnedValueA = Convert.ToDouble (stringValue);
			} catch {}
			
			double? returnedValueB = null;
			try {
				// Only dots are swapped when both are present, so "1,234.5" becomes "1,234,5".
				if (stringValue.Contains (".")) stringValue = stringValue.Replace (".", ",");
				else if (stringValue.Contains (",")) stringValue = stringValue.Replace (",", ".");
			
				returnedValueB = Convert.ToDouble (stringValue);
			} catch {}
			
			
			if (!returnedValueA.HasValue && !returnedValueB.HasValue) {
				// The message shows the string after the separator swap.
				throw new Exception ("Failed to get double from string `" + stringValue + "`.");
			}
			
			if (!returnedValueA.HasValue) return returnedValueB.Value;
			if (!returnedValueB.HasValue) return returnedValueA.Value;
			
			// return the value smaller in size
			if (Math.Abs(returnedValueA.Value) < Math.Abs(returnedValueB.Value)) return returnedValueA.Value;
			return returnedValueB.Value;
		}
		
		public static string ReplaceText (string line, string oldText, string newText, bool ignoreCase) {
			if (!ignoreCase) return line.Replace (oldText, newText);
			StringBuilder sb = new StringBuilder ();
			for (int i=0; i<line.Length; i++) {
				// Matches are found left to right on lowercased text and don't overlap: ("aAa",
				// "aa", "x") gives "xa". An empty oldText copies the line unchanged.
				if (oldText.Length > 0 && line.Length - i >= oldText.Length && line.Substring (i, oldText.Length).ToLower () == oldText.ToLower ()) {
					sb.Append (newText);
					i = i + oldText.Length - 1;
				} else sb.Append (line[i]);
			}
			return sb.ToString ();
		}
    }
}
