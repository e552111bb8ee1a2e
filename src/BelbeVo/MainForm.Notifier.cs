using System;

namespace BelbeVo
{
	/// <summary>
	/// The part of the main form that pops up the taskbar notifier.
	/// </summary>
	internal partial class MainForm
	{
		/// <summary>
		/// Shows the text in the notifier, created once with the three click handlers.
		/// </summary>
		private void showTaskbarNotifier(string content)
		{
			if (taskbarNotifier == null)
			{
				taskbarNotifier = new TaskbarNotifier();
				taskbarNotifier.TitleClick += new EventHandler(this.TitleClick);
				taskbarNotifier.ContentClick += new EventHandler(this.ContentClick);
				taskbarNotifier.CloseClick += new EventHandler(this.CloseClick);
			}
			taskbarNotifier.Show("EltaRex", content, 5000);
		}
	}
}
