/// <summary>
/// Reads health, cash value and damage from a pipe-separated definition string; any field that is
/// missing or can't be parsed becomes 0.
/// </summary>
public class DestructionCard : ItemCard
{
    public float health;
    private string rxHealth = "\\|H:([^\\|]+)";
    public float cash;
    private string rxCash = "\\|VAL:([^\\|]+)";
    public float damage;
    private string rxDamage = "\\|DMG:([^\\|]+)";
    public DestructionCard(string def)
    {
        health = ExtractFloat(def, rxHealth);
        cash = ExtractFloat(def, rxCash);
        damage = ExtractFloat(def, rxDamage);
    }
}
