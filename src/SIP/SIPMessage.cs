using System;
using System.Collections;
using System.Text;

namespace SIP
{
	/// <summary>
	/// Base class for SIP requests and responses
	/// </summary>
	public class Message
	{
		public enum MessageType
		{
			Request,
			Response
		}
		
		public MessageType type;
		protected ArrayList headers;
		public System.DateTime received;
		
		// These are raw bytes
		public byte[] body = null;
		
		// This is a parsed SDP message
		public SDP.Message sdp = null;		

		public Message()
		{
			headers = new ArrayList();
		}
		
		/// <summary>
		/// Get a list of the headers. This is semi-raw, in that the headers are parsed,
		/// but not verified because they are stored in an ArrayList of Header objects.
		/// </summary>
		/// <returns>ArrayList of Headers from the message</returns>
		public ArrayList GetHeaders()
		{
			return headers;
		}
		
		/// <summary>
		/// Static method to parse a SIP message from a buffer of bytes
		/// </summary>
		/// <param name="bytes">The bytes to parse, ASCII encoded</param>
		/// <returns>The parsed SIP message</returns>
		public static Message Parse(byte[] bytes)
		{
			// First case - body unknown, so guess encoding is ASCII.
			// identify where the boundary is, then give the rest as
			// binary body;
			// the header parse function stops at the end of headers,
			// leaving parameter bodyOffset with the offset in bytes of 
			// the rest of the SIP message - most likely a body that we
			// will interpret later (e.g. SDP)
			int bodyOffset = 0;
			// ParseHeaders fills bodyOffset with the length of the head, including the blank line,
			// so ParseBody starts reading right after it.
			Message msg = ParseHeaders(bytes, bytes.Length, ref bodyOffset);
			
			msg.ParseBody(bytes, bytes.Length, bodyOffset);
			
			return msg;
		}
			
		/// <summary>
		/// Parse a request or response message, but stop after the header so
		/// that the caller may further process the remaining bytes (presumably
		/// including some message body)
		/// </summary>
		/// <param name="bytes">The bytes to parse, ASCII encoded</param>
		/// <param name="bytesLen">The number of valid bytes in the bytes array</param>
		/// <param name="size">Filled in with the parsed length of the headers</param>
		/// <returns>The parsed SIP message, or null if message not complete</returns>
		public static Message ParseHeaders(byte[] bytes, int bytesLen, ref int size)
		{
			ArrayList headerList = new ArrayList();
			int pos;
			string headerStr;
			string startLine;
			string rest;
			string sipVer;
			Message msg;
			
			// we assume US-ASCII chars and do not allow UTF
			// or UCS sequences
			System.Text.Encoding enc = Encoding.ASCII;
			rest = enc.GetString(bytes, 0, bytesLen);
						
			// First split message into head and body
			pos = rest.IndexOf("\r\n\r\n");
			if (pos < 0)
			{
				throw new IncompleteMessageException();
			}

			// The size counts the blank line as well: a head that ends at index 40 gives size 44,
			// where the body begins.
			size = pos + 4;
			
			// The first line ends at the first CRLF. Because the blank line was already found,
			// this search cannot fail here.
			pos = rest.IndexOf("\r\n");
			if (pos < 0)
			{
				throw new IncompleteMessageException();
			}
			
			startLine = rest.Substring(0, pos);
			// From here on, rest holds only the header lines, each one ended by a CRLF.
			rest = rest.Substring(pos + 2);

			// Now parse start line. Look for a space
			pos = startLine.IndexOf(" ");
			if (pos < 0)
			{
				throw new InvalidMessageException("Invalid SIP start line");
			}
			
			// Exclude space
			sipVer = startLine.Substring(0, pos);
		
			// Is it a response to us... only if it looks like a response... though it
			// SHOULD have the right 'to' and 'from' header to really be
			// a response. But if there is no 'to' and no 'from' header,
			// it can't be a response
			
			if (sipVer.Equals("SIP/2.0"))
			{
				// Only an exact "SIP/2.0" as the first token marks a response. Anything else is
				// parsed as a request line.
				msg = ResponseMessage.ParseStartline(startLine);
			}
			else
			{
				try
				{
					msg = RequestMessage.ParseStartline(startLine);
				}
				catch (AddressException e)
				{
					// Note - this does catch Invalid Request URI exceptions
					Logger.Log(LogLevel.NOTICE, "Invalid request URI value: "+e.Message);
					throw new InvalidMessageException("Invalid request URI");
				}
			}
			
			// Assume we have the whole headers; parse them out, allow
			// multiple lines with white space added on right side
			pos = 0;
			// Each pass cuts one complete header, continuation lines included, off the front of
			// rest and then restarts the search at 0.
			do
			{
				pos = rest.IndexOf("\r\n", pos);
				// Check for line continuation
				if (rest.Length > pos + 3)
				{
					// A CRLF followed by a space or tab continues the header, so the search skips
					// past it. The CRLF stays in headerStr, and Header.Parse has to accept it.
					if (rest[pos+2] == ' ' || rest[pos+2] == 0x09)
					{
						pos = pos + 2;
						continue;
					}
				}
				
				// A CRLF at position 0 is the blank line that ends the head. No CRLF at all (-1)
				// cannot happen here, because the head always ends in a blank line.
				if (pos <= 0)
				{
					break;
				}
				
				// Add the header to the message (take out extra spaces), if it is valid
				string s;
				
				headerStr = rest.Substring(0, pos);
				s = headerStr.Trim();
				if (s.Length > 0)
				{
					try
					{
						// check if header is ok and throw exception if not
						Header.Parse(s);	
						// The header is parsed twice: the first call only checks it, and the
						// second builds the object that gets stored. A header that fails to parse
						// is logged and dropped; it does not reject the message.
						msg.headers.Add(Header.Parse(s));
					}
					catch (HeaderException e)
					{
						Logger.Debug("Header exception: "+e.Message);
					}
				}
				rest = rest.Substring(pos + 2);
				pos = 0;
				
			} while (pos >= 0);

			// Make sure we have the mandatory headers
			if (!msg.HasMandatoryHeaders())
			{
				throw new InvalidMessageException("Missing vital headers");
			}
			
			// Success!
			return msg;
		}
		
