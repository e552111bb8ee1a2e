using System;
using System.Xml;
using BelbeVo.Debug;

namespace BelbeVo.Settings
{
	/// <summary>
	/// The update manifest (UpdateVersion.xml on the update server):
	/// &lt;UpdateVersion&gt;&lt;AvailableVersion/&gt;&lt;ApplicationUrl/&gt;&lt;/UpdateVersion&gt;.
	/// A manifest that cannot be read leaves both values empty, so no update is offered.
	/// </summary>
	public class ServerManifest
	{
		private string availableVersion = string.Empty;
		private string applicationUrl = string.Empty;

		public void Load(string url)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(url);
				availableVersion = doc.DocumentElement["AvailableVersion"].InnerText.Trim();
				applicationUrl = doc.DocumentElement["ApplicationUrl"].InnerText.Trim();
			}
			catch (Exception e)
			{
				availableVersion = string.Empty;
				applicationUrl = string.Empty;
				MyDebug.GetInstance().Write("Unable to read server manifest " + url + ": " + e.Message);
			}
		}

		public string AvailableVersion
		{
			get { return availableVersion; }
		}

		/// <summary>
		/// URL of the update package.
		/// </summary>
		public string ApplicationUrl
		{
			get { return applicationUrl; }
		}
	}
}
