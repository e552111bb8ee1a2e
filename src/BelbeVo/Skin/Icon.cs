using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Skin
{
	/// <summary>
	/// A clickable picture on the display (address book, settings, exit ...).
	/// </summary>
	public class Icon : PictureBox
	{
		public Icon(Image picture, Point location)
		{
			Image = picture;
			Location = location;
			Size = picture != null ? picture.Size : new Size(10, 10);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}
	}
}
