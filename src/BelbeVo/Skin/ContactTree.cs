/*
 * Shows the shared ContactList as a tree and turns clicks, Enter and context menu choices into
 * Call, edit, delete and add events. Each shown contact gets a root node, with a child node for
 * each of its non-empty landline, mobile and IP numbers. While the tree is filled, each root's
 * position is stored in the contact's VisualIndex, and lookups from a node back to a contact pass
 * that index to getContactByVisualID. init subscribes loadContacts to the list's ContactsUpdated
 * event; startLoadContacts queues the same refill on the UI thread. The context menu keeps the
 * contact under the mouse in ctxContact for its item handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeVo.Skin
{ 
    using System;
    using System.ComponentModel;

    using BelbeVo.Settings;
    using System.Collections;
using BelbeVo.Entities;

public class ContactTree : System.Windows.Forms.TreeView
	{
		private System.Windows.Forms.ContextMenu ctxCallContact;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem headerMenuItem;
		private System.Windows.Forms.MenuItem landlineMenuItem;
		private System.Windows.Forms.MenuItem mobileMenuItem;
		private System.Windows.Forms.MenuItem sipMenuItem;
		private System.Windows.Forms.MenuItem editMenuItem;
		private System.Windows.Forms.MenuItem deleteMenuItem;
        private System.Windows.Forms.MenuItem outlookMenuItem;
        /// <summary>
        /// The singleton list is fetched in init; the tree stays subscribed to it until Dispose.
        /// </summary>
        private ContactList contactList = null;
        /// <summary>
        /// Holds the contact under the mouse when the context menu last opened; the edit, delete,
        /// copy and number items act on it.
        /// </summary>
        private Contact ctxContact;

        internal event ContactHandler AddContact;
        internal event ContactHandler EditContact;
        internal event ContactHandler DeleteContact;
        internal event ContactFormHandler Call;
        internal event EventHandler ContactsUpdated;

        public ContactTree() : base()
		{
			// This call is required by the Windows.Forms Designer.
			this.InitializeComponent();
            this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
            this.Scrollable = true;

            // init must run after InitializeComponent, because it attaches the menu to
            // ctxCallContact and the images to imageList1, both created there.
            this.init();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Removes the handler from the long-lived singleton list. If it stayed attached,
				// the list would keep this tree alive and keep refilling it after disposal.
				contactList.ContactsUpdated -= new EventHandler(this.loadContacts);
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ContactTree));
			this.ctxCallContact = new System.Windows.Forms.ContextMenu();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// contactTree
			// 
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FullRowSelect = true;
			this.HideSelection = false;
			this.ShowLines = false;
			this.ShowPlusMinus = false;
			this.ShowRootLines = false;
			this.Size = new System.Drawing.Size(162, 280);
		}
		#endregion

        /// <summary>
        /// Rebuilds every node from scratch whatever changed. The lock stops two refills from
        /// interleaving on this object.
        /// </summary>
        public void loadContacts(object sender, EventArgs e)
        {
            TreeNode treeNode = null;
            lock (this)
            {
                contactList.Contacts.Sort();
                Nodes.Clear();

                ArrayList nodes;
                TreeNode[] nodesArray;

                foreach (Contact contact in contactList.Contacts)
                {
                    // A contact skipped below keeps VisualIndex -1 and so never matches a node
                    // index. For example, a sorted list of A (from Outlook, hidden), B and C gives
                    // B index 0, C index 1 and A -1.
                    contact.VisualIndex = -1; //reset visual tracker                 
                    if (!RegistrySetting.UseOutlook && contact.importedFromOutlook) continue;

                    nodes = new ArrayList();

                    // Children are added in the order landline (image 2), mobile (image 3), IP
                    // (image 1); an empty number gets no child.
                    if (!contact.Landline.Equals(String.Empty))
                    {
                        nodes.Add(new TreeNode(contact.Landline, 2, 2));
                    }
                    if (!contact.Mobile.Equals(String.Empty))
                    {
                        nodes.Add(new TreeNode(contact.Mobile, 3, 3));
                    }
                    if (!contact.IPNumber.Equals(String.Empty))
                    {
                        nodes.Add(new TreeNode(contact.IPNumber, 1, 1));
                    }


                    nodesArray = new TreeNode[nodes.Count];
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        nodesArray[i] = (TreeNode)nodes[i];
                    }

                    // Image 6 marks a root imported from Outlook, image 5 any other contact.
                    if (contact.importedFromOutlook)
                        treeNode = new TreeNode(contact.Name, 6, 6, nodesArray);
                    else
                        treeNode = new TreeNode(contact.Name, 5, 5, nodesArray);

                    Nodes.Add(treeNode);
                    // Index is read after Nodes.Add, when it is the node's position among the
                    // roots.
                    contact.VisualIndex = treeNode.Index;
                }
            }
        }

        /// <summary>
        /// A number node resolves to its parent contact and a root node to itself. With no node or
        /// no contact under the mouse, the handler returns early, leaving the previous texts and
        /// ctxContact in place.
        /// </summary>
        private void ctxCallContact_Popup(object sender, EventArgs e)
        {
            TreeNode tn = GetNodeAt(this.PointToClient(Control.MousePosition));

            if (tn == null) return;
            
            Contact contact = null;
            if (tn.Parent != null)
            {
                contact = contactList.getContactByVisualID(tn.Parent.Index);
            }
            else
            {
                contact = contactList.getContactByVisualID(tn.Index);
            }
            
            if (contact == null) return;

            ctxContact = contact;

            headerMenuItem.Text = "Call " + contact.Name;
            editMenuItem.Text = "Edit " + contact.Name;
            deleteMenuItem.Text = "Delete " + contact.Name;

            // A number item is hidden when that number is empty, so the Call submenu lists only
            // the numbers the contact has.
            if (contact.Landline.Equals(string.Empty))
            {
                landlineMenuItem.Visible = false;
            }
            else
            {
                landlineMenuItem.Text = contact.Landline + "\t(landline)";
                landlineMenuItem.Visible = true;
            }
            
            if (contact.Mobile.Equals(string.Empty))
            {
                mobileMenuItem.Visible = false;
    }
            else
            {
                mobileMenuItem.Visible = true;
                mobileMenuItem.Text = contact.Mobile + "\t(mobile)";
            }
            if (contact.IPNumber.Equals(string.Empty))
            {
                sipMenuItem.Visible = false;
            }
            else
            {
                sipMenuItem.Text = contact.IPNumber + "\t(IP phone)";
                sipMenuItem.Visible = true;
            }
                        
            // A contact from Outlook offers a copy item but no edit or delete; the user's own
            // contacts get edit and delete but no copy item.
            if (contact.importedFromOutlook)
            {
                outlookMenuItem.Text = "Copy " + contact.Name + " to your contact list";
                this.deleteMenuItem.Visible = false;
                this.editMenuItem.Visible = false;//Disabled for now, until the form can enable only certain features in edit mode
                this.outlookMenuItem.Visible = true;
            }
            else
            {
                this.outlookMenuItem.Visible = false;
                this.deleteMenuItem.Visible = true;
                this.editMenuItem.Visible = true;
            }
        }

		
		/// <summary>
		/// Works from the current selection, not the mouse position; returns null when nothing is
		/// selected or no contact has the node's index.
		/// </summary>
		public Contact getSelectedContact()
		{
			if (this.SelectedNode != null)
			{
				if(this.SelectedNode.Parent == null)
				{
					return contactList.getContactByVisualID( this.SelectedNode.Index );
				}
				else
				{
					return contactList.getContactByVisualID( this.SelectedNode.Parent.Index );
				}
			}
			return null;
		}


		private void mobileMenuItem_Click(object sender, System.EventArgs e)
		{
			Contact c = ctxContact;
			if(c!=null)
			{
				call(c.Mobile);
			}
		}

		private void landlineMenuItem_Click(object sender, System.EventArgs e)
		{
			Contact c = ctxContact;
			if(c!=null)
			{
				call(c.Landline);
			}
		}

		private void sipMenuItem_Click(object sender, System.EventArgs e)
		{
			Contact c = ctxContact;
			if(c!=null)
			{
				call(c.IPNumber);
			}
		}

		/// <summary>
		/// Creates the delegate that startLoadContacts queues, so this must run before
		/// startLoadContacts is called. It also asks the list to refresh ValberelContacts when that
		/// collection is empty.
		/// </summary>
		protected void contactTree_Load(object sender, System.EventArgs e)
		{
            beginLoadContacts = new BeginLoadContacts(this.loadContacts);

            if ( contactList.ValberelContacts.Count == 0)
                contactList.refreshVALBERELContacts();
            
		}



		protected void contactTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Only user selection dials. Setting SelectedNode in code raises the event with
			// TreeViewAction.Unknown, so moving the selection to the parent below does not come
			// back here.
			if(e.Action != System.Windows.Forms.TreeViewAction.Unknown )
			{
				if(e.Action == System.Windows.Forms.TreeViewAction.ByMouse)
				{
					if(e.Node.Parent != null)
					{
						call( e.Node.Text );
						// Moving the selection off the number node lets a later click on the same
						// number select it again and dial again.
						this.SelectedNode = e.Node.Parent; 
					}

				}
			}
		}

		/// <summary>
		/// Selecting an open contact closes it. Selecting a closed one collapses all others and
		/// opens it, so user selection keeps one contact open at a time. Selections made in code,
		/// with action Unknown, are left alone.
		/// </summary>
		private void ContactTree_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			if(e.Action != System.Windows.Forms.TreeViewAction.Unknown)
			{
				if(e.Node.IsExpanded)
				{
					e.Node.Collapse();
				}
				else
				{
					this.CollapseAll();
					e.Node.Expand();
				}
			}
		}

		public void init()
		{
			this.BeforeSelect +=new TreeViewCancelEventHandler(this.ContactTree_BeforeSelect);
			this.KeyPress +=new KeyPressEventHandler(this.ContactTree_KeyPress);
			this.AfterSelect +=new TreeViewEventHandler(this.contactTree_AfterSelect);
			this.ctxCallContact.Popup +=new System.EventHandler(this.ctxCallContact_Popup);

			contactList = ContactList.getInstance();
            contactList.ContactsUpdated += new EventHandler(this.loadContacts);
			
			
			// headerMenuItem is the default item and holds the landline, mobile and IP items as
			// its submenu; edit, delete and copy sit beside it at the top level.
			this.headerMenuItem = new System.Windows.Forms.MenuItem();
			{
				// 
				// headerMenuItem
				// 
				this.headerMenuItem.Index = 0;
				this.headerMenuItem.Text = "";
				this.headerMenuItem.DefaultItem = true;
			}
			this.ctxCallContact.MenuItems.Add(this.headerMenuItem);

			this.landlineMenuItem = new System.Windows.Forms.MenuItem();
			{
				// 
				// landlineMenuItem
				// 
				this.landlineMenuItem.Index = 0;
				this.landlineMenuItem.Text = "";
				this.landlineMenuItem.Click +=new EventHandler(this.landlineMenuItem_Click);
			}
			this.headerMenuItem.MenuItems.Add(this.landlineMenuItem);
			this.mobileMenuItem = new System.Windows.Forms.MenuItem();
			{
				// 
				// mobileMenuItem
				// 
				this.mobileMenuItem.Index = 1;
				this.mobileMenuItem.Text = "";
				this.mobileMenuItem.Click +=new EventHandler(this.mobileMenuItem_Click);
			}
			this.headerMenuItem.MenuItems.Add(this.mobileMenuItem);
			this.sipMenuItem = new System.Windows.Forms.MenuItem();
			{
				// 
				// sipMenuItem
				// 
				this.sipMenuItem.Index = 2;
				this.sipMenuItem.Text = "";
				this.sipMenuItem.Click +=new EventHandler(this.sipMenuItem_Click);
			}
			this.headerMenuItem.MenuItems.Add(this.sipMenuItem);

			this.editMenuItem = new System.Windows.Forms.MenuItem();
			{
				// 
				// editMenuItem
				// 
				this.editMenuItem.Index = 1;
				this.editMenuItem.Text = "";
				this.editMenuItem.Click +=new EventHandler(this.editMenuItem_Click);
			}
			this.ctxCallContact.MenuItems.Add(this.editMenuItem);
						
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			{
				// 
				// deleteMenuItem
				// 
				this.deleteMenuItem.Index = 2;
				this.deleteMenuItem.Text = "";
				this.deleteMenuItem.Click +=new EventHandler(this.deleteMenuItem_Click);
			}
			this.ctxCallContact.MenuItems.Add(this.deleteMenuItem);

            this.outlookMenuItem = new System.Windows.Forms.MenuItem();
            {
                // 
                // outlookMenuItem
                // 
                this.outlookMenuItem.Index = 3;
                this.outlookMenuItem.Text = "";
                this.outlookMenuItem.Click += new EventHandler(this.outlookMenuItem_Click);
            }
            this.ctxCallContact.MenuItems.Add(this.outlookMenuItem);




            // A right click opens ctxCallContact; its Popup handler fills in the texts and
            // visibility just before it shows.
            this.ContextMenu = ctxCallContact;
            this.ImageList = imageList1;
		}

        /// <summary>
        /// Passes ctxContact, the contact resolved when the menu opened, not the current selection.
        /// </summary>
        private void editMenuItem_Click(object sender, EventArgs e)
        {
            EditContact(sender, new ContactEventArg(ctxContact));
        }

		private void deleteMenuItem_Click(object sender, System.EventArgs e)
		{
			DeleteContact(sender, new ContactEventArg(ctxContact));
		}

        private BeginLoadContacts beginLoadContacts;
        private delegate void BeginLoadContacts(object sender, EventArgs e);

        /// <summary>
        /// BeginInvoke returns at once and runs loadContacts later on the thread that owns the
        /// control, so an update from another thread can refill the tree. The lock is held only
        /// while the call is queued.
        /// </summary>
        public void startLoadContacts(object sender, EventArgs e)
        {
            lock (this)
            {
                this.BeginInvoke(beginLoadContacts, new object[] { this, e });
            }
        }


		
		/// <summary>
		/// Empty numbers are dropped, so no Call event is raised for them; every call is sent with
		/// SpeedDial set.
		/// </summary>
		private void call(string number)
		{
			if(number.Equals(String.Empty))
			{
				return;
			}
			ContactFormEventArg evt = new ContactFormEventArg();
			evt.Number = number;

			evt.SpeedDial = true;
			
			Call(this, evt);
		}

		/// <summary>
		/// Uses the same node-to-contact mapping as the popup handler, based on where the mouse is
		/// rather than on the selection.
		/// </summary>
		private Contact getFocusedContact()
		{
			TreeNode tn = GetNodeAt(this.PointToClient(Control.MousePosition));
			if (tn == null) return null;
			
			Contact contact = null;
			if (tn.Parent != null)
			{
				contact = contactList.getContactByVisualID(tn.Parent.Index);
			}
			else
			{
				contact =  contactList.getContactByVisualID(tn.Index);
			}
			return contact;
		}

		private void ContactTree_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			switch(e.KeyChar)
			{
				// A carriage return, sent by the Enter key, dials the selected number node; on a
				// contact root it does nothing.
				case (char) 13:
					if (this.SelectedNode != null && this.SelectedNode.Parent != null)
						call(this.SelectedNode.Text);
					break;
			}
		}

        /// <summary>
        /// Backs the Copy item, which is shown only for Outlook contacts, and raises AddContact
        /// with that contact.
        /// </summary>
        private void outlookMenuItem_Click(object sender, EventArgs e)
        {
            AddContact(sender, new ContactEventArg(ctxContact));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
        
	}
}
