/*
 * A small tool window where the user enters a receiver, a reply-to and a body. Send puts these
 * into an SMS and passes it, with the pin and password from the registry settings, to the shared
 * web-service handler, then shows the outcome in the status label.
 */
using System;
using System.Windows.Forms;
using BelbeVo.Entities;
using BelbeVo.Settings;

namespace BelbeVo.Forms.Messaging
{
	/// <summary>
	/// Sends an SMS through the calling service with the account's pin and password.
	/// </summary>
	public class frmSendSMS : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label receiverLabel;
		private System.Windows.Forms.TextBox receiverTextBox;
		private System.Windows.Forms.Label replyToLabel;
		private System.Windows.Forms.TextBox replyToTextBox;
		private System.Windows.Forms.Label bodyLabel;
		private System.Windows.Forms.TextBox bodyTextBox;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.Label status;
		private System.ComponentModel.Container components = null;

		public frmSendSMS()
		{
			// Creates and places the controls and hooks up the Send click. AcceptButton lets Enter
			// press Send.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		private void sendButton_Click(object sender, EventArgs e)
		{
			SMS sms = new SMS();
			sms.Reciever = receiverTextBox.Text;
			sms.Body = bodyTextBox.Text;
			sms.ReplyTo = replyToTextBox.Text;

			string message = string.Empty;
			// On success the status shows a fixed confirmation. Otherwise it shows whatever text
			// the handler left in message, which can stay empty.
			if (WebServiceHandler.GetInstance().SendSMS(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password, sms, ref message))
				message = "Message sent.";
			status.Text = message;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.receiverLabel = new System.Windows.Forms.Label();
			this.receiverTextBox = new System.Windows.Forms.TextBox();
			this.replyToLabel = new System.Windows.Forms.Label();
			this.replyToTextBox = new System.Windows.Forms.TextBox();
			this.bodyLabel = new System.Windows.Forms.Label();
			this.bodyTextBox = new System.Windows.Forms.TextBox();
			this.sendButton = new System.Windows.Forms.Button();
			this.status = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// receiverLabel
			// 
			this.receiverLabel.Location = new System.Drawing.Point(8, 11);
			this.receiverLabel.Name = "receiverLabel";
			this.receiverLabel.Size = new System.Drawing.Size(64, 16);
			this.receiverLabel.TabIndex = 0;
			this.receiverLabel.Text = "To:";
			// 
			// receiverTextBox
			// 
			this.receiverTextBox.Location = new System.Drawing.Point(80, 8);
			this.receiverTextBox.Name = "receiverTextBox";
			this.receiverTextBox.Size = new System.Drawing.Size(176, 20);
			this.receiverTextBox.TabIndex = 1;
			// 
			// replyToLabel
			// 
			this.replyToLabel.Location = new System.Drawing.Point(8, 39);
			this.replyToLabel.Name = "replyToLabel";
			this.replyToLabel.Size = new System.Drawing.Size(64, 16);
			this.replyToLabel.TabIndex = 2;
			this.replyToLabel.Text = "Reply to:";
			// 
			// replyToTextBox
			// 
			this.replyToTextBox.Location = new System.Drawing.Point(80, 36);
			this.replyToTextBox.Name = "replyToTextBox";
			this.replyToTextBox.Size = new System.Drawing.Size(176, 20);
			this.replyToTextBox.TabIndex = 3;
			// 
			// bodyLabel
			// 
			this.bodyLabel.Location = new System.Drawing.Point(8, 64);
			this.bodyLabel.Name = "bodyLabel";
			this.bodyLabel.Size = new System.Drawing.Size(64, 16);
			this.bodyLabel.TabIndex = 4;
			this.bodyLabel.Text = "Message:";
			// 
			// bodyTextBox
			// 
			this.bodyTextBox.Location = new System.Drawing.Point(8, 84);
			this.bodyTextBox.Multiline = true;
			this.bodyTextBox.Name = "bodyTextBox";
			this.bodyTextBox.Size = new System.Drawing.Size(248, 96);
			this.bodyTextBox.TabIndex = 5;
			// 
			// sendButton
			// 
			this.sendButton.Location = new System.Drawing.Point(184, 188);
			this.sendButton.Name = "sendButton";
			this.sendButton.Size = new System.Drawing.Size(72, 24);
			this.sendButton.TabIndex = 6;
			this.sendButton.Text = "Send";
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			// 
			// status
			// 
			this.status.Location = new System.Drawing.Point(8, 192);
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(172, 16);
			this.status.TabIndex = 7;
			// 
			// frmSendSMS
			// 
			this.AcceptButton = this.sendButton;
			this.ClientSize = new System.Drawing.Size(264, 220);
			this.Controls.Add(this.receiverLabel);
			this.Controls.Add(this.receiverTextBox);
			this.Controls.Add(this.replyToLabel);
			this.Controls.Add(this.replyToTextBox);
			this.Controls.Add(this.bodyLabel);
			this.Controls.Add(this.bodyTextBox);
			this.Controls.Add(this.sendButton);
			this.Controls.Add(this.status);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmSendSMS";
			this.Text = "Send SMS";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
