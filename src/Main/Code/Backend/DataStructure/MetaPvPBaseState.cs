public enum MetaPvPBaseState
{
	Empty,
	Hidden,
	Active,
	Destroyed,
}
