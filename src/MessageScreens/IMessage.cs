namespace MessageScreens
{
	/// <summary>
	/// A popup that MessageManager queues and shows when its message type comes up.
	/// </summary>
	public interface IMessage
	{
		bool IsScreenActive { get; }

		/// <summary>
		/// Hands the popup the data its message was created with.
		/// </summary>
		void MessageSetup(MessageManager.MessageData pMsg);

		/// <summary>
		/// False keeps the message queued (or drops it, for types that remove messages not ready).
		/// </summary>
		bool ReadyToDisplayMessage();

		void OnMessageManagerWillShow();

		/// <summary>
		/// Supplies the data a test showing of the popup uses.
		/// </summary>
		void OnTestMessage(out object pMessageData);
	}
}
