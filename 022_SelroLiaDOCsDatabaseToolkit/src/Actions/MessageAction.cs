/*
 * A setup action that only carries a message. It is shown only when the message is non-empty, and
 * when the message is null it displays the base name instead.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class MessageAction : SetupAction
	{
		public MessageAction( string message )
		{
			Message = message;
		}

		public string Message { get; private set; }

		public override string ToString()
		{
			return Message ?? base.ToString();
		}

		public override bool Visible => !string.IsNullOrEmpty(Message);
	}
}
