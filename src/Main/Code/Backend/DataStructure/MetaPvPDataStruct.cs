// The JSON kept in Data[0] of a PVP stage or defender card (short names as the server stores them).
public class MetaPvPDataStruct
{
	public MetaID[] DI;		// defender card internal IDs
	public int[] DC;		// defender counts
	public MetaID[] CI;		// consumable card internal IDs
	public int[] CC;		// consumable counts
	public string O;		// defender order: external ID offsets from the PVP stage card base, comma separated
	public int S;			// environment skin
	public int F;			// free (VIP) consumable slots used
	public long B;			// boost/upgrade end time, server ticks (0 when none)
}
