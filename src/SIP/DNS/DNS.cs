/*
 * Encodes and decodes DNS messages in wire format. Header reads and writes the fixed 12-byte
 * header, Question handles one length-prefixed name plus type and class, and ResourceRecord
 * decodes one record, following compressed-name pointers through GetDomain. Request places a
 * header and a question in a buffer sized exactly for both. Response.Parse reads the header and
 * then each section in order, passing one shared offset through every Parse call so each one
 * starts where the previous one stopped. Short or malformed input raises DNSException, and many
 * steps print their progress to the console.
 */
using System;

using System.Net.Sockets;


using System.Text;

using System.Collections;

namespace SIP.DNS {
  /** This exception is thrown when there is a fault in the DNS response, e.g. not all data is there */
  public class DNSException : Exception {
    /// <summary>
    /// Holds the constructor's text, which the Message override returns in place of the base
    /// exception message.
    /// </summary>
    private string msg;

    public DNSException(string msg) {
      this.msg = msg;
    }

    override public string Message {
      get {
	return msg;
      }
    }
  }

  /** This class is used to parse/build DNS messages...*/
  public class Header {
    #region Public Field Members 
    /// <summary>
    /// A responder copies this value into its reply, so it ties a response to its request.
    /// </summary>
    public ushort id;
    
    /// <summary>
    /// True means the QR bit is clear: Build adds 0x8000 only when this is false, and Parse sets it
    /// true when bit 0x80 of byte 2 is zero.
    /// </summary>
    public bool query;
    public Opcode opcode;
    public bool aa;
    public bool truncated;
    public bool recDesired;
    public bool recAvail;
    
    public Rcode rcode;
  
    /// <summary>
    /// These counts are the loop bounds Response.Parse uses for the question, answer, authority and
    /// additional sections.
    /// </summary>
    public ushort qdcount;
    public ushort ancount;
    public ushort nscount;
    public ushort arcount;
    #endregion
    
    #region Public Methods
    public void Dump() {
      Console.WriteLine("   ID: " + id);
      Console.WriteLine("Query: " + query);
      Console.WriteLine("Opcde: " + opcode);
      Console.WriteLine("   AA: " + aa);
      Console.WriteLine("Trunc: " + truncated);
      Console.WriteLine(" rDes: " + recDesired);
      Console.WriteLine("  rAv: " + recAvail);
      Console.WriteLine("Rcode: " + rcode); 
      Console.WriteLine("Trunc: " + truncated);
      Console.WriteLine("Quest: " + qdcount);
      Console.WriteLine(" Answ: " + ancount);
      Console.WriteLine(" Auth: " + nscount);
      Console.WriteLine(" Adit: " + arcount);
    }
    #endregion
    
    #region Public Constructors
    /// <summary>
    /// Only recursion desired and query are set; opcode QUERY (0), rcode OK (0) and all four counts
    /// start at zero, so the caller must set qdcount.
    /// </summary>
    public Header(ushort id) {
      this.id = id;
      
      recDesired = true;
      query = true;
    }
    
    /// <summary>
    /// Used by Parse, which then assigns every field.
    /// </summary>
    public Header() {
    }
    #endregion
    
    #region Public Properties
    /// <summary>
    /// The DNS header is always 12 bytes; Request.Build uses this value to size its buffer.
    /// </summary>
    public int Size {
      get {
	return 12;
      }
    }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// Writes the 12 header bytes big-endian at offset and advances offset by 12, so the array must
    /// have room. The flags word places QR at 0x8000, opcode in bits 11 to 14, AA 0x400, TC 0x200,
    /// RD 0x100, RA 0x80 and rcode in the low four bits. Example: a Header made with new Header(id)
    /// gives flags 0x0100, which is written as 0x01 0x00.
    /// </summary>
    public void Build(byte[] data, ref int offset) {
      ushort flags = 0;
      
      if (!query)
	flags += 0x8000;
      
      flags += (ushort)((ushort)this.opcode << 11);
      
      if (aa) 
	flags += 0x400;

      if (truncated)
	flags += 0x200;

      if (recDesired)
	flags += 0x100;

      if (recAvail)
	flags += 0x80;

      flags += (ushort)rcode;

      // Add ID
      data[offset++] = (byte)((id >> 8) & 0xff);
      data[offset++] = (byte)(id & 0xff);  
      
      // Add flags
      data[offset++] = (byte)((flags >> 8) & 0xff);
      data[offset++] = (byte)((flags) & 0xff);  
      
      // Add counts
      data[offset++] = (byte)((qdcount >> 8) & 0xff);
      data[offset++] = (byte)((qdcount) & 0xff);  

      data[offset++] = (byte)((ancount >> 8) & 0xff);
      data[offset++] = (byte)((ancount) & 0xff);  

      data[offset++] = (byte)((nscount >> 8) & 0xff);
      data[offset++] = (byte)((nscount) & 0xff);  

      data[offset++] = (byte)((arcount >> 8) & 0xff);
      data[offset++] = (byte)((arcount) & 0xff);  
    }
    
