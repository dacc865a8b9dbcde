public interface IItem
{
}
