/*
 * Holds the local tag, remote tag and Call-ID of a SIP dialog and compares dialogs by all three.
 */
using System;

namespace SIP
{
	public class Dialog
	{
		private string localTag;
		private string remoteTag;
		private string callId;

		public Dialog()
		{
		}

		public Dialog(string localTag, string remoteTag, string callId)
		{
			this.localTag = localTag;
			this.remoteTag = remoteTag;
			this.callId = callId;
		}

		/// <summary>
		/// Each value is compared with case-sensitive string equality, where two nulls match and
		/// null never matches non-null. d itself must not be null. This is an overload, not an
		/// override of object.Equals, so collections and hashing still use reference equality.
		/// </summary>
		public bool Equals(Dialog d)
		{
			if ((d.CallId == null && callId != null) ||
				(d.CallId != null && callId == null) ||
				((d.CallId != null && callId != null) &&
				!d.CallId.Equals(callId)))
			{
				return false;
			}
			if ((d.remoteTag == null && remoteTag != null) ||
				(d.remoteTag != null && remoteTag == null) ||
				((d.remoteTag != null && remoteTag != null) &&
				!d.remoteTag.Equals(remoteTag)))
			{
				return false;
			}
			if ((d.localTag == null && localTag != null) ||
				(d.localTag != null && localTag == null) ||
				((d.localTag != null && localTag != null) &&
				!d.localTag.Equals(localTag)))
			{
				return false;
			}
			return true;
		}

		public string LocalTag
		{
			get { return localTag; }
			set { localTag = value; }
		}

		public string RemoteTag
		{
			get { return remoteTag; }
			set { remoteTag = value; }
		}

		public string CallId
		{
			get { return callId; }
			set { callId = value; }
		}
	}
}
