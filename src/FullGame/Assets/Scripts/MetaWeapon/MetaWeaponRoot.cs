/*
 * Assembles a weapon from part prefabs under this object and keeps the instances for reuse. Each
 * prefab name is instantiated once and cached. Each part is then re-parented onto a locator
 * offered by another part and activated, and the hand and tip locators are handed to the sibling
 * WeaponProjectile. The transition variant records which previously active parts are no longer
 * used and keeps them alive until HideInactiveParts destroys them. ApplyWeaponSkin puts copies of
 * skin materials on matching meshes and destroys the copies made by its previous call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MetaWeaponRoot : MonoBehaviour
{
    /// <summary>
    /// Taken from this GameObject in Awake; both compose methods pass it to BindWeaponLocators, so
    /// they rely on Awake having run.
    /// </summary>
    private WeaponProjectile weaponProjectile;

    /// <summary>
    /// Prefab name to instance, so repeated composes reuse parts instead of instantiating them
    /// again.
    /// </summary>
    private Dictionary<string, GameObject> weaponPartMap = new Dictionary<string, GameObject>();
    /// <summary>
    /// Same caching for transition prefabs; FlushWeaponPartMap does not clear this map.
    /// </summary>
    private Dictionary<string, GameObject> weaponPartTransitionMap = new Dictionary<string, GameObject>();

    /// <summary>
    /// Parts of the last ComposeWeaponAndTransitions call, compared with the next call's parts to
    /// find those to retire.
    /// </summary>
    private List<GameObject> activeWeaponParts = new List<GameObject>();
    /// <summary>
    /// Retired parts waiting for HideInactiveParts to destroy them.
    /// </summary>
    private List<GameObject> inactiveWeaponParts = new List<GameObject>();

    /// <summary>
    /// Material copies made by the last ApplyWeaponSkin call, destroyed when it next runs.
    /// </summary>
    private List<Material> activeSkinMaterials = new List<Material>();

    void Awake()
    {
        weaponProjectile = GetComponent<WeaponProjectile>();
    }

    /// <summary>
    /// Toggles every cached part but not the transitions; ComposeWeapon uses it to hide everything
    /// before activating only the requested parts.
    /// </summary>
    public void Show(bool state)
    {
        foreach (GameObject go in weaponPartMap.Values)
        {
            if (go != null)
                go.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Clears the cache only. The instances stay as children of this object, so a later compose
    /// instantiates fresh copies alongside them.
    /// </summary>
    public void FlushWeaponPartMap()
    {
        if (weaponPartMap != null)
        {
            weaponPartMap.Clear();
        }
    }

    /// <summary>
    /// Parts not in the new set stay hidden; the requested ones are reused or created, attached,
    /// shown and their locators rebound.
    /// </summary>
    public void ComposeWeapon(IEnumerable<GameObject> weaponPrefabs)
    {
        List<GameObject> instances = new List<GameObject>();

        Show(false);
        EnumerateWeaponParts(weaponPrefabs, instances);
        AttachWeaponParts(instances);
        ShowWeaponParts(instances);
        BindWeaponLocators(weaponProjectile);
    }

    /// <summary>
    /// Unlike ComposeWeapon, this does not hide previous parts. Any previously active part missing
    /// from the new set moves to inactiveWeaponParts instead. Transition instances are created or
    /// reused but not attached or shown by this method.
    /// </summary>
    public void ComposeWeaponAndTransitions(IEnumerable<GameObject> weaponPrefabs, IEnumerable<GameObject> transitionPrefabs)
    {
        List<GameObject> instances = new List<GameObject>();
        List<GameObject> instTransitions = new List<GameObject>();

        EnumerateWeaponParts(weaponPrefabs, instances);
        EnumerateTransitions(transitionPrefabs, instTransitions);

        //  Hide or cache "inactive" parts, which includes those that mustn't be visible during transitions
        //  and those that need to be "kept alive" during their destruction/deconstruction transitions
        inactiveWeaponParts.Clear();
        foreach (GameObject go in activeWeaponParts)
        {
            if (!instances.Contains(go))
            {
                inactiveWeaponParts.Add(go);
            }
        }

        AttachWeaponParts(instances);
        ShowWeaponParts(instances);
        BindWeaponLocators(weaponProjectile);

        // Replaced only after attaching, so the next call compares against exactly this call's
        // parts.
        activeWeaponParts.Clear();
        activeWeaponParts.AddRange(instances);
    }

    /// <summary>
    /// Destroys the retired parts. Their weaponPartMap entries still point at the destroyed
    /// objects, which Unity's null comparison treats as null, so EnumerateWeaponParts
    /// re-instantiates them and Show skips them.
    /// </summary>
    public void HideInactiveParts()
    {
        foreach (GameObject go in inactiveWeaponParts)
        {
            Destroy(go);
        }
        inactiveWeaponParts.Clear();
    }

    /// <summary>
    /// For each material key, every child mesh (inactive ones included) whose mesh name contains
    /// the search token gets its first material replaced. The replacement is a copy of the skin
    /// material that keeps the old material's main and mask textures. The token is the whole key
    /// when it has no underscore, otherwise the text between the first and second underscores; for
    /// example, "Skin_roof_glass" searches for "roof".
    /// </summary>
    public void ApplyWeaponSkin(IDictionary<string, Material> materialMap)
    {
        MeshFilter[] targetMeshes = gameObject.GetComponentsInChildren<MeshFilter>(true);
        string sourceMainTexName = "_MainTex";
        string sourceMaskTexName = "_MaskTex";
        
        List<Material> newActiveSkinMaterials = new List<Material>();

        foreach (KeyValuePair<string, Material> mapMat in materialMap)
        {
            //  Scan per-material for possible 2-part names , eg: base roof glass
            //  Needed as part names are not concatenated with underscores

            bool matched = false;
            string matchMeshName = string.Empty;
            foreach (MeshFilter mf in targetMeshes)
            {
                string[] tokens = mapMat.Key.Split(new char[] { '_' });
                string searchName = string.Empty;

                if (tokens.Length == 1)
                {
                    searchName = tokens[0];
                }
                else
                {
                    searchName = tokens[1];             // Mat = Prefix/Skin - Mesh = MeshPrefix/MeshSkin
                }

                if (mf.sharedMesh != null)
                {
                    if (mf.sharedMesh.name == null)
                    {
                        continue;
                    }
                }

                // A mesh can match several keys; each match replaces the material again and every
                // copy is recorded, so the last matching key is the one that shows.
                if (mf.sharedMesh != null && mf.sharedMesh.name != null && mf.sharedMesh.name.Contains(searchName) == true)
                {
                    //  Found target mesh for material, separately in case of multiple parts of the same prefix name (eg: roof base, roof glass)

                    MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                    matched = true;
                    matchMeshName = mf.sharedMesh.name;

                    //  NOTE: Breaks batching - perform at end of weapon composition
                    Material[] materials = mr.sharedMaterials;
                    if (materials.Length > 0 && materials[0] != null)
                    {
                        Material sourceMaterial = materials[0];

                        //  Ensure core properties are copied - tile mapping, material properties, etc
                        //  Albedo and mask maps are separately handled
                        Material newMaterial = new Material(mapMat.Value);
                        newMaterial.name = newMaterial.name + " COPY";
                        newMaterial.SetTexture(sourceMainTexName, sourceMaterial.GetTexture(sourceMainTexName));
                        newMaterial.SetTexture(sourceMaskTexName, sourceMaterial.GetTexture(sourceMaskTexName));

                        materials[0] = newMaterial;
                        mr.materials = materials;

                        //  Register materials as being active (ie: in use)
                        newActiveSkinMaterials.Add(newMaterial);
                    }
                }
            }
        }

        // Copies made by the previous call are destroyed, and this call's copies become the
        // tracked set.
        foreach(Material mat in activeSkinMaterials)
        {
            GameObject.Destroy(mat);
        }

        activeSkinMaterials = newActiveSkinMaterials;
    }

    #region AttachVisuals
    /// <summary>
    /// Looks up each prefab by name. A missing or destroyed entry is instantiated, stripped of
    /// Unity's "(Clone)" suffix, placed at this object's origin and cached. The output follows
    /// prefab order.
    /// </summary>
    private void EnumerateWeaponParts(
        IEnumerable<GameObject> prefabs,
        List<GameObject> instances)
    {
        foreach (GameObject go in prefabs)
        {
            GameObject foundGO = null;
            weaponPartMap.TryGetValue(go.name, out foundGO);

            if (foundGO == null)
            {
                foundGO = GameObject.Instantiate(go) as GameObject;
                foundGO.name = foundGO.name.Replace("(Clone)", string.Empty);
                foundGO.transform.parent = transform;
                foundGO.transform.localPosition = Vector3.zero;
                foundGO.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

                weaponPartMap[go.name] = foundGO;
            }

            instances.Add(foundGO);
        }
    }

    /// <summary>
    /// Works like EnumerateWeaponParts but uses the transition cache and does not reset local
    /// position or rotation.
    /// </summary>
    private void EnumerateTransitions(
        IEnumerable<GameObject> prefabs,
        List<GameObject> instances)
    {
        foreach (GameObject go in prefabs)
        {
            GameObject foundGO = null;
            weaponPartTransitionMap.TryGetValue(go.name, out foundGO);

            if (foundGO == null)
            {
                foundGO = GameObject.Instantiate(go) as GameObject;
                foundGO.name = foundGO.name.Replace("(Clone)", string.Empty);
                foundGO.transform.parent = transform;

                weaponPartTransitionMap[go.name] = foundGO;
            }

            instances.Add(foundGO);
        }
    }

    /// <summary>
    /// Moves each part onto the first locator another part in the set offers for it and zeroes its
    /// local offset; a part with no matching locator keeps its current parent.
    /// </summary>
    private void AttachWeaponParts(IList<GameObject> instances)
    {
        foreach (GameObject go in instances)
        {
            if (go != null)
            {
                Transform parent = MetaWeaponPart.FindParent(go, instances);
                if (parent != null)
                {
                    go.transform.parent = parent;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                }
            }
        }
    }

    private void ShowWeaponParts(IList<GameObject> instances)
    {
        foreach (GameObject go in instances)
        {
            go.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Re-scans the locators of every child part, inactive ones included, using the given name
    /// prefix.
    /// </summary>
    private void RefreshLocators(string locatorPrefix)
    {
        MetaWeaponPart[] weaponParts = GetComponentsInChildren<MetaWeaponPart>(true);

        foreach(MetaWeaponPart weaponPart in weaponParts)
        {
            weaponPart.EnumerateLocators(locatorPrefix);
        }
    }

    /// <summary>
    /// Finds locators by name among children and applies fallbacks: the male left hand falls back
    /// to the right hand, and the female hand to the male left. With only a right-hand locator, all
    /// three hand slots therefore share it. A missing tip leaves weaponTipLocator null.
    /// </summary>
    private void BindWeaponLocators(WeaponProjectile weapon)
    {
        Transform rightHandGoal = Helper.FindInChildren<Transform>(gameObject, "locator_RightHandGoal");
        Transform leftHandGoal_Male = Helper.FindInChildren<Transform>(gameObject, "locator_LeftHandGoal");
        Transform leftHandGoal_Female = Helper.FindInChildren<Transform>(gameObject, "locator_LeftHandGoalFemale");
        Transform weaponTip = Helper.FindInChildren<Transform>(gameObject, "locator_WeaponTip");

        if (leftHandGoal_Male == null)
            leftHandGoal_Male = rightHandGoal;      // Default to RHS if we've not been supplied with the left hand Male version

        if (leftHandGoal_Female == null)
            leftHandGoal_Female = leftHandGoal_Male;      // Default to male hand if female version could not be found

        weapon.leftHandLocator = leftHandGoal_Male;
        weapon.rightHandLocator = rightHandGoal;
        weapon.leftHandLocator_Female = leftHandGoal_Female;
        weapon.weaponTipLocator = weaponTip;
    }
    #endregion
}
