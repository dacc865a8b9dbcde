using UnityEngine;

// The character puppet shown in a menu (profile, character screens): which craft character of
// which context it stands for, the character card and weapon it shows, and its visibility,
// which it passes on to PlayerManager's craft character.
public class UIPlayer : MonoBehaviour
{
	public string bodyTypeKey = string.Empty;

	private CraftCharacterContext context;
	private bool attached = false;
	private bool showing = true;

	public MetaCard CharacterCardItem { get; set; }

	public int OverrideWeaponID { get; set; }

	public bool IsShowing
	{
		get { return showing; }
	}

	public void AttachRig(CraftCharacterContext ctx, string bodyType)
	{
		context = ctx;
		bodyTypeKey = bodyType;
		attached = true;
	}

	public void Show(bool show)
	{
		showing = show;
		if (attached)
		{
			MonoSingletonAuto<PlayerManager>.Instance.ShowCraftCharacter(context, bodyTypeKey, show);
		}
	}
}
