using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Read-only chat history. Appended words that match a registered link style are shown as links
	/// and raise Navigate when clicked; emoticon codes from IconCollection are shown as their images.
	/// The images are drawn over blank space left in the text, since the RichTextBox of Mono does not
	/// show embedded pictures.
	/// </summary>
	public class ChatRichTextBox : RichTextBox
	{
		/// <summary>
		/// A link type: its name, the pattern a whole word must match and the font it is shown in.
		/// </summary>
		public class ChatLinkStyle
		{
			internal string Type;
			internal Regex Pattern;
			internal Font Font;

			public ChatLinkStyle(string type, Regex pattern, Font font)
			{
				Type = type;
				Pattern = pattern;
				Font = font;
			}
		}

		private class PlacedIcon
		{
			internal int Index;
			internal Image Image;
		}

		private const int WM_PAINT = 0x000F;
		private static readonly Color LinkColor = Color.Blue;

		private ArrayList linkStyles = new ArrayList();
		private ArrayList icons = new ArrayList();
		private Hashtable iconCollection;
		private Color borderColor;

		public event LinkClickHandler Navigate;

		/// <summary>
		/// Hub addresses ("dchub") and web addresses ("url") are links from the start; the views add
		/// their own types and answer these two in their Navigate handlers.
		/// </summary>
		public ChatRichTextBox()
		{
			AddTypedLink(new ChatLinkStyle("dchub", new Regex(@"^dchub://\S+$", RegexOptions.IgnoreCase), null));
			AddTypedLink(new ChatLinkStyle("url", new Regex(@"^((https?|ftp)://|mailto:)\S+$", RegexOptions.IgnoreCase), null));
		}

		/// <summary>
		/// Emoticon images keyed by their code.
		/// </summary>
		public Hashtable IconCollection
		{
			get { return iconCollection; }
			set { iconCollection = value; }
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				BorderStyle = BorderStyle.FixedSingle;
			}
		}

		public void AddTypedLink(ChatLinkStyle style)
		{
			linkStyles.Insert(0, style);
		}

		/// <summary>
		/// Setting the text keeps the images of the part that stays when the new text is the end of
		/// the old one (the history is trimmed from its start).
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				string old = base.Text;
				base.Text = value;
				int cut = value != null && old.EndsWith(value, StringComparison.Ordinal) ? old.Length - value.Length : int.MaxValue;
				for (int i = icons.Count - 1; i >= 0; i--)
				{
					PlacedIcon icon = (PlacedIcon)icons[i];
					if (icon.Index < cut)
						icons.RemoveAt(i);
					else
						icon.Index -= cut;
				}
			}
		}

		public void AppendTimeStamp(string text)
		{
			Append(text, Font, SystemColors.GrayText);
		}

		public void AppendChatLine(string text)
		{
			foreach (Match word in Regex.Matches(text, @"\s+|\S+"))
			{
				ChatLinkStyle style = Char.IsWhiteSpace(word.Value[0]) ? null : FindStyle(word.Value);
				if (style != null)
					Append(word.Value, style.Font != null ? style.Font : new Font(Font, FontStyle.Underline), LinkColor);
				else
					AppendWithIcons(word.Value);
			}
			ScrollToCaret();
		}

		private ChatLinkStyle FindStyle(string word)
		{
			foreach (ChatLinkStyle style in linkStyles)
			{
				if (style.Pattern.IsMatch(word))
					return style;
			}
			return null;
		}

		private void AppendWithIcons(string text)
		{
			int start = 0;
			int i = 0;
			while (i < text.Length)
			{
				string code = FindCode(text, i);
				if (code == null)
				{
					i++;
					continue;
				}
				Append(text.Substring(start, i - start), Font, ForeColor);
				PlacedIcon icon = new PlacedIcon();
				icon.Index = TextLength;
				icon.Image = (Image)iconCollection[code];
				icons.Add(icon);
				Append(new string(' ', SpacesFor(icon.Image)), Font, ForeColor);
				i += code.Length;
				start = i;
			}
			Append(text.Substring(start), Font, ForeColor);
		}

		/// <summary>
		/// The longest emoticon code that starts at index, or null.
		/// </summary>
		private string FindCode(string text, int index)
		{
			string found = null;
			if (iconCollection == null)
				return null;
			foreach (string code in iconCollection.Keys)
			{
				if (code.Length > 0 && string.CompareOrdinal(text, index, code, 0, code.Length) == 0 && (found == null || code.Length > found.Length))
					found = code;
			}
			return found;
		}

		/// <summary>
		/// An image is drawn no taller than a line.
		/// </summary>
		private Size DrawnSize(Image image)
		{
			int height = Math.Min(image.Height, Font.Height);
			return new Size(image.Width * height / image.Height, height);
		}

		private int SpacesFor(Image image)
		{
			int space = TextRenderer.MeasureText("x x", Font).Width - TextRenderer.MeasureText("xx", Font).Width;
			return Math.Max(1, (DrawnSize(image).Width + space - 1) / Math.Max(1, space));
		}

		private void Append(string text, Font font, Color color)
		{
			if (text.Length == 0)
				return;
			int start = TextLength;
			AppendText(text);
			Select(start, TextLength - start);
			SelectionFont = font;
			SelectionColor = color;
			Select(TextLength, 0);
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == WM_PAINT && icons.Count > 0)
			{
				using (Graphics g = CreateGraphics())
				{
					foreach (PlacedIcon icon in icons)
					{
						Point at = GetPositionFromCharIndex(icon.Index);
						Size size = DrawnSize(icon.Image);
						if (at.Y > -size.Height && at.Y < ClientSize.Height)
							g.DrawImage(icon.Image, new Rectangle(at, size));
					}
				}
			}
		}

		/// <summary>
		/// A click on a word that matches a link style raises Navigate with the style's type and the
		/// word.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button != MouseButtons.Left || SelectionLength > 0 || Navigate == null)
				return;
			string text = Text;
			int index = GetCharIndexFromPosition(e.Location);
			if (index < 0 || index >= text.Length || Char.IsWhiteSpace(text[index]))
				return;
			int start = index;
			while (start > 0 && !Char.IsWhiteSpace(text[start - 1]))
				start--;
			int end = index;
			while (end < text.Length && !Char.IsWhiteSpace(text[end]))
				end++;
			string word = text.Substring(start, end - start);
			ChatLinkStyle style = FindStyle(word);
			if (style != null)
				Navigate(this, style.Type, word);
		}
	}
}