		/// <summary>
		/// Copies the body from bytes starting at offset. With a Content-Length header, exactly
		/// that many bytes are taken and any extra bytes are ignored. Without one, everything up to
		/// bytesLen is taken.
		/// </summary>
		public void ParseBody(byte[] bytes, int bytesLen, int offset)
		{
			int bodyLen;
			ContentLengthHeader cl;
			ContentTypeHeader ct;
			int i;
			
			// Now we need to find out if there is a body and verify that the body length equals
			// the content-length (assuming it is there)
			cl = (ContentLengthHeader)FindHeader(Header.HeaderType.ContentLength, 1);
			if (cl != null)
			{
				bodyLen = cl.length;
				
				// Too few bytes for the stated Content-Length means the rest of the message has
				// not arrived yet, so the caller can wait and retry instead of dropping it.
				if ((bytesLen - offset) < bodyLen)
				{	
					throw new IncompleteMessageException();
				}
			}
			else
			{
				// Otherwise, use max available
				bodyLen = bytesLen - offset;
			}
			
			// Make sure there is actually a body
			if (bodyLen > 0)
			{
				body = new byte[bodyLen];
				for (i = 0; i < bodyLen; i++)
				{
					body[i] = bytes[i + offset];
				}
			}
						
			// See if CT is SDP.
			ct = (ContentTypeHeader)FindHeader(Header.HeaderType.ContentType, 1);
			if (bodyLen > 0)
			{
				if (ct != null)
				{
					// Only an exact match on "application/sdp" is parsed as SDP. Any other content
					// type keeps only the raw body.
					if (ct.content.Equals("application/sdp"))
					{
						sdp = SDP.Message.Parse(Encoding.ASCII.GetString(body));
					}
				}
			}
			else
			{
				// Just to clean-up if there was a CT but no body length
				body = null;
				if (ct != null)
				{
					Logger.Log(LogLevel.NOTICE, "Content-Type header present but no body");
					// A Content-Type header with an empty body, or with Content-Length 0, rejects
					// the whole message.
					throw new InvalidMessageException("Content-type but no body");
				}
			}
		}

		/// <summary>
		/// Requests need at least one Via entry plus To, From, CSeq and Call-ID. Responses need the
		/// same headers except Via.
		/// </summary>
		public bool HasMandatoryHeaders()
		{
			if (type == MessageType.Request)
			{
				ViaHeader viaHeader;
				
				// Need at least one Via header
				viaHeader = (ViaHeader)FindHeader(Header.HeaderType.Via, 1);
				if (viaHeader == null || viaHeader.entries.Length <= 0 ||
					FindHeader(Header.HeaderType.To, 1) == null ||
					FindHeader(Header.HeaderType.From, 1) == null ||
					FindHeader(Header.HeaderType.CSeq, 1) == null ||
					FindHeader(Header.HeaderType.CallId, 1) == null)
				{
					Logger.Log(LogLevel.NOTICE, "Missing vital header, discarding request");
					return false;
				}
			}
			else
			{
				if (FindHeader(Header.HeaderType.To, 1) == null ||
					FindHeader(Header.HeaderType.From, 1) == null ||
					FindHeader(Header.HeaderType.CSeq, 1) == null ||
					FindHeader(Header.HeaderType.CallId, 1) == null)
				{
					return false;
				}
			}
			return true;
		}
		
