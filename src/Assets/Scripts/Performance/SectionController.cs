using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps a chain of pooled scroll sections around the camera. Hidden sections at the old end are
/// recycled and new ones are appended until the total width reaches minTotalSize.
/// </summary>
public class SectionController : MonoSingleton<SectionController>
{
    public List<SectionPrefab> sectionPrefabs;              //List of prefabs to use for level content. The next enabled prefab in the list is used when creating the next section
    
    readonly int maxActiveSections = 7;                     //The maximum number of sections that can be active at once
    readonly float minTrailingSize = 100f;                  //totalsize - minTrailingSize is the max width of sections that can pass before a new one is created
    readonly float minTotalSize = 500f;                     //The minimum total width of sections we should keep in store
    
    private float totalDistance;                            //the total distance the player must travel defined by speed * time of the level
    
    public bool debugRender;
    
    //List of active world sections in the order they began. First in the list is the oldest section, last entry in the list is the newest
    LinkedList<ScrollSection> activeSections = new LinkedList<ScrollSection>();
    List<ScrollSection> trailingSections = new List<ScrollSection>();
    List<SectionTrigger> triggerSections = new List<SectionTrigger>();
    
    public Camera SectionCamera
    { get; set; }
    
    public Camera ExpandedSectionCamera
    { get; set; }
    
    //Frustum culling planes used to determine level section visibility
    private Plane[] frustumPlanes;
    private Plane[] expandedFrustumPlanes;
            
    private Transform triggerSectionRoot;
    
    void Awake ()
    {
        // Instance is read only for its side effect; the value is unused.
        SectionController dummy = SectionController.Instance;
        WarmUpSectionPrefabs();
    }
    
    void Start ()
    {
    }
    
    void Update ()
    {
        UpdateFrustumPlanes();
        UpdateViewSections();        
    }
    
    void UpdateFrustumPlanes()
    {
        // Both plane arrays stay null until AttachCamera supplies a camera, so the visibility
        // tests need a camera attached first.
        if (!SectionCamera)
            return;
        
        // Widens the field of view by 25%, e.g. 60 degrees becomes 75.
        float expandedFrustumScale = 1.25f;
        
        // Pose and clip planes are copied every frame, so both frustums share an apex and differ
        // only in angle.
        ExpandedSectionCamera.transform.rotation = SectionCamera.transform.rotation;
        ExpandedSectionCamera.transform.position = SectionCamera.transform.position;
        
        //Expanded camera
        ExpandedSectionCamera.nearClipPlane = SectionCamera.nearClipPlane;
        ExpandedSectionCamera.farClipPlane = SectionCamera.farClipPlane;
        ExpandedSectionCamera.fieldOfView = SectionCamera.fieldOfView * expandedFrustumScale; 
                
        frustumPlanes = GeometryUtility.CalculateFrustumPlanes(SectionCamera);
        expandedFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(ExpandedSectionCamera);
    }
    
    void UpdateViewSections()
    {
        if (!SectionCamera)
            return;
        Camera cam = SectionCamera;
        float trailingSize = 0f;
        bool result = false;
        
        //Update the visibility status of active sections based on their bounding box test against the frustum planes
        foreach (ScrollSection section in activeSections)
        {
            // SectionBounds is local, so its centre is offset by the section position to get world
            // bounds.
            result = GeometryUtility.TestPlanesAABB(frustumPlanes, new Bounds(section.transform.position + section.SectionBounds.center, section.SectionBounds.size));
            if (result != section.Visible)
                section.OnVisibilityStateChange(result);
        }
        
        //For each section in the active list, if it is fully off screen to the left (player side),
        //add it to the list of trailing sections. We can potentially remove sections in the trailing list from
        //our active sections list so long as the total trailing size is greater than minTrailingSize
        foreach (ScrollSection section in activeSections)
        {
            // Stops at the first visible section. Only the unbroken hidden run at the old end
            // counts as trailing; hidden sections after a visible one stay.
            if (section.Visible == true)
                break;
            
            trailingSections.Add(section);
            trailingSize += section.SectionBounds.size.x;
        }
        
        //If we still have at least the minimum trailing distance after removing sections, remove them from our list
        //of world sections
        if (trailingSize > minTrailingSize)
        {
            foreach (ScrollSection section in trailingSections)
            {
                float sectionSize = section.SectionBounds.size.x;
                
                // Oldest sections go first, while at least minTrailingSize stays behind. With
                // trailing widths 10, 50 and 60, only the 10 is removed (120 to 110; removing the
                // 50 would leave 60).
                if (trailingSize - sectionSize < minTrailingSize)
                    break;
                
                trailingSize -= sectionSize;
                
                // Safe inside the loop because the loop walks trailingSections, not
                // activeSections.
                activeSections.Remove(section);   
                SceneManager.ObjectPools.Destroy(section.gameObject);
            }
        }
        
        float size = 0f;
        foreach (ScrollSection section in activeSections)
            size += section.SectionBounds.size.x;
        
        // activeSections is not empty here: AttachCamera fills it, and removal always leaves at
        // least minTrailingSize of sections.
        if (size < minTotalSize)
            AddActiveSections(size, minTotalSize, activeSections.Last.Value);
        
        // The trailing run is rebuilt from scratch every frame.
        trailingSections.Clear(); 
                        
    }
    
