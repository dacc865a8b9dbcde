/*
 * Draws a string as a mesh of one quad per glyph, using the font held by the assigned UIFontStyle,
 * and fits that text into the layout box given by the UI layout pass. Property setters only store
 * a value and raise a change notification. The static constructor maps each notification to a
 * layout or mesh invalidation, or to a rebuild of the material, the per-character arrays or the
 * localised text. During measure and arrange, UpdateLineInfo wraps the text into a list of line
 * records, and CalculateRequiredSize sums those records into a size. BuildMesh later walks the
 * same records to fill the per-character vertex, UV and colour arrays, applying orientation,
 * alignment, kerning and inline colour tags, and then writes the quads into the owned mesh
 * directly or through UIClipper. The material is either a pooled one taken from UIMaterialManager
 * for the batching group, or a private copy of the font material, and it is given back or
 * destroyed when the font changes and in OnDestroy.
 */
#pragma warning disable 0219

using Loyalty;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Setters do no layout work themselves; any effect comes from the subscriber registered for that
/// property name in the static constructor, so a new layout-affecting property needs a matching
/// subscriber there.
/// </summary>
public class UITextBlock : UIElement
{
	#region TextBlock Enumerations

	/// <summary>
	/// Only takes effect when SingleLine is set. Down shrinks text that overflows either
	/// constraint, Up grows text that is smaller than both constraints, and Both always rescales so
	/// the line exactly fills the tighter constraint.
	/// </summary>
	public enum ScaleToFitType
	{
		None,
		Down,
		Up,
		Both
	}

	/// <summary>
	/// For the Left and Right orientations this alignment runs along the vertical axis of the
	/// element. Justify places the line at the start and widens every space so that the last word
	/// ends at the far edge.
	/// </summary>
	public enum TextHorizontalAlignmentType
	{
		Left,
		Center,
		Right,
		Justify
	}

	/// <summary>
	/// Left and Right lay lines along the element's height, so measuring swaps the width and height
	/// constraints and the measured size. UpsideDown keeps the unrotated measurement but draws from
	/// the opposite corner.
	/// </summary>
	public enum TextOrientationType
	{
		Normal,
		Right,
		Left,
		UpsideDown,
	}

	public enum TextVerticalAlignmentType
	{
		Top,
		Center,
		Bottom
	}

	#endregion

	#region TextBlock Inner Classes

	/// <summary>
	/// One wrapped line. UpdateLineInfo builds these from the text, and both CalculateRequiredSize
	/// and BuildMesh read them, so the two stay consistent only while text and constraints are
	/// unchanged between measure and render.
	/// </summary>
	private sealed class TextLineInfo
	{
		/// <summary>
		/// Both indices are inclusive positions in the raw text, tags included. An endIndex below
		/// startIndex describes an empty line, for example the one added for empty text.
		/// </summary>
		public int startIndex;
		public int endIndex;
		/// <summary>
		/// Counts words completed on the line; Justify divides the spare width into words - 1 gaps.
		/// </summary>
		public int words;
		/// <summary>
		/// Already multiplied by calculatedScale, including the glyph overhang from EndAdjust.
		/// </summary>
		public float width;
		public float height;
		/// <summary>
		/// Negative of the smallest glyph offsetY on the line when VerticalPack found any glyph,
		/// otherwise 0; BuildMesh adds it to shift the line up so the top gap is removed.
		/// </summary>
		public float yAdjust;
	}

	#endregion

	/// <summary>
	/// Optionally formats text before it is displayed, given the message key and the text
	/// </summary>
	public event Func<string, string, string> onFormatTextEvent = null;

	#region TextBlock Properties and Fields

	[SerializeField]
	protected string text = string.Empty;
	/// <summary>
	/// The incoming value is passed through UIFont.ValidateString before the comparison, so a value
	/// that validates to the current text raises no notification. A change triggers re-measure,
	/// mesh rebuild and reallocation of the per-character arrays.
	/// </summary>
	public string Text
	{
		get { return text; }
		set 
		{
			UIFont.ValidateString(ref value);

			if (text != value)
			{
				text = value;

				NotifyPropertyChanged("Text");
			}
		}
	}

	[SerializeField]
	protected string textManagerMessage = string.Empty;
	/// <summary>
	/// A change looks the key up through UpdateTextFromManager, which may in turn assign Text and
	/// start the Text notifications.
	/// </summary>
	public string TextManagerMessage
	{
		get { return textManagerMessage; }
		set 
		{
			if (textManagerMessage != value)
			{
				textManagerMessage = value;
				NotifyPropertyChanged("TextManagerMessage");
			}
		}
	}

	[SerializeField]
	protected bool singleLine = false;
	/// <summary>
	/// Turns off width-based wrapping and enables ScaleToFit. A '\n' in the text still starts a new
	/// line.
	/// </summary>
	public bool SingleLine
	{
		get { return singleLine; }
		set 
		{
			if (singleLine != value)
			{
				singleLine = value;
				NotifyPropertyChanged("SingleLine");
			}
		}
	}

	[SerializeField]
	protected ScaleToFitType scaleToFit = 0;
	public ScaleToFitType ScaleToFit
	{
		get { return scaleToFit; }
		set 
		{
			if (scaleToFit != value)
			{
				scaleToFit = value;
				NotifyPropertyChanged("ScaleToFit");
			}
		}
	}

	[SerializeField]
	protected bool verticalPack = false;
	/// <summary>
	/// When set, each line's height becomes the tight vertical extent of its glyphs instead of the
	/// font's line height; see AddLineInfo.
	/// </summary>
	public bool VerticalPack
	{
		get { return verticalPack; }
		set 
		{
			if (verticalPack != value)
			{
				verticalPack = value;
				NotifyPropertyChanged("VerticalPack");
			}
		}
	}

	[SerializeField]
	protected float verticalPackSpacing = 0.0f;
	/// <summary>
	/// Added to every line's height after passing through UIUtility.AdjustForDefinition and then
	/// being scaled by calculatedScale.
	/// </summary>
	public float VerticalPackSpacing
	{
		get { return verticalPackSpacing; }
		set
		{
			if (verticalPackSpacing != value)
			{
				verticalPackSpacing = value;
				NotifyPropertyChanged("VerticalPackSpacing");
			}
		}
	}

	[SerializeField]
	protected TextHorizontalAlignmentType textHorizontalAlignment = TextHorizontalAlignmentType.Left;
	public TextHorizontalAlignmentType TextHorizontalAlignment
	{
		get { return textHorizontalAlignment; }
		set 
		{
			if (textHorizontalAlignment != value)
			{
				textHorizontalAlignment = value;
				NotifyPropertyChanged("TextHorizontalAlignment");
			}
		}
	}

	[SerializeField]
	protected TextVerticalAlignmentType textVerticalAlignment = TextVerticalAlignmentType.Top;
	public TextVerticalAlignmentType TextVerticalAlignment
	{
		get { return textVerticalAlignment; }
		set 
		{
			if (textVerticalAlignment != value)
			{
				textVerticalAlignment = value;
				NotifyPropertyChanged("TextVerticalAlignment");
			}
		}
	}

	[SerializeField]
	protected TextOrientationType textOrientation = TextOrientationType.Normal;
	public TextOrientationType TextOrientation
	{
		get { return textOrientation; }
		set 
		{
			if (textOrientation != value)
			{
				textOrientation = value;
				NotifyPropertyChanged("TextOrientation");
			}
		}
	}

