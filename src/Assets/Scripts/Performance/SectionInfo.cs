/*
 * Bakes a coarse grid of light-probe samples over a section's combined renderer bounds and reads
 * lighting back out of it. GenerateLightCellData must run first: it fills the bounds, the cell
 * sizes and lightCellGrid, which the lookup methods read. A caller converts a world position with
 * PositionInSectionInfoSpace, then passes the result to GetInterpolatedLightCell for blended
 * spherical-harmonic coefficients or to GetCellColour for a colour in a given direction.
 */
using UnityEngine;

public class SectionInfo : MonoBehaviour
{
    public bool constantUpdate;

    [HideInInspector]
    public Bounds worldBounds;
    [HideInInspector]
    public Vector3 minPos;
    [HideInInspector]
    public Vector3 maxPos;

    /// <summary>
    /// Cell counts along world X and Z; their product is the grid length, and the bounds' width
    /// divided by each gives the cell sizes.
    /// </summary>
    public int lightCellsX = 5;
    public int lightCellsZ = 5;
    /// <summary>
    /// Used as an absolute world Y for every sample, not as an offset from the bounds or the
    /// transform.
    /// </summary>
    public float sampleHeight = 2f;

    [HideInInspector]
    public float lightCellsXSize;
    [HideInInspector]
    public float lightCellsZSize;

    [HideInInspector]
    public LightCellCoefficients[] lightCellGrid;

    float[] coefficients1;
    float[] coefficients2;

    void Awake ()
    {
        coefficients1 = new float[27];
        coefficients2 = new float[27];
    }

    /// <summary>
    /// Walks every descendant depth-first, so renderers nested at any depth widen worldBounds.
    /// </summary>
    void AddChildrenToBounds (Transform child)
    {
        foreach (Transform trans in child)
        {
            Renderer rend = trans.GetComponent<Renderer>();
            if (rend)
            {
                worldBounds.Encapsulate(rend.bounds.min);
                worldBounds.Encapsulate(rend.bounds.max);
            }
            
            AddChildrenToBounds(trans);
        }
    }
    
    public void GenerateLightCellData ()
    {
        Renderer rend = GetComponent<Renderer>();
        
        // The renderer's own bounds seed worldBounds so Encapsulate grows from real geometry
        // rather than from an empty box at the origin.
        if (rend)
            worldBounds = rend.bounds;
        else
            worldBounds = GetComponentInChildren<Renderer>().bounds;
         
        //check for mesh renders on children 
        AddChildrenToBounds(transform);

        // Stored relative to the transform so PositionInSectionInfoSpace still lines up if the
        // section moves after baking.
        minPos = worldBounds.min - transform.position;
        maxPos = worldBounds.max - transform.position;
        
        //The width of a cell in the grid
        lightCellsXSize = (worldBounds.max.x - worldBounds.min.x) / lightCellsX;
        lightCellsZSize = (worldBounds.max.z - worldBounds.min.z) / lightCellsZ;
        
        LightProbes lightProbes = LightmapSettings.lightProbes;

        if (lightProbes != null)
        {
            LightCellMesh[] cellMeshes = GetComponentsInChildren<LightCellMesh>(true);
            //Generate the grid for sampling lighting
            Vector3 pos = Vector3.zero;
            
            // An existing grid of the right length is reused, and its entries keep their arrays
            // and are overwritten in place.
            if (lightCellGrid != null)
            {
                if (lightCellGrid.Length != lightCellsX *lightCellsZ)
                {
                    lightCellGrid = new LightCellCoefficients[lightCellsX * lightCellsZ];  
                }
            }
            else
                lightCellGrid = new LightCellCoefficients[lightCellsX * lightCellsZ];
            
            for (int i = 0; i < lightCellsX; i++)
            {
                for (int j = 0; j < lightCellsZ; j++)
                {
                    if (lightCellGrid[j*lightCellsX+i] == null)
                    {
                        lightCellGrid[j*lightCellsX+i] = new LightCellCoefficients();
                        lightCellGrid[j*lightCellsX+i].coefficients = new float[27];
                    }
                    
                    // Samples sit at each cell's minimum corner: with width 2 they land at X = 0,
                    // 2, 4, 6, 8, so the bounds' max edge is never sampled.
                    pos.x = worldBounds.min.x + i * lightCellsXSize;
                    pos.y = sampleHeight;
                    pos.z = worldBounds.min.z + j * lightCellsZSize;
                    
                    lightProbes.GetInterpolatedLightProbe (pos, null, lightCellGrid[j*lightCellsX+i].coefficients);
                }
            }
        }
    }
    
    //Transform pos from camera space into section space
    public Vector3 PositionInSectionInfoSpace (Vector3 pos)
    {
        // Subtracting the transform and minPos gives an offset from the baked bounds' minimum
        // corner, which the grid lookups expect.
        float posX = pos.x - transform.position.x - minPos.x;
        float posY = pos.y - transform.position.y - minPos.y;
        float posZ = pos.z - transform.position.z - minPos.z;
        
        return new Vector3(posX, posY, posZ);
    }
    