    public void CalculateTotalDistance (float maxVelocity, float levelTime)
    {
        // Adds 10% to the level time; speed 20 over 60 s gives 20 * 66 = 1320.
        totalDistance = maxVelocity * (levelTime+(levelTime/10f));   
    }
    
    void WarmUpSectionPrefabs()
    {
        List<PoolObject> prefabs = new List<PoolObject>();
        
        foreach (SectionPrefab section in sectionPrefabs)
        {
            if (section.enabled == true)
            {
                // Enabled prefabs without a PoolObject are left out of the warm-up.
                PoolObject obj = section.prefab.GetComponent<PoolObject>();
                if (obj)
                {
                    prefabs.Add(obj);
                }
            }
        }
        
        //Warm up the object pools for our section scroll prefabs
        SceneManager.ObjectPools.WarmUpObjectPools(prefabs.ToArray());
        
        //Call warmup on all section scroll instances. This is needed because when objects are instances in the pool they
        //only call AddComponent on components of the prototype object, because we want to run Awake we need to call
        //AddComponent in this scene which triggers the scene Awake call
        foreach (SectionPrefab section in sectionPrefabs)
        {
            if (section.enabled == true)
            {
                var pools = SceneManager.ObjectPools.PoolInstances(section.prefab);
                foreach (PoolObject obj in pools)
                {
                    // Assumes every pooled instance has a ScrollSection on its root.
                    ScrollSection go = obj.gameObject.GetComponent<ScrollSection>();
                    go.transform.localPosition = Vector3.zero;
                    go.WarmUp();                    
                }
            }
        }
    }
    
    //Link the section controller with a camera so we can determine if things are inside
    //the draw frustum
    public void AttachCamera (Camera _camera)
    {
       // Trigger copies must exist before the first sections spawn, since each spawned section
       // claims one.
       EnumerateTriggerSections();
       // Created inactive with the camera component disabled, so it never renders. It is used only
       // for frustum and viewport maths.
       GameObject go = new GameObject();
       go.transform.parent = this.transform;
       go.name = "ExpandedViewCamera";
       go.SetActive(false);
       
       SectionCamera = _camera;
       ExpandedSectionCamera = Helper.GetOrAddComponent<Camera>(go);   
       ExpandedSectionCamera.enabled = false;
       
       //Spawn initial section prefabs
       AddActiveSections(0f, minTotalSize, null);
    }
    
    void AddActiveSections (float currentSize, float minSize, ScrollSection prevSection)
    {   
        // Adds whole sections, so the width overshoots: 450 plus an 80-wide section ends at 530.
        while (currentSize < minSize)
        {
            GameObject prefab = GetNextSectionPrefab();
            GameObject go = InstanceSection(prefab, prevSection);
            
            ScrollSection section = go.GetComponentInChildren<ScrollSection>();
            section.UpdateWorldBounds();

            activeSections.AddLast(section);
            prevSection = section;
            currentSize += section.SectionBounds.size.x;
        }
    }
    
    GameObject InstanceSection (GameObject newPrefab, ScrollSection previousSection)
    {
        GameObject go = SceneManager.ObjectPools.Instantiate(newPrefab, SceneManager.GetPartition(PartitionID.ScrollSections));
        ScrollSection section = go.GetComponent<ScrollSection>();
        
        Vector3 newPos;
        // The first section is placed under the camera at height 0.
        if (previousSection == null)            
            newPos = new Vector3(SectionCamera.transform.position.x, 0, SectionCamera.transform.position.z);
        else
            newPos = previousSection.transform.position + previousSection.CentreX() - (previousSection.HalfWidth() + section.HalfWidth() + section.CentreX());
        
        // Only sub scene "A" is requested. With no free matching copy, null is attached.
        SectionTrigger trigger = FindTriggerSection(newPrefab, "A");
        section.AttachTriggerSection(trigger);

        section.transform.position = newPos;                

        return go;
    }
    
    int testSectionIndex = 0;
    GameObject GetNextSectionPrefab()
    {
        while (true)
        {
            // Increments before reading, so the first call tries prefab 1, not prefab 0.
            testSectionIndex++;
            
            if (sectionPrefabs[testSectionIndex % sectionPrefabs.Count].enabled == true)
                return sectionPrefabs[testSectionIndex % sectionPrefabs.Count].prefab;
        } 
    }
    
    public ScrollSection GetSection (Vector3 pos)
    {
        foreach (ScrollSection section in activeSections)
        {
            Bounds worldBoundsTop = section.WorldBounds;
            
            // The oldest containing section wins where bounds overlap.
            if (worldBoundsTop.Contains(pos))
                return section;
        }
        
        return null;
    }
    
    public bool TestVisibility (GameObject go)
    {
        return TestVisibility(go, frustumPlanes);
    }
    
