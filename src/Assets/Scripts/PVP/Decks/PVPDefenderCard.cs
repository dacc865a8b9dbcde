/// <summary>
/// Mostly just extending CardTypeBase so we don't get errors.
/// Cards are not displayed in the PVP Defenders windows,
/// this is just so generic code still works.
/// </summary>
public class PVPDefenderCard : CardTypeBase
{

}
