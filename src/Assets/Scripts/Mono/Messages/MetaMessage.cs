/*
 * Carries one inbox message and reads type-specific fields out of its string array by position.
 * ProfileID, CartelName and Card each accept only the message types whose layout they know, and
 * throw NotImplementedException for any other type. ToString builds a readable dump and calls them
 * only inside the branches for those same types.
 */
using System;
using UnityEngine;

public class MetaMessage
{
	public MetaID InternalID;
	public ServerTime TimeStamp;
	public ServerTime OpenedDate;
	public MetaMessageType MsgType;
	public MetaUTF8String[] Strs;
	public bool AutoAction;

	public MetaID ProfileID()
	{
		switch (MsgType)
		{
			case MetaMessageType.MsgTypeCartelJoinAccept:
			case MetaMessageType.MsgTypeCartelJoinDeny:
				// For join accept and deny messages, the third string holds the profile id.
				return new MetaID((string)Strs[2]);
			default:
				throw new NotImplementedException(MsgType.ToString() + " does not have a profileID");
		}
	}

	public string CartelName()
	{
		switch (MsgType)
		{
			case MetaMessageType.MsgTypeCartelInvite:
			case MetaMessageType.MsgTypeCartelJoinAccept:
			case MetaMessageType.MsgTypeCartelJoinDeny:
				// For invite, accept and deny messages, the cartel name sits in the first string.
				return (string)Strs[0].text;
			default:
				throw new NotImplementedException(MsgType.ToString() + " does not have a cartel name");
		}
	}

	public string Card()
	{
		switch (MsgType)
		{
			case MetaMessageType.MsgTypeRequestedCard:
			case MetaMessageType.MsgTypeAdvertCard:
			case MetaMessageType.MsgTypeInviteCard:
				// For the three card-reward types, the card is read from the first string.
				return (string)Strs[0].text;
			default:
				throw new NotImplementedException(MsgType.ToString() + " does not have a card");
		}
	}
	
	public override string ToString()
	{
		string str = string.Empty;
		// Only card, text and cartel invite messages get a heading line; the remaining types start
		// with the dates.
		if(MsgType == MetaMessageType.MsgTypeCard)
		{
			str += "Card from admin\n";
		}else if(MsgType == MetaMessageType.MsgTypeText)
		{
			str += "Message from admin\n";
		}
		else if(MsgType == MetaMessageType.MsgTypeCartelInvite)
		{
			str += "Invite to join a cartel\n";
		}

		str += "Date\n" + TimeStamp + "\n";
		str += "Opened date\n" + OpenedDate + "\n";
		str += MsgType + "\n";

		// Card and text messages print every string in quotes; the later new-card and new-text
		// branch prints them unquoted, after the AutoAction flag.
		if (MsgType == MetaMessageType.MsgTypeCard || MsgType == MetaMessageType.MsgTypeText)
		{
			foreach(MetaUTF8String str2 in Strs)
			{
				str += "\"" + (string)str2 + "\"" + "\n";
			}
		}
		else if (MsgType == MetaMessageType.MsgTypeCartelInvite)
		{
			str += string.Format("Please join my cartel\n{0}", CartelName());
		}
		else if (MsgType == MetaMessageType.MsgTypeCartelJoinAccept)
		{
			str += string.Format("Accepted into cartel\n{0}\nBy\n{1}", CartelName(), ProfileID());
		}
		else if (MsgType == MetaMessageType.MsgTypeCartelJoinDeny)
		{
			str += string.Format("Denied from cartel\n{0}\nBy\n{1}", CartelName(), ProfileID());
		}
		else if (MsgType == MetaMessageType.MsgTypeRequestedCard)
		{
			str += string.Format("Got a requested card\n{0}", Card());
		}
		else if (MsgType == MetaMessageType.MsgTypeAdvertCard)
		{
			str += string.Format("Reward for watching advert\n{0}", Card());
		}
		else if (MsgType == MetaMessageType.MsgTypeInviteCard)
		{
			str += string.Format("Reward from invitee\n{0}", Card());
		}
		else if (MsgType == MetaMessageType.MsgTypeNewCard || MsgType == MetaMessageType.MsgTypeNewText)
		{
			str += "Auto Action " + AutoAction + "\n";
			foreach (MetaUTF8String str2 in Strs)
			{
				str += (string)str2 + "\n";
			}
		}		
		return str;
	}
};
