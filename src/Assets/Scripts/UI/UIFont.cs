/*
 * Describes one font at SD and HD definitions and measures characters for text layout. For a
 * bitmap font, ProcessFontInfo parses an info text of common, char and kerning lines into
 * fontInfoSD or fontInfoHD; Init later loads its texture and material and calls
 * RebuildDictionaries to rebuild the lookup maps from the stored arrays. For a dynamic font, Init
 * wraps the font asset's texture in a new material, and RebuildDictionaries converts the engine's
 * glyph data instead; a texture rebuild re-runs Init and broadcasts FontChanged. The width and
 * lookup methods read the fontInfo chosen by the last Init, so Init must come first.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public sealed class UIFont
{
	/// <summary>
	/// Character for this character in the font. Includes all the needed info to render it.
	/// </summary>
	[System.Serializable]
	public class CharInformation
	{
		/// <summary>
		/// The value -1 marks a char line with no id, and such entries are never added to
		/// characterMap.
		/// </summary>
		public int charID = -1;
		public int uvX;
		public int uvY;
		/// <summary>
		/// uvW, uvH and flipped are filled only for dynamic fonts, from the engine's glyph data,
		/// and they are not serialized.
		/// </summary>
		[System.NonSerialized] public short uvW;
		[System.NonSerialized] public short uvH;
		public int w;
		public int h;
		public int offsetX;
		public int offsetY;
		public int advanceX;
		[System.NonSerialized] public bool flipped = false;
		
		/// <summary>
		/// These are parallel lists: kerningValues[i] is the adjustment when character
		/// kerningKeys[i] follows this one, and RebuildDictionaries turns them into kerningInfo.
		/// </summary>
		public List<int> kerningKeys;
		public List<int> kerningValues;
		[HideInInspector] public Dictionary<char, int> kerningInfo;

	}
	
	/// <summary>
	/// Helper class to keep all the information about the font in one place.
	/// </summary>
	[System.Serializable]
	public sealed class FontInformation
	{
		// Maximum distance to where we begin and end.
		public float maxNumericWidth = 0.0f;
		/// <summary>
		/// This is the largest advanceX of any character; CharacterWidth returns it for every
		/// mapped character under ForcedProportional.
		/// </summary>
		public float maxCharacterWidth = 0.0f;
		public float lineHeight = 32;
		/// <summary>
		/// scaleW and scaleH hold the texture size, taken from the common line or from the dynamic
		/// font's texture.
		/// </summary>
		public float scaleW = 1;
		public float scaleH = 1;
		
		// Information for all characters contained in this font.
		public CharInformation[] characterInfo = new CharInformation[0];
		
		// Dictionary for quick character lookup.
		[HideInInspector] public Dictionary<char, CharInformation> characterMap = new Dictionary<char, CharInformation>();
		// Continually built requested characters for dynamic fonts
		[HideInInspector] public System.Text.StringBuilder requestString = new System.Text.StringBuilder();
	}
	
	/// <summary>
	/// Native uses each character's own advance plus kerning; the forced modes substitute
	/// maxCharacterWidth, or maxNumericWidth for digits only.
	/// </summary>
	public enum FontSpacing
	{
		Native,
		ForcedProportional,
		ForcedProportionalNumericOnly,
		NonMonospace = Native
	}
	
	
	[SerializeField] string name = string.Empty;
	[SerializeField] bool fixedWidthDigits = false;
	
	[SerializeField] bool dynamicFont = false;
	[SerializeField] Font dynamicFontAsset = null;
	/// <summary>
	/// This is the point size requested from the engine; ProcessFontInfo copies it into
	/// dynamicFontSize for the chosen definition.
	/// </summary>
	[SerializeField] int dynamicFontSizeSD = 16;
	[SerializeField] int dynamicFontSizeHD = 32;
	int dynamicFontSize = 0;
	
	[SerializeField] string imageResourceSD = string.Empty;
	[SerializeField] string infoResourceSD = string.Empty;
	[SerializeField] string materialResourceSD = string.Empty;
	[SerializeField] int spacingAdjustXSD = 0;
	[SerializeField] int spacingAdjustYSD = 0;
	/// <summary>
	/// Padding around each glyph: parsing moves x and y back by it and widens w, h and lineHeight
	/// by twice its value.
	/// </summary>
	[SerializeField] int characterBorderSD = 0;
	/// <summary>
	/// Added to each parsed glyph x and y position in the texture.
	/// </summary>
	[SerializeField] int shoeboxOffsetSD = 0;
	/// <summary>
	/// Added to lineHeight and to each glyph's yoffset; RebuildDictionaries also shifts dynamic
	/// glyphs by it.
	/// </summary>
	[SerializeField] int shoeboxYAdjustSD = 0;
	[SerializeField] FontInformation fontInfoSD = new FontInformation();
	
	[SerializeField] string imageResourceHD = string.Empty;
	[SerializeField] string infoResourceHD = string.Empty;
	[SerializeField] string materialResourceHD = string.Empty;
	[SerializeField] int spacingAdjustXHD = 0;
	[SerializeField] int spacingAdjustYHD = 0;
	[SerializeField] int characterBorderHD = 0;
	[SerializeField] int shoeboxOffsetHD = 0;
	[SerializeField] int shoeboxYAdjustHD = 0;
	[SerializeField] FontInformation fontInfoHD = new FontInformation();

	/// <summary>
	/// Points at fontInfoSD or fontInfoHD once Init has run, and is null until then.
	/// </summary>
	FontInformation fontInfo = null;
	
	UIDefinition previousDefinition = UIDefinition.Invalid;
	Material fontMaterial = null;
	Texture2D image = null;
	
	public string Name { get { return name; } }
	
	public bool FixedWidthDigits  { get { return fixedWidthDigits; } }
	public bool DynamicFont { get { return dynamicFont; }}
	public Font DynamicFontAsset { get { return dynamicFontAsset; } 
	set { SetDynamicFont(value); } }
	public int DynamicFontSize { get { return dynamicFontSize; } }
	
	public Material FontMaterial { get { return fontMaterial; } }
	public FontInformation FontInfo { get { return fontInfo; } }
	
	// Used to provide comparison for Arrays instanced in the UIStyle class.
	public bool Equals(UIFont other)
	{
		if(name == other.name)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Builds the material for the definition, picks fontInfoSD or fontInfoHD, and refills that
	/// object's lookup maps.
	/// </summary>
	public void Init(UIDefinition definition)
	{
		
		if(dynamicFont)
		{
			if(dynamicFontAsset)
			{
				// The asset's own material is only read for its texture; the font then gets a
				// separate material on the text shader.
				fontMaterial = dynamicFontAsset.material;
				image = fontMaterial.mainTexture as Texture2D;
				
				fontMaterial = new Material(Shader.Find("ZALVATIA/GUI/Text/Basic"));
				
				// The callback is set only when empty, so a callback already placed on the font
				// asset is kept.
				if(dynamicFontAsset.textureRebuildCallback == null)
				{
					dynamicFontAsset.textureRebuildCallback = TextureRebuildCallback;
				}
			}
		}
		else
		{
			LoadResources(definition);
		}
		
		// Fallback used when no material was loaded or created above.
		if(fontMaterial==null)
		{
			fontMaterial = new Material(Shader.Find("ZALVATIA/GUI/Transparent"));
		}
		
		if(fontMaterial != null)
		{
			fontMaterial.name = name;
			fontMaterial.mainTexture = image;
	
			// Force vertex colouring on for the font shader.
			List<string> fontShaderKeywords = new List<string>(fontMaterial.shaderKeywords);
			// Removing OFF before adding ON keeps both keywords from being set at once.
			fontShaderKeywords.Remove("VERTEX_COLOUR_OFF");
			fontShaderKeywords.Add("VERTEX_COLOUR_ON");
			fontMaterial.shaderKeywords = fontShaderKeywords.ToArray();
		}
		
		// Dynamic fonts reset their metrics on each Init, while bitmap fonts keep what an earlier
		// ProcessFontInfo call parsed into fontInfoSD or fontInfoHD.
		if(dynamicFont)
		ProcessFontInfo(definition, null);
		
		if(definition==UIDefinition.HD)
		{
			fontInfo = fontInfoHD;
		}
		else
		{
			fontInfo = fontInfoSD;
		}
		
		// This must follow the fontInfo choice, since it fills that object's characterMap.
		RebuildDictionaries();
		
		previousDefinition = definition;
	}
	
	/// <summary>
	/// Fills fontInfoSD or fontInfoHD for the given definition and makes it current. A dynamic font
	/// gets only line height, texture size and cleared arrays, because its glyphs come later from
	/// RebuildDictionaries; otherwise textInfo is parsed line by line, and a null textInfo leaves
	/// everything unchanged.
	/// </summary>
	public void ProcessFontInfo(UIDefinition definition, TextAsset textInfo)
	{	
		if(dynamicFont)
		{		
			FontInformation loadedFontInfo;
			int lineAdjust = 0;
			
			if(definition == UIDefinition.HD)
			{
				loadedFontInfo = fontInfoHD;
				dynamicFontSize = dynamicFontSizeHD;
				lineAdjust = spacingAdjustYHD;
			}
			else
			{
				loadedFontInfo = fontInfoSD;
				dynamicFontSize = dynamicFontSizeSD;
				lineAdjust = spacingAdjustYSD;
			}
		
			// For example, size 32 with spacingAdjustYHD 4 gives a lineHeight of 36.
			loadedFontInfo.lineHeight = dynamicFontSize + lineAdjust;
			if(dynamicFontAsset)
			{
				loadedFontInfo.scaleW = dynamicFontAsset.material.mainTexture.width;
				loadedFontInfo.scaleH = dynamicFontAsset.material.mainTexture.height;
			}
			loadedFontInfo.maxNumericWidth = 0;
			loadedFontInfo.maxCharacterWidth = 0;
			loadedFontInfo.characterInfo = new CharInformation[0];
			fontInfo = loadedFontInfo;
			
		} else if(textInfo != null)
		{		
			FontInformation loadedFontInfo;
			int horizAdjust = 0;
			int yAdjust = 0;
			int border = 0;
			int shoebox = 0;
			int yBoxAdjust = 0;
			
			if(definition == UIDefinition.HD)
			{
				loadedFontInfo = fontInfoHD;
				horizAdjust = spacingAdjustXHD;
				yAdjust = spacingAdjustYHD;
				border = characterBorderHD;
				shoebox = shoeboxOffsetHD;
				yBoxAdjust = shoeboxYAdjustHD;
			}
			else
			{
				loadedFontInfo = fontInfoSD;
				horizAdjust = spacingAdjustXSD;
				yAdjust = spacingAdjustYSD;
				border = characterBorderSD;
				shoebox = shoeboxOffsetSD;
				yBoxAdjust = shoeboxYAdjustSD;
			}
			
			// The map is cleared so that re-parsing does not keep glyphs from an earlier text.
			loadedFontInfo.characterMap.Clear();
			
			string[] pattern = new string[] { "\r\n", "\n" };
			string line = string.Empty;
			// Splitting handles both CRLF and LF line ends and drops blank lines.
			string[] lines = textInfo.text.Split(pattern, System.StringSplitOptions.RemoveEmptyEntries);
			
			int charFoundID = 0;
	        for(int i = 0; i < lines.Length; i++)
	        {
				line = lines[i];
				// Each line is a leading keyword followed by space-separated key=value tokens, and
				// the value is always taken from the part after the first '='.
				string[] lineTokens = line.Split(' ');
	            if(lineTokens.Length > 0)
				{
	                switch(lineTokens[0])
					{
						case "common":

							foreach(string commonTokenPair in lineTokens)
							{
								string[] commonTokenPairTokens = commonTokenPair.Split('=');
								
								// Only a token part equal to a known key triggers an assignment,
								// so the keyword itself and any unknown keys are ignored.
								for(int j = 0; j < commonTokenPairTokens.Length; ++j)
								{
									if(string.Equals(commonTokenPairTokens[j], "lineHeight"))
									{
										string value = commonTokenPairTokens[1].Substring(0, commonTokenPairTokens[1].Length);
										ForceLowAsciiChar(ref value);
										// For example, lineHeight=30 with yAdjust 2, yBoxAdjust 1
										// and border 1 gives 30 + 2 + 1 + 2 = 35.
										loadedFontInfo.lineHeight = float.Parse(value) + yAdjust + yBoxAdjust + (2 * border);
									}
									else if(string.Equals(commonTokenPairTokens[j], "scaleW"))
									{
										string value = commonTokenPairTokens[1].Substring(0, commonTokenPairTokens[1].Length);
										ForceLowAsciiChar(ref value);
										loadedFontInfo.scaleW = float.Parse(value);
									}
									else if(string.Equals(commonTokenPairTokens[j], "scaleH"))
									{
										string value = commonTokenPairTokens[1].Substring(0, commonTokenPairTokens[1].Length);
										ForceLowAsciiChar(ref value);
										loadedFontInfo.scaleH = float.Parse(value);
									}
	                            }
							}
							break;
						case "char":
							
							CharInformation characterInfo = new CharInformation();
							
							foreach(string charTokenPair in lineTokens)
							{
								string[] charTokenPairTokens = charTokenPair.Split('=');
								
								for(int j = 0; j < charTokenPairTokens.Length; ++j)
								{
									if(string.Equals(charTokenPairTokens[j], "id"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
										ForceLowAsciiChar(ref value);
										// The id passes through ForceLowAsciiChar, so a few
										// specific ids are stored under different codes.
										charFoundID = int.Parse(value);
										characterInfo.charID = charFoundID;
									}
									else if(string.Equals(charTokenPairTokens[j], "x"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);

										// For example, x=100 with border 2 and shoebox 1 gives a
										// uvX of 99, so the sampled rectangle includes the border.
										characterInfo.uvX = int.Parse(value) - border + shoebox;
									}
									else if(string.Equals(charTokenPairTokens[j], "y"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
		
										characterInfo.uvY = int.Parse(value) - border + shoebox;
									}
									else if(string.Equals(charTokenPairTokens[j], "width"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
										
										int parseValue = int.Parse(value);
										// Zero or negative sizes stay 0 rather than gaining the
										// border padding.
										if(parseValue > 0)
										{
											characterInfo.w = parseValue + (2 * border);
										}
										else
										{
											characterInfo.w = 0;
										}
									}
									else if(string.Equals(charTokenPairTokens[j], "height"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
										
										int parseValue = int.Parse(value);
										if(parseValue > 0)
										{
											characterInfo.h = int.Parse(value) + (2 * border);
										}
										else
										{
											characterInfo.h = 0;
										}
									}
									else if(string.Equals(charTokenPairTokens[j], "xoffset"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
										int offsetX = int.Parse(value);
										characterInfo.offsetX = offsetX;
									}
									else if(string.Equals(charTokenPairTokens[j], "yoffset"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
										// The value is clamped at 0 before half the vertical
										// spacing is added: yoffset -3 with yBoxAdjust 1 gives 0,
										// and then a yAdjust of 4 adds 2.
										int offsetY = Mathf.Max(0, int.Parse(value) + yBoxAdjust);
										
										offsetY += yAdjust / 2;
										
										characterInfo.offsetY = offsetY;
									}
									else if(string.Equals(charTokenPairTokens[j], "xadvance"))
									{
										string value = charTokenPairTokens[1].Substring(0, charTokenPairTokens[1].Length);
										// This is xadvance plus the horizontal spacing adjust,
										// e.g. 12 + 1 = 13.
										int advanceX = int.Parse(value) + horizAdjust;
										characterInfo.advanceX = advanceX;
									}
								}
							}
							// The first char line for a given id is kept; later duplicates and
							// lines with no id are dropped.
							if(characterInfo.charID != -1 && !loadedFontInfo.characterMap.ContainsKey((char)characterInfo.charID))
							{
								loadedFontInfo.characterMap.Add((char)characterInfo.charID, characterInfo);
							}							
							break;
	                    case "kerning":
							
	                        int first = -1;
	                        int second = -1;
	                        int amount = 0;
	                        foreach(string kerningTokenPair in lineTokens)
	                        {
	                            string[] kerningTokenPairTokens = kerningTokenPair.Split('=');
	                            foreach(string kerningTokenPairToken in kerningTokenPairTokens)
	                            {
	                                if(string.Equals(kerningTokenPairToken, "first"))
	                                {
	                                    string value = kerningTokenPairTokens[1].Substring(0, kerningTokenPairTokens[1].Length);
	                                    first = int.Parse(value);
	                                }
	                                else if(string.Equals(kerningTokenPairToken, "second"))
	                                {
	                                    string value = kerningTokenPairTokens[1].Substring(0, kerningTokenPairTokens[1].Length);
	                                    second = int.Parse(value);
	                                }
	                                else if(string.Equals(kerningTokenPairToken, "amount"))
	                                {
	                                    string value = kerningTokenPairTokens[1].Substring(0, kerningTokenPairTokens[1].Length);
	                                    amount = int.Parse(value);
	                                }
	                            }
	                        }
		
							CharInformation ci;
	                        // A pair is attached only when its first character is already in the
	                        // map, so kerning lines must follow the char lines they refer to.
	                        if(first != -1 && second != -1 && loadedFontInfo.characterMap.TryGetValue((char)first, out ci))
							{
								if(ci.kerningKeys == null)
								{
									ci.kerningKeys = new List<int>();
									ci.kerningValues = new List<int>();
								}
								
								ci.kerningKeys.Add(second);
								ci.kerningValues.Add(amount);
							}
	           				
							break;
	                }
	            }
	        }
			
			// Gives every digit the widest digit advance and centres its glyph within it: a
			// maxNumWidth of 20 and w of 14 with border 1 gives offsetX (20 - 12) / 2 = 4.
			if(fixedWidthDigits)
			{
				int maxNumWidth = 0;
				foreach(CharInformation value in loadedFontInfo.characterMap.Values)
				{
					if(char.IsDigit((char)value.charID) && value.advanceX > maxNumWidth)
					maxNumWidth = value.advanceX;
				}
				foreach(CharInformation value in loadedFontInfo.characterMap.Values)
				{
					if(char.IsDigit((char)value.charID))
					{
						if(value.w > 0)
						value.offsetX = (maxNumWidth - (value.w - (2*border)))/2;
						value.advanceX = maxNumWidth;
					}
				}
			}
			
			// This runs after the digit pass, so the maxima see the widened advances; they start
			// from the values already stored, not from zero.
			foreach(CharInformation value in loadedFontInfo.characterMap.Values)
			{
				if(char.IsDigit((char)value.charID) && value.advanceX > loadedFontInfo.maxNumericWidth)
				{
					loadedFontInfo.maxNumericWidth = value.advanceX;
				}
				if(value.advanceX > loadedFontInfo.maxCharacterWidth)
				{
					loadedFontInfo.maxCharacterWidth = value.advanceX;
				}
			}
			
			// The map's values become the serialized array that RebuildDictionaries reads back.
			loadedFontInfo.characterInfo = loadedFontInfo.characterMap.Values.ToArray();
			
			fontInfo = loadedFontInfo;
		}
	}
	
	/// <summary>
	/// Asks the engine to add the accumulated requestString glyphs at dynamicFontSize, then reloads
	/// the map from the font's characterInfo; without a font asset it does nothing.
	/// </summary>
	public void RequestCharactersInTexture()
	{
		if(dynamicFontAsset)
		{
			dynamicFontAsset.RequestCharactersInTexture(FontInfo.requestString.ToString(), dynamicFontSize);
			RebuildDictionaries();		
		}
	}

	/// <summary>
	/// Also installed as the font asset's textureRebuildCallback; it re-initialises for the current
	/// UIManager definition and tells listeners that the glyph data changed.
	/// </summary>
	void TextureRebuildCallback()
	{
		Init(UIManager.Definition);
		EventManager.BroadcastEvent("FontChanged");
	}


	/// <summary>
	/// Refills characterMap of the current fontInfo, clearing it first, so entries added through
	/// SetCharacterInformation do not survive.
	/// </summary>
	void RebuildDictionaries()
	{
		fontInfo.characterMap.Clear();
		if(dynamicFont)
		{
			if(dynamicFontAsset)
			{
				CharacterInfo[] chars = dynamicFontAsset.characterInfo;
				float w = dynamicFontAsset.material.mainTexture.width;
				float h = dynamicFontAsset.material.mainTexture.height;
				
				float yoffsetmin = Mathf.Infinity;
				float yoffsetmax = Mathf.NegativeInfinity;
				
				int horizAdjust = 0;
				int yAdjust = 0;
				int yBoxAdjust = 0;
				
				// The spacing values follow UIManager.Definition rather than a parameter.
				if(UIManager.Definition == UIDefinition.HD)
				{
					horizAdjust = spacingAdjustXHD;
					yAdjust = spacingAdjustYHD;
					yBoxAdjust = shoeboxYAdjustHD;
				}
				else
				{
					horizAdjust = spacingAdjustXSD;
					yAdjust = spacingAdjustYSD;
					yBoxAdjust = shoeboxYAdjustSD;
				}
		
				for(int cur = 0; cur < chars.Length; cur++)
				{
					CharInformation newInfo = new CharInformation();
					
					newInfo.charID = chars[cur].index;
					newInfo.advanceX = (int)(chars[cur].width) + horizAdjust;
					newInfo.uvX = (int)(chars[cur].uv.x * w);
					// Converts normalized UVs to texture pixels with y measured from the top; uvH
					// and h are negated to the same downward sense.
					newInfo.uvY = (int)((1f-chars[cur].uv.y) * h);
					newInfo.uvW = (short)(chars[cur].uv.width * w);
					newInfo.uvH = (short)(-(chars[cur].uv.height * h));
					newInfo.w = (int)chars[cur].vert.width;
					newInfo.h = -(int)chars[cur].vert.height;
					newInfo.offsetX = (int)chars[cur].vert.x;
					newInfo.offsetY = -(int)chars[cur].vert.y;
					newInfo.flipped = chars[cur].flipped;

					// Tracks the vertical extent of all glyphs to derive the line height and a
					// common shift for them.
					yoffsetmin = Mathf.Min(yoffsetmin, newInfo.offsetY);
					yoffsetmax = Mathf.Max(yoffsetmax, newInfo.offsetY + newInfo.h); 
					
					
					if(!fontInfo.characterMap.ContainsKey((char)newInfo.charID))
					fontInfo.characterMap.Add((char)newInfo.charID, newInfo);
				}
				
				// Line height only grows: offsets spanning -12 to 20 give 32, which replaces a
				// lineHeight of 28 as 32 + yAdjust + yBoxAdjust. With no glyphs the span is
				// negative infinity and nothing changes.
				if(yoffsetmax - yoffsetmin > fontInfo.lineHeight)
				{
					fontInfo.lineHeight = yoffsetmax - yoffsetmin + yAdjust + yBoxAdjust;
				}
				
		 		// Shifts every glyph so the highest top lands at yBoxAdjust: with a yoffsetmin of
		 		// -12 and yBoxAdjust 2, offsetY -12 becomes 2 and -5 becomes 9.
		 		foreach(KeyValuePair<char, CharInformation> entry in fontInfo.characterMap) 
	 			entry.Value.offsetY -= ((int)yoffsetmin - yBoxAdjust);

			}
		}
		else
		{
			// For a bitmap font, the map and the kerning dictionaries are rebuilt from the
			// serialized characterInfo array and kerning lists.
			for(int i = 0; i < fontInfo.characterInfo.Length; ++i)
			{
				CharInformation ci = fontInfo.characterInfo[i];
				
				// The first entry wins on a repeated id.
				if(!fontInfo.characterMap.ContainsKey((char)ci.charID))
				fontInfo.characterMap.Add((char)ci.charID, ci);
				
	            if(ci.kerningKeys != null && ci.kerningKeys.Count > 0)
	            {
	                if(ci.kerningInfo == null)
	                ci.kerningInfo = new Dictionary<char, int>();
	                else
	                ci.kerningInfo.Clear();
					
	                for(int j = 0; j < ci.kerningKeys.Count; ++j)
	                {
	                    // A repeated kerning partner makes Add throw and is skipped, so the first
	                    // amount is kept.
	                    try
	                    {
	                        ci.kerningInfo.Add((char)ci.kerningKeys[j], ci.kerningValues[j]);
	                    }
	                    catch {}
	                }
	            }	
			}	
		}
	}
	
	/// <summary>
	/// Rewrites a value equal to one of six fixed numeric strings to its paired replacement number;
	/// any other value passes through unchanged.
	/// </summary>
	void ForceLowAsciiChar(ref string character)
	{
		if(character == "8211")
			character = "150"; 
		else if(character == "8212")
			character = "151";
		else if(character == "8216")
			character = "145";
		else if(character == "8217")
			character = "146";
		else if(character == "8220")
			character = "147";
		else if(character == "8221")
			character = "148";
	}
	
	static char[] invalidStringChars = {'‘', '’', '“', '”'};
	
	/// <summary>
	/// Replaces each of the four curly quotes with its straight form in the caller's string,
	/// keeping the length and all other characters. A string containing none is left as it is
	/// without allocating.
	/// </summary>
	public static void ValidateString(ref string text)
	{
		// should we bother?
		if(text.IndexOfAny(invalidStringChars) < 0)
		{
			return;
		}
		
		// Didn't fault early so need to do some work.  Stepping through
		// char by char and building a new string with the bad chars flipped.
		char[] replaced = new char[text.Length];
		
		for(int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			switch(c)
			{
				case '‘':	// curly quote, 'left'
					replaced[i] = '\'';
					break;
				case '’':  // curly quote, 'right'
					replaced[i] = '\'';
					break;
				case '“':  // curly quotes, "left".
					replaced[i] = '"';
					break;
				case '”':	// curly quotes, "right"
					replaced[i] = '"';
					break;
				default:
					replaced[i] = c;
					break;
			}
		
		}
		
		// reconstruct, with charity
		text = new string(replaced);
	}
	
	
	/// <summary>
	/// Loads the texture and material for the definition, and any definition other than SD uses the
	/// HD paths. The material is instanced with new Material, so the edits made in Init apply to
	/// that new instance.
	/// </summary>
	void LoadResources(UIDefinition definition)
	{		
		Texture2D loadedTexture;
		Material loadedMaterial;
		
		if(definition == UIDefinition.SD)
		{
			loadedTexture = Resources.Load(GetResourceName(imageResourceSD), typeof(Texture2D)) as Texture2D;
			loadedMaterial = Resources.Load(GetResourceName(materialResourceSD), typeof(Material)) as Material;
		}
		else
		{
			loadedTexture = Resources.Load(GetResourceName(imageResourceHD), typeof(Texture2D)) as Texture2D;
			loadedMaterial = Resources.Load(GetResourceName(materialResourceHD), typeof(Material)) as Material;
		}

		image = loadedTexture;
	
		if(loadedMaterial != null)
		{
			fontMaterial = new Material(loadedMaterial);
		}
	}
	
	/// <summary>
	/// Turns an asset path into a Resources.Load name: for "Assets/Resources/Big.png" it finds
	/// "resources/" at 7, takes "Big.png" from index 17 and drops the extension to give "Big". A
	/// path with no resources folder gives an empty string.
	/// </summary>
	string GetResourceName(string name)
	{	
		int idx = name.IndexOf("resources/", System.StringComparison.OrdinalIgnoreCase);
		if(idx != -1)
		{
			return Path.GetFileNameWithoutExtension(name.Substring(idx + "resources".Length + 1));
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Returns 0 for a character that is not in the map. Otherwise the width is the forced maximum
	/// for the spacing mode, or the character's advance plus any kerning from the previous
	/// character, e.g. an advance of 12 with kerning -1 gives 11.
	/// </summary>
	public float CharacterWidth(char character, char previousCharacter, FontSpacing fontSpacing, bool lineStart)
	{
		float width = 0f;
		CharInformation value;
		if(fontInfo.characterMap.TryGetValue(character, out value))
		{
			if(fontSpacing == FontSpacing.ForcedProportional)
			{
				width = fontInfo.maxCharacterWidth;
			}
			else if(fontSpacing == FontSpacing.ForcedProportionalNumericOnly && char.IsDigit(character))
			{
				width = fontInfo.maxNumericWidth;
			}
			else
			{
				int kerning;
				
				// Check kerning info to apply to the width.
				CharInformation valuePrevious;
				// A null character means there is no previous character; kerning is looked up on
				// the previous glyph, keyed by this one.
				if(previousCharacter != '\0' && fontInfo.characterMap.TryGetValue(previousCharacter, out valuePrevious)
				   && valuePrevious.kerningInfo != null && valuePrevious.kerningInfo.TryGetValue(character, out kerning))
				{
					width += kerning;
				}
				
				width += (float)fontInfo.characterMap[character].advanceX;
			}
			
			if(lineStart)
			{
				// At the start of a line the glyph's full width replaces its advance: a w of 14
				// and advanceX of 12 add 2.
				width += value.w - value.advanceX;
			}
		}
		return width;
	}
	
	public bool GetCharacterInformation(char character, out CharInformation characterInfo)
	{
		return fontInfo.characterMap.TryGetValue(character, out characterInfo);
	}
	
	public void SetCharacterInformation(CharInformation characterInfo)
	{
		// Dictionary.Add throws if the id is already mapped.
		fontInfo.characterMap.Add((char)characterInfo.charID, characterInfo);
	}
	
	/// <summary>
	/// Acts only on a dynamic font given a non-null font. The reset empties requestString of the
	/// current fontInfo, so Init must already have run; the font is then re-initialised through
	/// TextureRebuildCallback.
	/// </summary>
	public void SetDynamicFont(Font font, bool reset = true)
	{
		if(font != null)
		{
			if(dynamicFont)
			{
				dynamicFontAsset = font;
				if(reset)
				{
					fontInfo.requestString.Length = 0;
				}
				TextureRebuildCallback();
 			}
		}
	}
}
