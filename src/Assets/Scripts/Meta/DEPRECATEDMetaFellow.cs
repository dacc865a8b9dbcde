/// <summary>
/// Empty class with no fields, methods or behaviour.
/// </summary>
public class DEPRECATEDMetaFellow
{
}