		public void AddHeaderLast(Header header)
		{
			if (header == null)
			{
				return;
			}
			headers.Add(header);
		}

		public void AddHeaderFirst(Header header)
		{
			if (header == null)
			{
				return;
			}
			headers.Insert(0, header);
		}

		/// <summary>
		/// Search for the specified type of header
		/// </summary>
		/// <param name="type"></param>
		/// <param name="occur">Which occurance is desired (typically this is 1)</param>
		/// <returns></returns>
		public Header FindHeader(Header.HeaderType type, int occur)
		{
			int i;
			int count = 0;
			for (i = 0; i < headers.Count; i++)
			{
				Header h = (Header)headers[i];
				if (h.type == type)
				{
					++count;
					if (count == occur)
					{
						return h;
					}
				}
			}
			return null;
		}
		
		public Header FindLastHeader(Header.HeaderType type)
		{
			for (int i = headers.Count - 1; i >= 0; i--)
			{
				Header h = (Header)headers[i];
				if (h.type == type)
				{
					return h;
				}
			}
			return null;
		}

		/// <summary>
		/// Places the header right after the last header of the same type, or at the end if there
		/// is none, so headers of one type stay next to each other.
		/// </summary>
		public bool InsertHeaderTypeLast(Header header)
		{
			if (header == null)
			{
				return false;
			}
			
			Header lastHeader = FindLastHeader(header.type);
			if (lastHeader != null)
			{
				headers.Insert(headers.IndexOf(lastHeader) + 1, header);
			}
			else
			{
				headers.Add(header);
			}
			return true;
		}
		
		/// <summary>
		/// Places the header before the first header of the same type, or at the end if there is
		/// none.
		/// </summary>
		public void InsertHeaderTypeFirst(Header header)
		{
			if (header == null)
			{
				return;
			}
			
			Header firstHeader = FindHeader(header.type, 1);
			if (firstHeader != null)
			{
				headers.Insert(headers.IndexOf(firstHeader), header);
			}
			else
			{
				headers.Add(header);
			}
		}

		public bool RemoveHeader(Header header)
		{
			int i = headers.IndexOf(header);
			if (i < 0)
			{
				Logger.Debug("Invalid header to remove");
				return false;
			}
			
			headers.RemoveAt(i);
			return true;
		}

		public virtual void Dump()
		{
		}
		
		/// <summary>
		/// Null entries and Content-Length are skipped: the caller adds the body's own length. Each
		/// header line ends in a CRLF, and the blank line is added by the caller.
		/// </summary>
		public string AssembleHeaders()
		{
			int i;
			string head = "";
			
			// Encode and process headers
			for (i = 0; i < headers.Count; i++)
			{
				if (headers[i] != null && ((Header)headers[i]).type != Header.HeaderType.ContentLength)
				{
					head = head + headers[i].ToString() + "\r\n";
				}
			}
			return head;
		}
		
		/// <summary>
		/// Encode message and return byte array for sending
		/// Override since requests and responses do this differently
		/// </summary>
		/// <returns></returns>
		public virtual byte[] Assemble()
		{
			return null;
		}
	}

	/// <summary>
	/// Specialization of Message for SIP requests
	/// </summary>
	public class RequestMessage : Message
	{
		public string method = null;
		public string reqURI = null;
		public string sipVer = null;
		
		public bool tls;

		public RequestMessage()
		{
			type = MessageType.Request;
			tls = false;
		}
		
		public RequestMessage(string method, string reqURI)
		{
			type = MessageType.Request;
			this.method = method;
			this.reqURI = reqURI;
			this.sipVer = "SIP/2.0";
			this.tls = false;
		}
		
		public RequestMessage(string method, string reqURI, string sipVer)
		{
			type = MessageType.Request;
			this.method = method;
			this.reqURI = reqURI;
			this.sipVer = sipVer;
			this.tls = false;
		}

