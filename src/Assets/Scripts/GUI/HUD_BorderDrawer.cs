/*
 * Builds a nine-slice frame mesh from an atlas sprite. The frame is a rectangle centred on outer's
 * position with a band of width border inside it. Its corner cells use the sprite's border UVs,
 * and the edge and middle cells stretch. Awake adds the MeshFilter and MeshRenderer and builds
 * once, and setting AtlasSprite flags a rebuild that Update runs on the next frame. The instance
 * BuildMesh copies the serialized fields into a DataIN and calls the public overload, which fills
 * a DataOUT with 16 vertices, colours, UVs and triangle indices; it then copies those lists into
 * the mesh and picks a material.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class HUD_BorderDrawer : MonoBehaviour
{
    /// <summary>
    /// Output of the public BuildMesh. A null list is created there and an existing list is
    /// appended to, so the triangle indices 0–15 match the vertices only when every list starts
    /// empty or null.
    /// </summary>
    public sealed class DataOUT
    {
        public List<Vector3> meshVertices;
        public List<Color> meshColours;
        public List<Vector2> meshUVs;
        public List<int> meshTriangles;
    }

    /// <summary>
    /// Input to the public BuildMesh. outer is read as a centre point plus width and height, and
    /// border is the inset in the same units. atlas must be set, because BuildMesh reads from it
    /// before any check.
    /// </summary>
    public sealed class DataIN
    {
        public Rect outer;
        public float border;
        public bool fill;
        public Color colour;

        public UIAtlas atlas;
        public string atlasSprite;
    }

    public UIAtlas   uiAtlas;
    public string    atlasSprite;
    public Rect      outer;
    public float     border;
    public Material  overrideMaterialSD;
    public Material  overrideMaterialHD;

    //Private members
    private MeshFilter    meshFilter;
    private MeshRenderer  meshRenderer;
    private bool          rebuildMesh;                 //use this to rebuild the mesh next Update
    /// <summary>
    /// Four quads over the vertex layout built in BuildMesh: a full-width bottom strip (0,1,2,3), a
    /// full-width top strip (4,5,6,7), and left and right strips running between inner_bottom and
    /// inner_top.
    /// </summary>
    private static int[] meshBorderTriangles        = { 0, 1, 2, 3, 2, 1,
                                                        4, 5, 6, 7, 6, 5,
                                                        2, 8, 4, 9, 4, 8,
                                                       10, 3, 11, 5, 11, 3};
    /// <summary>
    /// Eight quads of two triangles each, covering the eight outer cells of the nine-slice: three
    /// along the bottom, one on each side and three along the top. The centre cell (8,10,9,11) is
    /// not in this table and is appended only when fill is set.
    /// </summary>
    private static int[] meshFilledTriangles        = { 0, 12, 2, 8,  2, 12,
                                                       12, 13, 8, 10, 8, 13,
                                                       13, 1, 10,  3, 10, 1,
                                                        2,  8,  4,  9,  4,  8,
                                                       10,  3,  11,  5, 11,  3,
                                                        4,  9,  6, 14,  6,  9,
                                                        9, 11, 14, 15, 14, 11,
                                                       11,  5, 15,  7, 15,  5};
    
    
    
    /// <summary>
    /// Accesses and sets the atlasSprite field.
    /// </summary>
    public string AtlasSprite
    {
        get { return this.atlasSprite; }

        // Setting this only flags the rebuild, and the mesh changes on the next Update, so several
        // sets in one frame cost one build. Changing the other public fields does not flag a
        // rebuild.
        set { this.atlasSprite = value; this.rebuildMesh = true; }
    }


    private void Awake()
    {
        // The mesh must exist before BuildMesh writes its arrays through meshFilter.mesh.
        meshFilter = gameObject.AddComponent<MeshFilter>() as MeshFilter;
        Mesh m = new Mesh();
        meshFilter.mesh = m;

        meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
        meshRenderer.enabled = true;
        // Builds from the serialized inspector values. If the sprite is not found, the mesh stays
        // empty.
        BuildMesh();
    }

    void BuildMesh()
    {
        // A fresh DataOUT on every build keeps the lists empty at the start, so the 0–15 triangle
        // indices match the vertices.
        DataIN borderDataIN = new DataIN();
        DataOUT borderDataOUT = new DataOUT();

        borderDataIN.atlas = uiAtlas;
        borderDataIN.atlasSprite = atlasSprite;
        borderDataIN.border = border;
        borderDataIN.colour = Color.white;
        borderDataIN.outer = outer;
        // Colour is always white and fill is always on here; only callers of the public overload
        // can choose them.
        borderDataIN.fill = true;

        // On false (the sprite name is not in the atlas), neither the mesh nor the material is
        // touched.
        if (BuildMesh(borderDataIN, ref borderDataOUT))
        {
            // The atlas material is set first so that an override below can replace it.
            meshRenderer.material = borderDataIN.atlas.GetActiveMaterial();

            // Vertices are assigned before triangles so that Unity checks the new indices against
            // the new vertex count.
            meshFilter.mesh.vertices = borderDataOUT.meshVertices.ToArray();
            meshFilter.mesh.colors = borderDataOUT.meshColours.ToArray();
            meshFilter.mesh.uv = borderDataOUT.meshUVs.ToArray();
            meshFilter.mesh.triangles = borderDataOUT.meshTriangles.ToArray();

            // Apply special materials
            if (UIManager.Definition == UIDefinition.SD)
            {
                // The override for the current UI definition replaces the atlas material only when
                // it is assigned; otherwise the atlas material stays.
                if (overrideMaterialSD != null)
                {
                    meshRenderer.material = overrideMaterialSD;
                }
            }
            else if (UIManager.Definition == UIDefinition.HD)
            {
                if (overrideMaterialHD != null)
                {
                    meshRenderer.material = overrideMaterialHD;
                }
            }
        }
    }

    void Start()
    {

    }

    void Update()
    {
        // Rebuilds at most once per frame, however many times AtlasSprite was set.
        if (this.rebuildMesh)
        {
            //rebuild our mesh next update
            this.rebuildMesh = false;
            BuildMesh();
        }
    }

    


    /// <summary>
    /// Returns false without touching dataOUT when the atlas has no UVs or no info for the sprite
    /// name. Otherwise it appends 16 vertices, 16 colours, 16 UVs and 48 indices (54 with fill) and
    /// returns true. Vertex positions come from the outer rectangle and border, UVs from the
    /// sprite's cropped edges and border insets, and UV i belongs to vertex i.
    /// </summary>
    public bool BuildMesh(DataIN dataIN, ref DataOUT dataOUT)
    {
        UIAtlas.SpriteInfo  spriteInfo = dataIN.atlas.GetNamedSpriteInfo(dataIN.atlasSprite);
        UIAtlas.SpriteUVs   spriteUVs = dataIN.atlas.GetNamedSpriteUVs(dataIN.atlasSprite);

        // Check to make sure this exists before processing it
        if (!((spriteUVs != null) && (spriteInfo != null)))
        {
	        return false;
        }


        // Create storage for output
        if (dataOUT.meshVertices == null)
        {
            // These capacities cover the 16 entries per list, and up to 54 indices, that this
            // method adds.
            dataOUT.meshVertices = new List<Vector3>(8 * 3);
        }
        if (dataOUT.meshColours == null)
        {
            dataOUT.meshColours = new List<Color>(8 * 3);
        }
        if (dataOUT.meshUVs == null)
        {
            dataOUT.meshUVs = new List<Vector2>(8 * 3);
        }
        if (dataOUT.meshTriangles == null)
        {
            dataOUT.meshTriangles = new List<int>(72);
        }

        // outer.x and outer.y are the centre. For example, outer (0,0,100,50) with border 10 gives
        // outer edges -50..50 and -25..25 and inner edges -40..40 and -15..15.
        float outer_left  = dataIN.outer.x - (dataIN.outer.width * 0.5f);
        float outer_right  = dataIN.outer.x + (dataIN.outer.width * 0.5f);
        float outer_bottom = dataIN.outer.y - (dataIN.outer.height * 0.5f);
        float outer_top = dataIN.outer.y + (dataIN.outer.height * 0.5f);
        float inner_left   = outer_left + dataIN.border;
        float inner_right  = outer_right - dataIN.border;
        float inner_bottom = outer_bottom + dataIN.border;
        float inner_top    = outer_top - dataIN.border;

        //UV coordinated
        float spriteOrigTextureWidth = spriteUVs.width;
        float spriteOrigTextureHeight = spriteUVs.height;
        float spriteCroppedTextureLeft = spriteUVs.left;
        float spriteCroppedTextureTop = spriteUVs.top;
        float spriteCroppedTextureRight = spriteUVs.right;
        float spriteCroppedTextureBottom = spriteUVs.bottom;

        // The inner UV lines sit inward from the cropped edges by the sprite's border values
        // scaled by its UV width or height. For example, left 0.1, borderLeft 0.25 and width 0.2
        // give 0.1 + 0.05 = 0.15.
        float border_info_texture_left = spriteCroppedTextureLeft + (spriteInfo.borderLeft * spriteOrigTextureWidth);
        float border_info_texture_top = spriteCroppedTextureTop + (spriteInfo.borderTop * spriteOrigTextureHeight);
        float border_info_texture_right = spriteCroppedTextureRight - (spriteInfo.borderRight * spriteOrigTextureWidth);
        float border_info_texture_bottom = spriteCroppedTextureBottom - (spriteInfo.borderBottom * spriteOrigTextureHeight);



        //	vertices/UVs for mesh
        dataOUT.meshVertices.Add(new Vector3(outer_left, outer_bottom, 0.0f));
        // Vertices 0 to 7 run up the outer left and right columns at outer_bottom, inner_bottom,
        // inner_top and outer_top; 8 to 11 are the four inner corners; 12 to 15 are inner_left and
        // inner_right on the outer bottom and top edges. The triangle tables rely on this order.
        dataOUT.meshVertices.Add(new Vector3(outer_right, outer_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(outer_left, inner_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(outer_right, inner_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(outer_left, inner_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(outer_right, inner_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(outer_left, outer_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(outer_right, outer_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_left, inner_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_left, inner_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_right, inner_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_right, inner_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_left, outer_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_right, outer_bottom, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_left, outer_top, 0.0f));
        dataOUT.meshVertices.Add(new Vector3(inner_right, outer_top, 0.0f));

        // One colour per vertex, matching the 16 vertices above.
        for (int vertIdx = 0; vertIdx < 16; ++vertIdx)
        {
            dataOUT.meshColours.Add(dataIN.colour);
        }

        //we need to flip the tex cord top to bottom
        spriteCroppedTextureTop = 1 - spriteCroppedTextureTop;
        border_info_texture_top = 1 - border_info_texture_top;
        border_info_texture_bottom = 1 - border_info_texture_bottom;
        spriteCroppedTextureBottom = 1 - spriteCroppedTextureBottom;
        //New top is old bottom
        //new bottom is old top
        float temp = spriteCroppedTextureTop;
        // This reads the incoming v values as measured from the top. Top 0.2 and bottom 0.4 first
        // become 0.8 and 0.6, then the swap leaves Top = 0.6 and Bottom = 0.8. So the variables
        // named Top hold the lower v, and the mesh's bottom row (vertices 0 and 1) samples the
        // sprite's bottom edge.
        float temp2 = border_info_texture_top;
        float temp3 = border_info_texture_bottom;
        float temp4 = spriteCroppedTextureBottom;
        
        spriteCroppedTextureTop = temp4;
        border_info_texture_top = temp3;
        border_info_texture_bottom = temp2;
        spriteCroppedTextureBottom = temp;

        // UV i pairs with vertex i, so this order must follow the vertex order above. For example,
        // vertex 8 (inner_left, inner_bottom) gets the border-left u and the swapped border top,
        // which is the lower inner v.
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureLeft, spriteCroppedTextureTop));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureRight, spriteCroppedTextureTop));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureLeft, border_info_texture_top));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureRight, border_info_texture_top));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureLeft, border_info_texture_bottom));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureRight, border_info_texture_bottom));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureLeft, spriteCroppedTextureBottom));
        dataOUT.meshUVs.Add(new Vector2(spriteCroppedTextureRight, spriteCroppedTextureBottom));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_left, border_info_texture_top));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_left, border_info_texture_bottom));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_right, border_info_texture_top));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_right, border_info_texture_bottom));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_left, spriteCroppedTextureTop));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_right, spriteCroppedTextureTop));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_left, spriteCroppedTextureBottom));
        dataOUT.meshUVs.Add(new Vector2(border_info_texture_right, spriteCroppedTextureBottom));
        

        // Triangles for mesh
        if (dataIN.fill)
        {
            //for filled we want to also draw the middle
            List<int> meshFilledPlusBorderTriangles = new List<int>(meshFilledTriangles);
            
            meshFilledPlusBorderTriangles.Add(8); //inner_left, inner_bottom
            meshFilledPlusBorderTriangles.Add(10); //inner_right, inner_bottom
            meshFilledPlusBorderTriangles.Add(9); //inner_left, inner_top
            meshFilledPlusBorderTriangles.Add(11); //inner_right, inner_top
            meshFilledPlusBorderTriangles.Add(9); //inner_Left, inner_top
            meshFilledPlusBorderTriangles.Add(10); //inner_right, inner_bottom

            dataOUT.meshTriangles.AddRange(meshFilledPlusBorderTriangles);
        }
        else
        {
            // Without fill, only the eight outer cells are drawn, leaving the middle cell empty.
            dataOUT.meshTriangles.AddRange(meshFilledTriangles);

        }
        

        return true;
    }

}
