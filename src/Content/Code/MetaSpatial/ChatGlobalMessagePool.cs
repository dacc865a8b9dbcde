using System.Collections.Generic;

// The global chat's messages as the chat screen shows them: the pool follows the server's
// global chat (ProfileManager.globalChat) message by message and keeps at most
// MetaConsts.chatGlobalMaxMessageCount_v2 of them, oldest dropped first.
public sealed class ChatGlobalMessagePool : MonoSingletonAuto<ChatGlobalMessagePool>
{
	List<MetaChatMessage> messages = new List<MetaChatMessage>();

	public List<MetaChatMessage> Messages
	{
		get { return messages; }
	}

	public void UpdateFromServer()
	{
		MetaChatCache globalChat = MonoSingletonAuto<ProfileManager>.Instance.globalChat;
		foreach (MetaChatMessage deleted in globalChat.delMessages)
		{
			messages.RemoveAll(msg => msg.InternalID == deleted.InternalID);
		}
		foreach (MetaChatMessage message in globalChat.messages)
		{
			int index = messages.FindIndex(msg => msg.InternalID == message.InternalID);
			if (index >= 0)
			{
				messages[index] = message;
			}
			else
			{
				messages.Add(message);
			}
		}

		int maxCount = MetaConstsManager.metaConsts.chatGlobalMaxMessageCount_v2;
		if (maxCount > 0 && messages.Count > maxCount)
		{
			messages.RemoveRange(0, messages.Count - maxCount);
		}
	}
}
