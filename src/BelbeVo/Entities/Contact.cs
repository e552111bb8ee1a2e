/*
 * Holds a phone-book entry that is also a Windows Forms list row. The constructors pass name,
 * landline, mobile and IP number to ListViewItem as its four column texts and also keep them in
 * private fields. The text properties read those fields back, giving empty strings for null.
 * CompareTo orders entries by name so collections of them can be sorted. Text colour marks origin:
 * green when imported from Outlook, otherwise firebrick or black depending on the constructor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
namespace BelbeVo.Entities
{
    public class Contact : ListViewItem, IComparable
    {
        /// <summary>
        /// These values are copied into the list cells only at construction; setting the properties
        /// later changes the fields but not the displayed text.
        /// </summary>
        private string name;
        private string landline;
        private string mobile;
        private string ipNumber;
        /// <summary>
        /// visualIndex and serverID both start at -1. serverID is public and is also reached
        /// through ServerID.
        /// </summary>
        private int visualIndex = -1;
        public int serverID = -1;
        public bool importedFromOutlook = false;
        private DateTime lastModified;

        /// <summary>
        /// Compares Name using string.CompareTo, which is culture-sensitive; a null name reads as
        /// the empty string, so unnamed contacts sort first. Any argument that is not a Contact,
        /// null included, throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Contact))
            {
                throw new InvalidCastException("This object is not of type Employee");
            }
            Contact e = (Contact)obj;
            return this.Name.CompareTo(e.Name);
        }
        public int VisualIndex
        {
            get { return visualIndex; }
            set
            {
                visualIndex = value;
            }
        }

        public DateTime LastModified
        {
            get { return lastModified; }
            set { lastModified = value; }
        }

        public string Name
        {
            // Null becomes the empty string here, so callers and CompareTo never see null; Mobile,
            // Landline and IPNumber follow the same rule.
            get
            {
                if (name == null)
                    return "";
                else
                {
                    return this.name;
                }

            }
            set
            {
                this.name = value;

            }
        }
        public string Mobile
        {
            get
            {
                if (mobile == null)
                    return "";
                else
                {
                    return this.mobile;
                }

            }
            set
            {
                this.mobile = value;

            }
        }

        public string Landline
        {
            get
            {
                if (landline == null)
                    return "";
                else
                {
                    return this.landline;
                }

            }
            set
            {
                this.landline = value;

            }
        }
        public string IPNumber
        {
            get
            {
                if (ipNumber == null)
                    return "";
                else
                {
                    return this.ipNumber;
                }

            }
            set
            {
                this.ipNumber = value;

            }
        }
        public int ServerID
        {
            get{
            return this.serverID;
                }
                set{
                this.serverID = value;
            }
        }
      

        /// <summary>
        /// Stores every value as given; non-imported contacts are coloured firebrick.
        /// </summary>
        public Contact(string name, string landline, string mobile, string ipNumber, int serverID, bool importedFromOutlook)
            : base(new string[] { name, landline, mobile, ipNumber })
        {
            this.name = name;
            this.landline = landline;
            this.mobile = mobile;
            this.ipNumber = ipNumber;
            this.serverID = serverID;
            this.importedFromOutlook = importedFromOutlook;
            if (importedFromOutlook == true)
            {
                this.ForeColor = Color.Green;
            }
            else
            {
                this.ForeColor = Color.Firebrick;
            }
        }
        /// <summary>
        /// Unlike the other constructor, this one trims the name for the Name property while the
        /// list cell keeps the untrimmed text, so a null name throws NullReferenceException here.
        /// Non-imported contacts are coloured black.
        /// </summary>
        public Contact(string name, string landline, string mobile, string ipNumber, int serverID, bool importedFromOutlook, DateTime lastModified)
            : base(new string[] { name, landline, mobile, ipNumber })
        {
            this.name = name.Trim();
            this.landline = landline;
            this.mobile = mobile;
            this.ipNumber = ipNumber;
            this.serverID = serverID;
            this.importedFromOutlook = importedFromOutlook;
            if (lastModified.Equals(null))
                this.lastModified = DateTime.Now;
            else
                this.lastModified = lastModified;

            if (importedFromOutlook == true)
            {
                this.ForeColor = Color.Green;
            }
            else
            {
                this.ForeColor = Color.Black;
            }
        }




    }
}
