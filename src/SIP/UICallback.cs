/*
 * Lets the SIP stack report to a user interface. It covers output text, inbound calls through
 * Ring's bool result, hangups, authentication realms, OPTIONS and instant message results, and
 * registration outcomes and timeouts. It also follows outbound calls through proceeding,
 * completed, connected, timeout and redirect events.
 */
namespace SIP
{
	public interface UICallback
	{
		void UAOutput(string message);

		bool Ring(Call call);

		void Hangup(Call call);

		void Connected(Call call);

		void Canceled(Call call);

		void Authenticate(string realm);

		void OptionsCompleted(ResponseMessage res);

		void InboundIM(RequestMessage msg);

		void SendIMCompleted(ResponseMessage res);

		void RegisterCompleted(string uri, ResponseMessage res);

		void RegisterTimeout(string uri);

		void OutboundProceeding(Call call, ResponseMessage res);

		void OutboundCompleted(Call call, ResponseMessage res);

		void OutboundConnected(Call call);

		void OutboundTimeout(Call call);

		void OutboundRedirect(Call orig, Call redirect);
	}
}
