/*
 * Shows the contact list in a borderless window whose outline is cut from curves sized to the
 * background image, and which the user drags by its surface. The constructor builds the designer
 * controls and starts a one-second clock. Load then runs initForm, which shapes the window and
 * creates the ContactTree, before it sets up the Outlook checkbox and import button. Add, edit and
 * delete requests come from the buttons or from tree events, pass through the shared ContactList,
 * and end by reloading the tree. Call requests from the tree are forwarded to SelectedNumber
 * subscribers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BelbeVo.Entities;
using BelbeVo.Settings;
using BelbeVo.Skin;
using Button = System.Windows.Forms.Button;


namespace BelbeVo
{
    public class frmContactList : Form
    {
        private System.ComponentModel.IContainer components = null;
	internal delegate void DeleteContact(object sender, ContactEventArg arg);
	internal delegate void EditHandler(object sender, ContactEventArg arg);
	/// <summary>
	/// Raised by call, with this form as sender and the ContactFormEventArg that came with the
	/// tree's Call event.
	/// </summary>
	internal event ContactFormHandler SelectedNumber;

        /// <summary>
        /// Fetched once in the constructor and kept. Every add, update, delete, Outlook refresh and
        /// sync goes through it before the tree reloads.
        /// </summary>
        private Settings.ContactList contactList;
        /// <summary>
        /// Client coordinates of the last left-button press on the form, which MouseMove measures
        /// drag offsets from.
        /// </summary>
        private Point MouseDownLoc;
        private Button addButton;
        private Button editButton;
        private Button deleteButton;
        private frmNewContact newContact;
        private frmUpdateContact editContact;

        private CheckBox outlookCheckBox;
        private Button importOutlookButton;
        /// <summary>
        /// Set by a press and cleared by a release on the form surface. MouseMove moves the window
        /// only while it is true.
        /// </summary>
        private bool mouseDown;
        private HelpProvider helpProvider1;
        private Label status;
        private Label close;
        private Label minimize;
        private Label help;
        /// <summary>
        /// Stays null until initForm runs from Load. Handlers that reload the tree depend on that
        /// order.
        /// </summary>
        private ContactTree contactTree;

        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Label clock;
        private System.Windows.Forms.Label label2;
        private System.DateTime now;
        private System.Windows.Forms.ToolTip toolTip1;



        /// <summary>
        /// FormBorderStyle is set before InitializeComponent, which sets it to None again.
        /// </summary>
        public frmContactList()
        {
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            InitializeComponent();
            this.contactList = Settings.ContactList.getInstance();
            // Replaces the designer placeholder "00:00" at once, so the clock is right before the
            // first tick.
            clock.Text = DateTime.Now.ToShortTimeString();
            // The timer joins components, so Dispose releases it along with the tooltip.
            timer = new System.Windows.Forms.Timer(this.components);
            timer.Interval = 1000; // 1 sec
            // Ticks run on the UI thread only while the message loop runs, so attaching the
            // handler after Start misses no tick. The clock shows minutes, so a one-second
            // interval keeps it at most a second behind.
            timer.Start();
            timer.Tick += new EventHandler(Timer_Tick);
        }

        /// <summary>
        /// Called only from frmContactList_Load. Running it twice would add a second tree and
        /// subscribe the mouse handlers again, so each drag step would move the window twice.
        /// </summary>
        private void initForm()
        {
            this.MouseMove += new MouseEventHandler(frmContactList_MouseMove);
            this.MouseDown += new MouseEventHandler(frmContactList_MouseDown);
            this.MouseUp += new MouseEventHandler(frmContactList_MouseUp);

            // The window shape is built from the background image size, so initForm must run after
            // InitializeComponent has set BackgroundImage. Each AddCurve joins the previous
            // curve's end with a straight edge, and the region closes the figure. With a 228x462
            // image, the top edge runs from (113,0) to (115,0), and the right edge from (228,80)
            // to (228,382).
            GraphicsPath gp = new GraphicsPath();
            int x = this.BackgroundImage.Size.Width;
            int y = this.BackgroundImage.Size.Height;
            gp.AddCurve(new Point[] {
				new Point(0,80),
                new Point(2,56),
                new Point(5,38),
                new Point(12,26),
                new Point(25,15),
                new Point(47,7),
                new Point(66,4),
                new Point(80,2),
                new Point(113,0)
			});
            gp.AddCurve(new Point[] {
                new Point(x-113,0),
                new Point(x-80,2),
                new Point(x-66,4),
                new Point(x-47,7),
                new Point(x-27,15),
                new Point(x-19,20),
                new Point(x-13,26),
                new Point(x-9,32),
                new Point(x-6,38),
                new Point(x-2,56),
                new Point(x,80)
			});
            gp.AddCurve(new Point[] {
                new Point(x,y-80),
                new Point(x-1,y-65),
                new Point(x-5,y-41),
                new Point(x-7,y-38),
                new Point(x-9,y-33),
                new Point(x-12,y-28),
                new Point(x-16,y-24),
                new Point(x-19,y-20),
                new Point(x-27,y-15),
                new Point(x-35,y-11),
                new Point(x-47,y-7),
                new Point(x-66,y-4),
                new Point(x-80,y-2),
                new Point(x-113,y)
			});
            gp.AddCurve(new Point[] {
                new Point(113,y),
                new Point(80,y-2),
                new Point(66,y-4),
                new Point(47, y-7),
                new Point(25,y-15),
                new Point(12,y-26),
                new Point(5,y-38),
                new Point(2,y-56),
                new Point(0,y-80)
			});

            // The window size is taken from the path bounds, so it follows the background image
            // and overrides the designer ClientSize.
            RectangleF bounds = gp.GetBounds();
            this.Size = new Size((int)bounds.Width, (int)bounds.Height);

            // Pixels outside the path are neither painted nor hit-tested, so controls placed
            // outside it cannot be seen or clicked.
            this.Region = new Region(gp);

            // The tree exists only after Load has run initForm. Any handler that uses contactTree
            // before then would dereference null.
            contactTree = new ContactTree();            
            // Placed at y 62, just below the status label, which starts at y 40 and is 22 high.
            contactTree.Location = new Point(32, 62);            
            this.Controls.Add(contactTree);
            // Tree requests reuse the same handlers as the buttons. Tree edits reach edit without
            // the Outlook check that editButton_Click makes.
            contactTree.EditContact += new ContactHandler(edit);
            contactTree.DeleteContact += new ContactHandler(delete);
            contactTree.Call += new ContactFormHandler(call);
            contactTree.AddContact += new ContactHandler(add);
            contactTree.ContactsUpdated += new EventHandler(contactTree_ContactsUpdated);
            // Fills the tree for the first time, before Load sets the Outlook checkbox.
            contactTree.loadContacts(this, new EventArgs());            
        }

        /// <summary>
        /// components holds the timer and the tooltip, so disposing it stops the clock.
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
        /// <summary>
        /// Sets BackgroundImage, which initForm needs to shape the window. label2 is added last, so
        /// it sits behind the buttons and checkbox as their framed panel.
        /// </summary>
        private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmContactList));
            this.addButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.outlookCheckBox = new System.Windows.Forms.CheckBox();
            this.importOutlookButton = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.status = new System.Windows.Forms.Label();
            this.close = new System.Windows.Forms.Label();
            this.minimize = new System.Windows.Forms.Label();
            this.help = new System.Windows.Forms.Label();
            this.clock = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // addButton
            // 
            this.addButton.BackColor = System.Drawing.Color.AliceBlue;
            this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.addButton.ForeColor = System.Drawing.Color.MidnightBlue;
            this.addButton.Image = ((System.Drawing.Image)(resources.GetObject("addButton.Image")));
            this.addButton.Location = new System.Drawing.Point(42, 346);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(40, 34);
            this.addButton.TabIndex = 1;
            this.toolTip1.SetToolTip(this.addButton, "Add a new contact to your contact list");
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // editButton
            // 
            this.editButton.BackColor = System.Drawing.Color.AliceBlue;
            this.editButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.editButton.ForeColor = System.Drawing.Color.MidnightBlue;
            this.editButton.Image = ((System.Drawing.Image)(resources.GetObject("editButton.Image")));
            this.editButton.Location = new System.Drawing.Point(92, 346);
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(40, 34);
            this.editButton.TabIndex = 2;
            this.toolTip1.SetToolTip(this.editButton, "Edit currently selected contact");
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.BackColor = System.Drawing.Color.AliceBlue;
            this.deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.deleteButton.ForeColor = System.Drawing.Color.MidnightBlue;
            this.deleteButton.Image = ((System.Drawing.Image)(resources.GetObject("deleteButton.Image")));
            this.deleteButton.Location = new System.Drawing.Point(144, 346);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(40, 34);
            this.deleteButton.TabIndex = 3;
            this.toolTip1.SetToolTip(this.deleteButton, "Remove currently selected contact");
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // outlookCheckBox
            // 
            this.outlookCheckBox.BackColor = System.Drawing.Color.AliceBlue;
            this.outlookCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.outlookCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.outlookCheckBox.ForeColor = System.Drawing.Color.MidnightBlue;
            this.outlookCheckBox.Location = new System.Drawing.Point(46, 382);
            this.outlookCheckBox.Name = "outlookCheckBox";
            this.outlookCheckBox.Size = new System.Drawing.Size(138, 16);
            this.outlookCheckBox.TabIndex = 6;
            this.outlookCheckBox.Text = "Connect with Outlook:";
            this.outlookCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.outlookCheckBox, "Show contacts from Outlook in the Contact list");
            this.outlookCheckBox.CheckedChanged += new System.EventHandler(this.outlookCheckBox_CheckedChanged);
            // 
            // importOutlookButton
            // 
            this.importOutlookButton.BackColor = System.Drawing.Color.AliceBlue;
            this.importOutlookButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.importOutlookButton.ForeColor = System.Drawing.Color.MidnightBlue;
            this.importOutlookButton.Location = new System.Drawing.Point(38, 400);
            this.importOutlookButton.Name = "importOutlookButton";
            this.importOutlookButton.Size = new System.Drawing.Size(152, 22);
            this.importOutlookButton.TabIndex = 7;
            this.importOutlookButton.Text = "Outlook --> welvotec";
            this.toolTip1.SetToolTip(this.importOutlookButton, "Copy all your Outlook contacts to your Contact list");
            this.importOutlookButton.Click += new System.EventHandler(this.importOutlookButton_Click);
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = "welvotec.chm";
            // 
            // status
            // 
            this.status.BackColor = System.Drawing.Color.AliceBlue;
            this.status.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.status.ForeColor = System.Drawing.SystemColors.ControlText;
            this.status.Location = new System.Drawing.Point(32, 40);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(162, 22);
            this.status.TabIndex = 8;
            this.status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // close
            // 
            this.close.BackColor = System.Drawing.Color.WhiteSmoke;
            this.close.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.close.Image = ((System.Drawing.Image)(resources.GetObject("close.Image")));
            this.close.Location = new System.Drawing.Point(174, 44);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(16, 16);
            this.close.TabIndex = 9;
            this.close.Click += new System.EventHandler(this.close_Click);
            // 
            // minimize
            // 
            this.minimize.BackColor = System.Drawing.Color.WhiteSmoke;
            this.minimize.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.minimize.Image = ((System.Drawing.Image)(resources.GetObject("minimize.Image")));
            this.minimize.Location = new System.Drawing.Point(154, 44);
            this.minimize.Name = "minimize";
            this.minimize.Size = new System.Drawing.Size(16, 16);
            this.minimize.TabIndex = 10;
            this.minimize.Click += new System.EventHandler(this.minimize_Click);
            // 
            // help
            // 
            this.help.BackColor = System.Drawing.Color.WhiteSmoke;
            this.help.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.help.Image = ((System.Drawing.Image)(resources.GetObject("help.Image")));
            this.help.Location = new System.Drawing.Point(134, 44);
            this.help.Name = "help";
            this.help.Size = new System.Drawing.Size(16, 16);
            this.help.TabIndex = 11;
            this.help.Click += new System.EventHandler(this.help_Click);
            // 
            // clock
            // 
            this.clock.BackColor = System.Drawing.Color.AliceBlue;
            this.clock.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clock.ForeColor = System.Drawing.SystemColors.ControlText;
            this.clock.Image = ((System.Drawing.Image)(resources.GetObject("clock.Image")));
            this.clock.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.clock.Location = new System.Drawing.Point(38, 44);
            this.clock.Name = "clock";
            this.clock.Size = new System.Drawing.Size(56, 16);
            this.clock.TabIndex = 12;
            this.clock.Text = "00:00";
            this.clock.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.AliceBlue;
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Location = new System.Drawing.Point(34, 342);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(160, 82);
            this.label2.TabIndex = 14;
            // 
            // frmContactList
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(228, 462);
            this.ControlBox = false;
            this.Controls.Add(this.clock);
            this.Controls.Add(this.help);
            this.Controls.Add(this.minimize);
            this.Controls.Add(this.close);
            this.Controls.Add(this.status);
            this.Controls.Add(this.importOutlookButton);
            this.Controls.Add(this.outlookCheckBox);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.editButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmContactList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contacts";
            this.Load += new System.EventHandler(this.frmContactList_Load);
            this.ResumeLayout(false);

        }				
        #endregion

        #region Form handling
        /// <summary>
        /// mouseDown is set for any button, but the press point is recorded only for the left
        /// button.
        /// </summary>
        private void frmContactList_MouseDown(object sender, MouseEventArgs e)
        {
            mouseDown = true;
            if (e.Button == MouseButtons.Left)
            {
                MouseDownLoc.X = e.X;
                MouseDownLoc.Y = e.Y;
            }
        }

        private void frmContactList_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown)
            {
                // e.X and e.Y are client coordinates. Shifting the form by their distance from the
                // press point keeps the grabbed spot under the cursor. Only presses on the form
                // surface start a drag, not presses on child controls.
                this.Left = this.Left + e.X - MouseDownLoc.X;
                this.Top = this.Top + e.Y - MouseDownLoc.Y;
            }
        }

        private void frmContactList_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDown = false;
        }

        private void close_Click(object sender, EventArgs e)
        {
            // The form is hidden, not closed, so the instance, its timer and its tree stay alive
            // for reuse.
            this.Hide();
        }

        /// <summary>
        /// Only the window state changes here. ShowInTaskbar is left as it is.
        /// </summary>
        private void minimize_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void help_Click(object sender, EventArgs e)
        {
            // The help file beside the program, whatever the working directory.
            Help.ShowHelp(this, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "welvotec.chm"));
        }
        #endregion

        /// <summary>
        /// Opens an empty add dialog. If the dialog raises addContact, addContact stores the
        /// contact and reloads the tree while the dialog is still modal.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            frmNewContact newContact = new frmNewContact();
            newContact.addContact += new AddContactHandler(addContact);
            newContact.ShowDialog(this);
        }

        private void add(object sender, ContactEventArg arg)
        {
            // The dialog is prefilled from the contact carried by the tree event.
            frmNewContact newContact = new frmNewContact(arg.Contact);
            newContact.addContact += new AddContactHandler(addContact);
            newContact.ShowDialog(this);
        }

        /// <summary>
        /// The contact is stored first and the tree reloaded second, so the reload already shows
        /// the new entry.
        /// </summary>
        private void addContact(Contact contact)
        {
            contactList.addContact(contact);
            contactTree.loadContacts(this, new EventArgs());
        }

        internal void call(object sender, ContactFormEventArg arg)
        {
            // Nothing happens when no one subscribes to SelectedNumber.
            if (SelectedNumber != null)
                SelectedNumber(this, arg);
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            // A null result means nothing is selected, and the user gets a message instead of a
            // dialog.
            Contact contact = contactTree.getSelectedContact();

            if (contact == null)
            {
                MessageBox.Show(this, "No contact selected");
                return;
            }
            // Outlook-imported contacts are refused here, before edit opens the dialog. Edits
            // started from the tree go straight to edit.
            if (contact.importedFromOutlook)
            {
                MessageBox.Show(this, "This contact is imported from Outlook, please use Outlook to edit it");
                return;
            }
            
            // Passes the button as sender. edit later hands it to loadContacts.
            edit(sender, new ContactEventArg(contact));
        }

        private void exitButton_Click(object sender, System.EventArgs e)
        {
            Hide();
        }

        private void minimizeButton_Click(object sender, System.EventArgs e)
        {
            ShowInTaskbar = true;
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Opens the update dialog for the given contact. A save raises updateContact, which stores
        /// the change and reloads the tree while the dialog is open.
        /// </summary>
        private void edit(object sender, ContactEventArg e)
        {
	    frmUpdateContact editContact = new frmUpdateContact(e.Contact);        
            editContact.updateContact += new UpdateContactHandler(editContact_updateContact);
            editContact.ShowDialog(this);
	    // The tree is reloaded after the dialog closes, whether or not anything was saved.
	    contactTree.loadContacts(sender, e);
        }

        /// <summary>
        /// Shared by deleteButton_Click and the tree. It refuses a null contact or one imported
        /// from Outlook, then deletes the contact and reloads the tree.
        /// </summary>
        private void delete(object sender, ContactEventArg e)
        {
            Contact contact = e.Contact;

            if (contact == null)
            {
                MessageBox.Show(this, "No contact selceted");
                return;
            }
            if (contact.importedFromOutlook)
            {
                MessageBox.Show(this, "This contact is imported from Outlook, please use Outlook to delete it");
                return;
            }

            contactList.deleteContact(contact);
            contactTree.loadContacts(sender, e);
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            Contact contact = contactTree.getSelectedContact();
            // The selection is wrapped even when it is null, and delete turns that case into a
            // message.
            delete(sender, new ContactEventArg(contact));
        }

        /// <summary>
        /// Persists the edited contact through contactList before the tree reload shows it.
        /// </summary>
        private void editContact_updateContact(Contact contact)
        {
            contactList.updateContact(contact);
            contactTree.loadContacts(this, new EventArgs());
        }

        private void outlookCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The setting is saved before the install check. A true value can therefore be stored
            // even when the refresh is skipped.
            RegistrySetting.UseOutlook = outlookCheckBox.Checked;
            // Outlook contacts are refreshed, and import is offered, only when the setting is on
            // and Outlook is present.
            if (RegistrySetting.UseOutlook && contactList.outlookInstalled())
            {
                contactList.refreshOutlookContacts();
                importOutlookButton.Enabled = true;
            }
            else
            {
                importOutlookButton.Enabled = false;
            }
	    // The tree is reloaded in both branches, so turning the option off also refreshes it.
	    contactTree.loadContacts(sender, e);
        }

        private void importOutlookButton_Click(object sender, EventArgs e)
        {
            // Runs syncronize on the shared list, then reloads the tree to show the result.
            contactList.syncronize();
	    contactTree.loadContacts(sender, e);
        }

        private void frmContactList_Load(object sender, System.EventArgs e)
        {
            // Must come first: setting Checked below can raise CheckedChanged, whose handler
            // reloads contactTree, and initForm is what creates the tree.
            initForm();
            // A stored true is cleared when Outlook is absent, so the checkbox and import button
            // never start enabled for a missing Outlook.
            if (RegistrySetting.UseOutlook == true && !contactList.outlookInstalled())
            {
                RegistrySetting.UseOutlook = false;
            }
            // Setting Checked raises CheckedChanged only when the value differs from the current
            // one. When it does, the handler writes the setting back, refreshes Outlook contacts
            // and reloads the tree during Load.
            outlookCheckBox.Checked = RegistrySetting.UseOutlook;
            // After the clear above, UseOutlook can only be true here when Outlook is installed.
            if (RegistrySetting.UseOutlook)
            {
                importOutlookButton.Enabled = true;
            }
            else
            {
                importOutlookButton.Enabled = false;
            }

            // Disable outlook settings if outlook is not installed.
            if (!contactList.outlookInstalled())
            {
                outlookCheckBox.Enabled = false;
            }
            else
            {
                outlookCheckBox.Enabled = true;
            }
        }

	/// <summary>
	/// Public and matched on sender, so it ignores ticks from any other timer it is attached to.
	/// </summary>
	public void Timer_Tick(object sender, EventArgs eArgs)
        {
            // Only this form's timer updates the clock.
            if (sender == timer)
            {
                clock.Text = DateTime.Now.ToShortTimeString();
                // Repaints the whole form each second along with the clock text.
                this.Invalidate(); 
            }
         }
	
	/// <summary>
	/// Lets the tree report its own changes and get a full reload through the same loadContacts
	/// call.
	/// </summary>
	private void contactTree_ContactsUpdated(object sender, System.EventArgs e)
        {
            contactTree.loadContacts(sender, e);
        }
		
    }
}
