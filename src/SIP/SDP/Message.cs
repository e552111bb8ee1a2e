/*
 * Splits SDP text on CRLF, turns each line into a typed Item with Item.Parse, and keeps the items
 * in their original order. Lines that throw SDPException are logged and dropped. FindItem and
 * FindMediaRTPMapAttr then search that ordered list.
 */
using System;
using System.Collections;

namespace SIP.SDP
{
	public class Message
	{
		public ArrayList items;

		public Message()
		{
		}

		public static Message Parse(string data)
		{
			Message msg = new Message();
			msg.items = new ArrayList();
			int index;
			// A trailing CRLF leaves data empty and ends the loop, so it adds no blank item.
			do
			{
				string line = "";
				try
				{
					index = data.IndexOf("\r\n");
					if (index >= 0)
					{
						line = data.Substring(0, index);
						data = data.Substring(index + 2);
						Item item = Item.Parse(line);
						msg.items.Add(item);
					}
					else
					{
						line = data;
						data = "";
						Item item = Item.Parse(line);
						msg.items.Add(item);
					}
				}
				catch (SDPException e)
				{
					Logger.Log(LogLevel.NOTICE, "Failed to parse '" + line + "': " + e.Message);
				}
			}
			while (data.Length > 0);

			return msg;
		}

		/// <summary>
		/// occur counts from 1; for example, ('m', 2) returns the second media line, and 0 or less
		/// returns null.
		/// </summary>
		public Item FindItem(char type, int occur)
		{
			int count = 0;
			for (int i = 0; i < items.Count; i++)
			{
				Item item = (Item)items[i];

				if (item.type == type)
				{
					count++;
					if (count == occur)
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Looks only at attribute lines after the given item and stops at the next 'm' line. If
		/// item is not in the list, IndexOf gives -1 and the search starts at the beginning. type
		/// is matched against the rtpmap payload number as text.
		/// </summary>
		public ItemAttribute.AttrRtpmap FindMediaRTPMapAttr(Item item, string type)
		{
			for (int index = items.IndexOf(item) + 1; index < items.Count; index++)
			{
				item = (Item)items[index];
				switch (item.type)
				{
					case 'a':
						ItemAttribute attr = (ItemAttribute)item;
						if (attr.subAttr.type.Equals("rtpmap"))
						{
							ItemAttribute.AttrRtpmap rtpmap = (ItemAttribute.AttrRtpmap)attr.subAttr;
							if (rtpmap.payload.Equals(type))
							{
								return rtpmap;
							}
						}
						break;
					case 'm':
						return null;
				}
			}
			return null;
		}
	}
}
