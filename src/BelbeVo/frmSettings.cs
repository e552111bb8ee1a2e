/*
 * Shows account, password, application behaviour, SIP/RTP port and sound device settings in one
 * dialog. The constructor loads current values from the AccountInfo singleton and the
 * RegistrySetting and WelvotecRegistrySetting stores into the controls. Control handlers then
 * write each change back to those stores and pass changes on to subscribers through the custom
 * events declared at the top. Several handlers are attached only after their controls are filled,
 * so loading values does not write them back or raise events. Closing the window only hides it
 * while the main form is alive.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using BelbeVo.Settings;
using BelbeVo.Entities;
using BelbeVo.Debug;

namespace BelbeVo
{
	/// <summary>
	/// Form for account, sound and application settings.
	/// </summary>
	internal class frmSettings : System.Windows.Forms.Form
	{
		#region fields and constructors
		private System.Windows.Forms.MenuItem headerMenuItem,
			deleteMenuItem,
			editMenuItem,
			landlineMenuItem,
			mobileMenuItem,
			menuItem1,
			sipMenuItem;
		private System.Windows.Forms.ToolTip contactToolTip;
		private TabPage SIPTab;
		/// <summary>
		/// Created in initSoundSettings; it maps the selected speaker and microphone descriptions
		/// to the device GUIDs sent with the device and echo-cancellation events.
		/// </summary>
		private DXLoader dxLoader;
		private System.Threading.Thread contactListDownloader;
		private MyDebug D;
		/// <summary>
		/// Each public event has explicit add/remove accessors over a private delegate field, so
		/// the form can test the field for null and invoke it directly.
		/// </summary>
		private ContactFormHandler selectedNumberHandler;
	    public event ContactFormHandler SelectedNumber
	    {
	        add { selectedNumberHandler += value; }
	        remove { selectedNumberHandler -= value; }
	    }
		/// <summary>
		/// Raised after a newly chosen currency code has been stored in
		/// WelvotecRegistrySetting.Rate.
		/// </summary>
		private System.EventHandler exchangeRateChangedHandler;
		public event EventHandler ExchangeRateChanged
		{
	        add { exchangeRateChangedHandler += value; }
	        remove { exchangeRateChangedHandler -= value; }
		}

		private System.EventHandler skinChangedHandler;
		public event EventHandler SkinChanged
		{
	        add { skinChangedHandler += value; }
	        remove { skinChangedHandler -= value; }
		}

		private System.EventHandler updateSIPClickHandler;
		public event EventHandler UpdateSIPClick
		{
	        add { updateSIPClickHandler += value; }
	        remove { updateSIPClickHandler -= value; }
		}

		private System.EventHandler soundDevChangeHandler;
		public event EventHandler SoundDevChange
		{
	        add { soundDevChangeHandler += value; }
	        remove { soundDevChangeHandler -= value; }
		}

		private System.EventHandler captureDevChangeHandler;
		public event EventHandler CaptureDevChange
		{
	        add { captureDevChangeHandler += value; }
	        remove { captureDevChangeHandler -= value; }
		}

		private System.EventHandler playbackVolumeChangeHandler;
		public event EventHandler PlaybackVolumeChange
		{
	        add { playbackVolumeChangeHandler += value; }
	        remove { playbackVolumeChangeHandler -= value; }
		}

		private System.EventHandler captureVolumeChangeHandler;
		public event EventHandler CaptureVolumeChange
		{
	        add { captureVolumeChangeHandler += value; }
	        remove { captureVolumeChangeHandler -= value; }
		}

		private System.EventHandler masterVolumeCheckBoxChangeHandler;
		public event EventHandler masterVolumeCheckBoxChange
		{
	        add { masterVolumeCheckBoxChangeHandler += value; }
	        remove { masterVolumeCheckBoxChangeHandler -= value; }
		}

		private System.EventHandler echoCancelingChangedHandler;
		public event EventHandler echoCancelingChanged
		{
	        add { echoCancelingChangedHandler += value; }
	        remove { echoCancelingChangedHandler -= value; }
		}

		private System.EventHandler contactsLoadedHandler;
		public event EventHandler contactsLoaded
		{
	        add { contactsLoadedHandler += value; }
	        remove { contactsLoadedHandler -= value; }
		}

		/// <summary>
		/// App playback gain, the output trackbar value divided by 5.0, so the 0–10 range gives
		/// 0.0–2.0. It is kept while master volume mode is on so the app value can be restored
		/// later.
		/// </summary>
		private double gain;
		private int updateIndex = -1;
		/// <summary>
		/// The main window: its disposed state decides whether this form may really close, and it
		/// runs update checks.
		/// </summary>
		private MainForm form;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ComboBox cmbSkin;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox chkSound;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cmbCurrency;
		private System.Windows.Forms.CheckBox chkAutoUpdate;
		private System.Windows.Forms.Button Update;
		private System.Windows.Forms.TabPage SettingsTab;
		private System.Windows.Forms.CheckBox chkAutoStart;
		internal System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.Button settingsClose;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox pinTextbox;
		private System.Windows.Forms.Label pinLabel;
		private System.Windows.Forms.TextBox passwordTextbox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Button settingsSaveButton;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TextBox emailtextBox;
		private System.Windows.Forms.Label DisplayNameLabel;
		private System.Windows.Forms.TextBox DisplayNameTextBox;
		private System.Windows.Forms.TextBox SIPTextBox;
		private System.Windows.Forms.Button updateAccount;
		private System.Windows.Forms.ComboBox cmbLocation;
		private System.Windows.Forms.TextBox mobileTextBox;
		private System.Windows.Forms.TextBox landlineTextBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox newPasswordRetypeTextbox;
		private System.Windows.Forms.TextBox newPasswordTextBox;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.CheckBox chkMinimized;
		private BelbeVo.Entities.AccountInfo accountInfo;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.ComboBox cmbCaptureDevice;
		private System.Windows.Forms.ComboBox cmbSoundDevice;
		private System.Windows.Forms.Label lblDXStatus;
		private System.Windows.Forms.CheckBox echoCancellationCheckBox;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.CheckBox masterVolCheckBox;
		private System.Windows.Forms.TrackBar outputTrackBar;
		private System.Windows.Forms.TrackBar inputTrackBar;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.TextBox RtpPortLowTextBox;
		private System.Windows.Forms.TextBox SipPortTextBox;
		private System.Windows.Forms.CheckBox SipPortCheckBox;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button saveSIPButton;
		private System.Windows.Forms.CheckBox RtpPortCheckBox;
		private System.Windows.Forms.TextBox RtpPortHighTextBox;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private BelbeVo.Settings.ContactList contactList;
		private BelbeVo.Settings.WebServiceHandler welvotecWS = BelbeVo.Settings.WebServiceHandler.GetInstance();
		private System.Collections.ArrayList contacts = new System.Collections.ArrayList();
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// InitializeComponent must run first because the init methods fill its controls, and
		/// accountInfo must be fetched before initAccountSettings reads it.
		/// </summary>
		public frmSettings(MainForm form)
		{
			InitializeComponent();
			D = MyDebug.GetInstance();
            this.form = form;
			accountInfo = AccountInfo.GetInstance();
			initAccountSettings();
			initWelvotecSettings();
			initSoundSettings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSettings));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.SettingsTab = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label23 = new System.Windows.Forms.Label();
			this.updateAccount = new System.Windows.Forms.Button();
			this.label22 = new System.Windows.Forms.Label();
			this.cmbLocation = new System.Windows.Forms.ComboBox();
			this.mobileTextBox = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.landlineTextBox = new System.Windows.Forms.TextBox();
			this.label16 = new System.Windows.Forms.Label();
			this.DisplayNameLabel = new System.Windows.Forms.Label();
			this.DisplayNameTextBox = new System.Windows.Forms.TextBox();
			this.SIPTextBox = new System.Windows.Forms.TextBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.newPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.newPasswordRetypeTextbox = new System.Windows.Forms.TextBox();
			this.pinTextbox = new System.Windows.Forms.TextBox();
			this.pinLabel = new System.Windows.Forms.Label();
			this.passwordTextbox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.settingsSaveButton = new System.Windows.Forms.Button();
			this.emailtextBox = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.SIPTab = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label19 = new System.Windows.Forms.Label();
			this.RtpPortLowTextBox = new System.Windows.Forms.TextBox();
			this.SipPortTextBox = new System.Windows.Forms.TextBox();
			this.SipPortCheckBox = new System.Windows.Forms.CheckBox();
			this.button2 = new System.Windows.Forms.Button();
			this.saveSIPButton = new System.Windows.Forms.Button();
			this.RtpPortCheckBox = new System.Windows.Forms.CheckBox();
			this.RtpPortHighTextBox = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.cmbCaptureDevice = new System.Windows.Forms.ComboBox();
			this.cmbSoundDevice = new System.Windows.Forms.ComboBox();
			this.lblDXStatus = new System.Windows.Forms.Label();
			this.echoCancellationCheckBox = new System.Windows.Forms.CheckBox();
			this.label21 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.masterVolCheckBox = new System.Windows.Forms.CheckBox();
			this.outputTrackBar = new System.Windows.Forms.TrackBar();
			this.inputTrackBar = new System.Windows.Forms.TrackBar();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.chkMinimized = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.cmbSkin = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.chkSound = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbCurrency = new System.Windows.Forms.ComboBox();
			this.chkAutoUpdate = new System.Windows.Forms.CheckBox();
			this.Update = new System.Windows.Forms.Button();
			this.chkAutoStart = new System.Windows.Forms.CheckBox();
			this.headerMenuItem = new System.Windows.Forms.MenuItem();
			this.landlineMenuItem = new System.Windows.Forms.MenuItem();
			this.mobileMenuItem = new System.Windows.Forms.MenuItem();
			this.sipMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.settingsClose = new System.Windows.Forms.Button();
			this.statusLabel = new System.Windows.Forms.Label();
			this.contactToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.label14 = new System.Windows.Forms.Label();
			this.tabControl1.SuspendLayout();
			this.SettingsTab.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SIPTab.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.outputTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.inputTrackBar)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.SettingsTab);
			this.tabControl1.Controls.Add(this.SIPTab);
			this.tabControl1.HotTrack = true;
			this.tabControl1.Location = new System.Drawing.Point(6, 36);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(436, 440);
			this.tabControl1.TabIndex = 15;
			// 
			// SettingsTab
			// 
			this.SettingsTab.BackColor = System.Drawing.Color.WhiteSmoke;
			this.SettingsTab.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.SettingsTab.Controls.Add(this.groupBox2);
			this.SettingsTab.Controls.Add(this.groupBox4);
			this.SettingsTab.Location = new System.Drawing.Point(4, 22);
			this.SettingsTab.Name = "SettingsTab";
			this.SettingsTab.Size = new System.Drawing.Size(428, 414);
			this.SettingsTab.TabIndex = 1;
			this.SettingsTab.Text = "Welvotec Account";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label23);
			this.groupBox2.Controls.Add(this.updateAccount);
			this.groupBox2.Controls.Add(this.label22);
			this.groupBox2.Controls.Add(this.cmbLocation);
			this.groupBox2.Controls.Add(this.mobileTextBox);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.landlineTextBox);
			this.groupBox2.Controls.Add(this.label16);
			this.groupBox2.Controls.Add(this.DisplayNameLabel);
			this.groupBox2.Controls.Add(this.DisplayNameTextBox);
			this.groupBox2.Controls.Add(this.SIPTextBox);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(12, 180);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(404, 160);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Welvotec User details";
			// 
			// label23
			// 
			this.label23.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label23.Location = new System.Drawing.Point(16, 48);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(96, 16);
			this.label23.TabIndex = 22;
			this.label23.Text = "IP Phone number:";
			this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// updateAccount
			// 
			this.updateAccount.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.updateAccount.Location = new System.Drawing.Point(288, 128);
			this.updateAccount.Name = "updateAccount";
			this.updateAccount.Size = new System.Drawing.Size(104, 23);
			this.updateAccount.TabIndex = 13;
			this.updateAccount.Text = "Update account";
			this.contactToolTip.SetToolTip(this.updateAccount, "Save account settings");
			this.updateAccount.Click += new System.EventHandler(this.updateAccount_Click);
			// 
			// label22
			// 
			this.label22.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label22.Location = new System.Drawing.Point(56, 120);
			this.label22.Name = "label22";
			this.label22.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label22.Size = new System.Drawing.Size(56, 23);
			this.label22.TabIndex = 18;
			this.label22.Text = "Location:";
			this.label22.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cmbLocation
			// 
			this.cmbLocation.ItemHeight = 13;
			this.cmbLocation.Location = new System.Drawing.Point(128, 120);
			this.cmbLocation.Name = "cmbLocation";
			this.cmbLocation.Size = new System.Drawing.Size(152, 21);
			this.cmbLocation.TabIndex = 12;
			this.contactToolTip.SetToolTip(this.cmbLocation, "Your current location. When calling within this country you can use local numbers" +
				".");
			// 
			// mobileTextBox
			// 
			this.mobileTextBox.Location = new System.Drawing.Point(128, 96);
			this.mobileTextBox.Name = "mobileTextBox";
			this.mobileTextBox.Size = new System.Drawing.Size(152, 20);
			this.mobileTextBox.TabIndex = 8;
			this.mobileTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.mobileTextBox, "Your mobile number");
			// 
			// label8
			// 
			this.label8.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label8.Location = new System.Drawing.Point(64, 96);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(48, 23);
			this.label8.TabIndex = 12;
			this.label8.Text = "Mobile:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// landlineTextBox
			// 
			this.landlineTextBox.Location = new System.Drawing.Point(128, 72);
			this.landlineTextBox.Name = "landlineTextBox";
			this.landlineTextBox.Size = new System.Drawing.Size(152, 20);
			this.landlineTextBox.TabIndex = 7;
			this.landlineTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.landlineTextBox, "Your landline number");
			// 
			// label16
			// 
			this.label16.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label16.Location = new System.Drawing.Point(56, 72);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(56, 23);
			this.label16.TabIndex = 10;
			this.label16.Text = "Landline:";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// DisplayNameLabel
			// 
			this.DisplayNameLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.DisplayNameLabel.Location = new System.Drawing.Point(24, 24);
			this.DisplayNameLabel.Name = "DisplayNameLabel";
			this.DisplayNameLabel.Size = new System.Drawing.Size(88, 16);
			this.DisplayNameLabel.TabIndex = 7;
			this.DisplayNameLabel.Text = "Display name:";
			this.DisplayNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// DisplayNameTextBox
			// 
			this.DisplayNameTextBox.Location = new System.Drawing.Point(128, 22);
			this.DisplayNameTextBox.Name = "DisplayNameTextBox";
			this.DisplayNameTextBox.Size = new System.Drawing.Size(152, 20);
			this.DisplayNameTextBox.TabIndex = 6;
			this.DisplayNameTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.DisplayNameTextBox, "This is your display name, it is shown when making IP phone calls");
			// 
			// SIPTextBox
			// 
			this.SIPTextBox.Location = new System.Drawing.Point(128, 48);
			this.SIPTextBox.Name = "SIPTextBox";
			this.SIPTextBox.ReadOnly = true;
			this.SIPTextBox.Size = new System.Drawing.Size(152, 20);
			this.SIPTextBox.TabIndex = 6;
			this.SIPTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.SIPTextBox, "This is your IP phone number, your friends can use it to call you");
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label6);
			this.groupBox4.Controls.Add(this.newPasswordTextBox);
			this.groupBox4.Controls.Add(this.label11);
			this.groupBox4.Controls.Add(this.newPasswordRetypeTextbox);
			this.groupBox4.Controls.Add(this.pinTextbox);
			this.groupBox4.Controls.Add(this.pinLabel);
			this.groupBox4.Controls.Add(this.passwordTextbox);
			this.groupBox4.Controls.Add(this.passwordLabel);
			this.groupBox4.Controls.Add(this.settingsSaveButton);
			this.groupBox4.Controls.Add(this.emailtextBox);
			this.groupBox4.Controls.Add(this.label15);
			this.groupBox4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox4.Location = new System.Drawing.Point(12, 12);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(404, 156);
			this.groupBox4.TabIndex = 8;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "PIN and password:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(32, 96);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(84, 16);
			this.label6.TabIndex = 11;
			this.label6.Text = "New password:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// newPasswordTextBox
			// 
			this.newPasswordTextBox.Location = new System.Drawing.Point(132, 92);
			this.newPasswordTextBox.Name = "newPasswordTextBox";
			this.newPasswordTextBox.PasswordChar = '*';
			this.newPasswordTextBox.Size = new System.Drawing.Size(152, 20);
			this.newPasswordTextBox.TabIndex = 3;
			this.newPasswordTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.newPasswordTextBox, "Please enter a new password");
			this.newPasswordTextBox.TextChanged += new System.EventHandler(this.newPasswordTextbox_TextChanged);
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(16, 120);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(100, 16);
			this.label11.TabIndex = 9;
			this.label11.Text = "Confirm password:";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// newPasswordRetypeTextbox
			// 
			this.newPasswordRetypeTextbox.Location = new System.Drawing.Point(132, 116);
			this.newPasswordRetypeTextbox.Name = "newPasswordRetypeTextbox";
			this.newPasswordRetypeTextbox.PasswordChar = '*';
			this.newPasswordRetypeTextbox.Size = new System.Drawing.Size(152, 20);
			this.newPasswordRetypeTextbox.TabIndex = 4;
			this.newPasswordRetypeTextbox.Text = "";
			this.contactToolTip.SetToolTip(this.newPasswordRetypeTextbox, "Please retype your new password");
			// 
			// pinTextbox
			// 
			this.pinTextbox.Location = new System.Drawing.Point(132, 20);
			this.pinTextbox.Name = "pinTextbox";
			this.pinTextbox.ReadOnly = true;
			this.pinTextbox.Size = new System.Drawing.Size(152, 20);
			this.pinTextbox.TabIndex = 1;
			this.pinTextbox.Text = "";
			this.contactToolTip.SetToolTip(this.pinTextbox, "Your PIN");
			// 
			// pinLabel
			// 
			this.pinLabel.Location = new System.Drawing.Point(56, 24);
			this.pinLabel.Name = "pinLabel";
			this.pinLabel.Size = new System.Drawing.Size(60, 16);
			this.pinLabel.TabIndex = 7;
			this.pinLabel.Text = "PIN:";
			this.pinLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// passwordTextbox
			// 
			this.passwordTextbox.Location = new System.Drawing.Point(132, 68);
			this.passwordTextbox.Name = "passwordTextbox";
			this.passwordTextbox.PasswordChar = '*';
			this.passwordTextbox.Size = new System.Drawing.Size(152, 20);
			this.passwordTextbox.TabIndex = 2;
			this.passwordTextbox.Text = "";
			this.contactToolTip.SetToolTip(this.passwordTextbox, "Please enter your current password");
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(12, 72);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(104, 16);
			this.passwordLabel.TabIndex = 6;
			this.passwordLabel.Text = "Current password:";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// settingsSaveButton
			// 
			this.settingsSaveButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.settingsSaveButton.Location = new System.Drawing.Point(292, 124);
			this.settingsSaveButton.Name = "settingsSaveButton";
			this.settingsSaveButton.Size = new System.Drawing.Size(100, 24);
			this.settingsSaveButton.TabIndex = 5;
			this.settingsSaveButton.Text = "Update password";
			this.contactToolTip.SetToolTip(this.settingsSaveButton, "Update your password");
			this.settingsSaveButton.Click += new System.EventHandler(this.settingsSaveButton_Click);
			// 
			// emailtextBox
			// 
			this.emailtextBox.Location = new System.Drawing.Point(132, 44);
			this.emailtextBox.Name = "emailtextBox";
			this.emailtextBox.ReadOnly = true;
			this.emailtextBox.Size = new System.Drawing.Size(152, 20);
			this.emailtextBox.TabIndex = 10;
			this.emailtextBox.Text = "";
			this.contactToolTip.SetToolTip(this.emailtextBox, "Your email address");
			// 
			// label15
			// 
			this.label15.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.label15.Location = new System.Drawing.Point(24, 48);
			this.label15.Name = "label15";
			this.label15.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label15.Size = new System.Drawing.Size(92, 16);
			this.label15.TabIndex = 9;
			this.label15.Text = "Registered email:";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SIPTab
			// 
			this.SIPTab.BackColor = System.Drawing.Color.WhiteSmoke;
			this.SIPTab.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.SIPTab.Controls.Add(this.groupBox3);
			this.SIPTab.Controls.Add(this.groupBox6);
			this.SIPTab.Controls.Add(this.groupBox1);
			this.SIPTab.Location = new System.Drawing.Point(4, 22);
			this.SIPTab.Name = "SIPTab";
			this.SIPTab.Size = new System.Drawing.Size(428, 414);
			this.SIPTab.TabIndex = 2;
			this.SIPTab.Text = "EltaRex Settings";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label19);
			this.groupBox3.Controls.Add(this.RtpPortLowTextBox);
			this.groupBox3.Controls.Add(this.SipPortTextBox);
			this.groupBox3.Controls.Add(this.SipPortCheckBox);
			this.groupBox3.Controls.Add(this.button2);
			this.groupBox3.Controls.Add(this.saveSIPButton);
			this.groupBox3.Controls.Add(this.RtpPortCheckBox);
			this.groupBox3.Controls.Add(this.RtpPortHighTextBox);
			this.groupBox3.Controls.Add(this.label9);
			this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox3.Location = new System.Drawing.Point(12, 172);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(404, 72);
			this.groupBox3.TabIndex = 21;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Firewall settings";
			// 
			// label19
			// 
			this.label19.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label19.Location = new System.Drawing.Point(40, 20);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(112, 16);
			this.label19.TabIndex = 25;
			this.label19.Text = "Use this port for SIP?";
			this.label19.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// RtpPortLowTextBox
			// 
			this.RtpPortLowTextBox.Location = new System.Drawing.Point(168, 44);
			this.RtpPortLowTextBox.Name = "RtpPortLowTextBox";
			this.RtpPortLowTextBox.Size = new System.Drawing.Size(48, 20);
			this.RtpPortLowTextBox.TabIndex = 21;
			this.RtpPortLowTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.RtpPortLowTextBox, "Lower value of RTP port range");
			// 
			// SipPortTextBox
			// 
			this.SipPortTextBox.Location = new System.Drawing.Point(224, 20);
			this.SipPortTextBox.Name = "SipPortTextBox";
			this.SipPortTextBox.Size = new System.Drawing.Size(48, 20);
			this.SipPortTextBox.TabIndex = 18;
			this.SipPortTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.SipPortTextBox, "Port used for SIP messages");
			// 
			// SipPortCheckBox
			// 
			this.SipPortCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.SipPortCheckBox.Location = new System.Drawing.Point(280, 20);
			this.SipPortCheckBox.Name = "SipPortCheckBox";
			this.SipPortCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.SipPortCheckBox.Size = new System.Drawing.Size(16, 24);
			this.SipPortCheckBox.TabIndex = 19;
			this.contactToolTip.SetToolTip(this.SipPortCheckBox, "If checked, the program will use this port for SIP");
			this.SipPortCheckBox.CheckedChanged += new System.EventHandler(this.SipPortCheckBox_CheckedChanged);
			// 
			// button2
			// 
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button2.Location = new System.Drawing.Point(312, 20);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 20);
			this.button2.TabIndex = 20;
			this.button2.Text = "Default values";
			this.contactToolTip.SetToolTip(this.button2, "Use the default values for the application");
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// saveSIPButton
			// 
			this.saveSIPButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.saveSIPButton.Location = new System.Drawing.Point(312, 44);
			this.saveSIPButton.Name = "saveSIPButton";
			this.saveSIPButton.Size = new System.Drawing.Size(80, 20);
			this.saveSIPButton.TabIndex = 24;
			this.saveSIPButton.Text = "Save changes";
			this.contactToolTip.SetToolTip(this.saveSIPButton, "Save advanced configuration");
			this.saveSIPButton.Click += new System.EventHandler(this.SaveSIPbutton_Click);
			// 
			// RtpPortCheckBox
			// 
			this.RtpPortCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.RtpPortCheckBox.Location = new System.Drawing.Point(280, 44);
			this.RtpPortCheckBox.Name = "RtpPortCheckBox";
			this.RtpPortCheckBox.Size = new System.Drawing.Size(16, 24);
			this.RtpPortCheckBox.TabIndex = 23;
			this.contactToolTip.SetToolTip(this.RtpPortCheckBox, "If checked, the program will use this port range for RTP ");
			this.RtpPortCheckBox.CheckedChanged += new System.EventHandler(this.RtpPortCheckBox_CheckedChanged);
			// 
			// RtpPortHighTextBox
			// 
			this.RtpPortHighTextBox.Location = new System.Drawing.Point(224, 44);
			this.RtpPortHighTextBox.Name = "RtpPortHighTextBox";
			this.RtpPortHighTextBox.Size = new System.Drawing.Size(48, 20);
			this.RtpPortHighTextBox.TabIndex = 22;
			this.RtpPortHighTextBox.Text = "";
			this.contactToolTip.SetToolTip(this.RtpPortHighTextBox, "Upper value of RTP port range");
			// 
			// label9
			// 
			this.label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label9.Location = new System.Drawing.Point(12, 48);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(144, 16);
			this.label9.TabIndex = 26;
			this.label9.Text = "Use this port intervall for RTP?";
			this.label9.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.cmbCaptureDevice);
			this.groupBox6.Controls.Add(this.cmbSoundDevice);
			this.groupBox6.Controls.Add(this.lblDXStatus);
			this.groupBox6.Controls.Add(this.echoCancellationCheckBox);
			this.groupBox6.Controls.Add(this.label21);
			this.groupBox6.Controls.Add(this.label20);
			this.groupBox6.Controls.Add(this.masterVolCheckBox);
			this.groupBox6.Controls.Add(this.outputTrackBar);
			this.groupBox6.Controls.Add(this.inputTrackBar);
			this.groupBox6.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox6.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBox6.Location = new System.Drawing.Point(12, 252);
			this.groupBox6.Name = "groupBox6";
			this.helpProvider1.SetShowHelp(this.groupBox6, false);
			this.groupBox6.Size = new System.Drawing.Size(404, 152);
			this.groupBox6.TabIndex = 20;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Welvotec sound device configuration";
			// 
			// cmbCaptureDevice
			// 
			this.cmbCaptureDevice.Location = new System.Drawing.Point(208, 48);
			this.cmbCaptureDevice.Name = "cmbCaptureDevice";
			this.cmbCaptureDevice.Size = new System.Drawing.Size(180, 21);
			this.cmbCaptureDevice.TabIndex = 11;
			this.contactToolTip.SetToolTip(this.cmbCaptureDevice, "Use this device for sound input");
			// 
			// cmbSoundDevice
			// 
			this.cmbSoundDevice.Location = new System.Drawing.Point(16, 48);
			this.cmbSoundDevice.Name = "cmbSoundDevice";
			this.cmbSoundDevice.Size = new System.Drawing.Size(180, 21);
			this.cmbSoundDevice.TabIndex = 9;
			this.contactToolTip.SetToolTip(this.cmbSoundDevice, "Use this device for sound output");
			// 
			// lblDXStatus
			// 
			this.lblDXStatus.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblDXStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblDXStatus.ForeColor = System.Drawing.Color.Red;
			this.lblDXStatus.Location = new System.Drawing.Point(4, 132);
			this.lblDXStatus.Name = "lblDXStatus";
			this.lblDXStatus.Size = new System.Drawing.Size(256, 16);
			this.lblDXStatus.TabIndex = 6;
			this.lblDXStatus.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// echoCancellationCheckBox
			// 
			this.echoCancellationCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.echoCancellationCheckBox.Location = new System.Drawing.Point(216, 104);
			this.echoCancellationCheckBox.Name = "echoCancellationCheckBox";
			this.echoCancellationCheckBox.Size = new System.Drawing.Size(136, 24);
			this.echoCancellationCheckBox.TabIndex = 5;
			this.echoCancellationCheckBox.Text = "Use echo cancellation";
			this.contactToolTip.SetToolTip(this.echoCancellationCheckBox, "Use echos cancellation, can not be used when another program is using the soundca" +
				"rd");
			// 
			// label21
			// 
			this.label21.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label21.Location = new System.Drawing.Point(208, 24);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(168, 23);
			this.label21.TabIndex = 4;
			this.label21.Text = "Microphone device and volume";
			// 
			// label20
			// 
			this.label20.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label20.Location = new System.Drawing.Point(16, 24);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(184, 23);
			this.label20.TabIndex = 3;
			this.label20.Text = "Speaker device volume";
			// 
			// masterVolCheckBox
			// 
			this.masterVolCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.masterVolCheckBox.Location = new System.Drawing.Point(24, 104);
			this.masterVolCheckBox.Name = "masterVolCheckBox";
			this.masterVolCheckBox.Size = new System.Drawing.Size(148, 24);
			this.masterVolCheckBox.TabIndex = 3;
			this.masterVolCheckBox.Text = "Change master volume";
			this.contactToolTip.SetToolTip(this.masterVolCheckBox, "Change Windows master volume");
			this.masterVolCheckBox.CheckedChanged += new System.EventHandler(this.masterVolCheckBox_CheckedChanged);
			// 
			// outputTrackBar
			// 
			this.outputTrackBar.LargeChange = 2;
			this.outputTrackBar.Location = new System.Drawing.Point(16, 72);
			this.outputTrackBar.Name = "outputTrackBar";
			this.outputTrackBar.Size = new System.Drawing.Size(128, 45);
			this.outputTrackBar.TabIndex = 2;
			this.contactToolTip.SetToolTip(this.outputTrackBar, "Change speaker volume");
			this.outputTrackBar.Scroll += new System.EventHandler(this.outputTrackBar_Scroll);
			// 
			// inputTrackBar
			// 
			this.inputTrackBar.LargeChange = 2;
			this.inputTrackBar.Location = new System.Drawing.Point(208, 72);
			this.inputTrackBar.Name = "inputTrackBar";
			this.inputTrackBar.Size = new System.Drawing.Size(128, 45);
			this.inputTrackBar.TabIndex = 4;
			this.contactToolTip.SetToolTip(this.inputTrackBar, "Change microphone volume");
			this.inputTrackBar.Scroll += new System.EventHandler(this.inputTrackBar_Scroll);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkMinimized);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label10);
			this.groupBox1.Controls.Add(this.cmbSkin);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.chkSound);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.cmbCurrency);
			this.groupBox1.Controls.Add(this.chkAutoUpdate);
			this.groupBox1.Controls.Add(this.Update);
			this.groupBox1.Controls.Add(this.chkAutoStart);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(404, 148);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "EltaRex behaviour";
			// 
			// chkMinimized
			// 
			this.chkMinimized.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkMinimized.Location = new System.Drawing.Point(272, 120);
			this.chkMinimized.Name = "chkMinimized";
			this.chkMinimized.TabIndex = 10;
			this.chkMinimized.Text = "Start minimized";
			this.contactToolTip.SetToolTip(this.chkMinimized, "Start EltaRex minimized");
			this.chkMinimized.CheckedChanged += new System.EventHandler(this.chkMinimized_CheckedChanged);
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(8, 124);
			this.label1.Name = "label1";
			this.label1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label1.Size = new System.Drawing.Size(196, 12);
			this.label1.TabIndex = 9;
			this.label1.Text = "Start EltaRex when windows starts";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// label10
			// 
			this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label10.Location = new System.Drawing.Point(48, 100);
			this.label10.Name = "label10";
			this.label10.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label10.Size = new System.Drawing.Size(156, 12);
			this.label10.TabIndex = 6;
			this.label10.Text = "Check for updates on startup:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// cmbSkin
			// 
			this.cmbSkin.Location = new System.Drawing.Point(248, 48);
			this.cmbSkin.Name = "cmbSkin";
			this.cmbSkin.Size = new System.Drawing.Size(132, 21);
			this.cmbSkin.TabIndex = 1;
			this.contactToolTip.SetToolTip(this.cmbSkin, "Change skin to make your mobile look nice");
			// 
			// label5
			// 
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Location = new System.Drawing.Point(44, 52);
			this.label5.Name = "label5";
			this.label5.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label5.Size = new System.Drawing.Size(160, 16);
			this.label5.TabIndex = 4;
			this.label5.Text = "Preferred skin:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Location = new System.Drawing.Point(44, 76);
			this.label3.Name = "label3";
			this.label3.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label3.Size = new System.Drawing.Size(160, 12);
			this.label3.TabIndex = 3;
			this.label3.Text = "Use keypad sounds:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// chkSound
			// 
			this.chkSound.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkSound.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkSound.Location = new System.Drawing.Point(248, 72);
			this.chkSound.Name = "chkSound";
			this.chkSound.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chkSound.Size = new System.Drawing.Size(16, 24);
			this.chkSound.TabIndex = 2;
			this.chkSound.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.contactToolTip.SetToolTip(this.chkSound, "If checked, numberbuttons will beep when pressed");
			this.chkSound.CheckedChanged += new System.EventHandler(this.chkSound_CheckedChanged);
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(40, 24);
			this.label2.Name = "label2";
			this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label2.Size = new System.Drawing.Size(164, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "Preferred currency:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// cmbCurrency
			// 
			this.cmbCurrency.Items.AddRange(new object[] {
															 "Euro",
															 "US Dollar",
															 "Swedish Krona",
															 "UK Pound"});
			this.cmbCurrency.Location = new System.Drawing.Point(248, 16);
			this.cmbCurrency.Name = "cmbCurrency";
			this.cmbCurrency.Size = new System.Drawing.Size(132, 21);
			this.cmbCurrency.TabIndex = 0;
			this.contactToolTip.SetToolTip(this.cmbCurrency, "Your account balance is shown in this currency");
			this.cmbCurrency.SelectedIndexChanged += new System.EventHandler(this.cmbCurrency_SelectedIndexChanged);
			// 
			// chkAutoUpdate
			// 
			this.chkAutoUpdate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkAutoUpdate.Location = new System.Drawing.Point(248, 96);
			this.chkAutoUpdate.Name = "chkAutoUpdate";
			this.chkAutoUpdate.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkAutoUpdate.Size = new System.Drawing.Size(16, 24);
			this.chkAutoUpdate.TabIndex = 3;
			this.contactToolTip.SetToolTip(this.chkAutoUpdate, "If checked, EltaRex will check for new versions every time the application star" +
				"ts");
			this.chkAutoUpdate.CheckedChanged += new System.EventHandler(this.chkAutoUpdate_CheckedChanged);
			// 
			// Update
			// 
			this.Update.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Update.Location = new System.Drawing.Point(272, 96);
			this.Update.Name = "Update";
			this.Update.Size = new System.Drawing.Size(104, 20);
			this.Update.TabIndex = 5;
			this.Update.Text = "Check for updates";
			this.contactToolTip.SetToolTip(this.Update, "Check for updates now");
			this.Update.Click += new System.EventHandler(this.Update_Click);
			// 
			// chkAutoStart
			// 
			this.chkAutoStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkAutoStart.Location = new System.Drawing.Point(248, 120);
			this.chkAutoStart.Name = "chkAutoStart";
			this.chkAutoStart.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkAutoStart.Size = new System.Drawing.Size(16, 24);
			this.chkAutoStart.TabIndex = 4;
			this.contactToolTip.SetToolTip(this.chkAutoStart, "Start EltaRex minimized and logged in when current Windows user logs in");
			this.chkAutoStart.CheckedChanged += new System.EventHandler(this.chkAutoStart_CheckedChanged);
			// 
			// headerMenuItem
			// 
			this.headerMenuItem.DefaultItem = true;
			this.headerMenuItem.Index = -1;
			this.headerMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.landlineMenuItem,
																							this.mobileMenuItem,
																							this.sipMenuItem});
			this.headerMenuItem.Text = "";
			// 
			// landlineMenuItem
			// 
			this.landlineMenuItem.Index = 0;
			this.landlineMenuItem.Text = "";
			// 
			// mobileMenuItem
			// 
			this.mobileMenuItem.Index = 1;
			this.mobileMenuItem.Text = "";
			// 
			// sipMenuItem
			// 
			this.sipMenuItem.Index = 2;
			this.sipMenuItem.Text = "";
			// 
			// menuItem1
			// 
			this.menuItem1.Index = -1;
			this.menuItem1.Text = "";
			// 
			// editMenuItem
			// 
			this.editMenuItem.Index = -1;
			this.editMenuItem.Text = "";
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Index = -1;
			this.deleteMenuItem.Text = "";
			// 
			// settingsClose
			// 
			this.settingsClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.settingsClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.settingsClose.Location = new System.Drawing.Point(372, 480);
			this.settingsClose.Name = "settingsClose";
			this.settingsClose.Size = new System.Drawing.Size(72, 24);
			this.settingsClose.TabIndex = 14;
			this.settingsClose.Text = "Close";
			this.contactToolTip.SetToolTip(this.settingsClose, "Close this Window");
			this.settingsClose.Click += new System.EventHandler(this.close_Click);
			// 
			// statusLabel
			// 
			this.statusLabel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.statusLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.statusLabel.Location = new System.Drawing.Point(0, 492);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(364, 16);
			this.statusLabel.TabIndex = 4;
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "welvotec.chm";
			// 
			// label14
			// 
			this.label14.Image = ((System.Drawing.Image)(resources.GetObject("label14.Image")));
			this.label14.Location = new System.Drawing.Point(280, 4);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(164, 24);
			this.label14.TabIndex = 16;
			// 
			// frmSettings
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.settingsClose;
			this.ClientSize = new System.Drawing.Size(448, 506);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.settingsClose);
			this.Controls.Add(this.statusLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.HelpButton = true;
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.TableOfContents);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "frmSettings";
			this.helpProvider1.SetShowHelp(this, true);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.frmSettings_Load);
			this.Closed += new System.EventHandler(this.frmSettings_Closed);
			this.tabControl1.ResumeLayout(false);
			this.SettingsTab.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.SIPTab.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.outputTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.inputTrackBar)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		#region event listeners

		// disable the X function on the from while the main window lives
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// While the main form is alive the close is cancelled and the form is only hidden.
			// After the main form is disposed the close goes through, and frmSettings_Closed saves
			// the volumes.
			e.Cancel = !form.IsDisposed;
			base.OnClosing(e);
			this.Hide();
		}

		private void close_Click(object sender, System.EventArgs e)
		{
			// Clears the old message so it does not show the next time the form opens.
			statusLabel.Text = "";
			this.Hide();
		}

		private void settingsSaveButton_Click(object sender, System.EventArgs e)
		{
			
			// Check so that new password is not too short and new and retyped passwords match
			if(newPasswordTextBox.Text.Equals(newPasswordRetypeTextbox.Text) && newPasswordTextBox.Text.Length>3) 
			{
				try 
				{
					// A WebException is reported as a network problem, and any other exception as
					// a wrong old password. Both return before the stored password is touched.
					accountInfo.updatePassword(passwordTextbox.Text, newPasswordTextBox.Text);
				} 
				catch(System.Net.WebException)
				{
					statusLabel.Text = "Could not connect to server, check your network.";
					return;
				}
				catch (Exception )
				{
					statusLabel.Text = "Unable to update password, old password incorrect";
					return;
				}
				
				// Only after the server accepts the change is the new password copied into
				// accountInfo and the registry. Later web service calls, such as the one in
				// button2_Click, use accountInfo.Password.
				statusLabel.Text = "Password saved.";
				accountInfo.Password = newPasswordTextBox.Text;
				BelbeVo.Settings.WelvotecRegistrySetting.Password = newPasswordTextBox.Text;
				settingsSaveButton.Enabled = false;
				newPasswordTextBox.Text = string.Empty;
				newPasswordRetypeTextbox.Text = string.Empty;
			}
			else 
				statusLabel.Text = "Password not updated, retype is incorrect or password is too short";
		}

		private void mobileMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void landlineMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void sipMenuItem_Click(object sender, System.EventArgs e)
		{
			
			// Raises SelectedNumber with only SpeedDial set; no number is filled in.
			ContactFormEventArg arg = new ContactFormEventArg();
			arg.SpeedDial = true;
			if(selectedNumberHandler!=null)
				selectedNumberHandler.Invoke (this, arg);
		}

		private void newPasswordTextbox_TextChanged(object sender, System.EventArgs e)
		{
			// Any edit of the new password makes the update button usable again after a save
			// disabled it.
			settingsSaveButton.Enabled = true;
		}

		private void frmSettings_Load(object sender, System.EventArgs e)
		{
			try 
			{
				// Each .zip file in the Skins folder under the application base directory becomes
				// a skin name, taken without its extension. The name matching the stored skin is
				// preselected.
				string [] names = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins"),"*.zip");
				string fileName;
				foreach (string s in names) 
				{
					fileName = Path.GetFileNameWithoutExtension(s);
					cmbSkin.Items.Add(fileName);
					if(RegistrySetting.Skin.Equals(fileName))
						cmbSkin.SelectedItem = fileName;
				}
			}
			catch (DirectoryNotFoundException) 
			{
				// Returning here skips attaching the skin handler, so skin changes are not
				// reported when the folder is missing.
				MessageBox.Show("Skin directory missing, could not list any skins.");
				return;
			}
			
			// Attached after the list is filled so the initial selection neither raises
			// SkinChanged nor rewrites the registry.
			cmbSkin.SelectedIndexChanged += new EventHandler(cmbSkin_SelectedIndexChanged);

		}

		private void cmbCurrency_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Unknown text falls back to USD. The combo item order (Euro, US Dollar, Swedish
			// Krona, UK Pound) matches indices 0–3 in initWelvotecSettings. For example, "UK
			// Pound" maps to GBP.
			string currencyCode = "USD";
			switch (cmbCurrency.Text)
			{
				case "Euro":
					currencyCode = "EUR";
					break;
				case "US Dollar":
					currencyCode = "USD";
					break;
				case "UK Pound":
					currencyCode = "GBP";
					break;
				case "Swedish Krona":
					currencyCode = "SEK";
					break;
									
			}			
			// This handler is wired in InitializeComponent, so initWelvotecSettings setting
			// SelectedIndex also runs it and stores the same code back.
			BelbeVo.Settings.WelvotecRegistrySetting.Rate = currencyCode;
			if(exchangeRateChangedHandler!=null)
				exchangeRateChangedHandler.Invoke (this, e);

		}

		private void cmbSkin_SelectedIndexChanged(object sender, System.EventArgs e)
		{

			if(skinChangedHandler!=null)
			{
				// The skin name string is passed as the sender. The registry keeps the new skin
				// only when a subscriber exists.
				skinChangedHandler.Invoke (cmbSkin.Text, e); 
				BelbeVo.Settings.RegistrySetting.Skin = cmbSkin.Text;
			}
		}


		private void chkSound_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistrySetting.KeyPressBeep = chkSound.Checked;
		}

		private void SaveSIPbutton_Click(object sender, System.EventArgs e)
		{
			
			// An empty string means "not set": initWelvotecSettings treats it as disabled and
			// shows a default value instead.
			if ( !SipPortCheckBox.Checked)
			{
				RegistrySetting.SipPort = "";
			}
			else
			{
				RegistrySetting.SipPort = SipPortTextBox.Text;
			}

			// Use the RTP port range only when it is enabled, else clear it
			if ( !RtpPortCheckBox.Checked ) 
			{
				RegistrySetting.RtpPortLow = "";
				RegistrySetting.RtpPortHigh = "";
			}
			else
			{
				// check that RtpPortHigh is larger than RtpPortLow
				try
				{
					// The range is stored only when high >= low. For example, low 8000 and high
					// 8500 are saved, while low 9000 and high 8500 leave the previous registry
					// values unchanged without a message. Non-numeric text makes int.Parse throw
					// and shows the message below.
					if( int.Parse(RtpPortHighTextBox.Text) >=  int.Parse(RtpPortLowTextBox.Text))
					{
						RegistrySetting.RtpPortLow = RtpPortLowTextBox.Text;
						RegistrySetting.RtpPortHigh = RtpPortHighTextBox.Text;
					}
				}
				catch(Exception)
				{
					MessageBox.Show(this, "Port numbers need to be between 1025 and 65000");
				}
				
			}

			// Subscribers are notified after the registry values are written; the new ports are
			// meant to apply after a restart.
			updateSIPClickHandler.Invoke(sender, e);
			
			MessageBox.Show("You need to restart EltaRex for the new settings to work.");
			


		}

		private void RtpPortCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.RtpPortLowTextBox.Enabled = RtpPortCheckBox.Checked;
			this.RtpPortHighTextBox.Enabled = RtpPortCheckBox.Checked;
		}

		private void SipPortCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.SipPortTextBox.Enabled = SipPortCheckBox.Checked;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// Restores defaults. It fetches the SIP number from the web service using the current
			// PIN and password, appends the domain, and shows the result. It resets the SIP port
			// display to 5060 and clears the stored SIP port and RTP start port. Unchecking the
			// boxes also runs their CheckedChanged handlers, which disable the text boxes.
			string SIPAddress = BelbeVo.Settings.WebServiceHandler.GetInstance().getAccountSIPNumber(accountInfo.Pin, accountInfo.Password) + "@welvotec.example";
			this.SIPTextBox.Text= SIPAddress;
			SipPortCheckBox.Checked=false;
			SipPortTextBox.Enabled = false;
			SipPortTextBox.Text = 5060.ToString();
			RegistrySetting.SipPort="";
			RtpPortCheckBox.Checked=false;
			RtpPortHighTextBox.Enabled = false;
			RtpPortHighTextBox.Text = 0.ToString();
			RegistrySetting.RtpStartPort="";
			
			MessageBox.Show("You need to restart EltaRex for the new settings to work.");
			
		}

		private void cmbSoundDevice_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Both device combos send the pair of current selections, and the GUID result from
			// dxLoader is passed as the event sender.
			soundDevChangeHandler.Invoke(dxLoader.getSoundDevGuids((String)cmbSoundDevice.SelectedItem,(String)cmbCaptureDevice.SelectedItem), e); 
		}

		private void cmbCaptureDevice_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			captureDevChangeHandler.Invoke(dxLoader.getSoundDevGuids((String)cmbSoundDevice.SelectedItem,(String)cmbCaptureDevice.SelectedItem), e);
		}

		private void outputTrackBar_Scroll(object sender, System.EventArgs e)
		{
			if(masterVolCheckBox.Checked)
			{
				D.Write("Changing master volume: "+outputTrackBar.Value.ToString());
				// In master mode the trackbar runs 0–100 and is scaled to 0–65535, with
				// multiplication before division to keep integer precision. For example, 50 gives
				// 3276750/100 = 32767.
				SpeakerCtrl.SetVolume(65535*outputTrackBar.Value/100);
			}
			else
			{
				//change the playback volume for our app.
				D.Write("Changing app volume: "+outputTrackBar.Value);
				// In app mode the range is 0–10 and the gain is passed as the sender. For example,
				// a value of 8 gives gain 1.6.
				gain = ((TrackBar)sender).Value/5.0;
				playbackVolumeChangeHandler.Invoke(gain, e);
			}
		}

		

		private void inputTrackBar_Scroll(object sender, System.EventArgs e)
		{
			// The trackbar itself is the sender, so subscribers read its Value.
			captureVolumeChangeHandler.Invoke(sender, e);
		}

		private void frmSettings_Closed(object sender, System.EventArgs e)
		{
			// Runs only when the close was not cancelled. The saved strings are read back and
			// clamped by initSoundSettings; a master-mode value of 75 reloads as 10.
			RegistrySetting.InputVolume = inputTrackBar.Value.ToString();
			RegistrySetting.OutputVolume = outputTrackBar.Value.ToString();
		}


		private void masterVolCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			D.Write("Master volume: "+masterVolCheckBox.Checked);
			if(masterVolCheckBox.Checked)
			{
				// Entering master mode first remembers the app gain. Maximum is raised to 100
				// before Value is set, because TrackBar rejects a Value outside its range. A
				// system volume of 32767 shows as 32767*100/65535 = 49.
				gain = outputTrackBar.Value/5.0;
				outputTrackBar.TickFrequency = 10;
				outputTrackBar.Minimum = 0;
				outputTrackBar.Maximum = 100;
				outputTrackBar.Value = SpeakerCtrl.GetVolume()*100/65535;
			}
			else
			{
				// Leaving master mode lowers Maximum to 10 before restoring the value from gain,
				// for example 1.6*5 = 8. Subscribers are told only on this transition.
				outputTrackBar.TickFrequency = 1;
				outputTrackBar.Minimum = 0;
				outputTrackBar.Maximum = 10;
				outputTrackBar.Value = (int)(gain*5);
				masterVolumeCheckBoxChangeHandler.Invoke(sender, e);
			}
			
			
		}

		private void echoCancellationCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// The choice is stored first, then the event carries the current device GUIDs as
			// sender.
			RegistrySetting.EchoCanceling = echoCancellationCheckBox.Checked;
			echoCancelingChangedHandler.Invoke(dxLoader.getSoundDevGuids((String)cmbSoundDevice.SelectedItem,(String)cmbCaptureDevice.SelectedItem), e);
		}

		/// <summary>
		/// Enables or disables both device combos and the echo checkbox together and returns the
		/// value applied.
		/// </summary>
		public bool toggleEchoCancellingFeature(bool on)
		{
			cmbCaptureDevice.Enabled = on;
			cmbSoundDevice.Enabled = on;
			return echoCancellationCheckBox.Enabled = on;
				
		}
		public bool toggleEchoCancellingChkBox(bool check)
		{
			// When the value changes, setting Checked runs echoCancellationCheckBox_CheckedChanged
			// once initSoundSettings has attached it. That stores the setting and raises
			// echoCancelingChanged.
			echoCancellationCheckBox.Checked = check;
			
			return check;
		}
		#endregion
		#region public and private methods
		// Update settings
		private void chkAutoUpdate_CheckedChanged(object sender, System.EventArgs e)
		{
			RegistrySetting.AutoUpdate = chkAutoUpdate.Checked;
		}

		private void Update_Click(object sender, System.EventArgs e)
		{
			form.checkForUpdate(true);
		}

		private void chkAutoStart_CheckedChanged(object sender, System.EventArgs e)
		{
			// updateAutostart reads both checkboxes. The minimized option is only editable while
			// auto-start is checked.
			updateAutostart();
			RegistrySetting.AutoStart = chkAutoStart.Checked;
			chkMinimized.Enabled = chkAutoStart.Checked;
		}

		private void initWelvotecSettings()
		{
			chkSound.Checked = RegistrySetting.KeyPressBeep;
			chkAutoUpdate.Checked = RegistrySetting.AutoUpdate;
			chkAutoStart.Checked = RegistrySetting.AutoStart;
			chkMinimized.Checked = RegistrySetting.MinimizedStart;
			chkMinimized.Enabled = chkAutoStart.Checked;
			
			// A stored rate outside these four codes leaves the currency combo without a
			// selection.
			switch(WelvotecRegistrySetting.Rate)
			{
				case "EUR":
					cmbCurrency.SelectedIndex = 0;
					break;
				case "USD":
					cmbCurrency.SelectedIndex = 1;
					break;
				case "SEK":
					cmbCurrency.SelectedIndex = 2;
					break;
				case "GBP":
					cmbCurrency.SelectedIndex = 3;
					break;
			}

			// An empty registry value means the port setting is off. The box then shows a default
			// (RTP 8000–8500, SIP 5060) disabled, and the RTP checkbox is checked only when both
			// bounds are stored.
			this.RtpPortHighTextBox.Text = (RegistrySetting.RtpPortHigh==string.Empty) ? 8500.ToString() : RegistrySetting.RtpPortHigh;
			this.RtpPortHighTextBox.Enabled = (RegistrySetting.RtpPortHigh==string.Empty) ? false:true;
			this.RtpPortLowTextBox.Enabled = (RegistrySetting.RtpPortLow==string.Empty) ? false:true;
			this.RtpPortLowTextBox.Text = (RegistrySetting.RtpPortLow==string.Empty) ? 8000.ToString() : RegistrySetting.RtpPortLow;
			this.RtpPortCheckBox.Checked = (RegistrySetting.RtpPortHigh==string.Empty || RegistrySetting.RtpPortLow==string.Empty) ? false:true;
			
			this.SipPortTextBox.Text = (RegistrySetting.SipPort==string.Empty) ? 5060.ToString() : RegistrySetting.SipPort;
			this.SipPortTextBox.Enabled = (RegistrySetting.SipPort==string.Empty) ? false:true;
			this.SipPortCheckBox.Checked = (RegistrySetting.SipPort==string.Empty) ? false:true;
		}

		private void initSoundSettings()
		{
			//sound and vol stuff
			try
			{
				// If DirectX loading or device listing throws, both device combos are disabled and
				// a status message is shown. Volume loading below still runs.
				this.dxLoader = new DXLoader();

				System.Collections.ArrayList speakers = dxLoader.getSoundOutDevs();
				System.Collections.ArrayList micro  = dxLoader.getSoundCaptureDevs();
				foreach (BelbeVo.Entities.Device dev in speakers)
				{
					this.cmbSoundDevice.Items.Add(dev.Description);
					// Stored devices are matched by GUID string, and the combo is selected by
					// setting its Text to the description.
					if(RegistrySetting.OutputDev != string.Empty && RegistrySetting.OutputDev.Equals(dev.Guid.ToString()))
					{
						this.cmbSoundDevice.Text=dev.Description;
					}
				}

				this.cmbSoundDevice.SelectedIndexChanged += new EventHandler(cmbSoundDevice_SelectedIndexChanged);
				foreach (BelbeVo.Entities.Device dev in micro)
				{
					this.cmbCaptureDevice.Items.Add(dev.Description);
					if(RegistrySetting.InputDev != string.Empty && RegistrySetting.InputDev.Equals(dev.Guid.ToString()))
					{
						this.cmbCaptureDevice.Text=dev.Description;
					}
				}

				this.cmbCaptureDevice.SelectedIndexChanged += new EventHandler(cmbCaptureDevice_SelectedIndexChanged);
				
			}
			catch(Exception )
			{
				this.cmbCaptureDevice.Enabled=false;
				this.cmbSoundDevice.Enabled=false;
				this.lblDXStatus.Text="DirectX not installed, VoIP features not enabled";
			}
			//Input volume
			if(RegistrySetting.InputVolume != string.Empty)
			{
				// The stored volume is clamped to the trackbar range, and an empty value defaults
				// to 8.
				int setVal = int.Parse(RegistrySetting.InputVolume);
				if(setVal > this.inputTrackBar.Maximum)
					this.inputTrackBar.Value = this.inputTrackBar.Maximum;
				else if(setVal < this.inputTrackBar.Minimum)
					this.inputTrackBar.Value = this.inputTrackBar.Minimum;
				else
					this.inputTrackBar.Value = setVal;
			}
			else
				this.inputTrackBar.Value = 8;

			//output volume
			if(RegistrySetting.OutputVolume != string.Empty)
			{
				int setVal = int.Parse(RegistrySetting.OutputVolume);
				if(setVal > this.outputTrackBar.Maximum)
					this.outputTrackBar.Value = this.outputTrackBar.Maximum;
				else if(setVal < this.outputTrackBar.Minimum)
					this.outputTrackBar.Value = this.outputTrackBar.Minimum;
				else
					this.outputTrackBar.Value = setVal;
			}
			else
				this.outputTrackBar.Value = 8;

			// Set before the handler is attached so loading neither writes back nor raises
			// echoCancelingChanged.
			this.echoCancellationCheckBox.Checked = RegistrySetting.EchoCanceling;
			this.echoCancellationCheckBox.CheckedChanged += new EventHandler(echoCancellationCheckBox_CheckedChanged);
		}

		private void initAccountSettings()
		{
			//account
			pinTextbox.Text = accountInfo.Pin;
			settingsSaveButton.Enabled = false;
			DisplayNameTextBox.Text = accountInfo.DisplayName;
			SIPTextBox.Text = accountInfo.RegisterAddress;
			landlineTextBox.Text = accountInfo.Landline;
			mobileTextBox.Text = accountInfo.Mobile;
			emailtextBox.Text = accountInfo.Email;
			
			// The combo holds Country objects; the one whose CountryCode equals the account's
			// Location is preselected.
			foreach (Country country in accountInfo.Locations)
			{
				cmbLocation.Items.Add (country);

				if(country.CountryCode.Equals(accountInfo.Location))
				{
					cmbLocation.SelectedItem= country;
				}
			}
		}
		private void updateAccount_Click(object sender, System.EventArgs e)
		{
			accountInfo.Landline = landlineTextBox.Text;
			accountInfo.DisplayName = DisplayNameTextBox.Text;
			accountInfo.Mobile = mobileTextBox.Text;
			accountInfo.Email = emailtextBox.Text;
			// Location changes only when something is selected. The accountInfo fields are already
			// overwritten even if saveInfo then throws.
			if (cmbLocation.SelectedItem != null)
				accountInfo.Location = ((Country)cmbLocation.SelectedItem).CountryCode;

			try
			{
				accountInfo.saveInfo();
				statusLabel.Text = "Account settings saved";
			}
			catch (Exception)
			{
				statusLabel.Text = "Unable to save settings, please try again later";
			}

		}

		private void chkMinimized_CheckedChanged(object sender, System.EventArgs e)
		{
			updateAutostart();
			RegistrySetting.MinimizedStart = chkMinimized.Checked;
		}

		private void updateAutostart()
		{
			// Auto-start is turned off first, then turned back on with new parameters when
			// checked. For example, auto-start plus minimized gives "-autologin -minimized".
			AutoStart.Current.EnabledThroughStartupMenu = false;
			if (chkAutoStart.Checked)
			{
				string param = "-autologin";
				if (chkMinimized.Checked)
				{
					param += " -minimized";
				}
				AutoStart.Current.CommandlineParameters = param;
				AutoStart.Current.EnabledThroughStartupMenu = true;
			}
			else
			{
				AutoStart.Current.EnabledThroughStartupMenu = false;
			}
		}

		#endregion

		private void refresh_Click(object sender, System.EventArgs e)
		{
			// Outlook contacts are refreshed only when RegistrySetting.UseOutlook is set.
			contactList.refreshVALBERELContacts();
			if (RegistrySetting.UseOutlook)
				contactList.refreshOutlookContacts();
		}

		private void synchronize_Click(object sender, System.EventArgs e)
		{
			// Delegates synchronisation to contactList.syncronize.
			contactList.syncronize();
		}
	}
}
