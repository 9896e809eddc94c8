using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Common.WelcomePage
{
	/// <summary>
	///		Interface for provider of messages.
	/// </summary>
	public interface IMessagesSource : IName
	{
		/// <summary>
		///		Gets a list of all available headers.
		/// </summary>
		string[] AvailableHeaders { get; }

		/// <summary>
		/// Upload messages to the source.
		/// </summary>
		/// <param name="messages">Messages to be uploaded.</param>
		/// <param name="culture">Culture of the messages.</param>
		/// <returns>True, if the operation was successful.</returns>
		Task<bool> UploadMessages(Message[] messages, CultureInfo culture);

		/// <summary>
		///		Load messages from the source.
		/// </summary>
		/// <param name="culture">Culture to reload messages.</param>
		/// <param name="cancellationToken"></param>
		/// <returns>Messages loaded from the source.</returns>
		Task<Message[]> LoadMessages(CultureInfo culture, CancellationToken cancellationToken);
	}
}
