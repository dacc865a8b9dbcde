// The display definition UI assets and lengths are chosen for: standard (SD) or high (HD).
public enum UIDefinition
{
	Invalid = -1,
	SD,
	HD
}
