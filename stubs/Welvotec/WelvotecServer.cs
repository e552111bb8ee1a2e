// Stand-in for the calling service (www.welvotec.com): its SOAP web service (accounts, dial-back,
// contacts, credits, exchange rates, account settings, password, SMS) and the update server's
// static files. Accounts live in memory, loaded from a plain seed file; requests in proxy form
// (absolute URL) are answered too, so the program's fixed URLs reach it through a proxy setting.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Welvotec
{
	public class Account
	{
		public string Pin, Password, SipNumber, DisplayName, Email, Landline, Mobile, Location, SipAddress;
		public int Credits;
		public ArrayList Contacts = new ArrayList();
	}

	public class StoredContact
	{
		public int Id;
		public string Name, Number1, Number2, Number3;
		public DateTime Modified;
	}

	/// <summary>A dial-back request: the pin as sent (with its call-mode suffix) and the number.</summary>
	public class Dial
	{
		public string Pin, Number;
	}

	public class SentSMS
	{
		public string Pin, Receiver, Body, ReplyTo;
	}

	/// <summary>A SOAP fault whose faultstring is a com.welvotec.* code.</summary>
	public class Fault : Exception
	{
		public Fault(string code) : base("com.welvotec." + code) { }
	}

	public class WelvotecServer
	{
		/// <summary>Folder of the server assembly, holding seed.txt and the static folder www.</summary>
		public static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(WelvotecServer).Assembly.CodeBase).LocalPath);

		public Hashtable Accounts = new Hashtable();	// pin -> Account
		public Hashtable Rates = new Hashtable();		// currency -> double
		public ArrayList Dials = ArrayList.Synchronized(new ArrayList());		// Dial
		public ArrayList Messages = ArrayList.Synchronized(new ArrayList());	// SentSMS

		private HttpListener listener = new HttpListener();
		private string www;
		private int nextId = 1;

		public WelvotecServer(int port) : this(port, Path.Combine(Folder, "seed.txt"), Path.Combine(Folder, "www"))
		{
		}

		public WelvotecServer(int port, string seedFile, string wwwFolder)
		{
			www = wwwFolder;
			// Host "+" lets the listener take requests in proxy form for any host.
			listener.Prefixes.Add("http://+:" + port + "/");
			Account account = null;
			foreach (string raw in File.ReadAllLines(seedFile))
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.StartsWith("#") || eq < 0) continue;
				string key = line.Substring(0, eq);
				string value = line.Substring(eq + 1);
				string[] parts = value.Split(';');
				switch (key)
				{
					case "pin": account = new Account(); account.Pin = value; Accounts[value] = account; break;
					case "password": account.Password = value; break;
					case "credits": account.Credits = int.Parse(value); break;
					case "sipNumber": account.SipNumber = value; break;
					case "displayName": account.DisplayName = value; break;
					case "email": account.Email = value; break;
					case "landline": account.Landline = value; break;
					case "mobile": account.Mobile = value; break;
					case "location": account.Location = value; break;
					case "sipAddress": account.SipAddress = value; break;
					case "rate": Rates[parts[0]] = double.Parse(parts[1], CultureInfo.InvariantCulture); break;
					case "contact":
						StoredContact c = new StoredContact();
						c.Id = nextId++;
						c.Name = parts[0]; c.Number1 = parts[1]; c.Number2 = parts[2]; c.Number3 = parts[3];
						c.Modified = DateTime.Now;
						account.Contacts.Add(c);
						break;
				}
			}
		}

		public void Start()
		{
			listener.Start();
			listener.BeginGetContext(new AsyncCallback(OnContext), null);
		}

		public void Stop()
		{
			listener.Close();
		}

		private void OnContext(IAsyncResult ar)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(ar);
				listener.BeginGetContext(new AsyncCallback(OnContext), null);
			}
			catch (Exception)
			{
				return;	// stopped
			}
			HttpListenerResponse response = context.Response;
			// One connection a request; Mono's client reads the header for a proxy from Proxy-Connection
			response.KeepAlive = false;
			response.Headers["Proxy-Connection"] = "close";
			try
			{
				if (context.Request.HttpMethod == "POST") Soap(context);
				else Static(context);
			}
			catch (Exception e)
			{
				Console.WriteLine("Welvotec: " + e.Message);
				response.StatusCode = 500;
			}
			response.Close();
		}

		/// <summary>GET and HEAD of www/host/path, with Last-Modified and If-Modified-Since.</summary>
		private void Static(HttpListenerContext context)
		{
			Uri url = context.Request.Url;
			string path = Path.Combine(Path.Combine(www, url.Host), Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/'));
			HttpListenerResponse response = context.Response;
			if (!File.Exists(path))
			{
				response.StatusCode = 404;
				return;
			}
			DateTime modified = File.GetLastWriteTimeUtc(path);
			modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
			string since = context.Request.Headers["If-Modified-Since"];
			if (since != null && DateTime.Parse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) >= modified)
			{
				response.StatusCode = 304;
				return;
			}
			response.Headers["Last-Modified"] = modified.ToString("r");
			byte[] data = File.ReadAllBytes(path);
			response.ContentLength64 = data.Length;
			if (context.Request.HttpMethod != "HEAD") response.OutputStream.Write(data, 0, data.Length);
		}

		private void Soap(HttpListenerContext context)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(context.Request.InputStream);
			XmlElement op = null;
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
				if (n.LocalName == "Body")
					foreach (XmlNode m in n.ChildNodes)
						if (m is XmlElement && op == null) op = (XmlElement)m;
			Hashtable args = Children(op);
			StringBuilder body = new StringBuilder();
			try
			{
				string result;
				lock (this) result = Call(op.LocalName, args, context.Request.RemoteEndPoint.Address.ToString());
				body.Append("<" + op.LocalName + "Response xmlns=\"" + op.NamespaceURI + "\">");
				if (result != null) body.Append("<" + op.LocalName + "Result>" + result + "</" + op.LocalName + "Result>");
				body.Append("</" + op.LocalName + "Response>");
			}
			catch (Fault f)
			{
				context.Response.StatusCode = 500;
				body.Append("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + f.Message + "</faultstring></soap:Fault>");
			}
			byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ body + "</soap:Body></soap:Envelope>");
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
		}

		/// <summary>Child elements by local name (elements of XmlElement type for nested ones).</summary>
		private static Hashtable Children(XmlElement e)
		{
			Hashtable h = new Hashtable();
			foreach (XmlNode n in e.ChildNodes)
				if (n is XmlElement) h[n.LocalName] = n;
			return h;
		}

		private static string Text(Hashtable args, string name)
		{
			XmlElement e = (XmlElement)args[name];
			return e == null ? "" : e.InnerText;
		}

		private static string El(string name, string value)
		{
			return "<" + name + ">" + SecurityElement.Escape(value == null ? "" : value) + "</" + name + ">";
		}

		private Account Auth(Hashtable args)
		{
			Account a = (Account)Accounts[Text(args, "pin")];
			if (a == null || a.Password != Text(args, "password")) throw new Fault("PermissionDenied");
			return a;
		}

		private StoredContact FindContact(Account a, int id)
		{
			foreach (StoredContact c in a.Contacts)
				if (c.Id == id) return c;
			throw new Fault("InvalidInput");
		}

		private static bool HasDigit(string s)
		{
			foreach (char ch in s)
				if (char.IsDigit(ch)) return true;
			return false;
		}

		private void ReadContact(StoredContact c, Hashtable args)
		{
			Hashtable f = Children((XmlElement)args["contact"]);
			c.Name = Text(f, "name");
			c.Number1 = Text(f, "number1");
			c.Number2 = Text(f, "number2");
			c.Number3 = Text(f, "number3");
			c.Modified = f["modified"] == null ? DateTime.Now : XmlConvert.ToDateTime(Text(f, "modified"), XmlDateTimeSerializationMode.RoundtripKind);
		}

		/// <summary>Runs one operation on the state; the result is the inner XML of its Result element, null for void.</summary>
		private string Call(string name, Hashtable args, string caller)
		{
			Account a;
			switch (name)
			{
				case "validateAccount":
					a = (Account)Accounts[Text(args, "pin")];
					return XmlConvert.ToString(a != null && a.Password == Text(args, "password"));
				case "dial":
					// The pin comes with the call mode as suffix: H(ome), M(obile), I(P) or none.
					string pin = Text(args, "pin");
					string number = Text(args, "number");
					a = (Account)Accounts[pin];
					if (a == null && pin.Length > 0 && "HMI".IndexOf(pin[pin.Length - 1]) >= 0)
						a = (Account)Accounts[pin.Substring(0, pin.Length - 1)];
					if (a == null || a.Password != Text(args, "password")) throw new Fault("PermissionDenied");
					if (a.Credits < 1) throw new Fault("NoCredits");
					if (number.StartsWith("sip:") && number.IndexOf("@") < 0) throw new Fault("InvalidSIP");
					if (!number.StartsWith("sip:") && (!HasDigit(number) || number.Trim("+0123456789 -".ToCharArray()).Length > 0))
						throw new Fault("InvalidPhoneNumber");
					Dial d = new Dial();
					d.Pin = pin; d.Number = number;
					Dials.Add(d);
					return null;
				case "register":
					string email = Text(args, "email");
					string sip = Text(args, "sip");
					if (email.IndexOf("@") < 1) throw new Fault("InvalidEmail");
					foreach (Account o in Accounts.Values)
					{
						if (o.Email == email) throw new Fault("DuplicateUser");
						if (sip.Length > 0 && (o.SipAddress == sip || o.SipNumber == sip)) throw new Fault("DuplicateSIP");
					}
					a = new Account();
					int next = 1000;
					while (Accounts[next.ToString()] != null) next++;
					a.Pin = next.ToString();
					a.Password = new Random().Next(1000, 10000).ToString();
					a.Email = email; a.Mobile = Text(args, "mobile"); a.Landline = Text(args, "landline"); a.SipAddress = sip;
					a.DisplayName = email; a.Location = "SE";
					Accounts[a.Pin] = a;
					Console.WriteLine("Welvotec: registered pin " + a.Pin + ", password " + a.Password);
					return a.Pin;
				case "getIP":
					return caller;
				case "getAccountSipNumber":
					return SecurityElement.Escape(Auth(args).SipNumber);
				case "getWelvotecContacts":
					StringBuilder list = new StringBuilder();
					foreach (StoredContact c in Auth(args).Contacts)
						list.Append("<WelvotecContact>" + El("id", c.Id.ToString()) + El("name", c.Name) + El("number1", c.Number1)
							+ El("number2", c.Number2) + El("number3", c.Number3)
							+ El("modified", XmlConvert.ToString(c.Modified, XmlDateTimeSerializationMode.RoundtripKind)) + "</WelvotecContact>");
					return list.ToString();
				case "addWelvotecContact":
					a = Auth(args);
					StoredContact added = new StoredContact();
					ReadContact(added, args);
					added.Id = nextId++;
					a.Contacts.Add(added);
					return added.Id.ToString();
				case "updateWelvotecContact":
					a = Auth(args);
					ReadContact(FindContact(a, XmlConvert.ToInt32(Text(Children((XmlElement)args["contact"]), "id"))), args);
					return null;
				case "deleteAccountContact":
					a = Auth(args);
					a.Contacts.Remove(FindContact(a, XmlConvert.ToInt32(Text(args, "id"))));
					return null;
				case "getCredits":
					return Auth(args).Credits.ToString();
				case "getExchangeRate":
					Auth(args);
					if (Rates[Text(args, "currency")] == null) throw new Fault("InvalidInput");
					return XmlConvert.ToString((double)Rates[Text(args, "currency")]);
				case "getAccountSettings":
					a = Auth(args);
					return El("displayName", a.DisplayName) + El("email", a.Email) + El("landline", a.Landline)
						+ El("mobile", a.Mobile) + El("location", a.Location) + El("sipAddress", a.SipAddress);
				case "updateAccountSettings":
					a = Auth(args);
					Hashtable s = Children((XmlElement)args["settings"]);
					if (Text(s, "email").IndexOf("@") < 1) throw new Fault("InvalidEmail");
					a.DisplayName = Text(s, "displayName"); a.Email = Text(s, "email"); a.Landline = Text(s, "landline");
					a.Mobile = Text(s, "mobile"); a.Location = Text(s, "location");
					return null;
				case "updatePassword":
					a = Auth(args);
					if (Text(args, "newPassword").Length == 0) throw new Fault("InvalidInput");
					a.Password = Text(args, "newPassword");
					return null;
				case "sendSMS":
					a = Auth(args);
					SentSMS sms = new SentSMS();
					sms.Pin = a.Pin; sms.Receiver = Text(args, "receiver"); sms.Body = Text(args, "body"); sms.ReplyTo = Text(args, "replyTo");
					if (!HasDigit(sms.Receiver)) throw new Fault("InvalidNumber");
					Messages.Add(sms);
					return null;
			}
			throw new Fault("SystemFailure");
		}
	}
}
