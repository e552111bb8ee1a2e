/*
 * Parses a Contact header that may list several comma-separated contacts. Each segment is scanned
 * with a small state machine so commas inside quotes or angle brackets do not split it; text after
 * the first bare semicolon becomes HeaderParam entries on a ContactAddr, and the segment is parsed
 * into its address. Segments whose address fails to parse are logged and skipped, so contacts
 * holds only accepted ones, in input order.
 */
namespace SIP
{
	using System;
	/// <summary> ContactAddr is a class that holds a contact address
	/// together with its header parameters.
	/// </summary>
	public class ContactAddr
	{
		public Address contact;
		private System.Collections.ArrayList param;
		public ContactAddr()
		{
			param = new System.Collections.ArrayList();
		}
		public void AddParam(HeaderParam newParam)
		{
			param.Add(newParam);
		}
		/// <summary>
		/// Names match case-sensitively; the first match wins, and null means no such parameter.
		/// </summary>
		public HeaderParam FindParam(string name)
		{
			for (int i = 0; i < param.Count; i++)
			{
				if (((HeaderParam) param[i]).name.Equals(name))
				{
					return (HeaderParam) param[i];
				}
			}
			return null;
		}
	}
	public class ContactHeader:Header
	{
		public ContactAddr[] contacts;
		public ContactHeader(string data)
		{
			int idx, state;
			System.Collections.ArrayList v = new System.Collections.ArrayList();
			type = HeaderType.Contact;
			while (data != null)
			{
				// State 0 is plain text, 1 inside quotes, 2 inside angle brackets; a comma ends
				// the segment only in state 0. For "\"A, B\" <u1>;q=1, <u2>" the first stop is the
				// comma after q=1, and idx is left there or at data.Length.
				for (idx = 0, state = 0; idx < data.Length; idx++)
				{
#region parsing
                    switch (state)
                    {
                        case 0: // In plain data
                            if (data[idx] != ',')
                            {
                                if (data[idx] == '\"')
                                {
                                    // Start of something escaped in quotes
                                    state = 1;
                                }
                                else if (data[idx] == '<')
                                {
                                    // Start of address
                                    state = 2;
                                }
                            }
                            break;

                        case 1: // In escaped text
                            if (data[idx] == '\"')
                            {
                                // end of text
                                state = 0;
                            }
                            break;

                        case 2: // In address
                            if (data[idx] == '>')
                            {
                                // end of address
                                state = 0;
                            }
                            break;
                    }
#endregion
				    if (state == 0 && data[idx] == ',')
				    {
				        // End of contact
				        break;
				    }
				}
				// Ending the text while still quoted or bracketed throws and rejects the whole
				// header, not just this contact.
				if (state == 1)
				{
					throw new HeaderException("Unclosed quotes in Contacts");
				}
				if (state == 2)
				{
					throw new HeaderException("Unclosed bracket in Contacts");
				}
				try
				{
					ContactAddr contact;
					int d;
					string s;
					s = data.Substring(0, idx);
					contact = new ContactAddr();
					d = Util.IndexOfBareChar(s, ';');
					// A semicolon at position 0 does not start parameters. Only AddressException
					// is caught below, so other exceptions from this block reach the caller.
					if (d > 0)
					{
						Tokenizer tok = new Tokenizer(s.Substring(d + 1));
						
						do 
						{
							HeaderParam param = HeaderParam.Parse(tok.Next(';', true));
							contact.AddParam(param);
						}
						while (tok.HasMore);
					}
					contact.contact = Address.Parse(data.Substring(0, idx).Trim());
					v.Add(contact);
				}
				catch (AddressException e)
				{
					Logger.Log(LogLevel.NOTICE, "Invalid contact address '" + data.Substring(0, idx) + "' from peer: " + e.Message);
				}
				// Moves past the comma; when the scan reached the end, data becomes null and the
				// outer loop stops.
				if (idx < data.Length)
				{
					data = data.Substring(idx + 1);
				}
				else
				{
					data = null;
				}
			}
			contacts = new ContactAddr[v.Count];
			for (idx = 0; v.Count > 0; idx++)
			{
				contacts[idx] = (ContactAddr) v[0];
				v.RemoveAt(0);
			}
		}
		/// <summary>
		/// Header.Parse sets orig to the full header line, so that line is returned unchanged.
		/// </summary>
		public override string ToString()
		{
			return orig;
		}
	}
}
