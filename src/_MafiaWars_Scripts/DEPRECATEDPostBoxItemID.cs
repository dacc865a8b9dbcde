public enum DEPRECATEDPostBoxItemID
{
	DEPRECATEDNone,
}
