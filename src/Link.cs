using System;
using System.Drawing;
using System.Windows.Forms;

namespace Paper
{
	/// <summary>
	/// A line made to link nodes.
	/// </summary>
	internal class Link
	{
		/// <summary>
		/// The unique ID of the node this link begins from.
		/// </summary>
		public string FromNodeID;
		/// <summary>
		/// The unique ID of the node this link ends on.
		/// </summary>
		public string ToNodeID;
		/// <summary>
		/// Write here whatever text you want to describe this connection on the screen with this link.
		/// </summary>
		public string Text = string.Empty;
		/// <summary>
		/// The font for the link's text.
		/// </summary>
		public Font Font = Settings.DefaultLinkFont;
		/// <summary>
		/// True if link is selected, false otherwise.
		/// </summary>
		public bool IsSelected;
		/// <summary>
		/// Select area of link text.
		/// </summary>
		public float TextSelectX;
		public float TextSelectY;
		public float TextSelectWidth;
		public float TextSelectHeight;
		/// <summary>
		/// The color of the link's Text.
		/// </summary>
		public Color TextColor = Settings.DefaultFontColorForNewLink;
		/// <summary>
		/// Gets or sets the background color for the text of the link.
		/// </summary>
		public Color BackgroundColor = Settings.DefaultBackgroundColorForNewLink;
		/// <summary>
		/// If text on this link is very long you can make its drawing start further, bypassing other links. You say the coordinates here.
		/// </summary>
		public float TextX;
		/// <summary>
		/// If text on this link is very long you can make its drawing start further, bypassing other links. You say the coordinates here.
		/// </summary>
		public float TextY;
		/// <summary>
		/// Width of the link on the screen.
		/// </summary>
		protected int linkWidth = Settings.DefaultLinkWidth;

		/// <summary>
		/// Gets or sets the width of the link on the screen by pixels.
		/// </summary>
		public int LinkWidth
		{
			get { return linkWidth; }
			set
			{
				if (value < 1)
				{
					linkWidth = 5;
				}
				else
				{
					linkWidth = value;
				}
			}
		}

		/// <summary>
		/// Gets the pen for the link on the parent side by using its LinkWidth property.
		/// </summary>
		public Pen PenForLinkBegin
		{
			get
			{
				float penWidth = GetPenWidthByLinkWidth(LinkWidth);
				Color penColor = GetPenColorByLinkWidth(LinkWidth, Settings.ColorLinkBegin);
				return new Pen(penColor, penWidth);
			}
		}
		/// <summary>
		/// Gets the pen for the link on the child side by using its LinkWidth property.
		/// </summary>
		public System.Drawing.Pen PenForLinkEnd
		{
			get
			{
				float penWidth = GetPenWidthByLinkWidth(LinkWidth);
				Color penColor = GetPenColorByLinkWidth(LinkWidth, Settings.ColorLinkEnd);
				return new Pen(penColor, penWidth); 
			}
		}

		/// <summary>
		/// Gets the link arrow pen.
		/// </summary>
		public Pen PenForLinkArrow
		{
			get
			{
				float penWidth = GetPenWidthByLinkWidth(LinkWidth);
				int penColorAlpha = GetPenColorByLinkWidth(LinkWidth, Settings.ColorLinkEnd).A - 50;
				// Normalize alpha value.
				if (penColorAlpha < 10)
				{
					penColorAlpha = 10;
				}
				if (penColorAlpha > 120)
				{
					penColorAlpha = 120;
				}
				Color penColor = Color.FromArgb(penColorAlpha, Settings.ColorArrow);
				return new Pen(penColor, penWidth);
			}
		}

		/// <summary>
		/// Gets a pen for the link by using Settings.DefaultLinkWidth property. That value is used to create a new link when new node is created.
		/// </summary>
		public static Pen DefaultPenForLinkBegin
		{
			get
			{
				float width = GetPenWidthByLinkWidth(Settings.DefaultLinkWidth);
				Color color = GetPenColorByLinkWidth(Settings.DefaultLinkWidth, Settings.ColorLinkBegin);
				return new Pen(color, width);
			}
		}

		/// <summary>
		/// Gets a pen for the link by using Settings.DefaultLinkWidth property. That value is used to create a new link when new node is created.
		/// </summary>
		public static Pen DefaultPenForLinkEnd
		{
			get
			{
				float width = GetPenWidthByLinkWidth(Settings.DefaultLinkWidth);
				Color color = GetPenColorByLinkWidth(Settings.DefaultLinkWidth, Settings.ColorLinkEnd);
				return new Pen(color, width);
			}
		}

