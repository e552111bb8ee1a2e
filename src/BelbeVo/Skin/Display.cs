/*
 * Draws the phone's text panel over a skin background. It shows the dialled number or a message,
 * the balance and the call state, each in its own rectangle, font and colour read from the skin
 * XML. The constructor also places the skin's named icons as child controls and exposes them
 * through the i-prefixed properties. Setters and editing methods change one string and invalidate
 * only the rectangle it is drawn in. OnPaint then draws all three areas, and a non-empty message
 * hides the number.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;

namespace BelbeVo.Skin
{
	public class Display : Label
	{	
		private Brush messageBrush;
		private Font messageFont;
		private Rectangle messageArea;

		private Brush balanceBrush;
		private Font balanceFont;
		private Rectangle balanceArea;

		private Brush callStateBrush;
		private Font callStateFont;
		private Rectangle callStateArea;

		private Image imgBackground;

		private Icon iconAddressBook, iconSetting, iconSMS, iconAccount, iconHelp, iconURL, iconExit, iconMinimize;

        public Icon iAddress { get { return iconAddressBook; } }
        public Icon iSetting { get { return iconSetting; } }
        public Icon iSMS { get { return iconSMS; } }
        public Icon iAccount { get { return iconAccount; } }
        public Icon iHelp { get { return iconHelp; } }
        public Icon iURL { get { return iconURL; } }
        public Icon iExit { get { return iconExit; } }
        public Icon iMinimize { get { return iconMinimize; } }

		public Display(XmlElement em, XmlSkin skin)
		{
			// All four strings start empty, so OnPaint can read message.Length before any setter
			// runs.
			number = message = saldo = callState = string.Empty;

			XmlElement position = (XmlElement)em.SelectSingleNode("s:position/s:point", skin.nsmgr);
			Location = new Point(Int32.Parse(position.GetAttribute("x")), Int32.Parse(position.GetAttribute("y")));
			XmlElement size = (XmlElement)em.SelectSingleNode("s:size", skin.nsmgr);
			Size = new Size(Int32.Parse(size.GetAttribute("width")), Int32.Parse(size.GetAttribute("height")));

			XmlElement picture = (XmlElement)em.SelectSingleNode("s:picture", skin.nsmgr);
			if (picture != null)
			{
				imgBackground = (Bitmap)skin.pictures[picture.GetAttribute("ref")];
				BackgroundImage = imgBackground;
			}

			// the areas of the number or message, the balance and the callback mode
			foreach (XmlElement el in em.SelectNodes("s:text", skin.nsmgr))
			{
				// Each text element needs x, y, width, height, font, size, style and color. A size
				// such as 9.5 parses with the invariant culture in any locale. style names
				// FontStyle members, such as Bold or Bold, Italic, and color takes an HTML form
				// such as #000080.
				Rectangle area = new Rectangle(Int32.Parse(el.GetAttribute("x")), Int32.Parse(el.GetAttribute("y")),
					Int32.Parse(el.GetAttribute("width")), Int32.Parse(el.GetAttribute("height")));
				Font font = new Font(el.GetAttribute("font"), Single.Parse(el.GetAttribute("size"), CultureInfo.InvariantCulture),
					(FontStyle)Enum.Parse(typeof(FontStyle), el.GetAttribute("style")));
				Brush brush = new SolidBrush(ColorTranslator.FromHtml(el.GetAttribute("color")));
				// A repeated which replaces the earlier area, and an unknown one stops the whole
				// skin with XmlSkinException. An area that is never given stays an empty rectangle
				// with no font or brush.
				switch (el.GetAttribute("which"))
				{
					case "message":
						messageArea = area; messageFont = font; messageBrush = brush;
						break;
					case "balance":
						balanceArea = area; balanceFont = font; balanceBrush = brush;
						break;
					case "callstate":
						callStateArea = area; callStateFont = font; callStateBrush = brush;
						break;
					default:
						throw new XmlSkinException("Display with an unknown text area '" + el.GetAttribute("which") + "'");
				}
			}

			foreach (XmlElement el in em.SelectNodes("s:icon", skin.nsmgr))
			{
				position = (XmlElement)el.SelectSingleNode("s:position/s:point", skin.nsmgr);
				picture = (XmlElement)el.SelectSingleNode("s:picture", skin.nsmgr);
				// Every icon element needs a position and a picture reference. Its which chooses
				// the property that exposes it, and an unknown name throws.
				Icon icon = new Icon((Bitmap)skin.pictures[picture.GetAttribute("ref")],
					new Point(Int32.Parse(position.GetAttribute("x")), Int32.Parse(position.GetAttribute("y"))));
				switch (el.GetAttribute("which"))
				{
					case "addressbook": iconAddressBook = icon; break;
					case "setting": iconSetting = icon; break;
					case "sms": iconSMS = icon; break;
					case "account": iconAccount = icon; break;
					case "help": iconHelp = icon; break;
					case "url": iconURL = icon; break;
					case "exit": iconExit = icon; break;
					case "minimize": iconMinimize = icon; break;
					default:
						throw new XmlSkinException("Display with an unknown icon '" + el.GetAttribute("which") + "'");
				}
				Controls.Add(icon);
			}
		}

		/// <summary>
		/// Removes the last character, so 1234 becomes 123. On an empty number only the message is
		/// cleared, which brings the number back into view.
		/// </summary>
		public void BackStep()
		{
			if(number.Length > 0)
			{
				number = number.Substring(0, number.Length - 1);
			}
			message = string.Empty;
			Invalidate(messageArea);
		}

		public void Clear()
		{
			number = string.Empty;
            this.message = string.Empty;
            Invalidate(messageArea);
        }

		private string callState;
		/// <summary>
		/// Write-only; the value is stored with a Calling from: prefix, so assigning X draws
		/// Calling from: X.
		/// </summary>
		public string CallState
		{	
			set
			{
                this.callState = "Calling from: " + value;
                Invalidate(this.callStateArea);
			}
		}

		private string saldo;
        public string Saldo
        {
            set
            {
                this.saldo = value;
                Invalidate(this.balanceArea);
            }
        }

		private string number;
        public string Number
		{
			get { return number; }
            // Replacing the number also clears any message, so OnPaint shows the new number.
            set
            {   
                this.screensaverReset();
                this.message = string.Empty;
                number = value;
                Invalidate(messageArea);
            }
		}

		public void addChar(char input)
		{
			screensaverReset();
			// Accepts letters, digits and the characters @ / : . # * + and space; any other key is
			// ignored without a repaint.
			if(Char.IsLetterOrDigit(input) || "@/:.#*+ ".IndexOf(input) > -1 )
			{
				message = string.Empty;
				number += input;
				Invalidate(messageArea);
			}
		}

		private string message;
        public string Message
        {
            set
            {
                this.message = value;
                Invalidate(this.messageArea);
            }
        }

		private void screensaverReset()
		{ 
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // A set message takes the number's area; clearing it shows the number again, which is
            // why every number edit empties the message.
            if (this.message.Length > 0)
                g.DrawString(message, messageFont, messageBrush, messageArea);
            else
                g.DrawString(number, messageFont, messageBrush, messageArea);
		
			g.DrawString(saldo, balanceFont, balanceBrush, balanceArea);
			g.DrawString(callState, callStateFont, callStateBrush, callStateArea);
		}
		
		
		private void startScreensaver(Object sender, System.EventArgs e)
		{
		}
	}
}
