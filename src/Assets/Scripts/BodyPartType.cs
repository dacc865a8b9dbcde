// The slots of a character's body parts (CharManager keys its part lists by these names).
public enum BodyPartType
{
	Head,
	Torso,
	Legs,
	Accessory,
}
