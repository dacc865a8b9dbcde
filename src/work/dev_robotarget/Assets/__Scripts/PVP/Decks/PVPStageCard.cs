public class PVPStageCard : CardTypeBase
{

}
