/*
 * Pairs a device's display description with its GUID, as built by AudioPlayback.GetDevices from
 * DirectSound enumeration.
 */
using System;

namespace SIP
{
	public class AudioDeviceInfo
	{
		public AudioDeviceInfo(String desc, Guid guid)
		{
			this.desc = desc;
			this.guid = guid;
		}

		public Guid GUID
		{
			get { return guid; }
			set { guid = value; }
		}
		
		public String Desc
		{
			get { return desc; }
			set { desc = value; }
		}

		private String desc;
		private Guid guid;
	}
}