    /// <summary>
    /// Throws before reading anything when fewer than 12 bytes remain. The flag masks are Build's
    /// layout split across two bytes: byte 2 carries QR, opcode, AA, TC and RD, and byte 3 carries
    /// RA and rcode. On success offset moves 12 bytes forward.
    /// </summary>
    public static Header Parse(byte[] data, int len, ref int offset) {      
      Header h;
      
      h = new Header();
      
      if (offset + 12 > len)
	throw new DNSException("Invalid DNS response: No room for header");

      h.id = (ushort)((data[offset] << 8) + data[offset+1]);
      h.qdcount = (ushort)((data[offset+4] << 8) + data[offset+5]);
      h.ancount = (ushort)((data[offset+6] << 8) + data[offset+7]);
      h.nscount = (ushort)((data[offset+8] << 8) + data[offset+9]);
      h.arcount = (ushort)((data[offset+10] << 8) + data[offset+11]);
      
      h.query = (data[offset+2] & 0x80) == 0;
      // Example: byte 2 equal to 0x81 gives query false (a response), opcode 0 (QUERY) and
      // recDesired true.
      h.opcode = (Opcode)((data[offset+2] & 0x78) >> 3);
      h.aa = (data[offset+2] & 0x04) != 0;
      h.truncated = (data[offset+2] & 0x02) != 0;
      h.recDesired = (data[offset+2] & 0x01) != 0;
      h.recAvail = (data[offset+3] & 0x80) != 0;
      h.rcode = (Rcode)(data[offset+3] & 0x0f);
      
      offset = offset + 12; 
      return h;
    }
    #endregion

    #region Public Definitions
    /// <summary>
    /// Parse casts the low four bits of byte 3 to this type, so values 6 to 15 arrive as Rcode
    /// values with no named member.
    /// </summary>
    public enum Rcode {
      OK = 0,
      FORMAT = 1,
      SERVER = 2,
      NAME = 3,
      NOTIMPL = 4,
      REFUSED = 5
    } // Rcode
    
    public enum Opcode {
      QUERY = 0,
      IQUERY = 1,
      STATUS = 2
    } // Opcode
    #endregion
  }

  /** This class is used to parse and build DNS question objects */
  public class Question {
    #region Public Members
    /// <summary>
    /// Labels without dots, for example ["example", "com"] for example.com.
    /// </summary>
    public string[] qname;
    public Type qtype;
    public Class qclass;
    #endregion
    
    #region Public Methods
    public void Dump() {
      bool first;
      
      first = true;
      
      Console.WriteLine("---- Question ----");
      Console.Write(" Name: ");
      
      foreach (string l in qname) {
	if (first) {
	  first = false;
	}
	else {
	  Console.Write(".");
	}

	Console.Write(l);
      }
      
      Console.WriteLine("");
      Console.WriteLine(" Type: " + qtype);
      Console.WriteLine("Class: " + qclass);
      Console.WriteLine("------------------");
    }
    #endregion
    
    #region Public Constructors 
    public Question(string[] qname, Type qtype, Class qclass) {
      this.qname = qname;
      this.qtype = qtype;
      this.qclass = qclass;
    }
    
    /// <summary>
    /// The dotted name is split into labels by Resolver.SplitHost.
    /// </summary>
    public Question(string qname, Type qtype, Class qclass) {
      this.qname = Resolver.SplitHost(qname);
      this.qtype = qtype;
      this.qclass = qclass;
    }
    #endregion
    
    #region Public Properties
    /// <summary>
    /// Each label costs its length plus one length byte, and 5 more bytes cover the terminating
    /// zero plus two bytes each for type and class. Example: example.com gives (7+1) + (3+1) + 5 =
    /// 17.
    /// </summary>
    public int Size {
      get {
	int q = 0;
	
	for (int i = 0; i<qname.Length; i++) {
	  q += qname[i].Length + 1;
	}

	return q + 5;
      }
    }
    #endregion
    
