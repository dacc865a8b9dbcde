// An object of a level section that the section removes when it is recycled (SectionItem).
public interface IItem
{
	void DestroyItem();
}
