/*
 * Declares status and message text plus Connect and Disconnect operations.
 */
namespace ServiceSoftware.Interfaces
{
	public interface ICommunicationModel
	{
		string Status { get; set; }
		string ServerMessage { get; set; }
		string ClientMessage { get; set; }

		void Connect();
		void Disconnect();
	}
}
