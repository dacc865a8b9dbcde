public class Scr_Weapon_BaseRuntimeData
{
public enum DualWieldMode { None }
}
