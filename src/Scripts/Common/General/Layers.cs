// The project's physics/render layers (User_* and UI_* are layer indices, Selectable_* are camera culling masks).
public enum Layers
{
	Default = 0,
	User_Player = 9,
	User_Enemy = 10,
	User_CarSurface = 11,
	UI_3_13 = 13,
	UI_3_14 = 14,
	Selectable_13 = 1 << 13,
	Selectable_14 = 1 << 14,
}
