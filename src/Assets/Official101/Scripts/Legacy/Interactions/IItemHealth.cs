public interface IItemHealth
{
}
