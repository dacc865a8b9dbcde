/*
 * While showing, displays the human and AI players' combined property damage cash against the
 * mission minimum, rebuilding text only when the total changes and pulsing whenever the new total
 * is non-zero.
 */
using UnityEngine;

public sealed class HUD_3DPropertyDamage : HUD_3DTextBase
{
	/// <summary>
	/// -1 differs from any total reached in practice, so the first update always writes the text.
	/// </summary>
	private int displayedPropertyDamageValue = -1;

	//UPDATE
	
	public override void Update()
	{
		if (IsShowing)
		{
			int minPropertyDamage = MissionManager.MinPropertyDamageValue;
			int propertyDamage = WeaponStatManager.Global_GetDamageCash(Weapon.OwnerType.PlayerHuman) + WeaponStatManager.Global_GetDamageCash(Weapon.OwnerType.PlayerAI);
			
			// only update display when value changes
			if (displayedPropertyDamageValue != propertyDamage)
			{
				displayedPropertyDamageValue = propertyDamage;

				// Example: total 1200 against a minimum of 5000 reads "$1200/$5000".
				textString = "$" + displayedPropertyDamageValue + "/$" + minPropertyDamage;
				TextUpdate();

				// play pulse on damage cost change
				if (propertyDamage != 0)
				{
					PlayRange("Pulse");
				}
			}
		}
	}
}