    public bool TestVisibilityExpanded (GameObject go)
    {
        return TestVisibility(go, expandedFrustumPlanes);
    }
    
    //True if go has a renderable in the camera frustum
    bool TestVisibility (GameObject go, Plane[] planes)
    {
        // Inactive children are excluded.
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(false);
        
        // With no active renderers, a 0.1-unit box at the object's pivot is tested instead.
        if (renderers.Length == 0)
        {
            Bounds bounds = new Bounds();
            bounds.center = go.transform.position;
            bounds.size = new Vector3(0.1f, 0.1f, 0.1f);
            
            if (GeometryUtility.TestPlanesAABB(planes, bounds))
                return true;  
        
            return false;
        }
        
        foreach (Renderer rend in renderers)
        {        
            if (GeometryUtility.TestPlanesAABB(planes, rend.bounds))
                return true;
        }
        
        return false;
    }
    
    public int OutsideFrustumPlanes (GameObject go)
    {
        return OutsideFrustumPlanes(go, frustumPlanes);
    }
    
    public int OutsideFrustumPlanesExpanded (GameObject go)
    {
        return OutsideFrustumPlanes(go, expandedFrustumPlanes);
    } 
    
    int OutsideFrustumPlanes (GameObject go, Plane[] planes)
    {
        Vector3 pos = go.transform.position;
        
        int bits = 0;
        // Bit i is set when GetSide is true for planes[i]. The bits follow CalculateFrustumPlanes
        // order: left, right, bottom, top, near, far.
        for (int i=0; i<6; i++)
        {
            if (planes[i].GetSide(pos))
                bits |= 1<<i;
        }
        
        return bits;
    }
    
    //True if point is on screen
    public bool TestVisibilityScreen(GameObject go)
    {
        // Viewport z is not checked, so only x and y decide the result.
        Vector3 v = SectionCamera.WorldToViewportPoint(go.transform.position);
        
        if (v.x < 0f ||  v.x > 1f)
            return false;
        
        if (v.y < 0f ||  v.y > 1f)
            return false;
        
        return true;   
    }
    
    public bool TestVisibilityScreenExpanded(GameObject go)
    {
        Vector3 v = ExpandedSectionCamera.WorldToViewportPoint(go.transform.position);
        
        if (v.x < 0f ||  v.x > 1f)
            return false;
        
        if (v.y < 0f ||  v.y > 1f)
            return false;
        
        return true;   
    }
    
    public int OutsideScreen (GameObject go)
    {
        // Uses the expanded camera. Bits are 1 right, 2 left, 4 above and 8 below its viewport.
        Vector3 v = ExpandedSectionCamera.WorldToViewportPoint(go.transform.position);
        
        int bits = 0;
        
        if (v.x > 1f)
            bits |= 1;  
        
        if (v.x < 0f)
            bits |= 2;  
        
        if (v.y > 1f)
            bits |= 4;  
        
        if (v.y < 0f)
            bits |= 8;  
        
        return bits;
    }
    
    void EnumerateTriggerSections()
    {
        triggerSectionRoot = Helper.FindInChildren<Transform>(this.gameObject, "Trigger Sections");
        // The array is fetched before cloning, so clones are never cloned again.
        SectionTrigger[] sections = GetComponentsInChildren<SectionTrigger>(true);
        List<SectionTrigger> sects = new List<SectionTrigger>();
        
        foreach (SectionTrigger section in sections)
        {
            // Three clones plus the original give four copies per trigger. That caps how many live
            // sections can hold one at a time.
            for (int i=0, k = 3; i<k; i++)
            {
                //Create three copies of each section, we will use these when we need to access a particular sub scene
                GameObject go = GameObject.Instantiate(section.gameObject) as GameObject;
                // Removes the clone suffix so the copies keep the original's name.
                go.name = go.name.Replace("(Clone)", string.Empty);
                go.transform.parent = section.transform.parent;
                
                sects.Add(go.GetComponent<SectionTrigger>());
            }
            
            sects.Add(section);
        }
        
        triggerSections.AddRange(sects);
    }
    
    SectionTrigger FindTriggerSection (GameObject sectionKey, string subSection)
    {
        foreach (SectionTrigger trigger in triggerSections)
        {
            foreach (SectionTrigger.SectionMap map in trigger.sectionMapping)
            {
                if (map.sectionPrefab == sectionKey && map.subScene == subSection && trigger.Available == true)
                {
                    // Stays claimed until DetachSection frees it.
                    trigger.Available = false;
                    return trigger;
                }
            }
        }
        
        return null;
    }
    
    public void DetachSection (SectionTrigger trig)
    {        
        trig.gameObject.SetActive(false);
        trig.Available = true;
        trig.transform.parent = triggerSectionRoot;
        trig.transform.localPosition = Vector3.zero;
        
        // The trigger is parked rather than returned through the pool, so its pool destroy
        // callbacks are invoked here.
        ObjectPoolManager.ObjectPool.InvokeInterface(trig.gameObject, (iface) =>
        {
            iface.PoolObject_OnDestroy();
        });
    }
}
