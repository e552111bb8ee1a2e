/*
 * Loads the BLUE skin and checks what is built from it: the background picture and outline, the
 * display with its icons, and a button for each action, whose clicks ActionTable records in
 * clicked. PressableButton replays a mouse click so each button's own handlers run. This lets the
 * tests follow how the callback mode buttons exclude one another and how the display filters,
 * shows messages and redraws. A missing skin, a broken skin and an unknown action must each raise
 * XmlSkinException.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using BelbeVo.Skin;
using Xunit;

namespace BelbeVo.Tests
{
	public class SkinTests
	{
		// the action table of MainForm_Load
		static readonly string[] Actions = { "dtmf", "number", "addressbook", "setting", "account", "help", "exit",
			"minimize", "url", "call", "hangup", "usehome", "usemobile", "usepc", "sms", "clear" };

		/// <summary>
		/// The mouse and click handlers are protected, so only a subclass can raise them; Press
		/// fires them in the order of a real click.
		/// </summary>
		class PressableButton : BelbeVo.Skin.Button
		{
			public PressableButton(XmlElement em, XmlSkin skin, Hashtable actions) : base(em, skin, actions) { }

			public void Press()
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
				OnClick(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The Act of each clicked button, in press order.
		/// </summary>
		ArrayList clicked = new ArrayList();

		Hashtable ActionTable()
		{
			Hashtable actions = new Hashtable();
			foreach (string act in Actions)
				actions[act] = new EventHandler(delegate(object sender, EventArgs e) { clicked.Add(((BelbeVo.Skin.Button)sender).Act); });
			return actions;
		}

		ArrayList Buttons(XmlSkin skin)
		{
			ArrayList buttons = new ArrayList();
			Hashtable actions = ActionTable();
			// The s prefix resolves through skin.nsmgr; only buttons under button-list are built.
			foreach (XmlElement node in skin.doc.SelectNodes("//s:skin/s:button-list/s:button", skin.nsmgr))
				buttons.Add(new PressableButton(node, skin, actions));
			return buttons;
		}

		[Fact]
		public void BlueHasBackgroundDisplayAndAButtonForEveryAction()
		{
			XmlSkin skin = new XmlSkin("BLUE", null);
			XmlElement background = (XmlElement)skin.doc.SelectSingleNode("//s:skin/s:background", skin.nsmgr);
			Assert.NotNull(skin.pictures[((XmlElement)background.SelectSingleNode("s:picture", skin.nsmgr)).GetAttribute("ref")]);
			// The background outline must span 200 by 360 from the origin.
			Assert.Equal(new RectangleF(0, 0, 200, 360), skin.getPath(background.SelectNodes("s:area/s:point", skin.nsmgr)).GetBounds());
			// An empty node list gives a null path.
			Assert.Null(skin.getPath(background.SelectNodes("s:nothing", skin.nsmgr)));

			Display display = new Display((XmlElement)skin.doc.SelectSingleNode("//s:skin/s:display", skin.nsmgr), skin);
			BelbeVo.Skin.Icon[] icons = { display.iAddress, display.iSetting, display.iSMS, display.iAccount,
				display.iHelp, display.iURL, display.iExit, display.iMinimize };
			foreach (BelbeVo.Skin.Icon icon in icons)
				Assert.True(icon != null && icon.Parent == display && icon.Image != null);

			string keys = "";
			foreach (PressableButton button in Buttons(skin))
			{
				button.Press();
				if (button.Act == "dtmf")
					keys += button.Data + " ";
			}
			foreach (string act in Actions)
				Assert.True(clicked.Contains(act), act);
			// Keys come in document order; one button carries 0+ as its data.
			Assert.Equal("1 2 3 4 5 6 7 8 9 * 0+ # ", keys);
		}

		[Fact]
		public void CallbackButtonsShareOneMutexGroup()
		{
			Hashtable mode = new Hashtable();
			PressableButton key = null;
			foreach (PressableButton button in Buttons(new XmlSkin("BLUE", null)))
			{
				if (button.Act.StartsWith("use"))
					mode[button.Act] = button;
				else if (button.Act == "dtmf")
					key = button;
			}
			Assert.True(((PressableButton)mode["usehome"]).Active);
			foreach (string pressed in new string[] { "usemobile", "usepc", "usehome" })
			{
				((PressableButton)mode[pressed]).Press();
				foreach (string act in mode.Keys)
					Assert.Equal(act == pressed, ((PressableButton)mode[act]).Active);
			}
			key.Press();
			// A dtmf key neither stays active nor clears the chosen mode.
			Assert.False(key.Active);
			Assert.True(((PressableButton)mode["usehome"]).Active);
		}

		Bitmap Shown(Display display)
		{
			Bitmap shown = new Bitmap(display.Width, display.Height);
			display.DrawToBitmap(shown, new Rectangle(0, 0, display.Width, display.Height));
			return shown;
		}

		bool Same(Bitmap a, Bitmap b)
		{
			// Compares pixel by pixel over a's size, so b must be at least as large; Shown makes
			// both the size of their display.
			for (int x = 0; x < a.Width; x++)
				for (int y = 0; y < a.Height; y++)
					if (a.GetPixel(x, y) != b.GetPixel(x, y))
						return false;
			return true;
		}

		[Fact]
		public void DisplayTakesNumberCharactersAndShowsMessagesUntilTheNextKey()
		{
			XmlSkin skin = new XmlSkin("BLUE", null);
			XmlElement node = (XmlElement)skin.doc.SelectSingleNode("//s:skin/s:display", skin.nsmgr);
			Display display = new Display(node, skin);
			// The characters ! ? tab and - are dropped; digits, letters, @ / : . # * + and space
			// are kept.
			foreach (char c in "0123456789@/:.#*+ !?\t-ab")
				display.addChar(c);
			Assert.Equal("0123456789@/:.#*+ ab", display.Number);
			display.BackStep();
			Assert.Equal("0123456789@/:.#*+ a", display.Number);

			Display typed = new Display(node, skin);
			typed.Number = "123";
			display.Number = "12";
			display.Message = "Busy";
			// While the message shows, the display differs from one that shows only the number.
			Assert.False(Same(Shown(typed), Shown(display)));
			display.addChar('3');
			Assert.Equal("123", display.Number);
			// The next key clears the message, so the drawing now matches the plain 123 display.
			Assert.True(Same(Shown(typed), Shown(display)));
			display.Clear();
			Assert.Equal("", display.Number);
		}

		[Fact]
		public void UnreadableSkinsAndUnknownActionsRaiseXmlSkinException()
		{
			Assert.Throws<XmlSkinException>(delegate { new XmlSkin("NOSUCH", null); });
			// Writes a file that is not a zip under Skins next to the binaries; finally removes it
			// so that later loads never meet it.
			string broken = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins/BROKEN.zip");
			File.WriteAllText(broken, "not a zip");
			try
			{
				Assert.Throws<XmlSkinException>(delegate { new XmlSkin("BROKEN", null); });
			}
			finally
			{
				File.Delete(broken);
			}

			XmlSkin skin = new XmlSkin("BLUE", null);
			XmlElement button = (XmlElement)skin.doc.SelectSingleNode("//s:button[s:action/@which='call']", skin.nsmgr);
			((XmlElement)button.SelectSingleNode("s:action", skin.nsmgr)).SetAttribute("which", "fly");
			XmlSkinException e = Assert.Throws<XmlSkinException>(delegate { new BelbeVo.Skin.Button(button, skin, ActionTable()); });
			Assert.Contains("'fly'", e.Message);
		}
	}
}