	[SerializeField]
	protected Color fontColour = Color.white;
	/// <summary>
	/// Apart from the usual notification, this setter also pushes the colour straight into the
	/// renderer's material, so a visible colour change does not wait for the next mesh rebuild.
	/// </summary>
	public Color FontColour
	{
		get { return fontColour; }
		set 
		{
			if (fontColour != value)
			{
				fontColour = value;

				// Update our material if it is not part of a library
				MeshRenderer rend = GetComponent<MeshRenderer>() as MeshRenderer;
				// The renderer is fetched with GetComponent here instead of the cached
				// meshRenderer, so the block still works before Initialise has cached it; without
				// a renderer or material only the field and the notification change.
				if (rend && rend.sharedMaterial)
				{
					// Take a copy of our shared material so that changes don't propogate to others
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						// Modify to ensure a unique material
						sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.ModifySharedMaterial(sharedMaterial, batchingGroup, fontColour);
						
						// Make our renderer use our copied material
						rend.sharedMaterial = sharedMaterial;
					}
					
					// Update our color properties
					rend.sharedMaterial.color = fontColour;
				}

				NotifyPropertyChanged("FontColour");
			}
		}
	}

	[SerializeField]
	protected Color fontSecondaryColour = Color.black;
	/// <summary>
	/// Sent to the material as _OutlineColor, or as _ShadowColor when the material has a shadow
	/// colour but no outline colour.
	/// </summary>
	public Color FontSecondaryColour
	{
		get { return fontSecondaryColour; }
		set
		{
			if (fontSecondaryColour != value)
			{
				fontSecondaryColour = value;

				NotifyPropertyChanged("FontSecondaryColour");
			}
		}
	}

	[SerializeField]
	protected Color fontTertiaryColour = new Color( 0.0f, 0.0f, 0.0f, 0.5f );
	/// <summary>
	/// Sent as _ShadowColor only when the material has both an outline colour and a shadow colour.
	/// </summary>
	public Color FontTertiaryColour
	{
		get { return fontTertiaryColour; }
		set
		{
			if (fontTertiaryColour != value)
			{
				fontTertiaryColour = value;
				
				NotifyPropertyChanged("FontTertiaryColour");
			}
		}
	}

	[SerializeField]
	protected UIFontStyle fontStyle = null;
	public UIFontStyle FontStyle
	{
		get { return this.fontStyle; }
		set
		{
			if (fontStyle != value)
			{
				fontStyle = value;
				
				NotifyPropertyChanged("FontStyle");
			}
		}
	}

	[SerializeField]
	protected float fontScale = 1.0f;
	/// <summary>
	/// Multiplied by UIManager.ScaleAdjust in UpdateLineInfo to give calculatedScale, which every
	/// glyph size, advance and kerning value is multiplied by.
	/// </summary>
	public float FontScale
	{
		get { return fontScale; }
		set 
		{
			if (fontScale != value)
			{
				fontScale = value;
				NotifyPropertyChanged("FontScale");
			}
		}
	}

	[SerializeField]
	protected UIFont.FontSpacing fontSpacing = UIFont.FontSpacing.NonMonospace;
	public UIFont.FontSpacing FontSpacing
	{
		get { return fontSpacing; }
		set 
		{
			if (fontSpacing != value)
			{
				fontSpacing = value;
				NotifyPropertyChanged("FontSpacing");
			}
		}
	}

	[SerializeField]
	protected bool decompose = false;
	/// <summary>
	/// In play mode, arranging builds one child UITextBlock per wrapped line inside a child
	/// UIStackPanel, and this block's own mesh is then cleared in BuildMesh.
	/// </summary>
	public bool Decompose
	{
		get { return decompose; }
		set 
		{
			if (decompose != value)
			{
				decompose = value;
				NotifyPropertyChanged("Decompose");
			}
		}
	}

	[SerializeField]
	protected bool castShadows = false;
	/// <summary>
	/// Copied onto the renderer in Initialise only when the renderer is first looked up; later
	/// changes go through OnCastShadowsChanged.
	/// </summary>
	public bool CastShadows
	{
		get { return castShadows; }
		set 
		{
			if (castShadows != value)
			{
				castShadows = value;
				NotifyPropertyChanged("CastShadows");
			}
		}
	}

	[SerializeField]
	protected bool receiveShadows = false;
	public bool ReceiveShadows
	{
		get { return receiveShadows; }
		set 
		{
			if (receiveShadows != value)
			{
				receiveShadows = value;
				NotifyPropertyChanged("ReceiveShadows");
			}
		}
	}

	[SerializeField]
	protected int batchingGroup = 0;
	/// <summary>
	/// Decides through UIMaterialManager.ShouldBatch whether the material is pooled per group and
	/// colour or privately copied, so changing it swaps the material in the same way the FontColour
	/// setter does.
	/// </summary>
	public int BatchingGroup
	{
		get { return batchingGroup; }
		set 
		{
			if (batchingGroup != value)
			{
				batchingGroup = value;
				
				// Update our material if it is not part of a library
				MeshRenderer rend = GetComponent<MeshRenderer>() as MeshRenderer;
				if (rend && rend.sharedMaterial)
				{
					// Take a copy of our shared material so that changes don't propogate to others
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						// Modify to ensure a unique material
						sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.ModifySharedMaterial(sharedMaterial, batchingGroup, fontColour);
						
						// Make our renderer use our copied material
						rend.sharedMaterial = sharedMaterial;
					}
					
					// Update our color properties
					rend.sharedMaterial.color = fontColour;
				}
				
				NotifyPropertyChanged("BatchingGroup");
			}
		}
	}

	/// <summary>
	/// Holds the colours opened by inline tags during BuildMesh. A white base entry is pushed at
	/// the start of each build, so untagged glyphs get white vertex colours and unmatched close
	/// tags do not empty the stack straight away.
	/// </summary>
	private Stack<Color> colourStack = new Stack<Color>();
	public Vector2 LastCharacterExtents
	{
		get
		{
			float height = 0.0f;
			float maxWidth = 0.0f;
			foreach (TextLineInfo info in lineInfo)
			{
				maxWidth = info.width;
				height += info.height;
			}
			
			return new Vector2(maxWidth, height);
		}
	}

	#endregion

	#region TextBlock Methods

	/// <summary>
	/// Set by UpdateLineInfo and read by EndAdjust, AddLineInfo and BuildMesh, so a mesh built
	/// before any measure uses the initial 1.0 instead of FontScale.
	/// </summary>
	float calculatedScale = 1.0f;
	/// <summary>
	/// Cleared and refilled by every UpdateLineInfo call; BuildMesh draws whatever the most recent
	/// measure or arrange left here.
	/// </summary>
	List<TextLineInfo> lineInfo = new List<TextLineInfo>(); 
	/// <summary>
	/// Kept in a field so that OnDestroy can remove the same delegate instance that Awake added.
	/// </summary>
	ZALVATIA.EventSet.EventDelegate fontChangedDelegate = null;

	static UITextBlock()
	{
		// Layout changes need a full re-measure and rebuild, colour changes only a rebuild
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("Text").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		// BuildMesh writes one array slot per character, so the arrays must be resized to the new
		// text length before the next mesh build or writes past the old length would fail.
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("Text").Do(x => x.AllocateTextArrays());
		// UpdateTextFromManager may assign Text, which then triggers the Text subscribers above.
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("TextManagerMessage").Do(x => x.UpdateTextFromManager());
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("SingleLine").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("ScaleToFit").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("VerticalPack").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("VerticalPackSpacing").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("TextHorizontalAlignment").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("TextVerticalAlignment").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("TextOrientation").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontStyle").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		// Re-running Initialise sets up the mesh components for the new font, then refreshes the
		// localised text and the per-character arrays.
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontStyle").Do(x => x.Initialise());
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontColour").Do(x => x.Invalidate(InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontSecondaryColour").Do(x => x.Invalidate(InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontTertiaryColour").Do(x => x.Invalidate(InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontScale").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("FontSpacing").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh));
		// The shadow flags are forwarded with their new values so the renderer can be updated
		// without re-running Initialise.
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("CastShadows").Do(x => x.OnCastShadowsChanged(x.CastShadows));
		new ZALVATIA.PropertyChangedSubscriber<UITextBlock>("ReceiveShadows").Do(x => x.OnReceiveShadowsChanged(x.ReceiveShadows));
	}
	
	/// <summary>
	/// Initialise runs before the listener is added, so the first FontChanged event finds the mesh,
	/// renderer and material already set up.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		Initialise();

		// If the font file changes rebuild
		fontChangedDelegate = delegate(MonoBehaviour obj, System.EventArgs args)
		{
			// Invalidating everything first makes the next layout pass re-measure with the new
			// font metrics even when the block has no font.
			Invalidate(InvalidateFlags.All);

			UIFont font = fontStyle != null ? fontStyle.font : null;
			if (font != null)
			{
				// The old material has to be returned in the same way it was obtained: pooled
				// materials go back to the manager, private copies are destroyed.
				if (sharedMaterial)
				{
					// Could be shared, or it may be a unique material if the user has changed the colour
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(sharedMaterial, true);
					}
					else
					{
						GameObject.Destroy(sharedMaterial);
					}
					
					// Clear the reference
					sharedMaterial = null;
				}

				// Reallocate our material
				if (UIMaterialManager.ShouldBatch(batchingGroup))
				{
					// The new material is built from the font's current FontMaterial, which may
					// differ from the one the released material came from.
					sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(font.FontMaterial, batchingGroup, fontColour);
				}
				else
				{
					sharedMaterial = new Material(font.FontMaterial);
				}

				// Make our renderer use our copied material
				meshRenderer.sharedMaterial = sharedMaterial;
				// The shader keywords and colour are copied again because a newly made or pooled
				// material may not match the font material's keywords or this block's colour.
				meshRenderer.sharedMaterial.shaderKeywords = font.FontMaterial.shaderKeywords;
				meshRenderer.sharedMaterial.color = fontColour;
			}
		};
		// The listener stays registered until OnDestroy removes it.
		EventManager.AddListener("FontChanged", fontChangedDelegate);
	}

	/// <summary>
	/// The mesh and, for unbatched groups, the material belong to this block alone, so they are
	/// destroyed here; pooled materials are only released.
	/// </summary>
	protected override void OnDestroy()
	{
		EventManager.RemoveListener("FontChanged", fontChangedDelegate);

		if (sharedMesh)
		{
			GameObject.Destroy(sharedMesh);
		}

		if (sharedMaterial)
		{
			if (UIMaterialManager.ShouldBatch(batchingGroup))
			{
				// The manager is only used when a valid instance still exists, so teardown order
				// between this block and the manager does not matter.
				if (MonoSingletonAuto<UIMaterialManager>.ValidInstance())
				{
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(sharedMaterial, true);
				}
			}
			else
			{
				GameObject.Destroy(sharedMaterial);
			}
		}

		base.OnDestroy();
	}

	/// <summary>
	/// Without a font this only refreshes the localised text and the arrays. With a font it creates
	/// the mesh once, finds or adds the MeshFilter and MeshRenderer, makes sure the font is loaded,
	/// creates the material once, and attaches mesh and material. Repeated calls keep the existing
	/// mesh and material.
	/// </summary>
	public void Initialise()
	{
		 UIFont font = fontStyle != null ? fontStyle.font : null;
		if (font != null)
		{
			// The mesh is created once and cleared and refilled by BuildMesh on every rebuild.
			if (sharedMesh == null)
			{
				// Create a shared mesh - this will prevent creating tons of new meshes every time the UI refreshes
				sharedMesh = new Mesh();

				// Mark our mesh as dynamic to improve performance
				sharedMesh.MarkDynamic();
			}
			
			if (meshFilter == null)
			{
				meshFilter = this.gameObject.GetComponent<MeshFilter>();
				if (meshFilter == null)
				{
					meshFilter = this.gameObject.AddComponent<MeshFilter>();
				}
			}
			
			// Shadow flags are copied only on this first lookup; afterwards they change only
			// through the shadow subscribers.
			if (meshRenderer == null)
			{
				meshRenderer = this.gameObject.GetComponent<MeshRenderer>();
				if (meshRenderer == null)
				{
					meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
				}

				if (meshRenderer)
				{
					meshRenderer.castShadows = castShadows;
					meshRenderer.receiveShadows = receiveShadows;
				}
			}
			
			if (meshRenderer)
			{
				// Asks RenderOverride to sync renderer.enabled with visibility on the next render.
				updateRendererEnabled = true;

				// If we do not have a material, or the content is bad, init the font
				if (font.FontMaterial == null || font.FontInfo == null || font.FontInfo.characterMap.Count == 0)
				{
					// The font is reloaded when its material or metrics are missing or its
					// character map is empty, so lookups below and in layout have data to use.
					font.Init(UIManager.Definition);
				}
				
				// If we're already constructed ignore it
				if (sharedMaterial == null)
				{
					if (this.name == "TextBlock: Count")
					{
						Debug.Log("GOTCHA");
					}

					// Allocate a shared material
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						// A pooled material is looked up by font material, batching group and
						// colour, so blocks with equal settings can share one material.
						sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(font.FontMaterial, batchingGroup, fontColour);
					}
					else
					{
						sharedMaterial = new Material(font.FontMaterial);
					}
				}

				// Reassigned on every call so that a material kept from an earlier call is
				// attached again with the font's current keywords and this block's colour.
				meshRenderer.sharedMaterial = sharedMaterial;
				meshRenderer.sharedMaterial.shaderKeywords = font.FontMaterial.shaderKeywords;
				meshRenderer.sharedMaterial.color = fontColour;
			}
			
			if (meshFilter)
			{
				meshFilter.sharedMesh = sharedMesh;
			}
		}

		// The localised text is fetched before the arrays are sized, so that AllocateTextArrays
		// sees the text that will actually be drawn.
		UpdateTextFromManager();
		AllocateTextArrays();
	}

	/// <summary>
	/// Allocates one slot per raw character, so tags, spaces and newlines also get slots. For
	/// "&lt;#FF0000&gt;Hi&lt;/&gt;" (14 chars) 14 slots are made, only 2 are filled with glyphs,
	/// and BuildMesh zeroes the other 12.
	/// </summary>
	private void AllocateTextArrays()
	{
		// Cache
		vertices = new Vector4[text.Length];
		uvs = new Vector4[text.Length];
		colours = new Color[text.Length];
		flipped = new bool[text.Length];
		
		// Dynamic fonts may not have rasterised every glyph yet, so the missing ones are queued
		// here, before layout asks for character widths.
		if (fontStyle != null)
		{
			UIFont font = fontStyle.font;
			if (font != null && font.DynamicFont)
			{
				ProcessDynamicFontCharacters(text);
			}
		}
	}

	/// <summary>
	/// Scans the raw text, so tag characters such as '&lt;', '#' and hex digits are queued too. A
	/// missing character is appended once per occurrence, and one RequestCharactersInTexture call
	/// covers the whole batch.
	/// </summary>
	private void ProcessDynamicFontCharacters(string text)
	{
		UIFont.CharInformation charInfo = null;

		UIFont font = fontStyle.font;
		bool requestCharacters = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			switch (c)
			{
				// Ignore these ones
				case '\t':
				case '\n':
				case '\r':
					break;
					
				default:
					// Tab, newline and carriage return are skipped because they are never drawn as
					// glyphs.
					if (!font.GetCharacterInformation(c, out charInfo))
					{
						font.FontInfo.requestString.Append(c);
						requestCharacters = true;
					}
					break;
			}
		}
		
		// If we have characters to make - use a coroutine to create them on the next frame!
		if (requestCharacters)
		{
			font.RequestCharactersInTexture();
		}
	}

	/// <summary>
	/// Does nothing when no key is set or when the lookup returns empty text, so Text then keeps
	/// its current value. Otherwise the validated string, or the result of onFormatTextEvent given
	/// the key and that string, becomes Text, which is validated again by the setter.
	/// </summary>
	private void UpdateTextFromManager()
	{
		// Update our text
		if (textManagerMessage != string.Empty)
		{
			string str = TextManager.Msg(textManagerMessage);
			if (str != string.Empty)
			{
				// Trim the String
				UIFont.ValidateString(ref str);

				if (onFormatTextEvent != null)
				{
					// The handler receives the key as well as the looked-up text, so one handler
					// can format several messages differently.
					Text = onFormatTextEvent(textManagerMessage, str);
				}
				else
				{
					Text = str;
				}
			}
		}
	}

	/// <summary>
	/// Greedy word wrap. Characters are advanced one by one. When the line plus EndAdjust passes
	/// constraintWidth and at least one word has already finished on the line, everything up to the
	/// end of the last finished word becomes a line and scanning resumes after the space that
	/// followed it. A word that alone exceeds the width therefore stays on one overlong line. After
	/// the loop, a trailing line from so to the end is always added, so empty text still yields one
	/// line of full line height with endIndex -1.
	/// </summary>
	private void UpdateLineInfo(float constraintWidth, float constraintHeight)
	{
		UIFont font = fontStyle != null ? fontStyle.font : null;
		if (font != null)
		{
			// Works out width, height and line information with no constraints, we try to fit width with breaking
			// When we reach a space we accumulate it in whichever word we have reached (or start accumulating if we're out of bounds)
			// When we reach a fit, we start accumulating in the next word and adding them to the accumulated
			// When we reach a no-fit without a space we insert a new line in the lineInfo and start again
			
			lineInfo.Clear();
			
			// Line height and character widths below read FontInfo, so the font is loaded here if
			// it has not been yet.
			if (font.FontMaterial == null || font.FontInfo == null)
			{
				font.Init(UIManager.Definition);
			}
			
			int i = 0;
			int wordCount = 0;
			// Index of the last character of the most recently finished word on this line; a wrap
			// cuts the line there.
			int lastSpaceIndex = 0;
			float wordWidth = 0;
			float lineWidth = 0;
			// Line width measured up to lastSpaceIndex; a wrap rolls the line width back to this
			// value.
			float lastSpaceIndexWidth = 0;
			float lineHeight = font.FontInfo.lineHeight;
			// Index of the first character of the current line.
			int so = 0;
			// True while inside a run of spaces; it starts true so the first character begins a
			// word.
			bool gotSpace = true;
			// Stays true until the first word on the line is finished, and while it is true no
			// wrap can happen.
			bool gotSpaceAtStart = true;
			// Previous character, passed to CharacterWidth for kerning; it is reset to '\0' at
			// each new line.
			char lastChar = '\0';

			// The scale used for every width and height from here to BuildMesh; ScaleToFit may
			// adjust it further below.
			calculatedScale = fontScale * UIManager.ScaleAdjust;
			lineHeight *= fontScale * UIManager.ScaleAdjust;

			float endAdjust = 0.0f;
			
			for (i = 0; i < text.Length; ++i)
			{
				// Inline tags are skipped and i jumps past them. With no line info, colour tags
				// are not pushed, so measuring leaves colourStack alone.
				char c = GetCharacter(ref i, null);
				if ((c == ' ') || (c == '\n'))
				{
					// The first space after a word closes that word. Example: for "ab cd" the
					// space at index 2 sets lastSpaceIndex to 1 and counts one finished word.
					if (gotSpace == false)
					{
						// End of word - reset word width and word count
						lastSpaceIndex = i - 1;
						lastSpaceIndexWidth = lineWidth;
						gotSpaceAtStart = false;
						wordCount += 1;
					}

					gotSpace = true;
					
					// A newline always ends the line, even with SingleLine set. The line ends at
					// the last finished word, so trailing spaces before the newline are left out,
					// and the newline adds no width.
					if (c == '\n')
					{
						// Add our string info, with the extra adjustment at the end of the line
						AddLineInfo(so, lastSpaceIndex, wordCount, lineWidth + EndAdjust(so, lastSpaceIndex), lineHeight);
						
						// Yeah yeah, I know it's evil to copy/paste but a function might kill quite a few vec3s
						gotSpaceAtStart = true;
						wordCount = 0;
						wordWidth = 0;
						lastSpaceIndex = 0;
						lastSpaceIndexWidth = 0;
						lineWidth = 0;
						// The next line starts right after the newline.
						so = i + 1;
						lastChar = '\0';
						continue;
					}
				}
				else
				{
					// Starting a new word resets its width.
					if (gotSpace == true)
					{
						wordWidth = 0;
					}
					
					gotSpace = false;
				}
				
				// The first character of a line is measured as such, so any leading adjustment for
				// line starts applies to it.
				float advance = font.CharacterWidth(c, lastChar, fontSpacing, ( i == so ) ? true : false) * calculatedScale;
				if (!gotSpace)
				{
					wordWidth += advance;
				}

				lineWidth += advance;

				// Extra adjustment at end of each line
				endAdjust = EndAdjust(so, i);

				// Check if we exceed constraints - careful about zero begin and end width!
				if (!singleLine && lineWidth + endAdjust > constraintWidth + 0.01f && !gotSpaceAtStart)
				{
					// Move back to the start of our line width
					lineWidth = lastSpaceIndexWidth;
					
					// Add our chars to the list
					AddLineInfo(so, lastSpaceIndex, wordCount, lineWidth + endAdjust, lineHeight);
					
					// Move i back to the start of the next word
					i = lastSpaceIndex + 1;
					// Example with 10-unit advances and width 35: in "ab cd", 'c' takes the line
					// to 40, so the line becomes indices 0..1 with width 20. i is set to the space
					// at 2 and the loop increment moves on to 'c', so the space is skipped and 'c'
					// starts the next line.
					gotSpaceAtStart = true;
					wordCount = 0;
					wordWidth = 0;
					lastSpaceIndex = 0;
					lastSpaceIndexWidth = 0;
					lineWidth = 0;
					// This is i + 1 while i still points at the skipped space, so it equals the
					// index the loop visits next.
					so = i + 1;
					lastChar = '\0';
					endAdjust = 0.0f;
				}
				else
				{
					// Save last char
					lastChar = c;
				}
			}
			
			// If we have scale to fit enabled, check size constraints
			if (singleLine && scaleToFit != ScaleToFitType.None)
			{
				// Scaling only runs for single-line text, so the last line's width is the whole
				// text width unless newlines split it.
				bool doScale = false;
				
				// Remove end adjust and set line width/height
				lineWidth -= endAdjust;
				
				// Example for Down: a 300 x 20 line in a 150 x 40 box overflows in width, so it is
				// scaled.
				switch (scaleToFit)
				{
				case ScaleToFitType.Up:
					// Up requires room on both axes, so text that already touches either
					// constraint is left alone.
					if (lineWidth < constraintWidth && lineHeight < constraintHeight)
					{
						doScale = true;
					}
					break;
					
				case ScaleToFitType.Down:
					if (lineWidth > constraintWidth || lineHeight > constraintHeight)
					{
						doScale = true;
					}
					break;
					
				case ScaleToFitType.Both:
					// Both rescales in every case, growing or shrinking until the tighter
					// constraint is met exactly.
					doScale = true;
					break;
				}
				
				if (doScale)
				{
					// Factor for difference in width & height constraint ratio
					float wRatio = constraintWidth/lineWidth;
					// The smaller ratio is applied to both axes so the text keeps its proportions
					// and fits both constraints. In the 300 x 20 into 150 x 40 example, wRatio is
					// 0.5 and hRatio 2, so the scale halves and the line becomes 150 x 10.
					float hRatio = constraintHeight/lineHeight;
					if (wRatio < hRatio)
					{
						// Scale by width
						calculatedScale *= wRatio;
						
						// The length is just the inverse of the wratio (as ratios cancel out with image width/height)
						lineWidth *= wRatio;

						// Scale height because letter proportions are fixed
						lineHeight *= wRatio;
					}
					else
					{
						// Scale by height
						calculatedScale *= hRatio;
						
						// The length is just the inverse of the wratio (as ratios cancel out with image width/height)
						lineWidth *= hRatio;

						// Scale height because letter proportions are fixed
						lineHeight *= hRatio;
					}
				}
			}

			// Add trailing info
			AddLineInfo(so, i - 1, ++wordCount, lineWidth + endAdjust, lineHeight);
		}
	}

	/// <summary>
	/// Fix the size of a character line based on a given kerning
	/// </summary>
	private float EndAdjust(int startIndex, int endIndex)
	{
		// Only proportional fonts are adjusted. Ranges of one character, reversed ranges and
		// indices outside the text give 0.
		UIFont font = fontStyle != null ? fontStyle.font : null;
		float endAdjust = 0.0f;
		if (font != null && endIndex >= 0 && startIndex < endIndex && endIndex < text.Length)
		{
			char endChar = text[endIndex];
			char startChar = text[startIndex];
			if (fontSpacing == UIFont.FontSpacing.NonMonospace)
			{
				UIFont.CharInformation charInfo;
				if (font.FontInfo.characterMap.TryGetValue(endChar, out charInfo))
				{
					// How far the last glyph's ink reaches past its advance, minus the same amount
					// for the first glyph. Example: an end glyph with w 12, advanceX 10 and
					// offsetX 1 gives 3, and a start glyph with w 8, advanceX 8 and offsetX 0
					// removes 0, so the adjustment is 3 times calculatedScale.
					endAdjust = (charInfo.w - charInfo.advanceX + charInfo.offsetX) * calculatedScale;
				}

				if (font.FontInfo.characterMap.TryGetValue(startChar, out charInfo))
				{
					endAdjust -= (charInfo.w - charInfo.advanceX + charInfo.offsetX) * calculatedScale;
				}
			}
		}
		
		return endAdjust;
	}

	/// <summary>
	/// Records one line. With VerticalPack its height is replaced by the tight extent of its
	/// glyphs; without it, the spacing is added to the given height. Lines with a negative end
	/// index, or built without a font, keep the given height unchanged.
	/// </summary>
	private void AddLineInfo(int _startIndex, int _endIndex, int _words, float _width, float _height)
	{
		UIFont font = fontStyle != null ? fontStyle.font : null;
		// Positive infinity means no glyph was found on the line; it is checked again below and
		// for yAdjust.
		float vOffset = float.PositiveInfinity;
		if (font != null && _endIndex >= 0)
		{
			// We don't want to clip stuff unless we're still drawing it - close enough!
			if (verticalPack)
			{
				// yMax starts at 0, so the measured extent always reaches down to at least the
				// line origin.
				float yMax = 0;
				for (int i = _startIndex; i <= _endIndex; ++i)
				{
					char c = text[i];
					
					UIFont.CharInformation charInfo;
					if (font.FontInfo.characterMap.TryGetValue(c, out charInfo))
					{
						float cyOffset = charInfo.offsetY;
						vOffset = Mathf.Min(vOffset, cyOffset);
						// Example: glyphs with offsetY 4 and h 10, and offsetY 2 and h 14, give
						// vOffset 2 and yMax 16, so the packed height is (16 - 2 + spacing) times
						// calculatedScale and yAdjust is -2.
						yMax = Mathf.Max(yMax, (charInfo.h + cyOffset));
					}
				}
				
				// Adjust height to take vertical offset into account - might be the same, but might not!
				if (vOffset != float.PositiveInfinity)
				{
					// Raw characters are looked up, so tag characters that exist in the font also
					// count toward the extent.
					_height = (yMax - vOffset + UIUtility.AdjustForDefinition(verticalPackSpacing)) * calculatedScale;
				}
			}
			else
			{	
				_height += UIUtility.AdjustForDefinition(verticalPackSpacing) * calculatedScale;
			}
		}

		TextLineInfo info = new TextLineInfo();
		info.startIndex = _startIndex;
		info.endIndex = _endIndex;
		info.words = _words;
		info.width = _width;
		info.height = _height;
		// Stays 0 when VerticalPack is off or no glyph on the line is in the font.
		info.yAdjust = ( vOffset != float.PositiveInfinity ) ? -vOffset : 0.0f;

		lineInfo.Add(info);
	}

	/// <summary>
	/// Sideways orientations wrap against the height, so the constraints are swapped for
	/// UpdateLineInfo and the result is swapped back. The size is the widest line by the sum of
	/// line heights. Child line blocks are only built when arranging in play mode with Decompose
	/// set.
	/// </summary>
	private Size CalculateRequiredSize(Size constraintSize, bool inArrange)
	{
		Size size = Size.Zero;

		// Sideways text fits its lines against the height instead of the width
		if (textOrientation == TextOrientationType.Left || textOrientation == TextOrientationType.Right)
		{
			UpdateLineInfo(constraintSize.height, constraintSize.width);
		}
		else
		{
			UpdateLineInfo(constraintSize.width, constraintSize.height);
		}

		// Decomposed text is split into one text block per line inside a stack panel
		bool buildDecomposed = Application.isPlaying && decompose && inArrange;
		// Measuring never builds children, so the measure pass does not create objects that the
		// following arrange would rebuild anyway.
		if (buildDecomposed)
		{
			// The panel is created once and reused; later arranges empty it and fill it again.
			if (decomposedStackPanel == null)
			{
				GameObject panelObject = new GameObject("StackPanel");
				decomposedStackPanel = panelObject.AddComponent<UIStackPanel>();
				decomposedStackPanel.Parent = this;
				decomposedStackPanel.transform.parent = transform;
			}
			else
			{
				// Destroying a child removes it from Children, so index 0 is taken every time and
				// the count is read beforehand.
				int count = decomposedStackPanel.Children.Count;
				for (int i = 0; i < count; ++i)
				{
					// List collapses when we do this - so just always remove the first one!
					decomposedStackPanel.DestroyChild(decomposedStackPanel.Children[0]);
				}
			}

			// The panel takes the full constraint size; each child line then sizes itself.
			decomposedStackPanel.Width = constraintSize.width;
			decomposedStackPanel.Height = constraintSize.height;
		}

		foreach (TextLineInfo info in lineInfo)
		{
			if (buildDecomposed)
			{
				GameObject lineObject = new GameObject("Decompsed UIText");
				if (lineObject != null)
				{
					Helper.SetLayer(lineObject, gameObject.layer, false);
					// Every child copies this block's alignment, orientation and font settings,
					// but not Decompose, so the children draw their own meshes instead of
					// splitting again.
					UITextBlock lineBlock = lineObject.AddComponent<UITextBlock>();
					if (lineBlock != null)
					{
						lineBlock.HorizontalAlignment = HorizontalAlignment;
						lineBlock.VerticalAlignment = VerticalAlignment;
						lineBlock.TextHorizontalAlignment = TextHorizontalAlignment;
						lineBlock.TextVerticalAlignment = TextVerticalAlignment;
						lineBlock.TextOrientation = TextOrientation;
						lineBlock.FontStyle = FontStyle;
						lineBlock.FontColour = FontColour;
						lineBlock.FontSecondaryColour = FontSecondaryColour;
						lineBlock.FontTertiaryColour = FontTertiaryColour;
						lineBlock.FontScale = FontScale;
						lineBlock.FontSpacing = FontSpacing;

						if (info.endIndex > info.startIndex)
						{
							// The substring includes the end index because line ranges are
							// inclusive.
							lineBlock.Text = text.Substring(info.startIndex, info.endIndex + 1 - info.startIndex);
						}

						decomposedStackPanel.AddChild(lineBlock);
					}
				}
			}

			// Widths are maxed and heights summed, so a 40-wide and a 60-wide line of height 10
			// give 60 x 20.
			size.width = Mathf.Max(size.width, info.width);
			size.height += info.height;
		}

		// Sideways text swaps its measured width and height
		if (textOrientation == TextOrientationType.Left || textOrientation == TextOrientationType.Right)
		{
			// The lines ran along the height, so the sum of line heights is the horizontal size.
			float width = size.width;
			size.width = size.height;
			size.height = width;
		}

		return size;
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		Size size = CalculateRequiredSize(constraintSize, false);
		
		// The panel only exists after an arrange in play mode, so the first measure has none to
		// measure.
		if (decompose && decomposedStackPanel)
		{
			decomposedStackPanel.Measure(constraintSize);
		}

		return size;
	}
	
	/// <summary>
	/// Re-runs the line layout with the final size, so lineInfo and calculatedScale match what
	/// BuildMesh will draw.
	/// </summary>
	protected override Size ArrangeOverride(Size arrangeSize)
	{
		Size size = CalculateRequiredSize(arrangeSize, true);
		
		// Don't allow our text to exceed the constraint bounds - allow for vertical alignment stretching
		if (horizontalAlignment == HorizontalAlignmentType.Stretch)
		{
			// Stretch alignment takes the full slot on that axis whatever the text needs.
			size.width = arrangeSize.width;
		}
		
		if (verticalAlignment == VerticalAlignmentType.Stretch)
		{
			size.height = arrangeSize.height;
		}

		// The result never exceeds the arranged size: text measuring 140 x 20 in a 100 x 30 slot
		// with non-stretch alignment reports 100 x 20.
		size.width = Mathf.Min(arrangeSize.width, size.width);
		size.height = Mathf.Min(arrangeSize.height, size.height);

		if (decompose && decomposedStackPanel)
		{
			// The panel is arranged in a rectangle at local origin with the full arranged size.
			Rect rect = new Rect(0, 0, arrangeSize.width, arrangeSize.height);
			decomposedStackPanel.Arrange(rect);
		}

		return size;
	}

	#region Rendering Methods and Fields
	
	/// <summary>
	/// Owned by this block alone; created in Initialise and destroyed in OnDestroy.
	/// </summary>
	Mesh sharedMesh;
	/// <summary>
	/// Either a pooled material held through UIMaterialManager or a private copy of the font
	/// material, as decided by ShouldBatch for the current batching group.
	/// </summary>
	Material sharedMaterial;
	MeshFilter meshFilter;
	MeshRenderer meshRenderer;

	UIStackPanel decomposedStackPanel;
	
	/// <summary>
	/// Per-character quad as x, y, width, height, in a layout space where y grows downward;
	/// BuildMesh negates y when writing the mesh.
	/// </summary>
	Vector4[] vertices;
	/// <summary>
	/// Per-character atlas rectangle as u, v, width, height, with v measured from the top; a
	/// negative height means the rectangle runs upward from a bottom edge.
	/// </summary>
	Vector4[] uvs;
	Color[] colours;
	/// <summary>
	/// Marks glyphs the dynamic font reports as stored flipped in the atlas; their UV corners are
	/// swapped when the quad is built.
	/// </summary>
	bool[] flipped;
	
	/// <summary>
	/// Cached between unclipped builds and only reallocated when the character count changes: four
	/// vertices and six triangle indices per slot.
	/// </summary>
	Vector3[] meshVertices;
	int[] meshTriangles;
	Vector2[] meshUVs;
	Color[] meshColours;

	bool updateRendererEnabled = false;
	/// <summary>
	/// The renderer follows hierarchy visibility only once after each Initialise, not on every
	/// render.
	/// </summary>
	protected override void RenderOverride()
	{
		if (updateRendererEnabled && meshRenderer != null)
		{
			meshRenderer.enabled = GetIsVisibleInHierarchy();
			updateRendererEnabled = false;
		}

		// The decomposed panel is invalidated and rendered from here every time, because it may
		// not have finished its own setup before the first render.
		if (decompose && decomposedStackPanel)
		{
			// This is necessary because Awake, OnEnable and Start may not have occured BEFORE render is called
			decomposedStackPanel.Invalidate(InvalidateFlags.Render);
			decomposedStackPanel.Render(false);
		}
	}

	/// <summary>
	/// With decomposition active, the child blocks draw the text and this mesh is emptied. A fully
	/// clipped block skips vertex generation, and since neither mesh branch runs, it ends with an
	/// empty mesh.
	/// </summary>
	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		if (decompose && decomposedStackPanel)
		{
			if (sharedMesh != null)
			{
				sharedMesh.Clear();
			}
			return;
		}
		
		UIFont font = fontStyle != null ? fontStyle.font : null;
		if (font != null)
		{
			if (clipStatus != UIClipper.ClipStatus.Total)
			{
				float totalLineHeight = 0;
				float trueHeight = 0;
				int index = 0;
				// The white base entry makes untagged text white; colourStack is emptied at the
				// start of every build so tags from the previous build do not carry over.
				colourStack.Clear();
				colourStack.Push(Color.white);
				
				// A mesh build can come before Initialise has found a font, for instance when the
				// font style is assigned later, so the mesh and material are set up here on
				// demand.
				if (!sharedMesh)
				{
					Initialise();
				}
				
				// If we do not have a material, or the content is bad, init the font
				if (font.FontMaterial == null)
				{
					font.Init(UIManager.Definition);
				}

				if (meshRenderer)
				{
					// Every colour is multiplied by 0.5 before it is given to the shader; the
					// outline and shadow colours are only set when the material has those
					// properties.
					meshRenderer.sharedMaterial.SetColor("_TintColor", fontColour * 0.5f);
					if (meshRenderer.sharedMaterial.HasProperty("_OutlineColor"))
					{
						meshRenderer.sharedMaterial.SetColor("_OutlineColor", fontSecondaryColour * 0.5f);
					}
					if (meshRenderer.sharedMaterial.HasProperty("_ShadowColor"))
					{
						if (!meshRenderer.sharedMaterial.HasProperty("_OutlineColor"))
						{
							meshRenderer.sharedMaterial.SetColor("_ShadowColor", fontSecondaryColour * 0.5f);
						}
						else
						{
							meshRenderer.sharedMaterial.SetColor("_ShadowColor", fontTertiaryColour * 0.5f);
						}
					}
				}

				// Simple algorithm:
				// Radially constructs the text, then does low-level vertex calculations. When all vertices are generated in the lineInfo array, we pass on to
				// clipping algorithms.
				
				// In the vertice array, we should have x/y/w/h as x/y/width/height to add onto the creation position.  u/v/w/h should remain as u/v/width/height

				// These are useful
				foreach (TextLineInfo info in lineInfo)
				{
					// trueHeight is the total height of all lines; the Center and Bottom vertical
					// alignments use it to offset the block as a whole.
					trueHeight += info.height;
				}
				
				// Depending on the text alignment, we have to create our vertices differently
				switch (textOrientation)
				{
				case TextOrientationType.Normal:

					foreach (TextLineInfo info in lineInfo)
					{
						// Each line starts from the element's pivot-adjusted corner; the
						// alignments below then move it within the render size.
						Vector2 currentPosition = new Vector2(-renderTransform.pivot.x * _renderSize.width, -renderTransform.pivot.y * _renderSize.height);
						
						// Used for detecting kerning
						char lastChar = '\0';
						// The extra space given to each space character when justifying.
						float wordGap = 0;
						
						// Check alignment
						switch (textHorizontalAlignment)
						{
						case TextHorizontalAlignmentType.Left: default:
							// This is the default
							currentPosition.x = currentPosition.x;
							break;
						case TextHorizontalAlignmentType.Center:
							// Example: with a render width of 100 and a 60-wide line, centring
							// starts the line at 20.
							currentPosition.x += (_renderSize.width - info.width) / 2;
							break;
						case TextHorizontalAlignmentType.Right:
							currentPosition.x += _renderSize.width - info.width;
							break;
						case TextHorizontalAlignmentType.Justify:
							currentPosition.x = currentPosition.x;
							if (info.words > 1)
							{
								// Example: with a render width of 100, a 70-wide line and 4 words,
								// each of the 3 gaps gets 10 more.
								wordGap = ((_renderSize.width - info.width) / (info.words - 1));
							}
							break;
						}
						
						
						switch (textVerticalAlignment)
						{
						case TextVerticalAlignmentType.Top: default:
							// Default
							currentPosition.y += totalLineHeight;
							break;
						case TextVerticalAlignmentType.Center:
							// Each line moves down by the heights of the lines before it, and the
							// whole block moves down by half the unused height.
							currentPosition.y += totalLineHeight + (_renderSize.height - trueHeight)/2;
							break;
						case TextVerticalAlignmentType.Bottom:
							currentPosition.y += totalLineHeight + (_renderSize.height - trueHeight);
							break;
						}
						
						// Y Adjust - adjust so that there are no gaps!
						if ( verticalPack )
						{
							// Moves the line so its highest glyph sits at the line's top edge.
							currentPosition.y += info.yAdjust;
						}
						
						// The bound on text.Length guards line ranges that extend past the text.
						// GetCharacter may move i past tags, and closing or opening tags seen here
						// push or pop colourStack.
						for (int i = info.startIndex; i <= info.endIndex && i < text.Length; ++i)
						{
							char character = GetCharacter(ref i, info);

							UIFont.CharInformation charInfo = null;
							// Characters that are not in the font, newlines for example, get no
							// slot, and index only advances for drawn glyphs.
							if (font.FontInfo.characterMap.TryGetValue(character, out charInfo))
							{
								// Adjust draw position using the kerning information provided to us in the font file
								if ( lastChar != '\0' )
								{
									int xKern;
									UIFont.CharInformation lastCharInfo = null;
									// Kerning is looked up from the previous glyph's table using
									// the character at the current, post-tag, position.
									if ( font.FontInfo.characterMap.TryGetValue(lastChar, out lastCharInfo) &&
									    ( lastCharInfo.kerningInfo != null ) && 
									    ( lastCharInfo.kerningInfo.TryGetValue(text[i], out xKern) ) )
									{
										currentPosition.x += ( xKern * calculatedScale );
									}
								}
								else
								{
									// The first glyph of a line is shifted back by its own
									// offsetX, so that after the offset is added below its ink
									// starts at the line origin.
									currentPosition.x -= charInfo.offsetX * calculatedScale;
								}
								
								// The glyph's offsets and size are scaled by calculatedScale, like
								// its advance and kerning.
								vertices[index] = new Vector4( currentPosition.x + charInfo.offsetX * calculatedScale,
								                              currentPosition.y + charInfo.offsetY * calculatedScale, 
								                              charInfo.w * calculatedScale, charInfo.h * calculatedScale );

								if ( font.DynamicFont )
								{
									// Dynamic font atlases are addressed from the bottom edge with
									// a negative height, and their per-glyph flip flag is kept.
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, ( charInfo.uvY + charInfo.uvH ) / font.FontInfo.scaleH, 
										charInfo.uvW / font.FontInfo.scaleW, -charInfo.uvH / font.FontInfo.scaleH);
									flipped[index] = charInfo.flipped;
								}
								else
								{								
									// Static fonts store the atlas rectangle with the glyph's
									// pixel width and height, so those are normalised by the atlas
									// size.
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, charInfo.uvY / font.FontInfo.scaleH, 
									                         charInfo.w / font.FontInfo.scaleW, charInfo.h / font.FontInfo.scaleH);
									flipped[index] = false;
								}
								
								if (colourStack.Count > 0)
								{
									colours[index] = colourStack.Peek();
								}
								else
								{
									colours[index] = Color.white;
								}
								
								// Adjust accumulator
								currentPosition.x += ( charInfo.advanceX * calculatedScale );
								
								// Justification widens only spaces, so the words themselves keep
								// their shapes.
								if ( character == ' ' )
								{
									currentPosition.x += wordGap;
								}
								lastChar = character;
								index += 1;
							}
						}
						
						totalLineHeight += info.height;
					}
					break;
					
				// Lines run downward from the element's right edge, and each following line moves
				// left by the height of the lines before it.
				case TextOrientationType.Right:
					// Rotated left

					foreach (TextLineInfo info in lineInfo)
					{
						Vector2 currentPosition = new Vector2(-renderTransform.pivot.x * _renderSize.width, -renderTransform.pivot.y * _renderSize.height);
						
						// Used for detecting kerning
						char lastChar = '\0';
						float wordGap = 0;

						// The first line's baseline starts at the right edge, and glyph quads get
						// negative widths so they extend to the left of it.
						currentPosition.x += RenderSize.width;
						
						// Check alignment
						switch (textHorizontalAlignment)
						{
						case TextHorizontalAlignmentType.Left: default:
							// This is the default
							currentPosition.y = currentPosition.y;
							break;
						case TextHorizontalAlignmentType.Center:
							currentPosition.y += (_renderSize.height - info.width)/2;
							break;
						case TextHorizontalAlignmentType.Right:
							currentPosition.y += _renderSize.height - info.width;
							break;
						case TextHorizontalAlignmentType.Justify:
							currentPosition.y = currentPosition.y;
							if (info.words > 1)
							{
								wordGap = ((_renderSize.height - info.width) / (info.words - 1));
							}
							break;
						}


						// Check alignment
						switch (textVerticalAlignment)
						{
						case TextVerticalAlignmentType.Top: default:
							// Default
							currentPosition.x -= totalLineHeight;
							break;
						case TextVerticalAlignmentType.Center:
							currentPosition.x -= totalLineHeight + (_renderSize.width - trueHeight)/2;
							break;
						case TextVerticalAlignmentType.Bottom:
							currentPosition.x -= totalLineHeight + (_renderSize.width - trueHeight);
							break;
						}

						// Y Adjust - adjust so that there are no gaps!
						if ( verticalPack )
						{
							// Subtracted here because along this orientation moving toward the
							// line's top means moving right.
							currentPosition.x -= info.yAdjust;
						}

						for (int i = info.startIndex; i <= info.endIndex && i < text.Length; ++i)
						{
							char character = GetCharacter(ref i, info);

							UIFont.CharInformation charInfo = null;
							if (font.FontInfo.characterMap.TryGetValue(character, out charInfo))
							{
								if ( lastChar != '\0' )
								{
									int xKern;
									UIFont.CharInformation lastCharInfo = null;
									if ( font.FontInfo.characterMap.TryGetValue(lastChar, out lastCharInfo) &&
									    ( lastCharInfo.kerningInfo != null ) && 
									    ( lastCharInfo.kerningInfo.TryGetValue(text[i], out xKern) ) )
									{
										currentPosition.y += ( xKern * calculatedScale );
									}
								}
								else
								{
									currentPosition.y -= charInfo.offsetX * calculatedScale;
								}
								
								// Glyph offsets swap axes: offsetY moves across the line
								// (leftward) and offsetX moves along it.
								vertices[index] = new Vector4( currentPosition.x - charInfo.offsetY * calculatedScale,
								                              currentPosition.y + charInfo.offsetX * calculatedScale, 
								                              ( -charInfo.h * calculatedScale ), charInfo.w * calculatedScale );

								if ( font.DynamicFont )
								{
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, ( charInfo.uvY + charInfo.uvH ) / font.FontInfo.scaleH, 
										charInfo.uvW / font.FontInfo.scaleW, -charInfo.uvH / font.FontInfo.scaleH);
									flipped[index] = charInfo.flipped;
								}
								else
								{
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, charInfo.uvY / font.FontInfo.scaleH, 
									                         charInfo.w / font.FontInfo.scaleW, charInfo.h / font.FontInfo.scaleH);
									flipped[index] = false;
								}

								if (colourStack.Count > 0)
								{
									colours[index] = colourStack.Peek();
								}
								else
								{
									colours[index] = Color.white;
								}

								currentPosition.y += ( charInfo.advanceX * calculatedScale );
								
								if ( character == ' ' )
								{
									currentPosition.y += wordGap;
								}
								lastChar = character;
								index += 1;
							}
						}
						
						totalLineHeight += info.height;
					}	
					
					break;
					
					
				// Lines run upward from the element's bottom edge, and each following line moves
				// right by the height of the lines before it.
				case TextOrientationType.Left:
					// Rotated right

					foreach (TextLineInfo info in lineInfo)
					{
						Vector2 currentPosition = new Vector2(-renderTransform.pivot.x * _renderSize.width, -renderTransform.pivot.y * _renderSize.height);
						
						// Used for detecting kerning
						char lastChar = '\0';
						float wordGap = 0;
						
						// Check alignment
						currentPosition.y += _renderSize.height;
						
						// Check alignment
						switch (textHorizontalAlignment)
						{
						case TextHorizontalAlignmentType.Left: default:
							// This is the default
							currentPosition.y = currentPosition.y;
							break;
						case TextHorizontalAlignmentType.Center:
							currentPosition.y -= (_renderSize.height - info.width)/2;
							break;
						case TextHorizontalAlignmentType.Right:
							currentPosition.y -= _renderSize.height - info.width;
							break;
						case TextHorizontalAlignmentType.Justify:
							currentPosition.y = currentPosition.y;
							if (info.words > 1)
							{
								wordGap = ((_renderSize.height - info.width) / (info.words - 1));
							}
							break;
						}

						// Check alignment
						switch (textVerticalAlignment)
						{
						case TextVerticalAlignmentType.Top: default:
							// Default
							currentPosition.x += totalLineHeight;
							break;
						case TextVerticalAlignmentType.Center:
							currentPosition.x += totalLineHeight + (_renderSize.width - trueHeight)/2;
							break;
						case TextVerticalAlignmentType.Bottom:
							currentPosition.x += totalLineHeight + (_renderSize.width - trueHeight);
							break;
						}

						// Y Adjust - adjust so that there are no gaps!
						if ( verticalPack )
						{
							currentPosition.x += info.yAdjust;
						}

						for (int i = info.startIndex; i <= info.endIndex && i < text.Length; ++i)
						{
							char character = GetCharacter(ref i, info);

							UIFont.CharInformation charInfo = null;
							if (font.FontInfo.characterMap.TryGetValue(character, out charInfo))
							{
								if ( lastChar != '\0' )
								{
									int xKern;
									UIFont.CharInformation lastCharInfo = null;
									if ( font.FontInfo.characterMap.TryGetValue(lastChar, out lastCharInfo) &&
									    ( lastCharInfo.kerningInfo != null ) && 
									    ( lastCharInfo.kerningInfo.TryGetValue(text[i], out xKern) ) )
									{
										currentPosition.y -= ( xKern * calculatedScale );
									}
								}
								else
								{
									currentPosition.y += charInfo.offsetX * calculatedScale;
								}
								
								// Glyph offsets swap axes: offsetY moves across the line
								// (rightward) and offsetX moves up along it.
								vertices[index] = new Vector4( currentPosition.x + charInfo.offsetY * calculatedScale,
								                              currentPosition.y - charInfo.offsetX * calculatedScale, 
								                              charInfo.h * calculatedScale, charInfo.w * calculatedScale );					

								if ( font.DynamicFont )
								{
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, ( charInfo.uvY + charInfo.uvH ) / font.FontInfo.scaleH, 
										charInfo.uvW / font.FontInfo.scaleW, -charInfo.uvH / font.FontInfo.scaleH);
									flipped[index] = charInfo.flipped;
								}
								else
								{
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, charInfo.uvY / font.FontInfo.scaleH, 
									                         charInfo.w / font.FontInfo.scaleW, charInfo.h / font.FontInfo.scaleH);
									flipped[index] = false;
								}

								if (colourStack.Count > 0)
								{
									colours[index] = colourStack.Peek();
								}
								else
								{
									colours[index] = Color.white;
								}

								currentPosition.y -= ( charInfo.advanceX * calculatedScale );
								
								if ( character == ' ' )
								{
									currentPosition.y -= wordGap;
								}
								lastChar = character;
								index += 1;
							}
						}
						
						totalLineHeight += info.height;
					}
					
					break;
					
				// Lines run leftward starting at the element's right edge, with the first line at
				// the bottom and each following line moving up.
				case TextOrientationType.UpsideDown:
					
					// Rotate up
					foreach (TextLineInfo info in lineInfo)
					{
						Vector2 currentPosition = new Vector2(-renderTransform.pivot.x * _renderSize.width, -renderTransform.pivot.y * _renderSize.height);
						
						// Used for detecting kerning
						char lastChar = '\0';
						float wordGap = 0;

						// Starts at the bottom row; the glyph quads below are placed relative to
						// info.height.
						currentPosition.y += RenderSize.height - info.height;

						currentPosition.x += RenderSize.width;
						
						// Check alignment
						switch (textHorizontalAlignment)
						{
						case TextHorizontalAlignmentType.Left: default:
							// This is the default
							currentPosition.x = currentPosition.x;
							break;
						case TextHorizontalAlignmentType.Center:
							currentPosition.x -= (_renderSize.width - info.width) / 2;
							break;
						case TextHorizontalAlignmentType.Right:
							currentPosition.x -= _renderSize.width - info.width;
							break;
						case TextHorizontalAlignmentType.Justify:
							currentPosition.x = currentPosition.x;
							if (info.words > 1)
							{
								wordGap = ((_renderSize.width - info.width) / (info.words - 1));
							}
							break;
						}
						
						
						switch (textVerticalAlignment)
						{
						case TextVerticalAlignmentType.Top: default:
							// Default
							currentPosition.y -= totalLineHeight;
							break;
						case TextVerticalAlignmentType.Center:
							currentPosition.y -= totalLineHeight + (_renderSize.height - trueHeight)/2;
							break;
						case TextVerticalAlignmentType.Bottom:
							currentPosition.y -= totalLineHeight + (_renderSize.height - trueHeight);
							break;
						}
						
						// Y Adjust - adjust so that there are no gaps!
						if ( verticalPack )
						{
							currentPosition.y += info.yAdjust;
						}

						for (int i = info.startIndex; i <= info.endIndex && i < text.Length; ++i)
						{
							char character = GetCharacter(ref i, info);

							UIFont.CharInformation charInfo = null;
							if (font.FontInfo.characterMap.TryGetValue(character, out charInfo))
							{
								if ( lastChar != '\0' )
								{
									int xKern;
									UIFont.CharInformation lastCharInfo = null;
									if ( font.FontInfo.characterMap.TryGetValue(lastChar, out lastCharInfo) &&
									    ( lastCharInfo.kerningInfo != null ) && 
									    ( lastCharInfo.kerningInfo.TryGetValue(text[i], out xKern) ) )
									{
										currentPosition.x -= ( xKern * calculatedScale );
									}
								}
								else
								{
									currentPosition.x += charInfo.offsetX * calculatedScale;
								}
								
								// Negative width and height point the quad left and up from its
								// anchor, which turns the glyph upside down.
								vertices[index] = new Vector4( currentPosition.x - charInfo.offsetX * calculatedScale,
								                              currentPosition.y + info.height - charInfo.offsetY * calculatedScale, 
								                              ( -charInfo.w * calculatedScale ), ( -charInfo.h * calculatedScale ) );

								if ( font.DynamicFont )
								{
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, ( charInfo.uvY + charInfo.uvH ) / font.FontInfo.scaleH, 
										charInfo.uvW / font.FontInfo.scaleW, -charInfo.uvH / font.FontInfo.scaleH);
									flipped[index] = charInfo.flipped;
								}
								else
								{
									uvs[index] = new Vector4( charInfo.uvX / font.FontInfo.scaleW, charInfo.uvY / font.FontInfo.scaleH, 
									                         charInfo.w / font.FontInfo.scaleW, charInfo.h / font.FontInfo.scaleH);
									flipped[index] = false;
								}

								if (colourStack.Count > 0)
								{
									colours[index] = colourStack.Peek();
								}
								else
								{
									colours[index] = Color.white;
								}

								currentPosition.x -= ( charInfo.advanceX * calculatedScale );
								
								if ( character == ' ' )
								{
									currentPosition.x -= wordGap;
								}
								lastChar = character;
								index += 1;
							}
						}
						
						totalLineHeight += info.height;
					}	
					break;
				}
				
				// Slots with no glyph, such as tags, newlines or characters missing from the font,
				// become zero-size quads, so they appear in the mesh but cover no area.
				for (; index < vertices.Length; ++index)
				{
					vertices[index].Set(0,0,0,0);
				}
			}

			// Normals and tangents are simple, so we can calculate them dynamically quickly
			// With custom meshes, we store our triangles, uvs and OpenGL vertices for speed!
			if (sharedMesh != null)
			{
				// The mesh is cleared before new arrays are assigned, so the old triangle list can
				// never refer to vertices that are no longer there.
				sharedMesh.Clear();
			}
			
			// Use our original vertices/uvs/triangles if not clipped, use clipped ones if clipped (can't cache them)
			if (clipStatus == UIClipper.ClipStatus.Partial)
			{
				// Partially clipped text gets fresh arrays every build, because the clipper may
				// return any number of vertices for each glyph.
				Vector2[] clipPoints = UIClipper.ConvertClipPolygonToClipSpace(this, MonoSingletonAuto<UIManager>.Instance.GetClipPolygon());							

				// We only need two of these to make temp comparisons
				Vector2[] glVertices = new Vector2[4];
				Vector2[] uvVertices = new Vector2[4];
				Vector3[] outputVertices = null;
				Vector2[] outputUVs = null;
				int[] outputTriangles = null;
				// Start-up capacities only; the lists grow if the clipper returns more.
				List<Vector3> clippedVertices = new List<Vector3>(vertices.Length*6);
				List<Vector2> clippedUVs = new List<Vector2>(vertices.Length*6);
				List<Color> clippedColours = new List<Color>(vertices.Length*6);
				List<int> clippedTriangles = new List<int>(vertices.Length*9);
				// Every slot is sent to the clipper, including the zero-size ones.
				for (int count = 0; count < vertices.Length; ++count)
				{
					switch (textOrientation)
					{
					case TextOrientationType.Normal:
						// Quad corners are laid out per orientation in the same way as the
						// unclipped branch below, before clipping.
						glVertices[0].Set(vertices[count].x, vertices[count].y);
						glVertices[1].Set(vertices[count].x + vertices[count].z, vertices[count].y);
						glVertices[2].Set(vertices[count].x + vertices[count].z, vertices[count].y + vertices[count].w);
						glVertices[3].Set(vertices[count].x, vertices[count].y + vertices[count].w);
						
						// For flipped glyphs, the UVs of corners 0 and 2 are swapped, which
						// rotates the image on the quad.
						if ( flipped[count] )
						{
							uvVertices[2].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[0].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}
						else
						{
							uvVertices[0].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[2].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}

						UIClipper.ClipVertices(glVertices, uvVertices, clipPoints, out outputVertices, out outputUVs, out outputTriangles, false, flipped[count] );
						break;
						
					case TextOrientationType.Left:
						glVertices[0].Set(vertices[count].x, vertices[count].y);
						glVertices[1].Set(vertices[count].x, vertices[count].y - vertices[count].w);
						glVertices[2].Set(vertices[count].x + vertices[count].z, vertices[count].y - vertices[count].w);
						glVertices[3].Set(vertices[count].x + vertices[count].z, vertices[count].y);
						
						if ( flipped[count] )
						{
							uvVertices[2].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[0].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}
						else
						{
							uvVertices[0].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[2].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}

						UIClipper.ClipVertices(glVertices, uvVertices, clipPoints, out outputVertices, out outputUVs, out outputTriangles, true, flipped[count]);
						break;
										
					case TextOrientationType.Right:
						glVertices[0].Set(vertices[count].x, vertices[count].y);
						glVertices[1].Set(vertices[count].x, vertices[count].y + vertices[count].w);
						glVertices[2].Set(vertices[count].x + vertices[count].z, vertices[count].y + vertices[count].w);
						glVertices[3].Set(vertices[count].x + vertices[count].z, vertices[count].y);
						
						if ( flipped[count] )
						{
							uvVertices[2].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[0].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}
						else
						{
							uvVertices[0].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[2].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}

						UIClipper.ClipVertices(glVertices, uvVertices, clipPoints, out outputVertices, out outputUVs, out outputTriangles, true, flipped[count]);
						break;
										
					case TextOrientationType.UpsideDown:
						glVertices[0].Set(vertices[count].x, vertices[count].y);
						glVertices[1].Set(vertices[count].x + vertices[count].z, vertices[count].y);
						glVertices[2].Set(vertices[count].x + vertices[count].z, vertices[count].y + vertices[count].w);
						glVertices[3].Set(vertices[count].x, vertices[count].y + vertices[count].w);

						if ( flipped[count] )
						{
							uvVertices[2].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[0].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}
						else
						{
							uvVertices[0].Set(uvs[count].x, uvs[count].y);
							uvVertices[1].Set(uvs[count].x + uvs[count].z, uvs[count].y);
							uvVertices[2].Set(uvs[count].x + uvs[count].z, uvs[count].y + uvs[count].w);
							uvVertices[3].Set(uvs[count].x, uvs[count].y + uvs[count].w);
						}
						
						UIClipper.ClipVertices(glVertices, uvVertices, clipPoints, out outputVertices, out outputUVs, out outputTriangles, false, flipped[count]);
						break;
					}
					
					// A glyph clipped away completely has no output vertices and adds nothing.
					if (outputVertices != null)
					{
						// Tally up our existing number (we just need the latest vertice count)
						for (int i = 0; i < outputTriangles.Length; ++i)
						{
							// The clipper numbers its triangles from 0, so they are offset by the
							// vertices already collected. Example: when a second glyph follows a
							// first one that produced 4 vertices, its triangle index 0 becomes 4.
							clippedTriangles.Add(outputTriangles[i] + clippedVertices.Count);
						}
						
						clippedVertices.AddRange(outputVertices);
						clippedUVs.AddRange(outputUVs);
						
						// Each output vertex gets the glyph's tag colour.
						for (int i = 0; i < outputVertices.Length; ++i)
						{
							clippedColours.Add(colours[count]);
						}
					}
				}

				sharedMesh.vertices = clippedVertices.ToArray();
				sharedMesh.uv = clippedUVs.ToArray();
				sharedMesh.triangles = clippedTriangles.ToArray();
				sharedMesh.colors = clippedColours.ToArray();
			}
			else if (clipStatus == UIClipper.ClipStatus.None)
			{
				// The cached arrays are reused while the character count is unchanged, so the
				// usual rebuild after a colour or position change allocates nothing.
				if (meshVertices == null || meshVertices.Length != (vertices.Length * 4))
				{
					meshVertices = new Vector3[vertices.Length * 4];
					meshUVs = new Vector2[vertices.Length * 4];
					meshColours = new Color[vertices.Length * 4];
					meshTriangles = new int[vertices.Length * 6];
				}
				
				// Example: slot 2 uses vertices 8 to 11 and triangle entries 12 to 17.
				for (int count = 0; count < vertices.Length; ++count)
				{
					int vertexIndex = count*4;
					int triIndex = count*6;
					
					Vector4 vertex = vertices[count];
					Vector4 uv = uvs[count];
					
					// I'm pretty sure the typical use case only has one vert, so we need minimal verts/tris
					switch (textOrientation)
					{
					case TextOrientationType.Normal:
						// y is negated to convert the downward layout space into the mesh's upward
						// y, and v is flipped with 1 - v for the same reason.
						meshVertices[vertexIndex] = new Vector3(vertex[0], -vertex[1], 0);
						meshVertices[vertexIndex + 1] = new Vector3(vertex[0] + vertex[2], -vertex[1], 0);
						meshVertices[vertexIndex + 2] = new Vector3(vertex[0] + vertex[2], -(vertex[1] + vertex[3]), 0);
						meshVertices[vertexIndex + 3] = new Vector3(vertex[0], -(vertex[1] + vertex[3]), 0);
						
						// Flipped glyphs swap the UVs of corners 0 and 2, as in the clipped
						// branch.
						if ( flipped[count] )
						{
							meshUVs[vertexIndex + 2] = new Vector2(uv[0], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 0] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
						}
						else
						{
							meshUVs[vertexIndex + 0] = new Vector2(uv[0], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 2] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
						}
						break;
						
					case TextOrientationType.Left:
						// The corners are ordered differently here so that the UVs land rotated on
						// the quad.
						meshVertices[vertexIndex] = new Vector3(vertex[0], -(vertex[1] - vertex[3]), 0);
						meshVertices[vertexIndex + 1] = new Vector3(vertex[0] + vertex[2], -(vertex[1] - vertex[3]), 0);
						meshVertices[vertexIndex + 2] = new Vector3(vertex[0] + vertex[2], -vertex[1], 0);
						meshVertices[vertexIndex + 3] = new Vector3(vertex[0], -vertex[1], 0);
						
						if ( flipped[count] )
						{
							meshUVs[vertexIndex + 2] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 0] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - uv[1]);
						}
						else
						{
							meshUVs[vertexIndex + 0] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 2] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - uv[1]);
						}
						break;
						
					case TextOrientationType.Right:
						meshVertices[vertexIndex] = new Vector3(vertex[0], -vertex[1], 0);
						meshVertices[vertexIndex + 1] = new Vector3(vertex[0], -(vertex[1] + vertex[3]), 0);
						meshVertices[vertexIndex + 2] = new Vector3(vertex[0] + vertex[2], -(vertex[1] + vertex[3]), 0);
						meshVertices[vertexIndex + 3] = new Vector3(vertex[0] + vertex[2], -vertex[1], 0);
						
						if ( flipped[count] )
						{
							meshUVs[vertexIndex + 2] = new Vector2(uv[0], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 0] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
						}
						else
						{
							meshUVs[vertexIndex + 0] = new Vector2(uv[0], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 2] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
						}
						break;
						
					case TextOrientationType.UpsideDown:
						meshVertices[vertexIndex] = new Vector3(vertex[0], -vertex[1], 0);
						meshVertices[vertexIndex + 1] = new Vector3(vertex[0] + vertex[2], -vertex[1], 0);
						meshVertices[vertexIndex + 2] = new Vector3(vertex[0] + vertex[2], -(vertex[1] + vertex[3]), 0);
						meshVertices[vertexIndex + 3] = new Vector3(vertex[0], -(vertex[1] + vertex[3]), 0);

						if ( flipped[count] )
						{
							meshUVs[vertexIndex + 2] = new Vector2(uv[0], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 0] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
						}
						else
						{
							meshUVs[vertexIndex + 0] = new Vector2(uv[0], 1 - uv[1]);
							meshUVs[vertexIndex + 1] = new Vector2(uv[0] + uv[2], 1 - uv[1]);
							meshUVs[vertexIndex + 2] = new Vector2(uv[0] + uv[2], 1 - (uv[1] + uv[3]));
							meshUVs[vertexIndex + 3] = new Vector2(uv[0], 1 - (uv[1] + uv[3]));
						}
						break;
					}
					
					// All four corners share one colour, so tag colours change per glyph, with no
					// gradient.
					meshColours[vertexIndex] = colours[count];
					meshColours[vertexIndex + 1] = colours[count];
					meshColours[vertexIndex + 2] = colours[count];
					meshColours[vertexIndex + 3] = colours[count];
					
					// The quad is split into the triangles (0,1,2) and (2,3,0); for slot 2 that is
					// 8,9,10,10,11,8.
					meshTriangles[triIndex + 0] = vertexIndex;
					meshTriangles[triIndex + 1] = vertexIndex + 1;
					meshTriangles[triIndex + 2] = vertexIndex + 2;
					meshTriangles[triIndex + 3] = vertexIndex + 2;
					meshTriangles[triIndex + 4] = vertexIndex + 3;
					meshTriangles[triIndex + 5] = vertexIndex;
				}
				
				// The vertices are assigned first; Unity checks the triangle indices against the
				// vertex count when triangles are set.
				sharedMesh.vertices = meshVertices;
				sharedMesh.uv = meshUVs;
				sharedMesh.triangles = meshTriangles;
				sharedMesh.colors = meshColours;
			}
		}
	}

	/// <summary>
	/// Returns the character at i, skipping any run of tags and moving i to the returned character.
	/// A colour tag is '&lt;#' followed by hex digits and '&gt;', and a close tag is '&lt;/' up to
	/// '&gt;'; both must end at or before the line end, or the text end when info is null. With
	/// info null, tags are skipped without touching colourStack, which is how layout measures. A
	/// '&lt;' that is last, followed by anything else, or not closed in range, is returned as a
	/// literal.
	/// </summary>
	private char GetCharacter(ref int i, TextLineInfo info)
	{
		// This is more awkward - we want to ignore font tags in the string (as we may have many flavours of the same colour)
		// Basically we need: <#FFFFFF10></> - anything else will not be attempted to be parsed, so <#sdfdog will be printed verbatim 
		char character = text[i];
		while (character == '<')
		{
			// Need a valid string end point for our start tag, ignore otherwise
			int end;
			// Measurement passes no line info, so the whole text is searched for the closing '>'.
			if (info == null)
			{
				end = text.Length - 1;
			}
			else
			{
				end = info.endIndex;
			}
			
			// A '<' at the last allowed index cannot start a tag.
			if (i < end)
			{
				// Valid first bit
				bool validTag = false;
				if (text[i + 1] == '#')
				{
					// Look for terminator
					for (int j = (i + 2); j <= end; ++j)
					{
						if (text[j] == '>')
						{
							if (info != null)
							{
								// Colour input
								try
								{
									// A tag that does not parse as hex still counts as a tag and
									// is skipped; only the colour push is lost.
									uint hex = uint.Parse(text.Substring(i+2, j-(i+2)), System.Globalization.NumberStyles.HexNumber);
									Color c = new Color();
									// Exactly 8 digits are read as AARRGGBB and any other count as
									// RRGGBB with full alpha. "<#00FF00>" pushes opaque green,
									// while "<#80FF0000>" pushes red at about half alpha; short
									// forms are not expanded, so "<#FFF>" gives r 0, g 15/255 and
									// b 1.
									if ((j-(i+2)) == (2 * 4))
									{
										// Alpha exists
										c.a = (float)((hex >> 24) & 0xFF) / 255.0f;
									}
									else
									{
										// No alpha
										c.a = 1.0f;
									}
									
									c.r = (float)((hex >> 16) & 0xFF) / 255.0f;
									c.g = (float)((hex >> 8) & 0xFF) / 255.0f;
									c.b = (float)(hex & 0xFF) / 255.0f;
									
									// Later glyphs take their vertex colour from whichever entry
									// is on top of the stack.
									colourStack.Push(c);
								}
								catch (Exception)
								{
								}
							}
							
							validTag = true;
							break;
						}
					}

					if (!validTag)
					{
						// This '<' doesn't terminate, means it's invalid
						return character;
					}
				}
				else if (text[i + 1] == '/')
				{
					// Terminator text block (hopefully I can just cheat here and assume the first one will be the terminator!
					for (int j = (i + 2); j <= end; ++j)
					{
						if (text[j] == '>')
						{
							// Any text between '</' and '>' is ignored; the close tag simply pops
							// the newest colour. Popping an empty stack throws, and that exception
							// is caught and dropped.
							if (info != null)
							{
								try
								{
									// Pop the last one - too much trust thought!
									colourStack.Pop();
								}
								catch (Exception)
								{
								}
							}
							
							// The search stops at the first '>', so a close tag ends at the
							// nearest '>'.
							validTag = true;
							break;
						}
					}
					
					if (!validTag)
					{
						// This '<' doesn't terminate, means it's invalid
						return character;
					}
				}
				else
				{
					// We can have a singular '<' character in our string
					break;
				}

				// We have a valid tag - adjust i to the twice + 1 location and return a new character at the previous i value
				if (validTag)
				{
					// Scanning restarts just after the '<' to find the same '>' that validated the
					// tag.
					i += 1;
					character = text[i];

					for (int j = i; j <= end; ++j)
					{
						if (text[j] == '>')
						{
							// Try to grab the next character, otherwise we end at the '>' comparison - just in case we have a terminating '<' at the
							// end of the text block!
							if (j < end)
							{
								// Returns the character after the tag; if it is another '<', the
								// while loop checks it as a possible tag too.
								character = text[j + 1];
								i = j + 1;
							}
							else
							{
								// A tag that ends exactly at the range end leaves nothing to
								// return, so '\0' is returned with i on the '>'; '\0' normally has
								// no glyph, so nothing is drawn for it.
								character = '\0';
								i = j;
							}
							break;
						}
					}
				}
			}
			else
			{
				// End of the loop
				break;
			}
		}
		
		return character;
	}

	void DestroyDecomposedStackPanel()
	{
		if (decomposedStackPanel)
		{
			int count = decomposedStackPanel.Children.Count;
			for (int i = 0; i < count; ++i)
			{
				// List collapses when we do this - so just always remove the first one!
				decomposedStackPanel.DestroyChild(decomposedStackPanel.Children[0]);
			}
			
			DestroyChild(decomposedStackPanel);
			decomposedStackPanel = null;
		}
		else
		{
			// Might be kinda hacky, but we've lost the decomposed stack panel - so destroy everything!
			for (int i = 0; i < transform.childCount; ++i)
			{
				Transform child = transform.GetChild(i);
				GameObject.Destroy(child.gameObject);
			}
		}
	}

	#endregion

	#endregion
}
