public interface IItemHit
{
}
