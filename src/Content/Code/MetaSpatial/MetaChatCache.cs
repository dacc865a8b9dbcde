/*
 * Keeps the last full chat list received and, on each update, works out which messages are new,
 * deleted or modified compared with the previous list. MetaChatMessage stores its fields in a
 * positional string array whose layout depends on MsgType, and its decode methods throw for types
 * that lack a field. Equality between messages compares their LitJson serialisations, and the
 * modified list relies on this.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;


public class MetaChatCache
{
	/// <summary>
	/// While set, the next delta with a non-empty hash reports no new messages. Any call to
	/// DeltaChatMessages clears the flag, including one with an empty hash.
	/// </summary>
	public bool ignoreHistoric = false;

	public string chatHash = string.Empty;
		public	List<MetaChatMessage>	messages     = new List<MetaChatMessage>();
		public	List<MetaChatMessage>	oldMessages  = new List<MetaChatMessage>();
		public	List<MetaChatMessage>	newMessages  = new List<MetaChatMessage>();
		public	List<MetaChatMessage>	modMessages  = new List<MetaChatMessage>();
		public	List<MetaChatMessage>	delMessages  = new List<MetaChatMessage>();

	public MetaChatCache(bool ignoreHistoric)
	{
		this.ignoreHistoric = ignoreHistoric;
	}

	/// <summary>
	/// This is a linear search by InternalID that returns the first match, or null when the list is
	/// null or has no match.
	/// </summary>
	private MetaChatMessage FindChatMessage( List<MetaChatMessage> msgs, MetaID uid )
	{
		if( msgs == null ) { return null; }
		foreach( MetaChatMessage msg in msgs )
		{
			if( msg.InternalID == uid ) { return msg; }
		}
		return null;
	}

	/// <summary>
	/// Matching is by InternalID. For example, old IDs A and B with incoming IDs B and C give new C
	/// and deleted A, and give modified B only if B's content differs.
	/// </summary>
	public void DeltaChatMessages( MetaChatMessageAll msgs)
	{
		// An empty hash empties the three delta lists but keeps messages and chatHash as they
		// were.
		if (msgs.Hash == string.Empty)
		{
			newMessages = new List<MetaChatMessage>();
			delMessages = new List<MetaChatMessage>();
			modMessages = new List<MetaChatMessage>();
		}
		else
		{
			chatHash   = msgs.Hash;
			oldMessages = messages;
			
			newMessages = msgs.Messages.Where(msg => FindChatMessage(oldMessages,      msg.InternalID) == null).ToList();
			delMessages = oldMessages.Where(  msg => FindChatMessage(msgs.Messages, msg.InternalID) == null).ToList();		
			// The != here is the overloaded operator, so a message counts as modified only when
			// its JSON form differs from the cached copy.
			modMessages = msgs.Messages.Where(msg => FindChatMessage(oldMessages,      msg.InternalID) != null
													&&  msg != FindChatMessage(oldMessages, msg.InternalID)).ToList();
			
			messages    = msgs.Messages;

			if (ignoreHistoric)
			{
				newMessages = new List<MetaChatMessage>();
			}
		}

		ignoreHistoric = false;
	}

}

public class MetaChatMessageAll
{
	public string					Hash;
	public List<MetaChatMessage>	Messages;

	public MetaChatMessageAll() {}
}

/// <summary>
/// For the chat types, Strs holds name, text, profile ID, rank, XP and then requested cards, at
/// indices 0 to 5 onward. For CartelAutomatic, Strs holds the text at index 0 followed by
/// parameters.
/// </summary>
public class MetaChatMessage
{
	public	MetaID				InternalID;
	public	ServerTime			TimeStamp;
	public	MetaChatType		MsgType;
	public	MetaUTF8String[]	Strs;
	public	MetaID[]			Recip;
	public	MetaUTF8String      Name;

	public MetaID ProfileID;
	public MetaCartelRank Rank;
	public int XP;

	public MetaChatMessage() {}

	public string DecodeName()
	{
		switch( MsgType)
		{
			case (MetaChatType.CartelChat):
			case (MetaChatType.GlobalChat):
			case (MetaChatType.CartelJoinRequest):
			case (MetaChatType.CartelRequestCards):
				return Strs[0];
			default:
				throw new NotImplementedException( MsgType + " does not have a name");
		}
	}

	public string Text()
	{
		switch( MsgType )
		{
			case (MetaChatType.CartelChat):
			case (MetaChatType.GlobalChat):
			case (MetaChatType.CartelJoinRequest):
				return Strs[1];
			case (MetaChatType.CartelAutomatic):
				return Strs[0];
			default:
				throw new NotImplementedException( MsgType + " does not have text" );
		}
	}

	public MetaID DecodeProfileID()
	{
		switch( MsgType)
		{
			case (MetaChatType.CartelChat):
			case (MetaChatType.GlobalChat):
			case (MetaChatType.CartelJoinRequest):
			case (MetaChatType.CartelRequestCards):
				return new MetaID(Strs[2]);
			default:
				throw new NotImplementedException( MsgType + " does not have a profileID");
		}
	}

	public MetaCartelRank DecodeRank()
	{
		switch( MsgType)
		{
			case (MetaChatType.CartelChat):
			case (MetaChatType.CartelRequestCards):
				// The rank is stored as an integer string and cast to the enum, so a non-numeric
				// string makes int.Parse throw.
				return (MetaCartelRank) int.Parse( Strs[3]);
			default:
				throw new NotImplementedException( MsgType + " does not have a rank");
		}
	}

	public int DecodeXP()
	{
		switch( MsgType)
		{
			case (MetaChatType.CartelChat):
			case (MetaChatType.GlobalChat):
			case (MetaChatType.CartelJoinRequest):
			case (MetaChatType.CartelRequestCards):
				return int.Parse(Strs[4]);
			default:
				throw new NotImplementedException( MsgType + " does not have XP");
		}
	}

	/// <summary>
	/// Everything from index 5 onward is treated as a card request, so five or fewer strings give
	/// an empty array.
	/// </summary>
	public string[] CardRequests()
	{
		switch( MsgType)
		{
			case (MetaChatType.CartelRequestCards):
				List<string> reqs = new List<string>();
				for( int i=5; i<Strs.Length; i++ )
				{
					reqs.Add( Strs[i] );
				}
				return reqs.ToArray();
			default:
				throw new NotImplementedException( MsgType + " does not have request cards");
		}
	}

	public MetaID[] Recipients()
	{
		switch( MsgType )
		{
			case (MetaChatType.CartelAutomatic):
				return Recip;
			default:
				throw new NotImplementedException( MsgType + " does not have Recipients" );
		}
	}

	public string[] Parameters()
	{
		switch( MsgType )
		{
			case (MetaChatType.CartelAutomatic):
				List<string> parms = new List<string>();
				for(int i=1; i<Strs.Length; i++)
				{
					parms.Add( Strs[i] );
				}
				return parms.ToArray();
			default:
				throw new NotImplementedException( MsgType + " does not have parameters" );
		}
	}

	/// <summary>
	/// NewGlobal and NewCartel print the Name, XP and Rank fields directly instead of decoding
	/// Strs. Unlisted types print each string in quotes.
	/// </summary>
	public override string ToString()
	{
		string str = string.Empty;
		switch( MsgType )
		{
			case (MetaChatType.CartelJoinRequest):
				str += string.Format("Join request from\n{0} XP({2})\n{1}\n", DecodeName(), Text(), DecodeXP() );
				break;
			case (MetaChatType.CartelChat):
				str += string.Format("Chat from\n{0} XP({3})\n{2}\n{1}\n", DecodeName(), Text(), DecodeRank(), DecodeXP() );
				break;
			case (MetaChatType.GlobalChat):
				str += string.Format("Chat from\n{0} XP({2})\n{1}\n{3}",   DecodeName(), Text(), DecodeXP(), DecodeProfileID() );
				break;
			case (MetaChatType.CartelRequestCards):
				str += string.Format("Card request from\n{0} XP({1})\n{2}\n", DecodeName(), DecodeXP(), DecodeRank() );
				foreach( string name in CardRequests() )
				{
					str += string.Format("{0}\n", name );
				}
				break;
			case (MetaChatType.CartelAutomatic):
				str += string.Format("Auto chat message\n{0}\n",Text());
				foreach( string parm in Parameters() )
				{
					str += string.Format("{0}\n", parm);
				}
				MetaID[] recips = Recipients();
				if( recips != null )
				{
					foreach( MetaID recip in recips )
					{
						str += string.Format("Recip {0}\n", recip);
					}
				}
				break;
			case (MetaChatType.NewGlobal):
			case (MetaChatType.NewCartel):
				str += string.Format("Msg from ({0})\nXP({1}) Rank({2})\n", Name, XP, Rank);
				foreach( string s in Strs )
				{
					str += s + "\n";
				}
				break;
			default:
				foreach( string s in Strs )
				{
					str += "\"" + s + "\" ";
				}
				str += "\n";
				break;
		}
		return str;
	}

	/// <summary>
	/// Two messages are equal when their LitJson serialisations are identical strings.
	/// </summary>
	static bool CheckFields( MetaChatMessage a, MetaChatMessage b )
	{
		string aJSON = JsonMapper.ToJson( a);
		string bJSON = JsonMapper.ToJson( b);
		return ( aJSON.Equals( bJSON) );
	}

	/// <summary>
	/// Only the type and the array lengths feed the hash, so messages with equal JSON always hash
	/// alike, while different messages often collide.
	/// </summary>
	public override int GetHashCode ()
	{
		int hash = 0;
				hash +=				    MsgType.GetHashCode();
		if( Strs != null  ) { 		hash += Strs.Length.GetHashCode(); }
		if( Recip != null ) { 		hash += Recip.Length.GetHashCode(); }
		return hash;
	}

	public override bool Equals( object obj )
	{
		if( obj == null ) { return false; }
		MetaChatMessage p = obj as MetaChatMessage;
		if( (object)p == null ) { return false; }
		return ( CheckFields( this, p) );
	}

	/// <summary>
	/// Reference identity is checked first, which also makes two nulls equal. A single null is
	/// unequal, and otherwise the JSON comparison decides.
	/// </summary>
	public static bool operator== (MetaChatMessage a, MetaChatMessage b)
	{
		if( System.Object.ReferenceEquals(a, b) )
		{
			return true;
		}
		
		if( ( (object)a == null ) || ( (object)b == null ) )
		{
			return false;
		}
		
		return ( CheckFields( a, b) );
	}

	public static bool operator!= (MetaChatMessage a, MetaChatMessage b)
	{
		return !(a == b);
	}
}
