/*
 * Offers a download of the version named in the server manifest, runs it on a separate thread, and
 * reports progress, failure or completion through the three delegates. These act on controls and
 * so must run on the UI thread. Cancel signals the worker with eventStop and waits for
 * eventStopped before closing. A finished download is started as a process, and the whole
 * application then exits.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Settings;

namespace BelbeVo
{
	/// <summary>
	/// Tells of a new version and downloads it on the user's word.
	/// </summary>
	internal class frmNewVersion : System.Windows.Forms.Form
	{
		internal DelegateDownloadFailed delegateDownloadFailed;
		internal DelegateDownloadFinished delegateDownloadFinished;
		internal DelegateUpdateProgressBar delegateUpdateProgressBar;

		private MainForm form;
		private Thread downloader;
		private ManualResetEvent eventStop = new ManualResetEvent(false);
		private ManualResetEvent eventStopped = new ManualResetEvent(false);

		internal System.Windows.Forms.Label messageLabel;
		internal System.Windows.Forms.ProgressBar progressBar;
		internal System.Windows.Forms.Button downloadButton;
		internal System.Windows.Forms.Button cancelButton;

		public frmNewVersion(MainForm form, ServerManifest manifest)
		{
			InitializeComponent();
			this.form = form;
			this.delegateDownloadFailed = new DelegateDownloadFailed(this.downloadFailed);
			this.delegateDownloadFinished = new DelegateDownloadFinished(this.downloadFinished);
			this.delegateUpdateProgressBar = new DelegateUpdateProgressBar(this.updateProgressBar);
			messageLabel.Text = "Version " + manifest.AvailableVersion + " is available. Download it now?";
		}

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.downloadButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(12, 12);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(296, 40);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 56);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(296, 16);
			// 
			// downloadButton
			// 
			this.downloadButton.Location = new System.Drawing.Point(152, 84);
			this.downloadButton.Name = "downloadButton";
			this.downloadButton.Size = new System.Drawing.Size(75, 23);
			this.downloadButton.Text = "Download";
			this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(233, 84);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// frmNewVersion
			// 
			this.ClientSize = new System.Drawing.Size(320, 118);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.downloadButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "frmNewVersion";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New version";
			this.ResumeLayout(false);
		}

		private void downloadButton_Click(object sender, EventArgs e)
		{
			downloadButton.Enabled = false;
			messageLabel.Text = "Downloading...";
			// Clearing both events lets the user retry after a failure, when a previous run may
			// have left them set.
			eventStop.Reset();
			eventStopped.Reset();
			DownloadWorker worker = new DownloadWorker(this, eventStop, eventStopped);
			downloader = new Thread(new ThreadStart(worker.Run));
			downloader.Name = "Downloader";
			downloader.Start();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			if (downloader != null && downloader.IsAlive)
			{
				// The worker reports through Invoke, so keep the messages going while it stops.
				eventStop.Set();
				while (downloader.IsAlive && !eventStopped.WaitOne(50, false))
					Application.DoEvents();
			}
			Close();
		}

		private void updateProgressBar(int bytesRead, int streamLength)
		{
			// Example: 512000 of 2048000 bytes gives 25. The long product avoids overflowing int
			// once bytesRead passes about 21 million, and a zero or negative length leaves the bar
			// unchanged.
			if (streamLength > 0)
				progressBar.Value = Math.Min(100, (int)(100L * bytesRead / streamLength));
		}

		private void downloadFailed(string message)
		{
			messageLabel.Text = "Download failed: " + message;
			downloadButton.Enabled = true;
		}

		private void downloadFinished(string filePath)
		{
			progressBar.Value = 100;
			try
			{
				Process.Start(filePath);
			}
			catch (Exception ex)
			{
				messageLabel.Text = "Could not start " + filePath + ": " + ex.Message;
				// Returning keeps the dialog open, so the message stays visible and the
				// application does not exit.
				return;
			}
			Close();
			form.exitApplication();
		}
	}
}
