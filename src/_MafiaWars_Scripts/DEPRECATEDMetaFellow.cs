public class DEPRECATEDMetaFellow
{
}
