/*
 * Runs the softphone's main window. The constructor loads the account, contacts and codec names
 * and starts an update check; the Load handler fills the actions table, applies the XML skin and
 * starts the SIP engine in sp. Skin buttons reach their handlers through the actions table by
 * action name. The GREEN path picks between a web-service callback and a direct SIP call from the
 * state of sp, its current call and the saved callback state, while the RED path hangs up or
 * rejects. Results from the web service and the update thread come back onto the window thread
 * through BeginInvoke.
 */
using System;
using System.Collections;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.Net;
using System.Xml;
using System.IO;
using System.Diagnostics;

using BelbeVo.com.welvotec.www;
using BelbeVo.Settings;
using BelbeVo.Skin;
using BelbeVo.Entities;
using BelbeVo.Debug;
using System.Threading;
using System.Runtime.InteropServices;
using BelbeVo.Forms.Messaging;

namespace BelbeVo
{
	/// <summary>
	/// The main form of the softphone.
	/// </summary>
	internal partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Last rate fetched by BalanceCallback. A negative value marks it as unknown, and the
		/// balance is then shown as "?".
		/// </summary>
		private double			exchangeRate	= -1;
		private ContextMenu		contextMenu;
		/// <summary>
		/// Created on the first miContacts_Click and kept, so later clicks show the same form
		/// again.
		/// </summary>
		private frmContactList	contacts;
		/// <summary>
		/// Created on the first miSettings_Click and kept. Many handlers test it for null before
		/// toggling echo cancelling.
		/// </summary>
		private frmSettings		settings;
		private NotifyIcon		trayIcon;
		private frmMissedCalls	missedCallsFrm;
		private frmNewVersion	newVersion;
		internal AccountInfo	accountInfo;
		/// <summary>
		/// Set to true in MainForm_Load when initSoftPhone returns -1.
		/// </summary>
		public	bool			sipPortBusy	= false;
		
		/// <summary>
		/// Built in the constructor so that work on other threads can be handed to the window
		/// thread. startNotifier takes a single message string as its argument to BeginInvoke.
		/// </summary>
		internal DelegateUpdateAvailable	delegateUpdateAvailable;
		internal DelegateStartNotifier startNotifier;
		/// <summary>
		/// Return code of initSoftPhone, read only in MainForm_Load.
		/// </summary>
		int				ret				= 0;
		/// <summary>
		/// A new thread is made for each checkForUpdate call that passes its test.
		/// </summary>
		private System.Threading.Thread updateChecker;
		private BelbeVo.Settings.UpdateWorker updateWorker;
		
        private System.DateTime cStamp;
        
        //Mouse coords.
		private	int startMouseX;
		private	int startMouseY;
		private System.Windows.Forms.MenuItem miExit;
		private System.Windows.Forms.MenuItem miMinimize;
		private System.Windows.Forms.MenuItem miHide;
		private System.Windows.Forms.MenuItem miRestore;
		private System.Windows.Forms.MenuItem miAnswere;
		private System.Windows.Forms.MenuItem miHangUp;
		/// <summary>
		/// Rebuilt by every setXMLSkin call, which also clears the old one from Controls.
		/// </summary>
		private BelbeVo.Skin.Display display;

		/// <summary>Required designer variable.</summary>
		private System.Windows.Forms.MenuItem miContacts;
		private System.Windows.Forms.MenuItem miBalance;
		private System.Windows.Forms.MenuItem miHomePage;
		private System.Windows.Forms.MenuItem miSeparator;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem miMissedCalls;
		/// <summary>
		/// Assigned in MainForm_Load. Load also uses it as a flag that setup has already run.
		/// </summary>
		private MyDebug D;
		
		/// <summary>
		/// Maps skin action names such as "dtmf" or "hangup" to handlers. It is filled in
		/// MainForm_Load before setXMLSkin hands it to each skin Button.
		/// </summary>
		private Hashtable actions = new Hashtable();
		private System.Windows.Forms.MenuItem miAbout;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.MenuItem miHelp;
		private TaskbarNotifier taskbarNotifier;
		
		/// <summary>
		/// The SIP engine. It stays null when it could not start, and most handlers test it before
		/// doing any SIP work.
		/// </summary>
		private Softphone sp;
		
		
		private BelbeVo.Settings.ContactList contactList;

		public MainForm(string pin, string password, bool minimized)
		{
			InitializeComponent();
			
			// These delegates must exist before checkForUpdate starts its worker.
			this.delegateUpdateAvailable = new DelegateUpdateAvailable(this.updateAvailable);
			this.startNotifier = new DelegateStartNotifier(this.showTaskbarNotifier);

            accountInfo = AccountInfo.GetInstance(); 
			contactList = BelbeVo.Settings.ContactList.getInstance(); 
			
			contactList.refreshVALBERELContacts();
			
			// Registers the four codec names that LoadCodecs can match. These strings must equal
			// the names stored in RegistrySetting.Codecs.
			RegistrySetting.supportedCodecs.Add(new CodecType("iLBC", RTP.AVP.iLBC));
			RegistrySetting.supportedCodecs.Add(new CodecType("GSM", RTP.AVP.GSM));
			RegistrySetting.supportedCodecs.Add(new CodecType("aLAW", RTP.AVP.PCMA));
			RegistrySetting.supportedCodecs.Add(new CodecType("uLAW", RTP.AVP.PCMU));

			if (RegistrySetting.UseOutlook)
			{
				// Extra contacts are loaded only when the UseOutlook setting is on.
				contactList.refreshOutlookContacts();
			}
			
			// Minimized and off the taskbar before the handle is made: a later change of
			// ShowInTaskbar makes the handle anew, and the update check may report meanwhile.
			if (minimized)
			{
				this.WindowState = FormWindowState.Minimized;
				this.ShowInTaskbar = false;
			}

			// Check for new update (the worker reports through Invoke, which needs the handle)
			this.CreateHandle();
			// Passing false means the check runs only when the AutoUpdate setting is on.
			this.checkForUpdate(false);

			// Setup the tray icon and form icon with default values
			InitializeTrayIcon();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}

                // trayIcon is made at the end of the constructor, so it exists by the time the
                // form is disposed.
                trayIcon.Dispose();

