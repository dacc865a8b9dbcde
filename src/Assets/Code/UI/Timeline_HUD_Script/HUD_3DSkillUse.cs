/*
 * Shows a text string, through the base class, together with an icon quad whose renderer is hidden
 * when the icon name is empty.
 */
using UnityEngine;

public sealed class HUD_3DSkillUse : HUD_3DTextBase
{
	public HUD_3DSkillUse()
	{
	}
	public Material skillIconMaterial;
	public Transform skillIconObj;
	public TextMesh skillNameTextMesh;

	/// <summary>
	/// This initial value differs from any real name, so the first UpdateSkillIcon call always
	/// runs.
	/// </summary>
	private string skillIconName = "NOT SET YET";

	/// <summary>
	/// Runs only when the name differs from the last one applied. The new name is stored whether
	/// the renderer was hidden or shown.
	/// </summary>
	private void UpdateSkillIcon(string newSkillIconName)
	{
		if (this.skillIconName.CompareTo(newSkillIconName) != 0)
		{
			Renderer renderer = this.skillIconObj.GetComponent<Renderer>();
			if (newSkillIconName == string.Empty)
			{
				renderer.enabled = false;
			}
			else
			{
				renderer.enabled = true;

				Material mat = renderer.material;
				if (mat)
				{
					Texture currtex = null;
					Texture bkgndtexture = null;
					UIAtlas.SpriteUVs uvs = null;

					if (uvs != null)
					{
						mat.mainTexture = currtex;
						mat.SetTexture("_BkgndTex", bkgndtexture);
						mat.mainTextureOffset = new Vector2(uvs.left, 1.0f - uvs.top - uvs.height);
						mat.mainTextureScale = new Vector2(uvs.width, uvs.height);
					}
				}
			}

			this.skillIconName = newSkillIconName;
		}
	}

	/// <summary>
	/// Without forceUpdate the text is only stored, and it is applied by the next TextUpdate while
	/// the element is showing.
	/// </summary>
	public void SetTextAndIcon(string newTextString, string newSkillIconName, bool forceUpdate = false)
	{
        this.SetText(newTextString, forceUpdate);
        this.UpdateSkillIcon(newSkillIconName);
	}
}
