public enum BodyPartType
{
Head,
}