                if (contacts != null)
                {
                    contacts.Close();
                }
				
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Initialize sound etc. when application has loaded.
		/// </summary>
		private void InitializeDisplay()
		{
			miBalance_Click(null, null);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.miAnswere = new System.Windows.Forms.MenuItem();
			this.miHangUp = new System.Windows.Forms.MenuItem();
			this.miContacts = new System.Windows.Forms.MenuItem();
			this.miBalance = new System.Windows.Forms.MenuItem();
			this.miMissedCalls = new System.Windows.Forms.MenuItem();
			this.miHomePage = new System.Windows.Forms.MenuItem();
			this.miSeparator = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.miAbout = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miAnswere,
																						this.miHangUp,
																						this.miContacts,
																						this.miBalance,
																						this.miMissedCalls,
																						this.miHomePage,
																						this.miSeparator,
																						this.miHelp,
																						this.miAbout,
																						this.miExit});
			this.contextMenu.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// 
			// miAnswere
			// 
			this.miAnswere.Index = 0;
			this.miAnswere.Text = "Answer";
			this.miAnswere.Visible = false;
			this.miAnswere.Click += new System.EventHandler(this.callButton_Click);
			// 
			// miHangUp
			// 
			this.miHangUp.Index = 1;
			this.miHangUp.Text = "Hang Up";
			this.miHangUp.Visible = false;
			this.miHangUp.Click += new System.EventHandler(this.redPhoneButton_Click);
			// 
			// miContacts
			// 
			this.miContacts.Index = 2;
			this.miContacts.Text = "Contacts";
			this.miContacts.Click += new System.EventHandler(this.miContacts_Click);
			// 
			// miBalance
			// 
			this.miBalance.Index = 3;
			this.miBalance.Text = "Update Balance";
			this.miBalance.Click += new System.EventHandler(this.miBalance_Click);
			// 
			// miMissedCalls
			// 
			this.miMissedCalls.Index = 4;
			this.miMissedCalls.Text = "View missed calls";
			this.miMissedCalls.Click += new System.EventHandler(this.miMissedCalls_Click);
			// 
			// miHomePage
			// 
			this.miHomePage.Index = 5;
			this.miHomePage.Text = "www.welvotec.example";
			this.miHomePage.Click += new System.EventHandler(this.miHomePage_Click);
			// 
			// miSeparator
			// 
			this.miSeparator.Index = 6;
			this.miSeparator.Text = "-";
			// 
			// miHelp
			// 
			this.miHelp.Index = 7;
			this.miHelp.Text = "Help";
			this.miHelp.Click += new System.EventHandler(this.miHelp_Click);
			// 
			// miAbout
			// 
			this.miAbout.Index = 8;
			this.miAbout.Text = "About";
			this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
			// 
			// miExit
			// 
			this.miExit.Index = 9;
			this.miExit.Text = "Exit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "welvotec.chm";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.ActiveBorder;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ContextMenu = this.contextMenu;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.helpProvider1.SetHelpKeyword(this, "");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.TableOfContents);
            this.helpProvider1.SetHelpString(this, "");
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "MainForm";
            this.helpProvider1.SetShowHelp(this, true);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EltaRex";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseMove);

        }

		#endregion
		
		/// <summary>
		/// Handle the tray icon. Add common icons.
		/// Add event handlers.
		/// </summary>
		/// <remarks>
		/// The normal icon is default loaded in the form constructor.
		/// </remarks>
		private void InitializeTrayIcon()
		{
			// The icon shares the form's context menu, so the Answer and Hang Up items shown by
			// setGreenTrayIcon appear in both places.
			trayIcon = new NotifyIcon();

			trayIcon.Text = "EltaRex";
			trayIcon.Visible = true;
			
			// restoreTrayIcon sets the icon back to this same form icon after a call.
			trayIcon.Icon = this.Icon;
			
			trayIcon.ContextMenu = contextMenu;
			
			trayIcon.DoubleClick += new EventHandler(this.trayIcon_DoubleClick);
			trayIcon.Click += new EventHandler(this.trayIcon_Click);
		}

		#region Eventhandlers for TaskbarNotifier
		private void TitleClick(object obj, EventArgs arg)
		{
			string url = "http://www.welvotec.example/";
			
			try
			{
				// Process.Start with a URL opens it in the default browser.
				Process.Start(url);
			}
			catch (System.ComponentModel.Win32Exception noBrowser)
			{
				// The message is shown only for this one error code. Any other Win32Exception is
				// caught without notice.
				if (noBrowser.ErrorCode == -2147467259)
					MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			}
			catch (System.Exception)
			{
				MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			}			
		}

		/// <summary>
		/// Brings the main window back when the notifier body is clicked.
		/// </summary>
		private void ContentClick(object obj, EventArgs arg)
		{
			this.Show();
		}

		private void CloseClick(object obj, EventArgs arg)
		{
		}
		#endregion
		
		private void InitializeGraphics()
		{
			GraphicsPath gPath = new GraphicsPath();
			
			
		}
		
		/// <summary>
		/// Builds the shape of a skin from the image in the fixed file background.png, which is
		/// read from the working directory.
		/// </summary>
		private GraphicsPath calculateBgPath(string bg)
		{
			FileStream fs		= File.OpenRead("background.png");
			Bitmap bmp			= (Bitmap)Image.FromStream(fs);
			// Only opaque pure white counts as background. A white pixel with any other alpha
			// value becomes part of the shape.
			Color bg_color		= Color.FromArgb(255, 255, 255);
			GraphicsUnit guint	= GraphicsUnit.Pixel;

			// The loops index the pixels as (j, i), column j of row i,
			// so every pixel is visited. Any pixel that is not pure white becomes a 1x1
			// rectangle in the path.
			RectangleF rf		= bmp.GetBounds(ref guint);
			int width			= Convert.ToInt32(rf.Width);
			int height			= Convert.ToInt32(rf.Height);
			
			int i;
			GraphicsPath grpath	= new GraphicsPath();
			
			for (i = 0; i < height; i++)
				for (int j = 0; j < width; j++)
				{
					// Example: in a 3x2 bitmap with a single white pixel, the path receives five
					// 1x1 rectangles.
					if (bmp.GetPixel(j, i) != bg_color)
					{
						grpath.AddRectangle(new Rectangle(j, i, 1, 1));
					}
				}

			return grpath;
		}

		#region Skins
		/// <summary>
		/// Rebuilds the whole window from a named skin. It sets the background and shape, creates
		/// the display and wires its icons, adds one Button per skin node, then refreshes the
		/// balance.
		/// </summary>
		public void setXMLSkin(string name)
		{
			// Clearing removes the old display and buttons, so switching skins does not leave
			// controls stacked on top of each other.
			this.Controls.Clear();
			
			XmlSkin skin = new XmlSkin(name, this);

			XmlElement backgroundTmp = (XmlElement)skin.doc.SelectSingleNode("//s:skin/s:background", skin.nsmgr);
			string bgName = ((XmlElement)backgroundTmp.SelectSingleNode("s:picture", skin.nsmgr)).GetAttribute("ref");
			// A skin whose background picture reference is missing from its pictures table shows a
			// message and asks the application to exit.
			if(skin.pictures[bgName] == null)
			{
				MessageBox.Show("The skin " + name + " is invalid: there must be a background image!");
				Application.Exit();
			}
			this.BackgroundImage = (Bitmap)skin.pictures[bgName];

			// When the area points give a path, the window takes the size of its bounds and is
			// clipped to it. Example: points spanning 200 by 300 give a 200x300 window. Without a
			// path, the window is unclipped and sized to the background image, or 100x10 when
			// there is none.
			GraphicsPath path = skin.getPath(backgroundTmp.SelectNodes("s:area/s:point", skin.nsmgr));
			if(path != null)
			{
				RectangleF rect = path.GetBounds();
				this.Size = new Size((int)rect.Width, (int)rect.Height);
				this.Region = new Region(path);
			}
			else
			{
				this.Region = null;
				
				if (this.BackgroundImage != null)
				{
					this.Size = this.BackgroundImage.Size;
				}
				else
					this.Size = new Size(100, 10);
			}

			XmlElement displayNode = (XmlElement)skin.doc.SelectSingleNode("//s:skin/s:display", skin.nsmgr);
			this.display = new BelbeVo.Skin.Display(displayNode, skin);
			this.Controls.Add(this.display);
            // Each display icon is optional and is wired only when the skin defines it.
            if (display.iAddress != null)
            {
                display.iAddress.Click += new System.EventHandler(this.miContacts_Click);
            }
            if (display.iAccount != null)
            {
                display.iAccount.Click += new System.EventHandler(this.miHomePage_Click);
            }
            if (display.iHelp != null)
            {
                display.iHelp.Click += new System.EventHandler(this.miHelp_Click);
            }
            if (display.iExit != null)
            {
                display.iExit.Click += new System.EventHandler(this.miExit_Click);
            }
            if (display.iMinimize != null)
            {
                display.iMinimize.Click += new System.EventHandler(this.miMinimize_Click);
            }
            if (display.iSMS != null)
            {
                display.iSMS.Click += new System.EventHandler(this.sms_Click);
            }
            if (display.iSetting != null)
            {
                display.iSetting.Click += new System.EventHandler(this.miSettings_Click);
            }

            // Maps the saved callback state to the display label. An unknown value leaves
            // CallState as the Display made it.
            if (WelvotecRegistrySetting.CallbackState.Equals("usehome"))
            {
                display.CallState = "Phone";
            }
            if (WelvotecRegistrySetting.CallbackState.Equals("usemobile"))
            {
                display.CallState = "Mobile";
            }
            if (WelvotecRegistrySetting.CallbackState.Equals("usepc"))
            {
                display.CallState = "PC";
            }
			XmlNodeList buttonList = skin.doc.SelectNodes("//s:skin/s:button-list/s:button", skin.nsmgr);
			foreach(XmlElement node in buttonList)
			{
				// The Button receives actions so that its action name selects its Click handler.
				BelbeVo.Skin.Button button = new BelbeVo.Skin.Button(node, skin, actions);
                // The button whose action equals the saved state starts active. For example, the
                // "usepc" button is active when CallbackState is "usepc".
                if (button.Act.Equals(WelvotecRegistrySetting.CallbackState))
                {
                    button.Active = true;
                }
				this.Controls.Add(button);
			}

			// Asks for the balance again so the new display shows it.
			miBalance_Click(null, null);
			
			D.Write("setXMLSkin is done");
		}

        private void numberCallback(object sender, EventArgs e)
        {
            // Copies the button's Data string into the dialled number.
            this.display.Number = ((BelbeVo.Skin.Button)sender).Data;
        }

		private void openURL_Click(object sender, EventArgs e)
		{
			string url = ((BelbeVo.Skin.Button)sender).Data;
            // Only Data starting with "http" is opened. Any other value is ignored.
            if (url.StartsWith("http"))
            {
                try
                {
                    Process.Start(url);
                }
                catch (System.ComponentModel.Win32Exception noBrowser)
                {
                    if (noBrowser.ErrorCode == -2147467259)
                        MessageBox.Show("Could not launch browser, enter " + url + " manually.");
                }
                catch (System.Exception)
                {
                    MessageBox.Show("Could not launch browser, enter " + url + " manually.");
                }			
            }
		}

        private void clearCallback(object sender, EventArgs e)
        {
            D.Write("Clear button clicked!");
            // Does the same as the Backspace key in MainForm_KeyPress.
            this.display.BackStep();
        }
		#endregion
		
        //initialize mouse position
		private void MainForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// Records the press point in client coordinates; MouseMove measures the drag from
				// it.
				startMouseX = e.X;
				startMouseY = e.Y;
			}
		}
		
        //event when mouse moves
		private void MainForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				
                // e.X and e.Y are relative to the moving window, so each event shifts the window
                // by its offset from the press point. Example: pressed at (10,5), mouse now at
                // (30,8), so the window moves by (20,3).
                this.Location = new Point((this.Location.X + e.X) - startMouseX,(this.Location.Y+ e.Y) - startMouseY);
			}
		}
		
		private void miExit_Click(object sender, EventArgs e)
		{
			exitApplication();
		}

		/// <summary>
		/// Shuts down in order: close the contact list, hang up through the RED handler, clean up
		/// the engine, then dispose and close the form and exit the application.
		/// </summary>
		internal void exitApplication()
		{
			//close contact list if visible
			if (contacts != null && contacts.IsDisposed == false)
			{
				contacts.Close();
			}
			
			
			//hangup
			redPhoneButton_Click(new object(), new EventArgs());
			
			if (sp != null)
			{
				sp.Cleanup(null, null);
			}
			
			this.Dispose(true);
			this.Close();
			
			Application.Exit();
		}
		private void miMinimize_Click(object sender, EventArgs e)
		{
			D.Write("MainForm.Minimize()");
			// Hides the window instead of minimizing it; a double-click on the tray icon brings it
			// back.
			this.Hide();
		}
		private void numberButton_Click(object sender, EventArgs e)
		{
            if (sender != null)
			{
				BelbeVo.Skin.Button numberButton = (BelbeVo.Skin.Button)sender;
                // A press held longer than 700 ms adds the button's second character when Data has
                // more than one. Example: Data "0+" held for 900 ms adds '+', and held for 200 ms
                // adds '0'.
                TimeSpan diff = numberButton.MouseUpTime.Subtract(numberButton.MouseDownTime);
                if (diff.TotalMilliseconds > 700 && numberButton.Data.Length > 1)
                {
                    this.display.addChar(numberButton.Data[1]);
                }
                else 
                {
                    this.display.addChar(numberButton.Data[0]);
                }
			
				if (sp != null)
				{
					lock (sp)
					{
						// A tone is sent only during a connected call, and it always uses the
						// first character, even on a long press.
						if (sp.Call != null && sp.Call.connected)
							sp.PlayDTMF(numberButton.Data[0]);
					}
				}

				numberButton.Invalidate();
			}
		}
		private void cancelButton_Click(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Takes one of three paths. With no engine it always asks the web service for a callback.
		/// With an engine but no call it makes a SIP call or a callback. With an unconnected call
		/// it answers. A connected call leaves nothing to do.
		/// </summary>
		private void callButton_Click(object sender, EventArgs e)
		{
			D.Write("User pressed GREEN button");
			WebServiceHandler webServiceHandler = WebServiceHandler.GetInstance();
			
			if (sp == null)
			{
				string message = String.Empty;
				string type = string.Empty;
				
				// The number is lowercased, so a SIP-style address typed in capitals matches the
				// contact lookup in lowercase.
				string number = this.display.Number.ToLower();
				
				D.Write("PSTN-PSTN callback, num: " + number);
				if (number == string.Empty)
				{
					return;
				}
				
				// Saved state maps to a callback type: "usehome" gives H and "usemobile" gives M.
				// Any unknown state leaves the type empty and still calls the service.
				switch (WelvotecRegistrySetting.CallbackState)
				{
					case "usehome":
						type = "H";
						break;
					case "usepc":
						type = "SIP disabled";
						message = "VoIP features are not enabled.";
						break;
					case "usemobile":
						type = "M";
						break;
					default:
						break;
				}
				// If callback not enabled, don't make PSTN-PSTN call.
				
				if ( ! type.Equals("SIP disabled") )
                {
					// An empty message after this call means success. Otherwise the message holds
					// the text to show.
					webServiceHandler.InitializeCall(number, type, ref message);
                }

				if (message == string.Empty)
				{
					// The display shows the contact name when one matches, else the raw number.
					// Example: "Calling: 12345".
					string disp = this.contactList.getNameByNumber(number);
					if (disp != String.Empty)
					{
						message = disp;
					}
					else
					{
						message = number;
					}
					message = message.Insert(0, "Calling: ");
					
					this.BeginInvoke(this.startNotifier, new object[] {message});
				}
				display.Message = message;
				return;
			}

			if (sp != null && sp.Call == null)
			{
				// Dots are trimmed only at the two ends of the string, so inner dots survive for
				// the address test below.
				string num = this.display.Number.Trim(new char[] {'.'});
				if (WelvotecRegistrySetting.CallbackState.Equals("usepc"))
				{
					// Under "usepc", text with '.' or '@' is treated as a SIP address. Example:
					// "User@Host" becomes "sip:user@host".
					if (num.IndexOf(".") != -1 || num.IndexOf("@") != -1)
					{
						string message = "";
						
						// add sip:
						string tmp = num.ToLower();
						tmp = tmp.Replace("\n", "");
						if (tmp.IndexOf("sip:") == -1)
						{
							tmp = "sip:" + tmp;
						}
						
						if ( ! RegistrySetting.DisableSIP )
						{
							message = String.Concat("Calling:\t", tmp);
							this.BeginInvoke(this.startNotifier, new object[] {message});
							try
							{
								D.Write("Direct sip call to: " + tmp);
								// The call is started inside the user agent lock. Echo cancelling
								// is switched off in the settings form for the call, and
								// redPhoneButton_Click switches it back on.
								sp.SipUA.Lock();
								sp.Call = sp.SipUA.StartCall(tmp);
								
								if (settings != null)
								{
									settings.toggleEchoCancellingFeature(false);
								}
							}
							catch(SIP.TransportException transportException)
							{
								// A transport error clears the call, so the next GREEN press takes
								// the no-call path again.
								display.Message = "Error calling " + tmp + ": " + transportException.Message;
								sp.Call = null;
							}
							finally
							{
								sp.SipUA.Unlock();
							}
						}
						else
						{
							message = "SIP not enabled in settings.";
						}
						
						// On success this shows the same "Calling:" text the notifier got.
						display.Message = message;
						return;
					}
				}

				// sip call not enabled or number is number

				string result = String.Empty;
				string type = String.Empty;
				string number = display.Number.ToLower();
				
				D.Write("num: " + number);
				if (number == string.Empty) 
				{
					return;
				}

				switch (WelvotecRegistrySetting.CallbackState)
				{
					case "usehome":
						type = "H";
						break;
					case "usepc":
						type = "I";
						// call back using SIP
						sp.AcceptIncomingSIP = true;
						if (settings != null)
						{
							settings.toggleEchoCancellingFeature(false);
						}
						break;
					case "usemobile":
						type = "M";
						break;
					default:
						break;
				}

				// The third argument receives the result text, not a number. An empty value
				// means success, as in the path above.
				webServiceHandler.InitializeCall(number, type, ref result);
				if (result == string.Empty)
				{
					string disp = this.contactList.getNameByNumber(number);
					if (disp != String.Empty)
					{
						result = disp;
					}
					else
					{
						result = number;
					}

					result = result.Insert(0, "Calling: ");
					
					this.BeginInvoke(this.startNotifier, new object[] {result});
				}	
				display.Message = result;
                return;
			}

			// Here sp.Call is not null, since the branch above handled that case, so this answers
			// a ringing call.
			if (sp != null && !sp.Call.connected)
			{	
				try
				{
					sp.SipUA.Lock();
					// The ring stops before the call is accepted, and the state text is sent
					// through the engine's own change event.
					sp.InbRing.StopRing();
					sp.TellStateChange("Establishing call...");

					sp.SipUA.AcceptCall(sp.Call);
					
				}
				catch (SIP.TransportException transportException)
				{
					D.Write(transportException.Message);
				}
				finally
				{
					sp.SipUA.Unlock();
				}
			}
		}

		private void miSettings_Click(object sender, EventArgs e)
		{
			// test if settings form is not open
			if (settings == null)
			{
				// On first use the form is created, its nine events are wired to handlers here,
				// and it is placed beside the main window.
				settings = new frmSettings(this);
				lock(settings)
				{
					settings.ExchangeRateChanged +=
						new EventHandler(this.miBalance_Click);
					
					settings.SkinChanged += 
						new EventHandler(this.settings_SkinChanged);
					
					settings.UpdateSIPClick +=
						new EventHandler(this.settings_UpdateSIPClick);
					
					settings.SoundDevChange +=
						new EventHandler(this.settings_SoundDevChange);
					
					settings.PlaybackVolumeChange +=
						new EventHandler(this.settings_PlaybackVolumeChange);
					
					settings.CaptureDevChange +=
						new EventHandler(this.settings_CaptureDevChange);
					
					settings.CaptureVolumeChange +=
						new EventHandler(this.settings_CaptureVolumeChange);
					
					settings.masterVolumeCheckBoxChange +=
						new EventHandler(this.settings_masterVolumeCheckBoxChange);
					
					settings.echoCancelingChanged +=
						new EventHandler(this.settings_echoCancelingChanged);

						Rectangle siz = Screen.PrimaryScreen.WorkingArea;
						int topLoc=this.Location.Y;
						Point loc;
						
						// If the form would pass the right edge of the working area, it goes 40 px
						// to the left of the main window, else 40 px to the right. Example: main
						// window at X 1000 with width 300, settings width 400, screen width 1600:
						// 1700 > 1600, so X = 560.
						if (Location.X + base.Width + settings.Width > siz.Width)
							loc = new Point(this.Location.X - settings.Width - 40, topLoc);
						else
							loc = new Point(this.Location.X + base.Width + 40, topLoc);
						
						settings.Location = loc;
						
						settings.StartPosition = FormStartPosition.Manual;
						settings.Show();
					}
			}
			else if (settings.WindowState == FormWindowState.Minimized)
			{
				settings.WindowState = FormWindowState.Normal;
			
				settings.Show();
				settings.Focus();
				this.Invalidate();
				
			}
			else
			{
				settings.Show();
				settings.Focus();
				this.Invalidate();
			}
		}

		private void miContacts_Click(object sender, EventArgs e)
		{
			// Same placement rule as the settings form, also with a 40 px gap.
			if (contacts == null)
			{
				contacts = new frmContactList();
				
				contacts.SelectedNumber += 
					new ContactFormHandler(this.contacts_SelectedNumber);

					Rectangle siz = Screen.PrimaryScreen.WorkingArea;
					Point loc;
					int topLoc=this.Location.Y;
					if (Location.X + base.Width + contacts.Width > siz.Width)
						loc = new Point(this.Location.X - contacts.Width - 40, topLoc);
					else
						loc = new Point(this.Location.X + base.Width + 40, topLoc);

					contacts.Location = loc;
					
					contacts.StartPosition = FormStartPosition.Manual;
						contacts.Show();
				}
			else if (contacts.WindowState == FormWindowState.Minimized)
			{
				contacts.WindowState = FormWindowState.Normal;

				contacts.Show();
				contacts.Focus();
				this.Invalidate();
			}
			else
			{
				contacts.Show();
				contacts.Focus();
				this.Invalidate();
				
			}
		}

		private void contacts_SelectedNumber(object sender, ContactFormEventArg arg)
		{
			this.display.Number = arg.Number;
			// A speed-dial pick calls at once, with null EventArgs.
			if (arg.SpeedDial)
			{
				callButton_Click(this, null);
			}
		}
		
		/// <summary>
		/// The callback thread of the asynchronous web call hands this to the window's thread,
		/// which writes the display. The exchange rate is fetched synchronously here, and a
		/// negative value means it is unavailable, shown as "?".
		/// </summary>
		private void BalanceCallback(IAsyncResult ar)
		{
			try
			{
				if (this.InvokeRequired)
				{
					this.BeginInvoke(new AsyncCallback(this.BalanceCallback), new object[] {ar});
					return;
				}
				com.welvotec.www.ServiceService ws = 
					(com.welvotec.www.ServiceService)ar.AsyncState;
				WebServiceHandler wsHandler = WebServiceHandler.GetInstance();
				exchangeRate = wsHandler.GetExchangeRate(this.accountInfo.Pin, 
					this.accountInfo.Password, BelbeVo.Settings.WelvotecRegistrySetting.Rate);
				
				// When the rate is unknown, the call returns before EndgetCredits runs.
				if(exchangeRate < 0)
				{
					this.display.Saldo = "?";
					return;
				}
				int credits = ws.EndgetCredits(ar);
				
				// Zero or negative credits count as low and add a refill message after the
				// balance.
				bool lowcredits = (credits < 1);
				
				// The credits are divided by 100 and then multiplied by the rate. Example: 250
				// credits at rate 1.5 give 3.75.
				decimal exchangedAmount = (decimal)((double)credits / 100 * exchangeRate);
				string tmp = String.Empty;

				if(exchangedAmount < 0)
				{
					tmp = "? "+BelbeVo.Settings.WelvotecRegistrySetting.Rate;
				}
				else
				{
					// Decimal.Round rounds halves to even, so 3.745 shows as 3.74. A currency code
					// outside these four leaves the balance text empty.
					switch (BelbeVo.Settings.WelvotecRegistrySetting.Rate)
					{
						case "USD":
							tmp = "$ "+Decimal.Round(exchangedAmount, 2).ToString();
							break;
						case "GBP":
							tmp = "£ "+Decimal.Round(exchangedAmount, 2).ToString();
							break;
						case "SEK":
							tmp = Decimal.Round(exchangedAmount, 2).ToString()+" kr";
							break;
						case "EUR":
							tmp = "€ "+Decimal.Round(exchangedAmount, 2).ToString();
							break;
						default:
							break;
					}
				}
				display.Saldo = tmp;
				
				if (lowcredits)
					display.Message = "Please refill telecom credits.";
			}
			catch (WebException)
			{
				display.Message = "No Network.";
			}
			catch (Exception)
			{
				display.Message = "Internal error.";
			}
		}

		/// <summary>
		/// Only starts the request; BalanceCallback writes the result once it arrives.
		/// </summary>
		private void miBalance_Click(object sender, EventArgs e)
		{
			try
			{
				WebServiceHandler wsHandler = WebServiceHandler.GetInstance();
				
				AsyncCallback cb = new AsyncCallback(this.BalanceCallback);
				
				wsHandler.AsyncGetBalance(this.accountInfo.Pin, 
					this.accountInfo.Password, "", cb);
			}
			catch (Exception)
			{
				// Only a failure to start the request lands here. Errors while it completes are
				// handled in BalanceCallback.
				display.Saldo = "No access";
			}
		}
		
		private void trayIcon_DoubleClick(object sender, EventArgs e)
		{
			// Undoes a minimized, hidden start: the window goes back on the taskbar, is restored
			// and repainted with its children, then shown.
			this.ShowInTaskbar = true;
			this.WindowState = FormWindowState.Normal;
			
			this.Invalidate(true);
			
			this.Show();
		}
		
		private void trayIcon_Click(object sender, EventArgs e)
		{
			// A single click only activates the window; it does not restore a hidden one.
			this.Activate();
		}

		private void sms_Click(object sender, EventArgs e)
		{
			// A new SMS form is opened on each click.
			frmSendSMS sendingForm = new frmSendSMS();
			sendingForm.Show();
		}

		private void miHomePage_Click(object sender, EventArgs e)
		{
			// The login and password travel, encoded, in the query string of the URL handed to the
			// default browser; the messages name it without the password.
			string url = "https://www.welvotec.example/login_check.php?login=" + Uri.EscapeDataString(this.accountInfo.Email) + "&password=";
			
			try
			{
				Process.Start(url + Uri.EscapeDataString(this.accountInfo.Password));
			}
			catch (System.ComponentModel.Win32Exception noBrowser)
			{
				if (noBrowser.ErrorCode == -2147467259)
					MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			}
			catch (System.Exception)
			{
				MessageBox.Show("Could not launch browser, enter " + url + " manually.");
			}			
		}

		private void MainForm_KeyPress(object sender, 
			System.Windows.Forms.KeyPressEventArgs e)
		{
			// Focus moves to the display first, so typed keys land on the dial field.
			display.Focus();
			char keyChar = e.KeyChar;
			if (Char.IsControl(keyChar))
			{
				// Control characters are handled here: Backspace (8) removes a character, Enter
				// (13) calls and Escape (27) exits. Any other control character is swallowed.
				switch ((int)keyChar)
				{
					case 8:
						this.display.BackStep();
						break;
					case 13:
						this.callButton_Click(this, e);
						break;
					case 27:
						this.exitApplication();
						break;
					default:
						break;
				}
				e.Handled = true;
				return;
			}
			// A printable key is appended to the number and marked handled, so it is not processed
			// again.
			this.display.addChar(keyChar);
			e.Handled = true;
		}

		/// <summary>
		/// Clears the display, restores the tray and re-enables echo cancelling before any SIP
		/// work, so these run even without an engine.
		/// </summary>
		private void redPhoneButton_Click(object sender, EventArgs e)
		{
			// clear display when red button clicked.
			this.display.Clear();
			
			// restore tray icon if we have voip call on going.
			restoreTrayIcon();
			
			if (settings != null)
			{
				settings.toggleEchoCancellingFeature(true);
			}
			
			D.Write("User pressed RED button.");
			
			if (sp != null)
			{
				lock (sp)
				{
					// A connected call is hung up, its audio stopped and the call cleared.
					if (sp.Call != null && sp.Call.connected)
					{
						D.Write("GUI RED BUTTON: Hangup current connected sip call.");
	
						try
						{
							sp.SipUA.Lock();
							sp.SipUA.HangUp(sp.Call);
						}
						catch (SIP.TransportException transportException)
						{
							D.Write("SIP.TransportException: " + transportException.Message);
						}
						finally
						{
							sp.SipUA.Unlock();
						}

						sp.Audio.Stop();
						sp.Call = null;
						display.Message = "VoIP call hangup";
						
					}
					else if (sp.Call != null  && !sp.Call.connected)
					{
						D.Write("GUI RED BUTTON: Reject current unconnected sip call.");
						sp.SipUA.Lock();
						if(sp.Call.inbound)
						{
							try
							{
								sp.SipUA.RejectCall(sp.Call);
							}
							finally
							{
								sp.InbRing.StopRing();
								sp.BusyRing.StopRing();
								sp.SipUA.Unlock();
							}
						}
						else if(!sp.Call.inbound)
						{
							try
							{
								sp.SipUA.HangUp(sp.Call);
							}
							finally
							{
								sp.OutbRing.StopRing();
								sp.BusyRing.StopRing();
								sp.SipUA.Unlock();
							}
						}
						sp.Call = null;
						display.Message = "VoIP call hangup";
					}
					else
					{
						// With no call, only the busy tone is stopped.
						sp.BusyRing.StopRing();
					}
				}
			}
		}
		
		/// <summary>
		/// Runs when application has loaded and a new thread can be created.
		/// This way we can prevent crash with C++ libraray.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			// Mono raises Load again when the handle is made anew (the tray's double-click after a
			// minimized start changes ShowInTaskbar); the window is set up once, as under .NET.
			if (D != null)
				return;
			D = MyDebug.GetInstance();
			// The keys must match the action names used in skin files, since Button looks up its
			// handler here.
			actions["dtmf"] = new EventHandler(numberButton_Click);
            actions["number"] = new EventHandler(numberCallback);
			actions["addressbook"] = new EventHandler(miContacts_Click);
			actions["setting"] = new EventHandler(miSettings_Click);
			actions["account"] = new EventHandler(miHomePage_Click);
            actions["help"] = new EventHandler(display_Help);
			actions["exit"] = new EventHandler(miExit_Click);
			actions["minimize"] = new EventHandler(miMinimize_Click);
            actions["url"] = new EventHandler(openURL_Click);
			actions["call"] = new EventHandler(callButton_Click);
			actions["hangup"] = new EventHandler(redPhoneButton_Click);
            actions["usehome"] = new EventHandler(phoneButton_Click);
            actions["usemobile"] = new EventHandler(mobileButton_Click);
            actions["usepc"] = new EventHandler(pcButton_Click);
            actions["sms"] = new EventHandler(sms_Click);
            actions["clear"] = new EventHandler(clearCallback);

            // First-run defaults are written back to the settings: skin BLUE, currency USD and
            // callback state "usepc".
            string userskin = "";

            // set defualt skin first time
            if (RegistrySetting.Skin == String.Empty)
                RegistrySetting.Skin = "BLUE";
		    userskin = RegistrySetting.Skin;

            // set defualt currency first time
            if (WelvotecRegistrySetting.Rate == String.Empty)
                WelvotecRegistrySetting.Rate = "USD";
            
            // set defualt state which number to try to first
            if (WelvotecRegistrySetting.CallbackState == String.Empty)
                WelvotecRegistrySetting.CallbackState = "usepc";
		    // If the saved skin fails, BLUE is loaded and Load returns early, so the engine is not
		    // started and sp stays null.
		    try
		    {
		        setXMLSkin(userskin);
		    }
		    catch (XmlSkinException xE)
		    {
		        D.Write("An error occurred while loading skin " + userskin + ":\n" + xE.Message + "\rTrying to load default skin.");
		        setXMLSkin("BLUE");
		        return;
		    }
			
			try
			{
				//Start softphone engine
				sp = new Softphone();
				System.Threading.Thread.Sleep(400);
				
				// sip enabled in settings, initialize
				ret =  sp.initSoftPhone(this, !RegistrySetting.DisableSIP, getCurrentBuildVersion());
			}
			catch (System.IO.FileLoadException fileDllNotFound)
			{
				D.Write("FileLoadException when loading Softphone: " + fileDllNotFound.Message + 
						"\n\n" + fileDllNotFound.StackTrace + "\n\n" + fileDllNotFound.InnerException);
				// A load failure leaves sp null and sets DisableSIP.
				sp = null;
				RegistrySetting.DisableSIP = true;
				return;
			}
			
			// initSoftPhone reports failure through its return value: -1 means the SIP UDP port is
			// taken, -2 a sound driver problem, -3 no DirectSound. On each, sp is set back to
			// null, so every later handler that tests sp for null skips SIP work and the GREEN
			// button falls back to the PSTN callback path.
			if (ret == -1)
			{
				// the SIP UDP port is taken, already another voip softphone
				sipPortBusy = true;
				// Unlike codes -2 and -3, this case does not set DisableSIP.
				D.Write("SIP UDP port already used, ending application!");
				MessageBox.Show("There is already another VoIP device started on this computer. VoIP features are not enabled.");
				sp = null;
				return;
			}
			else if (ret == -2)
			{
				// invalid soundcard driver
				RegistrySetting.DisableSIP = true;
				MessageBox.Show("Your soundcard driver is not working, or not present. VoIP features are not enabled.");
				sp = null;
				return;
			}
			else if (ret == -3)
			{
				// no directsound
				RegistrySetting.DisableSIP = true;
				MessageBox.Show("You do not have DirectSound installed, or it is not working properly. VoIP features are not enabled.");
				sp = null;
				return;
			}

			// add codecs from reg. if no regsetting reg, default codecs are initialized
			LoadCodecs();
			
			// update SIP authentitcation rows
            if (RegistrySetting.UseSipAuth)
            {
				addSIPAuthentication();
            }
            sp.StateChange += new SIPStateChangeHandler(this.sp_StateChange);
        }
        private void display_Help(object sender, EventArgs e)
        {
            // Opened with the same browser handling as TitleClick.
            string url ="http://www.welvotec.example/helpa.htm";
            
            try
            {
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show("Could not launch browser, enter " + url + " manually.");
            }
            catch (System.Exception)
            {
                MessageBox.Show("Could not launch browser, enter " + url + " manually.");
            }			

        }
		
		private void sp_StateChange(object sender, SIPStateChangeEventArg arg)
		{
			D.Write("SIP STATECHANGE: " + arg.Message);
			
			if (arg.Message.StartsWith("Incoming call:"))
			{	
				// The caller number is the message with "Incoming call:" and "Answer?" removed.
				// Example: "Incoming call: 555 Answer?" gives "555".
				string fullname = contactList.getNameByNumber(arg.Message.Replace("Incoming call:", "").Replace("Answer?", "").Trim());
				
				if (!fullname.Equals(string.Empty))
				{
					display.Message = "Incoming call from: " + fullname;
					// The tray turns green and the Answer and Hang Up menu items show until the
					// next state message that is not an incoming call.
					this.setGreenTrayIcon("Incoming call from: " + fullname);
				}
				else
				{
					display.Message = arg.Message;
					this.setGreenTrayIcon(arg.Message);
				}
			}
			else
			{
				restoreTrayIcon();
				display.Message = arg.Message;
			}
			
			if (arg.Hangup)
			{
				// Echo cancelling is re-enabled on hang-up only when both the contact and settings
				// forms exist.
				if (contacts != null && settings != null)
				{
					settings.toggleEchoCancellingFeature(true);
				}
			}
		}

		private void miMissedCalls_Click(object sender, System.EventArgs e)
		{
			// test if list is loaded
			if (sp != null)
			{
				// A new form is made only when none exists or the current one is hidden; a visible
				// form is left as it is.
				if (this.missedCallsFrm == null || !this.missedCallsFrm.Visible)//we don't have a frmm. to inform
				{
					missedCallsFrm = new frmMissedCalls(this.sp.MissedCallList);
								
							Rectangle siz = Screen.PrimaryScreen.WorkingArea;
							Point loc;
						int topLoc=this.Location.Y + 80;	
					// Placed 80 px below the main window's top, directly beside it with no gap, on
					// whichever side fits.
					if (Location.X + base.Width + missedCallsFrm.Width > siz.Width)
								loc = new Point(this.Location.X - missedCallsFrm.Width, topLoc);
							else
								loc = new Point(this.Location.X + base.Width, topLoc);
							
							missedCallsFrm.Location = loc;
							
							missedCallsFrm.StartPosition = FormStartPosition.Manual;
						
					missedCallsFrm.Show();
				}
			}	
			else
			{
				display.Message="No missed VoIP calls.";
            }
		}

		private void miAbout_Click(object sender, System.EventArgs e)
		{
			string title = "Welvotec information";
			string message = "Dialer for Welvotec version 2.2\n\nCopyright(c) 2004-2006 Welvotec AB. All rights reserved.\r\rBuild: ";
			// The assembly version is appended as the build number.
			message += this.getCurrentBuildVersion();
			MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		
		private void contacts_SIP_DisableEnable(object sender, System.EventArgs e)
		{
			// A checked box means SIP is off: the current call is hung up and the engine cleaned
			// up. Unchecked restarts the user agent.
			bool disable = ((CheckBox)sender).Checked;
			D.Write("SIP SHOULD BE " + (disable?"DISABLED":"ENABLED"));
			if (sp != null)
			{
				lock (sp)
				{
					if (disable)
					{
						redPhoneButton_Click(null, null);
						sp.SipUA.Lock();
						sp.Cleanup(sender, null);
						sp.SipUA.Unlock();
					}
					else
					{
						sp.SipUA.Lock();
						sp.SipUA.Start();
						sp.SipUA.Unlock();
						D.Write("Softphone started.");
					}
				}
			}
		}
		
		private void settings_UpdateSIPClick(object sender, EventArgs e)
		{
			// Codecs are reloaded first, then registration is redone when SIP authentication is
			// on.
			LoadCodecs();
			// update SIP authentitcation rows
			if (RegistrySetting.UseSipAuth)
			{
				addSIPAuthentication();
			}
		}

		private void LoadCodecs()
		{
			// add codecs from reg. (if no regsetting reg, default codecs are initialized)
			string codecList = RegistrySetting.Codecs;

			// sp can be null when sip-auth changes
			if (sp != null)
			{
			lock(sp)
			{
				sp.SipUA.Lock();
				// All four codecs are removed first, so repeated calls do not add them twice.
				sp.SipUA.config.RemoveCodec(RTP.AVP.iLBC);
				sp.SipUA.config.RemoveCodec(RTP.AVP.GSM);
				sp.SipUA.config.RemoveCodec(RTP.AVP.PCMA);
				sp.SipUA.config.RemoveCodec(RTP.AVP.PCMU);
				
				if (codecList!=null)
				{
					int rank = 0;
					string[] usedCodecs = codecList.Split(new char[]{'&'});
					foreach (string codec in usedCodecs)
					{
							if ( codec != null && ! codec.StartsWith("!"))
						{
								foreach (CodecType ctype in RegistrySetting.supportedCodecs)
							{
									if ( ctype.name.Equals(codec) )
									{
										// A name with no matching supported codec adds nothing but
										// still moves the rank on.
										sp.SipUA.config.AddCodec(ctype.type, (rank + 1));
									}
								}
							}
							rank++;
						} // end foreach
					} // end if (codecList != null)
					else
					{
					// With no saved list, the order is GSM, iLBC, A-law, then µ-law.
					sp.SipUA.config.AddCodec(RTP.AVP.GSM, 1);
					sp.SipUA.config.AddCodec(RTP.AVP.iLBC, 2);
					sp.SipUA.config.AddCodec(RTP.AVP.PCMA, 3);
					sp.SipUA.config.AddCodec(RTP.AVP.PCMU, 4);
				}
				sp.SipUA.Unlock();
			} // end lock
			}
		}

		private void addSIPAuthentication()
		{
			// Registers only with an engine and an address containing '@'. The address is sent
			// with "sip:" in front.
			if (sp != null && accountInfo.RegisterAddress.Length > 0 && accountInfo.RegisterAddress.IndexOf("@") != -1)
			{
				try
				{
					sp.SipUA.Lock();
					D.Write("REGISTER RegistrySetting.SipAddres: " + accountInfo.RegisterAddress);
					sp.SipUA.Register("sip:" + accountInfo.RegisterAddress);
				}
				catch (SIP.TransportException transportException)
				{
					D.Write("SIP.TransportException: " + transportException.Message);
				}
				catch (Exception exception)
				{
					D.Write("Exception: " + exception.ToString());
				}
				finally
				{
					sp.SipUA.Unlock();
				}
			}
		}

		private void contacts_UpdateSIPAuthClick(object sender, System.EventArgs e)
		{
			addSIPAuthentication();
		}
		
		private void contacts_UpdateIP_RTP_Button(object sender, System.EventArgs e)
		{
			if (sp != null)
			{
				sp.SipUA.Lock();
				// Turns on rport in the user agent configuration.
				sp.SipUA.config.rport = true;
				sp.SipUA.Unlock();
				display.Message = "Updated IP and RTP settings.";
			}
		}

		private void miHelp_Click(object sender, System.EventArgs e)
		{
			D.Write("show help");
			
            // The help file is found in the application's base directory, not the working
            // directory.
            Help.ShowHelp(this, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "welvotec.chm")); 
        }

		private void display_Load(object sender, System.EventArgs e)
		{
		
		}

        private void mobileButton_Click(object sender, EventArgs e)
        {
            D.Write("MOBILE Click");
            // Each of these three handlers sets the label and the saved state that
            // callButton_Click and setXMLSkin compare against.
            display.CallState = "Mobile";
            WelvotecRegistrySetting.CallbackState = "usemobile";
        }

        private void phoneButton_Click(object sender, EventArgs e)
        {
            D.Write("PHONE Click");
            display.CallState = "Phone";
            WelvotecRegistrySetting.CallbackState = "usehome";
        }

        private void pcButton_Click(object sender, EventArgs e)
        {
            D.Write("PC Click");
            display.CallState = "PC";
            WelvotecRegistrySetting.CallbackState = "usepc";
        }

        private void MainForm_Closed(object sender, EventArgs e)
        {
            D.Write("MainForm_Closed()");
            if (sp != null)
            {
                // Cleans up the engine when the window closes.
                sp.Cleanup(sender, e);
            }
        }

        private void settings_SkinChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // The sender's ToString is used as the skin name.
                setXMLSkin(sender.ToString());
            }
        }

		private void settings_SoundDevChange(object sender, EventArgs e)
		{
			if (sender != null && sp != null)
			{
				// sender is a Guid array: index 0 is the output device and index 1 the input
				// device. Both go to SetDevice, but only the output is saved here.
				D.Write("Changing sound output device to GUID: " + ((Guid[])sender)[0].ToString());

				sp.SipUA.Lock();
				sp.Audio.SetDevice(
					((Guid[])sender)[0],
					((Guid[])sender)[1],
					RegistrySetting.EchoCanceling);
				sp.SipUA.Unlock();
				
				RegistrySetting.OutputDev = ((Guid[])sender)[0].ToString();
			}
		}

		private void settings_CaptureDevChange(object sender, EventArgs e)
		{
			if (sender != null && sp != null)
			{
				D.Write("Changing sound capture device to GUID: " + ((Guid[])sender)[1].ToString());

				sp.SipUA.Lock();
				sp.Audio.SetDevice(
					((Guid[])sender)[0],
					((Guid[])sender)[1],
					RegistrySetting.EchoCanceling);
				sp.SipUA.Unlock();
					
				// Only the input device is saved here.
				RegistrySetting.InputDev = ((Guid[])sender)[1].ToString();
			}
		}
		
		private void settings_CaptureVolumeChange(object sender, System.EventArgs e)
		{
			D.Write("Capture gain: " + ((TrackBar)sender).Value.ToString());
			if (sp != null)
			{
				// The track bar value is divided by 5 to give the gain. Example: 10 gives 2.0.
				sp.CaptureGainFilter.Current = (double)((TrackBar)sender).Value / 5;
			}
		}
		
		
		private void settings_PlaybackVolumeChange(object sender, EventArgs e)
		{
			D.Write("ska ändra sip-stackens volym: " + sender);
			if (sp != null)
			{
				// sender must be a boxed double for this cast to succeed.
				sp.PlaybackGainFilter.Current = (double)sender;
			}
		}
		
		private void settings_masterVolumeCheckBoxChange(object sender, System.EventArgs e)
		{
			
		}
		
		private void settings_echoCancelingChanged(object sender, EventArgs e)
		{
			if (sender != null && sp != null)
			{
				D.Write("Changing echo canceling.. (output " + ((Guid[])sender)[0].ToString() + ") (input " + ((Guid[])sender)[1].ToString());

				
				// If SetDevice fails, the setting is turned off and the user is told.
				if (!sp.Audio.SetDevice(
						((Guid[])sender)[0],
						((Guid[])sender)[1],
						RegistrySetting.EchoCanceling)
					)
				{
					MessageBox.Show("Could not change echo canceling, please make sure no other application is blocking the your sound card.");
					RegistrySetting.EchoCanceling = false;
				}
				// If the saved choice still differs from what the engine reports, the engine's
				// state is adopted and the checkbox cleared.
				if (
					RegistrySetting.EchoCanceling != sp.Audio.EchoCancellation
					)
				{
					RegistrySetting.EchoCanceling = sp.Audio.EchoCancellation;
					if (settings != null)
						settings.toggleEchoCancellingChkBox(false);
					MessageBox.Show("Echo cancellation could not be activated, please check that no other program is blocking your sound card.");
				}
			}
		}
		
		public string getCurrentBuildVersion()
		{
			// Returns the assembly version as major.minor.build.revision.
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
		private void updateAvailable(bool available, ServerManifest serverManifest)
		{
			// A new-version form opens; if the settings form exists, its status label is updated
			// either way.
			if (available)
			{
				this.newVersion =
					new frmNewVersion(this, serverManifest);
				this.newVersion.Show();
				if(settings != null)
				{
				settings.statusLabel.Text =
					"New version available";
				}
			}
			else if (settings != null)
			{
				settings.statusLabel.Text =
					"No new version available";
				}
			}

		internal void checkForUpdate(bool forceUpdate)
		{
			// Each call that passes this test starts its own named thread, whose worker receives
			// this form.
			if (RegistrySetting.AutoUpdate || forceUpdate)
			{
				this.updateChecker = new Thread(new ThreadStart(this.checkUpdateFunction));
				this.updateChecker.Name = "UpdateChecker";
				this.updateChecker.Start();
			}
		}

		public void checkUpdateFunction()
		{
			this.updateWorker = new UpdateWorker(this);
			this.updateWorker.Run();
		}

		private void setGreenTrayIcon(string arg)
		{
			// green.ico is loaded from the working directory on each call.
			trayIcon.Icon = new System.Drawing.Icon("green.ico");
			trayIcon.Text = arg;
			miAnswere.Visible = true;
			miHangUp.Visible = true;
			// The same text also goes to the taskbar notifier through BeginInvoke.
			this.BeginInvoke(this.startNotifier, new object[] {arg});
		}
		
		private void restoreTrayIcon()
		{
			// Hides the call items shown by setGreenTrayIcon and restores the form icon and tray
			// text.
			trayIcon.Icon = Icon;
			trayIcon.Text = "EltaRex";
			miAnswere.Visible = false;
			miHangUp.Visible = false;
		}
	}
}