    #region Parse... And other public Methods
    /// <summary>
    /// Reads length-prefixed labels until a zero length byte, joins them with dots, then reads the
    /// type and class as two big-endian 16-bit values. Each label's bounds are checked against len
    /// before it is read. On success offset points just past the class.
    /// </summary>
    public static Question Parse(byte[] data, int len, ref int offset) {
      Question q;
      bool first;
      string name;
      int current;
      
      first = true;
      name = "";
            
      if (offset >= len)
	throw new DNSException("Not enough data for question");

      current = offset;
      while (data[current] > 0) {
	// A label of length n fills current+1 to current+n; this check also makes sure the byte after
	// it, the next length or the terminator, lies within len.
	if (data[current] + current >= len)
	  throw new DNSException("Not enough data for question");

	if (!first) 
	  name += ".";
	else
	  first = false;

	Console.WriteLine("Current: '{0}' ({1}): " + data[current], 
		     Encoding.UTF8.GetString(data, current+1, data[current]),
		     current);

	name += Encoding.UTF8.GetString(data, current+1, data[current]);

	current = current + data[current] + 1; // move past the label
      }

      Console.WriteLine("Last current: '{0}'" + data[current], name);
      // this is the terminating 0
      current++;
      Console.WriteLine("current: {0}", current);
           
      // Four bytes must remain: two for type and two for class.
      if (current + 4 > len)
        throw new DNSException("Not enough data for question");
      
      // C# evaluates operands left to right, so each pair of current++ reads the high byte first
      // and then the low byte.
      q = new Question(
	    name, 
	    (Type)((data[current++] << 8) + data[current++]), 
	    (Class)((data[current++] << 8) + data[current++]));
      
      offset = current;
      Console.WriteLine("After: " + offset);
      return q;
    }

    /// <summary>
    /// Writes from byte 12, directly after the header that Request.Build writes first, whatever
    /// offset holds on entry. Each label becomes a length byte followed by its UTF-8 bytes; both
    /// the length byte and the offset step use the character count, so labels must be ASCII for
    /// these to match. Returns the same array it was given.
    /// </summary>
    public byte[] Build(byte[] data, ref int offset) {
      int len = 12;

      for (int i = 0; i<qname.Length; i++) {
	len += qname[i].Length + 1;
      }
      
      len ++;
      len += 4;
      
      Console.WriteLine("Size: " + len);

      offset = 12;
      
      for (int i = 0; i<qname.Length; i++) {
	data[offset++] = (byte)qname[i].Length;

	Console.WriteLine("{0}, {1}, {2}, {3}, {4}", qname[i], 0, qname[i].Length, data, offset);

	Encoding.UTF8.GetBytes(qname[i], 0, qname[i].Length, data, offset);
	offset = offset + qname[i].Length;
      }

      // The zero-length label ends the name.
      data[offset++] = 0;

      data[offset++] = (byte)(((ushort)qtype >> 8) & 0xff);
      data[offset++] = (byte)(((ushort)qtype) & 0xff);

      data[offset++] = (byte)(((ushort)qclass >> 8) & 0xff);
      data[offset++] = (byte)(((ushort)qclass) & 0xff);
	
      return data;
    }
    #endregion


    #region Public Nested Types
    /// <summary>
    /// The numeric values are DNS type codes; ResourceRecord reuses this enum for rrType.
    /// </summary>
    public enum Type { 
      A = 1,
      NS = 2,
      MD = 3,
      MF = 4,
      CNAME = 5,
      SOA = 6,
      MB = 7,
      MG = 8,
      MR = 9,
      NULL = 10,
      WKS = 11,
      PTR = 12,
      HINFO = 13,
      MINFO = 14,
      MX = 15,
      TXT = 16,
      SRV = 33,
      NAPTR = 35, 
      AXFR = 252,
      MAILB = 253,
      MAILA = 254,
      ALL = 255
    } // Type

    public enum Class{ 
      IN = 1,
      CS = 2,
      CH = 3,
      HS = 4,
      ANY = 255
    } // Class
    #endregion
  }


  public class Request {
    #region Public Members
    /// <summary>
    /// Build needs question set, because the constructor creates only the header.
    /// </summary>
    public Header header;
    public Question question;
    #endregion

    #region Public Constructors 
    public Request(ushort id) {
      this.header = new Header(id);
    }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// Header.Build fills bytes 0 to 11 and Question.Build fills the rest. Example: an A query for
    /// example.com needs 12 + 17 = 29 bytes.
    /// </summary>
    public byte[] Build() { 
      int offset;
      byte[] data;

      offset = 0;

      data = new byte[header.Size + question.Size];
      header.Build(data, ref offset);
      question.Build(data, ref offset);
      
      return data;
    }

