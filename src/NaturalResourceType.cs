public enum NaturalResourceType
{
	None
}
