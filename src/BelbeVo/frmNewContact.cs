/*
 * Collects four text fields in a fixed dialog. OK, which is also the accept button, calls the
 * virtual save, and the OK and Cancel DialogResult values close the dialog when it is shown
 * modally. The second constructor pre-fills the fields from a contact, which frmUpdateContact
 * uses.
 */
using System;
using System.Windows.Forms;
using BelbeVo.Entities;

namespace BelbeVo
{
	/// <summary>
	/// Dialog for a new contact: name, landline, mobile and IP number. OK raises addContact.
	/// </summary>
	public class frmNewContact : Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.Label landlineLabel;
		private System.Windows.Forms.Label mobileLabel;
		private System.Windows.Forms.Label ipLabel;
		/// <summary>
		/// Protected so that a subclass's save override can read the entered values.
		/// </summary>
		protected System.Windows.Forms.TextBox nameTextBox;
		protected System.Windows.Forms.TextBox landlineTextBox;
		protected System.Windows.Forms.TextBox mobileTextBox;
		protected System.Windows.Forms.TextBox ipTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		internal event AddContactHandler addContact;

		public frmNewContact()
		{
			InitializeComponent();
		}

		public frmNewContact(Contact contact) : this()
		{
			nameTextBox.Text = contact.Name;
			landlineTextBox.Text = contact.Landline;
			mobileTextBox.Text = contact.Mobile;
			ipTextBox.Text = contact.IPNumber;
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.nameLabel = new System.Windows.Forms.Label();
			this.landlineLabel = new System.Windows.Forms.Label();
			this.mobileLabel = new System.Windows.Forms.Label();
			this.ipLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.landlineTextBox = new System.Windows.Forms.TextBox();
			this.mobileTextBox = new System.Windows.Forms.TextBox();
			this.ipTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(12, 15);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(70, 16);
			this.nameLabel.Text = "Name:";
			// 
			// landlineLabel
			// 
			this.landlineLabel.Location = new System.Drawing.Point(12, 43);
			this.landlineLabel.Name = "landlineLabel";
			this.landlineLabel.Size = new System.Drawing.Size(70, 16);
			this.landlineLabel.Text = "Landline:";
			// 
			// mobileLabel
			// 
			this.mobileLabel.Location = new System.Drawing.Point(12, 71);
			this.mobileLabel.Name = "mobileLabel";
			this.mobileLabel.Size = new System.Drawing.Size(70, 16);
			this.mobileLabel.Text = "Mobile:";
			// 
			// ipLabel
			// 
			this.ipLabel.Location = new System.Drawing.Point(12, 99);
			this.ipLabel.Name = "ipLabel";
			this.ipLabel.Size = new System.Drawing.Size(70, 16);
			this.ipLabel.Text = "IP number:";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(88, 12);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(160, 20);
			this.nameTextBox.TabIndex = 0;
			// 
			// landlineTextBox
			// 
			this.landlineTextBox.Location = new System.Drawing.Point(88, 40);
			this.landlineTextBox.Name = "landlineTextBox";
			this.landlineTextBox.Size = new System.Drawing.Size(160, 20);
			this.landlineTextBox.TabIndex = 1;
			// 
			// mobileTextBox
			// 
			this.mobileTextBox.Location = new System.Drawing.Point(88, 68);
			this.mobileTextBox.Name = "mobileTextBox";
			this.mobileTextBox.Size = new System.Drawing.Size(160, 20);
			this.mobileTextBox.TabIndex = 2;
			// 
			// ipTextBox
			// 
			this.ipTextBox.Location = new System.Drawing.Point(88, 96);
			this.ipTextBox.Name = "ipTextBox";
			this.ipTextBox.Size = new System.Drawing.Size(160, 20);
			this.ipTextBox.TabIndex = 3;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(92, 130);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(173, 130);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// frmNewContact
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(262, 165);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.landlineLabel);
			this.Controls.Add(this.mobileLabel);
			this.Controls.Add(this.ipLabel);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.landlineTextBox);
			this.Controls.Add(this.mobileTextBox);
			this.Controls.Add(this.ipTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmNewContact";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New contact";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The button's DialogResult closes a modal dialog only after this handler returns, so save
		/// runs first.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			save();
		}

		/// <summary>
		/// Hands on what the fields hold; frmUpdateContact writes it back to its contact instead.
		/// </summary>
		protected virtual void save()
		{
			// Does nothing without a subscriber; the texts are passed untrimmed, as typed.
			if (addContact != null)
				addContact(new Contact(nameTextBox.Text, landlineTextBox.Text, mobileTextBox.Text, ipTextBox.Text, -1, false, DateTime.Now));
		}
	}
}
