// Told of every hit on the item it belongs to (LootDrop).
public interface IItemHit
{
	void OnHit(HitInfo hitInfo);
}
