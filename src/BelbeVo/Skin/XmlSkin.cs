using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Xml;

using SoundProxy;

namespace BelbeVo.Skin
{
	/// <summary>
	/// A skin: Skins/NAME.zip in the program's folder, holding skin.xml (namespace urn:belbevo:skin,
	/// prefix s) and the pictures and sounds it names by their file names.
	/// </summary>
	public class XmlSkin
	{
		public XmlDocument doc = new XmlDocument();
		public XmlNamespaceManager nsmgr;
		public Hashtable pictures = new Hashtable();
		public Hashtable sounds = new Hashtable();
		private Hashtable mutexGroups = new Hashtable();

		internal XmlSkin(string name, MainForm form)
		{
			nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("s", "urn:belbevo:skin");

			string file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins"), name + ".zip");
			try
			{
				using (ZipArchive zip = new ZipArchive(File.OpenRead(file)))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						MemoryStream data = new MemoryStream();
						using (Stream s = entry.Open())
						{
							s.CopyTo(data);
						}
						data.Position = 0;

						string ext = Path.GetExtension(entry.Name).ToLower();
						if (entry.Name.Equals("skin.xml"))
							doc.Load(data);
						else if (ext == ".wav")
							sounds[entry.Name] = new SoundBuffer(data);
						else if (ext == ".png" || ext == ".bmp" || ext == ".gif" || ext == ".jpg")
							pictures[entry.Name] = new Bitmap(Image.FromStream(data));
					}
				}
			}
			catch (Exception e)
			{
				throw new XmlSkinException("Could not read the skin " + name + ": " + e.Message);
			}

			if (doc.SelectSingleNode("/s:skin", nsmgr) == null)
				throw new XmlSkinException("The skin " + name + " has no skin.xml with an s:skin element");
		}

		/// <summary>
		/// The closed outline through the s:point elements, or null when there are none.
		/// </summary>
		public GraphicsPath getPath(XmlNodeList points)
		{
			if (points.Count == 0)
				return null;

			Point[] outline = new Point[points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				XmlElement point = (XmlElement)points[i];
				outline[i] = new Point(Int32.Parse(point.GetAttribute("x")), Int32.Parse(point.GetAttribute("y")));
			}
			GraphicsPath path = new GraphicsPath();
			path.AddPolygon(outline);
			return path;
		}

		/// <summary>
		/// The buttons of one mutex group: one list per group name.
		/// </summary>
		public ArrayList getMutexGroup(string name)
		{
			if (mutexGroups[name] == null)
				mutexGroups[name] = new ArrayList();
			return (ArrayList)mutexGroups[name];
		}
	}
}