    public void GetInterpolatedLightCell (Vector3 localPosition, ref float[] coefficients)
    {
        // Example: local X = 5 with cell width 2 gives 2.5, so cell 2 is blended half-and-half
        // with cell 3.
        float xCoordFloat = localPosition.x / lightCellsXSize;
        float zCoordFloat = localPosition.z / lightCellsZSize;
       
        int xCoordInt = (int)Mathf.Floor(xCoordFloat);
        int zCoordInt = (int)Mathf.Floor(zCoordFloat);
        
        float interpX = xCoordFloat - xCoordInt;
        float interpZ = zCoordFloat - zCoordInt;
        
        // In the last column the neighbour clamps to the same cell, so the blend returns that cell
        // unchanged.
        int xConjunct = xCoordInt + 1;
        
        if (xConjunct >= lightCellsX)
            xConjunct = lightCellsX-1;
        
        // Only X is blended; Z just selects the row by flooring.
        int index1 = zCoordInt * lightCellsX + xCoordInt;
        int index2 = zCoordInt * lightCellsX + xConjunct;
        
        coefficients1 = lightCellGrid[index1].coefficients;
        coefficients2 = lightCellGrid[index2].coefficients;
        
        // The caller's array must hold at least 27 floats; it is written in place.
        for (int i=0; i<27; i++)
        {
            coefficients[i] = (1f - interpX) * coefficients1[i] + interpX * coefficients2[i];
        }
    }
    
    public Color GetCellColour  (Vector3 localPosition, Vector3 sampleDirection, bool interpolate)
    {
        Color col = Color.red;
            
        Vector4[] c1 = new Vector4[3];
        Vector4[] c2 = new Vector4[3];
        Vector4 c3 = new Vector4();
            
        float xCoordFloat = localPosition.x / lightCellsXSize;
        float zCoordFloat = localPosition.z / lightCellsZSize;
           
        int xCoordInt = (int)Mathf.Floor(xCoordFloat);
        int zCoordInt = (int)Mathf.Floor(zCoordFloat);
        
        // Uses the single cell containing the position, with no blending between cells.
        int index = zCoordInt * lightCellsX + xCoordInt;
        
        float[] coefficients = lightCellGrid[index].coefficients;
        float vx, vy, vz, vw;
        
        // Coefficients are read as basis * 3 + channel; this pass packs the three linear terms and
        // the constant term for channel i.
        for(int i = 0; i < 3; ++i)
        {
            vx = coefficients[9 + i];
            vy = coefficients[3 + i];
            vz = coefficients[6 + i];
            
            c1[i].x = -0.488603f * vx * 0.6666667f;
            c1[i].y = -0.488603f * vy * 0.6666667f;
            c1[i].z = 0.488603f * vz * 0.6666667f;
            c1[i].w = 0.2820948f * coefficients[0 + i] - 0.07884789f * coefficients[18 + i];
        }
        
        // The next four quadratic terms, paired with dirB's products of direction components.
        for(int i = 0; i < 3; ++i)
        {
            vx = coefficients[12 + i];
            vy = coefficients[15 + i];
            vz = coefficients[18 + i];
            vw = coefficients[21 + i];
            
            c2[i].x = 1.092548f * vx * 0.25f;
            c2[i].y = -1.092548f * vy * 0.25f;
            c2[i].z = 0.946176f * vz * 0.25f;
            c2[i].w = -1.092548f * vw * 0.25f;
        }
        
        vx = coefficients[24];
        vy = coefficients[25];
        vz = coefficients[26];
    
        c3.x = 0.546274f * (vx) * 0.25f;
        c3.y = 0.546274f * (vy) * 0.25f;
        c3.z = 0.546274f * (vz) * 0.25f;
        c3.w = 1.0f;
            
        // The last quadratic term scales with x² − y² of the direction and is added separately
        // through c3.
        float c4 = sampleDirection.x * sampleDirection.x - sampleDirection.y * sampleDirection.y;
                    
        Vector4 dirA = new Vector4(sampleDirection.x, sampleDirection.y, sampleDirection.z, 1f);
        Vector4 dirB = new Vector4(sampleDirection.x * sampleDirection.y, sampleDirection.y * sampleDirection.z, sampleDirection.z * sampleDirection.z, sampleDirection.z * sampleDirection.x);

        // Each channel is the sum of the constant-plus-linear, quadratic, and x² − y²
        // contributions.
        col.r = Vector4.Dot(c1[0], dirA);
        col.g = Vector4.Dot(c1[1], dirA);
        col.b = Vector4.Dot(c1[2], dirA);

        col.r += Vector4.Dot(c2[0], dirB);
        col.g += Vector4.Dot(c2[1], dirB);
        col.b += Vector4.Dot(c2[2], dirB);

        col.r += c4 * c3.x;
        col.g += c4 * c3.y;
        col.b += c4 * c3.z;
        
        // Alpha stays at 1 from the Color.red starting value; every RGB channel is overwritten.
        return col;
    }
}
