// The older weapon runtime data naming: its dual-wield modes compare with a weapon's WeaponProjectile.DualWieldMode.
public class Scr_Weapon_BaseRuntimeData
{
	public struct DualWieldMode
	{
		public static readonly DualWieldMode None = new DualWieldMode(WeaponProjectile.DualWieldMode.None);

		readonly WeaponProjectile.DualWieldMode mode;

		DualWieldMode(WeaponProjectile.DualWieldMode mode)
		{
			this.mode = mode;
		}

		public static bool operator ==(WeaponProjectile.DualWieldMode a, DualWieldMode b)
		{
			return a == b.mode;
		}

		public static bool operator !=(WeaponProjectile.DualWieldMode a, DualWieldMode b)
		{
			return a != b.mode;
		}

		public override bool Equals(object obj)
		{
			return obj is DualWieldMode && ((DualWieldMode)obj).mode == mode;
		}

		public override int GetHashCode()
		{
			return (int)mode;
		}
	}
}
