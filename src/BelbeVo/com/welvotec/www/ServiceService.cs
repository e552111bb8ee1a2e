/*
 * Wraps the remote calling service's SOAP operations as typed methods. Each synchronous method
 * packs its arguments into an object array in parameter order, passes them to
 * SoapHttpClientProtocol.Invoke under the operation name, and casts results[0] to the declared
 * return type. Most operations take the account's pin and password as their first two arguments.
 * The Begin/End pairs for dial, getCredits and getExchangeRate run the same operations
 * asynchronously. The two data classes below are the XML-serialized types exchanged with the
 * service, in the same namespace as the requests.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace BelbeVo.com.welvotec.www
{
	/// <summary>
	/// Web-reference proxy of the calling service (document/literal SOAP), in the form wsdl.exe
	/// generates. The service URL is fixed; a run reaches a local service through the proxy setting.
	/// </summary>
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "ServiceSoapBinding", Namespace = ServiceService.Ns)]
	public class ServiceService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Shared by every operation's request and response wrappers and by the XmlType of both
		/// data classes; it must match the namespace the service expects, or the wrapped elements
		/// will not be recognized.
		/// </summary>
		internal const string Ns = "http://www.welvotec.com/services/Service";

		public ServiceService()
		{
			// Url is an ordinary property set here, so a caller can assign another endpoint before
			// the first call.
			this.Url = "http://www.welvotec.com/services/Service";
		}

		/// <summary>
		/// The empty first argument sends an empty SOAPAction; with Wrapped style the arguments
		/// travel as child elements named after the parameters, and the boolean reply comes back as
		/// results[0].
		/// </summary>
		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool validateAccount(string pin, string password)
		{
			object[] results = this.Invoke("validateAccount", new object[] { pin, password });
			return ((bool)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void dial(string pin, string password, string number)
		{
			// No return value is read; a SOAP fault from the service surfaces as a SoapException
			// thrown by Invoke.
			this.Invoke("dial", new object[] { pin, password, number });
		}

		/// <summary>
		/// No SoapDocumentMethod attribute is needed here: BeginInvoke looks up the synchronous
		/// dial method by name and reuses its metadata, so the string must match that method's
		/// name.
		/// </summary>
		public IAsyncResult Begindial(string pin, string password, string number, AsyncCallback callback, object asyncState)
		{
			return this.BeginInvoke("dial", new object[] { pin, password, number }, callback, asyncState);
		}

		public void Enddial(IAsyncResult asyncResult)
		{
			// Must be called with the IAsyncResult from Begindial to complete the call; a fault
			// raised by the service is thrown here rather than in Begindial.
			this.EndInvoke(asyncResult);
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string register(string email, string mobile, string landline, string sip, int defNumber, bool wantSMS, string product)
		{
			// defNumber and wantSMS go out as int and bool elements alongside the strings, in
			// exactly this order.
			object[] results = this.Invoke("register", new object[] { email, mobile, landline, sip, defNumber, wantSMS, product });
			return ((string)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string getIP()
		{
			// An empty argument array sends a wrapper element with no children.
			object[] results = this.Invoke("getIP", new object[0]);
			return ((string)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public string getAccountSipNumber(string pin, string password)
		{
			object[] results = this.Invoke("getAccountSipNumber", new object[] { pin, password });
			return ((string)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public WelvotecContact[] getWelvotecContacts(string pin, string password)
		{
			// The serializer builds the contact array from the repeated elements in the response
			// before the cast.
			object[] results = this.Invoke("getWelvotecContacts", new object[] { pin, password });
			return ((WelvotecContact[])(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public int addWelvotecContact(string pin, string password, WelvotecContact contact)
		{
			// The contact is serialized from its public fields, which are declared in its class
			// below.
			object[] results = this.Invoke("addWelvotecContact", new object[] { pin, password, contact });
			return ((int)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void updateWelvotecContact(string pin, string password, WelvotecContact contact)
		{
			this.Invoke("updateWelvotecContact", new object[] { pin, password, contact });
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void deleteAccountContact(string pin, string password, int id)
		{
			this.Invoke("deleteAccountContact", new object[] { pin, password, id });
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public int getCredits(string pin, string password)
		{
			object[] results = this.Invoke("getCredits", new object[] { pin, password });
			return ((int)(results[0]));
		}

		public IAsyncResult BegingetCredits(string pin, string password, AsyncCallback callback, object asyncState)
		{
			return this.BeginInvoke("getCredits", new object[] { pin, password }, callback, asyncState);
		}

		/// <summary>
		/// Unboxes the int at results[0]; it must be called with the IAsyncResult returned by
		/// BegingetCredits.
		/// </summary>
		public int EndgetCredits(IAsyncResult asyncResult)
		{
			object[] results = this.EndInvoke(asyncResult);
			return ((int)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public double getExchangeRate(string pin, string password, string currency)
		{
			object[] results = this.Invoke("getExchangeRate", new object[] { pin, password, currency });
			return ((double)(results[0]));
		}

		public IAsyncResult BegingetExchangeRate(string pin, string password, string currency, AsyncCallback callback, object asyncState)
		{
			return this.BeginInvoke("getExchangeRate", new object[] { pin, password, currency }, callback, asyncState);
		}

		public double EndgetExchangeRate(IAsyncResult asyncResult)
		{
			object[] results = this.EndInvoke(asyncResult);
			return ((double)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public WelvotecAccountSettings getAccountSettings(string pin, string password)
		{
			object[] results = this.Invoke("getAccountSettings", new object[] { pin, password });
			return ((WelvotecAccountSettings)(results[0]));
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void updateAccountSettings(string pin, string password, WelvotecAccountSettings settings)
		{
			this.Invoke("updateAccountSettings", new object[] { pin, password, settings });
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void updatePassword(string pin, string password, string newPassword)
		{
			this.Invoke("updatePassword", new object[] { pin, password, newPassword });
		}

		[SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void sendSMS(string pin, string password, string receiver, string body, string replyTo)
		{
			this.Invoke("sendSMS", new object[] { pin, password, receiver, body, replyTo });
		}
	}

	/// <summary>
	/// XmlSerializer writes each public field as an element named exactly like the field, so
	/// renaming one changes what the service receives; modified travels as an XML dateTime.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = ServiceService.Ns)]
	public class WelvotecContact
	{
		public int id;
		public string name;
		public string number1;
		public string number2;
		public string number3;
		public DateTime modified;
	}

	/// <summary>
	/// Serialized the same way, one element per public field; a field missing from the response
	/// stays null.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = ServiceService.Ns)]
	public class WelvotecAccountSettings
	{
		public string displayName;
		public string email;
		public string landline;
		public string mobile;
		public string location;
		public string sipAddress;
	}
}
