/*
 * Shows a borderless, top-most popup in the bottom-right corner of the primary screen's working
 * area without taking activation, and hides it again when its timer fires. Each Show call replaces
 * both texts and restarts the timer, so only the latest notice stays up. Clicks on the title and
 * content labels are passed on as TitleClick and ContentClick, with the form as sender. The close
 * label hides the form first and then raises CloseClick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo
{
	/// <summary>
	/// A small borderless popup above the tray that shows a title and a content text for a while.
	/// </summary>
	public class TaskbarNotifier : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label contentLabel;
		private System.Windows.Forms.Label closeLabel;
		private System.Windows.Forms.Timer hideTimer;
		private System.ComponentModel.IContainer components;

		public event EventHandler TitleClick;
		public event EventHandler ContentClick;
		public event EventHandler CloseClick;

		public TaskbarNotifier()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the texts in the corner above the tray and hides after timeToStay milliseconds.
		/// </summary>
		public void Show(string title, string content, int timeToStay)
		{
			titleLabel.Text = title;
			contentLabel.Text = content;
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			// Example: with the 216x86 borderless size and a working area ending at 1920,1040, the
			// popup lands at 1694,944, ten pixels in from both edges.
			this.Location = new Point(area.Right - this.Width - 10, area.Bottom - this.Height - 10);

			// A new text restarts the time.
			hideTimer.Stop();
			hideTimer.Interval = timeToStay;
			hideTimer.Start();
			// Mono's Form.Show hands the keyboard focus to the shown form even without activation,
			// and nothing gives it back while the main form stays active; a disabled form can't take it.
			this.Enabled = false;
			this.Show();
			this.Enabled = true;
		}

		/// <summary>
		/// Returning true keeps the previously active window active when the popup appears.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void hideTimer_Tick(object sender, EventArgs e)
		{
			// Stopping here makes each Show a single timed display; otherwise the timer would keep
			// ticking after the form is hidden.
			hideTimer.Stop();
			this.Hide();
		}

		private void titleLabel_Click(object sender, EventArgs e)
		{
			if (TitleClick != null)
				TitleClick(this, e);
		}

		private void contentLabel_Click(object sender, EventArgs e)
		{
			if (ContentClick != null)
				ContentClick(this, e);
		}

		private void closeLabel_Click(object sender, EventArgs e)
		{
			hideTimer.Stop();
			this.Hide();
			if (CloseClick != null)
				CloseClick(this, e);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.titleLabel = new System.Windows.Forms.Label();
			this.contentLabel = new System.Windows.Forms.Label();
			this.closeLabel = new System.Windows.Forms.Label();
			this.hideTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.titleLabel.ForeColor = System.Drawing.Color.MidnightBlue;
			this.titleLabel.Location = new System.Drawing.Point(8, 6);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(180, 16);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Click += new System.EventHandler(this.titleLabel_Click);
			// 
			// contentLabel
			// 
			this.contentLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.contentLabel.ForeColor = System.Drawing.Color.MidnightBlue;
			this.contentLabel.Location = new System.Drawing.Point(8, 30);
			this.contentLabel.Name = "contentLabel";
			this.contentLabel.Size = new System.Drawing.Size(200, 48);
			this.contentLabel.TabIndex = 1;
			this.contentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.contentLabel.Click += new System.EventHandler(this.contentLabel_Click);
			// 
			// closeLabel
			// 
			this.closeLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.closeLabel.ForeColor = System.Drawing.Color.MidnightBlue;
			this.closeLabel.Location = new System.Drawing.Point(196, 4);
			this.closeLabel.Name = "closeLabel";
			this.closeLabel.Size = new System.Drawing.Size(16, 16);
			this.closeLabel.TabIndex = 2;
			this.closeLabel.Text = "x";
			this.closeLabel.Click += new System.EventHandler(this.closeLabel_Click);
			// 
			// hideTimer
			// 
			this.hideTimer.Tick += new System.EventHandler(this.hideTimer_Tick);
			// 
			// TaskbarNotifier
			// 
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(216, 86);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.contentLabel);
			this.Controls.Add(this.closeLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "TaskbarNotifier";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
