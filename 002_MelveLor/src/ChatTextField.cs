namespace MelveLor
{
	/// <summary>
	/// The shared chat input line. While isShow it takes every key before any screen (CanvasBraroLin
	/// UpdateKey and MapKeyPress); on iOS the system keyboard's text arrives through doChatIOS.
	/// </summary>
	public class ChatTextField
	{
		public static bool isOpenChat;

		public static bool isShow;

		private static ChatTextField me;

		public TField tfChat = new TField(string.Empty, null, null);

		public static ChatTextField gI()
		{
			if (ChatTextField.me == null)
			{
				ChatTextField.me = new ChatTextField();
			}
			return ChatTextField.me;
		}

		public void UpdateKey()
		{
			this.tfChat.Update();
		}

		public void keyPressed(int keyCode)
		{
			this.tfChat.keyPressed(keyCode);
		}

		public void doChatIOS(string text)
		{
			this.tfChat.setText(text);
		}
	}
}