    public void Dump() {
      Console.WriteLine("-------- Request ---------");
      header.Dump();
      question.Dump();
      Console.WriteLine("--------------------------");
    }
    #endregion
  }

  /** This class is used to parse/build a DNS resource record (RR) */
  public class ResourceRecord {
    #region Public Members
    public string name;
    public Question.Type rrType;
    public Question.Class rrClass;
    public uint ttl;
    /// <summary>
    /// Number of RDATA bytes copied into data; those bytes are kept raw and not decoded by record
    /// type.
    /// </summary>
    public int rdLen;
    public byte[] data;
    /// <summary>
    /// Copy of every message byte after this record, up to len.
    /// </summary>
    public byte[] packet;
    #endregion
    
    #region Public Methods
    public void Dump() {
      Console.WriteLine("------ RR -------");
      Console.WriteLine(" Name: " + name);
      Console.WriteLine(" Type: " + rrType);
      Console.WriteLine("Class: " + rrClass);
      Console.WriteLine("  TTL: " + ttl);
      Console.WriteLine("  Len: " + rdLen);
      Console.WriteLine("-----------------");
    }
    #endregion
    #region Public Constructors
    public ResourceRecord() {
    }
    #endregion
    #region Public Methods
    
    /// <summary>
    /// Decodes the name at offset into dotted form, following compression pointers recursively. It
    /// does not report how many bytes it read, so it serves names reached through a pointer, where
    /// the caller already knows its own position.
    /// </summary>
    public static string GetDomain(byte[] data, int len, int offset) {
      string d;
      bool first;
      int start;
      
      d = "";
      first = true;
      start = offset;

      if (offset < 0 || offset >= len)
	throw new DNSException("Not enough space left for domain");

      while (data[offset] > 0) {
	
	if (!first) 
	  d += ".";
	else
	  first = false;
	
	// A length byte of 192 or more (top two bits set) begins a two-byte pointer whose low 14 bits
	// are a message offset. Example: 0xC0 0x0C gives ((0xC0 - 192) << 8) + 0x0C = 12. A pointer
	// always ends the name, hence the break.
	if (data[offset] >= 192) {
	  // we have a direct pointer to a new string...
	  string name;
	  int target;

	  if (offset + 1 >= len)
	    throw new DNSException("Not enough space left for domain");

	  target = ((data[offset] - 192) << 8) + data[offset + 1];

	  // a pointer must refer to a name that starts before this one
	  if (target >= start)
	    throw new DNSException("Invalid pointer in domain");

	  // Because each pointer must land strictly before the name that holds it, every recursive
	  // call starts earlier in the message, so recursion cannot cycle.
	  name = GetDomain(data, len, target);
	  d += name;
	  offset += 2;
	  break;
	}

	if (data[offset] + offset >= len) 
	  throw new DNSException("Not enough space left for domain");

	d += Encoding.UTF8.GetString(data, offset + 1, data[offset]);

	offset = offset + data[offset] + 1; // move past the label	

	// After a label there must still be a byte left for the next length or the terminator.
	if (offset >= len)
	  throw new DNSException("Not enough space left for domain");
      }
      return d;
    }

