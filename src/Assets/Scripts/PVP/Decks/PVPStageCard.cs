/// <summary>
/// Empty card type that serves as a marker; stage validation and the external-ID base lookup
/// compare against typeof(PVPStageCard).
/// </summary>
public class PVPStageCard : CardTypeBase
{

}