		/// <summary>
		/// Static method to create and initialize a SIP request message from
		/// a SIP start line
		/// </summary>
		/// <param name="startLine"></param>
		/// <returns></returns>
		public static RequestMessage ParseStartline(string startLine)
		{
			RequestMessage msg = new RequestMessage();
			Tokenizer tok = new Tokenizer(startLine);
			
			if ((msg.method = tok.Next(' ')) == null)
			{
				throw new InvalidMessageException("Invalid request start line");
			}
			
			if ((msg.reqURI = tok.Next(' ')) == null)
			{
				throw new InvalidMessageException("Invalid request start line");
			}
			
			// Validate
			try
			{
				Address.Parse(msg.reqURI);
			}
			catch (AddressException e)
			{
				Logger.Log(LogLevel.NOTICE, "Invalid request URI '"+msg.reqURI+"': "+e.Message);
				throw new InvalidMessageException("Invalid request URI");
			}
			
			// Rest() supplies the version, so anything after the URI, spaces included, becomes
			// sipVer.
			if ((msg.sipVer = tok.Rest()) == null)
			{
				throw new InvalidMessageException("Invalid request start line");
			}
						
			return msg;
		}
			
		public override void Dump()
		{	
			System.Console.WriteLine(method+" "+reqURI+" "+sipVer);
			base.Dump();
		}
		
		/// <summary>
		/// Encode into bytes
		/// </summary>
		/// <returns></returns>
		public override byte[] Assemble()
		{
			int bodyLen;
			string smsg;
			byte[] rc;
			System.Text.Encoding enc = Encoding.ASCII;
			
			// Construct the start line
			if (body == null)
			{
				body = new byte[0];
				bodyLen = 0;
			}
			else
			{
				bodyLen = body.Length;
			}
	
			// AssembleHeaders leaves out any parsed Content-Length header; this one counts the body.
			smsg = method + " " + reqURI + " " + sipVer + "\r\n" + AssembleHeaders();
			smsg = smsg + "Content-Length: " + bodyLen + "\r\n" + "\r\n";
			
			// Encode into byte array
			rc = new byte[smsg.Length + body.Length];
			enc.GetBytes(smsg).CopyTo(rc, 0);
			
			body.CopyTo(rc, smsg.Length);
			
			return rc;
		}
	}

	/// <summary>
	/// Specialization of Message for SIP responses
	/// </summary>
	public class ResponseMessage : Message
	{
		public string sipVer = null;
		public string status = null;
		public string reason = null;

		public ResponseMessage()
		{
			type = MessageType.Response;
		}
		
		public ResponseMessage(string sipVer, string status, string reason)
		{
			type = MessageType.Response;
			this.sipVer = sipVer;
			this.status = status;
			this.reason = reason;
		}
		
		/// <summary>
		/// Static method to create and initialize a response message from
		/// a response start line
		/// </summary>
		public static ResponseMessage ParseStartline(string startLine)
		{
			ResponseMessage msg = new ResponseMessage();
			Tokenizer tok = new Tokenizer(startLine);
			
			if ((msg.sipVer = tok.Next(' ')) == null)
			{
				throw new InvalidMessageException("Invalid response start line");
			}
			
			if ((msg.status = tok.Next(' ')) == null)
			{
				throw new InvalidMessageException("Invalid response start line");
			}
			
			// Rest() takes everything after the status code, so a reason phrase can contain
			// spaces.
			if ((msg.reason = tok.Rest()) == null)
			{
				throw new InvalidMessageException("Invalid response start line");
			}
			
			return msg;
		}

		public override void Dump()
		{	
			System.Console.WriteLine(sipVer+" "+status+" "+reason);
			base.Dump();
		}
		
		/// <summary>
		/// Encode into bytes
		/// </summary>
		/// <returns></returns>
		public override byte[] Assemble()
		{
			int bodyLen;
			string smsg;
			byte[] rc;
			System.Text.Encoding enc = Encoding.ASCII;
			
			// Construct the start line
			if (body == null)
			{
				body = new byte[0];
				bodyLen = 0;
			}
			else
			{
				bodyLen = body.Length;
			}
	
			smsg = sipVer + " " + status + " " + reason + "\r\n" + AssembleHeaders();
			smsg = smsg + "Content-Length: " + bodyLen + "\r\n" + "\r\n";

			// Encode into byte array
			rc = new byte[smsg.Length + body.Length];
			enc.GetBytes(smsg).CopyTo(rc, 0);
			
			body.CopyTo(rc, smsg.Length);
			
			return rc;
		}
	}
}
