// Something with health that loot drops follow (destructible groups, damage levels).
public interface IItemHealth
{
	float StartingHealth();
	float CurrentHealth();
}
