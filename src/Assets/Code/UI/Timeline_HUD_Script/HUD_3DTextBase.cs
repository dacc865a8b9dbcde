/*
 * Pushes textString into every child UITextBlockCustom or TextMesh and colours them normal or low
 * according to lowValue. Children whose names contain "SHADOW" keep their colour. Changes are
 * applied immediately by SetText with forceUpdate or by TextUpdate, and subclasses react in
 * StringChanged.
 */
using System;
using UnityEngine;

public class HUD_3DTextBase : HUD_TimelineController
{
	public string textString;

	public bool useTextBlockText = false;

	[NonSerialized]
	public bool lowValue = false;

	public Color colorNormal = Color.white;
	public Color colorLow = Color.red;

	public bool useColors = true;

	public bool useStringChangeCheck = true;

	public bool useShadowCheck = true;

	[NonSerialized]
	public string previousTextString = "FORCE A CHANGE WITH A WRONG STRING";

	protected override void Start()
	{
		HandleStringChange();
	}

	protected virtual void TextUpdate()
	{
		// Hidden elements are skipped; their text is applied once they are showing again.
		if (IsShowing == true)
        {
			bool changeString = true;
			if (useStringChangeCheck == true)
			{
				// With the check turned off, the text is re-applied on every call.
				changeString = !(string.Compare(this.previousTextString, this.textString) == 0);
			}

			if (changeString == true)
			{
				HandleStringChange();
			}
		}
	}

	public virtual void StringChanged()
	{
	}

	/// <summary>
	/// The stored text is applied here only when forceUpdate is true.
	/// </summary>
	public void SetText(string newTextString, bool forceUpdate = false)
    {
        this.textString = newTextString;

        if(forceUpdate == true)
        {
            this.HandleStringChange();
        }
    }

	private void HandleStringChange_TextBlock()
    {
		// The true argument includes inactive children, so hidden text blocks are updated too.
		UITextBlockCustom[] textblocks = this.gameObject.GetComponentsInChildren<UITextBlockCustom>(true);

		foreach (UITextBlockCustom textblock in textblocks)
		{
			textblock.Text = textString;
            
            // The name is upper-cased, so "Shadow" and "shadow" both match.
            string upperName = textblock.name.ToUpper();

			if (useColors == true)
			{
				bool isShadow = false;
				if(useShadowCheck == true)
				{ 
					isShadow = upperName.Contains("SHADOW");
				}

                if (!isShadow)
                {
					Color textCol = colorNormal;
					if (lowValue)
					{
						textCol = colorLow;
					}

					// The colour is only written when it changed, and a fade component on the
					// block is given the new colour so it keeps using it.
					if( textblock.FontColour != textCol)
					{ 
						textblock.FontColour = textCol;

						HUD_AlphaTextFade fadeText = textblock.GetComponent<HUD_AlphaTextFade>();
						if(fadeText != null)
						{
							fadeText.SetTextColor(textCol);
						}
					}
				}
			}

			textblock.Refresh();
		}
	}

	private void HandleStringChange_TextMesh()
    {
		// Inactive children are included here as well.
		TextMesh[] textMeshes = this.gameObject.GetComponentsInChildren<TextMesh>(true);

		foreach (TextMesh textMesh in textMeshes)
		{
			textMesh.text = textString;

			string upperName = textMesh.name.ToUpper();

			if (useColors == true)
			{
				bool isShadow = false;
				if (useShadowCheck == true)
				{
					isShadow = upperName.Contains("SHADOW");
				}

				if (!isShadow)
				{
					Material mat = textMesh.GetComponent<Renderer>().material;
					if (lowValue)
					{
						mat.color = colorLow;
					}
					else
					{
						mat.color = colorNormal;
					}
				}
			}
		}
	}

	/// <summary>
	/// The text is recorded first, so a StringChanged override that reads previousTextString sees
	/// the new value.
	/// </summary>
	private void HandleStringChange()
    {
        previousTextString = textString;

		if (useTextBlockText == true)
		{
			HandleStringChange_TextBlock();
		}
		else
		{
			HandleStringChange_TextMesh();
		}

		StringChanged();
    }

	public override void Show(bool bShow = true)
	{
		base.Show(bShow);
	}
}
