public enum MetaChatType
{
	Old1,
	CartelChat,
	Old3,
	GlobalChat,
	CartelJoinRequest,
	CartelRequestCards,
	CartelAutomatic,
	NewCartel,
	NewGlobal,
}