		/// <summary>
		/// Gets a pen for the link by using Settings.DefaultLinkWidth property. That value is used to create a new link when new node is created.
		/// </summary>
		public static Pen DefaultPenForLinkArrow
		{
			get
			{
				int alpha = GetPenColorByLinkWidth(Settings.DefaultLinkWidth, Settings.ColorLinkBegin).A - 50;
				if (alpha < 10)
				{
					alpha = 10;
				}
				return new Pen(Color.FromArgb(alpha, Settings.ColorArrow));
			}
		}

		/// <summary>
		/// Gets how much this pen should be by given link width.
		/// </summary>
		protected static float GetPenWidthByLinkWidth(int linkWidth)
		{
			float penWidth = 1f;
			if (linkWidth < 1) { linkWidth = 1; }
			if (linkWidth >= 25)
			{
				int tempWidth = linkWidth - 25;
				double k = 0.04;
				penWidth = (float)(1d + tempWidth * k);
			}
			return penWidth;
		}

		/// <summary>
		/// Gets color for the assigned link width.
		/// </summary>
		protected static Color GetPenColorByLinkWidth(int linkWidth, Color originalColor)
		{
			Color penColor = originalColor;
			// Normalize:
			if (linkWidth < 1) { linkWidth = 1; }
			if (linkWidth < 25) { penColor = Color.FromArgb(linkWidth * 10, originalColor); }
			return penColor;
		}

		/// <summary>
		/// Creates an instance of the link with default text.
		/// </summary>
		public Link(string fromNodeID, string toNodeID)
		{
			this.FromNodeID = fromNodeID;
			this.ToNodeID = toNodeID;
		}

		/// <summary>
		/// Creates an instance of the link with default font.
		/// </summary>
		public Link(string fromNodeId, string toNodeId, string text)
		{
			FromNodeID = fromNodeId;
			ToNodeID = toNodeId;
			Text = text;
		}

		/// <summary>
		/// Initializes the instance of the link.
		/// </summary>
		public Link(string fromNodeId, string toNodeId, string text, Font font, Color textColor)
		{
			FromNodeID = fromNodeId;
			ToNodeID = toNodeId;
			Text = text;
			Font = font;
			TextColor = textColor;
		}

		/// <summary>
		/// Creates an instance of the link.
		/// </summary>
		public Link(string fromNodeId, string toNodeId, string text, System.Drawing.Font font, System.Drawing.Color textColor, System.Drawing.Color backgroundColor)
		{
			FromNodeID = fromNodeId;
			ToNodeID = toNodeId;
			Text = text;
			Font = font;
			TextColor = textColor;
			BackgroundColor = backgroundColor;
		}

		/// <summary>
		/// Fully changes current text for this link and recalculates the text coordinates.
		/// </summary>
		public void ChangeText(string newText)
		{
			// Make sure new line sequence have a chance to get here:
			newText = newText.Replace("\\n", "\n");
			if (Text != newText)
			{
				Text = newText;
				// Recalculate the coordinates again:
				AssignAllDependentCoordinates();
			}
		}

		/// <summary>
		/// This procedure is for rebuilding calculated values of the current link and nodes to which it is depends on.
		/// </summary>
		public void AssignAllDependentCoordinates()
		{
			Node from = Paper.CurrentPieceOfPaper.GetNodeByID(FromNodeID);
			Node to = Paper.CurrentPieceOfPaper.GetNodeByID(ToNodeID);
			float originalX = from.X;
			float originalY = from.Y;
			float newX = to.X;
			float newY = to.Y;
			// Break line:
			float resX = originalX + Settings.LinkBreakCoef * (newX - originalX);
			float resY = originalY + Settings.LinkBreakCoef * (newY - originalY);
			System.Drawing.SizeF stringSize = GraphicScreen.MeasureStringNew(this.Text, Font);
			float addition = 0;
			if (Font.Size <= 12)
			{
				addition = GraphicScreen.MeasureStringNew("!", Font).Width;
			}
			else
			{
				addition = Font.Size * 0.5f;
			}
			TextX = resX + addition;
			TextY = resY - stringSize.Height * 0.5f;
			// Update selection area:
			TextSelectX = TextX - 2;
			TextSelectY = TextY - 2;
			TextSelectWidth = stringSize.Width + 2 * 2;
			TextSelectHeight = stringSize.Height + 2 * 2;
		}

		/// <summary>
		/// Changes the scale of the link. Returns true if the scale has successfully been changed.
		/// </summary>
		public bool ChangeScale(float Scale)
		{
			if (Scale <= 0) { return false; }
			Font = new Font(Font.FontFamily, Font.Size * Scale, Font.Style);
			AssignAllDependentCoordinates();
			return true;
		}
	}
}