    /// <summary>
    /// Decodes the owner name the same way GetDomain does, but tracks current so offset can move
    /// past the record. It then reads type, class, TTL and RDLENGTH, copies the RDATA, and leaves
    /// offset just after it.
    /// </summary>
    public static ResourceRecord Parse(byte[] data, int len, ref int offset) {
      int current;
      bool first, useOffset;
      ResourceRecord rr;

      first = true;
      useOffset = false;
      rr = new ResourceRecord();
      
      if (offset >= len) 
	throw new DNSException("Not enough data for RR");
      
      current = offset;
      rr.name = "";
      while (data[current] != 0) {
	if (!first)
	  rr.name += ".";
	else
	  first = false;

	if (data[current] >= 192) {
	  // we have a direct pointer to a new string...
	  int target;

	  if (current + 1 >= len)
	    throw new DNSException("Not enough data for RR");

	  target = ((data[current] - 192) << 8) + data[current + 1];

	  // a pointer must refer to a name that starts before this one
	  if (target >= offset)
	    throw new DNSException("Invalid pointer in RR name");

	  rr.name += ResourceRecord.GetDomain(data, len, target);
	  current += 2;
	  // A name that ends in a pointer has no terminating zero byte, so the step past the
	  // terminator below is skipped.
	  useOffset = true;
	  break;
	}

	if (data[current] + current >= len)
	  throw new DNSException("Not enough data for RR");

	rr.name += Encoding.UTF8.GetString(data, current+1, data[current]);

	current = current + data[current] + 1; // move past the label

	if (current >= len)
	  throw new DNSException("Not enough data for RR");
      }      
      
      // this is the terminating 0
      if (!useOffset)
	current ++;
      
      // Type (2), class (2), TTL (4) and RDLENGTH (2) take 10 bytes; this check rejects the record
      // unless more than 10 bytes remain.
      if (current + 10 >= len)
	throw new DNSException("Not enough data for RR");

      rr.rrType = (Question.Type)((data[current++] << 8) + data[current++]);
      rr.rrClass = (Question.Class)((data[current++] << 8) + data[current++]);
      // Big-endian 32-bit value. Example: bytes 00 00 0E 10 give 3600.
      rr.ttl = (uint)(
			(data[current++] << 24) + 
			(data[current++] << 16) + 
			(data[current++] <<  8) + 
			data[current++]);
      rr.rdLen = (data[current++] << 8) + data[current++];

      if (current + rr.rdLen > len)
	throw new DNSException("Not enough data for RR");
	
      rr.data = new byte[rr.rdLen];
      
      for (int i = 0; i<rr.data.Length; i++) {
	rr.data[i] = data[current++];
      }

      offset = current;

      // Empty when this record ends exactly at len.
      rr.packet = new byte[len - offset];

      for (int i = 0; i < len - offset; i++)
	rr.packet[i] =  data[offset + i];
      
      return rr;
    }
    #endregion
  }

  /// <summary>
  /// The constructor creates all four section lists empty, so Parse and Dump can use them without
  /// null checks.
  /// </summary>
  public class Response {
    #region Public Members
    public Header header;
    public ArrayList questions;
    public ArrayList answers;
    public ArrayList authorities;
    public ArrayList additionals;
    #endregion
    
    #region Public Methods
    public void Dump() {
      Console.WriteLine("----- Response ------");
      header.Dump();

      Console.WriteLine("  --- Questions");
      foreach (Question q in questions)
	q.Dump();

      Console.WriteLine("  --- Answers");
      foreach (ResourceRecord rr in answers)
	rr.Dump();

      Console.WriteLine("  --- Authorities");
      foreach (ResourceRecord rr in authorities)
	rr.Dump();

      Console.WriteLine("  --- Answers");
      foreach (ResourceRecord rr in additionals)
	rr.Dump();

      Console.WriteLine("---------------------");
    }
    #endregion
    
    #region Public Constructors
    public Response() {
      this.questions = new ArrayList();
      this.answers = new ArrayList();
      this.authorities = new ArrayList();
      this.additionals = new ArrayList();
    }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// len is the number of valid bytes, which can be fewer than data.Length (Query passes a
    /// 65535-byte buffer). A DNSException from any section aborts the whole parse, and bytes after
    /// the last additional record are ignored.
    /// </summary>
    public static Response Parse(byte[] data, int len) {
      Response resp;
      int offset;
      int i;
      
      offset = 0;
      resp = new Response();
      resp.header = Header.Parse(data, len, ref offset);
    
      // Header.Parse has already moved offset to 12; this sets the same value.
      offset = 12;
      
      Console.WriteLine("Questions: " + resp.header.qdcount);
      
      for (i = 0; i < resp.header.qdcount; i++) {
        Question q;

	q = Question.Parse(data, len, ref offset);
	resp.questions.Add(q);
      }

      Console.WriteLine("Current: " + offset);
      
      Console.WriteLine("Answers: " + resp.header.ancount);

      for (i = 0; i < resp.header.ancount; i++) {
        ResourceRecord rr;

        rr = ResourceRecord.Parse(data, len, ref offset);
	resp.answers.Add(rr);
      }
               
      Console.WriteLine("Auths: " + resp.header.nscount);

      for (i = 0; i < resp.header.nscount; i++) {
        ResourceRecord rr;

        rr = ResourceRecord.Parse(data, len, ref offset);
	resp.authorities.Add(rr);
      }

      Console.WriteLine("RRs: " + resp.header.nscount);
      
      for (i = 0; i < resp.header.arcount; i++) {
        ResourceRecord rr;

        rr = ResourceRecord.Parse(data, len, ref offset);
	resp.additionals.Add(rr);
      }
      
      return resp;
    }
    #endregion
  }


}
