using System.Collections.Generic;

// The content of the offers' dialogs, listed in MetaConsts.offerContent (one friendly ID each):
// the text of a dialog's text block is "<friendlyID>_<text block name>", and its remote images
// are named "<friendlyID>_<content ID>".
public sealed class OfferContentManager : MonoSingletonAuto<OfferContentManager>
{
	public sealed class OfferContent
	{
		public string friendlyID;

		public string GetTextKey(string elementName)
		{
			return friendlyID + "_" + elementName;
		}
	}

	Dictionary<string, OfferContent> offerContents = new Dictionary<string, OfferContent>();

	// Runs with the second boot data files, once MetaConsts is loaded.
	public void LoadData2()
	{
		offerContents.Clear();
		if (MetaConstsManager.metaConsts == null || MetaConstsManager.metaConsts.offerContent == null)
		{
			return;
		}
		foreach (string friendlyID in MetaConstsManager.metaConsts.offerContent)
		{
			OfferContent content = new OfferContent();
			content.friendlyID = friendlyID;
			offerContents[friendlyID] = content;
		}
	}

	public OfferContent GetOfferContentByFriendlyID(string friendlyID)
	{
		OfferContent content;
		offerContents.TryGetValue(friendlyID, out content);
		return content;
	}

	public string CreateContentID(string friendlyID, string contentID)
	{
		return friendlyID + "_" + contentID;
	}
}
