public enum MetaCartelRank
{
	Member,
	Elder,
	Leader,
	Banished,
}
