public enum MetaMessageType
{
	MsgTypeText,
	MsgTypeCard,
	MsgTypeCartelInvite,
	MsgTypeCartelJoinAccept,
	MsgTypeCartelJoinDeny,
	MsgTypeRequestedCard,
	MsgTypeAdvertCard,
	MsgTypeInviteCard,
	MsgTypeNewText,
	MsgTypeNewCard,
}
