/*
 * Fills a details-view list with one row per missed call from the list passed in, then only
 * displays it; rows are not sorted or filtered.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using BelbeVo.Entities;

namespace BelbeVo
{
	/// <summary>
	/// Lists the incoming SIP calls that were not answered.
	/// </summary>
	public class frmMissedCalls : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView callList;
		private System.Windows.Forms.ColumnHeader nameColumn;
		private System.Windows.Forms.ColumnHeader addressColumn;
		private System.Windows.Forms.ColumnHeader timeColumn;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Each element of missedCalls must be a MissedSIPCall, since foreach casts it; an empty
		/// list leaves the view empty.
		/// </summary>
		public frmMissedCalls(ArrayList missedCalls)
		{
			InitializeComponent();

			// One row per MissedSIPCall: display name, address, time.
			foreach (MissedSIPCall call in missedCalls)
			{
				ListViewItem item = new ListViewItem(call.DisplayName);
				item.SubItems.Add(call.Address);
				// Formatted with the current culture's date and time pattern.
				item.SubItems.Add(call.When.ToString());
				callList.Items.Add(item);
			}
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.callList = new System.Windows.Forms.ListView();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.addressColumn = new System.Windows.Forms.ColumnHeader();
			this.timeColumn = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// callList
			// 
			this.callList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.nameColumn,
				this.addressColumn,
				this.timeColumn});
			this.callList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.callList.FullRowSelect = true;
			this.callList.Name = "callList";
			this.callList.TabIndex = 0;
			this.callList.View = System.Windows.Forms.View.Details;
			// 
			// nameColumn
			// 
			this.nameColumn.Text = "Name";
			this.nameColumn.Width = 100;
			// 
			// addressColumn
			// 
			this.addressColumn.Text = "Address";
			this.addressColumn.Width = 150;
			// 
			// timeColumn
			// 
			this.timeColumn.Text = "Time";
			this.timeColumn.Width = 140;
			// 
			// frmMissedCalls
			// 
			this.ClientSize = new System.Drawing.Size(400, 200);
			this.Controls.Add(this.callList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmMissedCalls";
			this.ShowInTaskbar = false;
			this.Text = "Missed calls";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
